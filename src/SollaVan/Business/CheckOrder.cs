using System.Windows.Forms;

namespace SollaVan.Business
{
    /// <summary>
    /// Result of the last Order.Valid that failed: the message, and whether it is an error that
    /// stops saving or only a warning. The state is static and shared by all orders.
    /// </summary>
    static class CheckOrder
    {
        public static string ErrorMessage = string.Empty;

        public static CheckStatus Status = CheckStatus.None;

        /// <summary>
        /// Caption of the message box, after Status.
        /// </summary>
        public static string MessageTitle
        {
            get { return (Status == CheckStatus.Error) ? "Ошибка" : "Внимание"; }
        }

        /// <summary>
        /// Icon of the message box, after Status.
        /// </summary>
        public static MessageBoxIcon icon
        {
            get { return (Status == CheckStatus.Error) ? MessageBoxIcon.Hand : MessageBoxIcon.Exclamation; }
        }
    }
}
