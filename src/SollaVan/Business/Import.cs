/*
 * Runs an import inside one shared SQL CE transaction. Initialize must come first: it unzips the
 * import files, counts them and opens the transaction on the cached connection. Each Execute loads
 * the current file's lines, runs them as one batch in that transaction and then calls
 * DeleteLastImportedFile. Commit or Rollback ends the transaction, and Dispose resets the state.
 * WarningMessage loads the lines lazily so it can read a leading warning line before Execute runs.
 */
using System.Data.SqlServerCe;
using System.Collections.Generic;
using SollaVan.Data;
using System;
using System.Windows.Forms;

namespace SollaVan.Business
{
    static class Import
    {
        private static List<string> lines = new List<string>();

        /// <summary>
        /// Stays -1 until Initialize stores the real count.
        /// </summary>
        private static int _countFiles = -1;
        private const string WarningString = "WARNING";

        private static string _warningMessage = string.Empty;

        private static bool Initialized; 

        private static bool IsSystemSQL = false;

        private static SqlCeTransaction _importTransaction;

        internal static SqlCeTransaction Transaction { get { return _importTransaction; } }

        private static bool _stringsLoaded;

        public static event EventHandler ImportDoneEvent;

        public static int CountFiles { get { return _countFiles; } }

        public static string WarningMessage
        {
            get
            {
                if (!_stringsLoaded) LoadImportStrings();
                return _warningMessage;
            }
        }

        internal static void Initialize()
        {
            Error.Clear();
            int unzipResult = FileAccess.UnzipAllFiles();
            if (unzipResult < 0)
            {
                // Code -2 returns before the transaction is opened. Other negative codes show an
                // error, but initialization continues.
                if (unzipResult == -2)
                {
                    Error.Show("Не найдена папка с файлами импорта");
                    return;
                }

                if (unzipResult == -3)
                {
                    Error.Show("Ошибка в модуле архиватора");
                }
                else
                {
                    Error.Show("Ошибка при распаковке файлов, код ошибки " + unzipResult.ToString());
                }
            }

            _countFiles = FileAccess.GetCountImportFiles();

            // Rollback, Commit and Dispose all depend on this transaction having been opened.
            _importTransaction = GlobalCache.I.Connection.BeginTransaction();

            _stringsLoaded = false;

            Initialized = true;
        }

        /// <summary>
        /// Загружает внутренний буфер значениями из файла.
        /// </summary>
        private static void LoadImportStrings()
        {
            if (!Initialized) throw new Exception("Класс Import не инициализирован");

            var errorMessages = new List<string>();
            lines.Clear();
            // The returned flag is kept and later tells InsertBatchValues how to run these lines.
            IsSystemSQL = FileAccess.LoadFromImportFile(lines, errorMessages);

            foreach (string s in errorMessages)
                MessageBox.Show(s, "Получено сообщение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

            if(IsSystemSQL)
            {
                // The match ignores case. For example, a first line "WARNING Close programs" gives
                // the warning "Close programs", and that line is removed so it is not executed.
                int index = lines[0].ToUpper().IndexOf(WarningString);
                if (index != -1)
                {
                    _warningMessage = lines[0].Substring(index + WarningString.Length).Trim();
                    lines.RemoveAt(0);
                }
            }
            _stringsLoaded = true;
        }

        /// <summary>
        /// Выполняет команды из файла импорта.
        /// </summary>
        internal static bool Execute(ProgressBar importProgressBar)
        {
            if (!_stringsLoaded) LoadImportStrings();

            var executed = Database.InsertBatchValues(lines, IsSystemSQL, importProgressBar, _importTransaction);

            // This reset makes the next Execute load the next file instead of reusing these lines.
            _warningMessage = string.Empty;
            lines.Clear();
            _stringsLoaded = false;

            // Because of the short-circuit, the file is deleted only after the batch succeeds.
            return executed && FileAccess.DeleteLastImportedFile();
        }

        internal static void Rollback()
        {
            _importTransaction.Rollback();
            Dispose();
        }

        internal static void Commit()
        {
            SqlCeCommand command = null;
            try
            {
                // Null notes are replaced inside the same transaction, just before it commits.
                command = new SqlCeCommand("update Document set Note = '' where Note is null");
                command.Transaction = _importTransaction;
                Database.InsertUpdateDelete(command);
            }
            finally
            {
                command.Dispose();
            }

            _importTransaction.Commit();
            Dispose();
        }

        public static void Dispose()
        {
            lines.Clear();
            _stringsLoaded = false;
            // After this, LoadImportStrings throws until Initialize runs again.
            Initialized = false;

            _importTransaction.Dispose();
        }

        internal static void ImportDone()
        {
            // Subscribers receive a new object as the sender, not the Import class.
            OnImportDone(new object(), new EventArgs());
        }

        static void OnImportDone(object sender, EventArgs e)
        {
            if (ImportDoneEvent != null) ImportDoneEvent(sender, e);
        }
    }
}
