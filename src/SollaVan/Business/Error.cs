/*
 * Collects error text in static state and shows it in one message box. Callers append lines with
 * Add or replace the text with Message. Show then displays the title plus the collected text with
 * an error icon, but only if something was recorded, and clears all state afterwards. ShowWarning
 * shows the same text with a warning icon and keeps the state.
 */
using System.Windows.Forms;

namespace SollaVan.Business
{
    static class Error
    {
        private static bool _wasError = false;
        private static string _message = string.Empty;
        private static string _titleMessage = string.Empty;

        public static string TitleMessage { set { _titleMessage = value + "\n"; } }

        public static string Add { set { _wasError = true; _message = _message + value + "\n"; } }

        /// <summary>
        /// Unlike Add, this discards earlier lines and the title before storing the new text.
        /// </summary>
        public static string Message { set { ClearOldMessage(); _wasError = true; _message = value; } }

        private static void ClearOldMessage()
        {
            _message = string.Empty;
            _titleMessage = string.Empty;
        }

        internal static void Show(string titleMessage)
        {
            TitleMessage = titleMessage;
            // Forcing the flag means the title is shown even when no lines were added.
            _wasError = true;
            Show();
        }

        internal static void ShowWarning(string titleMessage)
        {
            // No Clear follows, so the text remains for a later Show.
            TitleMessage = titleMessage;
            ShowMessage(MessageBoxIcon.Warning);
        }

        private static void ShowMessage(MessageBoxIcon _icon)
        {
            MessageBox.Show(_titleMessage + _message, SollaVan.Resources.Strings.Zenritor, MessageBoxButtons.OK, _icon, MessageBoxDefaultButton.Button1);
        }

        internal static void Show()
        {
            if (!_wasError) return;

            ShowMessage(MessageBoxIcon.Error);

            Clear();
        }

        public static void Clear()
        {
            _wasError = false;
            _titleMessage = string.Empty;
            _message = string.Empty;
        }
    }
}
