/*
 * Holds a shared resource manager and culture for string lookups. ResMgr must be assigned before
 * any GetString call; a null Culture looks up the current UI culture.
 */
using System.Resources;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

namespace SollaVan.Business
{
    class Translator
    {
        public static CultureInfo Culture = null;
        public static ResourceManager ResMgr = null;           
        internal static string GetString(string _string)
        {
            return ResMgr.GetString(_string, Culture);
        }
    }
}
