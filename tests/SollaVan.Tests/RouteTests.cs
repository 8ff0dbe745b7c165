/*
 * Tests of route visits, surveys and the odometer, each driving the real forms against the
 * database. Every test calls App.Start, seeds rows with ids in 7000-7999 through Exec, and clears
 * them again in its finally block through RemoveAll, also restoring any GlobalCache odometer
 * values it changed. Forms are driven through Answer: each dialog the action opens is handed the
 * next step in order, and the message box texts come back as a list. The steps note what the
 * controls show into a seen list, and the test then checks that list together with the saved
 * RoutePointAction, Order, Cash and survey rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SollaVan.Business;
using SollaVan.UI;
using Xunit;

namespace SollaVan.Tests
{
    /// <summary>
    /// Routes and visits, surveys and the odometer (jobs J5, J6, J7, J17), with customers, addresses,
    /// route points, surveys and questions 7000-7999.
    /// </summary>
    public class RouteTests
    {
        /// <summary>
        /// Point 7001 takes cash and no orders, 7002 takes orders, and 7003 is scheduled for
        /// tomorrow's weekday, so it should not appear in today's list.
        /// </summary>
        [Fact]
        public void RouteListOpensAPointWhosePaidVisitIsSavedAndShownClosed()
        {
            App.Start();
            AddPoint(7001, 2, null, false, true);
            AddPoint(7002, 1, null, true, false);
            AddPoint(7003, 3, (int)DateTime.Today.AddDays(1).DayOfWeek, true, false);
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                Assert.Equal("Маршруты", reestr.Text);
                // The rows come in Nomer order, 7002 (1) before 7001 (2), each with the seeded
                // balance of 100 and an empty Closed column, which leaves the trailing space.
                Assert.Equal(new[] { "7002 Клиент 7002 Адрес 7002 100 ", "7001 Клиент 7001 Адрес 7001 100 " }, Routes(reestr));

                var seen = new List<string>();
                Select(reestr, 7001);
                // The first step works the visit form once it is shown; clicking the payment
                // button inside it opens the payment form, which takes the second step, so that
                // step runs while the first one is still waiting in btnMakePayment_Click.
                Answer(() => Click(reestr, "miOpen"), Later(f =>
                {
                    seen.Add(f.Text + "|" + F<Label>(f, "labelCustomer").Text + "|" + F<Label>(f, "labelAddress").Text + "|"
                        + F<Button>(f, "btnMakeOrder").Visible + "|" + F<Button>(f, "btnMakePayment").Text);
                    // After this click returns, the payment is saved: the button turns into "edit
                    // payment" and the visit's payment list holds one row.
                    Ui.Click(f, "btnMakePayment_Click");
                    seen.Add(F<Button>(f, "btnMakePayment").Text + "|" + F<BindingSource>(f, "bsRoutePointPayment").Count);
                    // Ticking work done disables the new payment button, which the recorded
                    // "True|False" confirms.
                    Ui.Click(f, "cbWorkDone_Click");
                    seen.Add(F<CheckBox>(f, "cbWorkDone").Checked + "|" + F<Button>(f, "btnPaymentNew").Enabled);
                    F<MenuItem>(f, "miClose").PerformClick();
                }), f =>
                {
                    seen.Add(F<LinkLabel>(f, "linkCustomer").Text);
                    F<TextBox>(f, "tbSumma").Text = "300";
                    F<MenuItem>(f, "miSave").PerformClick();
                });
                Assert.Equal(new[] { "Точка маршрута|Клиент 7001|Адрес 7001|False|Новый платеж", "Клиент 7001", "Править платеж|1", "True|False" }, seen);
                // The saved visit row keeps the 300 paid, is closed, and has the result 127 that a
                // visit closed without a rejection gets in these tests.
                Assert.Equal("7001|300|True|127", Action(7001, "IdCustomer, SummaCash, Closed, ResultVisit"));
                // The shown balance is the seeded 100 less the 300 paid, formatted with "0.##" as
                // -200, and the Closed column now reads True.
                Assert.Equal("7001 Клиент 7001 Адрес 7001 -200 True", Routes(reestr)[1]);
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveAll();
            }
        }

        /// <summary>
        /// Point 7011 has no order, while 7012 gets an order with status 0 and a sum of 150, so its
        /// visit starts with "edit order".
        /// </summary>
        [Fact]
        public void VisitClosesWhenItsTasksAreDoneOrWithARejectionAndItsOrderIsDeletedFromItsTab()
        {
            App.Start();
            AddPoint(7011, null, null, true, false);
            AddPoint(7012, null, null, true, false);
            Exec("INSERT INTO [Order] (NDoc, DateDoc, IdCustomer, IdDeliveryAddress, Summa, Status) VALUES (7012, @p0, 7012, 7012, 150, 0)", DateTime.Now);
            try
            {
                var seen = new List<string>();
                // Only one message box appears across these clicks: it asks for a result while the
                // work is not done in full, and it is answered with OK.
                List<string> messages = Answer(() => Visit(7011), Later(f =>
                {
                    Ui.Click(f, "cbWorkDone_Click");
                    Ui.Click(f, "cbWorkDone_Click");
                    seen.Add(State(f));
                    // Once the result at index 2 is chosen, ticking the box closes the visit and
                    // disables the result list; unticking it enables the list again.
                    F<ComboBox>(f, "comboRejection").SelectedIndex = 2;
                    Ui.Click(f, "cbWorkDone_Click");
                    seen.Add(State(f));
                    Ui.Click(f, "cbWorkDone_Click");
                    seen.Add(State(f));
                    Ui.Click(f, "cbWorkDone_Click");
                    // the point takes no payments: its payments tab offers no new one
                    F<TabControl>(f, "tabControlRoute").SelectedIndex = 2;
                    seen.Add("new payment " + F<Button>(f, "btnPaymentNew").Visible);
                    f.Close();
                }), Ui.Reply(DialogResult.OK));
                Assert.Equal(new[] { "Работа выполнена не полностью, поэтому необходимо указать результат" }, messages);
                Assert.Equal(new[] { "False Новый заказ True", "True Новый заказ False", "False Новый заказ True", "new payment False" }, seen);
                // No order was made, the visit is closed, and its result 129 goes with index 2,
                // against 127 where index 0 is left in the second visit.
                Assert.Equal("0|True|129", Action(7011, "SummaOrder, Closed, ResultVisit"));

                seen.Clear();
                // The replies answer, in order, the question about changing the result and then
                // the order deletion prompt.
                messages = Answer(() => Visit(7012), Later(f =>
                {
                    // With the result at index 1 chosen, ticking work done asks whether to change
                    // the result; after Yes the visit stays open with the result list enabled.
                    F<ComboBox>(f, "comboRejection").SelectedIndex = 1;
                    Ui.Click(f, "cbWorkDone_Click");
                    seen.Add(State(f));
                    F<ComboBox>(f, "comboRejection").SelectedIndex = 0;
                    Ui.Click(f, "cbWorkDone_Click");
                    seen.Add(State(f));
                    Ui.Click(f, "cbWorkDone_Click");
                    F<TabControl>(f, "tabControlRoute").SelectedIndex = 1;
                    Ui.Tap(F<DataGrid>(f, "gridRouteOrder"), 1);
                    seen.Add("orders " + F<BindingSource>(f, "bsRoutePointOrder").Count);
                    // Deleting the order selected on the orders tab empties the visit's order list
                    // and turns the button back to "new order".
                    Ui.Click(f, "btnOrderDelete_Click");
                    seen.Add(State(f) + " " + F<BindingSource>(f, "bsRoutePointOrder").Count);
                    f.Close();
                }), Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.Yes));
                Assert.Equal(new[] { "Если задания выполнены полностью, то необязательно указывать результат работы\nИзменить результат?", "Удалить заказ?" }, messages);
                Assert.Equal(new[] { "False Править заказ True", "True Править заказ False", "orders 1", "False Новый заказ True 0" }, seen);
                Assert.Equal(0, Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM [Order] WHERE IdCustomer = 7012")));
                // The visit row keeps a zero order sum and result 127, and the empty middle value
                // is its null Closed column.
                Assert.Equal("0||127", Action(7012, "SummaOrder, Closed, ResultVisit"));
            }
            finally
            {
                RemoveAll();
            }
        }

        [Fact]
        public void VisitIsSavedOnTheAddresssRowOfTheDayThatHeldAnotherCustomer()
        {
            App.Start();
            AddPoint(7031, null, null, true, false);
            // Today's row of the address as it stays once the address has moved to its customer.
            Exec("INSERT INTO RoutePointAction (IdCustomer, IdAddress, DateAction, Closed, ResultVisit) VALUES (7032, 7031, @p0, 0, 127)",
                DateTime.Today);
            try
            {
                Answer(() => Visit(7031), Later(f =>
                {
                    F<ComboBox>(f, "comboRejection").SelectedIndex = 2;
                    Ui.Click(f, "cbWorkDone_Click");
                    f.Close();
                }));
                // Action joins every matching row, so a second row for today would lengthen the
                // string; three values show that the visit updated the existing row and moved it
                // to customer 7031.
                Assert.Equal("7031|True|129", Action(7031, "IdCustomer, Closed, ResultVisit"));
            }
            finally
            {
                RemoveAll();
            }
        }

        /// <summary>
        /// Points 7021 (Nomer 1) and 7022 (Nomer 2) set up the exact route order, and the odometer
        /// is switched on at 1000.
        /// </summary>
        [Fact]
        public void ExactRouteLetsAPointBeOnlyViewedWhileThePreviousOneIsOpenWithASupplierChange()
        {
            App.Start();
            AddPoint(7021, 1, null, true, false);
            AddPoint(7022, 2, null, true, false);
            int counter = GlobalCache.I.OdometerCounter;
            bool useOdometer = GlobalCache.I.UseOdometer;
            FormReestr reestr = null;
            try
            {
                GlobalCache.I.UseOdometer = true;
                GlobalCache.I.OdometerCounter = 1000;
                reestr = App.OpenReestr();
                // The test depends on the exact route mode being on in the database it runs
                // against.
                Assert.True(ApplicationMode.ExactRouteExecution);
                Select(reestr, 7022);
                Assert.True(CanWorkHere(reestr));
                // The open row for the previous point carries a supplier change result, which is
                // what blocks work on the next point.
                Exec("INSERT INTO RoutePointAction (IdCustomer, IdAddress, DateAction, Closed, ResultVisit) VALUES (7021, 7021, @p0, 0, @p1)",
                    DateTime.Today, (int)PointResult.SupplierChange + 127);
                Assert.False(CanWorkHere(reestr));
                string state = null;
                // The blocked point still opens, but work done and the order button are disabled.
                Answer(() => Click(reestr, "miOpen"), Later(f =>
                {
                    state = State(f) + " " + F<CheckBox>(f, "cbWorkDone").Enabled + " " + F<Button>(f, "btnMakeOrder").Enabled;
                    f.Close();
                }));
                Assert.Equal("False Новый заказ False False False", state);
                // the point only viewed keeps its readings: the offered start is not saved
                Assert.Equal("0|0", Action(7022, "O_Start, O_Finish"));
                // The point that holds the open visit can still be worked, and closing its row
                // frees the next point again.
                Select(reestr, 7021);
                Assert.True(CanWorkHere(reestr));
                Exec("UPDATE RoutePointAction SET Closed = 1 WHERE IdAddress = 7021");
                Select(reestr, 7022);
                Assert.True(CanWorkHere(reestr));
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveAll();
                // The saved odometer settings are restored after the reestr is closed, whether the
                // test passed or not.
                GlobalCache.I.UseOdometer = useOdometer;
                GlobalCache.I.OdometerCounter = counter;
            }
        }

        /// <summary>
        /// The survey for 7031 asks a heading with a text and a number under it, then a yes/no, a
        /// single and a multiple choice question.
        /// </summary>
        [Fact]
        public void ActionCenterFillsTheAddressesSurveyAnswerByAnswerUntilItIsCompleted()
        {
            App.Start();
            AddSurvey(7031, 7031);
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                Assert.True(F<MenuItem>(reestr, "miActionCenter").Enabled);
                // The action center opens on the customer point set here.
                GlobalCache.I.customerPoint = new CustomerPointId { IdCustomer = 7031, IdAddress = 7031 };
                var seen = new List<string>();
                Answer(() => Click(reestr, "miActionCenter"), Later(f =>
                {
                    Button survey = F<Button>(f, "btnMakeSurvey");
                    seen.Add(F<LinkLabel>(f, "linkCustomer").Text + "|" + F<ComboBox>(f, "comboDeliveryAddress").Text + "|" + survey.Text);
                    // Clicking this button opens the survey form, which takes the second step; the
                    // button's text changes once that form closes.
                    Ui.Click(f, "btnMakeSurvey_Click");
                    seen.Add(survey.Text);
                    f.Close();
                }), Later(f =>
                {
                    TextBox answer = F<TextBox>(f, "tbAnswer");
                    seen.Add(f.Text + "|" + Question(f));
                    // Typing an answer enables Next on the text question.
                    answer.Text = "Чисто";
                    seen.Add(Question(f));
                    Ui.Click(f, "btnNext_Click");
                    answer.Text = "5";
                    // Going back shows the text answer again, and the 5 typed on the number
                    // question is still saved, as the final Answers check shows.
                    Ui.Click(f, "btnPrev_Click");
                    seen.Add(Question(f) + "|" + answer.Text);
                    Ui.Click(f, "btnNext_Click");
                    Ui.Click(f, "btnNext_Click");
                    seen.Add(Question(f));
                    // Choosing an option moves the form on to the next question by itself, so each
                    // recorded caption is already the following question.
                    F<RadioButton>(f, "rbAnswerYes").Checked = true;
                    seen.Add(Question(f) + "|" + F<RadioButton>(f, "rbAnswer2").Text);
                    // On the last question the close item reads "Готово" once items are ticked.
                    F<RadioButton>(f, "rbAnswer2").Checked = true;
                    F<CheckBox>(f, "cbAnswer1").CheckState = CheckState.Checked;
                    F<CheckBox>(f, "cbAnswer3").CheckState = CheckState.Checked;
                    seen.Add(Question(f) + "|" + F<CheckBox>(f, "cbAnswer3").Text);
                    F<MenuItem>(f, "miClose").PerformClick();
                }));
                Assert.Equal(new[] { "Клиент 7031|Адрес 7031|Заполнить анкеты", "Анкета 7031|1. Витрина\n1.1 Комментарий False Отложить",
                    "1. Витрина\n1.1 Комментарий True Отложить", "1. Витрина\n1.1 Комментарий True Отложить|Чисто", "Есть холодильник? False Отложить",
                    "Главный поставщик False Отложить|Другие", "Какие соки есть False Готово|Апельсиновый", "Готовые анкеты" }, seen);
                // The survey action ends in state 2 once every question is answered.
                Assert.Equal(2, Convert.ToInt32(App.Scalar("SELECT State FROM SurveyActions WHERE IdSurvey = 7031 AND IdAddress = 7031")));
                // The answers are ordered by question id: text, number, yes/no, the single choice
                // item 2, and the multiple choice items 1 and 3 as "1,3,".
                Assert.Equal("Чисто|5|yes|2|1,3,", Answers(7031));
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveAll();
            }
        }

        /// <summary>
        /// Survey 7051 ended yesterday, so it is not offered, while 7041 is active for its address.
        /// </summary>
        [Fact]
        public void SurveyIsActiveInItsDaysAndAddressesKeepsItsStateAndTakesLettersOnlyInTextAnswers()
        {
            App.Start();
            AddSurvey(7041, 7041);
            AddSurvey(7051, 7051);
            Exec("UPDATE Survey SET DateEnd = @p0 WHERE Id = 7051", DateTime.Today.AddDays(-1));
            try
            {
                Assert.Null(SurveyCollection.GetIfHaveIncompleted(7051));
                Survey survey = SurveyCollection.GetIfHaveIncompleted(7041).Items.Single();
                survey.GetQuestions();
                // One answer per question after the heading moves the survey to completed, and it
                // then drops out of the incomplete list.
                foreach (string answer in new[] { "Чисто", "5", "yes", "2", "1," })
                {
                    survey.SaveCurrentAnswer(answer);
                    survey.NextQuestion();
                }
                Assert.True(survey.Completed);
                Assert.Null(SurveyCollection.GetIfHaveIncompleted(7041));
                survey.FirstQuestion();
                survey.NextQuestion();
                // Saving an empty answer on the number question (id 7042, heading 7040 + 2)
                // removes that answer and reopens the survey.
                survey.SaveCurrentAnswer(string.Empty);
                Assert.False(survey.Completed);
                Assert.Equal("Чисто|yes|2|1,", Answers(7041));
                Survey again = SurveyCollection.GetIfHaveIncompleted(7041).Items.Single();
                again.GetQuestions();
                // A fresh load resumes at the first unanswered question, the number question 7042,
                // and the action state is back to 1.
                Assert.Equal(7042, again.NextQuestionAdv().Id);
                Assert.Equal(1, Convert.ToInt32(App.Scalar("SELECT State FROM SurveyActions WHERE IdSurvey = 7041")));

                // Ui.Run runs the form on the UI thread, and tbAnswer_KeyPress is private, so it
                // is called through reflection.
                Ui.Run(() =>
                {
                    using (FormSurvey form = new FormSurvey())
                    {
                        form.FormSurveyLoad(7041);
                        MethodInfo keyPress = typeof(FormSurvey).GetMethod("tbAnswer_KeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
                        var letter = new KeyPressEventArgs('Ч');
                        // The form opens on the number question, so a letter is marked handled and
                        // rejected.
                        keyPress.Invoke(form, new object[] { form, letter });
                        Assert.True(letter.Handled);
                        // After moving back to the text question, the same letter is let through.
                        Ui.Click(form, "btnPrev_Click");
                        letter = new KeyPressEventArgs('Ч');
                        keyPress.Invoke(form, new object[] { form, letter });
                        Assert.False(letter.Handled);
                    }
                });
            }
            finally
            {
                RemoveAll();
            }
        }

        /// <summary>
        /// Surveys are offered both when an order is made and when a payment is saved for the
        /// address.
        /// </summary>
        [Fact]
        public void NewOrderAndPaymentOfferTheAddressesOpenSurvey()
        {
            App.Start();
            AddSurvey(7061, 7061);
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                GlobalCache.I.customerPoint = new CustomerPointId { IdCustomer = 7061, IdAddress = 7061 };
                var seen = new List<string>();
                // In order, the replies answer the prompt to fill in the survey, the prompt to
                // leave it incomplete, and the prompt to cancel the order.
                List<string> messages = Answer(() => Click(reestr, "miNew"), Later(f =>
                {
                    Button surveys = F<Button>(f, "btnSurveys");
                    seen.Add(surveys.Visible + " " + surveys.Enabled + " " + surveys.Text);
                    // Switching to the second tab asks for the survey and opens it (the second
                    // step), so the next recorded item is the survey's first question.
                    F<TabControl>(f, "tabControlOrder").SelectedIndex = 1;
                    seen.Add(surveys.Text);
                    F<MenuItem>(f, "miCancel").PerformClick();
                }), Ui.Reply(DialogResult.Yes), Later(f =>
                {
                    seen.Add(Question(f));
                    F<MenuItem>(f, "miClose").PerformClick();
                }), Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.Yes));
                Assert.Equal(new[] { "Нужно заполнить анкету. Сделать это сейчас?", "Анкета заполнена не полностью. Всё равно выйти?",
                    "Прервать изменение заказа?" }, messages);
                Assert.Equal(new[] { "True True Заполнить анкету", "1. Витрина\n1.1 Комментарий False Отложить", "Заполнить анкету" }, seen);

                // This switches the register to payments, so miNew below makes a new payment.
                Ui.Run(() => Click(reestr, "miReestrPayment"));
                seen.Clear();
                messages = Answer(() => Click(reestr, "miNew"), Later(f =>
                {
                    F<TextBox>(f, "tbSumma").Text = "100";
                    F<MenuItem>(f, "miSave").PerformClick();
                }), Ui.Reply(DialogResult.Yes), Later(f =>
                {
                    seen.Add(F<LinkLabel>(f, "linkCustomer").Text + "|" + F<Button>(f, "btnMakeSurvey").Text);
                    f.Close();
                }));
                // Saving the payment asks to move on to the surveys, and after Yes the action
                // center opens on the payment's customer.
                Assert.Equal(new[] { "Найдены незаполненные анкеты для выбранного клиента.\nПерейти к заполнению анкет?" }, messages);
                Assert.Equal(new[] { "Клиент 7061|Заполнить анкеты" }, seen);
                Assert.Equal(100m, Convert.ToDecimal(App.Scalar("SELECT Summa FROM Cash WHERE IdCustomer = 7061")));
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveAll();
            }
        }

        /// <summary>
        /// Customer 7081 has two addresses, each with its own survey: 7081 asks one multiple choice
        /// with the items 1 and 13, and 7082 has no questions. Customer 7083 has no address.
        /// </summary>
        [Fact]
        public void ActionCenterKeepsWholeItemIdsClosesASurveyWithoutQuestionsAndDropsTheSurveysOfACustomerWithoutAddresses()
        {
            App.Start();
            Exec("INSERT INTO Customer (Id, Name, CurrentSaldo) VALUES (7081, 'Клиент 7081', 0)");
            Exec("INSERT INTO Customer (Id, Name, CurrentSaldo) VALUES (7083, 'Клиент 7083', 0)");
            foreach (int id in new[] { 7081, 7082 })
            {
                Exec("INSERT INTO DeliveryAddress (Id, IdCustomer, Name) VALUES (@p0, 7081, @p1)", id, "Адрес " + id);
                Exec("INSERT INTO Survey (Id, Name) VALUES (@p0, @p1)", id, "Анкета " + id);
                Exec("INSERT INTO SurveyPoints (IdSurvey, IdAddress, Exclude) VALUES (@p0, @p0, 0)", id);
            }
            // 7081 asks one multiple choice of the items 1 and 13; 7082 has no questions yet
            Exec("INSERT INTO SurveyQuestions (Id, IdSurvey, IdParent, Nomer, QuestionText, AnswerType) VALUES (7081, 7081, 0, '1.', 'Какие соки есть', 5)");
            Exec("INSERT INTO SurveyAnswerItems (IdSurvey, IdQuestion, IdItem, ItemText) VALUES (7081, 7081, 1, 'Яблочный')");
            Exec("INSERT INTO SurveyAnswerItems (IdSurvey, IdQuestion, IdItem, ItemText) VALUES (7081, 7081, 13, 'Вишнёвый')");
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                GlobalCache.I.customerPoint = new CustomerPointId { IdCustomer = 7081, IdAddress = 7081 };
                var seen = new List<string>();
                Func<Form, string> state = f => F<Button>(f, "btnMakeSurvey").Enabled + " " + F<Button>(f, "btnMakeSurvey").Text;
                Func<Form, string> items = f => F<CheckBox>(f, "cbAnswer1").Checked + " " + F<CheckBox>(f, "cbAnswer2").Checked;
                // The steps go, in order, to the action center, two survey forms for 7081, the
                // empty survey 7082, and the customer picker that linkCustomer_Click opens.
                List<string> messages = Answer(() => Click(reestr, "miActionCenter"), Later(f =>
                {
                    // The first click opens survey 7081, where item 13 is ticked; the second opens
                    // it again, and the second check box being ticked shows that 13 was stored
                    // whole.
                    Ui.Click(f, "btnMakeSurvey_Click");
                    Ui.Click(f, "btnMakeSurvey_Click");
                    seen.Add(state(f));
                    // Address 7082 has its own survey not yet filled in, so the button goes back
                    // to "fill in surveys".
                    F<ComboBox>(f, "comboDeliveryAddress").SelectedValue = 7082;
                    seen.Add(state(f));
                    Ui.Click(f, "btnMakeSurvey_Click");
                    // Picking customer 7083, which has no addresses, leaves the button disabled
                    // with its plain text.
                    Ui.Click(f, "linkCustomer_Click");
                    seen.Add(F<LinkLabel>(f, "linkCustomer").Text + "|" + state(f));
                    f.Close();
                }), Later(f =>
                {
                    F<CheckBox>(f, "cbAnswer2").CheckState = CheckState.Checked;
                    F<MenuItem>(f, "miClose").PerformClick();
                }), Later(f =>
                {
                    seen.Add(items(f));
                    F<MenuItem>(f, "miClose").PerformClick();
                }), Later(f =>
                {
                    seen.Add(Question(f));
                    F<MenuItem>(f, "miClose").PerformClick();
                }), Ui.Reply(DialogResult.Yes), f =>
                {
                    F<TextBox>(f, "tbQuickSearch").Text = "клиент 7083";
                    Ui.Tap(F<DataGrid>(f, "gridCust"), 0);
                    F<MenuItem>(f, "miSelect").PerformClick();
                });
                Assert.Equal(new[] { "Анкета заполнена не полностью. Всё равно выйти?" }, messages);
                // The empty survey shows no caption, a disabled Next and "Закрыть", and closing it
                // asks once about leaving it incomplete.
                Assert.Equal(new[] { "False True", "True Готовые анкеты", "True Заполнить анкеты", " False Закрыть", "Клиент 7083|False Анкеты" }, seen);
                // Only the whole item id 13 is saved for the multiple choice.
                Assert.Equal("13,", Answers(7081));
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveAll();
            }
        }

        /// <summary>
        /// The order belongs to customer 7091, but its delivery address 7092 belongs to customer
        /// 7092.
        /// </summary>
        [Fact]
        public void OrderWhoseAddressLeftTheCustomerIsEditedWithTheCustomersSurvey()
        {
            App.Start();
            AddSurvey(7091, 7091);
            Exec("INSERT INTO Customer (Id, Name, CurrentSaldo) VALUES (7092, 'Клиент 7092', 0)");
            Exec("INSERT INTO DeliveryAddress (Id, IdCustomer, Name) VALUES (7092, 7092, 'Адрес 7092')");
            Exec("INSERT INTO [Order] (NDoc, DateDoc, DateDelivery, IdCustomer, IdTypePayment, Summa, Status, IdDeliveryAddress, IdPrice) VALUES (7091, @p0, @p0, 7091, 0, 0, 0, 7092, 0)",
                DateTime.Today);
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                int id = Convert.ToInt32(App.Scalar("SELECT Id FROM [Order] WHERE IdCustomer = 7091"));
                Ui.Run(() =>
                {
                    // The order is selected by its id in the register's order list, on the UI
                    // thread, before miEdit is clicked.
                    BindingSource orders = F<BindingSource>(reestr, "dsOrdersBindingSource");
                    orders.Position = orders.Find("Id", id);
                });
                var seen = new List<string>();
                List<string> messages = Answer(() => Click(reestr, "miEdit"), Later(f =>
                {
                    Button surveys = F<Button>(f, "btnSurveys");
                    ComboBox address = F<ComboBox>(f, "comboDeliveryAddress");
                    // The foreign address shows as empty text, with the survey button visible but
                    // disabled until the customer's own address 7091 is chosen.
                    seen.Add(address.Text + "|" + surveys.Visible + " " + surveys.Enabled + " " + surveys.Text);
                    address.SelectedValue = 7091;
                    seen.Add(address.Text + "|" + surveys.Visible + " " + surveys.Enabled + " " + surveys.Text);
                    F<MenuItem>(f, "miCancel").PerformClick();
                }), Ui.Reply(DialogResult.Yes));
                Assert.Equal(new[] { "Прервать изменение заказа?" }, messages);
                Assert.Equal(new[] { "|True False Заполнить анкету", "Адрес 7091|True True Заполнить анкету" }, seen);
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveAll();
            }
        }

        /// <summary>
        /// The odometer reading starts at 0, and point 7071 has no orders or cash.
        /// </summary>
        [Fact]
        public void OdometerTakesAPositiveReadingConfirmsALowerOneAndStartsTheNextVisit()
        {
            App.Start();
            AddPoint(7071, null, null, false, false);
            int counter = GlobalCache.I.OdometerCounter;
            bool useOdometer = GlobalCache.I.UseOdometer;
            FormReestr reestr = null;
            try
            {
                // Menu clicks on the register open the odometer form, which takes the next step.
                GlobalCache.I.OdometerCounter = 0;
                reestr = App.OpenReestr();
                Assert.Contains(F<MenuItem>(reestr, "miSaveOdometer"), F<MenuItem>(reestr, "miService").MenuItems.Cast<MenuItem>());
                List<string> messages = Answer(() => Click(reestr, "miSaveOdometer"), Later(f =>
                {
                    // "12a" is rejected with a message, and "1000" is then saved to the user
                    // setting, closing the form.
                    F<TextBox>(f, "tbOdometer").Text = "12a";
                    F<MenuItem>(f, "miOk").PerformClick();
                    F<TextBox>(f, "tbOdometer").Text = "1000";
                    F<MenuItem>(f, "miOk").PerformClick();
                }), Ui.Reply(DialogResult.OK));
                Assert.Equal(new[] { "Недопустимое значение" }, messages);
                Assert.Equal("1000", Data.FileAccess.GetUserSetting("CurrentOdometer", "0"));

                string shown = null;
                // The form offers the current 1000; 900 is lower, so a confirmation appears, and
                // Cancel keeps 1000.
                messages = Answer(() => Click(reestr, "miSaveOdometer"), Later(f =>
                {
                    shown = F<TextBox>(f, "tbOdometer").Text;
                    F<TextBox>(f, "tbOdometer").Text = "900";
                    F<MenuItem>(f, "miOk").PerformClick();
                    f.Close();
                }), Ui.Reply(DialogResult.Cancel));
                Assert.Equal("1000", shown);
                Assert.Equal(new[] { "Новое значение меньше текущего (1000)" }, messages);
                Assert.Equal(1000, GlobalCache.I.OdometerCounter);

                // With the odometer on, the visit offers 1000 as its start value.
                GlobalCache.I.UseOdometer = true;
                Select(reestr, 7071);
                messages = Answer(() => Click(reestr, "miOpen"), Later(f =>
                {
                    // A finish equal to the start means no distance, so the visit stays open; 1012
                    // closes it and locks the finish field.
                    shown = F<TextBox>(f, "tbStart").Text;
                    F<TextBox>(f, "tbFinish").Text = "1000";
                    Ui.Click(f, "cbWorkDone_Click");
                    F<TextBox>(f, "tbFinish").Text = "1012";
                    Ui.Click(f, "cbWorkDone_Click");
                    shown += " " + F<CheckBox>(f, "cbWorkDone").Checked + " " + F<TextBox>(f, "tbFinish").Enabled;
                    f.Close();
                }), Ui.Reply(DialogResult.OK));
                Assert.Equal("1000 True False", shown);
                Assert.Equal(new[] { "Пробег отсутствует, исправьте значения.\nДопускается не указывать начальное значение" }, messages);
                // The start and finish are stored on the visit row, and the current reading moves
                // on to the finish, 1012.
                Assert.Equal("1000|1012|True", Action(7071, "O_Start, O_Finish, Closed"));
                Assert.Equal("1012", Data.FileAccess.GetUserSetting("CurrentOdometer", "0"));
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveAll();
                GlobalCache.I.UseOdometer = useOdometer;
                GlobalCache.I.OdometerCounter = counter;
                // The stored setting is rewritten as well, since this test saved new readings to
                // it.
                Services.SaveAppOptions("CurrentOdometer", counter.ToString(), true);
            }
        }

        /// <summary>
        /// Holds the first failure raised inside a dialog step; Answer resets it before each run
        /// and checks it afterwards.
        /// </summary>
        private static Exception stepError;

        /// <summary>Ui.Answer, with a failure inside a step given back to the test.</summary>
        private static List<string> Answer(Action action, params Action<Form>[] steps)
        {
            // Clear this before every run so that an earlier test's failure is not reported again.
            stepError = null;
            List<string> messages = Ui.Answer(action, steps.Select(Step).ToArray());
            // A failing step only cancels its dialog, so the failure is thrown again here to fail
            // the test.
            if (stepError != null)
            {
                throw new InvalidOperationException("a step failed", stepError);
            }
            return messages;
        }

        /// <summary>
        /// Wraps a step so that an exception closes its dialog and is kept, instead of being lost
        /// on the UI thread.
        /// </summary>
        private static Action<Form> Step(Action<Form> step)
        {
            return f =>
            {
                try
                {
                    step(f);
                }
                catch (Exception e)
                {
                    // Only the first failure is kept, because a cancelled dialog can make later
                    // steps fail too.
                    stepError = stepError ?? e;
                    // Setting DialogResult on a modal form closes it, so the action waiting in
                    // ShowDialog can return.
                    f.DialogResult = DialogResult.Cancel;
                }
            };
        }

        /// <summary>A step that works the dialog once it is shown, so that the dialogs it opens get the next steps.</summary>
        private static Action<Form> Later(Action<Form> step)
        {
            // BeginInvoke posts the step to the form's message loop, so it runs after ShowDialog
            // has started; it is wrapped in Step again because the outer wrapper only covers the
            // posting.
            return f => f.BeginInvoke((Action)(() => Step(step)(f)));
        }

        /// <summary>Opens the route point's visit as the register does.</summary>
        private static void Visit(int id)
        {
            // Opens the visit for the address id with no document action, the same way the
            // register does.
            FormRoute form = new FormRoute();
            form.FormRoutesLoad(id, DocActions.Undefine);
            form.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            form.Dispose();
        }

        /// <summary>The visit's state: work done, the order button's text, the result list enabled.</summary>
        private static string State(Form route)
        {
            return F<CheckBox>(route, "cbWorkDone").Checked + " " + F<Button>(route, "btnMakeOrder").Text + " "
                + F<ComboBox>(route, "comboRejection").Enabled;
        }

        /// <summary>
        /// Calls the register's private CanWorkHere for the selected route point, on the UI thread.
        /// </summary>
        private static bool CanWorkHere(FormReestr reestr)
        {
            bool ok = false;
            // The result is set inside the UI thread delegate and read once Ui.Run has returned.
            Ui.Run(() => ok = (bool)typeof(FormReestr).GetMethod("CanWorkHere", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(reestr, null));
            return ok;
        }

        /// <summary>A customer, its address and a survey there: a heading, a text, a number, a yes/no, a single and a multiple choice.</summary>
        private static void AddSurvey(int id, int idAddress)
        {
            // The customer and address share the address id, and the customer gets a balance of
            // 100.
            Exec("INSERT INTO Customer (Id, Name, CurrentSaldo) VALUES (@p0, @p1, 100)", idAddress, "Клиент " + idAddress);
            Exec("INSERT INTO DeliveryAddress (Id, IdCustomer, Name) VALUES (@p0, @p0, @p1)", idAddress, "Адрес " + idAddress);
            Exec("INSERT INTO Survey (Id, Name) VALUES (@p0, @p1)", id, "Анкета " + id);
            Exec("INSERT INTO SurveyPoints (IdSurvey, IdAddress, Exclude) VALUES (@p0, @p1, 0)", id, idAddress);
            // Question ids start at the id rounded down to ten: for 7031 the heading is 7030, with
            // the questions 7030-7035.
            int heading = id - id % 10;
            string[] questions = { "0|1.|Витрина", "1|1.1|Комментарий", "1|1.2|Число полок", "0|2.|Есть холодильник?", "0|3.|Главный поставщик",
                "0|4.|Какие соки есть" };
            for (int i = 0; i < questions.Length; i++)
            {
                string[] q = questions[i].Split('|');
                // The answer type is the question's index, 0 to 5, and the rows marked "1" become
                // children of the heading.
                Exec("INSERT INTO SurveyQuestions (Id, IdSurvey, IdParent, Nomer, QuestionText, AnswerType) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    heading + i, id, q[0] == "1" ? heading : 0, q[1], q[2], i);
            }
            // Items attach to the question at heading + index: 4 is the single choice, 5 the
            // multiple choice.
            foreach (string item in new[] { "4|1|Мы", "4|2|Другие", "5|1|Яблочный", "5|2|Томатный", "5|3|Апельсиновый" })
            {
                string[] a = item.Split('|');
                Exec("INSERT INTO SurveyAnswerItems (IdSurvey, IdQuestion, IdItem, ItemText) VALUES (@p0, @p1, @p2, @p3)", id, heading + int.Parse(a[0]), int.Parse(a[1]), a[2]);
            }
        }

        /// <summary>The saved answers of the survey, in question order.</summary>
        private static string Answers(int idSurvey)
        {
            // Answers are found through the survey's actions, so every address answering the
            // survey contributes.
            using (SqlCeCommand command = new SqlCeCommand("SELECT a.Answer FROM SurveyAnswers a INNER JOIN SurveyActions s ON s.Id = a.IdAction WHERE s.IdSurvey = @p0 ORDER BY a.IdQuestion"))
            {
                command.Parameters.AddWithValue("@p0", idSurvey);
                // ReadValues returns rows as object arrays, and the first column of each is joined
                // with '|'.
                return string.Join("|", Data.Database.ReadValues(command, 0).Cast<object[]>().Select(r => r[0]));
            }
        }

        /// <summary>The survey form's question, whether Next is enabled, and its close item's text.</summary>
        private static string Question(Form survey)
        {
            // The caption is trimmed at its end so that trailing whitespace does not enter the
            // compared text.
            return F<Label>(survey, "labQuestionCaption").Text.TrimEnd() + " " + F<Button>(survey, "btnNext").Enabled + " "
                + F<MenuItem>(survey, "miClose").Text;
        }

        /// <summary>
        /// A customer, address and route point all with the same id; a null Nomer or DayOfWeek is
        /// stored as a database null.
        /// </summary>
        private static void AddPoint(int id, int? nomer, int? dayOfWeek, bool makeOrder, bool makeCash)
        {
            Exec("INSERT INTO Customer (Id, Name, CurrentSaldo) VALUES (@p0, @p1, 100)", id, "Клиент " + id);
            Exec("INSERT INTO DeliveryAddress (Id, IdCustomer, Name) VALUES (@p0, @p0, @p1)", id, "Адрес " + id);
            // Boxing a null int? gives null, so the ?? operator turns it into DBNull.Value for the
            // parameter.
            Exec("INSERT INTO RoutePoint (Id, Code, Nomer, DayOfWeek, IdCustomer, IdAddress, MakeOrder, MakeCash, MakePlat) VALUES (@p0, @p0, @p1, @p2, @p0, @p0, @p3, @p4, 0)",
                id, (object)nomer ?? DBNull.Value, (object)dayOfWeek ?? DBNull.Value, makeOrder, makeCash);
        }

        /// <summary>Removes the rows of 7000-7999 the tests add; surveys found stay on until the mode is checked again.</summary>
        private static void RemoveAll()
        {
            // Rows are removed from the dependent tables first, and addresses before their
            // customers.
            Exec("DELETE FROM RoutePointAction WHERE IdAddress BETWEEN 7000 AND 7999");
            Exec("DELETE FROM [Order] WHERE IdCustomer BETWEEN 7000 AND 7999");
            Exec("DELETE FROM Cash WHERE IdCustomer BETWEEN 7000 AND 7999");
            // Answers are matched by question id, which falls in 7000-7999 because question ids
            // are built from the survey id.
            Exec("DELETE FROM SurveyAnswers WHERE IdQuestion BETWEEN 7000 AND 7999");
            foreach (string table in new[] { "SurveyActions", "SurveyPoints", "SurveyQuestions", "SurveyAnswerItems" })
            {
                Exec("DELETE FROM " + table + " WHERE IdSurvey BETWEEN 7000 AND 7999");
            }
            foreach (string table in new[] { "Survey", "RoutePoint", "DeliveryAddress", "Customer" })
            {
                Exec("DELETE FROM " + table + " WHERE Id BETWEEN 7000 AND 7999");
            }
            // Resets the private static _useSurveys flag of ApplicationMode to false after the
            // rows are gone.
            typeof(ApplicationMode).GetField("_useSurveys", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        /// <summary>Today's RoutePointAction row of the address: the columns joined with '|'.</summary>
        private static string Action(int idAddress, string columns)
        {
            // The column list is placed into the SQL text as given, while the address and today's
            // date are passed as parameters.
            using (SqlCeCommand command = new SqlCeCommand("SELECT " + columns + " FROM RoutePointAction WHERE IdAddress = @p0 AND DateAction = @p1"))
            {
                command.Parameters.AddWithValue("@p0", idAddress);
                command.Parameters.AddWithValue("@p1", DateTime.Today);
                // Each row's values are joined with '|', and the rows are joined again, so a null
                // column shows as an empty field, as in "0||127".
                return string.Join("|", Data.Database.ReadValues(command, 0).Cast<object[]>().Select(r => string.Join("|", r)));
            }
        }

        /// <summary>The register's route list, the points 7000-7999: id, customer, address, balance, closed.</summary>
        private static string[] Routes(FormReestr reestr)
        {
            string[] rows = null;
            // The balance uses "0.##", so 100 shows as "100" and -200 as "-200", and a null Closed
            // column shows as empty text.
            Ui.Run(() => rows = F<BindingSource>(reestr, "dsRoutesBindingSource").Cast<System.Data.DataRowView>()
                .Where(r => (int)r["Id"] >= 7000 && (int)r["Id"] < 8000)
                .Select(r => r["Id"] + " " + r["Name"] + " " + r["Address"] + " " + ((decimal)r["CurrentSaldo"]).ToString("0.##") + " " + r["Closed"]).ToArray());
            return rows;
        }

        private static void Select(FormReestr reestr, int id)
        {
            Ui.Run(() =>
            {
                BindingSource source = F<BindingSource>(reestr, "dsRoutesBindingSource");
                // Moves the register's route list to the row whose Id matches, on the UI thread.
                source.Position = source.Find("Id", id);
            });
        }

        /// <summary>The user's click on a menu item (on the UI thread).</summary>
        private static T F<T>(object owner, string name)
        {
            // Reads the named member of the owner through Ui.Field, which is how the tests reach
            // controls, menu items and binding sources.
            return Ui.Field<T>(owner, name);
        }

        private static void Click(Form form, string item)
        {
            // PerformClick raises the menu item's Click event as the user's choice would.
            F<MenuItem>(form, item).PerformClick();
        }

        private static void Exec(string sql, params object[] values)
        {
            using (SqlCeCommand command = new SqlCeCommand(sql))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // The values bind to @p0, @p1 and so on in order, so SQL that repeats @p0
                    // reuses the first value.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                Data.Database.InsertUpdateDelete(command);
            }
        }
    }
}
