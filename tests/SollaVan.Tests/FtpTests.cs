/*
 * Runs FTP exchange and the FTP settings screen against a local server given by FTP_ROOT and
 * FTP_PORT, driving the program through its register's menu items. WithFtp is the shared frame. It
 * writes config.xml for that server, turns FTP on, shows a FormReestr, and afterwards restores the
 * config and the options. Each test then only clicks items and checks the message boxes, the files
 * on both sides and the session log. Files are placed straight into the server's root on disk and
 * into the local Import and Export folders, and each test deletes what it made in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PrireLor;
using SollaVan.Business;
using SollaVan.UI;
using Xunit;

namespace SollaVan.Tests
{
    /// <summary>
    /// FTP exchange (J13) and FTP settings (J14) against the FTP server that .ci/run starts
    /// (127.0.0.1:$FTP_PORT, user/pass, root in $FTP_ROOT with import/ and export/).
    /// </summary>
    public class FtpTests
    {
        private static readonly string root = Environment.GetEnvironmentVariable("FTP_ROOT");
        private static readonly string port = Environment.GetEnvironmentVariable("FTP_PORT");
        /// <summary>
        /// importDir and exportDir are the local ends written into config.xml: the GET task copies
        /// server files into importDir, and the PUT task sends files from exportDir.
        /// </summary>
        private static readonly string importDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Import");
        private static readonly string exportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Export");

        /// <summary>
        /// Writes config.xml beside the program for the local server, turns FTP and its log on as the
        /// start does with UseFTP set (Services.InitFTP), runs test on a shown register, then puts
        /// config.xml and the options back. edit, when given, changes the text of config.xml first.
        /// </summary>
        private static void WithFtp(string password, Action<FormReestr, string> test, Func<string, string> edit = null)
        {
            App.Start();
            string config = GlobalCacheFTP.Instance.ConfigFileFTP;
            // A config.xml that did not exist is remembered as null, so finally deletes the file
            // instead of writing an old text back.
            string saved = File.Exists(config) ? File.ReadAllText(config) : null;
            int noBase = GlobalCache.I.NoBase;
            FormReestr form = null;
            // Both sections point at the same server. GET takes *.zip from the server's import
            // folder into importDir, and PUT sends *.zip from exportDir to the server's export
            // folder. PASSIVE is written as true, which the settings screen shows as import mode
            // 1.
            string text = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<FTPCLIENT>\n"
                + "<GET><PARAMS SERVER=\"127.0.0.1\" PORT=\"" + port + "\" USER=\"user\" PASSWORD=\"" + password + "\" PASSIVE=\"true\"/>"
                + "<TASKS><TASK NAME=\"Import\" SOURCEPATH=\"import\" DESTINATIONPATH=\"" + importDir + "\" FILEMASK=\"*.zip\"/></TASKS></GET>\n"
                + "<PUT><PARAMS SERVER=\"127.0.0.1\" PORT=\"" + port + "\" USER=\"user\" PASSWORD=\"" + password + "\" PASSIVE=\"true\"/>"
                + "<TASKS><TASK NAME=\"Export\" SOURCEPATH=\"" + exportDir + "\" DESTINATIONPATH=\"export\" FILEMASK=\"*.zip\"/></TASKS></PUT>\n</FTPCLIENT>\n";
            // edit receives the whole generated text, so a test can splice extra nodes into it
            // with string.Replace before InitFTP reads the file.
            File.WriteAllText(config, edit == null ? text : edit(text));
            try
            {
                GlobalCache.I.UseFTP = true;
                GlobalCache.I.LogFTPSession = true;
                GlobalCache.I.NoBase = 8000;
                // InitFTP runs only after the file is written and UseFTP is set; the long-file
                // test shows it reading config.xml and turning UseFTP off on a bad file.
                Services.InitFTP();
                // The register is created and shown on the UI thread, and test then gets that form
                // together with the config path.
                Ui.Run(() => { form = new FormReestr(); form.Show(); });
                test(form, config);
            }
            finally
            {
                if (form != null)
                {
                    // Disposal also goes through Ui.Run because the form was created on the UI
                    // thread.
                    Ui.Run(() => form.Dispose());
                }
                GlobalCache.I.UseFTP = false;
                GlobalCache.I.LogFTPSession = false;
                GlobalCache.I.NoBase = noBase;
                if (saved == null)
                {
                    File.Delete(config);
                }
                else
                {
                    File.WriteAllText(config, saved);
                }
            }
        }

        private static string FtpLog()
        {
            // The log name is LogPath, then ftplog, then the current date as yyyyMMdd, then .txt,
            // so only today's log is read.
            string log = GlobalCache.I.LogPath + "ftplog" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            // FileShare.ReadWrite lets the log be read while another handle still has it open for
            // writing, and code page 1251 decodes its Cyrillic text.
            using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(1251)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void FtpSessionReceivesPackagesAndSendsExportArchives()
        {
            // The payloads are plain bytes rather than real archives; only the *.zip mask matters
            // for the transfer, and the contents are compared byte for byte.
            byte[] package = Encoding.ASCII.GetBytes("PK package 8001");
            byte[] archive = Encoding.ASCII.GetBytes("PK archive 8001");
            File.WriteAllBytes(Path.Combine(root, "import", "Imp8001.zip"), package);
            Directory.CreateDirectory(exportDir);
            File.WriteAllBytes(Path.Combine(exportDir, "Exp8001.zip"), archive);
            try
            {
                WithFtp("pass", (form, config) =>
                {
                    MenuItem session = Ui.Field<MenuItem>(form, "miFTPSession");
                    Assert.Contains(session, Ui.Field<MenuItem>(form, "miDataExchange").MenuItems.Cast<MenuItem>());
                    // The session ends with a question about starting the import. Answering No
                    // keeps the test to the transfer alone, and Single requires that exactly one
                    // message box was shown.
                    var messages = Ui.Answer(() => session.PerformClick(), Ui.Reply(DialogResult.No));
                    Assert.StartsWith("Обмен данными выполнен успешно", messages.Single());
                    Assert.EndsWith("Импорт: файлы получены\nЭкспорт: файлы отправлены\nЗапустить импорт?", messages[0]);
                    // The package arrives unchanged locally, the archive arrives unchanged on the
                    // server, and the sent archive no longer exists in exportDir.
                    Assert.Equal(package, File.ReadAllBytes(Path.Combine(importDir, "Imp8001.zip")));
                    Assert.Equal(archive, File.ReadAllBytes(Path.Combine(root, "export", "Exp8001.zip")));
                    Assert.False(File.Exists(Path.Combine(exportDir, "Exp8001.zip")));
                    Assert.Contains("Файлы получены", FtpLog());
                    Assert.Contains("Файлы отправлены", FtpLog());
                });
            }
            finally
            {
                File.Delete(Path.Combine(root, "import", "Imp8001.zip"));
                File.Delete(Path.Combine(root, "export", "Exp8001.zip"));
                File.Delete(Path.Combine(importDir, "Imp8001.zip"));
                File.Delete(Path.Combine(exportDir, "Exp8001.zip"));
            }
        }

        [Fact]
        public void FtpSessionSkipsAFolderInUseAndClearsItsOwnMarkers()
        {
            byte[] package = Encoding.ASCII.GetBytes("PK package 8003");
            byte[] archive = Encoding.ASCII.GetBytes("PK archive 8003");
            // The busy folder holds an inprogress marker file next to a package. With
            // INPROGRESSFLAG enabled, the GET side reports the server as still processing and
            // leaves that folder alone.
            string busy = Path.Combine(root, "busy");
            Directory.CreateDirectory(busy);
            File.WriteAllText(Path.Combine(busy, "inprogress"), "");
            File.WriteAllBytes(Path.Combine(busy, "Imp8002.zip"), package);
            File.WriteAllBytes(Path.Combine(root, "import", "Imp8003.zip"), package);
            Directory.CreateDirectory(exportDir);
            File.WriteAllBytes(Path.Combine(exportDir, "Exp8003.zip"), archive);
            try
            {
                // The edit adds an INPROGRESSFLAG node before each TASKS list. On GET it comes
                // with a new Busy task placed ahead of Import; on PUT it also names the global
                // marker put_global, which the put_* search would catch if it were left behind.
                WithFtp("pass", (form, config) =>
                {
                    // The only message box is closed with OK; unlike a clean session, there is no
                    // question about starting the import.
                    var messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miFTPSession").PerformClick(), Ui.Reply(DialogResult.OK));
                    Assert.Equal("Импорт: сервер обрабатывает файлы, повторите обмен позже\nЭкспорт: файлы отправлены", messages.Single());
                    // the folder being written is skipped, the next task's folder is still received
                    Assert.False(File.Exists(Path.Combine(importDir, "Imp8002.zip")));
                    Assert.Equal(package, File.ReadAllBytes(Path.Combine(importDir, "Imp8003.zip")));
                    Assert.Equal(archive, File.ReadAllBytes(Path.Combine(root, "export", "Exp8003.zip")));
                    // the export's own markers, the global one and the folder's, are gone from the server
                    Assert.Empty(Directory.GetFiles(root, "put_*", SearchOption.AllDirectories));
                }, text => text
                    .Replace("<TASKS><TASK NAME=\"Import\"", "<INPROGRESSFLAG USE=\"true\"/><TASKS>"
                        + "<TASK NAME=\"Busy\" SOURCEPATH=\"busy\" DESTINATIONPATH=\"" + importDir + "\" FILEMASK=\"*.zip\"/><TASK NAME=\"Import\"")
                    .Replace("<TASKS><TASK NAME=\"Export\"", "<INPROGRESSFLAG USE=\"true\" GLOBAL=\"put_global\"/><TASKS><TASK NAME=\"Export\""));
            }
            finally
            {
                // Directory.Delete with true removes the marker and the package together with the
                // folder.
                Directory.Delete(busy, true);
                File.Delete(Path.Combine(root, "import", "Imp8003.zip"));
                File.Delete(Path.Combine(root, "export", "Exp8003.zip"));
                File.Delete(Path.Combine(importDir, "Imp8003.zip"));
                File.Delete(Path.Combine(exportDir, "Exp8003.zip"));
            }
        }

        [Fact]
        public void ExportOffersToSendTheArchiveToTheServer()
        {
            App.Start();
            // A Cash row with Status 0 and today's date gives the export one document to write,
            // and NDoc 8001 lets finally find and delete it.
            App.Execute("INSERT INTO Cash (NDoc, DateDoc, IdCustomer, Summa, Status, Doc_Id, Doc_IdOwner, Doc_IdInOwner, IdSubject, PaySlip)"
                + " VALUES (8001, '" + DateTime.Today.ToString("yyyy-MM-dd") + "', 8001, 5, 0, 0, 0, 0, 0, '')");
            // The server's export folder is listed first, so the new archive can be told apart
            // from older files, and only new files are deleted afterwards.
            string[] before = Directory.GetFiles(Path.Combine(root, "export"));
            try
            {
                WithFtp("pass", (form, config) =>
                {
                    // The replies answer, in order, the question whether to send the files and the
                    // box that reports them sent.
                    var messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miExportNotExported").PerformClick(),
                        Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.OK));
                    Assert.EndsWith("\nОтправить файлы на FTP-сервер?", messages[0]);
                    Assert.Equal("Файлы отправлены", messages[1]);
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(root, "export"), "Exp*.zip").Except(before));
                    Assert.Empty(Directory.GetFiles(exportDir, "*.zip"));
                    // Once exported, the row's Status has moved from 0 to 1.
                    Assert.Equal(1, App.Scalar("SELECT Status FROM Cash WHERE NDoc = 8001"));
                });
            }
            finally
            {
                App.Execute("DELETE FROM Cash WHERE NDoc = 8001");
                foreach (string file in Directory.GetFiles(Path.Combine(root, "export")).Except(before))
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void ImportWithAWrongPasswordOrNoServerShowsTheConnectionErrorAndOffersToGoOn()
        {
            // The wrong password makes the connection fail. The import asks whether to fetch
            // files, reports the connection error and asks whether to go on; No stops it there.
            WithFtp("wrong", (form, config) =>
            {
                var messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miImport").PerformClick(),
                    Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.No));
                Assert.Equal(new[] { "Получить файлы с FTP-сервера?", "Невозможно установить соединение с сервером.", "Файлы не получены.\nПродолжить импорт?" }, messages);
                // MarshalError.Code holds the code of the last failure. It is 12014 here and 87
                // once the server name is empty, which tells the two failures apart although their
                // messages are the same.
                Assert.Equal(12014, MarshalError.Code);

                Ui.Answer(() => Ui.Field<MenuItem>(form, "miOptionsFTP").PerformClick(), f =>
                {
                    // Clearing the import server and saving rewrites config.xml, so the second
                    // import runs without a server.
                    Ui.Field<TextBox>(f, "tbServerImp").Text = "";
                    Ui.Field<MenuItem>(f, "miSave").PerformClick();
                });
                messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miImport").PerformClick(),
                    Ui.Reply(DialogResult.Yes), Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.No));
                Assert.Equal(new[] { "Получить файлы с FTP-сервера?", "Невозможно установить соединение с сервером.", "Файлы не получены.\nПродолжить импорт?" }, messages);
                Assert.Equal(87, MarshalError.Code);
            });
        }

        [Fact]
        public void FtpSettingsShowAndSaveTheServerParameters()
        {
            WithFtp("pass", (form, config) =>
            {
                string shown = null;
                DialogResult result = DialogResult.None;
                Ui.Answer(() => Ui.Field<MenuItem>(form, "miOptionsFTP").PerformClick(), f =>
                {
                    // The fields are read before any change: server, export port, import mode
                    // index and import folder, joined with spaces so they can be compared at once.
                    shown = Ui.Field<TextBox>(f, "tbServerImp").Text + " " + Ui.Field<TextBox>(f, "tbFtpPortExp").Text + " "
                        + Ui.Field<ComboBox>(f, "comboImpMode").SelectedIndex + " " + Ui.Field<TextBox>(f, "tbImportDir").Text;
                    Ui.Field<TextBox>(f, "tbUserExp").Text = "agent";
                    Ui.Field<TextBox>(f, "tbPasswordExp").Text = "secret";
                    // Import mode 0 is saved as PASSIVE false in the GET section, and the file
                    // mask survives the save although this screen does not set it.
                    Ui.Field<ComboBox>(f, "comboImpMode").SelectedIndex = 0;
                    Ui.Field<ComboBox>(f, "comboMethod").SelectedIndex = 1;
                    Ui.Field<MenuItem>(f, "miSave").PerformClick();
                    // Saving closes the dialog with OK; the result is read here while the form is
                    // still at hand.
                    result = f.DialogResult;
                });
                // The import folder is shown with a trailing directory separator, although
                // config.xml holds it without one.
                Assert.Equal("127.0.0.1 " + port + " 1 " + importDir + Path.DirectorySeparatorChar, shown);
                Assert.Equal(DialogResult.OK, result);
                XmlDocument saved = new XmlDocument();
                saved.Load(config);
                Assert.Equal("false", saved.SelectSingleNode("/FTPCLIENT/GET/PARAMS/@PASSIVE").Value);
                Assert.Equal("agent", saved.SelectSingleNode("/FTPCLIENT/PUT/PARAMS/@USER").Value);
                Assert.Equal("secret", saved.SelectSingleNode("/FTPCLIENT/PUT/PARAMS/@PASSWORD").Value);
                Assert.Equal("*.zip", saved.SelectSingleNode("/FTPCLIENT/PUT/TASKS/TASK/@FILEMASK").Value);

                // the transfer method chosen is the one shown when the settings are opened again
                int method = -1;
                // Reopening the settings shows comboMethod at 1, the value saved before; it is
                // then set back to 0 and saved again.
                Ui.Answer(() => Ui.Field<MenuItem>(form, "miOptionsFTP").PerformClick(), f =>
                {
                    method = Ui.Field<ComboBox>(f, "comboMethod").SelectedIndex;
                    Ui.Field<ComboBox>(f, "comboMethod").SelectedIndex = 0;
                    Ui.Field<MenuItem>(f, "miSave").PerformClick();
                });
                Assert.Equal(1, method);
            });
        }

        [Fact]
        public void FtpSettingsLoadFromALongFileAndAFileWithoutExportTasksTurnsFtpOff()
        {
            string comment = "<!-- " + string.Concat(Enumerable.Repeat("Настройки обмена с FTP-сервером: GET - приём пакетов, PUT - отправка архивов.\n", 80)) + "-->\n";
            WithFtp("pass", (form, config) =>
            {
                // the settings were read to their end, past the reader's first 4096 characters
                Assert.True(GlobalCache.I.UseFTP);

                string text = File.ReadAllText(config);
                // Cutting at the last <TASKS>, which belongs to PUT, and closing the open nodes
                // leaves a config whose PUT section has no TASKS node.
                File.WriteAllText(config, text.Substring(0, text.LastIndexOf("<TASKS>")) + "</PUT>\n</FTPCLIENT>\n");
                // InitFTP is called again directly. It shows one load-error box, answered with OK,
                // and turns UseFTP off.
                var messages = Ui.Answer(() => Services.InitFTP(), Ui.Reply(DialogResult.OK));
                Assert.Equal(new[] { "Ошибка при загрузке конфигурации\nНе найден узел <PUT><TASKS>" }, messages);
                Assert.False(GlobalCache.I.UseFTP);
            }, text => text.Replace("<FTPCLIENT>", comment + "<FTPCLIENT>"));
        }
    }
}
