/*
 * Keeps the FTP client's settings in static state: one set of server parameters each for import
 * (the GET section) and export (the PUT section), the in-progress marker settings for each
 * direction, and the import and export task lists. LoadAppSettings reads the XML config file in
 * one forward pass: GET's PARAMS, an optional INPROGRESSFLAG and TASKS, then the same for PUT. The
 * ServerParams setters raise the shared ConfigChanged flag when a connection value really changes.
 * SaveAppSettings and NeedReconnectToServer both read that flag, and a successful load or save
 * clears it.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PrireLor
{
    public static class FTPConfig
    {
        //параметры сохраняемые/загружаемые в конфигурацию
        public static ServerParams ImportServer
        {
            get { return _impSvr; }
        }
        public static ServerParams ExportServer
        {
            get { return _expSvr; }
        }

        /// <summary>
        /// Only these initialisers assign the two instances. The loader fills them through their
        /// setters, so references that callers already hold keep showing the current values.
        /// </summary>
        private static ServerParams _impSvr = new ServerParams();
        private static ServerParams _expSvr = new ServerParams();

        public const int ConnectionReleaseTimeOut = 20;

        /// <summary>
        /// True when the two servers differ in name, port, mode, user or password. When they match,
        /// it is true if any of those values changed since the last successful load or save.
        /// Example: both servers are set to the same host and port with the flag clear, which gives
        /// false; setting either Port to 2121 makes it true.
        /// </summary>
        public static bool NeedReconnectToServer
        {
            get
            {
                if (!ImportServer.Equal(ExportServer))
                    return true;

                return ConfigChanged;
            }
        }

        /// <summary>
        /// Both flags stay false until a load finds an INPROGRESSFLAG element whose USE attribute
        /// holds a yes value.
        /// </summary>
        private static bool _useInProgressFlagImport = false;
        private static bool _useInProgressFlagExport = false;

        /// <summary>
        /// InProgressFlag is a struct, so the constructor and the loader change these fields in
        /// place, and the public properties return copies.
        /// </summary>
        private static InProgressFlag _inProgressFlagImport;
        private static InProgressFlag _inProgressFlagExport;

        private static string _inProgressTemplate;

        /// <summary>
        /// Runs once, before the class is first used. The Local names are set before the template
        /// path is built from the export one.
        /// </summary>
        static FTPConfig()
        {
            _inProgressFlagImport.Local = "inprogress";
            _inProgressFlagImport.Global = string.Empty;

            _inProgressFlagExport.Local = "put_inprogress";
            _inProgressFlagExport.Global = string.Empty;

            // TempPath is joined directly to "put_inprogress" with no separator added, so it has
            // to end in one. The template keeps this default name even when a later load reads a
            // different export LOCAL.
            _inProgressTemplate = GlobalCacheFTP.Instance.TempPath + _inProgressFlagExport.Local;
            // The empty file is only uploaded under the marker names, so it is closed at once.
            File.Create(_inProgressTemplate).Close();
        }

        /// <summary>
        /// The loader replaces both lists with new ones, so a list obtained before a load does not
        /// see the newly loaded tasks.
        /// </summary>
        private static List<ImportTask> _listImportTask = new List<ImportTask>();
        private static List<ExportTask> _listExportTask = new List<ExportTask>();

        /// <summary>
        /// One GET task. The loader fills RemoteDir from SOURCEPATH and ImportDir from
        /// DESTINATIONPATH.
        /// </summary>
        public class ImportTask
        {
            private string _importDir;
            private string _remoteDir;
            public string name;
            public string FileMask;

            public string ImportDir
            {
                get { return _importDir; }
                set
                {
                    _importDir = value;

                    // Appends a trailing directory separator so file names can be concatenated
                    // directly, e.g. "/Temp" becomes "/Temp/"; null and empty are kept as they are.
                    if (_importDir != string.Empty
                        && _importDir != null
                        && _importDir.LastIndexOf(Path.DirectorySeparatorChar) != _importDir.Length - 1
                        )
                        _importDir += Path.DirectorySeparatorChar;
                }
            }
            public string RemoteDir
            {
                get { return _remoteDir; }
                set
                {
                    _remoteDir = value;
                }
            }

            /// <summary>
            /// Requires all four members to be non-null. An attribute that is present but blank
            /// passes, while a missing attribute leaves its member null and fails.
            /// </summary>
            internal bool Valid()
            {
                if (name == null
                    || RemoteDir == null
                    || ImportDir == null
                    || FileMask == null
                    )
                    return false;

                return true;
            }
        }

        /// <summary>
        /// One PUT task. The loader maps SOURCEPATH to ExportDir and DESTINATIONPATH to RemoteDir,
        /// the reverse of ImportTask.
        /// </summary>
        public class ExportTask
        {
            private string _exportDir;
            private string _remoteDir;
            public string name;
            public string FileMask;

            public string ExportDir
            {
                get { return _exportDir; }
                set
                {
                    _exportDir = value;

                    // Adds a trailing separator in the same way as ImportTask.ImportDir, so "out"
                    // becomes "out" plus the separator. Null and empty values are left unchanged.
                    if (_exportDir != string.Empty
                        && _exportDir != null
                        && _exportDir.LastIndexOf(Path.DirectorySeparatorChar) != _exportDir.Length - 1
                        )
                        _exportDir += Path.DirectorySeparatorChar;
                }
            }
            public string RemoteDir
            {
                get { return _remoteDir; }
                set
                {
                    _remoteDir = value;
                }
            }

            internal bool Valid()
            {
                if (name == null
                    || ExportDir == null
                    || RemoteDir == null
                    || FileMask == null
                    )
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Connection settings for one server. The port starts at 21 until PORT is loaded or set.
        /// </summary>
        public class ServerParams
        {
            private string _serverName;
            private string _rootDir;
            private string _user;
            private string _password;
            private int _port = 21;
            private FTPMode _ftpMode;

            public string ServerName
            {
                get { return _serverName; }
                set
                {
                    // The check compares the raw value with the stored one. Assigning "" while the
                    // stored name is null still raises ConfigChanged, even though the name stays
                    // null.
                    if (_serverName != value)
                    {
                        ConfigChanged = true;
                        if (value == string.Empty)
                        {
                            _serverName = null;
                        }
                        else
                        {
                            _serverName = value;
                        }
                    }
                }
            }

            public string ServerUrl
            {
                get
                {
                    return "ftp://" + _serverName;
                }
            }

            public string User
            {
                get { return _user; }
                set
                {
                    if (_user != value)
                    {
                        ConfigChanged = true;
                        if (value == string.Empty)
                        {
                            _user = null;
                        }
                        else
                        {
                            _user = value;
                        }
                        // Clearing the user also drops the password, so CheckValues fails until
                        // both are set again. Attributes are read in file order, so a blank USER
                        // placed after PASSWORD wipes the password that was just loaded.
                        if (_user == null)
                        {
                            _password = null;
                        }
                    }
                }
            }

            public string Password
            {
                get { return _password; }
                set
                {
                    // Unlike ServerName and User, an empty password is stored as "" and therefore
                    // passes CheckValues.
                    if (_password != value)
                    {
                        ConfigChanged = true;
                        _password = value;
                    }
                }
            }

            public int Port
            {
                get { return _port; }
                set
                {
                    if (_port != value)
                    {
                        ConfigChanged = true;
                        _port = value;
                    }
                }
            }

            public FTPMode FTPMode
            {
                get { return _ftpMode; }
                set
                {
                    if (_ftpMode != value)
                    {
                        ConfigChanged = true;
                        _ftpMode = value;
                    }
                }
            }

            /// <summary>
            /// Changing RootDir does not raise ConfigChanged. Equal does not compare it, and the
            /// loader and saver never read or write it.
            /// </summary>
            public string RootDir
            {
                get { return _rootDir; }
                set
                {
                    _rootDir = value;
                }
            }

            /// <summary>
            /// Only name, user and password are required. Port and mode always hold a value.
            /// </summary>
            public bool CheckValues()
            {
                if (_serverName == null
                    || _user == null
                    || _password == null
                    )
                    return false;

                return true;
            }

            /// <summary>
            /// Strings are compared by value. A null other throws NullReferenceException.
            /// </summary>
            public bool Equal(ServerParams other)
            {
                if (_serverName == other._serverName
                    && _port == other._port
                    && _ftpMode == other._ftpMode
                    && _user == other._user
                    && _password == other._password
                    )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Global starts empty and Local starts at the default names set in the static constructor.
        /// The loader overwrites only the attributes that appear in the file.
        /// </summary>
        public struct InProgressFlag
        {
            public string Global;
            public string Local;
        }

        public static bool UseInProgressFlagImport
        {
            get { return _useInProgressFlagImport; }
        }
        public static bool UseInProgressFlagExport
        {
            get { return _useInProgressFlagExport; }
        }

        public static InProgressFlag InProgressFlagImport
        {
            get { return _inProgressFlagImport; }
        }
        public static InProgressFlag InProgressFlagExport
        {
            get { return _inProgressFlagExport; }
        }

        public static string InProgressTemplate
        {
            get { return _inProgressTemplate; }
        }

        /// <summary>
        /// Shared by both ServerParams instances. The setters raise it even while a load is
        /// running, which is why the load clears it at the end.
        /// </summary>
        private static bool ConfigChanged = false;

        public static List<ImportTask> ListImportTask
        {
            get { return _listImportTask; }
        }

        public static List<ExportTask> ListExportTasks
        {
            get { return _listExportTask; }
        }

        public static bool ImportTaskIsEmpty
        {
            get
            {
                if (_listImportTask.Count == 0)
                    return true;
                else
                    return false;
            }
        }
        public static bool ExportTaskIsEmpty
        {
            get
            {
                if (_listExportTask.Count == 0)
                    return true;
                else
                    return false;
            }
        }

        public static bool UseSocket = false;

        /// <summary>
        /// Returns true after both sections load. A ConfigException is shown when ShowError is set
        /// and returns false. A missing file throws before the try block, so it reaches the caller.
        /// Other exceptions, such as a FormatException from PORT or an XmlException, also reach the
        /// caller after the stream is closed. Values assigned before a failure stay in place.
        /// </summary>
        public static bool LoadAppSettings(bool ShowError)
        {
            if (!File.Exists(GlobalCacheFTP.Instance.ConfigFileFTP))
            {
                throw new ConfigException("Не найден файл настроек FTP");
            }

            // The reader fills its buffer from the stream as it goes, so the stream is closed only
            // when the load ends.
            StreamReader stream = new StreamReader(GlobalCacheFTP.Instance.ConfigFileFTP);
            XmlReader reader = XmlReader.Create(stream);

            try
            {
                // Moves forward to the first GET element anywhere after the current position.
                if (!reader.ReadToFollowing("GET"))
                {
                    throw new ConfigException("Не найден узел <GET>");
                }

                // Leaves the reader on GET's PARAMS element, so the loop below first sees the
                // element itself.
                if (!reader.ReadToDescendant("PARAMS"))
                {
                    throw new ConfigException("Не найден узел <GET><PARAMS>");
                }

                // On the first pass reader.Name is "PARAMS", which matches no case. After that,
                // each pass handles one attribute. Attribute names are matched by case, and
                // unknown names are skipped.
                do
                {
                    switch (reader.Name)
                    {
                        case "SERVER":
                            ImportServer.ServerName = reader.Value;
                            break;
                        case "PORT":
                            // A non-numeric or empty PORT throws FormatException, which the catch
                            // below does not handle.
                            ImportServer.Port = Convert.ToInt32(reader.Value);
                            break;
                        case "USER":
                            ImportServer.User = reader.Value;
                            break;
                        case "PASSWORD":
                            ImportServer.Password = reader.Value;
                            break;
                        case "PASSIVE":
                            // ToUpper makes the spellings case-insensitive, so "Yes" and "true"
                            // both select passive mode. Any other text ends the load with a
                            // ConfigException.
                            if (reader.Value.ToUpper() == "YES" || reader.Value.ToUpper() == "TRUE" || reader.Value.ToUpper() == "ДА")
                            {
                                ImportServer.FTPMode = FTPMode.Passive;
                            }
                            else if (reader.Value.ToUpper() == "NO" || reader.Value.ToUpper() == "FALSE" || reader.Value.ToUpper() == "НЕТ")
                            {
                                ImportServer.FTPMode = FTPMode.Active;
                            }
                            else if (reader.Value.ToUpper() == "NS" || reader.Value.ToUpper() == "NOTSELECTED")
                            {
                                ImportServer.FTPMode = FTPMode.NotSelected;
                            }
                            else
                            {
                                throw new ConfigException("Ошибка в атрибуте \"PASSIVE\"");
                            }
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                // Checked only after all attributes are read. A missing PORT or PASSIVE keeps the
                // earlier value, which at first is port 21.
                if (!ImportServer.CheckValues())
                    throw new ConfigException("Не определены параметры сервера импорта");

                // Skips whitespace, comments and end tags to land on the next element after
                // PARAMS, or stops at the end of the file.
                do
                    reader.Read();
                while (reader.NodeType != XmlNodeType.Element && !reader.EOF);

                string flag;

                // Reset before the optional element, so a file without INPROGRESSFLAG turns the
                // import marker off. Global and Local keep their earlier values.
                _useInProgressFlagImport = false;
                if (reader.Name == "INPROGRESSFLAG")
                {
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.Name)
                        {
                            case "USE":
                                flag = reader.Value.ToUpper();
                                // USE is off unless this load switches it on.
                                if (flag == "TRUE" || flag == "ДА" || flag == "YES")
                                    _useInProgressFlagImport = true;
                                break;
                            case "GLOBAL":
                                _inProgressFlagImport.Global = reader.Value;
                                break;
                            case "LOCAL":
                                _inProgressFlagImport.Local = reader.Value;
                                break;
                        }
                    }
                    do
                        reader.Read();
                    while (reader.NodeType != XmlNodeType.Element && !reader.EOF);
                }

                // TASKS must be the next element after PARAMS, or after INPROGRESSFLAG if that is
                // present.
                if (reader.Name != "TASKS")
                {
                    throw new ConfigException("Не найден узел <GET><TASKS>");
                }

                // At least one TASK is required. The search stays inside TASKS.
                if (!reader.ReadToDescendant("TASK"))
                {
                    throw new ConfigException("Не найдены задания импорта");
                }
                // The new list is created only after TASKS and a first TASK are found, so earlier
                // failures leave the old list in place. A failing task, however, leaves the new
                // list holding the tasks read before it.
                _listImportTask = new List<ImportTask>();

                do
                {
                    ImportTask task = new ImportTask();
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.Name)
                        {
                            case "NAME":
                                task.name = reader.Value;
                                break;
                            case "SOURCEPATH":
                                task.RemoteDir = reader.Value;
                                break;
                            case "DESTINATIONPATH":
                                task.ImportDir = reader.Value;
                                break;
                            case "FILEMASK":
                                task.FileMask = reader.Value;
                                break;
                        }
                    }

                    // One incomplete task ends the whole load.
                    if (!task.Valid())
                        throw new ConfigException("Ошибка загрузки задачи импорта");

                    ListImportTask.Add(task);
                } while (reader.ReadToNextSibling("TASK"));

                // Consumes </TASKS> and then </GET>. Any other content after the last TASK makes
                // ReadEndElement throw an XmlException, which is not caught here.
                reader.ReadEndElement();
                reader.ReadEndElement();

                // The search begins after GET has closed, so PUT must come later in the file.
                if (!reader.ReadToFollowing("PUT"))
                {
                    throw new ConfigException("Не найден узел <PUT>");
                }

                if (!reader.ReadToDescendant("PARAMS"))
                {
                    throw new ConfigException("Не найден узел <PUT><PARAMS>");
                }

                do
                {
                    switch (reader.Name)
                    {
                        case "SERVER":
                            ExportServer.ServerName = reader.Value;
                            break;
                        case "PORT":
                            ExportServer.Port = Convert.ToInt32(reader.Value);
                            break;
                        case "USER":
                            ExportServer.User = reader.Value;
                            break;
                        case "PASSWORD":
                            ExportServer.Password = reader.Value;
                            break;
                        case "PASSIVE":
                            if (reader.Value.ToUpper() == "YES" || reader.Value.ToUpper() == "TRUE" || reader.Value.ToUpper() == "ДА")
                            {
                                ExportServer.FTPMode = FTPMode.Passive;
                            }
                            else if (reader.Value.ToUpper() == "NO" || reader.Value.ToUpper() == "FALSE" || reader.Value.ToUpper() == "НЕТ")
                            {
                                ExportServer.FTPMode = FTPMode.Active;
                            }
                            else if (reader.Value.ToUpper() == "NS" || reader.Value.ToUpper() == "NOTSELECTED")
                            {
                                ExportServer.FTPMode = FTPMode.NotSelected;
                            }
                            else
                            {
                                throw new ConfigException("Ошибка в атрибуте \"PASSIVE\"");
                            }
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                if (!ExportServer.CheckValues())
                    throw new ConfigException("Не определены параметры сервера экспорта");

                // Reset for the same reason as the import flag: without the element, the export
                // marker is off.
                _useInProgressFlagExport = false;
                do
                    reader.Read();
                while (reader.NodeType != XmlNodeType.Element && !reader.EOF);

                if (reader.Name == "INPROGRESSFLAG")
                {
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.Name)
                        {
                            case "USE":
                                flag = reader.Value.ToUpper();
                                if (flag == "TRUE" || flag == "ДА" || flag == "YES")
                                    _useInProgressFlagExport = true;
                                break;
                            case "GLOBAL":
                                _inProgressFlagExport.Global = reader.Value;
                                break;
                            case "LOCAL":
                                _inProgressFlagExport.Local = reader.Value;
                                break;
                        }
                    }
                    do
                        reader.Read();
                    while (reader.NodeType != XmlNodeType.Element && !reader.EOF);
                }

                if (reader.Name != "TASKS")
                {
                    throw new ConfigException("Не найден узел <PUT><TASKS>");
                }

                if (!reader.ReadToDescendant("TASK"))
                {
                    throw new ConfigException("Не найдены задания экспорта");
                }
                // Replaced here for the same reasons as the import list.
                _listExportTask = new List<ExportTask>();

                do
                {
                    ExportTask task = new ExportTask();
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.Name)
                        {
                            case "NAME":
                                task.name = reader.Value;
                                break;
                            case "SOURCEPATH":
                                task.ExportDir = reader.Value;
                                break;
                            case "DESTINATIONPATH":
                                task.RemoteDir = reader.Value;
                                break;
                            case "FILEMASK":
                                task.FileMask = reader.Value;
                                break;
                        }
                    }

                    // One incomplete export task ends the load. Import settings loaded earlier
                    // stay in place.
                    if (!task.Valid())
                        throw new ConfigException("Ошибка загрузки задачи экспорта");

                    ListExportTasks.Add(task);
                } while (reader.ReadToNextSibling("TASK"));

            }
            catch (ConfigException ex)
            {
                // The dialog shows a fixed prefix plus the exception text, with
                // GlobalCacheFTP.Zenritor as the caption.
                if (ShowError)
                {
                    MessageBox.Show(
                        "Ошибка при загрузке конфигурации\n" + ex.Message,
                        GlobalCacheFTP.Zenritor,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1
                        );
                }
                // ConfigChanged is not cleared here, so values loaded before the error still count
                // as changes for SaveAppSettings.
                return false;
            }
            finally
            {
                // Runs on every exit from the try block, including exceptions of other types.
                stream.Close();
            }

            // Cleared after success, because the setters raised the flag for every loaded value
            // that differed from the previous one.
            ConfigChanged = false;
            return true;
        }

        /// <summary>
        /// Returns false and touches no file when nothing changed. Otherwise it reloads the file,
        /// overwrites the existing server attributes and saves it back. Tasks and marker settings
        /// are not written, so they remain as they are in the file.
        /// </summary>
        public static bool SaveAppSettings()
        {
            if (!ConfigChanged)
                return false;

            StreamReader stream = new StreamReader(GlobalCacheFTP.Instance.ConfigFileFTP);
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while loading.
            xmlDocument.XmlResolver = null;

            try
            {
                xmlDocument.Load(stream);
            }
            finally
            {
                stream.Close();
            }

            // The indexers return the first child element with that name, or null.
            // Attributes["..."] is also null when the attribute is absent. Both elements and all
            // five attributes must already exist, or a NullReferenceException follows.
            XmlNode configNode = xmlDocument["FTPCLIENT"]["GET"]["PARAMS"];

            configNode.Attributes["SERVER"].Value = ImportServer.ServerName;
            configNode.Attributes["PORT"].Value = Convert.ToString(ImportServer.Port);

            configNode.Attributes["USER"].Value = ImportServer.User;
            configNode.Attributes["PASSWORD"].Value = ImportServer.Password;
            // Writes "NOTSELECTED", "true" or "false", all spellings the loader accepts, so a
            // saved file reloads to the same mode.
            if (ImportServer.FTPMode == FTPMode.NotSelected)
            {
                configNode.Attributes["PASSIVE"].Value = "NOTSELECTED";
            }
            else if (ImportServer.FTPMode == FTPMode.Passive)
            {
                configNode.Attributes["PASSIVE"].Value = "true";
            }
            else
            {
                configNode.Attributes["PASSIVE"].Value = "false";
            }

            // The PUT attributes are written in the same way and face the same requirement that
            // nodes and attributes already exist.
            configNode = xmlDocument["FTPCLIENT"]["PUT"]["PARAMS"];

            configNode.Attributes["SERVER"].Value = ExportServer.ServerName;
            configNode.Attributes["PORT"].Value = Convert.ToString(ExportServer.Port);
            configNode.Attributes["USER"].Value = ExportServer.User;
            configNode.Attributes["PASSWORD"].Value = ExportServer.Password;
            if (ExportServer.FTPMode == FTPMode.NotSelected)
            {
                configNode.Attributes["PASSIVE"].Value = "NOTSELECTED";
            }
            else if (ExportServer.FTPMode == FTPMode.Passive)
            {
                configNode.Attributes["PASSIVE"].Value = "true";
            }
            else
            {
                configNode.Attributes["PASSIVE"].Value = "false";
            }

            // Saves over the file that was read. If Save throws, ConfigChanged stays set.
            xmlDocument.Save(GlobalCacheFTP.Instance.ConfigFileFTP);
            ConfigChanged = false;
            return true;
        }
    }
}
