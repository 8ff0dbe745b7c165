/*
 * Tests drive the payment register (FormReestr), the dialogs it opens and FormReports much as a
 * user would, then check the database with App.Scalar. Each test calls App.Start, seeds rows
 * through AddCustomer, AddDocument and AddCash, and undoes them in a finally block through
 * RemoveCustomer, so no seeded Cash, Document or Customer rows outlive the test. Ui.Run executes
 * code on the UI thread. Ui.Answer runs an action, answers each window it opens with the given
 * steps in order, and returns the message texts it met. Any GlobalCache.I setting a test changes
 * is put back in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows.Forms;
using SollaVan.Business;
using SollaVan.Business.Reports;
using SollaVan.Resources;
using SollaVan.UI;
using Xunit;

namespace SollaVan.Tests
{
    /// <summary>
    /// Payments, debts, the register's views and filters, and the reports (jobs J3, J4, J10, J15),
    /// with customers, subjects and documents 9000-9999.
    /// </summary>
    public class PaymentTests
    {
        /// <summary>
        /// Saldo starts at 1000. A new payment of 300 leaves 700. Editing it to 250 gives 750, so
        /// the old 300 is returned before the new sum is taken. Copying the 250 brings the saldo
        /// down to 500, and deleting the copy brings it back to 750.
        /// </summary>
        [Fact]
        public void PaymentIsCreatedEditedCopiedAndDeletedFromTheRegister()
        {
            App.Start();
            AddCustomer(9001, 1000);
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                Click(reestr, "miReestrPayment");
                Assert.Equal("Платежи", reestr.Text);
                // The new payment takes its customer from this point, as the query for IdCustomer
                // 9001 right after it shows.
                GlobalCache.I.customerPoint.IdCustomer = 9001;
                Ui.Answer(() => Tap(reestr, "miNew"), Pay("300"));
                int id = Convert.ToInt32(App.Scalar("SELECT Id FROM Cash WHERE IdCustomer = 9001"));
                // The document number comes from the row's Id plus OffsetPayment. For example, Id
                // 5 with an offset of 1000 gives NDoc 1005.
                Assert.Equal(id + GlobalCache.I.OffsetPayment, Convert.ToInt32(App.Scalar("SELECT NDoc FROM Cash WHERE Id = " + id)));
                Assert.Equal(700m, Saldo(9001));
                Assert.True(Select(reestr, id));

                Ui.Answer(() => Tap(reestr, "miEdit"), Pay("250"));
                Assert.Equal(250m, Convert.ToDecimal(App.Scalar("SELECT Summa FROM Cash WHERE Id = " + id)));
                Assert.Equal(750m, Saldo(9001));

                // The row is chosen again so that the copy is made from this payment and not from
                // whatever row the list moved to after the edit.
                Select(reestr, id);
                Ui.Answer(() => Tap(reestr, "miCopy"), Pay("250"));
                // The test relies on the copy getting the highest Id among the customer's Cash
                // rows.
                int copy = Convert.ToInt32(App.Scalar("SELECT MAX(Id) FROM Cash WHERE IdCustomer = 9001"));
                Assert.NotEqual(id, copy);
                Assert.Equal(500m, Saldo(9001));

                Assert.True(Select(reestr, copy));
                // Reply(DialogResult.Yes) answers the confirmation question, and its text is
                // returned in messages.
                List<string> messages = Ui.Answer(() => Tap(reestr, "miDelete"), Ui.Reply(DialogResult.Yes));
                Assert.Equal(new[] { "Удалить документ?" }, messages);
                Assert.Equal(1, Convert.ToInt32(App.Scalar("SELECT COUNT(*) FROM Cash WHERE IdCustomer = 9001")));
                Assert.Equal(750m, Saldo(9001));
                // A false result shows that the deleted row has left the list as well as the
                // table.
                Assert.False(Select(reestr, copy));
            }
            finally
            {
                // These steps run even after a failed assertion, so the next test finds the
                // register closed and no 9001 rows left.
                App.CloseReestr(reestr);
                RemoveCustomer(9001);
            }
        }

        [Fact]
        public void RegisterRefusesATiedPaymentsEditAnExportedPaymentsDeleteAndWorkPastTheDemoLimit()
        {
            App.Start();
            AddCustomer(9011, 100);
            // This payment is tied to document 9011 through Doc_Id and has Status 0.
            AddCash(1, 9011, 10m, 0, 9011, 0, DateTime.Now);
            // This payment has no document and Status 1, which the register treats as exported.
            AddCash(2, 9011, 20m, 1, 0, 0, DateTime.Now);
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                Click(reestr, "miReestrPayment");
                int tied = Convert.ToInt32(App.Scalar("SELECT Id FROM Cash WHERE IdCustomer = 9011 AND Doc_Id = 9011"));
                int exported = Convert.ToInt32(App.Scalar("SELECT Id FROM Cash WHERE IdCustomer = 9011 AND Status = 1"));
                Select(reestr, tied);
                // Single() requires exactly one message to have been shown, with no payment dialog
                // opened.
                Assert.Contains("изменить его можно в режиме", Ui.Answer(() => Tap(reestr, "miEdit")).Single());
                Assert.Contains("его копирование невозможно", Ui.Answer(() => Tap(reestr, "miCopy")).Single());
                Select(reestr, exported);
                Assert.Equal(new[] { "Документ экспортирован, его удаление запрещено" }, Ui.Answer(() => Tap(reestr, "miDelete")));
                // The business object refuses the delete on its own, without the form's check.
                Assert.False(new Payment(exported).Delete());

                // If GetCountPayment counts these Cash rows, the loop adds 6 - count rows and
                // brings the total to 6. For example, a count of 2 adds four rows. When the count
                // is already above 5, nothing is added.
                int count = Services.GetCountPayment();
                for (int i = count; i <= 5; i++)
                {
                    AddCash(3, 9011, 1m, 0, 0, 0, DateTime.Now);
                }
                // No step is passed, so the refusal message is expected instead of a payment
                // dialog.
                List<string> messages = Ui.Answer(() => Tap(reestr, "miNew"));
                Assert.Equal(new[] { "В демонстрационной версии число платежей ограничено.\nОбратитесь к разработчику" }, messages);
            }
            finally
            {
                App.CloseReestr(reestr);
                RemoveCustomer(9011);
            }
        }

        [Fact]
        public void RequiredReceiptNumberMustBeGivenWithSixCharactersAndTheNextOneIsOffered()
        {
            App.Start();
            AddCustomer(9041, 0);
            FormReestr reestr = null;
            // The setting is switched on before the register opens and is reset in the finally
            // block.
            GlobalCache.I.EssentialPaySlipNumber = true;
            try
            {
                reestr = App.OpenReestr();
                Click(reestr, "miReestrPayment");
                GlobalCache.I.customerPoint.IdCustomer = 9041;
                // The flag starts as true, so the assertion also fails if the step never runs.
                bool enabledWithoutNumber = true;
                List<string> messages = Ui.Answer(() => Tap(reestr, "miNew"), f =>
                {
                    Ui.Field<TextBox>(f, "tbSumma").Text = "10";
                    Ui.Field<TextBox>(f, "tbPaySlip").Text = string.Empty;
                    enabledWithoutNumber = Ui.Field<MenuItem>(f, "miSave").Enabled;
                    Ui.Field<TextBox>(f, "tbPaySlip").Text = "123";
                    // The two saves are posted with BeginInvoke so that they run after this step
                    // returns. The message raised by the first save, with the three-character
                    // "123", is then answered by the Reply(OK) that follows.
                    f.BeginInvoke((Action)(() =>
                    {
                        Tap(f, "miSave");
                        Ui.Field<TextBox>(f, "tbPaySlip").Text = "000123";
                        Tap(f, "miSave");
                    }));
                }, Ui.Reply(DialogResult.OK));
                Assert.False(enabledWithoutNumber);
                Assert.Equal(new[] { "Длина номера квитанции должна быть 6 символов" }, messages);
                // The receipt number is stored as typed, leading zeros included.
                Assert.Equal("000123", App.Scalar("SELECT PaySlip FROM Cash WHERE IdCustomer = 9041"));
                string next = null;
                // The next dialog offers the last number plus one at the same width, so "000123"
                // is followed by "000124". Cancel raises a question that Reply(Yes) answers.
                Ui.Answer(() => Tap(reestr, "miNew"), f =>
                {
                    next = Ui.Field<TextBox>(f, "tbPaySlip").Text;
                    f.BeginInvoke((Action)(() => Tap(f, "miCancel")));
                }, Ui.Reply(DialogResult.Yes));
                Assert.Equal("000124", next);
            }
            finally
            {
                GlobalCache.I.EssentialPaySlipNumber = false;
                // Clearing LastPaySlipNumber keeps other tests from being offered numbers that
                // follow this one.
                GlobalCache.I.LastPaySlipNumber = string.Empty;
                App.CloseReestr(reestr);
                RemoveCustomer(9041);
            }
        }

        [Fact]
        public void PaymentValidAcceptsUpToTheWaybillsRemainderAndNoZeroOrNegativeSum()
        {
            App.Start();
            AddCustomer(9021, 0);
            // The waybill's Summa is 500 with 120 already paid in SummaCash.
            AddDocument(9021, 9021, DateTime.Today, 500m, 120m, "", 0, false);
            try
            {
                Payment payment = new Payment(new Waybill(9021));
                // A payment built from the waybill proposes the remainder: 500 - 120 = 380.
                Assert.Equal(380m, payment.Summa);
                Assert.True(payment.Valid());
                // One cent above the remainder is refused.
                payment.Summa = 380.01m;
                Assert.False(payment.Valid());
                // ErrorMessage is static, so it holds the text from the most recent Valid call.
                Assert.Equal("Сумма оплаты превышает сумму по накладной", Payment.ErrorMessage);
                payment.Summa = 0;
                Assert.False(payment.Valid());
                Assert.Equal("Сумма не может быть равна нулю", Payment.ErrorMessage);
                // A payment with no waybill has no upper limit, so 100000 passes while negative
                // sums still fail.
                payment = new Payment();
                payment.Summa = -1;
                Assert.False(payment.Valid());
                Assert.Equal("Сумма не может быть отрицательной", Payment.ErrorMessage);
                payment.Summa = 100000;
                Assert.True(payment.Valid());
            }
            finally
            {
                RemoveCustomer(9021);
            }
        }

        [Fact]
        public void WaybillsPaymentIsEditedWithItsPaidSumAndDeletedAlsoWithoutTheWaybill()
        {
            App.Start();
            AddCustomer(9051, 500);
            // Saldo 500, document sum 500, nothing paid yet.
            AddDocument(9051, 9051, DateTime.Today, 500m, 0m, "", 0, false);
            try
            {
                Payment payment = new Payment(new Waybill(9051));
                payment.Summa = 200;
                Assert.True(payment.Create());
                int id = Convert.ToInt32(App.Scalar("SELECT Id FROM Cash WHERE IdCustomer = 9051"));
                payment = new Payment(id);
                payment.Summa = 150;
                // Saving a reloaded payment at 150 after creating it at 200 sets both Cash.Summa
                // and Document.SummaCash to 150. The saldo goes 500 → 300 → 350, because the old
                // 200 is returned first.
                Assert.True(payment.Save());
                Assert.Equal("150 150 350", Convert.ToDecimal(App.Scalar("SELECT Summa FROM Cash WHERE Id = " + id)).ToString("0.##") + " "
                    + Convert.ToDecimal(App.Scalar("SELECT SummaCash FROM Document WHERE Id = 9051")).ToString("0.##") + " " + Saldo(9051).ToString("0.##"));
                Assert.True(new Payment(id).Delete());
                Assert.Equal(0m, Convert.ToDecimal(App.Scalar("SELECT SummaCash FROM Document WHERE Id = 9051")));
                Assert.Equal(500m, Saldo(9051));

                // A payment whose waybill a later import no longer brings is still deleted.
                AddCash(2, 9051, 50m, 0, 9052, 0, DateTime.Now);
                // Doc_Id 9052 names no seeded document, yet Delete succeeds and the saldo rises by
                // the 50: 500 + 50 = 550.
                Assert.True(new Payment(Convert.ToInt32(App.Scalar("SELECT Id FROM Cash WHERE IdCustomer = 9051"))).Delete());
                Assert.Equal("0 550", App.Scalar("SELECT COUNT(*) FROM Cash WHERE IdCustomer = 9051") + " " + Saldo(9051).ToString("0.##"));
            }
            finally
            {
                RemoveCustomer(9051);
            }
        }

        /// <summary>
        /// Customer 9002 owes 700, matching document 9002 (500, due yesterday, PayToday, with a
        /// note) plus document 9003 (200, subject 9002, due in ten days).
        /// </summary>
        [Fact]
        public void DebtIsPaidPaidInFullAndItsPaymentsDeletedFromTheDebtorsView()
        {
            App.Start();
            AddCustomer(9002, 700);
            Exec("INSERT INTO Subject (Id, Name) VALUES (9002, 'Субъект 9002')");
            AddDocument(9002, 9002, DateTime.Today.AddDays(-1), 500m, 0m, "примечание", 0, true);
            AddDocument(9003, 9002, DateTime.Today, 200m, 0m, "", 9002, false, DateTime.Today.AddDays(10));
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                Click(reestr, "miPlatByDoc");
                Assert.Equal(Strings.Debitorka, reestr.Text);
                MenuItem newPayment = Ui.Field<MenuItem>(reestr, "miNew");
                Assert.Equal("Новый платеж True", newPayment.Text + " " + newPayment.Enabled);
                // With no filter, the debtors list shows 700 for the customer.
                Assert.Equal(700m, Debt(reestr, 9002));
                // A due-date filter of today keeps only document 9002, which was due yesterday.
                // The debt drops to 500, and the brackets in the title mark an active filter.
                Ui.Answer(() => Tap(reestr, "miFilterPaymentDate"), f =>
                {
                    Ui.Field<DateTimePicker>(f, "dtpPaymentDate").Value = DateTime.Today;
                    Tap(f, "miOk");
                });
                Assert.Equal("[" + Strings.Debitorka + "]", reestr.Text);
                Assert.Equal("Фильтр по сроку оплаты " + DateTime.Today.ToShortDateString(), Ui.Field<StatusBar>(reestr, "statusBarReestr").Text);
                Assert.Equal(500m, Debt(reestr, 9002));

                // The steps below run on the UI thread, so they store what they see here, and the
                // assertions run only after Ui.Answer has returned. Any exception is kept in error
                // so that the documents form is closed in every case.
                var seen = new Dictionary<string, object>();
                Exception error = null;
                // miOpen opens the customer's documents form. Its step posts the whole batch with
                // BeginInvoke. The remaining answers go, in order, to the payment dialog opened by
                // miPay and to a question answered with Yes.
                Ui.Answer(() => Tap(reestr, "miOpen"), f => f.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        BindingSource documents = Ui.Field<BindingSource>(f, "bsDocumentsBindingSource");
                        // The register's due-date filter carries into this form: a bracketed title
                        // and one document.
                        seen["due"] = f.Text + " " + documents.Count;
                        Tap(f, "miClearFilter");
                        seen["all"] = f.Text + " " + documents.Count;
                        Tap(f, "miPayToday");
                        seen["today"] = f.Text + " " + documents.Count;
                        Tap(f, "miClearFilter");
                        MenuItem subjects = Ui.Field<MenuItem>(f, "miFilterSubject");
                        // The subject filter leaves only document 9003, the one with subject 9002.
                        subjects.MenuItems.Cast<MenuItem>().First(m => m.Text == "Субъект 9002").PerformClick();
                        seen["subject"] = documents.Count + " " + Field(documents, "Id");
                        Tap(f, "miPayToday");
                        // Adding the pay-today filter to the subject filter leaves nothing,
                        // because document 9003 has PayToday false.
                        seen["none"] = documents.Count;
                        Tap(f, "miClearFilter");
                        Ui.Tap(Ui.Field<DataGrid>(f, "gridDocuments"), 1);
                        seen["tapped"] = documents.Position;
                        documents.Position = 0;
                        // The documents' row order isn't fixed, so the list is walked to document
                        // 9002.
                        while (Field(documents, "Id") != "9002")
                        {
                            documents.Position++;
                        }
                        // SrokOpl equals yesterday's date, hence the expired-yesterday text.
                        // Column 0 of the grid shows the NDoc "Н-9002".
                        seen["due text"] = Ui.Field<Label>(f, "labelSrokOpl").Text + "|" + Ui.Field<Label>(f, "labelNote").Text + "|"
                            + Ui.Field<DataGrid>(f, "gridDocuments")[documents.Position, 0];
                        // The dialog opened by miPay proposes the full 500, and the answer enters
                        // 200, so SummaCash becomes 200 and 300 remains.
                        Tap(f, "miPay");
                        seen["pay"] = Field(documents, "SummaCash") + " " + Field(documents, "SummaOst");
                        // miPayAll pays the remaining 300: SummaCash reaches 500 and the saldo
                        // falls from 700 to 200.
                        Tap(f, "miPayAll");
                        seen["pay all"] = Field(documents, "SummaCash") + " " + Saldo(9002);
                        // Deleting the document's payments returns SummaCash to 0 and the saldo to
                        // 700.
                        Tap(f, "miDeletePlat");
                        seen["deleted"] = Field(documents, "SummaCash") + " " + Saldo(9002);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    f.Close();
                })), f =>
                {
                    ComboBox subject = Ui.Field<ComboBox>(f, "comboSubject");
                    // In this view the payment dialog shows the subject combo box.
                    seen["payment"] = f.Text + " " + Ui.Field<TextBox>(f, "tbSumma").Text + " " + subject.Visible;
                    subject.SelectedValue = 9002;
                    Ui.Field<TextBox>(f, "tbSumma").Text = "200";
                    Tap(f, "miSave");
                    // This read happens while the customer has a single Cash row, so it checks
                    // that the chosen subject was stored.
                    seen["cash"] = App.Scalar("SELECT IdSubject FROM Cash WHERE IdCustomer = 9002");
                }, Ui.Reply(DialogResult.Yes));
                Assert.Null(error);
                Assert.Equal("[Клиент 9002] 1", seen["due"]);
                Assert.Equal("Клиент 9002 2", seen["all"]);
                Assert.Equal("[Клиент 9002] 1", seen["today"]);
                Assert.Equal("1 9003", seen["subject"]);
                Assert.Equal(0, seen["none"]);
                Assert.Equal(1, seen["tapped"]);
                Assert.Equal("Срок оплаты истек вчера|примечание|Н-9002", seen["due text"]);
                Assert.Equal("Оплата накладной " + 500m.ToString("N") + " True", seen["payment"]);
                Assert.Equal(9002, Convert.ToInt32(seen["cash"]));
                Assert.Equal("200 300", seen["pay"]);
                Assert.Equal("500 200", seen["pay all"]);
                Assert.Equal("0 700", seen["deleted"]);

                // a due date before every document leaves no debtor; a double tap on the empty list opens nothing
                Ui.Answer(() => Tap(reestr, "miFilterPaymentDate"), f =>
                {
                    // A due date two days back precedes both documents' due dates, so the debtors
                    // list ends up empty.
                    Ui.Field<DateTimePicker>(f, "dtpPaymentDate").Value = DateTime.Today.AddDays(-2);
                    Tap(f, "miOk");
                });
                Assert.Empty(Ui.Field<BindingSource>(reestr, "dsPlatByDocBindingSource"));
                // An empty list returned from Ui.Answer means the double click showed no message
                // and opened no window.
                Assert.Empty(Ui.Answer(() => Ui.Click(reestr, "gridReestr_DoubleClick")));
            }
            finally
            {
                App.CloseReestr(reestr);
                Exec("DELETE FROM Subject WHERE Id = 9002");
                RemoveCustomer(9002);
            }
        }

        /// <summary>
        /// Payments stay deletable only while they are dated today and not exported. Moving DateDoc
        /// back one day blocks deletion, and so does Status 1 even with today's date.
        /// </summary>
        [Fact]
        public void PaymentsOfAnExportedOrArchivedDocumentPaymentAreNotDeleted()
        {
            App.Start();
            AddCustomer(9031, 0);
            AddDocument(9031, 9031, DateTime.Today, 500m, 10m, "", 0, false);
            AddCash(1, 9031, 10m, 0, 9031, 0, DateTime.Now);
            try
            {
                Assert.True(new Waybill(9031).DeletePaymentsAllow());
                Exec("UPDATE Cash SET DateDoc = @p0 WHERE IdCustomer = 9031", DateTime.Today.AddDays(-1));
                Assert.False(new Waybill(9031).DeletePaymentsAllow());
                Exec("UPDATE Cash SET DateDoc = @p0, Status = 1 WHERE IdCustomer = 9031", DateTime.Now);
                Assert.False(new Waybill(9031).DeletePaymentsAllow());
            }
            finally
            {
                RemoveCustomer(9031);
            }
        }

        [Fact]
        public void RegisterSwitchesViewsFiltersSortsAndSavesItsChoicesOnExit()
        {
            App.Start();
            AddCustomer(9004, 40);
            Exec("INSERT INTO Subject (Id, Name) VALUES (9004, 'Субъект 9004')");
            // NDoc 9001 is tied to document 9004 and subject 9004. NDoc 9002 has neither.
            AddCash(9001, 9004, 10m, 0, 9004, 9004, DateTime.Now);
            AddCash(9002, 9004, 20m, 0, 0, 0, DateTime.Now);
            AddDocument(9004, 9004, DateTime.Today, 40m, 0m, "", 0, false);
            int byDoc = Convert.ToInt32(App.Scalar("SELECT Id FROM Cash WHERE IdCustomer = 9004 AND Doc_Id = 9004"));
            int withoutDoc = Convert.ToInt32(App.Scalar("SELECT Id FROM Cash WHERE IdCustomer = 9004 AND Doc_Id = 0"));
            FormReestr reestr = null;
            try
            {
                reestr = App.OpenReestr();
                BindingSource payments = Ui.Field<BindingSource>(reestr, "dsPaymentsBindingSource");
                StatusBar statusBar = Ui.Field<StatusBar>(reestr, "statusBarReestr");
                // A second click on the current view's item switches to its archive, and a further
                // click switches back. This is why the payment item reads "Архив платежей" once
                // payments are shown.
                Click(reestr, "miReestrOrder");
                Assert.Equal("Архив заказов", reestr.Text);
                Click(reestr, "miReestrOrder");
                Assert.Equal("Заказы", reestr.Text);
                Click(reestr, "miReestrRoute");
                Assert.Equal("Маршруты", reestr.Text);
                Click(reestr, "miReestrPayment");
                Assert.Equal("Платежи", reestr.Text);
                Assert.Equal("Архив платежей", Ui.Field<MenuItem>(reestr, "miReestrPayment").Text);
                DataGrid grid = Ui.Field<DataGrid>(reestr, "gridReestr");
                // Tapping grid row 1 needs at least two payment rows, which customer 9004 has.
                Ui.Run(() => Ui.Tap(grid, 1));
                Assert.Equal(1, payments.Position);
                Click(reestr, "miPlatByDoc");
                Ui.Run(() => Ui.Tap(grid, 0));
                BindingSource debtors = Ui.Field<BindingSource>(reestr, "dsPlatByDocBindingSource");
                // The test expects customer 9004 to be the only debtor listed.
                Assert.Equal("0 of 1", debtors.Position + " of " + debtors.Count);
                Click(reestr, "miReestrPayment");

                Click(reestr, "miFilterPlatByDoc");
                Assert.Equal("[Платежи]", reestr.Text);
                Assert.Equal("Doc_Id>0", payments.Filter);
                Assert.True(Select(reestr, byDoc));
                Assert.False(Select(reestr, withoutDoc));
                Click(reestr, "miFilterPlatWithoutDoc");
                Assert.Equal("Doc_Id=0", payments.Filter);
                // The two document filters exclude each other, so choosing one clears the other's
                // check mark.
                Assert.False(Ui.Field<MenuItem>(reestr, "miFilterPlatByDoc").Checked);
                Assert.True(Select(reestr, withoutDoc));
                Click(reestr, "miClearFilter");
                Assert.Equal("Платежи", reestr.Text);
                Ui.Run(() => Ui.Field<MenuItem>(reestr, "miFilterSubject").MenuItems.Cast<MenuItem>().First(m => m.Text == "Субъект 9004").PerformClick());
                Assert.Equal("IdSubject=9004", payments.Filter);
                // The subject filter also goes to the orders source, while the document condition
                // goes only to payments.
                Assert.Equal("IdSubject=9004", Ui.Field<BindingSource>(reestr, "dsOrdersBindingSource").Filter);
                Assert.True(Select(reestr, byDoc));
                Assert.False(Select(reestr, withoutDoc));
                Click(reestr, "miClearFilter");

                Click(reestr, "miSortByCustomer");
                Assert.Equal("Name, DateDoc", payments.Sort);
                Click(reestr, "miSortByNDoc");
                Assert.Equal("NDoc", payments.Sort);

                Select(reestr, byDoc);
                object number = null;
                Ui.Run(() => number = Ui.Field<DataGrid>(reestr, "gridReestr")[payments.Position, 0]);
                Assert.Equal(9001, Convert.ToInt32(number));
                // The default status bar shows the customer's saldo of 40, formatted as currency
                // in Translator.Culture.
                Assert.Equal(Translator.GetString("Saldo") + " " + 40m.ToString("C", Translator.Culture), statusBar.Text);
                Click(reestr, "miSBShowSubject");
                Assert.Equal("Субъект 9004", statusBar.Text);
                // Switching the status bar to the subject clears ShowDefaultStatusBar. Closing the
                // register writes that setting out.
                Assert.False(GlobalCache.I.ShowDefaultStatusBar);

                Click(reestr, "miReestrPayment");
                Assert.Equal("Архив платежей", reestr.Text);
                // On close, column widths are saved under the grid name joined with the column
                // style name, for example "gridReestrdgcsSummaPayment" = 61.
                Ui.Field<DataGridColumnStyle>(reestr, "dgcsSummaPayment").Width = 61;
                Ui.Answer(() => reestr.Close(), Ui.Reply(DialogResult.Yes));
                // reestr is set to null because the form is already closed, so the finally block
                // gets null instead of the closed form.
                reestr = null;
                Assert.Equal("False", Data.FileAccess.GetUserSetting("ShowDefaultStatusBar", "?"));
                Assert.Equal("61", Data.FileAccess.GetUserSetting("gridReestrdgcsSummaPayment", "?"));
            }
            finally
            {
                App.CloseReestr(reestr);
                // Both the in-memory flag and the saved option are restored for later tests.
                GlobalCache.I.ShowDefaultStatusBar = true;
                Services.SaveAppOptions("ShowDefaultStatusBar", "True", true);
                Exec("DELETE FROM Subject WHERE Id = 9004");
                RemoveCustomer(9004);
            }
        }

        /// <summary>
        /// The IdSubject condition goes to both orders and payments, while ByDocuments adds
        /// Doc_Id&gt;0 or Doc_Id=0 only to payments. An explicit false is itself a condition,
        /// unlike a fresh object, which gives none. DueDate makes the filter non-empty without
        /// changing the payment string.
        /// </summary>
        [Fact]
        public void FilterStringsOfTheRegisterPutTheDocumentConditionOnPaymentsOnly()
        {
            FormReestr.FilterDefinition filter = new FormReestr.FilterDefinition();
            Assert.True(filter.IsEmpty);
            Assert.Equal(string.Empty, filter.PaymentFilterString);
            filter.IdSubject = 7;
            filter.ByDocuments = true;
            Assert.Equal("IdSubject=7", filter.OrderFilterString);
            Assert.Equal("IdSubject=7 AND Doc_Id>0", filter.PaymentFilterString);
            filter.IdSubject = 0;
            filter.ByDocuments = false;
            Assert.Equal(string.Empty, filter.OrderFilterString);
            Assert.Equal("Doc_Id=0", filter.PaymentFilterString);
            filter.Clear();
            filter.DueDate = DateTime.Today;
            Assert.False(filter.IsEmpty);
            Assert.Equal(string.Empty, filter.PaymentFilterString);
        }

        [Fact]
        public void ReportSumsThePaymentsPerSubjectForADayAndForAPeriod()
        {
            App.Start();
            AddCustomer(9005, 0);
            Exec("INSERT INTO Subject (Id, Name) VALUES (9005, 'Субъект 9005')");
            Exec("INSERT INTO Subject (Id, Name) VALUES (9006, 'Субъект 9006')");
            // Subject 9005 gets 300 now and 200.5 at today's midnight, 500.5 in all. Subject 9006
            // gets 150 dated yesterday.
            AddCash(1, 9005, 300m, 0, 0, 9005, DateTime.Now);
            AddCash(2, 9005, 200.5m, 0, 0, 9005, DateTime.Today);
            AddCash(3, 9005, 150m, 0, 0, 9006, DateTime.Today.AddDays(-1));
            FormReports reports = null;
            try
            {
                // The form is created and shown on the UI thread, where it fills the report for
                // today.
                Ui.Run(() =>
                {
                    reports = new FormReports();
                    reports.Show();
                });
                dsReports.dtSummaBySubjectDataTable table = Ui.Field<dsReports>(reports, "dsReports1").dtSummaBySubject;
                Assert.Equal(500.5m, Sum(table, "Субъект 9005"));
                // Yesterday's payment is outside the one-day report, so subject 9006 has no row at
                // all.
                Assert.Null(Sum(table, "Субъект 9006"));
                Assert.Equal(Total(table), Ui.Field<Label>(reports, "labelSubjectItog").Text);
                Assert.False(Ui.Field<DateTimePicker>(reports, "dtpSubject2").Visible);

                Ui.Run(() =>
                {
                    // Index 1 switches the report to a period, which shows the second date picker.
                    // The range from yesterday to today brings in subject 9006's 150.
                    Ui.Field<ComboBox>(reports, "comboBoxRSubject").SelectedIndex = 1;
                    Ui.Field<DateTimePicker>(reports, "dtpSubject1").Value = DateTime.Today.AddDays(-1);
                    Ui.Field<DateTimePicker>(reports, "dtpSubject2").Value = DateTime.Today;
                    Tap(reports, "menuItemRefresh");
                });
                Assert.True(Ui.Field<DateTimePicker>(reports, "dtpSubject2").Visible);
                Assert.Equal(500.5m, Sum(table, "Субъект 9005"));
                Assert.Equal(150m, Sum(table, "Субъект 9006"));
                Assert.Equal(Total(table), Ui.Field<Label>(reports, "labelSubjectItog").Text);
            }
            finally
            {
                if (reports != null)
                {
                    // The form was created on the UI thread, so it is disposed there too.
                    Ui.Run(() => reports.Dispose());
                }
                Exec("DELETE FROM Subject WHERE Id IN (9005, 9006)");
                RemoveCustomer(9005);
            }
        }

        /// <summary>
        /// The result is null when no row carries the subject's name, which is how a missing
        /// subject is told apart from a zero sum.
        /// </summary>
        private static decimal? Sum(DataTable table, string subject)
        {
            DataRow row = table.Rows.Cast<DataRow>().FirstOrDefault(r => subject.Equals(r["Name"]));
            return row == null ? (decimal?)null : Convert.ToDecimal(row["SummaBySubject"]);
        }

        private static string Total(dsReports.dtSummaBySubjectDataTable table)
        {
            // All rows are summed and formatted with "C" in the current culture, to be compared
            // with the label's text.
            return table.Rows.Cast<dsReports.dtSummaBySubjectRow>().Sum(r => r.SummaBySubject).ToString("C");
        }

        /// <summary>The user's click on a menu item of a form.</summary>
        private static void Click(Form form, string item)
        {
            Ui.Run(() => Ui.Field<MenuItem>(form, item).PerformClick());
        }

        /// <summary>The same click, made from the UI thread.</summary>
        private static void Tap(Form form, string item)
        {
            Ui.Field<MenuItem>(form, item).PerformClick();
        }

        /// <summary>A step that enters a sum in FormPayment and saves it.</summary>
        private static Action<Form> Pay(string summa)
        {
            // The step runs inside Ui.Answer on the UI thread, so it uses Tap and not Click.
            return f =>
            {
                Ui.Field<TextBox>(f, "tbSumma").Text = summa;
                Tap(f, "miSave");
            };
        }

        /// <summary>Moves the register's list to the row with the id, as a tap on it would.</summary>
        private static bool Select(FormReestr reestr, int id)
        {
            bool found = false;
            Ui.Run(() =>
            {
                BindingSource source = Ui.Field<BindingSource>(reestr, "dsPaymentsBindingSource");
                // Find returns -1 for a row missing from the filtered view. found then stays false
                // and the position is unchanged.
                int i = source.Find("Id", id);
                if (i >= 0)
                {
                    source.Position = i;
                    found = true;
                }
            });
            return found;
        }

        /// <summary>The customer's sum in the debtors list, with that row selected.</summary>
        private static decimal Debt(FormReestr reestr, int idCustomer)
        {
            // -1 is returned if the customer isn't listed. If several rows match, the last one
            // decides both the position and the sum.
            decimal debt = -1;
            Ui.Run(() =>
            {
                BindingSource debtors = Ui.Field<BindingSource>(reestr, "dsPlatByDocBindingSource");
                for (int i = 0; i < debtors.Count; i++)
                {
                    // Each item is a SqlCe RowView, and its UpdatableRecord gives typed access to
                    // the columns by ordinal.
                    SqlCeUpdatableRecord record = ((RowView)debtors[i]).UpdatableRecord;
                    if (record.GetInt32(record.GetOrdinal("Id")) == idCustomer)
                    {
                        debtors.Position = i;
                        debt = record.GetDecimal(record.GetOrdinal("SummaToPay"));
                    }
                }
            });
            return debt;
        }

        /// <summary>
        /// Reads the current row's column as a decimal and writes it with "0.##", so 200.00 becomes
        /// "200" and 9003 stays "9003".
        /// </summary>
        private static string Field(BindingSource source, string column)
        {
            SqlCeUpdatableRecord record = ((RowView)source.Current).UpdatableRecord;
            return record.GetDecimal(record.GetOrdinal(column)).ToString("0.##");
        }

        private static decimal Saldo(int idCustomer)
        {
            return Convert.ToDecimal(App.Scalar("SELECT CurrentSaldo FROM Customer WHERE Id = " + idCustomer));
        }

        private static void AddCustomer(int id, decimal saldo)
        {
            // The name "Клиент " + id is what the documents form shows as its title, for example
            // "Клиент 9002".
            Exec("INSERT INTO Customer (Id, Name, CurrentSaldo) VALUES (@p0, @p1, @p2)", id, "Клиент " + id, saldo);
        }

        /// <summary>Removes the customer with the payments and documents the test gave it.</summary>
        private static void RemoveCustomer(int id)
        {
            // Rows that point at the customer are removed before the customer itself.
            Exec("DELETE FROM Cash WHERE IdCustomer = @p0", id);
            Exec("DELETE FROM Document WHERE IdCustomer = @p0", id);
            Exec("DELETE FROM Customer WHERE Id = @p0", id);
        }

        private static void AddDocument(int id, int idCustomer, DateTime date, decimal summa, decimal summaCash, string note, int idSubject,
            bool payToday, DateTime? srokOpl = null)
        {
            // @p5 fills Summa, SummaSaldo and SummaOpl alike. IdInOwner repeats the Id under owner
            // 1, NDoc is "Н-" plus the Id, and SrokOpl falls back to the document date.
            Exec("INSERT INTO Document (Id, IdOwner, IdInOwner, IdCustomer, NDoc, DateDoc, SrokOpl, Summa, SummaSaldo, SummaOpl, SummaReturn, " +
                "SummaCash, Note, IdSubject, PayToday) VALUES (@p0, 1, @p0, @p1, @p2, @p3, @p4, @p5, @p5, @p5, 0, @p6, @p7, @p8, @p9)",
                id, idCustomer, "Н-" + id, date, srokOpl ?? date, summa, summaCash, note, idSubject, payToday);
        }

        private static void AddCash(int nDoc, int idCustomer, decimal summa, int status, int docId, int idSubject, DateTime date)
        {
            // No Id is inserted; the database assigns it, which is why the tests read Ids back
            // with queries.
            Exec("INSERT INTO Cash (NDoc, DateDoc, IdCustomer, Summa, Status, Doc_Id, IdSubject) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                nDoc, date, idCustomer, summa, status, docId, idSubject);
        }

        private static void Exec(string sql, params object[] values)
        {
            using (SqlCeCommand command = new SqlCeCommand(sql))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameters are named @p0, @p1 and so on in argument order, matching the
                    // placeholders in the SQL text.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                Data.Database.InsertUpdateDelete(command);
            }
        }
    }
}
