using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SollaVan.Business;
using SollaVan.UI;

namespace SollaVan.Tests
{
    /// <summary>
    /// The program's start as Splash runs it, once per test run, on the copy of the program's folder
    /// that run-tests.sh makes. Every test that needs the database calls Start first.
    /// </summary>
    internal static class App
    {
        private static bool started;

        internal static void Start()
        {
            if (started)
            {
                return;
            }
            Translator.ResMgr = new ResourceManager("SollaVan.Resources.LStrings", typeof(Splash).Assembly);
            Services.LoadDeviceData();
            Services.LoadSettings();
            Services.CacheDataSourceConnection();
            Services.UpdateDatabase();
            Import.Initialize();
            started = true;
        }

        internal static object Scalar(string sql)
        {
            return Data.Database.ReadSingleValue(new System.Data.SqlServerCe.SqlCeCommand(sql));
        }

        internal static void Execute(string sql)
        {
            Data.Database.InsertUpdateDelete(new System.Data.SqlServerCe.SqlCeCommand(sql));
        }

        /// <summary>The register as Splash opens it, with the database number already given.</summary>
        internal static FormReestr OpenReestr()
        {
            FormReestr reestr = null;
            int noBase = GlobalCache.I.NoBase;
            GlobalCache.I.NoBase = 1;
            try
            {
                NeedRefresh.ResetFlags();
                Ui.Run(() =>
                {
                    reestr = new FormReestr();
                    reestr.Show();
                });
            }
            finally
            {
                GlobalCache.I.NoBase = noBase;
            }
            return reestr;
        }

        internal static void CloseReestr(FormReestr reestr)
        {
            if (reestr != null)
            {
                Ui.Answer(() => reestr.Close(), Ui.Reply(DialogResult.Yes));
            }
            GlobalCache.I.customerPoint = new CustomerPointId();
        }
    }

    /// <summary>
    /// Runs the program's forms on one UI thread, and answers the modal dialogs they open the way a
    /// user would: each step gets the next dialog (a form of the program or a message box) and
    /// closes it.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() => { foreach (Action action in queue.GetConsumingEnumerable()) action(); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        internal static void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.WaitOne(120000))
                {
                    throw new TimeoutException("the UI thread did not finish");
                }
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Runs action on the UI thread; the dialogs it opens are handed to steps in order. Returns
        /// the texts of the message boxes that were shown. A dialog with no step left is cancelled.
        /// </summary>
        internal static List<string> Answer(Action action, params Action<Form>[] steps)
        {
            List<string> messages = new List<string>();
            Run(() =>
            {
                Queue<Action<Form>> left = new Queue<Action<Form>>(steps);
                HashSet<Form> seen = new HashSet<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 150;
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !seen.Contains(f));
                    if (dialog == null)
                    {
                        return;
                    }
                    seen.Add(dialog);
                    string text = MessageText(dialog);
                    if (text != null)
                    {
                        messages.Add(text);
                    }
                    if (left.Count > 0)
                    {
                        left.Dequeue()(dialog);
                    }
                    else
                    {
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                try
                {
                    action();
                }
                finally
                {
                    timer.Dispose();
                }
            });
            return messages;
        }

        /// <summary>A step that closes the dialog with the given answer.</summary>
        internal static Action<Form> Reply(DialogResult result)
        {
            return f => f.DialogResult = result;
        }

        /// <summary>The text of a message box, or null for another form.</summary>
        internal static string MessageText(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field == null ? null : (string)field.GetValue(form);
        }

        /// <summary>A control or component that a form keeps in a private field.</summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>A tap on a row of a grid (or below its rows), as the stylus gives it: the mouse goes down and up in its first column.</summary>
        internal static void Tap(DataGrid grid, int row)
        {
            System.Drawing.Rectangle cell = grid.GetCellBounds(0, 0);
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + row * cell.Height + 2, 0);
            try
            {
                foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
                {
                    typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });
                }
            }
            catch (TargetInvocationException error)
            {
                ExceptionDispatchInfo.Capture(error.InnerException).Throw();
            }
        }

        /// <summary>Calls a private handler of a form, as the control it is wired to would.</summary>
        internal static void Click(object owner, string handler)
        {
            try
            {
                owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(owner, new object[] { owner, EventArgs.Empty });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
