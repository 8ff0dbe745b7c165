/*
 * Tests that App.Start prepares the application folder, database file, log folder, schema and
 * device identity, and that loading settings fails when the config lacks a required key. Both
 * tests go through the shared GlobalCache.I, so the second test points it at a temporary config
 * copy and restores the real path afterwards.
 */
using System.IO;
using System.Linq;
using SollaVan.Business;
using Xunit;

namespace SollaVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheDatabaseAndReadsTheSettings()
        {
            App.Start();
            // The expected folder ends with a separator, matching the AppPath format, so file
            // names can be appended directly.
            string folder = Path.GetDirectoryName(typeof(Services).Assembly.Location) + Path.DirectorySeparatorChar;
            Assert.Equal(folder, GlobalCache.I.AppPath);
            Assert.True(File.Exists(folder + "SollaVan.sdf"));
            Assert.True(Directory.Exists(folder + "Logs"));
            Assert.Equal("20100107", App.Scalar("SELECT SQLUpdate FROM Settings"));
            foreach (string table in new[] { "Customer", "Product", "ProductCategory", "Price", "PriceName", "[Order]", "OrderItem",
                "Cash", "TempKart", "DeliveryAddress", "TypePayment", "Document", "Subject", "RoutePoint", "RoutePointAction",
                "Survey", "SurveyPoints", "SurveyQuestions", "SurveyAnswerItems", "SurveyActions", "SurveyAnswers" })
            {
                // COUNT(*) returning an int shows the table exists, since querying a missing table
                // would throw.
                Assert.IsType<int>(App.Scalar("SELECT COUNT(*) FROM " + table));
            }
            Assert.Equal("SollaVan.sdf", GlobalCache.I.SqlEvDatabase);
            Assert.Equal(20, GlobalCache.I.DeviceId.Length);
            // A 20-byte DeviceId must not be all zero bytes.
            Assert.False(GlobalCache.I.DeviceId.All(b => b == 0));
            Assert.False(Services.CheckLicense());
        }

        [Fact]
        public void SettingsWithoutARequiredKeyGiveTheCodesError()
        {
            App.Start();
            string config = GlobalCache.I.ConfigFile;
            string broken = Path.GetTempFileName();
            // Renaming only the OffsetOrder key makes that setting missing while the rest of the
            // file stays valid.
            File.WriteAllText(broken, File.ReadAllText(config).Replace("key=\"OffsetOrder\"", "key=\"Other\""));
            GlobalCache.I.ConfigFile = broken;
            try
            {
                IOException error = Assert.Throws<IOException>(() => Services.LoadSettings());
                Assert.Contains("<OffsetOrder>", error.Message);
            }
            finally
            {
                // The cache is shared, so the real config path is restored even when the
                // assertions fail.
                GlobalCache.I.ConfigFile = config;
                File.Delete(broken);
            }
        }
    }
}
