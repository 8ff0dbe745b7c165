/*
 * Starts the application with the splash form as its main form and shows the message of any
 * exception that escapes it in a dialog.
 */
using System;
using System.Windows.Forms;

using SollaVan.UI;

namespace SollaVan
{
    static class Program
    {
        [MTAThread()]
        static void Main()
        {
            try
            {
                Application.Run(new Splash());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Catastrophic Error");
            }
        }
    }
}
