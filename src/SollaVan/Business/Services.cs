/*
 * Gathers the program's shared business operations over a SQL Server CE store, the device identity
 * and the configuration files. These operations are purging exported documents, exporting orders
 * and payments, keeping product stock in step with an order, reading settings into GlobalCache,
 * checking the license against the device ID, upgrading the schema, FTP logging and fitting grid
 * columns and labels. Most methods build a SqlCeCommand and hand it to Data.Database, and
 * transactions come from NewTransaction on GlobalCache.I.Connection. LoadDeviceData stores the
 * DeviceId that CheckLicense verifies. SafeStock snapshots stock into TempKart before it changes,
 * and RestoreStock writes those snapshots back and empties TempKart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Xml;
using System.Drawing;
using PrireLor;
using SollaVan.Resources;
using DataGridCustomColumns;
namespace SollaVan.Business 
{
	/// <summary>
	/// Static only and has no fields of its own; the state it reads and writes lives in
	/// GlobalCache.I, GlobalCacheFTP.Instance, NeedRefresh and ApplicationMode.
	/// </summary>
	internal class Services 
    {
        #region WM services

        /// <summary>
        /// Platform call used by getDeviceID when the platform major version is 5 or more; the
        /// application bytes passed in salt the result, so another app string gives another 20-byte
        /// ID on the same device.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern int GetDeviceUniqueID(
        [In, Out] byte[] appdata,
        int cbApplictionData,
        int dwDeviceIDVersion,
        [In, Out] byte[] deviceIDOuput,
        out UInt32 pcbDeviceIDOutput);

        /// <summary>
        /// Platform call used by getDeviceID on platforms below major version 5, where the device
        /// ID is read through a HAL control code into lpOutBuf.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool KernelIoControl(int dwIoControlCode, IntPtr lpInBuf,
                int nInBufSize, byte[] lpOutBuf, int nOutBufSize,
                ref int lpBytesReturned);

        #endregion

        /// <summary>
        /// Purges exported Order (with its OrderItem rows), Cash, RoutePointAction and
        /// SurveyActions (with SurveyAnswers) records dated before ActualDate. Returns null when no
        /// pass removed anything and true when any pass did. It returns false when the Order or
        /// SurveyActions pass throws SqlCeException, after rolling that pass back. An earlier
        /// committed pass stays committed. The Cash and RoutePointAction statements are not wrapped
        /// in try, so their exceptions reach the caller.
        /// </summary>
        internal static bool? DeleteOldData(DateTime ActualDate)
        {
            SqlCeTransaction tx = null;
            SqlCeCommand cmdSelect = null;
            SqlCeCommand cmdDeleteOrder = null;
            SqlCeCommand cmdDeleteOrderItem = null;

            // Stays null unless a pass actually deletes something; each successful pass only ever
            // sets it to true.
            bool? executeResult = null;
            StringBuilder queryText;
            System.Collections.ArrayList rows;
            #region Удаление со статусом Order
            try
            {
                queryText = new StringBuilder();
                queryText.Append("SELECT Id FROM [Order]");
                queryText.Append(" WHERE DateDoc < @DateDoc");
                queryText.Append(" AND Status = ");
                queryText.Append((int)ExportStatus.Exported);
                cmdSelect = new SqlCeCommand(queryText.ToString());
                cmdSelect.Parameters.AddWithValue("@DateDoc", ActualDate);
                // Each entry of the returned list is an object[] row whose first element is the
                // Order Id, as the cast in the loop relies on.
                rows = Data.Database.ReadValues(cmdSelect, 0);
                if (rows.Count > 0)
                {
                    // A transaction is opened only when there are ids to delete, so an empty
                    // result leaves tx null and executeResult unchanged.
                    tx = Services.NewTransaction();
                    // Both delete commands are prepared once and re-run per id with a new
                    // parameter value; items are removed before their order so no OrderItem is
                    // left pointing at a deleted Order inside the transaction.
                    cmdDeleteOrderItem = new SqlCeCommand("DELETE FROM OrderItem WHERE IdOrder = @idOrder");
                    cmdDeleteOrderItem.Parameters.Add("@idOrder", SqlDbType.Int);
                    cmdDeleteOrderItem.Transaction = tx;
                    cmdDeleteOrder = new SqlCeCommand("DELETE FROM [Order] WHERE Id = @idOrder");
                    cmdDeleteOrder.Parameters.Add("@idOrder", SqlDbType.Int);
                    cmdDeleteOrder.Transaction = tx;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        object[] row = (object[])rows[i];
                        int id = Convert.ToInt32(row[0]);
                        cmdDeleteOrderItem.Parameters["@idOrder"].Value = id;
                        Data.Database.InsertUpdateDelete(cmdDeleteOrderItem);
                        cmdDeleteOrder.Parameters["@idOrder"].Value = id;
                        Data.Database.InsertUpdateDelete(cmdDeleteOrder);
                    }
                    tx.Commit();
                    executeResult = true;
                    // Tells the archived-orders register that its data changed so it reloads.
                    Business.NeedRefresh.ReestrArcOrder = true;
                }
            }
            catch (SqlCeException)
            {
                // tx is null when the select itself failed, so there is nothing to roll back.
                if (tx != null)
                {
                    tx.Rollback();
                }
                return false;
            }
            finally
            {
                // Disposing and nulling each command here lets the survey pass below reuse the
                // same variables, and its own finally disposes only what that pass created.
                if (cmdSelect != null)
                {
                    cmdSelect.Dispose();
                    cmdSelect = null;
                }
                if (cmdDeleteOrder != null)
                {
                    cmdDeleteOrder.Dispose();
                    cmdDeleteOrder = null;
                }
                if (cmdDeleteOrderItem != null)
                {
                    cmdDeleteOrderItem.Dispose();
                    cmdDeleteOrderItem = null;
                }
            }
            #endregion
            // One command serves both single-statement deletes; no explicit transaction is used
            // here.
            using (SqlCeCommand cmd = new SqlCeCommand())
            {
                #region Удаление со статусом Cash
                queryText = new StringBuilder();
                queryText.Append("DELETE FROM Cash WHERE DateDoc < @actualDate");
                queryText.Append(" AND Status = ");
                queryText.Append((int)ExportStatus.Exported);
                cmd.CommandText = queryText.ToString();
                cmd.Parameters.AddWithValue("@actualDate", ActualDate);
                // A positive affected-row count is what marks this pass as having deleted
                // something.
                if (Data.Database.InsertUpdateDelete(cmd) > 0)
                {
                    executeResult = true;
                    Business.NeedRefresh.ReestrArcPayments = true;
                }
                #endregion
                #region Удаление со статусом RoutePointAction
                queryText = new StringBuilder();
                queryText.Append("DELETE FROM RoutePointAction WHERE DateAction < @actualDate");
                queryText.Append(" AND Status = ");
                queryText.Append((int)ExportStatus.Exported);
                // Only CommandText changes: the @actualDate parameter added for the Cash statement
                // is still in this command's collection and binds to the new text too.
                cmd.CommandText = queryText.ToString();
                if (Data.Database.InsertUpdateDelete(cmd) > 0)
                {
                    executeResult = true;
                    Business.NeedRefresh.ReestrRoutes = true;
                }
                #endregion
            }
            #region Удаляем действия без обработки результатов
            try
            {
                queryText = new StringBuilder();
                queryText.Append("SELECT Id FROM SurveyActions WHERE DateAction < @actualDate");
                queryText.Append(" AND Status = ");
                queryText.Append((int)ExportStatus.Exported);
                cmdSelect = new SqlCeCommand(queryText.ToString());
                cmdSelect.Parameters.AddWithValue("@actualDate", ActualDate);
                rows = Data.Database.ReadValues(cmdSelect, 0);
                if (rows.Count > 0)
                {
                    // tx is reassigned; the Order pass's transaction, if any, was already
                    // committed.
                    tx = Services.NewTransaction();
                    // The Order pass's command variables are reused here for survey actions and
                    // their answers, so the finally below disposes them the same way.
                    cmdDeleteOrder = new SqlCeCommand("DELETE FROM SurveyActions WHERE Id = @idAction");
                    cmdDeleteOrder.Parameters.Add("@idAction", SqlDbType.Int);
                    cmdDeleteOrder.Transaction = tx;
                    cmdDeleteOrderItem = new SqlCeCommand("DELETE FROM SurveyAnswers WHERE IdAction = @idAction");
                    cmdDeleteOrderItem.Parameters.Add("@idAction", SqlDbType.Int);
                    cmdDeleteOrderItem.Transaction = tx;
                    int id = 0;
                    foreach (object[] row in rows)
                    {
                        // Rows with a null Id are skipped instead of being passed to
                        // Convert.ToInt32.
                        if (row[0] != DBNull.Value)
                        {
                            id = Convert.ToInt32(row[0]);
                            cmdDeleteOrder.Parameters["@idAction"].Value = id;
                            cmdDeleteOrderItem.Parameters["@idAction"].Value = id;
                            Data.Database.InsertUpdateDelete(cmdDeleteOrder);
                            Data.Database.InsertUpdateDelete(cmdDeleteOrderItem);
                        }
                    }
                    tx.Commit();
                    executeResult = true;
                }
            }
            catch (SqlCeException)
            {
                if (tx != null)
                {
                    tx.Rollback();
                }
                return false;
            }
            finally
            {
                if (cmdSelect != null)
                {
                    cmdSelect.Dispose();
                    cmdSelect = null;
                }
                if (cmdDeleteOrder != null)
                {
                    cmdDeleteOrder.Dispose();
                    cmdDeleteOrder = null;
                }
                if (cmdDeleteOrderItem != null)
                {
                    cmdDeleteOrderItem.Dispose();
                    cmdDeleteOrderItem = null;
                }
            }
            #endregion
            
            return executeResult;
        }

        /// <summary>
        /// Returns true when at least one signature read by Data.FileAccess.GetSignatureFromFiles
        /// verifies against the device ID under the RSA public key held in GlobalCache. It returns
        /// false when that call returns null or when no signature verifies.
        /// </summary>
        internal static bool CheckLicense()
        {
            List<byte[]> signatures = Data.FileAccess.GetSignatureFromFiles();
            if (signatures == null)
            {
                return false;
            }
            // DeviceId is handed to VerifySignature as the hash itself, not hashed again; both
            // branches of getDeviceID produce 20 bytes, the SHA-1 digest length that the SHA1
            // setting below expects.
            byte[] val1 = GlobalCache.I.DeviceId;

            RSAParameters param = new RSAParameters();
            param.Modulus = GlobalCache.I.PublicKeyModulus;
            param.Exponent = GlobalCache.I.PublicKeyExponent;
            
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(param);
            // The deformatter checks PKCS#1 v1.5 signatures made with the private half of the
            // modulus and exponent imported above.
            RSAPKCS1SignatureDeformatter rsaD = new RSAPKCS1SignatureDeformatter(rsa);
            rsaD.SetHashAlgorithm("SHA1");
            bool flag = false;
            // An empty list leaves flag false. The loop stops at the first signature that
            // verifies, so with three signatures where the second one matches, the third is never
            // checked.
            foreach (byte[] signature in signatures)
            {
                flag = rsaD.VerifySignature(val1, signature);
                if (flag)
                {
                    break;
                }
            }

            return flag;
        }

        /// <summary>
        /// Opens three readers on one command: orders, orders joined to their items, and cash
        /// payments. They are filtered to not-yet-exported rows (Status 0) or to rows dated today
        /// or later, and any other ExportFilter value applies no filter. All three go to
        /// Data.FileAccess.SaveExportFile. The strings it returns are run through
        /// InsertBatchValues, and their count is the result.
        /// </summary>
        internal static int Export(ExportFilter exportFilter)
        {
            SqlCeCommand cmd = null;
            SqlCeDataReader rsO = null;
            SqlCeDataReader rsOI = null;
            SqlCeDataReader rsC = null;
            int lngCount = 0;
            try
            {
                cmd = new SqlCeCommand();
                StringBuilder sb = new StringBuilder();
                List<string> strings = new List<string>();
                // Today is midnight of the current day, so the Today filter keeps documents from
                // midnight onward, including any with later dates.
                DateTime today = System.DateTime.Today;
                Data.FileAccess.FileDateTime = System.DateTime.Now;

                sb.Append("SELECT * FROM [Order] ");
                switch (exportFilter)
                {
                    case ExportFilter.NotExported:
                        sb.Append("WHERE [Order].Status = 0 ");
                        break;
                    case ExportFilter.Today:
                        sb.Append("WHERE [Order].DateDoc >= @DateDoc ");
                        break;
                }
                cmd.CommandText = sb.ToString();
                // The parameter is added once and stays on the command for all three queries;
                // statements that do not mention @DateDoc simply leave it unused.
                cmd.Parameters.AddWithValue("@DateDoc", today);
                // The readers stay open while the command text is changed for the next query; all
                // three are closed only in finally, after SaveExportFile has consumed them.
                rsO = Data.Database.GetDataReader(cmd);

                // Resetting Length empties the builder so the next query starts from scratch.
                sb.Length = 0;
                sb.Append("SELECT * FROM [Order], OrderItem ");
                sb.Append("WHERE [Order].Id = OrderItem.IdOrder ");
                switch (exportFilter)
                {
                    case ExportFilter.NotExported:
                        sb.Append("AND [Order].Status = 0 ");
                        break;
                    case ExportFilter.Today:
                        sb.Append("AND [Order].DateDoc >= @DateDoc ");
                        break;
                }
                cmd.CommandText = sb.ToString();
                rsOI = Data.Database.GetDataReader(cmd);

                sb.Length = 0;
                sb.Append("SELECT * FROM Cash ");
                switch (exportFilter)
                {
                    case ExportFilter.NotExported:
                        sb.Append("WHERE Cash.Status = 0 ");
                        break;
                    case ExportFilter.Today:
                        sb.Append("WHERE Cash.DateDoc >= @DateDoc ");
                        break;
                }
                cmd.CommandText = sb.ToString();
                rsC = Data.Database.GetDataReader(cmd);

                strings = Data.FileAccess.SaveExportFile(rsO, rsOI, rsC);
                if (strings.Count > 0)
                {
                    // The strings SaveExportFile returns are executed as one batch before the
                    // count is returned.
                    Data.Database.InsertBatchValues(strings, false, null);
                }
                lngCount = strings.Count;
            }
            finally
            {
                cmd.Dispose();
                rsO.Dispose();
                rsOI.Dispose();
                if (rsC != null)
                {
                    rsC.Dispose();
                }
            }
            return lngCount;
        }

        /// <summary>
        /// Begins a transaction on the shared connection; the caller owns it and must commit or
        /// roll it back.
        /// </summary>
        internal static SqlCeTransaction NewTransaction()
        {
            return GlobalCache.I.Connection.BeginTransaction();
        }

        internal static int GetCountOrder()
        {
            using (SqlCeCommand cmd = new SqlCeCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM [Order]";
                // ReadSingleValue returns object; COUNT(*) comes back as an int, which the cast
                // unboxes.
                return (int)Data.Database.ReadSingleValue(cmd);
            }
        }

        internal static int GetCountPayment()
        {
            using (SqlCeCommand cmd = new SqlCeCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM Cash";
                return (int)Data.Database.ReadSingleValue(cmd);
            }
        }
        internal static int CountPaymentToday()
        {
            SqlCeCommand cmd = null;
            int intPaymentCount;
            try
            {
                // Counts payments dated from midnight today onward, so payments with later dates
                // are counted too.
                cmd = new SqlCeCommand("SELECT COUNT(*) FROM Cash WHERE DateDoc >= @dat1");
                cmd.Parameters.AddWithValue("@dat1", DateTime.Now.Date);
                intPaymentCount = (int)Data.Database.ReadSingleValue(cmd);
            }
            finally
            {
                cmd.Dispose();
            }
            return intPaymentCount;
        }

        /// <summary>
        /// Unselects the rows of the list a grid shows, before the grid lets go of it: Mono's
        /// DataGrid keeps the rows selected in a list it lets go of, and fails on them once a
        /// shorter list is shown.
        /// </summary>
        internal static void UnSelectRows(DataGrid grid, BindingSource shown)
        {
            // Indices run over the list the source currently holds, so this must run before that
            // list is replaced.
            for (int row = 0; row < shown.Count; row++)
                grid.UnSelect(row);
        }

        /// <summary>
        /// Gives a grid's binding source a new list. Mono's DataGrid moves to a new list's first
        /// row before it has made rows for it, so the grid lets go of the list while it is replaced.
        /// </summary>
        internal static void SetGridList(DataGrid grid, BindingSource source, object list)
        {
            // The unselect has to see the old list's row count, so it runs before the source's
            // DataSource changes.
            UnSelectRows(grid, source);
            grid.DataSource = null;
            source.DataSource = list;
            grid.DataSource = source;
        }

        /// <summary>
        /// Widens one column so that all visible columns together fill the grid; it never narrows
        /// it. With a stored user setting, the saved width is loaded first and the widened width is
        /// saved back. Example: grid 240 wide, three visible columns, the other two 60 and 50, this
        /// column 40. The padding is (3 + 2) * 2 = 10, so the others take 120; 40 + 120 = 160 &lt;
        /// 240, and the width becomes 240 - 120 = 120.
        /// </summary>
        internal static void RecomputeColumnWidth(DataGridCustomTextBoxColumn _column, string appSettingName, string tableStyleName)
        {
            // Does nothing when the grid has no table style by that name, not even loading the
            // stored width.
            if (!_column.Owner.TableStyles.Contains(tableStyleName))
            {
                return;
            }

            if (appSettingName != null)
            {
                _column.Width = GetUserGridOptions(appSettingName, _column.Width);
            }

            DataGridTableStyle _table = _column.Owner.TableStyles[tableStyleName];
            int widthOtherColumns = 0;
            int visibleColumns = 0;
            for (int i = 0; i < _table.GridColumnStyles.Count; i++)
            {
                // Columns with an empty MappingName are left out of both the visible count and the
                // width sum.
                if (_table.GridColumnStyles[i].MappingName != string.Empty)
                {
                    visibleColumns++;
                    if (_table.GridColumnStyles[i] != _column)
                    {
                        widthOtherColumns = widthOtherColumns + _table.GridColumnStyles[i].Width;
                    }
                }
            }
            //Добавляем 
            // 1 - вертикальная полоска прокрутки
            // 2 - пространство со всех сторон
            visibleColumns = visibleColumns + 2;
            //Добавляем ширину полоски со всех сторон
            visibleColumns = visibleColumns * 2;
            widthOtherColumns = widthOtherColumns + visibleColumns;
            // Widening happens only when the columns fall short of the grid width; a total equal
            // to or above it keeps the current width.
            if (_column.Width + widthOtherColumns < _column.Owner.Width)
            {
                _column.Width = _column.Owner.Width - widthOtherColumns;
                if (appSettingName != null)
                {
                    SaveAppOptions(appSettingName, _column.Width.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Shrinks the font one point at a time from 9 until each label's text fits, or the size
        /// reaches minSize, and then gives every label the final size so they all match. The size
        /// carries over, so each label starts at the size the previous one ended with. Example: the
        /// first label fits at 9 and the second needs 7, so both end at 7.
        /// </summary>
        internal static void SetFontForLabels(Graphics _graphics, System.Windows.Forms.Label[] labels, float minSize)
        {
            const float maxSize = 9;
            float tempSize = maxSize;
            Size _labelSize;
            SizeF _measured;
            foreach (System.Windows.Forms.Label label in labels)
            {
                // An empty label ends the measuring; labels after it are not measured but still
                // get the final size in the second loop.
                if (label.Text == string.Empty) break;
                // Starting one above and decrementing first makes the first attempt use tempSize
                // itself.
                float newSize = tempSize + 1;
                _labelSize = label.Size;
                do
                {
                    newSize--;
                    label.Font = new System.Drawing.Font(label.Font.Name, newSize, label.Font.Style);
                    _measured = _graphics.MeasureString(label.Text, label.Font);
                }
                while (_measured.Width - 10 > _labelSize.Width && label.Font.Size > minSize);
                tempSize = newSize;
            }
            foreach (System.Windows.Forms.Label label in labels)
            {
                label.Font = new System.Drawing.Font(label.Font.Name, tempSize, label.Font.Style);
            }
        }

        /// <summary>
        /// Загружает необходимые данные
        /// </summary>
        public static void LoadDeviceData()
        {
            // CodeBase is a file URI; LocalPath turns it into a plain file-system path to the
            // executable.
            string exePath = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
            // AppPath ends with the separator, so the paths built from it below simply append a
            // file or folder name.
            GlobalCache.I.AppPath = Path.GetDirectoryName(exePath) + Path.DirectorySeparatorChar;
            //Полный путь до конфигурационного файла
            GlobalCache.I.ConfigFile = exePath + ".config";

            GlobalCacheFTP.Instance.ConfigFileFTP = GlobalCache.I.AppPath + "config.xml";
            GlobalCacheFTP.Instance.TempPath = GlobalCache.I.AppPath + "Temp" + Path.DirectorySeparatorChar;
            // Ensures the temporary folder exists; CreateDirectory does nothing when it already
            // does.
            System.IO.Directory.CreateDirectory(GlobalCacheFTP.Instance.TempPath);

            //Полный путь до файла пользовательских настроек
            GlobalCache.I.ConfigFileUser = exePath + GlobalCache.UserConfigFileMask;

            //Версия программы
            GlobalCache.I.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            //Версия операционной системы
            GlobalCache.I.OperatingSystemVersion = Environment.OSVersion.Version.ToString();
            //Уникальный номер устойства
            byte[] DeviceId = getDeviceID("SollaVan", GlobalCache.I.PlatformVersionMajor);
            GlobalCache.I.DeviceId = DeviceId;
            string strDeviceID = string.Empty;
            foreach (byte tmpData in DeviceId)
            {
                // Each byte becomes two uppercase hex digits plus a space, so bytes 0x0A and 0xFF
                // give "0A FF " with a trailing space.
                strDeviceID = string.Format("{0}{1:X2} ", strDeviceID, tmpData);
            }
            GlobalCache.I.DeviceIdString = strDeviceID;
        }

        /// <summary>
        /// Читает внутренние ключи конфигурации
        /// </summary>
        public static void LoadSettings()
        {
            // These parses sit outside any try, so a non-numeric value for these keys throws out
            // of LoadSettings before anything later is read.
            GlobalCache.I.CompressionLevel = Int16.Parse(Data.FileAccess.GetAppSetting("CompressionLevel", GlobalCache.cCONFIGVALUENOTFOUND));
            GlobalCache.I.SqlEvDatabase = Data.FileAccess.GetAppSetting("SQLEVDatabase", GlobalCache.cCONFIGVALUENOTFOUND);
            GlobalCache.I.SqlEvPassword = Data.FileAccess.GetAppSetting("SQLEVPassword", "");
            GlobalCache.I.NoBase = Convert.ToInt32(Data.FileAccess.GetAppSetting("NoBase", GlobalCache.cCONFIGVALUENOTFOUND));
            GlobalCache.I.OffsetOrder = Convert.ToInt32(Data.FileAccess.GetAppSetting("OffsetOrder", GlobalCache.cCONFIGVALUENOTFOUND));
            GlobalCache.I.OffsetPayment = Convert.ToInt32(Data.FileAccess.GetAppSetting("OffsetPayment", GlobalCache.cCONFIGVALUENOTFOUND));
            // Negative values are clamped to zero; for example a stored FirstOrder of "-5" becomes
            // 0.
            if (GlobalCache.I.NoBase < 0)
            {
                GlobalCache.I.NoBase = 0;
            }
            GlobalCache.I.FirstOrder = Convert.ToInt32(Data.FileAccess.GetAppSetting("FirstOrder", "0"));
            GlobalCache.I.FirstPayment = Convert.ToInt32(Data.FileAccess.GetAppSetting("FirstPayment", "0"));
            if (GlobalCache.I.FirstOrder < 0)
            {
                GlobalCache.I.FirstOrder = 0;
            }
            if (GlobalCache.I.FirstPayment < 0)
            {
                GlobalCache.I.FirstPayment = 0;
            }
            // The "notfound" sentinel tells a missing PaymentsOnly key from a present one; only
            // when it is missing is the PaymentOnly key read, defaulting to false.
            string strPaymentsOnly = Data.FileAccess.GetAppSetting("PaymentsOnly", "notfound");
            if (strPaymentsOnly == "notfound")
            {
                ApplicationMode.PaymentsOnly = Convert.ToBoolean(Data.FileAccess.GetAppSetting("PaymentOnly", "false"));
            }
            else
            {
                ApplicationMode.PaymentsOnly = Convert.ToBoolean(strPaymentsOnly);
            }
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case. The first value
                // that cannot be parsed ends this block: keys before it are already assigned, and
                // it and the keys after it keep their current values.
                GlobalCache.I.IntegerQuantity = Convert.ToBoolean(Data.FileAccess.GetAppSetting("IntegerQuantity", "true"));
                GlobalCache.I.BoxOnlyQuantity = Convert.ToBoolean(Data.FileAccess.GetAppSetting("BoxOnlyQuantity", "false"));
                GlobalCache.I.UseFTP = Convert.ToBoolean(Data.FileAccess.GetAppSetting("UseFTP", Convert.ToString(GlobalCache.I.UseFTPDefault)));
                GlobalCache.I.SingleFTPSession = Convert.ToBoolean(Data.FileAccess.GetAppSetting("SingleFTPSession", Convert.ToString(GlobalCache.I.SingleFTPSessionDefault)));
                GlobalCache.I.LogFTPSession = Convert.ToBoolean(Data.FileAccess.GetAppSetting("LogFTPSession", Convert.ToString(GlobalCache.I.LogFTPSessionDefault)));
                GlobalCache.I.UseOdometer = Convert.ToBoolean(Data.FileAccess.GetAppSetting("UseOdometer", Convert.ToString(GlobalCache.I.UseOdometerDefault)));
                GlobalCache.I.EssentialPaySlipNumber = Convert.ToBoolean(Data.FileAccess.GetAppSetting("EssentialPaySlip", "false"));
                GlobalCache.I.RestrictQuantity = Convert.ToBoolean(Data.FileAccess.GetAppSetting("RestrictQuantity", "false"));
            }
            catch (FormatException)
            { }
            Translator.Culture = System.Globalization.CultureInfo.CurrentCulture;
            // User settings are read last, after the culture is set.
            LoadUserSettings();
        }

        /// <summary>
        /// Читает установленные пользователем опции
        /// </summary>
        internal static void LoadUserSettings()
        {
            try
            {
                GlobalCache.I.DeleteAfter = Int16.Parse(Data.FileAccess.GetUserSetting("DeleteAfter", GlobalCache.I.DeleteAfterDefault.ToString()));
                GlobalCache.I.ShowStock = Convert.ToBoolean(Data.FileAccess.GetUserSetting("ShowStock", GlobalCache.I.ShowStock.ToString()));
                GlobalCache.I.ShowOrdered = Convert.ToBoolean(Data.FileAccess.GetUserSetting("ShowOrdered", GlobalCache.I.ShowOrdered.ToString()));
                GlobalCache.I.ShowRowSumma = Convert.ToBoolean(Data.FileAccess.GetUserSetting("ShowRowSumma", GlobalCache.I.ShowRowSumma.ToString()));
                GlobalCache.I.ShowStockInOrder = Convert.ToBoolean(Data.FileAccess.GetUserSetting("ShowStockInOrder", GlobalCache.I.ShowStockInOrder.ToString()));
                GlobalCache.I.ShowDefaultStatusBar = Convert.ToBoolean(Data.FileAccess.GetUserSetting("ShowDefaultStatusBar", GlobalCache.I.ShowDefaultStatusBar.ToString()));
                GlobalCache.I.OdometerCounter = Convert.ToInt32(Data.FileAccess.GetUserSetting("CurrentOdometer", "0"));
                GlobalCache.I.ShowProductCode = Convert.ToBoolean(Data.FileAccess.GetUserSetting("ShowProductCode", GlobalCache.I.ShowProductCode.ToString()));
                GlobalCache.I.ShowProductCodeInOrder = Convert.ToBoolean(Data.FileAccess.GetUserSetting("ShowProductCodeInOrder", GlobalCache.I.ShowProductCodeInOrder.ToString()));
            }
            catch (FormatException)
            { }
        }

        #region User app-keys (per user per device)

        internal static int GetUserGridOptions(string appSettingName, int appDefaultValue)
        {
            // A stored value that is not an integer makes Convert.ToInt32 throw FormatException to
            // the caller.
            return Convert.ToInt32(Data.FileAccess.GetUserSetting(appSettingName, appDefaultValue.ToString()));
        }

        public static void SaveAppOptions(string _key, string _value, bool _isUser)
        {
            Data.FileAccess.SaveAppSetting(_key, _value, _isUser);
        }

        #endregion

        /// <summary>
        /// Находит идентификатор устройства для указанного приложения
        /// </summary>
        /// <param name="appString">Имя приложения</param>
        /// <param name="OSVersion">Версия операционной системы</param>
        /// <returns>Идентификатор устройства</returns>
        private static byte[] getDeviceID(String appString, int OSVersion)
        {
            int iDeviceID;

            if (OSVersion < 5)
            {
                iDeviceID = 68; // Size required to query device ID for OSVersions less than 5.0
            }
            else
            {
                iDeviceID = 20;
            }

            byte[] DeviceID = new byte[iDeviceID];

            if (OSVersion < 5)
            {
                int method = 0;
                int access = 0;                // FILE_ANY_ACCESS
                int deviceType = 257;          // FILE_DEVICE_HAL
                
                // Packs the code in the Windows CTL_CODE layout: device type in the high 16 bits,
                // access in bits 14-15, function number in bits 2-13 and method in bits 0-1.
                int CTL_CODE = (deviceType << 16) | (access << 14) | (21 << 2) | method;

                // The buffer is 20 bytes longer than the ID; the first 4 bytes carry the buffer
                // length, written in BitConverter's native byte order, before the call.
                byte[] inBuffer = new byte[iDeviceID + 20];
                int inBufferLen = inBuffer.Length;

                int n = 0;

                byte[] intBytes = BitConverter.GetBytes(inBufferLen);

                intBytes.CopyTo(inBuffer, 0);

                KernelIoControl(CTL_CODE, (IntPtr)0, 0, inBuffer, inBufferLen, ref n);

                // The ID is taken from the output after its first 20 bytes.
                for (int x = 0; x < iDeviceID; x++)
                {
                    DeviceID[x] = inBuffer[x + 20];
                }
                
                // Hashing brings this branch's 68 raw bytes down to the same 20-byte length as the
                // other branch.
                SHA1Managed sha = new SHA1Managed();
                return sha.ComputeHash(DeviceID);
            }
            
            byte[] appstring = new byte[appString.Length];
            for (int i = 0; i < appString.Length; i++)
            {
                // Each char is narrowed to its low byte, which leaves ASCII text unchanged.
                appstring[i] = (byte)appString[i];
            }

            int appsize  = appstring.Length;                // string length
            UInt32 deviceIdSize = 20;

            // Version 1 of the ID is requested, written into the 20-byte DeviceID buffer.
            GetDeviceUniqueID(appstring, appsize, 1, DeviceID, out deviceIdSize);

            return DeviceID;
        }

        #region Внешние ресурсы

        /// <summary>
        /// Builds a scrollable customer query. A non-empty _like becomes a case-insensitive prefix
        /// match, for example "ab" matches names starting with "AB". _sort is appended verbatim
        /// after ORDER BY, so it must be valid column text.
        /// </summary>
        internal static SqlCeResultSet GetCustomerResultSet(string _sort, string _like)
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand();
                ResultSetOptions options = ResultSetOptions.Scrollable;
                StringBuilder queryText = new StringBuilder("SELECT Id, Code, Name, Address, CurrentSaldo FROM Customer");
                if (_like != string.Empty)
                {
                    queryText.Append(" WHERE UPPER(Name) LIKE @like");
                    cmd.Parameters.AddWithValue("@like", _like.ToUpper() + "%");
                }
                queryText.Append(" ORDER BY ");
                queryText.Append(_sort);
                cmd.CommandText = queryText.ToString();
                //Открываем ResultSet на заполнение
                return SollaVan.Data.Database.GetResultSet(cmd, options);
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Makes Product.Ordered mirror the current order: every non-zero Ordered is reset to 0,
        /// then each live order row writes its quantity to its product. When two rows share a
        /// product, the later row's quantity overwrites the earlier one.
        /// </summary>
        internal static void PrepareColumnOrdered(dsOrderDetails.OrderItemDataTable orderDetailCollection)
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand("UPDATE Product SET Ordered = 0 WHERE Ordered <> 0");
                SollaVan.Data.Database.InsertUpdateDelete(cmd);
                cmd.CommandText = "UPDATE Product SET Ordered = @ordered WHERE Id = @idProduct";
                // The parameters are set by index in the loop, so @ordered must stay first and
                // @idProduct second.
                cmd.Parameters.Add("@ordered", SqlDbType.Int);
                cmd.Parameters.Add("@idProduct", SqlDbType.Int);
                foreach (dsOrderDetails.OrderItemRow orderRow in orderDetailCollection)
                {
                    if (orderRow.RowState != DataRowState.Deleted)
                    {
                        cmd.Parameters[0].Value = orderRow.Quantity;
                        cmd.Parameters[1].Value = orderRow.IdProduct;
                        SollaVan.Data.Database.InsertUpdateDelete(cmd);
                    }
                }
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Builds the product query for a grid. A non-zero idPrice joins Price and filters to that
        /// price list, and only a positive one also requests a sensitive result set. whereStrings
        /// must hold at least two raw SQL fragments; empty ones are skipped. Example: idPrice 3
        /// with a first fragment F and an empty second gives "… WHERE Price.IdPrice = 3 AND (F)
        /// ORDER BY Name".
        /// </summary>
        internal static SqlCeResultSet GetProductsResultSet(int idPrice, string[] whereStrings)
        {
            SqlCeCommand cmd = null;
            bool hasCondition = false;
            try
            {
                ResultSetOptions options;
                if (idPrice > 0)
                {
                    options = ResultSetOptions.Scrollable | ResultSetOptions.Sensitive;
                }
                else
                {
                    options = ResultSetOptions.Scrollable;
                }

                //Получаем SQL-запрос
                cmd = new SqlCeCommand();
                StringBuilder queryText = new StringBuilder();
                queryText.Append("SELECT Product.Id, Product.Code, Product.Name, Product.FullName, Product.Quantity AS Stock, Product.QuantityRatio");
                if (idPrice != 0)
                {
                    queryText.Append(", Price.Price as Price, Product.Ordered");
                }
                else
                {
                    // Constant zero columns keep the same column set with or without a price list,
                    // so grid bindings need no change.
                    queryText.Append(", 0 as Price, 0 as Ordered");
                }
                queryText.Append(" FROM Product");
                if (idPrice != 0)
                {
                    queryText.Append(" INNER JOIN Price ON (Price.IdProduct = Product.Id) ");
                    queryText.Append(" WHERE Price.IdPrice = " + idPrice.ToString());
                    hasCondition = true;
                }
                if (whereStrings[0] != string.Empty)
                {
                    // hasCondition decides whether the next fragment opens the WHERE clause or is
                    // joined with AND.
                    if (hasCondition)
                    {
                        queryText.Append(" AND");
                    }
                    else
                    {
                        queryText.Append(" WHERE");
                        hasCondition = true;
                    }
                    queryText.Append(" (" + whereStrings[0] + ")");
                }
                if (whereStrings[1] != string.Empty)
                {
                    if (hasCondition)
                    {
                        queryText.Append(" AND");
                    }
                    else
                    {
                        queryText.Append(" WHERE");
                        hasCondition = true;
                    }
                    queryText.Append(" (" + whereStrings[1] + ")");
                }
                queryText.Append(" ORDER BY Name");
                cmd.CommandText = queryText.ToString();

                //Открываем ResultSet на заполнение
                return SollaVan.Data.Database.GetResultSet(cmd, options);
            }
            finally
            {
                cmd.Dispose();
            }
        }

        internal static void UpdateProductGridColumns(int IdProduct, decimal Stock, decimal Ordered)
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand("UPDATE Product SET Quantity = @quantity, Ordered = @ordered WHERE Id = @id");
                cmd.Parameters.AddWithValue("@quantity", Stock);
                cmd.Parameters.AddWithValue("@ordered", Ordered);
                cmd.Parameters.AddWithValue("@id", IdProduct);
                Data.Database.InsertUpdateDelete(cmd);
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Refreshes every live order row's price from the order's price list in two passes: the
        /// first fills NewPrice, and the second copies it into Price. If a read throws partway, no
        /// row's Price has changed yet. _order.Recompute() runs in finally even then; its result is
        /// returned only on success.
        /// </summary>
        internal static int RecomputePrice(Order _order)
        {
            int noPriceCount = 0;
            SqlCeCommand cmd = null;
            try
            {
                //Greate Select for read new Price
                object price = null;
                cmd = new SqlCeCommand("SELECT Price FROM Price WHERE Price.IdProduct = @idProduct AND Price.IdPrice = @idPrice");
                //--Pass parameters
                cmd.Parameters.AddWithValue("@idPrice", _order.IdPrice);
                cmd.Parameters.Add("@idProduct", SqlDbType.Int);
                foreach (dsOrderDetails.OrderItemRow row in _order.OrderDetailsCollection)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        cmd.Parameters["@idProduct"].Value = row.IdProduct;
                        price = Data.Database.ReadSingleValue(cmd);
                        // A product missing from the price list, or with a null price, gets 0.
                        row.NewPrice = (price == DBNull.Value || price == null ? 0 : (decimal)price);
                    }
                }
                foreach (dsOrderDetails.OrderItemRow row in _order.OrderDetailsCollection)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        row.Price = row.NewPrice;
                    }
                }
            }
            finally
            {
                noPriceCount = _order.Recompute();
                cmd.Dispose();
            }
            return noPriceCount;
        }

        /// <summary>
        /// Removes every live order row priced at 0. Before each removal the product's stock is
        /// snapshotted into TempKart, and afterwards the order's CurrentStock is written to
        /// Product. The index advances only past rows kept or already Deleted, so the loop works
        /// whether DeleteOrderDetails removes the row or marks it Deleted. Any exception gives
        /// false; the wait cursor is reset in finally.
        /// </summary>
        internal static bool DeleteNullRow(Order _order)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                int i = 0;
                dsOrderDetails.OrderItemRow detailsData;
                while (i < _order.OrderDetailsCollection.Rows.Count)
                {
                    detailsData = _order.OrderDetailsCollection[i];
                    if (detailsData.RowState != DataRowState.Deleted)
                    {
                        if (detailsData.Price == 0)
                        {
                            SafeStock(detailsData.IdProduct, detailsData.Stock, null);
                            _order.DeleteOrderDetails(detailsData);
                            SetNewStock(_order.CurrentStock, null);
                            NeedRefresh.Products = true;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Records a product's stock in TempKart only if it is not there yet, so the first value
        /// seen survives later calls. Example: SafeStock with 10 and later with 7 leaves 10, which
        /// RestoreStock writes back. Passing tx runs both statements inside it.
        /// </summary>
        internal static void SafeStock(int _idProduct, decimal _productStock, SqlCeTransaction tx)
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand("SELECT COUNT(IdProduct) FROM TempKart WHERE IdProduct = @idProduct");
                if (tx != null)
                {
                    cmd.Transaction = tx;
                }
                cmd.Parameters.AddWithValue("@idProduct", _idProduct);
                if ((int)SollaVan.Data.Database.ReadSingleValue(cmd) == 0)
                {
                    cmd.CommandText = "INSERT INTO TempKart (IdProduct, Quantity) VALUES (@idProduct, @quantity)";
                    // The @idProduct parameter from the count query is still on the command and
                    // binds to the insert.
                    cmd.Parameters.AddWithValue("@quantity", _productStock);
                    SollaVan.Data.Database.InsertUpdateDelete(cmd);
                }
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Writes _stock.Stock as the product's quantity, inside tx when one is given.
        /// </summary>
        internal static void SetNewStock(ProductStock _stock, SqlCeTransaction tx)
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand("UPDATE Product SET Quantity = @quantity WHERE Id = @id");
                if (tx != null)
                {
                    cmd.Transaction = tx;
                }
                cmd.Parameters.AddWithValue("@quantity", _stock.Stock);
                cmd.Parameters.AddWithValue("@id", _stock.IdProduct);
                SollaVan.Data.Database.InsertUpdateDelete(cmd);
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Lowers stock by each order row's quantity in one transaction. Each product's prior stock
        /// is first snapshotted in TempKart. Example: Stock 10 and Quantity 3 store 10 in TempKart
        /// (if none there yet) and set both Product.Quantity and the row's Stock to 7. Any
        /// exception rolls back and returns false.
        /// </summary>
        public static bool RecomputeStock(Order _pcurrOrder)
        {
            SqlCeTransaction tx = Services.NewTransaction();
            try
            {
                ProductStock stock = new ProductStock();
                foreach (dsOrderDetails.OrderItemRow detailsRow in _pcurrOrder.OrderDetailsCollection)
                {
                    SafeStock(detailsRow.IdProduct, detailsRow.Stock, tx);
                    detailsRow.Stock -= detailsRow.Quantity;
                    stock.IdProduct = detailsRow.IdProduct;
                    stock.Stock = detailsRow.Stock;
                    SetNewStock(stock, tx);
                }
                tx.Commit();
                return true;
            }
            catch
            {
                tx.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Restores stock from TempKart only when it holds rows; with an empty TempKart nothing is
        /// done.
        /// </summary>
        internal static void RestoreInFail()
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand("SELECT COUNT(*) FROM TempKart");
                if ((int)SollaVan.Data.Database.ReadSingleValue(cmd) > 0)
                {
                    RestoreStock();
                }
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Восстанавливает количество после передачи заказа
        /// </summary>
        internal static void RestoreStock()
        {
            SqlCeCommand cmd = null;
            SqlCeCommand cmdUpdate = null;
            SqlCeTransaction tx = Services.NewTransaction();
            try
            {
                object[] temp = null;
                cmdUpdate = new SqlCeCommand("UPDATE Product SET Quantity = @quantity WHERE Id = @idProduct");
                cmdUpdate.Transaction = tx;
                // The loop sets parameters by index, so @idProduct must be added before @quantity.
                cmdUpdate.Parameters.Add("@idProduct", SqlDbType.Int);
                cmdUpdate.Parameters.Add("@quantity", SqlDbType.Decimal);
                cmd = new SqlCeCommand("SELECT IdProduct, Quantity FROM TempKart");
                ArrayList rows = SollaVan.Data.Database.ReadValues(cmd, 0);
                for (int i = 0; i < rows.Count; i++)
                {
                    temp = (object[])rows[i];
                    // Rows with a null product id or quantity are skipped.
                    if (temp[0] != DBNull.Value && temp[1] != DBNull.Value)
                    {
                        cmdUpdate.Parameters[0].Value = Convert.ToInt32(temp[0]);
                        cmdUpdate.Parameters[1].Value = Convert.ToDecimal(temp[1]);
                        SollaVan.Data.Database.InsertUpdateDelete(cmdUpdate);
                    }
                }
                if (ClearTempKart(tx))
                {
                    tx.Commit();
                }
                else
                {
                    tx.Rollback();
                }
            }
            catch (Exception)
            {
                tx.Rollback();
            }
            finally
            {
                cmd.Dispose();
                cmdUpdate.Dispose();
            }
        }

        /// <summary>
        /// Deletes all TempKart rows inside the caller's transaction and reports failure as false
        /// instead of throwing, so the caller decides whether to commit.
        /// </summary>
        internal static bool ClearTempKart(SqlCeTransaction tx)
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand("DELETE FROM TempKart");
                cmd.Transaction = tx;
                SollaVan.Data.Database.InsertUpdateDelete(cmd);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                cmd.Dispose();
            }
        }

        #endregion

        #region Работа с базой данных

        /// <summary>
        /// Делает запись в кэше, соответствующей текущей нити, о новом соединении с базой данных
        /// </summary>
        /// <returns></returns>
        public static int CacheDataSourceConnection()
        {
            return SollaVan.Data.Database.AddConnectionToCache();
        }

        internal static void ConvertDatabase()
        {
            SollaVan.Data.Database.ConvertDatabase();
        }

        /// <summary>
        /// Brings the schema up to the newest stamp. It reads the stored stamp from Settings,
        /// creating the table if it is missing. It runs each script whose stamp sorts after the
        /// stored one, then stores the newest stamp.
        /// </summary>
        internal static void UpdateDatabase()
        {
            SqlCeCommand cmd = null;
            bool flgNewUpdates = false;
            string strLastUpdate = string.Empty;
            string strCurrentUpdate = string.Empty;
            try
            {
                cmd = new SqlCeCommand("SELECT SQLUpdate FROM Settings");
                try
                {
                    strLastUpdate = (string)SollaVan.Data.Database.ReadSingleValue(cmd);
                    //Если в файле нет даты, то везде ставим 20081007
                    if (strLastUpdate == null) strLastUpdate = "20081007";
                }
                //Если таблицы эще нет, то создаем ее и ставим 20081007
                catch (SqlCeException)
                {
                    // The select failing means the Settings table does not exist yet.
                    flgNewUpdates = true;
                }
                if (flgNewUpdates)
                {
                    // Creation and the first stamp are committed together; if either fails both
                    // are undone and a DataException is thrown.
                    cmd.Transaction = GlobalCache.I.Connection.BeginTransaction();
                    try
                    {
                        cmd.CommandText = "CREATE TABLE Settings (SQLUpdate NVARCHAR(8))";
                        SollaVan.Data.Database.InsertUpdateDelete(cmd);
                        cmd.CommandText = "INSERT INTO Settings (SQLUpdate) VALUES ('20081007')";
                        SollaVan.Data.Database.InsertUpdateDelete(cmd);
                        cmd.Transaction.Commit();
                    }
                    catch (SqlCeException)
                    {
                        cmd.Transaction.Rollback();
                        throw new System.Data.DataException("Ошибка при создании таблицы Settings");
                    }
                }
                strCurrentUpdate = "20100107";
                // After the table is created here, strLastUpdate is still its initial empty
                // string, which ranks below every stamp, so every script runs. Stamps are
                // same-length digit strings, so string order is their order. A stored stamp equal
                // to the fifth listed runs only the last three scripts.
                if (strLastUpdate.CompareTo(strCurrentUpdate) < 0)
                {
                    if (strLastUpdate.CompareTo("20081008") < 0) { ApplySQLUpdates(SQLUpdates.u20081008); }
                    if (strLastUpdate.CompareTo("20081119") < 0) { ApplySQLUpdates(SQLUpdates.u20081119); }
                    if (strLastUpdate.CompareTo("20081127") < 0) { ApplySQLUpdates(SQLUpdates.u20081127); }
                    if (strLastUpdate.CompareTo("20090209") < 0) { ApplySQLUpdates(SQLUpdates.u20090209); }
                    if (strLastUpdate.CompareTo("20090605") < 0) { ApplySQLUpdates(SQLUpdates.u20090605); }
                    if (strLastUpdate.CompareTo("20091028") < 0) { ApplySQLUpdates(SQLUpdates.u20091028); }
                    if (strLastUpdate.CompareTo("20091118") < 0) { ApplySQLUpdates(SQLUpdates.u20091118); }
                    if (strLastUpdate.CompareTo("20100107") < 0) { ApplySQLUpdates(SQLUpdates.u20100107); }
                    cmd.CommandText = "SELECT COUNT(*) FROM Settings";
                    int intCount = (int)SollaVan.Data.Database.ReadSingleValue(cmd);
                    // A Settings table with no row gets an insert; otherwise every row's stamp is
                    // overwritten.
                    if (intCount == 0)
                    {
                        cmd.CommandText = "INSERT INTO Settings (SQLUpdate) VALUES ('" + strCurrentUpdate + "')";
                    }
                    else
                    {
                        cmd.CommandText = "UPDATE Settings SET SQLUpdate = '" + strCurrentUpdate + "'";
                    }
                    SollaVan.Data.Database.InsertUpdateDelete(cmd);
                }
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Splits a script into statements on carriage returns and strips line feeds from every
        /// piece after the first, then runs them as a batch. Example: "A;\r\nB;\r\n" splits into
        /// "A;", "\nB;" and "\n", which become "A;", "B;" and "".
        /// </summary>
        private static void ApplySQLUpdates(string update)
        {
            List<string> updates = new List<string>();
            updates.AddRange(update.Split('\r'));
            for (int i = 1; i < updates.Count; i++)
            {
                updates[i] = updates[i].Replace("\n", null);
            }
            SollaVan.Data.Database.InsertBatchValues(updates, true, null);
        }

        #endregion

        #region FTP-client functions

        /// <summary>
        /// When the fixed configuration file below exists, the application's own config.xml is read
        /// for the SERVER attribute of the first PARAMS element under the first GET element. If
        /// that attribute is missing or the loopback address, the fixed file is copied over
        /// config.xml. FTP settings are then loaded, and a load failure turns UseFTP off.
        /// </summary>
        internal static void InitFTP()
        {
            string tFile = "\\Program Files\\Zenritor FTP Client 1.0\\config.xml";
            if (System.IO.File.Exists(tFile))
            {
                string tServer = string.Empty;
                if (System.IO.File.Exists(GlobalCacheFTP.Instance.ConfigFileFTP))
                {
                    System.IO.StreamReader ts = new System.IO.StreamReader(GlobalCacheFTP.Instance.ConfigFileFTP);
                    System.Xml.XmlReader tr = System.Xml.XmlReader.Create(ts);
                    // The nested reads stop at the first missing element, leaving tServer empty,
                    // which then triggers the copy.
                    if (tr.ReadToFollowing("GET"))
                        if (tr.ReadToDescendant("PARAMS"))
                            while (tr.MoveToNextAttribute())
                                if (tr.Name == "SERVER")
                                {
                                    tServer = tr.Value;
                                    break;
                                }
                    ts.Close();
                }
                if (tServer == string.Empty || tServer == "127.0.0.1")
                {
                    System.IO.File.Copy(tFile, GlobalCacheFTP.Instance.ConfigFileFTP, true);
                }
            }

            if (!FTPConfig.LoadAppSettings(true))
            {
                GlobalCache.I.UseFTP = false;
            }
        }

        /// <summary>
        /// Writes nothing unless FTP logging is on. Each line gets a timestamp (day, abbreviated
        /// month name, year and time to hundredths of a second), then a category prefix, then the
        /// message.
        /// </summary>
        internal static void WriteFTPLog(LogMsgCategory categoryLogMsg, string logString)
        {
            if (!GlobalCache.I.LogFTPSession) return;

            string sPrefix = string.Empty;
            switch (categoryLogMsg)
            {
                case LogMsgCategory.None:
                    sPrefix = "    ";
                    break;
                case LogMsgCategory.Info:
                    sPrefix = "[I] ";
                    break;
                case LogMsgCategory.Warning:
                    sPrefix = "[W] ";
                    break;
                case LogMsgCategory.Error:
                    sPrefix = "[Ошибка] ";
                    break;
                case LogMsgCategory.Exception:
                    sPrefix = "[Ex]";
                    break;
                case LogMsgCategory.Question:
                    sPrefix = "[Q] ";
                    break;
                // Values outside the enum get the same blank prefix as None.
                default:
                    sPrefix = "    ";
                    break;
            }
            
            Data.FileAccess.WriteLogString(GlobalCache.I.swFTPLog, System.DateTime.Now.ToString("dd MMM yyyy HH:mm:ss.ff") + " " + sPrefix + logString);
        }

        /// <summary>
        /// Flushes buffered log lines only when logging is on and a log writer exists.
        /// </summary>
        internal static void SaveFTPLog()
        {
            if (!GlobalCache.I.LogFTPSession) return;
            if (GlobalCache.I.swFTPLog == null) return;
            
            GlobalCache.I.swFTPLog.Flush();
        }

        internal static void DeleteOldFTPLogs()
        {
            // удаляем лог-файлы развалившихся сеансов, которые старше 7 дней (будем считать, что
            // они вовсе никогда и не запускались, да и в любом случае, зачем хранить такую ерунду)
            DateTime dt = System.DateTime.Now.AddDays(-7);

            // The pattern is the log file mask, any text, then the log extension; files older than
            // the cutoff are passed for deletion.
            Data.FileAccess.DeleteOldLogs(GlobalCache.FTPLogFileMask + "*" + GlobalCache.FTPLogFileExtensionMask, dt);
        }

        #endregion
        
        #region Consistence checking

        /// <summary>
        /// Validates imported route points inside Import.Transaction. A point fails when customer
        /// and address are both null or both 0. A zero pair reports the point's Code and stops the
        /// scan, while a null pair keeps scanning, so a later zero pair can still supply a code.
        /// One null and one zero passes. On failure the message is shown and a DataException is
        /// thrown.
        /// </summary>
        internal static void CheckConsistenceData()
        {
            Error.Clear();
            SqlCeCommand cmd = null;
            try
            {
                bool result = true;
                int resultCode = -1;
                cmd = new SqlCeCommand("SELECT IdCustomer, IdAddress, Code FROM RoutePoint");
                // Running in the import transaction lets the check see imported rows that are not
                // yet committed.
                cmd.Transaction = Import.Transaction;
                ArrayList rows = SollaVan.Data.Database.ReadValues(cmd, 0);
                foreach (object[] row in rows)
                {
                    if (row[0] == DBNull.Value && row[1] == DBNull.Value)
                    {
                        result = false;
                    }
                    if (row[0] != DBNull.Value && row[1] != DBNull.Value && Convert.ToInt32(row[0]) == 0 && Convert.ToInt32(row[1]) == 0)
                    {
                        result = false;
                        if (row[2] == DBNull.Value) break;
                        resultCode = Convert.ToInt32(row[2]);
                        break;
                    }
                }
                if (!result)
                {
                    if (resultCode == -1)
                    {
                        Error.Show("В точке маршрута адрес и клиент не могут быть пустыми одновременно");
                    }
                    else
                    {
                        Error.Show("В точке маршрута адрес и клиент не могут быть пустыми одновременно\nКод точки " + resultCode.ToString());
                    }
                    throw new System.Data.DataException("В точке маршрута адрес и клиент не могут быть пустыми одновременно");
                }
            }
            catch (System.Data.DataException ex)
            {
                // The DataException is wrapped in a new one with the same message, keeping the
                // original as InnerException.
                throw new System.Data.DataException(ex.Message, ex);
            }
            finally
            {
                cmd.Dispose();
            }
        }
        #endregion

        #region Plat

        /// <summary>
        /// Sums Document.Summa per customer, with the due-date condition in the join so only
        /// documents due on or before dueDate count. A customer with no matching document does not
        /// appear; without dueDate every document counts.
        /// </summary>
        internal static SqlCeResultSet GetPlatByDocResultSet(DateTime? dueDate)
        {
            SqlCeCommand cmd = null;
            try
            {
                cmd = new SqlCeCommand();
                StringBuilder queryText = new StringBuilder();
                queryText.Append("SELECT DISTINCT Customer.Id, Customer.Name, Customer.CurrentSaldo, SUM(Document.Summa) AS SummaToPay");
                queryText.Append(" FROM Document INNER JOIN Customer ON Document.IdCustomer = Customer.Id");
                if (dueDate != null)
                {
                    queryText.Append(" AND Document.SrokOpl <= @dateplat");
                }
                queryText.Append(" GROUP BY Customer.Id, Customer.Name, Customer.CurrentSaldo");
                queryText.Append(" ORDER BY Customer.Name");
                cmd.CommandText = queryText.ToString();
                if (dueDate != null)
                {
                    cmd.Parameters.AddWithValue("@dateplat", dueDate.Value);
                }
                ResultSetOptions options = ResultSetOptions.Scrollable;
                return SollaVan.Data.Database.GetResultSet(cmd, options);
            }
            finally
            {
                cmd.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// The category picks the prefix WriteFTPLog puts on each log line.
        /// </summary>
        public enum LogMsgCategory
        {
            None = 0,
            Info = 1,
            Warning = 2,
            Question = 3,
            Error = 4,
            Exception = 5
        }
	}
}
