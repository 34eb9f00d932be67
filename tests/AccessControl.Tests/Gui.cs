using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccessControl.Tests
{
    /// <summary>
    /// Drives the program's own form: private members by reflection, the message loop by DoEvents,
    /// and Mono's message boxes and file dialogs from a WinForms timer.
    /// </summary>
    static class Gui
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, All).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            try
            {
                return o.GetType().GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static bool Pump(Func<bool> until, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!until() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>
        /// Shows a new main window and waits until its Load has run.
        /// </summary>
        public static AccessControl Open()
        {
            var form = new AccessControl();
            form.Show();
            Assert.True(Pump(() => form.Text.Contains("(")));
            return form;
        }

        /// <summary>
        /// Hides a window and connects its listener's socket to a peer that never sends, so that
        /// only the next window's listener receives on the shared port; should the listener rebuild
        /// its socket (as it does when the runner aborts its thread), it takes a free one.
        /// </summary>
        public static void Close(AccessControl f)
        {
            var listener = Get<NetUserAccessListener>(f, "udpAS");
            Get<UdpClient>(listener, "udpClient").Client.Connect(new IPEndPoint(IPAddress.Loopback, 9));
            listener.LocalIP = "127.0.0.1";
            listener.Port = 0;
            f.Hide();
        }

        public static DataGridView Grid(AccessControl f, string name)
        {
            return Get<DataGridView>(f, name);
        }

        /// <summary>
        /// Runs the action while a timer answers each dialog it shows: a message box is read and
        /// closed, a file dialog gets the next file name and its Open or Save button. Returns the
        /// messages, one a line.
        /// </summary>
        public static string Dialogs(Action action, params string[] files)
        {
            var messages = new List<string>();
            var next = new Queue<string>(files);
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(d => d.Modal).ToList())
                {
                    if (dialog.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add(Get<string>(dialog, "msgbox_text"));
                        dialog.Close();
                    }
                    else if (next.Count > 0)
                    {
                        dialog.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = next.Dequeue();
                        dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                Pump(() => false, 300);
            }
            finally
            {
                timer.Stop();
            }
            return string.Join("\n", messages);
        }

        /// <summary>
        /// Clicks a cell as Mono's grid handles a mouse press on it: the cell becomes current, then
        /// CellClick is raised.
        /// </summary>
        public static void Click(DataGridView dg, int col, int row)
        {
            Call(dg, "SetCurrentCellAddressCore", col, row, false, true, true);
            Call(dg, "OnCellClick", new DataGridViewCellEventArgs(col, row));
        }

        /// <summary>
        /// Clicks a cell and types into it through the grid's own editing: the edit begins, the
        /// editing control (or a check box) takes the value, and the edit ends; row -1 is the new
        /// row.
        /// </summary>
        public static void Type(DataGridView dg, int col, int row, object value)
        {
            row = row < 0 ? dg.NewRowIndex : row;
            Click(dg, col, row);
            dg.BeginEdit(true);
            if (dg.EditingControl != null)
            {
                dg.EditingControl.Text = value.ToString();
            }
            else
            {
                ((IDataGridViewEditingCell)dg.CurrentCell).EditingCellFormattedValue = value;
            }
            dg.EndEdit();
            Application.DoEvents();
        }

        /// <summary>
        /// "ip:groups" for each Tx row (the device name left out), groups being the image cells.
        /// Mono's cell indexer inserts rather than replaces, so a row may hold more cells than the
        /// grid has columns.
        /// </summary>
        public static string TxRows(AccessControl f)
        {
            var dg = Grid(f, "dgTxAccessTable");
            return string.Join(" ", dg.Rows.Cast<DataGridViewRow>().Skip(1).Where(r => r.Cells[0].Value != null).Select(r =>
                r.Cells[0].Value.ToString().Split('\n')[0] + ":" + string.Join(",", r.Cells.Cast<DataGridViewCell>().Take(33).Where(c => c is DataGridViewImageCell).Select(c => c.ColumnIndex))));
        }

        /// <summary>
        /// "name/password/privilege/admin/exclusive" for each user.
        /// </summary>
        public static string Users(AccessControl f)
        {
            var dg = Grid(f, "dgUserList");
            return string.Join(" ", dg.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r =>
                string.Join("/", r.Cells.Cast<DataGridViewCell>().Skip(1).Take(5).Select(c => c.Value))));
        }

        /// <summary>
        /// "name:" and one letter a group for each user access row (D, V, C, or - for none).
        /// </summary>
        public static string Rights(AccessControl f)
        {
            var dg = Grid(f, "dgUserAccessTable");
            return string.Join(" ", dg.Rows.Cast<DataGridViewRow>().Skip(1).Select(r =>
                r.Cells[0].Value + ":" + string.Concat(r.Cells.Cast<DataGridViewCell>().Skip(1).Take(32).Select(c => c.Tag == null ? "-" : c.Tag.ToString().Substring(0, 1)))));
        }

        public static string Titles(AccessControl f, string grid = "dgTxAccessTable")
        {
            var dg = Grid(f, grid);
            return string.Join(",", Enumerable.Range(1, 32).Select(i => dg[i, 0].Value.ToString().Split('\n')[1]));
        }

        public static string Tables(AccessControl f)
        {
            return TxRows(f) + "\n" + Users(f) + "\n" + Rights(f) + "\n" + Titles(f) + "\n" + Titles(f, "dgUserAccessTable");
        }
    }
}
