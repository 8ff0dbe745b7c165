/*
 * Drives the register's menu and the program's dialogs through the Ui helper, as a user would:
 * import, export, options, old-data deletion, about, the first-start dialog and closing. Each
 * modal form or message box is answered in the order it appears. The tests check the message
 * texts, the database rows, the Import and Export folders under My Documents, and the config
 * files. WithRegister shows a FormReestr with the base number set to 6000 and puts the old number
 * back afterwards. Tests that write config files read them first and write them back in finally.
 * Ids and numbers in the 6000s, and file names containing 6000, let each test remove exactly what
 * it made.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DataGridCustomColumns;
using ICSharpCode.SharpZipLib.Zip;
using SollaVan.Business;
using SollaVan.UI;
using Xunit;
using ProgramFiles = SollaVan.Data.FileAccess;

namespace SollaVan.Tests
{
    /// <summary>
    /// Import (J11), export (J12), options (J16), old data (J18), about (J19), exit (J20) and the first
    /// start (J21), through the register's menu as the user runs them. Data: ids and numbers 6000-6999.
    /// </summary>
    public class ExchangeTests
    {
        /// <summary>
        /// The import reads its files from this folder; the tests write SQL files and zip packages
        /// here and check that they are gone afterwards.
        /// </summary>
        private static readonly string importDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Import");
        private static readonly string exportDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Export");
        /// <summary>
        /// Import files are written, and exported files read, in the Windows Cyrillic code page
        /// 1251.
        /// </summary>
        private static readonly Encoding cp1251 = Encoding.GetEncoding(1251);

        /// <summary>Runs test on a shown register, with the base number set so the first start's question stays away.</summary>
        private static void WithRegister(Action<FormReestr> test)
        {
            // App.Start loads the settings that GlobalCache holds, so it must run before NoBase is
            // read or changed.
            App.Start();
            int noBase = GlobalCache.I.NoBase;
            GlobalCache.I.NoBase = 6000;
            FormReestr form = null;
            try
            {
                // The register is built and shown on the UI thread; the test itself then runs on
                // the test thread and reaches the form through Ui.Run or Ui.Answer.
                Ui.Run(() => { form = new FormReestr(); form.Show(); });
                test(form);
            }
            finally
            {
                if (form != null)
                {
                    // Dispose is used instead of Close, because closing the register asks a
                    // question first, as the last test shows.
                    Ui.Run(() => form.Dispose());
                }
                GlobalCache.I.NoBase = noBase;
            }
        }

        /// <summary>
        /// Answers a dialog of the import: the import form is closed once its work is over (its Close
        /// item comes on), a message box gets the reply.
        /// </summary>
        private static Action<Form> Step(DialogResult reply)
        {
            return f =>
            {
                // Message boxes, and any other form, just get the reply.
                if (!(f is FormImport))
                {
                    f.DialogResult = reply;
                    return;
                }
                // The reply is not used for the import form: it is closed through its Close item,
                // which a user can only use once the work is over.
                MenuItem close = Ui.Field<MenuItem>(f, "miClose");
                // This is a Windows Forms timer, so it ticks on the UI thread while the import
                // form's modal loop runs; it checks every 100 ms.
                Timer timer = new Timer();
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    if (close.Enabled)
                    {
                        // The timer is disposed before the click so that it cannot tick again on a
                        // form that is closing.
                        timer.Dispose();
                        close.PerformClick();
                    }
                };
                timer.Start();
            };
        }

        private static void WriteSql(string name, params string[] lines)
        {
            Directory.CreateDirectory(importDir);
            // Lines are joined with CRLF, with a closing CRLF as well, and written in code page
            // 1251.
            File.WriteAllText(Path.Combine(importDir, name), string.Join("\r\n", lines) + "\r\n", cp1251);
        }

        private static void CleanImport()
        {
            // Removes any file a test left behind, for example when an import stopped early.
            foreach (string file in Directory.GetFiles(importDir, "*6000*"))
            {
                File.Delete(file);
            }
            App.Execute("DELETE FROM Subject WHERE Id BETWEEN 6000 AND 6999");
            App.Execute("DELETE FROM Customer WHERE Id BETWEEN 6000 AND 6999");
            App.Execute("DELETE FROM RoutePoint WHERE Id BETWEEN 6000 AND 6999");
            // After the rows are deleted, ApplicationMode.Check runs again so that whatever it
            // derives from these tables matches them again.
            ApplicationMode.Check();
        }

        /// <summary>A stream that cannot seek, as a pipe or a download.</summary>
        private class OneWayStream : MemoryStream
        {
            public override bool CanSeek { get { return false; } }
        }

        [Fact]
        public void ImportUnpacksThePackagesRunsTheirFilesAndTheRegisterFollows()
        {
            App.Start();
            Directory.CreateDirectory(importDir);
            // The data file comes in a second package written as a streaming zip tool writes it: its stream
            // cannot seek, so the entry's local header gives no size and a data descriptor follows its data.
            OneWayStream streamed = new OneWayStream();
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(importDir, "Imp6000.zip"))))
            using (ZipOutputStream zipStreamed = new ZipOutputStream(streamed))
            {
                foreach (string[] file in new[]
                {
                    new[] { "update_6000.sql", "WARNING Справочники будут заменены", "DELETE FROM Subject WHERE Id = 6001",
                        "INSERT INTO Subject (Id, Name) VALUES (6001, N'Филиал Север')", "INSERT INTO Nowhere (Id) VALUES (1)" },
                    new[] { "6000_data.sql", "MSG Новые клиенты", "REM клиенты и маршрут",
                        "INSERT INTO Customer (Id, Code, Name, Address, Phone, CurrentSaldo, IdPrice) VALUES (6001, '6001', N'ООО \"Ромашка\"', N'ул. Мира, 1', '', 150.5, 1)",
                        "INSERT INTO RoutePoint (Id, Code, IdCustomer, IdAddress, MakeOrder, MakeCash, MakePlat) VALUES (6001, 6001, 6001, 0, 1, 1, 0)" }
                })
                {
                    // The first element of each array is the entry name, so Skip(1) leaves only
                    // the SQL lines.
                    byte[] bytes = cp1251.GetBytes(string.Join("\r\n", file.Skip(1)) + "\r\n");
                    // The update file goes into the package written straight to disk, and the data
                    // file goes into the one-way stream.
                    ZipOutputStream package = file[0].StartsWith("update") ? zip : zipStreamed;
                    package.PutNextEntry(new ZipEntry(file[0]) { Size = bytes.Length });
                    package.Write(bytes, 0, bytes.Length);
                }
            }
            // The using blocks have closed both zips by now, which finishes their archives;
            // ToArray still works on the closed MemoryStream.
            File.WriteAllBytes(Path.Combine(importDir, "Imp6000s.zip"), streamed.ToArray());
            try
            {
                WithRegister(form =>
                {
                    // One Step each for the import form and for the two message boxes, the warning
                    // question and the MSG text.
                    var messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miImport").PerformClick(),
                        Step(DialogResult.Yes), Step(DialogResult.Yes), Step(DialogResult.Yes));
                    // The WARNING text has the question appended after a newline, while the MSG
                    // text keeps the space that follows the keyword.
                    Assert.Equal(new[] { "Справочники будут заменены\nВыполнить импорт сейчас?", " Новые клиенты" }, messages);
                    Assert.Equal("Филиал Север", App.Scalar("SELECT Name FROM Subject WHERE Id = 6001"));
                    Assert.Equal("ООО \"Ромашка\"", App.Scalar("SELECT Name FROM Customer WHERE Id = 6001"));
                    // Both packages and the files unpacked from them are gone once the import is
                    // done.
                    Assert.Empty(Directory.GetFiles(importDir, "*6000*"));
                    Assert.True(ApplicationMode.UseSubject && ApplicationMode.UseRoute);
                    // The register's private state now shows the route points, which the imported
                    // route point makes available.
                    Assert.Equal(FormReestr.ReestrType.RoutePoints, Ui.Field<FormReestr.ReestrType>(Ui.Field<object>(form, "reestrState"), "View"));
                });
            }
            finally
            {
                CleanImport();
            }
        }

        [Fact]
        public void ImportAsksAtAWarningRunsUpdatesFirstAndStopsAtAFailingLine()
        {
            App.Start();
            // Three files with different name cases: B6000.sql, a6000.sql with a failing second
            // line, and update6000.sql with a WARNING line.
            WriteSql("B6000.sql", "INSERT INTO Subject (Id, Name) VALUES (6002, 'Второй')");
            WriteSql("a6000.sql", "INSERT INTO Subject (Id, Name) VALUES (6003, 'Третий')", "INSERT INTO Nowhere (Id) VALUES (1)",
                "INSERT INTO Subject (Id, Name) VALUES (6004, 'Четвёртый')");
            WriteSql("update6000.sql", "WARNING Обновление 6000", "INSERT INTO Subject (Id, Name) VALUES (6005, 'Пятый')");
            try
            {
                string[] texts = null;
                // Opens the import form modally, as the menu would, and reads its status bar and
                // info label after it closes but before it is disposed.
                Func<Action<Form>[], System.Collections.Generic.List<string>> import = steps => Ui.Answer(() =>
                {
                    using (FormImport form = new FormImport())
                    {
                        form.ShowDialog();
                        texts = new[] { Ui.Field<StatusBar>(form, "StatusBarImport").Text, Ui.Field<Label>(form, "labelInfo").Text };
                    }
                }, steps);

                // Answering No to the warning imports nothing: all three files stay and no subject
                // row is added, and the status bar only reports the three files found.
                Assert.Equal(new[] { "Обновление 6000\nВыполнить импорт сейчас?" }, import(new[] { Step(DialogResult.No), Step(DialogResult.No) }));
                Assert.Equal("Найдено 3 файла, загрузка...", texts[0]);
                Assert.Equal(3, Directory.GetFiles(importDir, "*6000.sql").Length);
                Assert.Equal(0, App.Scalar("SELECT COUNT(*) FROM Subject WHERE Id BETWEEN 6000 AND 6999"));

                // Yes to the warning and OK to the error box; the update file runs first, so its
                // row 6005 is added.
                var messages = import(new[] { Step(DialogResult.Yes), Step(DialogResult.Yes), Step(DialogResult.OK) });
                Assert.Equal(2, messages.Count);
                // The error message names the failing line number and quotes the line after a
                // newline.
                Assert.StartsWith("Ошибка в строке 2\n", messages[1]);
                Assert.EndsWith("\nINSERT INTO Nowhere (Id) VALUES (1)", messages[1]);
                // Only 1 of 3 files counts as imported, so B6000.sql did not run before the
                // failure in a6000.sql, even though an ordinal comparison would put 'B' before
                // 'a'.
                Assert.Equal(new[] { "Импортировано 1 из 3 файл(а, ов)", "Ошибка в файле \"a6000.sql\"" }, texts);
                // The failed file and the file after it stay in the folder to be imported again;
                // only the update file has been removed.
                Assert.Equal(new[] { "a6000.sql", "B6000.sql" }, Directory.GetFiles(importDir, "*6000.sql").Select(Path.GetFileName).OrderBy(n => n));
                // Only the update file's row is expected; the line of a6000.sql that came before
                // the failure and the whole of B6000.sql left no row.
                Assert.Equal(6005, App.Scalar("SELECT Id FROM Subject WHERE Id BETWEEN 6000 AND 6999"));
            }
            finally
            {
                CleanImport();
            }
        }

        [Fact]
        public void ImportOfARoutePointWithNeitherCustomerNorAddressShowsTheCheckAndIsNotCommitted()
        {
            App.Start();
            // A route point with both IdCustomer and IdAddress set to 0 fails the import's check.
            WriteSql("6000_route.sql", "INSERT INTO RoutePoint (Id, Code, IdCustomer, IdAddress) VALUES (6002, 6002, 0, 0)");
            try
            {
                string[] texts = null;
                var messages = Ui.Answer(() =>
                {
                    using (FormImport form = new FormImport())
                    {
                        form.ShowDialog();
                        texts = new[] { Ui.Field<StatusBar>(form, "StatusBarImport").Text, Ui.Field<Label>(form, "labelInfo").Text };
                    }
                }, Step(DialogResult.OK), Step(DialogResult.OK));
                Assert.Equal(new[] { "В точке маршрута адрес и клиент не могут быть пустыми одновременно\nКод точки 6002\n" }, messages);
                // The status bar counts the file as imported, but the info label still reads that
                // the import is running.
                Assert.Equal(new[] { "Импортировано 1 из 1 файл(а, ов)", "Импорт выполняется" }, texts);
                // The row the check refused was not committed to the table.
                Assert.Equal(0, App.Scalar("SELECT COUNT(*) FROM RoutePoint WHERE Id = 6002"));
            }
            finally
            {
                CleanImport();
            }
        }

        [Fact]
        public void ExportPacksOrdersLinesAndPaymentsAndMarksThemExported()
        {
            App.Start();
            // Today at 20:15, since 20.25 hours is 20 hours and 15 minutes.
            string now = DateTime.Today.AddHours(20.25).ToString("yyyy-MM-dd HH:mm");
            foreach (int n in new[] { 6001, 6002 })
            {
                // Two orders with status 0, not yet exported; each has one line of 2 at 10.5,
                // which matches Summa 21.
                App.Execute("INSERT INTO [Order] (NDoc, DateDoc, DateDelivery, IdCustomer, IdTypePayment, PercentDiscount, [RowCount], IdCurrency, SummaCurrency, Summa, Prim, Status, IdDeliveryAddress, IdPrice)"
                    + " VALUES (" + n + ", '" + now + "', '" + now + "', 6001, 1, 0, 1, 0, 0, 21, 'Срочно', 0, 6002, 1)");
                App.Execute("INSERT INTO OrderItem (IdOrder, IdProduct, Quantity, Price) VALUES (" + App.Scalar("SELECT @@IDENTITY") + ", 6003, 2, 10.5)");
            }
            // PaySlip is stored as text, so its leading zeros must come through to the export
            // unchanged.
            App.Execute("INSERT INTO Cash (NDoc, DateDoc, IdCustomer, IdDeliveryAddress, IdCurrency, SummaCurrency, Summa, Status, Doc_Id, Doc_IdOwner, Doc_IdInOwner, IdSubject, PaySlip)"
                + " VALUES (6001, '" + now + "', 6001, 0, 0, 0, 7.5, 0, 0, 0, 0, 0, '000123')");
            // Records the files already in Export, so the new archive is the one file not in this
            // list.
            string[] before = Directory.Exists(exportDir) ? Directory.GetFiles(exportDir) : new string[0];
            string archive = null;
            try
            {
                WithRegister(form =>
                {
                    var messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miExportNotExported").PerformClick(), Ui.Reply(DialogResult.OK));
                    // The count 3 covers the two orders and the one payment.
                    Assert.Equal(new[] { Translator.GetString("CountExportedDocuments") + "3" }, messages);
                    archive = Directory.GetFiles(exportDir).Except(before).Single();
                    // The archive is named Exp, then 8 digits, an underscore, 6 digits, and .zip.
                    Assert.Matches(@"Exp\d{8}_\d{6}\.zip$", archive);
                    // The digits after Exp also appear in every text entry inside the archive, for
                    // example Order_ followed by these digits and .txt.
                    string stamp = Path.GetFileNameWithoutExtension(archive).Substring(3);
                    object[] ids = { App.Scalar("SELECT Id FROM [Order] WHERE NDoc = 6001"), App.Scalar("SELECT Id FROM [Order] WHERE NDoc = 6002") };
                    string date = DateTime.Today.ToString("dd.MM.yyyy");
                    using (ZipFile zip = new ZipFile(archive))
                    {
                        // Reads one entry in code page 1251 and splits it into lines, dropping
                        // empty ones.
                        Func<string, string[]> lines = name => new StreamReader(zip.GetInputStream(zip.GetEntry(name + stamp + ".txt")), cp1251)
                            .ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        // IDBASE is the 6000 set by WithRegister. DATEDOC keeps its 20:15 time,
                        // but DATEDELIVERY is written as a date only. The OrderBy key puts the
                        // header first and sorts the data rows.
                        Assert.Equal(new[] { "IDBASE;ID;NDOC;DATEDOC;DATEDELIVERY;IDCUSTOMER;IDPAYMENT;PERCENTDISCOUNT;NPRICE;ROWCOUNT;IDCURRENCY;SUMMACURRENCY;SUMMA;PRIM;IDDELIVERYADDRESS;" }
                            .Concat(new[] { 0, 1 }.Select(i => "6000;" + ids[i] + ";" + (6001 + i) + ";" + date + " 20:15;" + date + ";6001;1;0;0;1;0;0;21;Срочно;6002;")),
                            lines("Order_").OrderBy(l => l.StartsWith("6000;") ? l : ""));
                        // 10.5m is turned into text in the current culture here, so the price is
                        // expected in the same format.
                        Assert.Equal(new[] { "IDORDER;IDPRODUCT;QUANTITY;PRICE;" }.Concat(ids.Select(id => id + ";6003;2;" + 10.5m + ";")),
                            lines("OrderItem_").OrderBy(l => char.IsDigit(l[0]) ? l : ""));
                        Assert.Equal(new[] { "IDBASE;ID;DOC_ID;DOC_IDOWNER;DOC_IDINOWNER;NDOC;DATEDOC;IDCUSTOMER;IDDELIVERYADDRESS;IDCURRENCY;SUMMACURRENCY;SUMMA;IDSUBJECT;PAYSLIP;",
                            "6000;" + App.Scalar("SELECT Id FROM Cash WHERE NDoc = 6001") + ";0;0;0;6001;" + date + " 20:15;6001;0;0;0;" + 7.5m + ";0;000123;" }, lines("Cash_"));
                    }
                    // Only the zip stays in Export; no loose text file is left behind.
                    Assert.Empty(Directory.GetFiles(exportDir, "*.txt"));
                    // Exported documents now have status 1.
                    Assert.Equal(2, App.Scalar("SELECT COUNT(*) FROM [Order] WHERE NDoc IN (6001, 6002) AND Status = 1"));
                    Assert.Equal(1, App.Scalar("SELECT Status FROM Cash WHERE NDoc = 6001"));

                    // A second export finds no document left to export.
                    messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miExportNotExported").PerformClick(), Ui.Reply(DialogResult.OK));
                    Assert.Equal(new[] { Translator.GetString("NotFoundDocumentsToExport") }, messages);
                });
            }
            finally
            {
                App.Execute("DELETE FROM OrderItem WHERE IdProduct = 6003");
                App.Execute("DELETE FROM [Order] WHERE IdCustomer = 6001");
                App.Execute("DELETE FROM Cash WHERE IdCustomer = 6001");
                if (archive != null)
                {
                    File.Delete(archive);
                }
            }
        }

        [Fact]
        public void DeleteOldDataAsksAndRemovesExportedDocumentsPastTheKeptDays()
        {
            WithRegister(form =>
            {
                // The date lies one day beyond the DeleteAfter days that are kept, so these rows
                // fall under the deletion.
                string old = DateTime.Today.AddDays(-GlobalCache.I.DeleteAfter - 1).ToString("yyyy-MM-dd");
                App.Execute("INSERT INTO [Order] (NDoc, DateDoc, IdCustomer, Summa, Status) VALUES (6011, '" + old + "', 6011, 1, 1)");
                App.Execute("INSERT INTO OrderItem (IdOrder, IdProduct, Quantity, Price) VALUES (" + App.Scalar("SELECT @@IDENTITY") + ", 6011, 1, 1)");
                App.Execute("INSERT INTO Cash (NDoc, DateDoc, IdCustomer, Summa, Status) VALUES (6011, '" + old + "', 6011, 1, 1)");
                try
                {
                    // The question shows the limit date, today less DeleteAfter days, in the short
                    // date format.
                    string question = "Удалить данные, созданные ранее " + DateTime.Today.AddDays(-GlobalCache.I.DeleteAfter).ToString("d") + "?";
                    MenuItem item = Ui.Field<MenuItem>(form, "miDeleteOldDocuments");
                    // Cancel at the question leaves the data untouched.
                    Assert.Equal(new[] { question }, Ui.Answer(() => item.PerformClick(), Ui.Reply(DialogResult.Cancel)));
                    Assert.Equal(1, App.Scalar("SELECT COUNT(*) FROM Cash WHERE IdCustomer = 6011"));
                    // OK at the question deletes the rows and reports it in a second message box,
                    // which also gets OK.
                    Assert.Equal(new[] { question, "Устаревшие данные удалены" }, Ui.Answer(() => item.PerformClick(), Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.OK)));
                    Assert.Equal(0, App.Scalar("SELECT COUNT(*) FROM [Order] WHERE IdCustomer = 6011"));
                    Assert.Equal(0, App.Scalar("SELECT COUNT(*) FROM OrderItem WHERE IdProduct = 6011"));
                    Assert.Equal(0, App.Scalar("SELECT COUNT(*) FROM Cash WHERE IdCustomer = 6011"));
                    // Run again, the deletion finds nothing old and says so.
                    Assert.Equal(new[] { question, "Устаревших данных не найдено" }, Ui.Answer(() => item.PerformClick(), Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.OK)));
                }
                finally
                {
                    App.Execute("DELETE FROM OrderItem WHERE IdProduct = 6011");
                    App.Execute("DELETE FROM [Order] WHERE IdCustomer = 6011");
                    App.Execute("DELETE FROM Cash WHERE IdCustomer = 6011");
                }
            });
        }

        [Fact]
        public void OptionsAreSavedOnOkAndDefaultsAreUndoneByCancel()
        {
            WithRegister(form =>
            {
                // The whole of both config files is kept so that finally can write them back.
                string main = File.ReadAllText(GlobalCache.I.ConfigFile);
                string user = File.ReadAllText(GlobalCache.I.ConfigFileUser);
                short deleteAfter = GlobalCache.I.DeleteAfter;
                bool single = GlobalCache.I.SingleFTPSession;
                try
                {
                    // Sets the days to keep to 10, flips the single FTP session box, and confirms
                    // with OK.
                    Ui.Answer(() => Ui.Field<MenuItem>(form, "miOptions").PerformClick(), f =>
                    {
                        Ui.Field<NumericUpDown>(f, "numericUpDownDeleteAfter").Value = 10;
                        Ui.Field<CheckBox>(f, "cbSingleFTPSession").Checked = !single;
                        Ui.Field<MenuItem>(f, "miOK").PerformClick();
                    });
                    Assert.Equal(10, GlobalCache.I.DeleteAfter);
                    // The days to keep go to the user config, while the FTP options go to the main
                    // config, where UseFTP is written too.
                    Assert.Equal("10", ProgramFiles.GetUserSetting("DeleteAfter", ""));
                    Assert.Equal((!single).ToString(), ProgramFiles.GetAppSetting("SingleFTPSession", ""));
                    Assert.Equal("false", ProgramFiles.GetAppSetting("UseFTP", ""));

                    decimal shown = 0;
                    bool backup = false;
                    // BeginInvoke defers these actions until the current tick has returned, so the
                    // confirmation box that the Default button opens is met by a later tick and
                    // gets the Yes reply.
                    var messages = Ui.Answer(() => Ui.Field<MenuItem>(form, "miOptions").PerformClick(), f => f.BeginInvoke((Action)(() =>
                    {
                        Ui.Click(f, "btnDefault_Click");
                        shown = Ui.Field<NumericUpDown>(f, "numericUpDownDeleteAfter").Value;
                        // While the defaults are shown, the user config exists only as a copy
                        // ending in tmp.
                        backup = File.Exists(GlobalCache.I.ConfigFileUser + "tmp") && !File.Exists(GlobalCache.I.ConfigFileUser);
                        Ui.Field<MenuItem>(f, "miCancel").PerformClick();
                    })), Ui.Reply(DialogResult.Yes));
                    Assert.Single(messages);
                    Assert.StartsWith("Будут восстановлены значения по-умолчанию", messages[0]);
                    // The Default button shows 7 as the days to keep.
                    Assert.Equal(7, shown);
                    Assert.True(backup);
                    // Cancel removes the copy again and leaves the saved value of 10 both in the
                    // file and in GlobalCache.
                    Assert.False(File.Exists(GlobalCache.I.ConfigFileUser + "tmp"));
                    Assert.Equal("10", ProgramFiles.GetUserSetting("DeleteAfter", ""));
                    Assert.Equal(10, GlobalCache.I.DeleteAfter);
                }
                finally
                {
                    File.WriteAllText(GlobalCache.I.ConfigFile, main);
                    File.WriteAllText(GlobalCache.I.ConfigFileUser, user);
                    GlobalCache.I.DeleteAfter = deleteAfter;
                    GlobalCache.I.SingleFTPSession = single;
                }
            });
        }

        [Fact]
        public void AboutShowsTheVersionAndTheDeviceId()
        {
            WithRegister(form =>
            {
                string[] texts = null;
                DialogResult result = DialogResult.None;
                Ui.Answer(() => Ui.Field<MenuItem>(form, "miAbout").PerformClick(), f =>
                {
                    texts = new[] { Ui.Field<Label>(f, "labelVersion").Text, Ui.Field<Label>(f, "labelDeviceId").Text };
                    Ui.Field<MenuItem>(f, "miOk").PerformClick();
                    // Reads the result that the OK item gave the about dialog.
                    result = f.DialogResult;
                });
                Assert.Equal(new[] { "Версия: " + GlobalCache.I.AppVersion, "Идентификатор КПК:\n" + GlobalCache.I.DeviceIdString }, texts);
                Assert.Equal(DialogResult.OK, result);
            });
        }

        [Fact]
        public void FirstStartChecksAndSavesTheBaseAndFirstDocumentNumbers()
        {
            App.Start();
            string main = File.ReadAllText(GlobalCache.I.ConfigFile);
            int noBase = GlobalCache.I.NoBase, firstOrder = GlobalCache.I.FirstOrder, firstPayment = GlobalCache.I.FirstPayment;
            // A base number of 0 makes the register's constructor show the first-start dialog, so
            // the form is only built here and never shown.
            GlobalCache.I.NoBase = 0;
            FormReestr form = null;
            try
            {
                // The first dialog found is the first-start form, and it is driven through
                // BeginInvoke so that the message boxes it opens reach the two OK replies.
                var messages = Ui.Answer(() => form = new FormReestr(), f => f.BeginInvoke((Action)(() =>
                {
                    // A base number of 0 is refused as not positive.
                    Ui.Field<TextBox>(f, "tbNoBase").Text = "0";
                    Ui.Click(f, "buttonOK_Click");
                    Ui.Field<TextBox>(f, "tbNoBase").Text = "6000";
                    // A document number of 61a is refused as badly entered.
                    Ui.Field<TextBox>(f, "tbNDoc").Text = "61a";
                    Ui.Click(f, "buttonOK_Click");
                    // A valid number 6100 is accepted and becomes both the first order number and
                    // the first payment number.
                    Ui.Field<TextBox>(f, "tbNDoc").Text = "6100";
                    Ui.Click(f, "buttonOK_Click");
                })), Ui.Reply(DialogResult.OK), Ui.Reply(DialogResult.OK));
                Assert.Equal(new[] { "Значение должно быть положительным", "Значение введено неправильно" }, messages);
                Assert.Equal(new[] { 6000, 6100, 6100 }, new[] { GlobalCache.I.NoBase, GlobalCache.I.FirstOrder, GlobalCache.I.FirstPayment });
                // All three numbers are also written to the main config.
                Assert.Equal(new[] { "6000", "6100", "6100" }, new[] { "NoBase", "FirstOrder", "FirstPayment" }.Select(k => ProgramFiles.GetAppSetting(k, "")));
            }
            finally
            {
                if (form != null)
                {
                    Ui.Run(() => form.Dispose());
                }
                File.WriteAllText(GlobalCache.I.ConfigFile, main);
                GlobalCache.I.NoBase = noBase;
                GlobalCache.I.FirstOrder = firstOrder;
                GlobalCache.I.FirstPayment = firstPayment;
            }
        }

        [Fact]
        public void ClosingTheRegisterAsksAndSavesColumnWidthsAndTheStatusBarChoice()
        {
            App.Start();
            string user = File.ReadAllText(GlobalCache.I.ConfigFileUser);
            // A subject row exists while the register is open; finally deletes it and runs
            // ApplicationMode.Check again.
            App.Execute("INSERT INTO Subject (Id, Name) VALUES (6021, 'Филиал')");
            int noBase = GlobalCache.I.NoBase;
            GlobalCache.I.NoBase = 6000;
            FormReestr form = null;
            try
            {
                Ui.Run(() =>
                {
                    form = new FormReestr();
                    form.Show();
                    // These changes are made on the UI thread so that closing the register saves
                    // them: a width of 61 and the subject shown in the status bar.
                    Ui.Field<DataGridCustomTextBoxColumn>(form, "dgcsNoOrder").Width = 61;
                    Ui.Field<MenuItem>(form, "miSBShowSubject").PerformClick();
                });
                // No keeps the register open.
                Assert.Equal(new[] { "Закончить работу?" }, Ui.Answer(() => form.Close(), Ui.Reply(DialogResult.No)));
                Assert.False(form.IsDisposed);
                // Yes closes it, and the close disposes the form.
                Assert.Equal(new[] { "Закончить работу?" }, Ui.Answer(() => form.Close(), Ui.Reply(DialogResult.Yes)));
                Assert.True(form.IsDisposed);
                Assert.Equal("61", ProgramFiles.GetUserSetting("gridReestrdgcsNoOrder", ""));
                // Showing the subject in the status bar is saved as ShowDefaultStatusBar False.
                Assert.Equal("False", ProgramFiles.GetUserSetting("ShowDefaultStatusBar", ""));
                SollaVan.Data.Database.ShrinkDatabase();
            }
            finally
            {
                if (form != null)
                {
                    Ui.Run(() => form.Dispose());
                }
                File.WriteAllText(GlobalCache.I.ConfigFileUser, user);
                // The saved file has been written back, but the value held in memory also has to
                // be reset.
                GlobalCache.I.ShowDefaultStatusBar = true;
                GlobalCache.I.NoBase = noBase;
                App.Execute("DELETE FROM Subject WHERE Id = 6021");
                ApplicationMode.Check();
            }
        }
    }
}
