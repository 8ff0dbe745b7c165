/*
 * Handles the file side of data exchange and configuration. Zip archives in the Import folder
 * under My Documents are unpacked in place, and the alphabetically first SQL script there or in
 * the application folder is read into lines for the caller to run. Exported orders, order items
 * and payments are written as semicolon-separated text files, which are then zipped together. The
 * FileDateTime setter must be called before an export, because one timestamp string both names the
 * three text files and selects them for the archive. LastBrowseFile remembers the script that
 * LoadFromImportFile picked so it can be reported or deleted later, and settings and log lines go
 * to XML and text files.
 */
namespace SollaVan.Data
{
    using SollaVan.Business;
    using SollaVan.Resources;
    using ICSharpCode.SharpZipLib;
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml;

    public class FileAccess
    {
        private const string cDESCRIPTIONTXT = "ReadMe.txt";
        private const string cDEVICEIDFILE = "Device.bin";
        /// <summary>
        /// Export and import folders both sit under the user's My Documents folder, not under the
        /// application path that the config, log and license files use.
        /// </summary>
        private static readonly string cEXPORTDIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Export");
        private static readonly string cIMPORTDIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Import");
        private const string cLICENSEFILE = "SollaVan.lic";
        private const string cLICENSEFILEEXTENSION = "*.lic";
        /// <summary>
        /// Shared by SaveExportFile and ZipAllFiles; it stays empty until FileDateTime is set,
        /// which leaves names such as "Order_.txt" and makes the zip mask match every .txt file in
        /// the export folder.
        /// </summary>
        private static string FileDateTimeStamp = string.Empty;
        private const string cSQLFILEMASK = "*.sql";
        private const string cTXTFILEEXT = ".txt";
        private const string cTXTFILEMASK = "*.txt";
        private const string cUPDATEFILEMASK = "update*.sql";
        private const string cUPDATESQLNAME = "UPDATE";
        private const string cZIPFILEEXT = ".zip";
        private const string cZIPFILEMASK = "*.zip";

        [DllImport("CoreDll.dll", EntryPoint="GlobalMemoryStatus", SetLastError=false)]
        public static extern void GlobalMemoryStatus(MEMORYSTATUS lpBuffer);
        [DllImport("CoreDll.dll", EntryPoint="GetSystemMemoryDivision", SetLastError=false)]
        public static extern int GetSystemMemoryDivision(ref uint lpdwStorePages, ref uint lpdwRamPages, ref uint lpdwPageSize);

        /// <summary>
        /// Loads a skeleton with an empty appSettings element into the caller's document and saves
        /// it at once, so the caller can append entries to the same document and save again.
        /// </summary>
        private static void CreateEmptyConfigFile(string ConfigFileName, XmlDocument _settings)
        {
            _settings.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration><appSettings></appSettings></configuration>");
            _settings.Save(ConfigFileName);
        }

        /// <summary>
        /// Deletes the script chosen by the last LoadFromImportFile call. File.Delete does not
        /// throw for a file that is already gone, so that still returns true; before any script was
        /// picked, FullName is null, the call throws, and false is returned.
        /// </summary>
        internal static bool DeleteLastImportedFile()
        {
            try
            {
                File.Delete(LastBrowseFile.FullName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Counts candidate import files (.zip and .sql) in the application folder plus those in
        /// the import folder, so the caller can tell whether there is anything to import.
        /// </summary>
        internal static int GetCountImportFiles()
        {
            string path = cIMPORTDIR;
            DirectoryInfo importDir = new DirectoryInfo(path);
            DirectoryInfo appDir = new DirectoryInfo(GlobalCache.I.AppPath);
            // update*.sql scripts match the *.sql mask too, so they are counted with the other
            // scripts.
            FileSystemInfo[] appZipFiles = appDir.GetFileSystemInfos(cZIPFILEMASK);
            FileSystemInfo[] appSqlFiles = appDir.GetFileSystemInfos(cSQLFILEMASK);
            int count = appZipFiles.Length + appSqlFiles.Length;
            // When the import folder is missing it is created and only the files in the
            // application folder are counted.
            if (importDir.Exists)
            {
                // As a side effect the ReadMe.txt description file is removed from the import
                // folder on every count.
                if (File.Exists(path + @"\" + cDESCRIPTIONTXT))
                {
                    File.Delete(path + @"\" + cDESCRIPTIONTXT);
                }
                FileSystemInfo[] importZipFiles = importDir.GetFileSystemInfos(cZIPFILEMASK);
                FileSystemInfo[] importSqlFiles = importDir.GetFileSystemInfos(cSQLFILEMASK);
                return count + importZipFiles.Length + importSqlFiles.Length;
            }
            try
            {
                // Failure to create the folder is ignored; the count from the application folder
                // is still returned.
                Directory.CreateDirectory(cIMPORTDIR);
            }
            catch
            {
            }
            return count;
        }

        /// <summary>
        /// Reads the main config file on every call, with no caching, and returns the value of the
        /// first add element whose key matches exactly, case included.
        /// </summary>
        public static string GetAppSetting(string appSettingName, string ValueIfNotFound)
        {
            if (!File.Exists(GlobalCache.I.ConfigFile))
            {
                // Unlike the user settings, a missing main config file is not created here;
                // callers get an exception.
                throw new FileNotFoundException(Strings.ConfigFileNotFound);
            }
            StreamReader input = new StreamReader(GlobalCache.I.ConfigFile);
            XmlDocument document = new XmlDocument();
            // With the resolver set to null, no external DTD or entity referenced by the file is
            // fetched while loading.
            document.XmlResolver = null;
            document.Load(input);
            input.Close();
            foreach (XmlNode node in document["configuration"]["appSettings"])
            {
                try
                {
                    // Child nodes without key or value attributes, such as comments, throw here
                    // and are skipped by the empty catch, so they never end the search.
                    if (string.Compare(appSettingName, node.Attributes["key"].Value) == 0)
                    {
                        return node.Attributes["value"].Value;
                    }
                }
                catch
                {
                }
            }
            // These two sentinel defaults turn a missing key into an IOException whose message
            // ends with the key name and ">", instead of returning the sentinel text.
            if ((ValueIfNotFound == "ShowExceptionIfNotFound") || (ValueIfNotFound == "ThrowExceptionIfNotFound"))
            {
                StringBuilder builder = new StringBuilder(Strings.ErrorLoadConfig);
                builder.Append(Strings.ErrorLoadConfigParameter);
                builder.Append(appSettingName);
                builder.Append(">");
                throw new IOException(builder.ToString());
            }
            return ValueIfNotFound;
        }

        /// <summary>
        /// Reading a user setting also writes: a missing file is created, and a missing key is
        /// appended with defaultValue and saved, so the next call finds it stored.
        /// </summary>
        internal static string GetUserSetting(string appSettingName, string defaultValue)
        {
            XmlDocument _settings = new XmlDocument();
            _settings.XmlResolver = null;
            if (File.Exists(GlobalCache.I.ConfigFileUser))
            {
                StreamReader input = new StreamReader(GlobalCache.I.ConfigFileUser);
                _settings.Load(input);
                input.Close();
                foreach (XmlNode node in _settings["configuration"]["appSettings"])
                {
                    // Attributes is null for nodes that are not elements, such as comments, which
                    // is why it is checked before the key is compared.
                    if ((node.Attributes != null) && (string.Compare(appSettingName, node.Attributes["key"].Value) == 0))
                    {
                        return node.Attributes["value"].Value;
                    }
                }
            }
            else
            {
                CreateEmptyConfigFile(GlobalCache.I.ConfigFileUser, _settings);
            }
            AddAppSettings(_settings, appSettingName, defaultValue);
            _settings.Save(GlobalCache.I.ConfigFileUser);
            return defaultValue;
        }

        /// <summary>
        /// Fills lines with the script statements to run and returns true only when an update*.sql
        /// script was read. Otherwise it reads a plain .sql script from the import folder, also
        /// collecting message lines, and returns false, so the caller must look at the lists and
        /// not just the result.
        /// </summary>
        internal static bool LoadFromImportFile(List<string> lines, List<string> messages)
        {
            DirectoryInfo appDir = new DirectoryInfo(GlobalCache.I.AppPath);
            DirectoryInfo importDir = new DirectoryInfo(cIMPORTDIR);
            // Update scripts in the application folder win; the import folder is searched for them
            // only when the application folder has none.
            FileSystemInfo[] files = appDir.GetFileSystemInfos(cUPDATEFILEMASK);
            if (files.Length == 0)
            {
                files = importDir.GetFileSystemInfos(cUPDATEFILEMASK);
            }
            if (files.Length > 0)
            {
                // Keeps the file whose name sorts first, ignoring case; for "Update2.sql" and
                // "update10.sql", "update10.sql" is chosen, since the comparison is character by
                // character, not numeric.
                LastBrowseFile.FullName = files[0].FullName;
                LastBrowseFile.Name = files[0].Name;
                foreach (FileSystemInfo file in files)
                {
                    if (string.Compare(file.Name, LastBrowseFile.Name, true) < 0)
                    {
                        LastBrowseFile.FullName = file.FullName;
                        LastBrowseFile.Name = file.Name;
                    }
                }
                string line;
                StreamReader reader = null;
                try
                {
                    // Code page 1251 is used for both reading and writing the exchange
                    // files, so both sides must agree on it.
                    reader = new StreamReader(LastBrowseFile.FullName, Encoding.GetEncoding(1251));
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Empty lines and lines whose trimmed, upper-cased text begins with the
                        // comment prefix are dropped, so the prefix must be upper case to match;
                        // message lines are not separated in this branch.
                        if ((line != "") && !line.Trim().ToUpper().StartsWith(GlobalCache.ImportComment))
                        {
                            lines.Add(line);
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }
                return true;
            }
            // Reached only when neither folder has an update script, so every *.sql file found
            // here is a plain script.
            files = importDir.GetFileSystemInfos(cSQLFILEMASK);
            if (files.Length > 0)
            {
                LastBrowseFile.FullName = files[0].FullName;
                LastBrowseFile.Name = files[0].Name;
                foreach (FileSystemInfo file in files)
                {
                    if (string.Compare(file.Name, LastBrowseFile.Name, true) < 0)
                    {
                        LastBrowseFile.FullName = file.FullName;
                        LastBrowseFile.Name = file.Name;
                    }
                }
                string line;
                StreamReader reader = null;
                try
                {
                    reader = new StreamReader(LastBrowseFile.FullName, Encoding.GetEncoding(1251));
                    while ((line = reader.ReadLine()) != null)
                    {
                        // A message line is recognized after leading spaces are trimmed; the text
                        // after the prefix keeps its case and is reported to the user, not run.
                        if (line.TrimStart().ToUpper().StartsWith(GlobalCache.ImportMessage))
                        {
                            messages.Add(line.TrimStart().Substring(GlobalCache.ImportMessage.Length));
                        }
                        else if ((line != "") && !line.Trim().ToUpper().StartsWith(GlobalCache.ImportComment))
                        {
                            lines.Add(line);
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
            // This is false both when no script exists and when a plain script was read into lines
            // and messages.
            return false;
        }

        /// <summary>
        /// Appends one line of device identity, versions and physical memory to AppStateLog.txt in
        /// the application folder. The path is plain concatenation, so AppPath must end with a
        /// separator.
        /// </summary>
        public static void LogAppState()
        {
            StreamWriter sw = null;
            try
            {
                uint dwTotalPhys;
                uint lpdwStorePages;
                uint lpdwRamPages;
                uint lpdwPageSize;
                lpdwStorePages = 0;
                lpdwRamPages = 0;
                lpdwPageSize = 0;
                GetSystemMemoryDivision(ref lpdwStorePages, ref lpdwRamPages, ref lpdwPageSize);
                MEMORYSTATUS memory = new MEMORYSTATUS();
                GlobalMemoryStatus(memory);
                // Byte counts are turned into kilobytes by whole division; 67108864 bytes logs as
                // 65536.
                dwTotalPhys = memory.dwTotalPhys / 1024;
                uint dwAvailPhys = memory.dwAvailPhys / 1024;
                // Appending in ASCII means any character outside ASCII, such as a Cyrillic device
                // name, is written as "?".
                sw = new StreamWriter(GlobalCache.I.AppPath + "AppStateLog.txt", true, Encoding.ASCII);
                WriteLogString(sw, "* " + DateTime.Now.ToString() + " | " + GlobalCache.I.DeviceId + " | " + GlobalCache.I.DeviceName + " | " + GlobalCache.I.IpAddress + " | " + GlobalCache.I.OperatingSystem + " | " + GlobalCache.I.OperatingSystemVersion + " | " + GlobalCache.I.NetCFVersion + " | " + GlobalCache.I.AppVersion + " | " + dwAvailPhys.ToString() + " | " + dwTotalPhys.ToString());
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }
        }

        /// <summary>
        /// Appends the time, message and stack trace as one " | " separated record to ErrorLog.txt.
        /// Inner exceptions are not written, and ASCII encoding turns any non-ASCII text into "?".
        /// </summary>
        public static void LogError(Exception ex)
        {
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(GlobalCache.I.AppPath + "ErrorLog.txt", true, Encoding.ASCII);
                WriteLogString(sw, "* " + DateTime.Now.ToString() + " | " + ex.Message + " | " + ex.StackTrace);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }
        }

        /// <summary>
        /// Gathers the raw contents of every .lic file in the application folder, one byte array
        /// per file, and returns null rather than an empty list when nothing was found.
        /// </summary>
        internal static List<byte[]> GetSignatureFromFiles()
        {
            string[] files = Directory.GetFiles(GlobalCache.I.AppPath, cLICENSEFILEEXTENSION);
            if (files.Length == 0)
            {
                return null;
            }
            List<byte[]> list = new List<byte[]>();
            foreach (string str in files)
            {
                byte[] signatureFromFile = GetSignatureFromFile(str);
                if (signatureFromFile != null)
                {
                    list.Add(signatureFromFile);
                }
            }
            if (list.Count == 0)
            {
                return null;
            }
            return list;
        }

        /// <summary>
        /// Returns a fixed 128-byte array: the file's bytes are copied from the start, and a
        /// shorter file leaves the remaining bytes zero.
        /// </summary>
        internal static byte[] GetSignatureFromFile(string _fileName)
        {
            byte[] buffer = new byte[0x80];
            using (FileStream stream = new FileStream(_fileName, FileMode.Open, System.IO.FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int num = 0;
                    try
                    {
                        while (true)
                        {
                            // The loop has no length check of its own; reading stops only when
                            // ReadByte throws EndOfStreamException at the end of the file.
                            buffer[num] = reader.ReadByte();
                            num++;
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        return buffer;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the rows of the three readers to Order_, OrderItem_ and Cash_ text files named
        /// with the current timestamp and returns UPDATE statements that mark the exported orders
        /// and payments. The caller runs them, so the database status changes only after the files
        /// were written. Each reader is read to its end, and it must expose the column names used
        /// below.
        /// </summary>
        internal static List<string> SaveExportFile(SqlCeDataReader drOrder, SqlCeDataReader drOrderItem, SqlCeDataReader drPayment)
        {
            List<string> statements = new List<string>();
            StringBuilder builder = new StringBuilder();
            string path = cEXPORTDIR + Path.DirectorySeparatorChar;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string orderFileName = path + "Order_" + FileDateTimeStamp + cTXTFILEEXT;
            string orderItemFileName = path + "OrderItem_" + FileDateTimeStamp + cTXTFILEEXT;
            string cashFileName = path + "Cash_" + FileDateTimeStamp + cTXTFILEEXT;
            // Files left by an earlier export with the same timestamp are removed, so a reader
            // without rows never leaves a stale file to be zipped.
            if (File.Exists(orderFileName))
            {
                File.Delete(orderFileName);
            }
            if (File.Exists(orderItemFileName))
            {
                File.Delete(orderItemFileName);
            }
            if (File.Exists(cashFileName))
            {
                File.Delete(cashFileName);
            }
            if (drOrder.Read())
            {
                StreamWriter writer = null;
                int ordinalId = drOrder.GetOrdinal("Id");
                int ordinalNDoc = drOrder.GetOrdinal("NDoc");
                int ordinalDateDoc = drOrder.GetOrdinal("DateDoc");
                int ordinalDateDelivery = drOrder.GetOrdinal("DateDelivery");
                int ordinalIdCustomer = drOrder.GetOrdinal("IdCustomer");
                int ordinalIdTypePayment = drOrder.GetOrdinal("IdTypePayment");
                int ordinalRowCount = drOrder.GetOrdinal("RowCount");
                int ordinalSumma = drOrder.GetOrdinal("Summa");
                int ordinalPrim = drOrder.GetOrdinal("Prim");
                int ordinalIdDeliveryAddress = drOrder.GetOrdinal("IdDeliveryAddress");
                try
                {
                    writer = new StreamWriter(orderFileName, false, Encoding.GetEncoding(1251));
                    // Fields are separated by semicolons and each line, header included, ends with
                    // a trailing semicolon; the data rows follow the header column order exactly.
                    writer.WriteLine("IDBASE;ID;NDOC;DATEDOC;DATEDELIVERY;IDCUSTOMER;IDPAYMENT;PERCENTDISCOUNT;NPRICE;ROWCOUNT;IDCURRENCY;SUMMACURRENCY;SUMMA;PRIM;IDDELIVERYADDRESS;");
                    do
                    {
                        builder.Append(GlobalCache.I.NoBase);
                        builder.Append(";");
                        builder.Append(drOrder.GetInt32(ordinalId));
                        builder.Append(";");
                        builder.Append(drOrder.GetInt32(ordinalNDoc));
                        builder.Append(";");
                        // Document dates carry day.month.year and 24-hour hours:minutes, while the
                        // delivery date keeps only the day part.
                        builder.Append(drOrder.GetDateTime(ordinalDateDoc).ToString("dd.MM.yyyy HH:mm"));
                        builder.Append(";");
                        builder.Append(drOrder.GetDateTime(ordinalDateDelivery).ToString("dd.MM.yyyy"));
                        builder.Append(";");
                        builder.Append(drOrder.GetInt32(ordinalIdCustomer));
                        builder.Append(";");
                        builder.Append(drOrder.GetInt32(ordinalIdTypePayment));
                        // PERCENTDISCOUNT and NPRICE are always written as 0, as are IDCURRENCY
                        // and SUMMACURRENCY two appends further on.
                        builder.Append(";0;0;");
                        builder.Append(drOrder.GetInt32(ordinalRowCount));
                        builder.Append(";");
                        builder.Append("0;0;");
                        // Decimals are formatted with the current culture, so the decimal
                        // separator follows the device's regional settings.
                        builder.Append(drOrder.GetDecimal(ordinalSumma));
                        builder.Append(";");
                        builder.Append(drOrder.GetString(ordinalPrim));
                        builder.Append(";");
                        builder.Append(drOrder.GetInt32(ordinalIdDeliveryAddress));
                        builder.Append(";");
                        writer.WriteLine(builder.ToString());
                        builder.Length = 0;
                        // An order with Id 5 yields "UPDATE [Order] SET Status = 1 WHERE Id = 5;".
                        statements.Add("UPDATE [Order] SET Status = 1 WHERE Id = " + drOrder.GetInt32(ordinalId).ToString() + ";");
                    }
                    while (drOrder.Read());
                }
                finally
                {
                    writer.Close();
                }
            }
            // Order items get no status statement, so on their own they neither add to the
            // returned list nor trigger the archive.
            if (drOrderItem.Read())
            {
                StreamWriter writer = null;
                int ordinalIdOrder = drOrderItem.GetOrdinal("IdOrder");
                int ordinalIdProduct = drOrderItem.GetOrdinal("IdProduct");
                int ordinalQuantity = drOrderItem.GetOrdinal("Quantity");
                int ordinalPrice = drOrderItem.GetOrdinal("Price");
                try
                {
                    writer = new StreamWriter(orderItemFileName, false, Encoding.GetEncoding(1251));
                    writer.WriteLine("IDORDER;IDPRODUCT;QUANTITY;PRICE;");
                    do
                    {
                        builder.Append(drOrderItem.GetInt32(ordinalIdOrder));
                        builder.Append(";");
                        builder.Append(drOrderItem.GetInt32(ordinalIdProduct));
                        builder.Append(";");
                        builder.Append(drOrderItem.GetDecimal(ordinalQuantity));
                        builder.Append(";");
                        builder.Append(drOrderItem.GetDecimal(ordinalPrice));
                        builder.Append(";");
                        writer.WriteLine(builder.ToString());
                        builder.Length = 0;
                    }
                    while (drOrderItem.Read());
                }
                finally
                {
                    writer.Close();
                }
            }
            if (drPayment.Read())
            {
                StreamWriter writer = null;
                int ordinalId = drPayment.GetOrdinal("Id");
                int ordinalDocId = drPayment.GetOrdinal("Doc_Id");
                int ordinalDocIdOwner = drPayment.GetOrdinal("Doc_IdOwner");
                int ordinalDocIdInOwner = drPayment.GetOrdinal("Doc_IdInOwner");
                int ordinalNDoc = drPayment.GetOrdinal("NDoc");
                int ordinalDateDoc = drPayment.GetOrdinal("DateDoc");
                int ordinalIdCustomer = drPayment.GetOrdinal("IdCustomer");
                int ordinalSumma = drPayment.GetOrdinal("Summa");
                int ordinalIdSubject = drPayment.GetOrdinal("IdSubject");
                int ordinalPaySlip = drPayment.GetOrdinal("PaySlip");
                try
                {
                    writer = new StreamWriter(cashFileName, false, Encoding.GetEncoding(1251));
                    writer.WriteLine("IDBASE;ID;DOC_ID;DOC_IDOWNER;DOC_IDINOWNER;NDOC;DATEDOC;IDCUSTOMER;IDDELIVERYADDRESS;IDCURRENCY;SUMMACURRENCY;SUMMA;IDSUBJECT;PAYSLIP;");
                    do
                    {
                        builder.Append(GlobalCache.I.NoBase);
                        builder.Append(";");
                        builder.Append(drPayment.GetInt32(ordinalId));
                        builder.Append(";");
                        builder.Append(drPayment.GetInt32(ordinalDocId));
                        builder.Append(";");
                        builder.Append(drPayment.GetInt32(ordinalDocIdOwner));
                        builder.Append(";");
                        builder.Append(drPayment.GetInt32(ordinalDocIdInOwner));
                        builder.Append(";");
                        builder.Append(drPayment.GetInt32(ordinalNDoc));
                        builder.Append(";");
                        builder.Append(drPayment.GetDateTime(ordinalDateDoc).ToString("dd.MM.yyyy HH:mm"));
                        builder.Append(";");
                        builder.Append(drPayment.GetInt32(ordinalIdCustomer));
                        builder.Append(";");
                        // IDDELIVERYADDRESS, IDCURRENCY and SUMMACURRENCY are filled with 0 for
                        // every payment row.
                        builder.Append("0;0;0;");
                        builder.Append(drPayment.GetDecimal(ordinalSumma));
                        builder.Append(";");
                        builder.Append(drPayment.GetInt32(ordinalIdSubject));
                        builder.Append(";");
                        builder.Append(drPayment.GetString(ordinalPaySlip));
                        builder.Append(";");
                        writer.WriteLine(builder.ToString());
                        builder.Length = 0;
                        // The status value comes from the enum as its integer, so a payment with
                        // Id 7 yields "UPDATE Cash SET Status = " plus that number, then " WHERE
                        // Id = 7;".
                        StringBuilder statusUpdate = new StringBuilder("UPDATE Cash SET Status = ");
                        statusUpdate.Append((int)ExportStatus.Exported);
                        statusUpdate.Append(" WHERE Id = ");
                        statusUpdate.Append(drPayment.GetInt32(ordinalId));
                        statusUpdate.Append(";");
                        statements.Add(statusUpdate.ToString());
                    }
                    while (drPayment.Read());
                }
                finally
                {
                    writer.Close();
                }
            }
            // The archive is built only when at least one order or payment was exported;
            // ZipAllFiles' result is not checked here.
            if (statements.Count > 0)
            {
                ZipAllFiles();
            }
            return statements;
        }

        /// <summary>
        /// Sets the value of the first entry with the given key in the user or main config file, or
        /// appends a new entry, creating the file first when it is missing; the whole document is
        /// saved on each call.
        /// </summary>
        public static void SaveAppSetting(string appSettingName, string appSettingValue, bool IsUser)
        {
            bool keyFound = false;
            XmlDocument _settings = new XmlDocument();
            _settings.XmlResolver = null;
            string configFile = IsUser ? GlobalCache.I.ConfigFileUser : GlobalCache.I.ConfigFile;
            if (File.Exists(configFile))
            {
                StreamReader input = new StreamReader(configFile);
                _settings.Load(input);
                input.Close();
                foreach (XmlNode node in _settings["configuration"]["appSettings"])
                {
                    if ((node.Attributes != null) && (string.Compare(appSettingName, node.Attributes["key"].Value) == 0))
                    {
                        node.Attributes["value"].Value = appSettingValue;
                        keyFound = true;
                        break;
                    }
                }
            }
            else
            {
                CreateEmptyConfigFile(configFile, _settings);
            }
            if (!keyFound)
            {
                AddAppSettings(_settings, appSettingName, appSettingValue);
            }
            _settings.Save(configFile);
        }

        /// <summary>
        /// Overwrites Device.bin in the application folder with the device id in BinaryWriter's
        /// encoding for its type, and returns the file name on success or an empty string when an
        /// IOException occurs.
        /// </summary>
        internal static string SaveDeviceId()
        {
            try
            {
                using (FileStream stream = new FileStream(GlobalCache.I.AppPath + "Device.bin", FileMode.Create))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(GlobalCache.I.DeviceId);
                    }
                }
            }
            catch (IOException)
            {
                return string.Empty;
            }
            return "Device.bin";
        }

        /// <summary>
        /// Makes the import folder when it is missing. Returns -3 on a zip error with the text in
        /// Error.Message, and 0 otherwise.
        /// </summary>
        internal static int UnzipAllFiles()
        {
            string directoryName = cIMPORTDIR;
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            ZipInputStream stream = null;
            ZipEntry nextEntry = null;
            byte[] buffer = new byte[2048];
            FileStream entryFile = null;
            BinaryWriter writer = null;
            int size = 0;
            string fileName = string.Empty;
            int firstIndex = 0;
            // Only archives already in the import folder are unpacked; zip files in the
            // application folder are not touched here.
            string[] files = Directory.GetFiles(cIMPORTDIR, cZIPFILEMASK);
            try
            {
                // Each pass picks the name that sorts first, ignoring case, among the entries not
                // yet used, so "B.zip", "a.zip" and "c.zip" are handled as a, B, c.
                for (int i = 0; i < files.Length; i++)
                {
                    int index;
                    for (index = 0; index < files.Length; index++)
                    {
                        if ((fileName = files[index]) != string.Empty)
                        {
                            firstIndex = index;
                            break;
                        }
                    }
                    for (int j = index + 1; j < files.Length; j++)
                    {
                        if ((files[j] != string.Empty) && (string.Compare(files[j], fileName, true) < 0))
                        {
                            fileName = files[j];
                            firstIndex = j;
                        }
                    }
                    try
                    {
                        stream = new ZipInputStream(File.OpenRead(fileName));
                        while ((nextEntry = stream.GetNextEntry()) != null)
                        {
                            if (nextEntry.IsFile)
                            {
                                try
                                {
                                    // Folders inside the archive are dropped, so every entry lands
                                    // directly in the import folder, and a later entry or archive
                                    // with the same name overwrites an earlier one.
                                    entryFile = new FileStream(Path.Combine(directoryName, Path.GetFileName(nextEntry.Name)), FileMode.Create);
                                    writer = new BinaryWriter(entryFile, Encoding.ASCII);
                                    // The declared size only decides whether reading starts; the
                                    // loop then reads until the stream returns 0. An entry with
                                    // size 0 is written empty; one of unknown size (-1, as streaming
                                    // zip tools write it) is read like any other.
                                    size = nextEntry.Size == 0 ? 0 : 1;
                                    while (size > 0)
                                    {
                                        size = stream.Read(buffer, 0, buffer.Length);
                                        writer.Write(buffer, 0, size);
                                    }
                                }
                                finally
                                {
                                    writer.Close();
                                    entryFile.Close();
                                }
                            }
                        }
                    }
                    finally
                    {
                        stream.Close();
                    }
                    // An archive is deleted only after all its entries were written, and its slot
                    // is set to empty so later passes skip it.
                    File.Delete(fileName);
                    files[firstIndex] = string.Empty;
                }
                return 0;
            }
            catch (ZipException exception)
            {
                Error.Message = exception.Message;
                return -3;
            }
            catch (SharpZipBaseException exception)
            {
                Error.Message = exception.Message;
                return -3;
            }
        }

        /// <summary>
        /// Packs every text file in the export folder that carries the current timestamp into "Exp"
        /// plus timestamp plus ".zip" at the highest compression level, then deletes those text
        /// files. Returns false with the text in Error.Message on a ZipException, and true
        /// otherwise, including when nothing matched.
        /// </summary>
        internal static bool ZipAllFiles()
        {
            string fileName = Path.Combine(cEXPORTDIR, "Exp" + FileDateTimeStamp + cZIPFILEEXT);
            // The mask ends with the timestamp, so one export's Order_, OrderItem_ and Cash_ files
            // are picked up together and files from other exports are left alone.
            string[] files = Directory.GetFiles(cEXPORTDIR, "*" + FileDateTimeStamp + cTXTFILEEXT);
            if (files.Length > 0)
            {
                try
                {
                    using (ZipOutputStream stream = new ZipOutputStream(File.Create(fileName)))
                    {
                        stream.SetLevel(9);
                        byte[] buffer = new byte[4096];
                        foreach (string file in files)
                        {
                            ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                            // The entry keeps the text file's creation time rather than the time
                            // it was zipped.
                            entry.DateTime = File.GetCreationTime(file);
                            stream.PutNextEntry(entry);
                            using (FileStream input = File.OpenRead(file))
                            {
                                int count;
                                do
                                {
                                    count = input.Read(buffer, 0, buffer.Length);
                                    // The last pass writes zero bytes, which adds nothing to the
                                    // entry.
                                    stream.Write(buffer, 0, count);
                                }
                                while (count > 0);
                            }
                        }
                        stream.Finish();
                        stream.Close();
                        try
                        {
                            // A failed delete stops the loop but keeps the archive; the text files
                            // not yet deleted stay in the folder, and the next export with another
                            // timestamp will not match them.
                            foreach (string file in files)
                            {
                                File.Delete(file);
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                catch (ZipException exception)
                {
                    Error.Message = exception.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends to the first child of the root element, which in files made by
        /// CreateEmptyConfigFile is appSettings; a file with another first child would receive the
        /// entry there instead.
        /// </summary>
        private static void AddAppSettings(XmlDocument doc, string appSettingName, string appSettingValue)
        {
            XmlElement newChild = doc.CreateElement("add");
            newChild.SetAttribute("key", appSettingName);
            newChild.SetAttribute("value", appSettingValue);
            doc.DocumentElement.FirstChild.AppendChild(newChild);
        }

        /// <summary>
        /// Deletes log files matching mask in the log folder whose creation time is before
        /// dateActual; files created at that exact time or later stay.
        /// </summary>
        internal static void DeleteOldLogs(string mask, DateTime dateActual)
        {
            // The trailing backslash is trimmed so the folder path works whether or not LogPath
            // ends with one.
            DirectoryInfo logDir = new DirectoryInfo(GlobalCache.I.LogPath.TrimEnd('\\'));
            foreach (FileInfo file in logDir.GetFiles(mask))
            {
                if (file.CreationTime < dateActual)
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Name of the script last picked by LoadFromImportFile, or null if none has been picked
        /// since start-up.
        /// </summary>
        public static string GetLastImportedFile
        {
            get
            {
                return LastBrowseFile.Name;
            }
        }

        /// <summary>
        /// Write-only: stores the time as yyyyMMdd_HHmmss text, so 14:05:09 ends the stamp in
        /// "_140509", and that text names the export files and the archive.
        /// </summary>
        public static DateTime FileDateTime
        {
            set
            {
                FileDateTimeStamp = value.ToString("yyyyMMdd_HHmmss");
            }
        }

        /// <summary>
        /// Single place where both log methods write their record line.
        /// </summary>
        internal static void WriteLogString(StreamWriter sw, string line)
        {
            sw.WriteLine(line);
        }

        /// <summary>
        /// Fields hold the memory figures that GlobalMemoryStatus fills, in bytes, except
        /// dwMemoryLoad.
        /// </summary>
        public class MEMORYSTATUS
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        }

        /// <summary>
        /// Only its static fields are used, as shared state between LoadFromImportFile,
        /// DeleteLastImportedFile and GetLastImportedFile; it is never instantiated.
        /// </summary>
        private struct LastBrowseFile
        {
            public static string Name;
            public static string FullName;
        }
    }
}
