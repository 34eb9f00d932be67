/*
 * Edits the three grids of a fresh window as a person would, through Gui.Click and Gui.Type, and
 * checks the rules the window keeps. These include trimmed, unique names and addresses, and the
 * privilege and rights cycles. They also cover a single admin, renumbering on delete, and group
 * titles shared by both access grids. It also checks the network-card choice at start, with its
 * saved setting and bound address, and that an export imports back unchanged.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace AccessControl.Tests
{
    /// <summary>
    /// Start, the three tabs as a person edits them, and export.
    /// </summary>
    public class TableTests
    {
        /// <summary>
        /// Gui.Rights renders 32 groups as all-Disabled and all-Control.
        /// </summary>
        static readonly string D = new string('D', 32), C = new string('C', 32);

        /// <summary>
        /// Runs the ip tool in the test's network namespace and waits for it to finish.
        /// </summary>
        static void Ip(string args)
        {
            Process.Start("ip", args).WaitForExit();
        }

        /// <summary>
        /// Deletion acts on the selected rows, so one cell in the wanted row is selected first.
        /// </summary>
        static void Delete(AccessControl f, DataGridView dg, int row, string button)
        {
            dg.ClearSelection();
            dg[1, row].Selected = true;
            Gui.Get<Button>(f, button).PerformClick();
        }

        [Fact]
        public void NicDialogListsBothAddressesAndTheChoiceIsSavedAndUsed()
        {
            var type = typeof(AccessControl).Assembly.GetType("AccessControl.Properties.Settings");
            var settings = (ApplicationSettingsBase)type.GetProperty("Default").GetValue(null);
            var items = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (NIC nic in Application.OpenForms.OfType<NIC>().ToList())
                {
                    var box = Gui.Get<ComboBox>(nic, "ComboBox1");
                    items.AddRange(box.Items.Cast<string>());
                    box.SelectedIndex = items.FindIndex(i => i.EndsWith("[10.77.0.2]"));
                    Gui.Get<Button>(nic, "OK_Button").PerformClick();
                }
            };
            // A second address on v0 gives the dialog two entries to choose from.
            Ip("addr add 10.77.0.2/24 dev v0");
            try
            {
                timer.Start();
                var f = Gui.Open();
                timer.Stop();
                Assert.Equal(new[] { "v0 [10.77.0.1]", "v0 [10.77.0.2]" }, items);
                // The title shows the chosen address.
                Assert.Equal("AccessControl v2.1.2 (10.77.0.2)", f.Text);
                // A new settings instance reads the saved value, showing that the choice was
                // persisted.
                Assert.Equal("10.77.0.2", ((ApplicationSettingsBase)System.Activator.CreateInstance(type, true))["LocalIP"]);
                // The listener binds to the chosen address on port 47777.
                Assert.Equal("10.77.0.2:47777", Gui.Get<UdpClient>(Gui.Get<NetUserAccessListener>(f, "udpAS"), "udpClient").Client.LocalEndPoint.ToString());
                Gui.Close(f);
            }
            finally
            {
                timer.Stop();
                // Clearing LocalIP and removing the address keeps later tests starting from a
                // single address.
                settings["LocalIP"] = "";
                settings.Save();
                Ip("addr del 10.77.0.2/24 dev v0");
            }
        }

        [Fact]
        public void UserListTrimsRefusesDuplicatesCyclesPrivilegeKeepsOneAdminAndDeletes()
        {
            var f = Gui.Open();
            var dg = Gui.Grid(f, "dgUserList");
            // The name is trimmed, then cut to 16 characters.
            Gui.Type(dg, 1, -1, "  averyveryverylongname ");
            Assert.Equal("averyveryverylon", dg[1, 0].Value);
            Gui.Type(dg, 1, -1, "bob");
            // A duplicate name is refused and its new cell is left empty.
            Assert.Equal("Username averyveryverylon exists", Gui.Dialogs(() => Gui.Type(dg, 1, -1, "averyveryverylon ")));
            Assert.Equal("", dg[1, 2].Value);

            var levels = new List<object>();
            // Each click on the privilege cell steps it, here from Privileged User to Chief.
            for (int i = 0; i < 2; i++)
            {
                Gui.Click(dg, 3, 1);
                levels.Add(dg[3, 1].Value);
            }
            // Column 5 is editable for a Chief; the next click, back to User, clears it and makes
            // it read-only.
            Assert.False(dg[5, 1].ReadOnly);
            Gui.Type(dg, 5, 1, true);
            Gui.Click(dg, 3, 1);
            Assert.Equal(new object[] { "Privileged User", "Chief", "User" }, levels.Concat(new[] { dg[3, 1].Value }));
            Assert.Equal(false, dg[5, 1].Value);
            Assert.True(dg[5, 1].ReadOnly);

            Gui.Click(dg, 4, 0);
            Gui.Type(dg, 4, 0, true);
            Gui.Click(dg, 4, 1);
            Gui.Type(dg, 4, 1, true);
            // Only one user may be admin, so checking bob's box clears the first user's.
            Assert.Equal(new object[] { false, true }, new[] { dg[4, 0].Value, dg[4, 1].Value });

            Delete(f, dg, 0, "btnDelete_UserList");
            // Deleting the first row renumbers the rest, so bob becomes 1.
            Assert.Equal(new object[] { 1, "bob", 2, "" }, new[] { dg[0, 0].Value, dg[1, 0].Value, dg[0, 1].Value, dg[1, 1].Value });

            LoadTests.ImportSample(f);
            // Import replaces the typed users and numbers the rows from 1.
            Assert.Equal("1", dg[0, 0].EditedFormattedValue);
            Delete(f, dg, 0, "btnDelete_UserList");
            LoadTests.ImportSample(f);
            // Importing the same file again after a delete still shows each user once.
            Assert.Equal(LoadTests.Expected.Split('\n')[1], Gui.Users(f));
            Gui.Close(f);
        }

        [Fact]
        public void TxTableRefusesDuplicatesTogglesGroupsRenamesTitlesAndDeletes()
        {
            var f = Gui.Open();
            Gui.Get<TabControl>(f, "tabControl2").SelectedIndex = 1;
            var dg = Gui.Grid(f, "dgTxAccessTable");
            Gui.Type(dg, 0, -1, " 10.0.0.5 ");
            // The trimmed address is kept, while the duplicate is refused and leaves an empty row,
            // which TxRows shows as ":".
            Assert.Equal("Tx 10.0.0.5 exists", Gui.Dialogs(() => Gui.Type(dg, 0, -1, "10.0.0.5")));
            Assert.Equal("10.0.0.5: :", Gui.TxRows(f));
            Delete(f, dg, 2, "btnDelete_TxAccessTable");

            Gui.Click(dg, 3, 1);
            Gui.Click(dg, 5, 1);
            // Each click on a group cell toggles it, so 3, 5, 3 leaves only group 5.
            Gui.Click(dg, 3, 1);
            Assert.Equal("10.0.0.5:5", Gui.TxRows(f));
            dg.Refresh();

            Gui.Click(dg, 2, 0);
            // While edited, a title cell shows the bare group name.
            Assert.Equal("Group2", dg[2, 0].Value);
            Gui.Type(dg, 2, 0, "Front, \"Main\" Door of the lobby");
            // Commas and quotes are stripped and the title is cut to 20 characters; the user grid
            // shows the same titles.
            Assert.Equal("Front Main Door of t", Gui.Titles(f).Split(',')[1]);
            Assert.Equal(Gui.Titles(f), Gui.Titles(f, "dgUserAccessTable"));

            Delete(f, dg, 0, "btnDelete_TxAccessTable");
            Delete(f, dg, 1, "btnDelete_TxAccessTable");
            Assert.Equal("", Gui.TxRows(f));
            // Titles survive deleting every Tx row.
            Assert.Equal("Front Main Door of t", Gui.Titles(f).Split(',')[1]);

            Gui.Type(dg, 0, -1, "10.0.0.6");
            LoadTests.ImportSample(f);
            Gui.Type(dg, 0, -1, "10.0.0.7");
            // Import drops rows typed before it, but rows typed after it are kept.
            Assert.Equal("127.0.0.2:1,3 127.0.0.3:32 10.0.0.7:", Gui.TxRows(f));
            Gui.Close(f);
        }

        [Fact]
        public void UserAccessTableFollowsTheUserListCyclesRightsAndLocksAdmins()
        {
            var f = Gui.Open();
            var users = Gui.Grid(f, "dgUserList");
            var dg = Gui.Grid(f, "dgUserAccessTable");
            var tabs = Gui.Get<TabControl>(f, "tabControl2");
            Gui.Type(users, 1, -1, "alice");
            Gui.Type(users, 1, -1, "bob");
            tabs.SelectedIndex = 2;
            // Each user gets a rights row, with every group Disabled to start.
            Assert.Equal("alice:" + D + " bob:" + D, Gui.Rights(f));
            var rights = new List<object>();
            for (int i = 0; i < 3; i++)
            {
                Gui.Click(dg, 1, 1);
                rights.Add(dg[1, 1].Value);
            }
            // Each click on a right cycles View, Control, Disabled.
            Assert.Equal(new object[] { "View", "Control", "Disabled" }, rights);

            tabs.SelectedIndex = 0;
            Gui.Type(users, 1, 0, "carol");
            Gui.Type(users, 4, 1, true);
            tabs.SelectedIndex = 2;
            // Renaming a user renames their row, and an admin gets Control on every group.
            Assert.Equal("carol:" + D + " bob:" + C, Gui.Rights(f));
            Gui.Click(dg, 1, 2);
            // An admin's right stays Control when clicked.
            Assert.Equal("Control", dg[1, 2].Value);

            Gui.Click(dg, 32, 0);
            Gui.Type(dg, 32, 0, "Roof,Top");
            // The comma is removed from the last title too.
            Assert.Equal("RoofTop", Gui.Titles(f).Split(',')[31]);
            Assert.Equal(Gui.Titles(f), Gui.Titles(f, "dgUserAccessTable"));

            tabs.SelectedIndex = 0;
            Delete(f, users, 0, "btnDelete_UserList");
            tabs.SelectedIndex = 2;
            // Deleting a user drops their rights row.
            Assert.Equal("bob:" + C, Gui.Rights(f));
            Gui.Close(f);
        }

        [Fact]
        public void ExportWritesTheDeviceFormatAndImportsBack()
        {
            var f = Gui.Open();
            LoadTests.ImportSample(f);
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".acg");
            Gui.Dialogs(() => Gui.Get<Button>(f, "btnExport").PerformClick(), file);
            var lines = File.ReadAllLines(file);
            // The first line is a fresh timestamp, and the next three keep the imported lists
            // exactly as imported.
            Assert.Matches("^ac_timestamp=[0-9A-F]{8}$", lines[0]);
            Assert.Equal(new[] { "ac_txlist=" + LoadTests.TxList, "ac_userlist=" + LoadTests.UserList, "ac_grouplist=" + LoadTests.Groups }, lines.Skip(1).Take(3));
            Gui.Close(f);

            var g = Gui.Open();
            LoadTests.Import(g, file);
            // A new window importing the exported file shows the same tables.
            Assert.Equal(LoadTests.Expected, Gui.Tables(g));
            Gui.Close(g);
        }
    }
}
