/*
 * Runs the main window against device processes started through Device, each answering on its own
 * loopback address. The tests check what the window lists, loads and writes. Discover waits until
 * the server list shows every wanted entry. Select, Menu and Write then pick an entry by address
 * and press a context-menu item or the Write button, while Gui.Dialogs collects the message boxes.
 * Each device's state files show what it received, such as its stored lists and an events log.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// Discovery, load, write, slave and add, against stand-in transmitters.
    /// </summary>
    public class NetworkTests
    {
        static ListBox List(AccessControl f)
        {
            return Gui.Get<ListBox>(f, "lbAccessServer");
        }

        static AccessControl Discover(params string[] items)
        {
            var f = Gui.Open();
            // On failure the message lists what did appear, showing which device was missed.
            Assert.True(Gui.Pump(() => items.All(i => List(f).Items.Contains(i))), string.Join(",", List(f).Items.Cast<object>()));
            return f;
        }

        static void Select(AccessControl f, string ip)
        {
            // Only the first word is matched, and by its end, so an address with a prefix before
            // it still matches.
            List(f).SelectedItem = List(f).Items.Cast<string>().First(i => i.Split(' ')[0].EndsWith(ip));
        }

        static string Menu(AccessControl f, string ip, string item)
        {
            Select(f, ip);
            var menu = Gui.Get<ContextMenuStrip>(f, "listboxContextMenu");
            // Opening is raised as a right click would raise it, before an item is clicked.
            Gui.Call(menu, "OnOpening", new CancelEventArgs());
            return Gui.Dialogs(() => menu.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick());
        }

        static string Write(AccessControl f, string ip)
        {
            Select(f, ip);
            return Gui.Dialogs(() => Gui.Get<Button>(f, "btnWriteToAS").PerformClick());
        }

        [Fact]
        public void DiscoveryListsTheDeviceAndNamesItsTxRow()
        {
            var f = Gui.Open();
            LoadTests.Import(f, LoadTests.Write("ac_timestamp=1\nac_txlist=0200007F:00000001\n"));
            using (new Device("127.0.0.2", "TX-1", "n"))
            {
                Assert.True(Gui.Pump(() => List(f).Items.Contains("127.0.0.2 TX-1")));
                // The first cell holds the address and the device name on two lines.
                Assert.True(Gui.Pump(() => "127.0.0.2\nTX-1".Equals(Gui.Grid(f, "dgTxAccessTable")[0, 1].Value)));
            }
            Gui.Close(f);
        }

        [Fact]
        public void AccessServerTablesLoadAtStart()
        {
            // Role y starts the device as an access server already holding the sample tables, so
            // the window loads them at start with no import.
            using (new Device("127.0.0.2", "TX-1", "y", "ac_timestamp", "2F000000", "ac_grouplist", LoadTests.Groups, "ac_txlist", LoadTests.TxList, "ac_userlist", LoadTests.UserList))
            {
                var f = Gui.Open();
                Assert.True(Gui.Pump(() => Gui.Tables(f) == LoadTests.Expected), Gui.Tables(f));
                Gui.Close(f);
            }
        }

        [Fact]
        public void WriteStoresTheTablesOnTheMasterAndReadAndRefreshLoadThemBack()
        {
            using (var tx1 = new Device("127.0.0.2", "TX-1", "n"))
            using (var tx2 = new Device("127.0.0.3", "TX-2", "n"))
            {
                var f = Discover("127.0.0.2 TX-1");
                LoadTests.ImportSample(f);
                // The written-to device becomes master, shown as (M) in the report.
                Assert.Equal("Settings Saved To (M)127.0.0.2", Write(f, "127.0.0.2"));
                Assert.Equal(LoadTests.TxList, tx1["ac_txlist"]);
                Assert.Equal(LoadTests.UserList, tx1["ac_userlist"]);
                Assert.Equal(LoadTests.Groups, tx1["ac_grouplist"]);
                // The stored timestamp is newer than the imported 2F000000, so a write stamps a
                // fresh one.
                Assert.True(Convert.ToUInt64(tx1["ac_timestamp"], 16) > 0x2F000000);
                // The master is set as access server, then told to update its access table.
                Assert.Equal("e_access_server:y\ne_update_access\n", tx1["events"]);
                // A device that is not a server is asked to query privileges again.
                Assert.True(Gui.Pump(() => tx2["events"] == "u_query_privilege\n"));

                Gui.Get<Button>(f, "btnReadFromAS").PerformClick();
                // Read empties the Tx rows at once, and they refill when the master answers.
                Assert.Equal("", Gui.TxRows(f));
                Assert.True(Gui.Pump(() => Gui.Tables(f) == LoadTests.Expected), Gui.Tables(f));
                Gui.Get<Button>(f, "btnRefresh").PerformClick();
                // Refresh behaves like Read: it empties the rows, then reloads them from the
                // master.
                Assert.Equal("", Gui.TxRows(f));
                Assert.True(Gui.Pump(() => Gui.Tables(f) == LoadTests.Expected), Gui.Tables(f));
                Gui.Close(f);
            }
        }

        [Fact]
        public void WriteAsksForAServerAndReportsASilentMaster()
        {
            using (var tx1 = new Device("127.0.0.2", "TX-1", "n"))
            {
                var f = Discover("127.0.0.2 TX-1");
                // With no server selected, Write shows only this message and sends nothing.
                Assert.Equal("Please specify an Access Server", Gui.Dialogs(() => Gui.Get<Button>(f, "btnWriteToAS").PerformClick()));
                LoadTests.Import(f, LoadTests.Write("ac_timestamp=1\nac_txlist=0900000A:00000001\n"));
                // A paused device keeps its socket but never answers, so the write times out.
                tx1.Pause();
                Assert.Equal("(M)127.0.0.2 Saving settings timed out!" + Environment.NewLine, Write(f, "127.0.0.2"));
                tx1.Dispose();
                // A killed device gives the same timeout report.
                Assert.Equal("(M)127.0.0.2 Saving settings timed out!" + Environment.NewLine, Write(f, "127.0.0.2"));
                Gui.Close(f);
            }
        }

        [Fact]
        public void SlaveIsSetWrittenUnsetAndReportedWhenSilent()
        {
            using (var tx1 = new Device("127.0.0.2", "TX-1", "n"))
            using (var tx2 = new Device("127.0.0.3", "TX-2", "n"))
            {
                var f = Discover("127.0.0.2 TX-1", "127.0.0.3 TX-2");
                LoadTests.ImportSample(f);
                string nl = Environment.NewLine;
                // Set as Slave sends the device the event e_access_server:s.
                Menu(f, "127.0.0.3", "Set as Slave");
                Assert.True(Gui.Pump(() => tx2["events"] == "e_access_server:s\n"));

                // A slave gets the same tables and the same timestamp as the master.
                Assert.Equal("Settings Saved To (M)127.0.0.2/(S)127.0.0.3" + nl + nl, Write(f, "127.0.0.2"));
                Assert.Equal(LoadTests.UserList, tx2["ac_userlist"]);
                Assert.Equal(tx1["ac_timestamp"], tx2["ac_timestamp"]);

                Menu(f, "127.0.0.3", "Unset as Slave");
                Assert.True(Gui.Pump(() => tx2["events"].EndsWith("e_access_server:n\n")));

                Menu(f, "127.0.0.3", "Set as Slave");
                Assert.True(Gui.Pump(() => tx2["events"].EndsWith("e_access_server:s\n")));
                tx2.Pause();
                // A silent slave fails on its own, while the master's save is still reported.
                Assert.Equal("Settings Saved To (M)127.0.0.2" + nl + nl + "(S)127.0.0.3 Saving settings timed out!" + nl, Write(f, "127.0.0.2"));
                Gui.Close(f);
            }
        }

        [Fact]
        public void AddToTxAccessTableAndAddAllAddEachTxOnce()
        {
            using (new Device("127.0.0.2", "TX-1", "n"))
            using (new Device("127.0.0.3", "TX-2", "n"))
            {
                var f = Discover("127.0.0.2 TX-1", "127.0.0.3 TX-2");
                Menu(f, "127.0.0.2", "Add to TX Access Table");
                Assert.Equal("127.0.0.2:", Gui.TxRows(f));
                // A second add of the same address is refused with a message.
                Assert.Equal("Tx 127.0.0.2 exists", Menu(f, "127.0.0.2", "Add to TX Access Table"));
                Gui.Get<Button>(f, "btnAddAll").PerformClick();
                // Add All adds only the Tx that is not yet in the table.
                Assert.Equal("127.0.0.2: 127.0.0.3:", Gui.TxRows(f));
                Gui.Close(f);
            }
        }
    }
}
