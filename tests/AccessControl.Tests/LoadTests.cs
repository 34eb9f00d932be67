/*
 * Loads the same sample tables in two ways and checks that the grids end up identical. The two
 * ways are importing an .acg file through the Import button and calling the window's
 * UpdateAccessTable as a device reply would. Expected holds the Gui.Tables rendering: Tx rows,
 * users, one rights row per user, then the titles of both grids. Import answers the file dialog
 * through Gui.Dialogs, so it runs the window's own code path.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// Import of an .acg file and the listener's UpdateAccessTable decode the same four keys.
    /// </summary>
    public class LoadTests
    {
        public static readonly string Groups = "Lobby,Door," + string.Join(",", Enumerable.Range(3, 30).Select(i => "Group" + i));
        /// <summary>
        /// Tx keys hold the address bytes in reverse order in hex, so 0200007F is 127.0.0.2. Values
        /// are group masks, so 00000005 means groups 1 and 3.
        /// </summary>
        public const string TxList = "0200007F:00000005,0300007F:80000000";
        /// <summary>
        /// Fields are name, password, two masks, a privilege level and an optional E. Per Expected,
        /// admin's XXXXXXXX masks give Control everywhere, and level 9 gives Chief. Bob's masks 3
        /// and 4 give View on groups 1-2 and Control on group 3.
        /// </summary>
        public const string UserList = "admin:pw:XXXXXXXX:XXXXXXXX:9:E,bob:b1:00000003:00000004:1";
        public static readonly string Expected = "127.0.0.2:1,3 127.0.0.3:32\n"
            + "admin/pw/Chief/True/True bob/b1/Privileged User/False/False\n"
            + "admin:" + new string('C', 32) + " bob:VVC" + new string('D', 29) + "\n" + Groups + "\n" + Groups;

        internal static string Write(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".acg");
            File.WriteAllText(file, text);
            return file;
        }

        internal static void Import(AccessControl f, string file)
        {
            Gui.Dialogs(() => Gui.Get<Button>(f, "btnImport").PerformClick(), file);
        }

        internal static void ImportSample(AccessControl f)
        {
            // The fixed timestamp 2F000000 lets later tests send an older one and see it refused.
            Import(f, Write("ac_timestamp=2F000000\nac_txlist=" + TxList + "\nac_userlist=" + UserList + "\nac_grouplist=" + Groups + "\n"));
        }

        [Fact]
        public void ImportShowsEachTxAndUserOnce()
        {
            var f = Gui.Open();
            ImportSample(f);
            Assert.Equal(Expected, Gui.Tables(f));
            Gui.Get<TabControl>(f, "tabControl2").SelectedIndex = 1;
            Gui.Grid(f, "dgTxAccessTable").Refresh();
            Gui.Close(f);
        }

        [Fact]
        public void ImportKeepsTheFirstOfAnEntryAndDropsMisshapenOnes()
        {
            var f = Gui.Open();
            // The first ac_txlist line is not used, and 0200007F keeps only its first entry (mask
            // 3, groups 1 and 2). The second amy, the five-field user and ben's three-digit mask
            // are dropped. A two-name group list leaves the default titles.
            Import(f, Write("ac_txlist=0500007F:00000001\nac_timestamp=30000000\nac_txlist=0200007F:00000003,0200007F:00000004\n"
                + "ac_userlist=amy:p:XXXXXXXX:00000000:5,amy:q:00000000:00000000,ben:p:123:00000000,cat:p:00000000:00000001:1:E\nac_grouplist=A,B\n"));
            Assert.Equal("127.0.0.2:1,2", Gui.TxRows(f));
            Assert.Equal("amy/p/User/False/False cat/p/Privileged User/False/False", Gui.Users(f));
            Assert.Equal("amy:" + new string('V', 32) + " cat:C" + new string('D', 31), Gui.Rights(f));
            Assert.Equal(string.Join(",", Enumerable.Range(1, 32).Select(i => "Group" + i)), Gui.Titles(f));
            Gui.Close(f);
        }

        [Fact]
        public void UpdateAccessTableTakesOnlyANewerTimestamp()
        {
            var f = Gui.Open();
            string empty = Gui.Tables(f);
            // A message of empty lines leaves the tables unchanged.
            Gui.Call(f, "UpdateAccessTable", "127.0.0.2", "\n\n\n\n");
            Assert.Equal(empty, Gui.Tables(f));

            // The reply order is timestamp, groups, Tx list, then user list, unlike the file's key
            // order.
            Gui.Call(f, "UpdateAccessTable", "127.0.0.2", "2F000000\n" + Groups + "\n" + TxList + "\n" + UserList + "\n");
            Assert.Equal(Expected, Gui.Tables(f));

            // 2EFFFFFF is older than the loaded 2F000000, so this table from another address is
            // ignored.
            Gui.Call(f, "UpdateAccessTable", "127.0.0.3", "2EFFFFFF\n" + Groups + "\n0400007F:00000001\n\n");
            Assert.Equal(Expected, Gui.Tables(f));
            Gui.Close(f);
        }
    }
}
