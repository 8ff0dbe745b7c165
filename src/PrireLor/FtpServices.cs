/*
 * Moves files between local folders and FTP servers through WinINet, once a Connection Manager
 * data connection is up. ConnectToInternet and then ConnectToFTP open the session, and every other
 * method works through the static handles they store until ConnMgrReleaseConnection tears both
 * down. For export, FindFilesToSend collects matching local files per task into listFiles, and
 * SendFiles then uploads them, deleting each local copy after its upload and optionally placing
 * marker files on the server while it works. For import, GetFiles downloads every task's matches;
 * the older pair FtpFileExist_PrireLor and GetFiles_PrireLor splits this into a search and a
 * download that share the open find handle, FileFindData and the matched task index. All state is
 * static and there is a single find handle, so only one search can be open at a time.
 */
namespace PrireLor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;

    public class FtpServices
    {
        /// <summary>
        /// Wait limit passed to ConnMgrEstablishConnectionSync; 60000 milliseconds is one minute.
        /// </summary>
        private static uint _syncConnectTimeout = 60000;
        /// <summary>
        /// Connection Manager handle. Zero means there is no data connection:
        /// AlreadyConnectedToInternet checks for it first, and ConnMgrReleaseConnection sets it
        /// back to zero.
        /// </summary>
        private static IntPtr _connectionManagerHandle = IntPtr.Zero;

        // Id для хэндлов
        private static IntPtr hInternetOpen = IntPtr.Zero;
        /// <summary>
        /// FTP session handle from InternetConnect; every directory change, transfer, search and
        /// marker operation runs on it.
        /// </summary>
        private static IntPtr hConnect = IntPtr.Zero;
        /// <summary>
        /// The one find handle shared by every search in this class. A new FtpFindFirstFile
        /// overwrites it, so a new search must not start while another listing is still being read.
        /// </summary>
        private static IntPtr hFind = IntPtr.Zero;

        // Поиск определенного файла
        private static Ftp.WIN32_FIND_DATA FileFindData = null;
        /// <summary>
        /// Index of the import task whose mask matched in FtpFileExist_PrireLor. The value
        /// -1 means no successful search, and GetFiles_PrireLor then refuses to run.
        /// </summary>
        private static int FileFoundTaskNumber = -1;

        /// <summary>
        /// One array per export task, in the same order as FTPConfig.ListExportTasks.
        /// FindFilesToSend fills it and SendFiles reads it by index.
        /// </summary>
        private static List<string[]> listFiles = new List<string[]>();

        /// <summary>
        /// Makes FtpFindFirstFile ask the server instead of answering from a cached listing.
        /// </summary>
        private const uint INTERNET_FLAG_RELOAD = 0x80000000;
        /// <summary>
        /// Keeps listings and downloads out of the WinINet cache; it is also or-ed into the
        /// transfer flags given to FtpGetFile.
        /// </summary>
        private const int INTERNET_FLAG_NO_CACHE_WRITE = 0x04000000;
        /// <summary>
        /// Size of the byte buffer Init uses for every option query.
        /// </summary>
        private const int INTERNET_OPTION_BUFFER_LENGTH = 4096;
        /// <summary>
        /// WinINet option codes for the data send and receive timeouts, passed to
        /// InternetQueryOption as plain numbers.
        /// </summary>
        private const uint INTERNET_OPTION_DATA_SEND_TIMEOUT = 7;
        private const uint INTERNET_OPTION_DATA_RECEIVE_TIMEOUT = 8;


        #region ENUM

        /// <summary>
        /// Outcome of GetFiles. A later non-fatal status replaces an earlier one and is never reset
        /// to NoErrors, so the value describes the last task that did not simply succeed.
        /// </summary>
        public enum GetFilesResult : int
        {
            NoErrors = 0,

            /// <summary>
            /// Файлы по заданному маску не найдены
            /// </summary>
            FilesNotFound = -1,

            /// <summary>
            /// Любая ошибка
            /// </summary>
            AnyError = -2,

            /// <summary>
            /// A global marker was found while the first task was checked; GetFiles stops at once.
            /// </summary>
            InProgressGlobal = -3,

            /// <summary>
            /// A local marker was found in a task's folder; that task was skipped and the later
            /// tasks still ran.
            /// </summary>
            InProgressLocal = -4
        }

        /// <summary>
        /// What InProgressFlagPresent found. Global takes precedence, so Local is reported only
        /// when no global marker was seen.
        /// </summary>
        enum ResultCheckInProgress : int
        {
            NotPresent = 0,
            Global = 1,
            Local = 2
        }
        #endregion

        #region СЕАНС

        /// <summary>
        /// Brings up the Connection Manager data connection and waits for it synchronously, or
        /// reuses a handle that is already Connected. The request uses a fixed connection GUID at
        /// high background priority. Any final status other than Connected is written to the FTP
        /// log and gives false.
        /// </summary>
        internal static bool ConnectToInternet()
        {
            // Если сессия уже есть
            if (AlreadyConnectedToInternet())
            {
                return true;
            }
            ConnectionManager.ConnMgrStatus status = ConnectionManager.ConnMgrStatus.Unknown;

            Guid connectionGUIDAPN = new Guid("436EF144-B4FB-4863-A041-8F905A62C572");

            ConnectionManager.ConnMgrConnectionInfo connInfo = new ConnectionManager.ConnMgrConnectionInfo(connectionGUIDAPN, ConnectionManager.ConnMgrPriority.HighPriorityBackground);

            //set up connection info block
            //TRY:  Establish connection synchronously with the internet preset gprs settings

            ConnectionManager.ConnMgrEstablishConnectionSync(connInfo, ref _connectionManagerHandle, _syncConnectTimeout, ref status);

            if (status == ConnectionManager.ConnMgrStatus.Connected)
            {
                return true;
            }

            SollaVan.Business.Services.WriteFTPLog(SollaVan.Business.Services.LogMsgCategory.Error, status.ToString());

            return false;
        }

        /// <summary>
        /// True only when a Connection Manager handle exists and its current status is Connected. A
        /// handle whose connection has dropped gives false but is not cleared here.
        /// </summary>
        public static bool AlreadyConnectedToInternet()
        {
            if (_connectionManagerHandle == IntPtr.Zero)
            {
                return false;
            }

            ConnectionManager.ConnMgrStatus connStatus = ConnectionManager.ConnMgrStatus.Unknown;
            ConnectionManager.ConnMgrConnectionStatus(_connectionManagerHandle, ref connStatus);

            if (connStatus == ConnectionManager.ConnMgrStatus.Connected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks only that both WinINet handles are set. It does not contact the server, so a
        /// dropped FTP session still reads as connected until InternetCloseHandle clears the
        /// fields.
        /// </summary>
        public static bool AlreadyConnectedToFTP()
        {
            if (hConnect == IntPtr.Zero || hInternetOpen == IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens a WinINet session and logs in to the import or export server chosen by impexp,
        /// then records the server's starting directory as its root. FTPMode.NotSelected means the
        /// mode comes from that server's configuration; only Passive adds INTERNET_FLAG_PASSIVE,
        /// and any other mode connects in active mode. Returns false if either handle cannot be
        /// opened; when the login fails, the Win32 error is also saved in MarshalError.Code.
        /// </summary>
        internal static bool ConnectToFTP(DirectionType impexp, FTPMode sessionFTPMode)
        {
            if (sessionFTPMode == FTPMode.NotSelected)//режим подключения не задан
            {
                if (impexp == DirectionType.Import)
                {
                    sessionFTPMode = FTPConfig.ImportServer.FTPMode;
                }
                else
                {
                    sessionFTPMode = FTPConfig.ExportServer.FTPMode;
                }
            }

            // Direct access: no proxy is used.
            hInternetOpen = Ftp.InternetOpen(
                                "PrireLor",        // пользовательский агент
                                (uint)Ftp.AccessTypes.INTERNET_OPEN_TYPE_DIRECT,       // прямой доступ
                                null,     // имя прокси
                                null,     // список приоритетных обходимых адресов
                                0);       // флаги 

            if (hInternetOpen == IntPtr.Zero)
            {
                return false;
            }

            int connectionFlags = 0;

            // Определяем режим подключения: пассивный или активный
            if (sessionFTPMode == FTPMode.Passive)
            {
                connectionFlags = Ftp.INTERNET_FLAG_PASSIVE;
            }
            if (impexp == DirectionType.Import)
            {
                hConnect = Ftp.InternetConnect(hInternetOpen,
                    FTPConfig.ImportServer.ServerName,
                    FTPConfig.ImportServer.Port,
                    FTPConfig.ImportServer.User,
                    FTPConfig.ImportServer.Password,
                    Ftp.INTERNET_SERVICE_FTP,
                    connectionFlags,
                    0);
            }
            else
            {
                hConnect = Ftp.InternetConnect(hInternetOpen,
                    FTPConfig.ExportServer.ServerName,
                    FTPConfig.ExportServer.Port,
                    FTPConfig.ExportServer.User,
                    FTPConfig.ExportServer.Password,
                    Ftp.INTERNET_SERVICE_FTP,
                    connectionFlags,
                    0);
            }

            if (hConnect == IntPtr.Zero)
            {
                MarshalError.Code = Marshal.GetLastWin32Error();
                return false;
            }


            // Читаем корневой каталог FTP-сервера куда подключились и записываем в настройки
            StringBuilder sbCurrentDirectory = new StringBuilder(MAX_PATH);
            // bytes carries the buffer size in and the written length out, so it starts at
            // MAX_PATH to match the StringBuilder's capacity.
            int bytes = MAX_PATH;
            bool bResult = Ftp.FtpGetCurrentDirectory(hConnect, sbCurrentDirectory, ref bytes);

            if (bResult)
            {
                // With NeedReconnectToServer set, only the root of the server just connected is
                // updated; otherwise the same directory is stored as the root of both the import
                // and the export server.
                if (FTPConfig.NeedReconnectToServer)
                {
                    if (impexp == DirectionType.Import)
                    {
                        FTPConfig.ImportServer.RootDir = sbCurrentDirectory.ToString();
                    }
                    else
                    {
                        FTPConfig.ExportServer.RootDir = sbCurrentDirectory.ToString();
                    }
                }
                else
                {
                    FTPConfig.ImportServer.RootDir = sbCurrentDirectory.ToString();
                    FTPConfig.ExportServer.RootDir = sbCurrentDirectory.ToString();
                }
            }
            else
            {
                // A failed directory read still counts as a successful connect. Only the error
                // code is kept, and both roots keep their earlier values.
                MarshalError.Code = Marshal.GetLastWin32Error();
            }

            return true;
        }

        /// <summary>
        /// Closes the session handle, then clears both handle fields in finally even if closing
        /// throws. AlreadyConnectedToFTP then reports false, and the next ConnectToFTP starts from
        /// zero.
        /// </summary>
        internal static void InternetCloseHandle()
        {
            try
            {
                Ftp.InternetCloseHandle(hInternetOpen);
            }
            finally
            {
                hConnect = IntPtr.Zero;
                hInternetOpen = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Full teardown: the FTP handles first, then the Connection Manager connection with the
        /// configured release timeout. The manager handle is zeroed in finally, so
        /// AlreadyConnectedToInternet returns false afterwards even if the release call throws.
        /// </summary>
        internal static void ConnMgrReleaseConnection()
        {
            if (hConnect != IntPtr.Zero || hInternetOpen != IntPtr.Zero)
            {
                FtpServices.InternetCloseHandle();
            }

            try
            {
                ConnectionManager.ConnMgrReleaseConnection(_connectionManagerHandle, FTPConfig.ConnectionReleaseTimeOut);
            }
            finally
            {
                _connectionManagerHandle = IntPtr.Zero;
            }
        }

        #endregion

        #region ФАЙЛЫ

        /// <summary>
        /// Forgets the handle once closed, so a second call closes nothing.
        /// </summary>
        private static void CloseFindHandle()
        {
            Ftp.InternetCloseHandle(hFind);
            hFind = IntPtr.Zero;
        }

        /// <summary>
        /// For each export task in order, collects the local files in its ExportDir that match its
        /// FileMask and stores them as one array in listFiles. A missing folder gets an empty
        /// array, so the indexes still line up with ListExportTasks. Returns true if at least one
        /// task has a file.
        /// </summary>
        internal static bool FindFilesToSend()
        {
            string[] files = null;
            bool bFilesFound = false;

            listFiles.Clear();

            foreach (FTPConfig.ExportTask exTask in FTPConfig.ListExportTasks)
            {
                // The existence check drops trailing backslashes, so \Export\ is tested as
                // \Export, while Directory.GetFiles receives the folder exactly as configured.
                if (System.IO.Directory.Exists(exTask.ExportDir.TrimEnd('\\')))
                {
                    files = System.IO.Directory.GetFiles(exTask.ExportDir, exTask.FileMask);
                    listFiles.Add(files);
                    if (files.Length > 0)
                    {
                        bFilesFound = true;
                    }
                }
                else
                {
                    listFiles.Add(new string[0]);
                }
            }

            return bFilesFound;
        }

        /// <summary>
        /// Uploads the files gathered by FindFilesToSend, so it must follow that call with the same
        /// task list, because listFiles[i] is read for ListExportTasks[i]. Each file is deleted
        /// locally as soon as its upload succeeds. At the first failed folder change or upload, the
        /// markers are removed and false is returned; files already sent stay deleted and later
        /// tasks are not tried.
        /// </summary>
        internal static bool SendFiles()
        {
            string currentRemoteDir = string.Empty;
            bool localFlagSet = false;
            bool globalFlagSet = false;
            bool result = true;

            // The global marker goes into the root folder before any task folder, and is deleted
            // there.
            if (FTPConfig.UseInProgressFlagExport && FTPConfig.InProgressFlagExport.Global != string.Empty)
            {
                Ftp.FtpSetCurrentDirectory(hConnect, FTPConfig.ExportServer.RootDir);
                globalFlagSet = SetInProgressFlag(FTPConfig.InProgressFlagExport.Global);
            }

            for (int i = 0; i < FTPConfig.ListExportTasks.Count; i++)
            {
                // A task with no files causes no folder change and no marker.
                if (listFiles[i].Length > 0)
                {
                    // Consecutive tasks that share a RemoteDir stay in one folder, so the local
                    // marker is set only once for all of them.
                    if (currentRemoteDir != FTPConfig.ListExportTasks[i].RemoteDir)
                    {
                        if (FTPConfig.UseInProgressFlagExport)
                        {
                            // The old folder's local marker is deleted before leaving that folder,
                            // because ClearInProgressFlag deletes by name in the current
                            // directory.
                            if (localFlagSet)
                            {
                                ClearInProgressFlag(FTPConfig.InProgressFlagExport.Local);
                            }
                        }

                        if (FtpChangeDir(FTPConfig.ExportServer.RootDir, FTPConfig.ListExportTasks[i].RemoteDir))
                        {
                            currentRemoteDir = FTPConfig.ListExportTasks[i].RemoteDir;

                            // current dir must be setted before flag setting
                            if (FTPConfig.UseInProgressFlagExport)
                            {
                                localFlagSet = SetInProgressFlag(FTPConfig.InProgressFlagExport.Local);
                            }
                        }
                        else
                        {
                            MarshalError.ShowErrorMessage(
                                "Ошибка при переходе в папку \"" + FTPConfig.ListExportTasks[i].RemoteDir + "\"", true);
                            result = false;
                        }
                    }

                    if (result)
                    {
                        foreach (string file in listFiles[i])
                        {
                            // The remote name is the bare file name, so \Export\a.dat is stored as
                            // a.dat in the current remote folder.
                            if (Ftp.FtpPutFile(hConnect, file, Path.GetFileName(file), Ftp.FTP_TRANSFER_TYPE_BINARY, 0))
                            {
                                File.Delete(file);
                            }
                            else
                            {
                                MarshalError.Code = Marshal.GetLastWin32Error();
                                MarshalError.ShowErrorMessage(string.Empty, true);
                                result = false;
                                break;
                            }
                        }
                    }

                    // Cleanup order: first the local marker in the current folder, then a return
                    // to the root to remove the global marker.
                    if (!result)
                    {
                        if (FTPConfig.UseInProgressFlagExport)
                        {
                            ClearInProgressFlag(FTPConfig.InProgressFlagExport.Local);

                            if (globalFlagSet)
                            {
                                Ftp.FtpSetCurrentDirectory(hConnect, FTPConfig.ExportServer.RootDir);
                                ClearInProgressFlag(FTPConfig.InProgressFlagExport.Global);
                            }
                        }

                        return false;
                    }
                }
            }

            // The same cleanup after every task has succeeded; the last folder's local marker is
            // removed here.
            if (FTPConfig.UseInProgressFlagExport)
            {
                ClearInProgressFlag(FTPConfig.InProgressFlagExport.Local);

                if (globalFlagSet)
                {
                    Ftp.FtpSetCurrentDirectory(hConnect, FTPConfig.ExportServer.RootDir);
                    ClearInProgressFlag(FTPConfig.InProgressFlagExport.Global);
                }
            }

            return true;
        }

        /// <summary>
        /// Uploads the local InProgressTemplate file into the current remote directory, under the
        /// marker name it is given.
        /// </summary>
        private static bool SetInProgressFlag(string fileFlag)
        {
            Ftp.FtpPutFile(hConnect, FTPConfig.InProgressTemplate, fileFlag, Ftp.FTP_TRANSFER_TYPE_BINARY, 0);
            return true;
        }

        /// <summary>
        /// Deletes the named marker in the current remote directory.
        /// </summary>
        private static void ClearInProgressFlag(string fileFlag)
        {
            Ftp.FtpDeleteFile(hConnect, fileFlag);
        }

        /// <summary>
        /// Moves to rootDir first and then to newDir, so a relative newDir is resolved from the
        /// root and not from the folder the previous task left open. Returns true only if both
        /// changes succeed; otherwise the Win32 error is saved in MarshalError.Code.
        /// </summary>
        private static bool FtpChangeDir(string rootDir, string newDir)
        {
            bool bResult = false;

            if (Ftp.FtpSetCurrentDirectory(hConnect, rootDir))
            {
                if (Ftp.FtpSetCurrentDirectory(hConnect, newDir))
                {
                    return true;
                }
                else
                {
                    bResult = false;
                }
            }
            else
            {
                bResult = false;
            }


            if (!bResult)
            {
                MarshalError.Code = Marshal.GetLastWin32Error();
            }
            return bResult;
        }

        /// <summary>
        /// Older check: moves through each import task folder and stops at the first mask that
        /// matches. The find handle stays open and FileFoundTaskNumber is set, so
        /// GetFiles_PrireLor can continue from that point.
        /// </summary>
        internal static bool FtpFileExist_PrireLor()
        {
            // New find data, shared with GetFiles_PrireLor, which downloads the entry this search
            // leaves in it.
            FileFindData = new Ftp.WIN32_FIND_DATA();
            string currentRemoteDir = string.Empty;

            // Проверяем наличие файлов по всем масками
            // http://www.devx.com/cpluspluscodeshoot/Article/10469?trk=DXRSS_LATEST
            FTPConfig.ImportTask importTask = null;
            for (int i = 0; i < FTPConfig.ListImportTask.Count; i++)
            {
                importTask = FTPConfig.ListImportTask[i];

                // Если файлы выкладываются в разные папки
                if (currentRemoteDir != importTask.RemoteDir)
                {
                    if (FtpChangeDir(FTPConfig.ImportServer.RootDir, importTask.RemoteDir))
                    {
                        currentRemoteDir = importTask.RemoteDir;
                    }
                    else
                    {
                        MarshalError.Code = Marshal.GetLastWin32Error();
                        MarshalError.ShowErrorMessage("На сервере не найдена папка \"" +
                            importTask.RemoteDir + "\"", false);
                        return false;
                    }
                }

                // On a match the find handle is deliberately left open; GetFiles_PrireLor
                // reads the next entries from it.
                if ((hFind = Ftp.FtpFindFirstFile(hConnect, importTask.FileMask, FileFindData, INTERNET_FLAG_RELOAD | INTERNET_FLAG_NO_CACHE_WRITE, 0))
                    != IntPtr.Zero)
                {
                    FileFoundTaskNumber = i;
                    return true;
                }
                else
                {
                    // ERROR_NO_MORE_FILES only means this mask matched nothing. Any other error is
                    // also shown, and in both cases the next task is tried.
                    MarshalError.Code = Marshal.GetLastWin32Error();
                    if (MarshalError.Code != Ftp.ERROR_NO_MORE_FILES)
                    {
                        MarshalError.ShowErrorMessage(string.Empty, true);
                    }
                }
            }

            // Reached when no task's mask matched or every search failed.
            return false;
        }

        /// <summary>
        /// Downloads, for each import task, every server file in its RemoteDir that matches its
        /// FileMask into its ImportDir. Optional marker checks can stop the run or skip a task, and
        /// the status bar is refreshed through Application.DoEvents during the transfers. A folder,
        /// search or download error returns AnyError at once. Finding no files gives FilesNotFound
        /// and a local marker gives InProgressLocal; these do not stop later tasks and later tasks
        /// do not reset them. For example, task A without files followed by task B with files ends
        /// as FilesNotFound after B's files are fetched.
        /// </summary>
        internal static GetFilesResult GetFiles(StatusBar statusBar)
        {
            GetFilesResult result = GetFilesResult.NoErrors;
            FileFindData = new Ftp.WIN32_FIND_DATA();
            string currentRemoteDir = string.Empty;

            // Начинаем получать файлы
            FTPConfig.ImportTask importTask = null;
            for (int i = 0; i < FTPConfig.ListImportTask.Count; i++)
            {
                importTask = FTPConfig.ListImportTask[i];

                // Если файлы выкладываются в разные папки
                if (currentRemoteDir != importTask.RemoteDir)
                {
                    if (FtpChangeDir(FTPConfig.ImportServer.RootDir, importTask.RemoteDir))
                    {
                        currentRemoteDir = importTask.RemoteDir;
                    }
                    else
                    {
                        MarshalError.Code = Marshal.GetLastWin32Error();
                        MarshalError.ShowErrorMessage("На сервере не найдена папка \"" +
                            importTask.RemoteDir + "\"", false);
                        return GetFilesResult.AnyError;
                    }
                }

                if (statusBar != null)
                {
                    statusBar.Text = "Поиск файлов...";
                    Application.DoEvents();
                }

                // проверка на наличие технологического флага
                if (FTPConfig.UseInProgressFlagImport)
                {
                    // i == 0 limits the global marker check to the first task, and the check runs
                    // in whatever folder that task has just moved to.
                    ResultCheckInProgress resInProgressCheck = InProgressFlagPresent(i == 0);
                    if (resInProgressCheck == ResultCheckInProgress.Global)
                    {
                        return GetFilesResult.InProgressGlobal;
                    }
                    else if (resInProgressCheck == ResultCheckInProgress.Local)
                    {
                        // A local marker skips only this task; the status is kept for the return
                        // value.
                        result = GetFilesResult.InProgressLocal;
                        continue;
                    }
                }

                string fileNameFullPath;
                // The first entry comes back from FtpFindFirstFile itself, so it is downloaded
                // here before the InternetFindNextFile loop reads the rest.
                if ((hFind = Ftp.FtpFindFirstFile(hConnect, importTask.FileMask, FileFindData, INTERNET_FLAG_RELOAD | INTERNET_FLAG_NO_CACHE_WRITE, 0))
                    != IntPtr.Zero)
                {
                    if (statusBar != null)
                    {
                        statusBar.Text = "Получение " + FileFindData.cFileName;
                        Application.DoEvents();
                    }

                    // Names with path parts, and the entries . and .., are passed over instead of
                    // downloaded.
                    if (IsPlainFileName(FileFindData.cFileName))
                    {
                        fileNameFullPath = Path.Combine(FTPConfig.ListImportTask[i].ImportDir, FileFindData.cFileName);
                        if (!GetFile(FileFindData.cFileName, fileNameFullPath))
                        {
                            CloseFindHandle();
                            return GetFilesResult.AnyError;
                        }
                    }
                }
                else
                {
                    MarshalError.Code = Marshal.GetLastWin32Error();
                    if (MarshalError.Code != Ftp.ERROR_NO_MORE_FILES)
                    {
                        // The search failed, so no find handle is open on this return.
                        return GetFilesResult.AnyError;
                    }

                    // No match for this mask: the status is noted and the next task is tried.
                    result = GetFilesResult.FilesNotFound;
                    CloseFindHandle();
                    continue;
                }

                while (Ftp.InternetFindNextFile(hFind, FileFindData))
                {
                    if (statusBar != null)
                    {
                        statusBar.Text = "Получение " + FileFindData.cFileName;
                        Application.DoEvents();
                    }

                    if (!IsPlainFileName(FileFindData.cFileName))
                    {
                        continue;
                    }

                    fileNameFullPath = Path.Combine(FTPConfig.ListImportTask[i].ImportDir, FileFindData.cFileName);
                    if (!GetFile(FileFindData.cFileName, fileNameFullPath))
                    {
                        CloseFindHandle();
                        return GetFilesResult.AnyError;
                    }

                }

                // The loop ends when InternetFindNextFile returns false. Only ERROR_NO_MORE_FILES
                // marks a complete listing; any other code is treated as a failure.
                MarshalError.Code = Marshal.GetLastWin32Error();
                if (MarshalError.Code != Ftp.ERROR_NO_MORE_FILES)
                {
                    CloseFindHandle();
                    return GetFilesResult.AnyError;
                }
                CloseFindHandle();
            }

            return result;
        }

        /// <summary>
        /// Downloads FTPFileName from the current remote folder to NewFileName in binary mode,
        /// overwriting an existing local file because the fail-if-exists argument is false. On
        /// failure, any partial local file is deleted so an interrupted transfer leaves nothing
        /// behind, and the error is shown.
        /// </summary>
        private static bool GetFile(string FTPFileName, string NewFileName)
        {
            if (Ftp.FtpGetFile(hConnect, FTPFileName, NewFileName, false, Ftp.FILE_ATTRIBUTE_NORMAL,
                Ftp.FTP_TRANSFER_TYPE_BINARY | INTERNET_FLAG_NO_CACHE_WRITE, 0) == false)
            {
                MarshalError.Code = Marshal.GetLastWin32Error();
                if (File.Exists(NewFileName))
                {
                    File.Delete(NewFileName);
                }
                MarshalError.ShowErrorMessage(string.Empty, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts only a bare name. For example, a.dat passes, but sub\a.dat fails because
        /// Path.GetFileName returns a.dat; the directory entries . and .. fail as well.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name == Path.GetFileName(name)
                && name != "."
                && name != "..";
        }

        /// <summary>
        /// Searches by name for marker files in the current remote directory. The global marker is
        /// looked for only when isFirstCheck is true and a global name is configured, and the local
        /// marker only when no global marker was found. A local findData is used, so the shared
        /// FileFindData is not overwritten.
        /// </summary>
        private static ResultCheckInProgress InProgressFlagPresent(bool isFirstCheck)
        {
            ResultCheckInProgress result = ResultCheckInProgress.NotPresent;
            Ftp.WIN32_FIND_DATA findData = new Ftp.WIN32_FIND_DATA();

            // Глобальный флаг проверяем только 1 раз в начале приема данных
            if (isFirstCheck && FTPConfig.InProgressFlagImport.Global != string.Empty)
            {
                if ((hFind = Ftp.FtpFindFirstFile(hConnect, FTPConfig.InProgressFlagImport.Global,
                                              findData, INTERNET_FLAG_RELOAD | INTERNET_FLAG_NO_CACHE_WRITE, 0)) != IntPtr.Zero)
                {
                    result = ResultCheckInProgress.Global;
                }
                // The search's own handle is closed, so the next search on the session can start.
                CloseFindHandle();
            }

            // Проверим наличие локального флага в текущей папке с файлами
            if (result != ResultCheckInProgress.Global)
            {
                if ((hFind = Ftp.FtpFindFirstFile(hConnect, FTPConfig.InProgressFlagImport.Local,
                                              findData, INTERNET_FLAG_RELOAD | INTERNET_FLAG_NO_CACHE_WRITE, 0)) != IntPtr.Zero)
                {
                    result = ResultCheckInProgress.Local;
                }
                CloseFindHandle();
            }

            return result;
        }

        /// <summary>
        /// Continues from FtpFileExist_PrireLor: first fetches the file found there, then
        /// the remaining entries, then the following tasks. Throws if no prior search succeeded.
        /// </summary>
        [Obsolete("Устарела, но используется в PrireLor")]
        internal static bool GetFiles_PrireLor()
        {
            if (FileFoundTaskNumber == -1)
            {
                throw new Exception("Поиск завершился ошибкой, нельзя запускать получение файлов");
            }

            bool bGetSuccess = false;
            // The entry that FtpFileExist_PrireLor left in FileFindData is fetched first.
            if (GetFile_PrireLor(FileFindData.cFileName, FileFoundTaskNumber))
            {
                bool bFound;
                // bFound stays true when the loop ends on a failed download, so MarshalError.Code
                // is not re-read from the listing in that case.
                while (bFound = Ftp.InternetFindNextFile(hFind, FileFindData))
                {
                    if (!GetFile_PrireLor(FileFindData.cFileName, FileFoundTaskNumber))
                    {
                        break;
                    }
                }

                if (!bFound)
                {
                    MarshalError.Code = Marshal.GetLastWin32Error();
                }

                if (MarshalError.Code == Ftp.ERROR_NO_MORE_FILES)
                {
                    bGetSuccess = true;
                    CloseFindHandle();
                    // Only the tasks after the matched one are visited; the earlier tasks found no
                    // match in FtpFileExist_PrireLor.
                    for (int p = FileFoundTaskNumber + 1; p < FTPConfig.ListImportTask.Count; p++)
                    {
                        // Each following task searches its own mask in its own folder, and its
                        // first entry is downloaded before the rest; a task without files is
                        // passed over.
                        if (!FtpChangeDir(FTPConfig.ImportServer.RootDir, FTPConfig.ListImportTask[p].RemoteDir))
                        {
                            bGetSuccess = false;
                            break;
                        }
                        if ((hFind = Ftp.FtpFindFirstFile(hConnect, FTPConfig.ListImportTask[p].FileMask,
                            FileFindData, INTERNET_FLAG_RELOAD | INTERNET_FLAG_NO_CACHE_WRITE, 0)) == IntPtr.Zero)
                        {
                            MarshalError.Code = Marshal.GetLastWin32Error();
                            if (MarshalError.Code != Ftp.ERROR_NO_MORE_FILES)
                            {
                                bGetSuccess = false;
                                break;
                            }
                            continue;
                        }

                        if (!GetFile_PrireLor(FileFindData.cFileName, p))
                        {
                            bGetSuccess = false;
                            break;
                        }
                        while (Ftp.InternetFindNextFile(hFind, FileFindData))
                        {
                            if (!GetFile_PrireLor(FileFindData.cFileName, p))
                            {
                                bGetSuccess = false;
                                break;
                            }
                        }

                        MarshalError.Code = Marshal.GetLastWin32Error();
                        if (MarshalError.Code != Ftp.ERROR_NO_MORE_FILES)
                        {
                            bGetSuccess = false;
                            break;
                        }
                        CloseFindHandle();
                    }
                }
            }
            // A failed download or listing leaves its find handle open.
            if (!bGetSuccess)
            {
                CloseFindHandle();
            }
            // Reset here, so another call needs a new successful FtpFileExist_PrireLor first.
            FileFoundTaskNumber = -1;
            return bGetSuccess;
        }

        /// <summary>
        /// Downloads one listed entry into the ImportDir of task taskIndex. A name that is not
        /// plain counts as success, so the listing goes on. A failed transfer deletes any partial
        /// local file and shows the error.
        /// </summary>
        [Obsolete("Устарела, но используется в PrireLor")]
        private static bool GetFile_PrireLor(string fileName, int taskIndex)
        {
            if (!IsPlainFileName(fileName))
            {
                return true;
            }

            string fileNameFullPath = Path.Combine(FTPConfig.ListImportTask[taskIndex].ImportDir, fileName);
            if (Ftp.FtpGetFile(hConnect, fileName, fileNameFullPath, false, Ftp.FILE_ATTRIBUTE_NORMAL,
                Ftp.FTP_TRANSFER_TYPE_BINARY | INTERNET_FLAG_NO_CACHE_WRITE, 0) == false)
            {
                MarshalError.Code = Marshal.GetLastWin32Error();
                if (File.Exists(fileNameFullPath))
                {
                    File.Delete(fileNameFullPath);
                }
                MarshalError.ShowErrorMessage(string.Empty, true);
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Reads the session's connect, receive and send timeouts and the data send and receive
        /// timeouts from hInternetOpen, each into the shared buffer. A successful read is taken as
        /// a 32-bit millisecond count and divided by 1000, so 30000 becomes 30.
        /// </summary>
        internal static void Init()
        {
            byte[] buffer = new byte[INTERNET_OPTION_BUFFER_LENGTH];
            int len = buffer.Length;
            bool bSuccess;

            bSuccess = Ftp.InternetQueryOption(hInternetOpen,
                                               (uint)Ftp.InternetOptions.INTERNET_OPTION_CONNECT_TIMEOUT,
                                               buffer,
                                               ref len);
            if (bSuccess)
            {
                Convert.ToInt32(BitConverter.ToUInt32(buffer, 0) / 1000);
            }

            bSuccess = Ftp.InternetQueryOption(hInternetOpen,
                                               (uint)Ftp.InternetOptions.INTERNET_OPTION_RECEIVE_TIMEOUT,
                                               buffer,
                                               ref len);
            if (bSuccess)
            {
                Convert.ToInt32(BitConverter.ToUInt32(buffer, 0) / 1000);
            }

            bSuccess = Ftp.InternetQueryOption(hInternetOpen,
                                               (uint)Ftp.InternetOptions.INTERNET_OPTION_SEND_TIMEOUT,
                                               buffer,
                                               ref len);
            if (bSuccess)
            {
                Convert.ToInt32(BitConverter.ToUInt32(buffer, 0) / 1000);
            }

            bSuccess = Ftp.InternetQueryOption(hInternetOpen,
                                               INTERNET_OPTION_DATA_SEND_TIMEOUT,
                                               buffer,
                                               ref len);
            if (bSuccess)
            {
                Convert.ToInt32(BitConverter.ToUInt32(buffer, 0) / 1000);
            }
            bSuccess = Ftp.InternetQueryOption(hInternetOpen,
                                               INTERNET_OPTION_DATA_RECEIVE_TIMEOUT,
                                               buffer,
                                               ref len);
            if (bSuccess)
            {
                Convert.ToInt32(BitConverter.ToUInt32(buffer, 0) / 1000);
            }
        }

        /// <summary>
        /// Windows path length limit of 260; it is both the capacity of the current-directory
        /// buffer in ConnectToFTP and the size passed in with it.
        /// </summary>
        private static short MAX_PATH = 260;
    }
}
