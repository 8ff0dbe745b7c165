/*
 * Starts the program and checks that every string resource, and every key read through Translator,
 * is non-empty. It then builds each concrete Form type of the UI assembly on the UI thread and
 * checks its caption and the size of its top-level controls. GlobalCache.I.NoBase is changed only
 * around the form checks and is put back in finally, even when an assertion fails.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SollaVan.Business;
using SollaVan.Resources;
using SollaVan.UI;
using Xunit;

namespace SollaVan.Tests
{
    public class FormsTests
    {
        /// <summary>
        /// Every screen of the program is built from its resources, and the strings that the start
        /// and the screens read are there.
        /// </summary>
        [Fact]
        public void EveryFormIsBuiltFromItsResources()
        {
            App.Start();
            // The resource class exposes its strings as static non-public properties, so reading
            // each one by reflection with a null target checks all of them without listing their
            // names.
            foreach (PropertyInfo property in typeof(Strings).GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)))
            {
                Assert.False(string.IsNullOrEmpty((string)property.GetValue(null, null)), property.Name);
            }
            // These keys are looked up through Translator rather than through the resource class,
            // so each one is checked by name.
            foreach (string key in new[] { "AddressNotSpecified", "AllCategories", "CountExportedDocuments", "Customer", "CustomerName", "Date", "Error",
                "No", "NotFoundDocumentsToExport", "Ordered", "Packed", "Price", "ProductName", "ProductWithoutPrice", "QDeleteRow", "QuantityShort",
                "Saldo", "Stock", "Strok", "Summa", "in" })
            {
                Assert.False(string.IsNullOrEmpty(Translator.GetString(key)), key);
            }
            // The base number is saved so that finally can restore it.
            int noBase = GlobalCache.I.NoBase;
            // The register asks for the base number while it is 0: that question is the first start's own test.
            GlobalCache.I.NoBase = 1;
            try
            {
                Ui.Run(() =>
                {
                    Type[] forms = typeof(Splash).Assembly.GetTypes().Where(t => typeof(Form).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
                    // The count pins the number of screens, so adding or removing a Form type
                    // fails here until the number is changed.
                    Assert.Equal(20, forms.Length);
                    foreach (Type type in forms)
                    {
                        // Activator.CreateInstance needs a parameterless constructor on every form
                        // type, and using disposes each form before the next one is built.
                        using (Form form = (Form)Activator.CreateInstance(type))
                        {
                            Assert.False(string.IsNullOrEmpty(form.Text), type.Name);
                            foreach (Control control in form.Controls)
                            {
                                Assert.True(control.Width > 0 && control.Height > 0, type.Name + "." + control.Name);
                            }
                        }
                    }
                });
            }
            finally
            {
                GlobalCache.I.NoBase = noBase;
            }
        }
    }
}
