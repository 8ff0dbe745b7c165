/*
 * Drives a payment-entry dialog that creates, copies, edits or shows a payment for a customer,
 * optionally tied to a waybill. The caller first hands over the payment and mode through one of
 * the internal FormPayment_Load overloads; the Load event then builds the screen from that state,
 * and UpdateForm keeps the Save and Pay-all buttons in step as inputs change. Closing is the
 * single exit. It validates and copies the typed values into the payment, may offer to fill
 * pending surveys, and then saves or cancels. When surveys are on and routes are off, every
 * customer change starts a background thread that records incomplete surveys per delivery address
 * for Closing to read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SollaVan.Business;
using Microsoft.WindowsCE.Forms;
using System.Threading;

namespace SollaVan.UI
{
    public partial class FormPayment : Form
    {
        /// <summary>
        /// Its Customer flag marks the customer as fixed by the caller, which keeps the customer
        /// link disabled for new payments and stops the cached default customer from replacing it.
        /// </summary>
        EditConstraint UseConstraint = new EditConstraint();
        /// <summary>
        /// Serves both as the exact length a non-empty receipt number must have and as the
        /// zero-padding width for the auto-filled next number.
        /// </summary>
        const int cPAYSLIPLENGTH = 6;

        /// <summary>
        /// Set only from the edit overload when the mode is Read; it gates the inputs, the Save
        /// item and the whole Closing logic.
        /// </summary>
        bool readOnly;
        /// <summary>
        /// разрешаем ввод субъекта. Может быть разрешен только при присутствии субъекта в накладной
        /// </summary>
        bool _permitSelectSubject;

        /// <summary>
        /// A shared customer picker instance, reloaded before each use; its Tag carries the chosen
        /// customer back.
        /// </summary>
        FormCustomers formCustomers = GlobalCache.formCustomers;

        /// <summary>
        /// LinkLabel clicks still arrive when the link is styled as disabled, so linkCustomer_Click
        /// checks this flag instead.
        /// </summary>
        bool linkCustomerClick_Enabled = true;
        /// <summary>
        /// Tells Closing whether the close came from Save; any other close, such as Cancel, is
        /// treated as a cancel request.
        /// </summary>
        bool ClickOnButtonSave;
        /// <summary>
        /// Captured once in the constructor so linkCustomerSetEnabled can rebuild the font and
        /// colour from the originals rather than from an already restyled control.
        /// </summary>
        Font linkCustomerFont;
        Color linkCustomerColor;

        /// <summary>
        /// Keeps the survey prompt to at most one showing per form instance, even if saving then
        /// fails and the user presses Save again.
        /// </summary>
        bool userAskedAboutFillSurvey = false;

        /// <summary>
        /// Keyed by delivery-address id; it is created and used only under the same surveys-on,
        /// routes-off condition, and entries are kept across customer changes so an address is
        /// scanned once.
        /// </summary>
        Dictionary<int, PointSurvey> SurveyList;
        Thread thSurveyScan;

        Payment payment;

        internal class PointSurvey
        {
            /// <summary>
            /// A non-null value is what makes Closing offer the survey prompt for that address.
            /// </summary>
            internal SurveyCollection surveyCollection;
        }

        public FormPayment()
        {
            // The link's font and colour are read after InitializeComponent so that they are the
            // designed values.
            InitializeComponent();

            linkCustomerFont = linkCustomer.Font;
            linkCustomerColor = linkCustomer.ForeColor;

            if (ApplicationMode.UseSurveys && !ApplicationMode.UseRoute)
            {
                SurveyList = new Dictionary<int, PointSurvey>();
            }
        }

        /// <summary>
        /// Chosen by the caller through a FormPayment_Load overload before the form is shown; the
        /// Load event and SavePayment branch on it.
        /// </summary>
        DocActions FormPaymentState;

        /// <summary>
        /// Открытие формы для значения накладной
        /// </summary>
        internal void FormPayment_Load(Waybill waybill)
        {
            // A payment made against a waybill keeps the customer chosen by the caller. readOnly
            // stays false here, so waybill payments are always editable.
            if (waybill != null)
            {
                this.UseConstraint.Customer = true;
            }

            payment = new Payment(waybill);
            FormPaymentState = DocActions.New;
        }

        /// <summary>
        /// Открытие формы для редактирования или просмотра платежа
        /// </summary>
        internal void FormPayment_Load(Payment _payment, int idCustomer, DocActions formState)
        {
            // Zero for idCustomer means no required customer. Example: idCustomer 5 with a payment
            // whose customer id is 7 throws, while a payment customer id of 0 accepts 5.
            if (idCustomer > 0 && _payment.Customer.Id > 0 && _payment.Customer.Id != idCustomer)
            {
                throw new ArgumentException();
            }

            payment = _payment;
            if (idCustomer > 0)
            {
                UseConstraint.Customer = true;
                // Replaces whatever customer the payment had with the required one.
                payment.Customer = new Customer(idCustomer);
            }

            FormPaymentState = formState;
            readOnly = (formState == DocActions.Read);
        }

        private void FormPayment_Load(object sender, EventArgs e)
        {
            // Reset so that the result is decided only in Closing.
            DialogResult = DialogResult.None;

            if (FormPaymentState == DocActions.New)
            {
                if (payment.Waybill == null)
                    Text = "Новый платеж";
                else
                    Text = "Оплата накладной";
            }
            else
                Text = "Платеж №" + payment.InternalNDoc.ToString();

            miCancel.Text = readOnly ? "Закрыть" : "Отмена";
            // Edit and Read freeze the customer, Copy always allows a new one, and New allows one
            // only when the caller did not fix it.
            switch (FormPaymentState)
            {
                case DocActions.Read:
                case DocActions.Edit:
                    linkCustomerSetEnabled(false);
                    break;
                case DocActions.New:
                    linkCustomerSetEnabled(!UseConstraint.Customer);
                    break;
                case DocActions.Copy:
                    linkCustomerSetEnabled(true);
                    break;
            }

            tbSumma.ReadOnly = readOnly;
            tbPaySlip.ReadOnly = readOnly;
            miSave.Enabled = !readOnly;
            btnPayAll.Visible = !readOnly;

            // определяем режим работы с субъектом
            if (!ApplicationMode.UseSubject)
            {
                _permitSelectSubject = false;

                comboSubject.Visible = false;
                labelSubject.Visible = false;
                labelSubjectCap.Visible = false;
            }
            else
            {
                labelSubjectCap.Visible = true;

                if (readOnly)
                {
                    _permitSelectSubject = false;
                }
                else
                {
                    // With a waybill that already has a subject, the flag is not set here and
                    // stays false from its field default, so only the subject name is shown.
                    if (payment.Waybill == null)
                    {
                        // платеж без накладной
                        _permitSelectSubject = true;
                    }
                    else
                    {
                        // платеж с накладной
                        if (payment.Waybill.IdSubject == 0)
                        {
                            _permitSelectSubject = true;
                        }
                    }
                }

                if (_permitSelectSubject)
                {
                    // можно выбирать субъекта хозяйствования
                    if (NeedRefresh.SubjectsInPaymentCombo)
                    {
                        // Loads subject rows into this form's dataset only when the flag asks for
                        // it; the designer sets ClearBeforeFill, so a fill replaces the rows.
                        this.dtSubjectTableAdapter.Fill(this.dsOrders.dtSubject);
                    }

                    comboSubject.SelectedValue = payment.IdSubject;
                }
                else
                {
                    // только показать имя субъекта, без возможности выбора
                    labelSubject.Text = payment.NameSubject;
                }

                comboSubject.Visible = _permitSelectSubject;
                labelSubject.Visible = !_permitSelectSubject;
            }

            // поле для ввода номера чека
            tbPaySlip.Text = payment.PaySlipNumber;

            // показываем последний номер квитанции, заполняя автоматически новый номер
            if (FormPaymentState == DocActions.New &&
                GlobalCache.I.LastPaySlipNumber != string.Empty)
            {
                try
                {
                    // The cached number comes from the last successful CheckForSaving. Example:
                    // "000041" gives 41, then 42, shown as "000042"; a number already longer than
                    // six digits is not shortened. Text that is not a number leaves the payment's
                    // own number in place.
                    int newPaySlipNumber = Convert.ToInt32(GlobalCache.I.LastPaySlipNumber);
                    newPaySlipNumber++;

                    tbPaySlip.Text = newPaySlipNumber.ToString().PadLeft(cPAYSLIPLENGTH, '0');
                }
                catch (FormatException)
                {
                    // не удалось перевести значение из кэша в число
                }
            }

            if (FormPaymentState == DocActions.Edit)
            {
                // нам хочется показать баланс клиента без учета этого платежа
                payment.Customer.SaldoOnForm += payment.Summa;
            }

            // Formatted with "N" here and parsed back with Convert.ToDecimal in CheckForSaving, so
            // both use the current culture.
            tbSumma.Text = payment.Summa.ToString("N");

            if (!readOnly)
            {
                tbSumma.SelectAll();
                tbSumma.Focus();
            }

            // A new unconstrained payment starts with the customer last used in the app. This must
            // come before UpdateFormByNewCustomer, which reads payment.Customer and starts the
            // survey scan over its addresses.
            if (!this.UseConstraint.Customer && 
                GlobalCache.I.customerPoint.IdCustomer > 0 && 
                    FormPaymentState == DocActions.New)
            {
                payment.Customer = new Customer(GlobalCache.I.customerPoint.IdCustomer);
            }

            UpdateFormByNewCustomer();

            UpdateForm();
        }

        /// <summary>
        /// Recomputes button state from the current payment and controls. It runs on load, on
        /// subject and receipt-number changes, and after a customer change, but not while the
        /// amount is typed.
        /// </summary>
        private void UpdateForm()
        {
            this.SuspendLayout();

            #region Определяем доступность кнопки Оплатить все

            if (payment.Customer == null)
            {
                btnPayAll.Enabled = false;
            }
            else
            {
                if (payment.Waybill != null)
                {
                    // Pay-all is offered only when something positive is left to pay: the
                    // waybill's remaining sum, or the customer's balance as shown on the form.
                    btnPayAll.Enabled = (payment.Waybill.SummaToOpl > 0);
                }
                else
                {
                    btnPayAll.Enabled = (payment.Customer.SaldoOnForm > 0);
                }
            }

            #endregion

            #region Определяем доступность кнопки OK (сохранить)

            if (!readOnly)
            {
                // Save stays disabled while there is no customer with a positive id, while an
                // active subject combo has no selection, or while a required receipt number is
                // empty. The amount is only checked at Closing.
                if (
                    ((payment.Customer == null) || (payment.Customer.Id <= 0)) || 

                    (ApplicationMode.UseSubject &&
                     _permitSelectSubject && 
                     (comboSubject.SelectedIndex == -1))
                    ||
                    (GlobalCache.I.EssentialPaySlipNumber && tbPaySlip.Text == String.Empty)
                   )
                    miSave.Enabled = false;
                else 
                    miSave.Enabled = true;
                }

            #endregion

            this.ResumeLayout();
        }

        private void miSave_Click(object sender, EventArgs e)
        {
            ClickOnButtonSave = true;
            Close();
        }

        private void miCancel_Click(object sender, EventArgs e)
        {
            ClickOnButtonSave = false;
            Close();
        }

        /// <summary>
        /// Every close passes through here. Setting e.Cancel keeps the form open, DialogResult OK
        /// means saved, and Cancel means the user confirmed discarding the changes.
        /// </summary>
        private void FormPayment_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (readOnly) 
                return;

            if (!ClickOnButtonSave)
            {
                // Cancelling still runs the silent checks first, so the form's values reach the
                // payment before the Changed flag is read.
                if (!UserWantToCancelPayment())
                {
                    e.Cancel = true;
                    this.DialogResult = DialogResult.None;
                }
                else
                    this.DialogResult = DialogResult.Cancel;
            }
            else
            {
                // With messages on, the first failing check explains itself and focuses its field,
                // and the form stays open.
                if (CheckForSaving(true))
                {
                    if (ApplicationMode.UseSurveys && !ApplicationMode.UseRoute && 
                        !userAskedAboutFillSurvey)
                    {
                        // Waits for the background scan started by UpdateFormByNewCustomer, so
                        // SurveyList holds every delivery address of the current customer before
                        // it is read below. Each earlier scan was joined before the next one
                        // started, so no other thread touches SurveyList then.
                        thSurveyScan.Join();
                        bool dialogSendToAnketaShow = false;

                        foreach (int idCustomerPoint in payment.Customer.IdDeliveryAddressList)
                        {
                            // Any single address of the customer with incomplete surveys is enough
                            // to show the prompt.
                            if (SurveyList[idCustomerPoint].surveyCollection != null)
                            {
                                dialogSendToAnketaShow = true;
                                break;
                            }
                        }

                        if (dialogSendToAnketaShow)
                        {
                            userAskedAboutFillSurvey = true;

                            if (MessageBox.Show("Найдены незаполненные анкеты для выбранного клиента." +
                                           "\nПерейти к заполнению анкет?",
                                           Resources.Strings.Zenritor, MessageBoxButtons.YesNo,
                                           MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1) ==
                                           DialogResult.Yes)
                            {
                                // Whatever the user does in the action center, the payment is
                                // still saved after it.
                                FormActionCenter formActionCenter = new FormActionCenter();
                                formActionCenter.ShowDialog();
                                formActionCenter.Dispose();
                            }
                        }
                    }

                    if (SavePayment())
                        DialogResult = DialogResult.OK;
                    else
                    {
                        e.Cancel = true;
                        DialogResult = DialogResult.None;
                    }
                }
                else
                {
                    e.Cancel = true;
                    DialogResult = DialogResult.None;
                }
            }

            // Cleared so that a later close that does not come from Save is treated as a cancel.
            ClickOnButtonSave = false;
        }

        private void FormPayment_Closed(object sender, EventArgs e)
        {
            // Makes sure the on-screen keyboard is hidden once the form is gone, whichever field
            // had focus.
            this.sipPayment.Enabled = false;
        }

        /// <summary>
        /// Returns false only when validation or storage fails, and Closing then keeps the form
        /// open. An Edit with no changes returns true without touching storage; Read never reaches
        /// here because Closing returns early.
        /// </summary>
        private bool SavePayment()
        {
            bool result = true;

            switch (FormPaymentState)
            {
                case DocActions.Edit:
                    if (payment.Changed)
                    {
                        if (!payment.Valid())
                        {
                            MessageBox.Show(Payment.ErrorMessage, "Ошибка", 
                                MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                        result = payment.Save();
                    }
                    break;
                case DocActions.New:
                case DocActions.Copy:
                    if (!payment.Valid())
                    {
                        MessageBox.Show(Payment.ErrorMessage, "Ошибка", 
                                MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        return false;
                    }

                    result = payment.Create();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns true to close. A No answer keeps the form open, and an unchanged payment closes
        /// without asking.
        /// </summary>
        private bool UserWantToCancelPayment()
        {
            CheckForSaving(false);

            if (payment.Changed)
            {
                if (MessageBox.Show("Прервать изменение платежа?", "Подтверждение",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks amount, subject and receipt number in that order and stops at the first failure.
        /// Each value that passes is copied into the payment as it goes, and LastPaySlipNumber is
        /// updated only when every check passes.
        /// </summary>
        private bool CheckForSaving(bool showMessageOnError)
        {
            #region Сумма
            if (tbSumma.Text == String.Empty)
            {
                if (showMessageOnError)
                {
                    MessageBox.Show("Сумма не введена", Resources.Strings.Zenritor, 
                        MessageBoxButtons.OK, MessageBoxIcon.Hand, 
                        MessageBoxDefaultButton.Button1);

                    tbSumma.SelectAll();
                    tbSumma.Focus();
                }

                return false;
            }

            try
            {
                // Only a FormatException is caught here; a zero amount is refused below, but a
                // negative amount passes.
                payment.Summa = Convert.ToDecimal(tbSumma.Text.Trim());
            }
            catch (FormatException)
            {
                if (showMessageOnError)
                {
                    MessageBox.Show("Сумма введена неправильно", Resources.Strings.Zenritor, 
                        MessageBoxButtons.OK, MessageBoxIcon.Hand, 
                        MessageBoxDefaultButton.Button1);

                    tbSumma.SelectAll();
                    tbSumma.Focus();
                }

                return false;
            }

            if (payment.Summa == 0)
            {
                if (showMessageOnError)
                {
                    MessageBox.Show("Сумма в документе не может быть нулевой", Resources.Strings.Zenritor, 
                        MessageBoxButtons.OK, MessageBoxIcon.Hand, 
                        MessageBoxDefaultButton.Button1);

                    tbSumma.SelectAll();
                    tbSumma.Focus();
                }

                return false;
            }
            #endregion

            #region субъект хозяйствования
            // A visible combo means the subject can be chosen; when only the label shows, the
            // payment's own subject is kept.
            if (ApplicationMode.UseSubject && comboSubject.Visible)
            {
                if (comboSubject.SelectedValue == null)
                {
                    if (showMessageOnError)
                    {
                        MessageBox.Show("Укажите субъект хозяйствования", Resources.Strings.Zenritor,
                            MessageBoxButtons.OK, MessageBoxIcon.Hand, 
                            MessageBoxDefaultButton.Button1);

                        comboSubject.Focus();
                    }

                    return false;
                }

                payment.IdSubject = (int)comboSubject.SelectedValue;
            }
            #endregion 

            #region Номер расходного ордера (квитанции)
            if (GlobalCache.I.EssentialPaySlipNumber && tbPaySlip.Text == String.Empty)
            {
                if (showMessageOnError)
                {
                    MessageBox.Show("Номер квитанции обязателен для заполнения", Resources.Strings.Zenritor,
                        MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1);

                    tbPaySlip.Focus();
                }

                return false;
            }

            // An empty number passes when it is not required. Example: "42" fails because its
            // length is 2, while "000042" passes.
            if (tbPaySlip.Text != string.Empty && tbPaySlip.Text.Length != cPAYSLIPLENGTH)
            {
                if (showMessageOnError)
                {
                    MessageBox.Show("Длина номера квитанции должна быть "+cPAYSLIPLENGTH.ToString()+" символов", Resources.Strings.Zenritor,
                        MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1);

                    tbPaySlip.Focus();
                }

                return false;
            }


            payment.PaySlipNumber = tbPaySlip.Text;
            GlobalCache.I.LastPaySlipNumber = tbPaySlip.Text;
            #endregion


            return true;
        }

        private void btnPayAll_Click(object sender, EventArgs e)
        {
            // Fills the amount with the full amount due. In Edit mode the shown balance already
            // includes this payment's own amount, added back during load.
            if (payment.Waybill != null)
                tbSumma.Text = payment.Waybill.SummaToOpl.ToString("N");
            else
                tbSumma.Text = payment.Customer.SaldoOnForm.ToString("N");

            tbSumma.Focus();
            tbSumma.SelectAll();
        }

        private void tbSumma_GotFocus(object sender, EventArgs e)
        {
            // The soft input panel opens for the amount and receipt fields unless the form is
            // read-only, and closes when they lose focus.
            if (FormPaymentState != DocActions.Read)
                this.sipPayment.Enabled = true;
        }

        private void tbSumma_LostFocus(object sender, EventArgs e)
        {
            sipPayment.Enabled = false;
        }

        private void FormPayment_Activated(object sender, EventArgs e)
        {
            // Restores the normal cursor each time the form becomes active.
            Cursor.Current = Cursors.Default;
        }

        private void comboSubject_SelectedValueChanged(object sender, EventArgs e)
        {
            // A subject choice can change whether Save is allowed; focus then returns to the
            // amount.
            UpdateForm();
            tbSumma.Focus();
        }

        private void tbPaySlip_GotFocus(object sender, EventArgs e)
        {
            if (FormPaymentState != DocActions.Read)
                this.sipPayment.Enabled = true;
        }

        private void tbPaySlip_LostFocus(object sender, EventArgs e)
        {
            sipPayment.Enabled = false;
        }

        private void tbPaySlip_TextChanged(object sender, EventArgs e)
        {
            UpdateForm();
        }

        #region linkCustomer
        /// <summary>
        /// Opens the shared customer picker. Only a customer with a different id replaces the
        /// current one, which refreshes the link, the cached default customer, the survey scan and
        /// the buttons.
        /// </summary>
        private void linkCustomer_Click(object sender, EventArgs e)
        {
            if (!linkCustomerClick_Enabled)
                return;

            formCustomers.Customers_Load(false);
            formCustomers.ShowDialog();

            Customer customer = (Customer)formCustomers.Tag;
            if (customer != null)
            {
                // Gives the id comparison below a customer to compare against when the payment had
                // none.
                if (payment.Customer == null)
                    payment.Customer = new Customer();

                if (customer.Id != payment.Customer.Id)
                {
                    payment.Customer = customer;
                    GlobalCache.I.customerPoint.IdCustomer = customer.Id;
                    UpdateFormByNewCustomer();
                    UpdateForm();
                }
            }

            tbSumma.Focus();
        }

        /// <summary>
        /// Shows the customer's name on the link, or the placeholder text when there is no customer
        /// with a positive id, and records it as the app's current customer.
        /// </summary>
        private void UpdateFormByNewCustomer()
        {
            if (payment.Customer != null && payment.Customer.Id > 0)
            {
                linkCustomer.Text = payment.Customer.Name;
                GlobalCache.I.customerPoint.IdCustomer = payment.Customer.Id;
            }
            else
                linkCustomer.Text = GlobalCache.cCUSTOMERTEXT;

            if (ApplicationMode.UseSurveys && !ApplicationMode.UseRoute)
            {
                // A new scan thread is started for every customer change, once the previous one
                // has ended, so only one thread adds to SurveyList at a time.
                if (thSurveyScan != null)
                    thSurveyScan.Join();
                thSurveyScan = new Thread(new ThreadStart(ScanSurveysForCustomerPoints));
                thSurveyScan.IsBackground = true;
                thSurveyScan.Start();
            }
        }

        /// <summary>
        /// Runs on the background thread started above. It asks each delivery address not yet in
        /// SurveyList once for its incomplete surveys and stores the answer, null included, so
        /// later scans skip that address.
        /// </summary>
        private void ScanSurveysForCustomerPoints()
        {
            foreach (int idCustomerPoint in payment.Customer.IdDeliveryAddressList)
            {
                if (!SurveyList.ContainsKey(idCustomerPoint))
                {
                    PointSurvey pointSurvey = new PointSurvey();
                    pointSurvey.surveyCollection = SurveyCollection.GetIfHaveIncompleted(idCustomerPoint);

                    SurveyList.Add(idCustomerPoint, pointSurvey);
                }
            }
        }

        /// <summary>
        /// Only restyles the link and sets the click flag: underlined in the original colour when
        /// enabled, plain text colour when disabled.
        /// </summary>
        private void linkCustomerSetEnabled(bool _enabled)
        {
            linkCustomerClick_Enabled = _enabled;

            if (_enabled)
            {
                linkCustomer.Font = new Font(linkCustomerFont.Name,
                    linkCustomerFont.Size, FontStyle.Underline);

                linkCustomer.ForeColor = linkCustomerColor;
            }
            else
            {
                linkCustomer.Font = new Font(linkCustomerFont.Name,
                    linkCustomerFont.Size, FontStyle.Regular);

                linkCustomer.ForeColor = SystemColors.ControlText;
            }
        }
        #endregion
    }
}
