/*
 * Lets an operator choose a master and a slave access server among discovered transmitters, edit a
 * user list, a per-transmitter group table and a per-user group access table, and send them to the
 * devices or to an .acg file. A NetUserAccessListener started on load reports transmitters through
 * UpdateDeviceList and stored tables through UpdateAccessTable. LoadAccessLines turns those
 * tables, or an imported file, into grid rows through AddTxAccessTableEntry, AddUserListEntry and
 * UpdateGroupTitle. Writing encodes the grids into astparam console commands, with the timestamp
 * sent last. Row 0 of both access grids holds group titles, and most loops skip it and the grids'
 * trailing new row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BeaconLibEx;

namespace AccessControl
{
    public partial class AccessControl : Form
    {
        /// <summary>
        /// UpdateDeviceList holds this around every read of the shared BeaconLibEx.AV950.slTxList.
        /// Because it is public and static, other code can wait on the same lock.
        /// </summary>
        public static Mutex mxMutex = new Mutex();

        /// <summary>
        /// The number of groups. It is also the number of access-grid columns after column 0 and
        /// the bit width of each hex mask: 32 bits, or 8 hex digits.
        /// </summary>
        private const int NUM_GROUPS = 32;
        /// <summary>
        /// Privilege names indexed by level 0 to 2. The Privilege cell of the user list keeps the
        /// level in its Tag and this name in its Value.
        /// </summary>
        private readonly string[] strPrivilegeList = new string[] { 
            "User", 
            "Privileged User", 
            "Chief" };
        /// <summary>
        /// Address of the master access server, or empty when there is none. Write sets it, and
        /// Refresh clears it, as does making the master the slave.
        /// </summary>
        private string AccessServerIP = string.Empty;
        /// <summary>
        /// Address of the slave access server, or empty when there is none. It is set and cleared
        /// only through the list box context menu and Refresh.
        /// </summary>
        private string AccessSlaveIP = string.Empty;
        /// <summary>
        /// Hex timestamp of the tables now shown, and 0 after a clear. UpdateAccessTable loads a
        /// device's tables only when their stamp is greater. After a write this holds the written
        /// stamp, so a device answering with those same tables does not reload them over the grids.
        /// </summary>
        private ulong UI_AccessStamp;
        /// <summary>
        /// Set when the master does not acknowledge a command during a write. Later commands of
        /// that write then skip the master. btnWriteToAS_Click resets both flags first, but the
        /// save methods run alone keep the flags of the last write.
        /// </summary>
        private bool bMasterTimeout;
        /// <summary>
        /// The same flag for the slave.
        /// </summary>
        private bool bSlaveTimeout;
        private ToolTip toolTip = new ToolTip();

        private NetUserAccessListener udpAS;

        /// <summary>
        /// Transmitter addresses already listed in the list box, so each is listed once. Add all
        /// also reads from it. InitMatrix does not clear it, so the list box survives a refresh.
        /// </summary>
        HashSet<string> hlbTxList = new HashSet<string>();
        /// <summary>
        /// Transmitter addresses placed in the TX grid by loading or the context menu.
        /// LoadAccessLines skips any address already in it.
        /// </summary>
        HashSet<string> hdgTxList = new HashSet<string>();
        /// <summary>
        /// Usernames already loaded. LoadAccessLines skips a second entry with the same name.
        /// </summary>
        HashSet<string> hdgUserList = new HashSet<string>();
        /// <summary>
        /// Transmitter addresses whose TX grid row already shows the device name under the address.
        /// </summary>
        HashSet<string> hdgTxName = new HashSet<string>();

        public AccessControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the first IPv4 address in the list that the DNS lookup of the host name returns,
        /// and throws when there is none.
        /// </summary>
        public string GetLocalIPAddress()
        {
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }

        /// <summary>
        /// Wraps a value in single quotes for a shell command line, replacing each inner quote with
        /// close quote, escaped quote, reopen. For example, ab'c becomes 'ab'\''c'. The user list
        /// and the group titles go through this, so spaces in them stay inside one argument.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        private void AccessControl_Load(object sender, EventArgs e)
        {
            string[] fileArray = new string[]
            {
                "user_access_table.txt",
                "tx_access_table.txt"
            };

            // Both text files are deleted from the working folder at every start, if present.
            foreach (string a in fileArray)
            {
                if (File.Exists(a))
                {
                    File.Delete(a);
                }
            }

            // count covers every non-loopback IPv4 address on all interfaces. localIP keeps the
            // saved choice, or else the first such address found.
            int count = 0;
            string localIP = Properties.Settings.Default.LocalIP;

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties ip = ni.GetIPProperties();

                if (ip.UnicastAddresses.Count > 0)
                {
                    foreach (UnicastIPAddressInformation ipInfo in ip.UnicastAddresses)
                    {
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork && !ipInfo.Address.GetString("127.0.0.1").Equals("127.0.0.1"))
                        {
                            if (string.IsNullOrEmpty(localIP))
                            {
                                localIP = ipInfo.Address.ToString();
                            }

                            count++;
                        }
                    }
                }
            }

            // The NIC dialog opens when no address is known or when more than one exists, even if
            // one was saved, with the current choice preset. OK stores the pick in the settings.
            // Cancel closes the form before the listener is created.
            if (string.IsNullOrEmpty(localIP) || count > 1)
            {
                NIC selectnic = new NIC();
                selectnic.selected_ip = localIP;

                if (selectnic.ShowDialog(this) == DialogResult.OK)
                {
                    localIP = selectnic.selected_ip;
                    Properties.Settings.Default.LocalIP = localIP;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    Close();
                    return;
                }
            }

            // Resize lays out the grids before the first show. InitMatrix builds the columns and
            // title rows that the listener callbacks later write into.
            AccessControl_Resize(sender, null);
            InitMatrix();

            // The listener binds to the chosen address on port 47777. In this form its results
            // reach the grids only through these two callbacks, which run their work on the UI
            // thread through Invoke.
            udpAS = new NetUserAccessListener(localIP, 47777);
            udpAS.UpdateAccessTable = UpdateAccessTable;
            udpAS.UpdateDeviceList = UpdateDeviceList;
            udpAS.Start();

            // Setting the minimum size here, after the first layout, keeps the resize offsets from
            // going negative on a tiny window.
            this.MinimumSize = new Size(1000, 400);
            Text = Text + " (" + localIP + ")";
        }

        /// <summary>
        /// Items are rebuilt at every opening, so they match the current slave for the selected
        /// entry. Entries read "ip name", and the master or slave entry carries a three-character
        /// "(M)" or "(S)" prefix, which Substring(3) removes. Only one of Set and Unset is offered.
        /// </summary>
        private void listboxContextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (lbAccessServer.SelectedIndex == -1)
            {
                return;
            }

            string[] selectedIPBuffer = lbAccessServer.SelectedItem.GetString("").Split(new[] { ' ' });
            string selectedIP;

            if (selectedIPBuffer[0].StartsWith("("))
            {
                selectedIP = selectedIPBuffer[0].Substring(3);
            }
            else
            {
                selectedIP = selectedIPBuffer[0];
            }

            ToolStripMenuItem menuItem = null;
            listboxContextMenu.Items.Clear();

            if (selectedIP != AccessSlaveIP)
            {
                menuItem = new ToolStripMenuItem("Set as Slave");
                menuItem.Tag = sender;
                menuItem.Click += SetAsSlave_Click;
                listboxContextMenu.Items.Add(menuItem);
            }

            if (selectedIP == AccessSlaveIP)
            {
                menuItem = new ToolStripMenuItem("Unset as Slave");
                menuItem.Tag = sender;
                menuItem.Click += UnsetAsSlave_Click;
                listboxContextMenu.Items.Add(menuItem);
            }

            menuItem = new ToolStripMenuItem("Add to TX Access Table");
            menuItem.Tag = sender;
            menuItem.Click += AddtoTXAccess_Click;
            listboxContextMenu.Items.Add(menuItem);
        }

        /// <summary>
        /// Each role change is a console event sent to port 48689: e_access_server:n drops a
        /// device's role, :s makes it slave, and :y makes it master. If the picked device is the
        /// master, it is demoted and the master cleared first, so one device never holds both
        /// roles.
        /// </summary>
        private void SetAsSlave_Click(object sender, EventArgs e)
        {
            if (lbAccessServer.SelectedIndex == -1)
            {
                return;
            }

            string[] selectedIPBuffer = lbAccessServer.SelectedItem.GetString("").Split(new[] { ' ' });
            string selectedIP;

            if (selectedIPBuffer[0].StartsWith("("))
            {
                selectedIP = selectedIPBuffer[0].Substring(3);
            }
            else
            {
                selectedIP = selectedIPBuffer[0];
            }

            var buffer = udpAS.FormatConsoleCommand("ast_send_event -1 e_access_server:n", false);

            if (selectedIP == AccessServerIP)
            {
                udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(AccessServerIP), 48689), buffer);
                AccessServerIP = string.Empty;
            }

            // The previous slave, if any, is demoted before the new one is told, so at most one
            // device was last told :s.
            if (selectedIP != AccessSlaveIP)
            {
                if (!string.IsNullOrEmpty(AccessSlaveIP))
                {
                    udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(AccessSlaveIP), 48689), buffer);
                }

                AccessSlaveIP = selectedIP;
                var buffer1 = udpAS.FormatConsoleCommand("ast_send_event -1 e_access_server:s", false);
                udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(AccessSlaveIP), 48689), buffer1);
            }

            // Both prefixes are redrawn, since the master and the slave may both have changed.
            UpdateAccessServerIP(1 | 2);
        }

        /// <summary>
        /// Sends the demote event only when the selected device really is the slave. The master is
        /// left untouched.
        /// </summary>
        private void UnsetAsSlave_Click(object sender, EventArgs e)
        {
            if (lbAccessServer.SelectedIndex == -1)
            {
                return;
            }

            string[] selectedIPBuffer = lbAccessServer.SelectedItem.GetString("").Split(new[] { ' ' });
            string selectedIP;

            if (selectedIPBuffer[0].StartsWith("("))
            {
                selectedIP = selectedIPBuffer[0].Substring(3);
            }
            else
            {
                selectedIP = selectedIPBuffer[0];
            }

            var buffer = udpAS.FormatConsoleCommand("ast_send_event -1 e_access_server:n", false);

            if (selectedIP == AccessSlaveIP)
            {
                udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(AccessSlaveIP), 48689), buffer);
                AccessSlaveIP = string.Empty;
            }

            UpdateAccessServerIP(1 | 2);
        }

        /// <summary>
        /// Appends the selected transmitter to the TX grid with no group checked, unless its
        /// address is already there.
        /// </summary>
        private void AddtoTXAccess_Click(object sender, EventArgs eventArgs)
        {
            if (lbAccessServer.SelectedIndex == -1)
            {
                return;
            }

            string[] selectedIPBuffer = lbAccessServer.SelectedItem.GetString("").Split(new[] { ' ' });
            string selectedIP;
            bool found = false;

            if (selectedIPBuffer[0].StartsWith("("))
            {
                selectedIP = selectedIPBuffer[0].Substring(3);
            }
            else
            {
                selectedIP = selectedIPBuffer[0];
            }

            // The scan covers rows 1 to Count-2, because row 0 holds the group titles and the last
            // row is the grid's new row. A cell may read "ip\nname", so only its first line is
            // compared.
            for (int i = 1; i < dgTxAccessTable.Rows.Count - 1; i++)
            {
                if (dgTxAccessTable[0, i].Value != null)
                {
                    if (dgTxAccessTable[0, i].Value.GetString("").Split(new[] { '\n', '\r' })[0] == selectedIP)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (found)
            {
                MessageBox.Show(string.Format("Tx {0} exists", selectedIP));
            }
            else
            {
                // The address is recorded in hdgTxList so a later load from a device does not add
                // it a second time. The empty part after the colon means no groups.
                hdgTxList.Add(selectedIP);
                AddTxAccessTableEntry(selectedIP + ":");
            }
        }

        /// <summary>
        /// Invoke lets this run from any thread; on the UI thread it runs at once. The TX grid is
        /// rebuilt before the user access grid, because the latter copies its title row from the TX
        /// grid. The list box and hlbTxList are kept.
        /// </summary>
        private void InitMatrix()
        {
            this.Invoke(new MethodInvoker(() =>
            {
                UI_AccessStamp = 0;

                hdgTxName.Clear();
                hdgTxList.Clear();
                hdgUserList.Clear();

                InitDGUserList();
                InitDGTxAccessTable();
                InitDGUserAccessTable();
            }));
        }

        private void InitDGUserList()
        {
            // Under Mono a current cell still in edit mode outlives Clear as a cell of a removed
            // row, and the next Clear throws on it, so the edit is dropped first.
            dgUserList.CancelEdit();
            dgUserList.Rows.Clear();
        }

        private void InitDGTxAccessTable()
        {
            // Under Mono a new row that the current cell is on counts as being edited, and while
            // so it gets no new row when the columns are rebuilt, so the edit is dropped first.
            dgTxAccessTable.CancelEdit();
            InitDGAccessTable(dgTxAccessTable);
        }

        private void InitDGUserAccessTable()
        {
            InitDGAccessTable(dgUserAccessTable);
        }

        /// <summary>
        /// Gives a grid 33 read-only columns, where column 0 holds the address or username and
        /// columns 1 to 32 hold the groups. Cells are toggled by the click handlers rather than
        /// edited.
        /// </summary>
        private void InitDGAccessTable(DataGridView dg)
        {
            dg.Columns.Clear();
            int numColumns = NUM_GROUPS + 1;

            for (int i = 0; i <numColumns; i++)
            {
                var column = new DataGridViewTextBoxColumn();
                if (i == 0)
                {
                    if (dg == dgTxAccessTable)
                    {
                        column.Width = 180;
                    }
                    else
                    {
                        column.Width = 160;
                    }
                }
                else
                {
                    column.Width = 100;
                }

                column.ReadOnly = true;
                column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                dg.Columns.Add(column);
            }

            // Rows.Add places this row before the TX grid's new row, so the title row is always
            // index 0.
            DataGridViewRow row = new DataGridViewRow();
            row.Height = dg.RowTemplate.Height;
            int index = dg.Rows.Add(row);

            // The user access grid copies the TX grid's titles, so the TX grid must already be
            // built. The TX grid gets default titles "n\nGroupn"; for example, column 5 reads
            // "5\nGroup5".
            if (dg == dgUserAccessTable)
            {
                //Sync Tx Name
                for (int i = 1; i < NUM_GROUPS + 1; i++)
                {
                    dg[i, index].Value = dgTxAccessTable[i, index].Value;
                }
            }
            else
            {
                for (int i = 1; i < NUM_GROUPS + 1; i++)
                {
                    dg[i, index].Value = string.Format("{0}\nGroup{0}", i);
                }
            }

            // Freezing row 0 and column 0 keeps the titles and names in view while scrolling 32
            // group columns.
            dg.Rows[0].Frozen = dg.Columns[0].Frozen = true;
        }

        private void LoadAccessServers()
        {
        }

        /// <summary>
        /// Takes a comma-separated list of group names and ignores any list that does not hold
        /// exactly 32. For example, "A,B,..." gives column 1 the title "1\nA". The same titles go
        /// to both access grids.
        /// </summary>
        private void UpdateGroupTitle(string ac_grouplist)
        {
            string[] glist = ac_grouplist.Split(',');

            if (glist.Length != NUM_GROUPS)
            {
                return;
            }

            var dg = dgTxAccessTable;
            dg.Invoke(new MethodInvoker(() => {
                for (int i = 1; i < NUM_GROUPS + 1; i++)
                {
                    dg[i, 0].Value = i + "\n" + glist[i - 1];
                }
            }));

            dg = dgUserAccessTable;
            dg.Invoke(new MethodInvoker(() => {
                for (int i = 1; i < NUM_GROUPS + 1; i++)
                {
                    dg[i, 0].Value = i + "\n" + glist[i - 1];
                }
            }));
        }

        /// <summary>
        /// Takes an entry "ip:1,3", an address followed by 1-based group numbers. An entry without
        /// exactly one colon is dropped, and empty group numbers are skipped.
        /// </summary>
        private void AddTxAccessTableEntry(string entry)
        {
            string[] entryBuffer = entry.Split(':');

            if (entryBuffer.Length != 2)
            {
                return;
            }

            var txIP = entryBuffer[0];
            var groupString = entryBuffer[1];
            string[] list = groupString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            dgTxAccessTable.Invoke(new MethodInvoker(() =>
            {
                int index = -1;

                // A row is appended unless the last data row (RowCount-2, just before the new row)
                // already holds this address; in that case the scan finds it. Duplicates elsewhere
                // in the grid are not checked here. Callers check them first, by scanning the grid
                // or through hdgTxList.
                if (dgTxAccessTable.RowCount >= 1 && txIP != dgTxAccessTable[0, dgTxAccessTable.RowCount - 2].Value.GetString("").Split(new[] { '\n', '\r' })[0])
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.Height = dgTxAccessTable.RowTemplate.Height;     
                    int rowIndex = dgTxAccessTable.Rows.Add(row);
                    dgTxAccessTable[0, rowIndex].Value = txIP;
                    index = rowIndex;
                }
                else
                {
                    for (int i = 1; i < dgTxAccessTable.RowCount; i++)
                    {
                        if (dgTxAccessTable[0, i].Value.GetString("").Split(new[] { '\n', '\r' })[0] == txIP)
                        {
                            index = i;
                            break;
                        }
                    }
                }

                if (index == -1)
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.Height = dgTxAccessTable.RowTemplate.Height;
                    int rowIndex = dgTxAccessTable.Rows.Add(row);
                    dgTxAccessTable[0, rowIndex].Value = txIP;
                    index = rowIndex;
                }

                // Each group number turns its cell into an image cell showing the checked icon.
                // The save and export code tell a checked group from an unchecked one only by this
                // cell type. A number outside 1 to 32 matches no cell, and non-numeric text makes
                // Convert.ToInt32 throw.
                foreach (string valueBuffer in list)
                {
                    foreach (DataGridViewCell cell in dgTxAccessTable.Rows[index].Cells)
                    {
                        if (cell.ColumnIndex > 0 && cell.ColumnIndex == Convert.ToInt32(valueBuffer))
                        {
                            dgTxAccessTable[cell.ColumnIndex, index] = new DataGridViewImageCell(valueIsIcon: false)
                            {
                                Value = new Icon("checked.ico").ToBitmap()
                            };
                            break;
                        }
                    }
                }
            }));

        }

        /// <summary>
        /// Takes an entry "user|password:r1,...,r32:isAdmin:level:isExclusive", as LoadAccessLines
        /// builds it. The entry is rejected unless it has five fields, a non-empty username and
        /// password, and 32 rights. RemoveEmptyEntries drops an empty part, so an empty password
        /// leaves one part.
        /// </summary>
        private void AddUserListEntry(string entry)
        {
            var entryBuffer = entry.Split(':');

            if (entryBuffer.Length != 5)
            {
                return;
            }

            var usernameBuffer = entryBuffer[0];
            string[] userInfo = usernameBuffer.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            if (userInfo.Length != 2)
            {
                return;
            }

            var groupString = entryBuffer[1];
            string[] list = groupString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (list.Length != NUM_GROUPS)
            {
                return;
            }

            var isAdmin = entryBuffer[2];
            var level = entryBuffer[3].ParseInt(0);
            var isExclusive = entryBuffer[4];

            // A level outside 0 to 2 becomes User (0), and only Chief (2) keeps the exclusive
            // flag.
            if (level < 0 || level > 2)
            {
                level = 0;
            }

            if (level != 2)
            {
                isExclusive = "0";
            }

            dgUserList.Invoke(new MethodInvoker(() =>
            {
                // RowCount still counts the new row before the add, so this is the 1-based row
                // number. For example, the first user after a clear gets No. 1.
                int index = dgUserList.RowCount;
                DataGridViewRow row = new DataGridViewRow();
                row.Height = dgUserList.RowTemplate.Height;
                row.Tag = isAdmin;                
                int rowIndex = dgUserList.Rows.Add(row);
                // Under Mono the first row added to the cleared list becomes current, and
                // EditOnEnter opens its empty "No." cell at once. That editor would hide the number
                // and, holding no number, never commit, so it is closed.
                dgUserList.CancelEdit();

                dgUserList[0, rowIndex].Value = index;
                // Hidden columns 6 to 8 keep the username, admin and exclusive values as loaded.
                // UpdateUserAccess uses them to find the access row of a renamed user and to
                // notice a change of admin.
                dgUserList[1, rowIndex].Value = dgUserList[6, rowIndex].Value = userInfo[0];
                dgUserList[2, rowIndex].Value = userInfo[1];
                dgUserList[3, rowIndex].Tag = level;
                dgUserList[3, rowIndex].Value = strPrivilegeList[level];
                dgUserList[4, rowIndex].Value = dgUserList[7, rowIndex].Value = (isAdmin == "1");

                if (level == 2)
                {
                    dgUserList[5, rowIndex].Value = dgUserList[8, rowIndex].Value = (isExclusive == "1");
                    // The Exclusive box can be edited only for Chief. Other levels show it cleared
                    // and locked.
                    dgUserList[5, rowIndex].ReadOnly = false;
                }
                else
                {
                    dgUserList[5, rowIndex].Value = false;
                    dgUserList[5, rowIndex].ReadOnly = true;
                }
            }));

            // The user gets a matching access row. Each right string is parsed as a
            // UserAccessRight, numeric strings by their value. Cells are coloured green for
            // Control, blue for View and red otherwise. A string that fails to parse leaves a
            // plain cell without Tag, which saving treats as Disabled.
            dgUserAccessTable.Invoke(new MethodInvoker(() =>
            {
                DataGridViewRow row = new DataGridViewRow();
                row.Height = dgUserAccessTable.RowTemplate.Height;
                int rowIndex = dgUserAccessTable.Rows.Add(row);

                dgUserAccessTable.Rows[rowIndex].Tag = isAdmin;
                dgUserAccessTable[0, rowIndex].Value = userInfo[0];

                for (int i = 1; i <= NUM_GROUPS; i++)
                {
                    dgUserAccessTable[i, rowIndex] = new DataGridViewTextBoxCell();
                    var right = UserAccessRight.Disabled;
                    if (Enum.TryParse<UserAccessRight>(list[i - 1], out right))
                    {
                        dgUserAccessTable[i, rowIndex].Tag = right;
                        dgUserAccessTable[i, rowIndex].Value = right.GetUserAccessRightDesc();                        
                        if (right == UserAccessRight.Control)
                        {
                            dgUserAccessTable[i, rowIndex].Style.BackColor = Color.FromArgb(118, 232, 94);
                        }
                        else if (right == UserAccessRight.View)
                        {
                            dgUserAccessTable[i, rowIndex].Style.BackColor = Color.FromArgb(153, 217, 234);
                        }
                        else
                        {
                            dgUserAccessTable[i, rowIndex].Style.BackColor = Color.FromArgb(255, 168, 168);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// The listener calls this when its device list may have changed. The work runs on the UI
        /// thread while holding mxMutex, because slTxList is shared with the library. Newly seen
        /// transmitters are added to the list box as "ip name", once each, tracked through
        /// hlbTxList.
        /// </summary>
        private void UpdateDeviceList()
        {
            this.Invoke(new MethodInvoker(() =>
            {
                mxMutex.WaitOne();
                foreach (string txIP in BeaconLibEx.AV950.slTxList.Keys.Cast<string>().Where(a => !hlbTxList.Contains(a)))
                {
                    var avi = (AVInfo)BeaconLibEx.AV950.slTxList[txIP];
                    hlbTxList.Add(txIP);
                    lbAccessServer.Items.Add(txIP + " " + avi.name);
                }

                // The second pass adds the device name under the address in the TX grid. An
                // address goes into hdgTxName only when its row is found, so a transmitter added
                // to the grid later gets its name at a later call.
                foreach (string txIP in BeaconLibEx.AV950.slTxList.Keys.Cast<string>().Where(a => !hdgTxName.Contains(a)))
                {
                    var avi = (AVInfo)BeaconLibEx.AV950.slTxList[txIP];
                    for (int i = 1; i < dgTxAccessTable.Rows.Count - 1; i++)
                    {
                        if (dgTxAccessTable[0, i].Value != null && dgTxAccessTable[0, i].Value.GetString("").Split(new[] { '\n', '\r' })[0] == txIP)
                        {
                            hdgTxName.Add(txIP);
                            dgTxAccessTable[0, i].Value = txIP + "\n" + avi.name;
                            break;
                        }
                    }
                }
                mxMutex.ReleaseMutex();
            }));
        }

        /// <summary>
        /// Reads the string as pairs of hex digits; for example, "0A00A8C0" becomes 0A, 00, A8, C0.
        /// An odd-length string makes the last Substring throw.
        /// </summary>
        public byte[] StringToByteArray(String hex)
        {
            return Enumerable.Range(0, hex.Length).
                Where(x => x % 2 == 0).
                Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// The reverse of StringToByteArray, with upper-case digits and no separators; for example,
        /// 0A, A8 becomes "0AA8".
        /// </summary>
        public string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }

        /// <summary>
        /// Expands each hex digit into four bits; for example, "A1" becomes "10100001". An 8-digit
        /// mask gives 32 characters, with the first character as the highest bit.
        /// </summary>
        public string HexStringToBinaryString(String hex)
        {
            return string.Join(string.Empty,
              hex.Select(
                x => Convert.ToString(
                  Convert.ToInt32("" + x, 16),
                  2).PadLeft(4, '0')));
        }

        /// <summary>
        /// Pushes every table to the chosen device and the slave. It first settles the roles, then
        /// sends the TX list, user list and group titles, then the timestamp with an update event,
        /// then asks the other transmitters to query their privileges. Finally it reports which
        /// devices acknowledged.
        /// </summary>
        private void btnWriteToAS_Click(object sender, EventArgs e)
        {
            // The stamp is the number of seconds since local midnight of 1 January 2000, rounded
            // and written in hex. For example, 1,000,000 seconds gives "F4240".
            double seconds = (DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalSeconds;
            var sHex = string.Format("{0:X}", Convert.ToUInt64(seconds));

            if (lbAccessServer.SelectedIndex < 0)
            {
                MessageBox.Show("Please specify an Access Server");
                return;
            }

            string[] selectedIPBuffer = lbAccessServer.SelectedItem.GetString("").Split(new[] { ' ' });
            string selectedIP;

            if (selectedIPBuffer[0].StartsWith("("))
            {
                selectedIP = selectedIPBuffer[0].Substring(3);
            }
            else
            {
                selectedIP = selectedIPBuffer[0];
            }

            // Choosing the slave leaves the master as it is. Otherwise the choice becomes master,
            // and a different previous master is demoted first. The master is sent :y even when it
            // already held that role.
            if (selectedIP != AccessSlaveIP)
            {
                if (!string.IsNullOrEmpty(AccessServerIP))
                {
                    if (selectedIP != AccessServerIP)
                    {
                        var buffer = udpAS.FormatConsoleCommand("ast_send_event -1 e_access_server:n", false);
                        udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(AccessServerIP), 48689), buffer);
                    }
                    AccessServerIP = selectedIP;
                }
                else
                {
                    AccessServerIP = selectedIP;
                }

                var buffer1 = udpAS.FormatConsoleCommand("ast_send_event -1 e_access_server:y", false);
                udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(AccessServerIP), 48689), buffer1);
            }

            // The slave is told :s again at every write.
            if (!string.IsNullOrEmpty(AccessSlaveIP))
            {
                var buffer = udpAS.FormatConsoleCommand("ast_send_event -1 e_access_server:s", false);
                udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(AccessSlaveIP), 48689), buffer);
            }

            // UpdateUserAccess brings the access grid in line with the user list before it is
            // encoded.
            UpdateAccessServerIP(1 | 2);
            UpdateUserAccess();

            // The flags are cleared before the three saves. A device that fails to acknowledge in
            // one save is skipped by the following saves and by the timestamp command.
            bMasterTimeout = bSlaveTimeout = false;

            // The lists go first, and the timestamp with e_update_access goes last. The user list
            // save returns without sending when there is no master, so a slave-only write sends
            // the TX list and titles but not the users.
            btnSave_TxAccessTable_Click(null, null);
            btnSave_UserAccessTable_Click(null, null);

            SaveGroupTitle();

            // Showing the written stamp makes UpdateAccessTable ignore an answer that carries only
            // these same tables.
            UI_AccessStamp = Convert.ToUInt64(sHex, 16);
            string cmd = "astparam s ac_timestamp " + sHex + ";ast_send_event -1 e_update_access";

            if (!string.IsNullOrEmpty(AccessServerIP) && !bMasterTimeout)
            {
                if (udpAS.ConsoleAPI(AccessServerIP, cmd, "<NO ACK>", 500) == "<NO ACK>")
                {
                    bMasterTimeout = true;
                }
            }

            if (!string.IsNullOrEmpty(AccessSlaveIP) && !bSlaveTimeout)
            {
                if (udpAS.ConsoleAPI(AccessSlaveIP, cmd, "<NO ACK>", 500) == "<NO ACK>")
                {
                    bSlaveTimeout = true;
                }
            }

            // Every other transmitter in the grid with a parseable address gets u_query_privilege.
            // Nothing waits for a reply.
            foreach (DataGridViewRow row in dgTxAccessTable.Rows)
            {
                if (row.Cells[0].Value != null)
                {
                    var serverIP = row.Cells[0].Value.GetString("").Split(new[] { '\n', '\r' })[0];
                    IPAddress tmp;

                    if (IPAddress.TryParse(serverIP, out tmp))
                    {
                        if (serverIP != AccessServerIP && serverIP != AccessSlaveIP)
                        {
                            var buffer = udpAS.FormatConsoleCommand("ast_send_event -1 u_query_privilege", false);
                            udpAS.SendMessage(new IPEndPoint(IPAddress.Parse(serverIP), 48689), buffer);
                        }
                    }
                }
            }

            // Successes come first, then a blank line, then the timeouts. For example, if the
            // master acknowledged and the slave did not: "Settings Saved To (M)a", blank line,
            // "(S)b Saving settings timed out!". With neither role set, the box is empty.
            string msg = string.Empty;

            if (!string.IsNullOrEmpty(AccessServerIP))
            {
                if (!string.IsNullOrEmpty(AccessSlaveIP))
                {
                    if (!bMasterTimeout && !bSlaveTimeout)
                    {
                        msg = "Settings Saved To (M)" + AccessServerIP + "/(S)" + AccessSlaveIP;
                    }
                    else if (!bMasterTimeout)
                    {
                        msg = "Settings Saved To (M)" + AccessServerIP;
                    }
                    else if (!bSlaveTimeout)
                    {
                        msg = "Settings Saved To (S)" + AccessSlaveIP;
                    }

                    if (!string.IsNullOrEmpty(msg))
                        msg += Environment.NewLine + Environment.NewLine;

                    if (bMasterTimeout)
                    {
                        msg += "(M)" + AccessServerIP + " Saving settings timed out!" + Environment.NewLine;
                    }

                    if (bSlaveTimeout)
                    {
                        msg += "(S)" + AccessSlaveIP + " Saving settings timed out!" + Environment.NewLine;
                    }
                }
                else
                {
                    if (!bMasterTimeout)
                    {
                        msg = "Settings Saved To (M)" + AccessServerIP;
                    }
                    else
                    {
                        msg = "(M)" + AccessServerIP + " Saving settings timed out!" + Environment.NewLine;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(AccessSlaveIP))
            {
                if (!bSlaveTimeout)
                {
                    msg = "Settings Saved To (S)" + AccessSlaveIP;
                }
                else
                {
                    msg = "(S)" + AccessSlaveIP + " write setting timeout!" + Environment.NewLine;
                }
            }

            MessageBox.Show(msg);
        }

        /// <summary>
        /// Encodes the user access grid as ac_userlist and sends it to each device that has not
        /// timed out. It needs a master even to reach the slave. EndEdit commits a cell still being
        /// typed so its value is read.
        /// </summary>
        private void btnSave_UserAccessTable_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(AccessServerIP))
            {
                return;
            }

            dgUserList.EndEdit();
            dgUserAccessTable.EndEdit();

            var dg = dgUserAccessTable;
            var sb = new StringBuilder();
            var adminList = new List<string>();

            // The first pass goes over the user rows, excluding the new row. Admin rows are forced
            // to Chief with Exclusive editable, and non-admin rows below Chief lose Exclusive, the
            // same rules AddUserListEntry applies.
            for (int i = 0; i < dgUserList.Rows.Count - 1; i++)
            {
                if (dgUserList[4, i].Value.GetString("False").ToUpper() == "TRUE")
                {
                    adminList.Add(dgUserList[1, i].Value.GetString(""));
                    dgUserList[3, i].Tag = 2;
                    dgUserList[3, i].Value = strPrivilegeList[2];
                    dgUserList[5, i].ReadOnly = false;
                }
                else
                {
                    if (dgUserList[3, i].Tag.ParseInt(0) != 2)
                    {
                        dgUserList[5, i].Value = false;
                        dgUserList[5, i].ReadOnly = true;
                    }
                }
            }

            // One entry is made per access row that has a username; the title row has none.
            // Password, level and exclusive are looked up by username in the user list. A name
            // missing there is sent with an empty password and level 0.
            foreach (DataGridViewRow row in dg.Rows)
            {
                if (row.Cells[0].Value != null)
                {
                    var username = row.Cells[0].Value.GetString("");

                    string password = string.Empty;
                    int privilege = 0;
                    int isExclusive = 0;
                    foreach (DataGridViewRow dRow in dgUserList.Rows)
                    {
                        if (dRow.Cells[1].Value != null)
                        {
                            if (username == dRow.Cells[1].Value.GetString(""))
                            {
                                password = dRow.Cells[2].Value.GetString("");
                                privilege = dRow.Cells[3].Tag.ParseInt(0);

                                if (dRow.Cells[5].Value.GetString("False").ToUpper() == "TRUE")
                                {
                                    isExclusive = 1;
                                }

                                break;
                            }
                        }
                    }

                    // Admins get both masks as XXXXXXXX. An exclusive admin adds ":9:E", and
                    // LoadAccessLines turns the double X back into admin level 2 whatever the 9.
                    if (adminList.Contains(username))
                    {
                        if (privilege == 2 && isExclusive != 0)
                        {
                            sb.AppendFormat("{0}:{1}:XXXXXXXX:XXXXXXXX:9:E,",
                                username, password);
                        }
                        else
                        {
                            sb.AppendFormat("{0}:{1}:XXXXXXXX:XXXXXXXX,",
                                username, password);
                        }
                    }
                    else
                    {
                        // A right whose value is 1 or 2 sets bit i-1 of cells[value-1]; other
                        // values set nothing. For example, group 1 at value 1 and group 3 at value
                        // 2 give "bob:pw:00000001:00000004:0".
                        uint[] cells = new uint[2];
                        for (int i = 1; i < NUM_GROUPS + 1; i++)
                        {
                            var cell = row.Cells[i];
                            var right = UserAccessRight.Disabled;
                            if (cell.Tag != null)
                            {
                                right = (UserAccessRight)cell.Tag;
                            }

                            var action = (int)right;
                            if (action == (int)UserAccessRight.View || action == (int)UserAccessRight.Control)
                            {
                                cells[action - 1] |= (uint)(1 << (i - 1));
                            }                                
                        }
                        if (privilege == 2 && isExclusive != 0)
                        {
                            sb.AppendFormat("{0}:{1}:{2:X8}:{3:X8}:{4}:E,",
                                username, password, cells[0], cells[1], privilege);
                        }
                        else
                        {
                            sb.AppendFormat("{0}:{1}:{2:X8}:{3:X8}:{4},",
                                username, password, cells[0], cells[1], privilege);
                        }

                    }
                }
            }

            // Drops the trailing comma; an empty list stays empty.
            if (sb.Length > 1)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            var userList = ShellQuote(sb.ToString());
            sb.Clear();
            sb.Append("astparam s ac_userlist ").Append(userList);

            // A reply equal to the "<NO ACK>" passed in marks the device as timed out, so the
            // remaining commands of this write skip it.
            if (!string.IsNullOrEmpty(AccessServerIP) && !bMasterTimeout)
            {
                if (udpAS.ConsoleAPI(AccessServerIP, sb.ToString(), "<NO ACK>", 500) == "<NO ACK>")
                {
                    bMasterTimeout = true;
                }
            }

            if (!string.IsNullOrEmpty(AccessSlaveIP) && !bSlaveTimeout)
            {
                if (udpAS.ConsoleAPI(AccessSlaveIP, sb.ToString(), "<NO ACK>", 500) == "<NO ACK>")
                {
                    bSlaveTimeout = true;
                }
            }
        }

        /// <summary>
        /// Encodes the TX grid as ac_txlist, one "addressHex:groups" entry per row, and sends it
        /// without shell quoting to each device that has not timed out.
        /// </summary>
        private void btnSave_TxAccessTable_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(AccessServerIP) && string.IsNullOrEmpty(AccessSlaveIP))
            {
                return;
            }

            dgTxAccessTable.EndEdit();

            var dg = dgTxAccessTable;
            var sb = new StringBuilder();

            foreach (DataGridViewRow row in dg.Rows)
            {
                if (row.Cells[0].Value != null)
                {
                    // Every row with an address is locked and turned white again, undoing the
                    // yellow editing look set by the click handler.
                    row.Cells[0].ReadOnly = true;
                    row.Cells[0].Style.BackColor = Color.White;
                    IPAddress tmp;

                    // Only rows whose first line parses as an address are sent. The checked groups
                    // are the columns holding image cells, numbered 1 to 32.
                    if (IPAddress.TryParse(row.Cells[0].Value.GetString("").Split(new[] { '\n', '\r' })[0], out tmp))
                    {
                        IList<string> buf = new List<string>();
                        for (int i = 1; i < NUM_GROUPS + 1; i++)
                        {
                            if (row.Cells[i].GetType() == typeof(DataGridViewImageCell))
                            {
                                buf.Add(i.ToString());
                            }
                        }

                        byte[] ipBytes = tmp.GetAddressBytes().Reverse().ToArray();                            
                        sb.AppendFormat("{0}:{1},", ByteArrayToString(ipBytes), NetUserAccessListener.FormatGroupString(buf));
                    }
                }
            }

            if (sb.Length > 1)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            sb.Insert(0, "astparam s ac_txlist ");

            if (!string.IsNullOrEmpty(AccessServerIP) && !bMasterTimeout)
            {
                if (udpAS.ConsoleAPI(AccessServerIP, sb.ToString(), "<NO ACK>", 500) == "<NO ACK>")
                {
                    bMasterTimeout = true;
                }
            }

            if (!string.IsNullOrEmpty(AccessSlaveIP) && !bSlaveTimeout)
            {
                if (udpAS.ConsoleAPI(AccessSlaveIP, sb.ToString(), "<NO ACK>", 500) == "<NO ACK>")
                {
                    bSlaveTimeout = true;
                }
            }
        }

        /// <summary>
        /// Sends the group titles as ac_grouplist: the second line of each TX title cell, joined by
        /// commas.
        /// </summary>
        private void SaveGroupTitle()
        {
            if (string.IsNullOrEmpty(AccessServerIP) && string.IsNullOrEmpty(AccessSlaveIP))
            {
                return;
            }

            var dg = dgTxAccessTable;
            var sb = new StringBuilder();

            for (int i = 1; i < NUM_GROUPS + 1; i++)
            {
                var groupName = dg[i, 0].Value.GetString("").Split(new[] { '\n', '\r' });

                if (groupName.Length > 1)
                {
                    sb.Append(groupName[1]);
                }

                // The comma is added even for an untitled column, so the list always holds 32
                // names in column order, as UpdateGroupTitle requires. Removing the last comma
                // leaves 31.
                sb.Append(",");
            }

            if (sb.Length > 1)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            var groupList = ShellQuote(sb.ToString());
            sb.Clear();
            sb.Append("astparam s ac_grouplist ").Append(groupList);

            if (!string.IsNullOrEmpty(AccessServerIP) && !bMasterTimeout)
            {
                if (udpAS.ConsoleAPI(AccessServerIP, sb.ToString(), "<NO ACK>", 500) == "<NO ACK>")
                {
                    bMasterTimeout = true;
                }
            }

            if (!string.IsNullOrEmpty(AccessSlaveIP) && !bSlaveTimeout)
            {
                if (udpAS.ConsoleAPI(AccessSlaveIP, sb.ToString(), "<NO ACK>", 500) == "<NO ACK>")
                {
                    bSlaveTimeout = true;
                }
            }
        }

        /// <summary>
        /// Redraws the role prefixes in the list box. Bit 1 of mode handles "(M)" and bit 2 handles
        /// "(S)". The label then summarises the roles, for example "(M)a/(S)b", or stays empty when
        /// neither is set.
        /// </summary>
        private void UpdateAccessServerIP(int mode)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                lbAccessServer.BeginUpdate();
                var items = lbAccessServer.Items;
                for (int i = 0, c = items.Count; i < c; i++)
                {
                    string ip;
                    // The prefix is stripped to compare the bare address. Splitting into at most
                    // two parts keeps a device name with spaces whole.
                    string[] ipList = items[i].GetString("").Split(new[] { ' ' }, 2);

                    if (ipList[0].StartsWith("("))
                    {
                        ip = ipList[0].Substring(3);
                    }
                    else
                    {
                        ip = ipList[0];
                    }

                    // The master's entry gets "(M)" and is selected, and any other entry still
                    // marked "(M)" loses the mark. The slave's entry is selected only when there
                    // is no master.
                    if ((mode & 1) == 1)
                    {
                        if (ip == AccessServerIP)
                        {
                            items[i] = "(M)" + ip + " " + ipList[1];
                            lbAccessServer.SelectedItem = items[i];
                        }
                        else if (ipList[0].StartsWith("(M)"))
                        {
                            items[i] = ip + " " + ipList[1];
                        }
                    }

                    if ((mode & 2) == 2)
                    {
                        if (ip == AccessSlaveIP)
                        {
                            items[i] = "(S)" + ip + " " + ipList[1];
                            if (string.IsNullOrEmpty(AccessServerIP))
                            {
                                lbAccessServer.SelectedItem = items[i];
                            }
                        }
                        else if (ipList[0].StartsWith("(S)"))
                        {
                            items[i] = ip + " " + ipList[1];
                        }
                    }
                }
                lbAccessServer.EndUpdate();

                if (!string.IsNullOrEmpty(AccessServerIP))
                {
                    if (!string.IsNullOrEmpty(AccessSlaveIP))
                    {
                        lblAccessServer.Text = "(M)" + AccessServerIP + "/(S)" + AccessSlaveIP;
                    }
                    else
                    {
                        lblAccessServer.Text = "(M)" + AccessServerIP;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(AccessSlaveIP))
                    {
                        lblAccessServer.Text = "(S)" + AccessSlaveIP;
                    }
                    else
                    {
                        lblAccessServer.Text = "";
                    }
                }
            }));
        }

        /// <summary>
        /// Works only with a master. It clears the grids and resets the stamp to 0, so the next
        /// answer that reaches UpdateAccessTable with any positive stamp is loaded. It then raises
        /// the listener's two flags.
        /// </summary>
        private void btnReadFromAS_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(AccessServerIP))
            {
                return;
            }

            InitMatrix();
            UI_AccessStamp = 0;
            udpAS.LoadAccessTable = true;
            udpAS.bRefresh = true;
        }

        /// <summary>
        /// Clicks on headers and on the new row are ignored. Columns follow the designer order: 0
        /// No., 1 Username, 2 Password, 3 Privilege, 4 Admin, 5 Exclusive.
        /// </summary>
        private void dgUserList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            var dg = (DataGridView)sender;
            var rowIndex = e.RowIndex;
            var colIndex = e.ColumnIndex;

            if (rowIndex < 0 || colIndex < 0)
            {
                return;
            }

            if (rowIndex == dg.Rows.Count - 1)
            {
                return;
            }

            // The read-only Privilege cell moves to the next level at each click and wraps from
            // Chief (2) back to User (0). Leaving Chief clears and locks Exclusive.
            if (colIndex == 3)
            {
                int level = dg[3, rowIndex].Tag.ParseInt(-1) + 1;
                if (level < 0 || level > 2)
                {
                    level = 0;
                }

                dg[3, rowIndex].Selected = false;
                dg[3, rowIndex].Tag = level;
                dg[3, rowIndex].Value = strPrivilegeList[level];

                if (level != 2)
                {
                    dg[5, rowIndex].Value = false;
                    dg[5, rowIndex].ReadOnly = true;
                }
                else
                {
                    dg[5, rowIndex].ReadOnly = false;
                }
            }
            else if (colIndex == 4)
            {
                // The click handler still sees the checkbox value from before this click's toggle
                // is committed, so "FALSE" means it is being checked. Every other row is then
                // unchecked, keeping at most one admin.
                if (dg[4, rowIndex].Value.GetString("False").ToUpper() == "FALSE")
                {
                    for (int i = 0; i < dg.Rows.Count - 1; i++)
                    {
                        if (i != e.RowIndex)
                        {
                            dg[4, i].Value = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tidies a committed user list edit. Null values are ignored. The row number is rewritten,
        /// and Username and Password are trimmed and cut by LeftStr(16), matching their
        /// 16-character input limit.
        /// </summary>
        private void dgUserList_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var dg = (DataGridView)sender;
            var rowIndex = e.RowIndex;
            var colIndex = e.ColumnIndex;

            if (rowIndex < 0 || colIndex < 0)
            {
                return;
            }

            // Mono raises CellEndEdit while the edited row is still the new row, whose Value reads
            // null until the grid has made it a real row, so the edit is handled after that.
            if (dg.Rows[rowIndex].IsNewRow)
            {
                // The deferred call runs again only if the row has become a real row by then;
                // otherwise the edit is dropped.
                BeginInvoke(new MethodInvoker(() =>
                {
                    if (!dg.Rows[rowIndex].IsNewRow)
                    {
                        dgUserList_CellEndEdit(sender, e);
                    }
                }));
                return;
            }

            if (dg[colIndex, rowIndex].Value == null)
            {
                return;
            }

            dg[0, rowIndex].Value = rowIndex + 1;

            if (colIndex == 1)
            {
                var found = false;
                var username = dg[colIndex, rowIndex].Value.GetString("").Trim().LeftStr(16);

                if (username != dg[colIndex, rowIndex].Value.GetString(""))
                {
                    dg[colIndex, rowIndex].Value = username;
                }

                // The username is compared with every other data row. A duplicate is reported and
                // blanked, so no two rows keep the same name.
                for (int i = 0; i < dg.Rows.Count - 1; i++)
                {
                    if (dg[1, i].Value != null)
                    {
                        if (i != rowIndex)
                        {
                            var userBuffer = dg[1, i].Value.GetString("");
                            if (userBuffer == username)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }

                if (found)
                {
                    MessageBox.Show(string.Format("Username {0} exists", username));
                    dg[colIndex, rowIndex].Value = "";
                }
                else
                {
                    dg[colIndex, rowIndex].Value = username;
                }
            }
            else if (colIndex == 2)
            {
                var password = dg[colIndex, rowIndex].Value.GetString("").Trim().LeftStr(16);

                if (password != dg[colIndex, rowIndex].Value.GetString(""))
                {
                    dg[colIndex, rowIndex].Value = password;
                }
            }

            // The same one-admin rule as in CellClick, applied once a checked Admin value is
            // committed.
            if (colIndex == 4)
            {
                if (dg[4, rowIndex].Value.GetString("False").ToUpper() == "TRUE")
                {
                    for (int i = 0; i < dg.Rows.Count - 1; i++)
                    {
                        if (i != rowIndex)
                        {
                            dg[4, i].Value = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills defaults for the last data row (RowCount-2) when the user leaves it: level User,
        /// Admin unchecked and Exclusive unchecked, each only if unset. Row 0 is skipped.
        /// </summary>
        private void dgUserList_RowLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex <= 0)
            {
                return;
            }

            if (e.RowIndex != dgUserList.RowCount - 2)
            {
                return;
            }

            if (dgUserList[3, e.RowIndex].Tag == null)
            {
                dgUserList[3, e.RowIndex].Tag = 0;
                dgUserList[3, e.RowIndex].Value = strPrivilegeList[0];
            }

            if (dgUserList[4, e.RowIndex].Value == null)
            {
                dgUserList[4, e.RowIndex].Value = false;
            }

            if (dgUserList[5, e.RowIndex].Value == null)
            {
                dgUserList[5, e.RowIndex].Value = false;
            }
        }

        /// <summary>
        /// Handles clicks on the TX grid. On the title row, a group cell shows only its name for
        /// editing, and CellEndEdit restores the "n\nname" form.
        /// </summary>
        private void dgTxAccessTable_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            var dg = (DataGridView)sender;
            var colIndex = e.ColumnIndex;
            var rowIndex = e.RowIndex;

            if (rowIndex < 0 || colIndex < 0)
            {
                return;
            }

            var cell = dg[colIndex, rowIndex];

            if (rowIndex == 0)
            {
                if (colIndex > 0)
                {
                    var groupName = cell.Value.GetString("").Split(new[] { '\n', '\r' });
                    if (groupName.Length > 1)
                    {
                        cell.Value = groupName[1];
                        cell.ReadOnly = false;
                        // Mono edits a cell only when its column is not read-only either, and does
                        // not begin the edit itself. CellEndEdit makes the column read-only again.
                        dg.Columns[colIndex].ReadOnly = false;
                        dg.BeginEdit(true);
                    }
                }
                return;
            }

            // An empty address cell, such as on the new row, is opened for typing and turns
            // yellow. A filled address cell stays read-only.
            if (colIndex == 0)
            {
                if (cell.Value == null)
                {
                    cell.ReadOnly = false;
                    // The same holds for the new row, read-only from RowTemplate.
                    dg.Columns[0].ReadOnly = cell.OwningRow.ReadOnly = false;
                    cell.Style.BackColor = Color.Yellow;
                    dg.BeginEdit(true);
                }
                return;
            }

            // Any other cell toggles between a checked image cell and an empty text cell. The cell
            // object itself is replaced because a cell's type cannot change, and saving reads that
            // type.
            cell.Selected = false;

            if (cell.GetType() == typeof(DataGridViewImageCell))
            {
                cell = new DataGridViewTextBoxCell();
            }
            else
            {
                cell = new DataGridViewImageCell(false);
                cell.Value = new Icon("checked.ico").ToBitmap();
            }

            dg[colIndex, rowIndex] = cell;

            // Mono's cell indexer inserts rather than replaces, so the cell it pushed right goes.
            if (dg.Rows[rowIndex].Cells.Count > dg.ColumnCount)
            {
                dg.Rows[rowIndex].Cells.RemoveAt(colIndex + 1);
            }
        }

        /// <summary>
        /// Finishes edits on the TX grid and makes the column read-only again.
        /// </summary>
        private void dgTxAccessTable_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var dg = (DataGridView)sender;
            var colIndex = e.ColumnIndex;
            var rowIndex = e.RowIndex;

            if (rowIndex < 0 || colIndex < 0)
            {
                return;
            }

            dg.Columns[colIndex].ReadOnly = true;

            if (rowIndex == 0)
            {
                if (colIndex > 0)
                {
                    // Commas and double quotes are removed and the name is cut by LeftStr(20). A
                    // comma would split one title into two when the titles are joined by commas,
                    // and UpdateGroupTitle ignores any list that is not 32 names long.
                    var groupName = dg[colIndex, 0].Value.GetString("").Replace(",", string.Empty).Replace("\"", string.Empty).LeftStr(20);
                    dg[colIndex, 0].Value = colIndex + "\n" + groupName;
                    dg[colIndex, 0].ReadOnly = true;
                    // The user access grid's title is updated too, unless UpdateUserAccess has
                    // emptied that grid.
                    if (dgUserAccessTable.Rows.Count > 0)
                    {
                        dgUserAccessTable[colIndex, 0].Value = dg[colIndex, 0].Value;
                    }
                }
                return;
            }

            if (colIndex > 0)
            {
                return;
            }

            // Mono raises CellEndEdit while the edited row is still the new row, whose Value reads
            // null until the grid has made it a real row, so the edit is handled after that.
            if (dg.Rows[rowIndex].IsNewRow)
            {
                // If the row is still the new row when the deferred call runs, the typing was
                // dropped, and only the yellow colour is undone.
                BeginInvoke(new MethodInvoker(() =>
                {
                    if (dg.Rows[rowIndex].IsNewRow)
                    {
                        dg[0, rowIndex].Style.BackColor = Color.White;
                    }
                    else
                    {
                        dgTxAccessTable_CellEndEdit(sender, e);
                    }
                }));
                return;
            }

            if (dg[0, rowIndex].Value == null)
            {
                dg[0, rowIndex].Style.BackColor = Color.White;
                return;
            }

            // The trimmed address is compared with the first line of every other data row. A
            // duplicate is reported and blanked. Address validity is not checked here; saving
            // skips any cell that does not parse as an address.
            var found = false;
            var txIP = dg[0, rowIndex].Value.GetString("").Trim();
            for (int i = 1; i < dg.Rows.Count - 1; i++)
            {
                if (dg[0, i].Value != null)
                {
                    if (i != rowIndex)
                    {
                        var ipValue = dg[0, i].Value.GetString("").Split(new[] { '\n', '\r' })[0];
                        if (ipValue == txIP)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            if (found)
            {
                MessageBox.Show(string.Format("Tx {0} exists", txIP));
                dg[colIndex, rowIndex].Value = "";
            }
            else
            {
                dg[colIndex, rowIndex].Value = txIP;
            }
        }

        /// <summary>
        /// Column 0 and headers are ignored. A title cell is edited as in the TX grid.
        /// </summary>
        private void dgUserAccessTable_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            var dg = (DataGridView)sender;
            var rowIndex = e.RowIndex;
            var colIndex = e.ColumnIndex;

            if (rowIndex < 0 || colIndex <= 0)
            {
                return;
            }

            var cell = dg[colIndex, rowIndex];

            if (rowIndex == 0)
            {
                if (colIndex > 0)
                {
                    var groupName = cell.Value.GetString("").Split(new[] { '\n', '\r' });
                    if (groupName.Length > 1)
                    {
                        cell.Value = groupName[1];
                        cell.ReadOnly = false;
                        // Mono edits a cell only when its column is not read-only either, and does
                        // not begin the edit itself. CellEndEdit makes the column read-only again.
                        dg.Columns[colIndex].ReadOnly = false;
                        dg.BeginEdit(true);
                    }
                }
                return;
            }

            var username = dgUserAccessTable[0, rowIndex].Value.GetString("");

            // The rights of a user checked as Admin cannot be changed here, since saving sends
            // admins full masks whatever the cells hold.
            for (int i = 0; i < dgUserList.Rows.Count - 1; i++)
            {
                if (dgUserList[1, i].Value.GetString("") == username && dgUserList[4, i].Value.GetString("").ToUpper() == "TRUE")
                {
                    return;
                }
            }

            cell.Selected = false;
            // A cell without Tag starts at Disabled. Otherwise FetchNext gives the next right, and
            // the text and colour follow: green for Control, blue for View, red for anything else.
            if (cell.Tag == null)
            {
                cell.Tag = UserAccessRight.Disabled;
            }
            else
            {
                cell.Tag = UserAccessUtil.FetchNext((UserAccessRight)cell.Tag);
            }

            cell.Value = ((UserAccessRight)cell.Tag).GetUserAccessRightDesc();

            if ((UserAccessRight)cell.Tag == UserAccessRight.Control)
            {
                cell.Style.BackColor = Color.FromArgb(118, 232, 94);
            }
            else if ((UserAccessRight)cell.Tag == UserAccessRight.View)
            {
                cell.Style.BackColor = Color.FromArgb(153, 217, 234);
            }
            else
            {
                cell.Style.BackColor = Color.FromArgb(255, 168, 168);
            }
        }

        /// <summary>
        /// Restores a title after editing, cleaned as in the TX grid. The column is made read-only
        /// here as well, and the title is copied to the TX grid.
        /// </summary>
        private void dgUserAccessTable_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var dg = (DataGridView)sender;
            var colIndex = e.ColumnIndex;
            var rowIndex = e.RowIndex;

            if (rowIndex < 0 || colIndex < 0)
            {
                return;
            }

            if (rowIndex == 0)
            {
                if (colIndex > 0)
                {
                    var groupName = dg[colIndex, 0].Value.GetString("").Replace(",", string.Empty).Replace("\"", string.Empty).LeftStr(20);
                    dg[colIndex, 0].Value = colIndex + "\n" + groupName;
                    dg[colIndex, 0].ReadOnly = dg.Columns[colIndex].ReadOnly = true;
                    if (dgTxAccessTable.Rows.Count > 0)
                    {
                        dgTxAccessTable[colIndex, 0].Value = dg[colIndex, 0].Value;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Tab index 2 is the User Access Table. Its grid is rebuilt when UpdateUserAccess has
        /// emptied it to no rows, and then it is synced with the user list.
        /// </summary>
        private void tabControl2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((tabControl2.SelectedIndex == 2))
            {
                if (dgUserAccessTable.Rows.Count == 0)
                {
                    InitDGAccessTable(dgUserAccessTable);
                }
                UpdateUserAccess();
            }
        }

        /// <summary>
        /// Keeps the grids and buttons inside the form. The user access grid is wider because its
        /// tab has no Delete button. The left buttons stack upward from the bottom in 48-pixel
        /// steps, and the list box ends 10 pixels above Refresh.
        /// </summary>
        private void AccessControl_Resize(object sender, EventArgs e)
        {
            tabControl2.Width = this.Width - tabControl2.Left - 27;
            tabControl2.Height = this.Height - tabControl2.Top - 50;

            dgUserList.Width = tabControl2.Width - 112;
            dgUserList.Height = tabControl2.Height - 30;

            dgTxAccessTable.Width = tabControl2.Width - 112;
            dgTxAccessTable.Height = tabControl2.Height - 30;

            dgUserAccessTable.Width = tabControl2.Width - 3;
            dgUserAccessTable.Height = tabControl2.Height - 30;

            btnDelete_UserList.Left = tabControl2.Width - 94;
            btnDelete_TxAccessTable.Left = tabControl2.Width - 94;

            btnRefresh.Top = this.Height - 50 - 192;
            btnAddAll.Top = this.Height - 50 - 192;
            btnReadFromAS.Top = this.Height - 50 - 144;
            btnWriteToAS.Top = this.Height - 50 - 96;

            btnImport.Top = this.Height - 50 - 48;
            btnExport.Top = this.Height - 50 - 48;

            lbAccessServer.Height = btnRefresh.Top - lbAccessServer.Top - 10;
        }

        /// <summary>
        /// Removes the row of the first selected cell, but not the new row (index above Count-2),
        /// and renumbers the rest from 1. The matching access row goes at the next
        /// UpdateUserAccess. Any exception, such as having no selected cell, is swallowed.
        /// </summary>
        private void btnDelete_UserList_Click(object sender, EventArgs e)
        {
            try
            {
                var dg = dgUserList;
                int dgRowIndex = dg.SelectedCells[0].RowIndex;
                
                if (dgRowIndex < 0 || dgRowIndex > dg.Rows.Count - 2)
                {
                    return;
                }

                dg.Rows.RemoveAt(dgRowIndex);
                
                for (int i = 0; i < dg.Rows.Count - 1; i++)
                {
                    dg.Rows[i].Cells[0].Value = i + 1;
                }
            }
            catch
            {
            }
        }

        private void btnDelete_TxAccessTable_Click(object sender, EventArgs e)
        {
            try
            {
                var dg = dgTxAccessTable;
                int dgRowIndex = dg.SelectedCells[0].RowIndex;

                // Row 0, the group titles, can never be deleted. Any exception is swallowed.
                if (dgRowIndex <= 0 || dgRowIndex > dg.Rows.Count - 1)
                {
                    return;
                }

                dg.Rows.RemoveAt(dgRowIndex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Brings the user access grid in line with the user list: it adds, renames, resets or
        /// removes rows. Write, export and switching to the tab call it.
        /// </summary>
        public void UpdateUserAccess()
        {
            // With no users (only the new row) and nothing loaded, the grid is emptied completely,
            // title row included. The tab handler rebuilds it.
            if (dgUserList.RowCount <= 1 && UI_AccessStamp == 0)
            {
                dgUserAccessTable.Rows.Clear();
                return;
            }

            // Maps each username to its access row, starting from row 1 because row 0 holds
            // titles. The first row with a given name wins.
            var username_row_map = new Dictionary<string, int>();
            for (int i = 1; i < dgUserAccessTable.Rows.Count; i++)
            {
                var username = dgUserAccessTable[0, i].Value.GetString("");
                if (!username_row_map.ContainsKey(username))
                {
                    username_row_map.Add(username, i);
                }
            }

            for (int i = 0; i < dgUserList.Rows.Count - 1; i++)
            {
                string username = dgUserList[1, i].Value.GetString("");
                // The hidden columns give the name and admin state from the last sync. The copies
                // written just after make the next call compare against the current values.
                string origUsername = dgUserList[6, i].Value == null ? null : dgUserList[6, i].Value.GetString("");
                string isAdmin = dgUserList[4, i].Value == null ? "FALSE" : dgUserList[4, i].Value.GetString("").ToUpper();
                string origIsAdmin = dgUserList[7, i].Value == null ? "FALSE" : dgUserList[7, i].Value.GetString("").ToUpper();

                var right = UserAccessRight.Disabled;
                dgUserList[6, i].Value = username;
                dgUserList[7, i].Value = dgUserList[4, i].Value;
                dgUserList[8, i].Value = dgUserList[5, i].Value;

                // A user with no access row, for example one just typed in with no hidden name
                // yet, gets a new row. All of its groups are Control for an admin and Disabled
                // otherwise.
                if (origUsername == null || !username_row_map.ContainsKey(origUsername))
                {
                    DataGridViewRow row = new DataGridViewRow();
                    row.Height = dgUserAccessTable.RowTemplate.Height;
                    row.Tag = "0";
                    int row_index = dgUserAccessTable.Rows.Add(row);
                    dgUserAccessTable[0, row_index].Value = username;

                    for (int j = 1; j <= NUM_GROUPS; j++)
                    {
                        dgUserAccessTable[j, row_index] = new DataGridViewTextBoxCell();                            
                        right = UserAccessRight.Disabled;

                        if (isAdmin == "TRUE")
                            right = UserAccessRight.Control;
                        dgUserAccessTable[j, row_index].Tag = right;
                        dgUserAccessTable[j, row_index].Value = right.GetUserAccessRightDesc();

                        if (right == UserAccessRight.Control)
                        {
                            dgUserAccessTable[j, row_index].Style.BackColor = Color.FromArgb(118, 232, 94);
                        }
                        else if (right == UserAccessRight.View)
                        {
                            dgUserAccessTable[j, row_index].Style.BackColor = Color.FromArgb(153, 217, 234);
                        }
                        else
                        {
                            dgUserAccessTable[j, row_index].Style.BackColor = Color.FromArgb(255, 168, 168);
                        }
                    }
                }
                else
                {
                    int row_index = username_row_map[origUsername];

                    if (origUsername != username)
                    {
                        dgUserAccessTable[0, row_index].Value = username;
                    }

                    // A change of admin resets all 32 cells to Control when the user is now admin,
                    // or to Disabled when no longer. Rights are kept while the admin state is
                    // unchanged.
                    if (isAdmin != origIsAdmin)
                    {                            
                        if (isAdmin == "TRUE")
                            right = UserAccessRight.Control;                           

                        for (int j = 1; j <= NUM_GROUPS; j++)
                        {
                            dgUserAccessTable[j, row_index] = new DataGridViewTextBoxCell();
                            dgUserAccessTable[j, row_index].Tag = right;
                            dgUserAccessTable[j, row_index].Value = right.GetUserAccessRightDesc();

                            if (right == UserAccessRight.Control)
                            {
                                dgUserAccessTable[j, row_index].Style.BackColor = Color.FromArgb(118, 232, 94);
                            }
                            else if (right == UserAccessRight.View)
                            {
                                dgUserAccessTable[j, row_index].Style.BackColor = Color.FromArgb(153, 217, 234);
                            }
                            else
                            {
                                dgUserAccessTable[j, row_index].Style.BackColor = Color.FromArgb(255, 168, 168);
                            }
                        }
                    }

                    // Removing the entry leaves only access rows with no matching user in the map.
                    username_row_map.Remove(origUsername);
                }
            }

            if (username_row_map.Any())
            {
                // The leftover rows are removed highest index first, so earlier indices stay
                // valid. For example, leftovers at 2 and 5 are removed as 5, then 2.
                foreach (var value in from entry in username_row_map orderby entry.Value descending select entry.Value)
                {
                    dgUserAccessTable.Rows.RemoveAt(value);
                }
            }
        }

        /// <summary>
        /// A right click selects the entry under the pointer first, so the context menu and its
        /// handlers act on that entry.
        /// </summary>
        private void lbAccessServer_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var index = lbAccessServer.IndexFromPoint(e.Location);
                if (index >= 0 && index < lbAccessServer.Items.Count)
                {
                    lbAccessServer.SelectedIndex = lbAccessServer.IndexFromPoint(e.Location);
                    listboxContextMenu.Show();
                }
                else
                {
                    listboxContextMenu.Hide();
                }
            }
        }

        /// <summary>
        /// The hint appears only while the pointer is over an entry.
        /// </summary>
        private void lbAccessServer_MouseMove(object sender, MouseEventArgs e)
        {
            var index = lbAccessServer.IndexFromPoint(e.Location);
            if (index >= 0 && index < lbAccessServer.Items.Count)
            {
                toolTip.SetToolTip(lbAccessServer, "Right click for more control");
            }
            else
            {
                toolTip.Hide(lbAccessServer);
            }
        }

        /// <summary>
        /// Forgets both roles, clears the grids and the stamp, and raises the listener's flags. The
        /// mode-3 redraw with both addresses empty strips every prefix in the list box.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            AccessServerIP = string.Empty;
            AccessSlaveIP = string.Empty;
            InitMatrix();
            UI_AccessStamp = 0;

            udpAS.LoadAccessTable = true;
            udpAS.bRefresh = true;
            UpdateAccessServerIP(1 | 2);
        }

        /// <summary>
        /// Appends every listed transmitter (hlbTxList) not yet in the TX grid, with no group
        /// checked. The scan skips the title row and the new row.
        /// </summary>
        private void btnAddAll_Click(object sender, EventArgs e)
        {
            foreach (string txIP in hlbTxList)
            {
                var found = false;
                for (int i = 1; i < dgTxAccessTable.Rows.Count - 1; i++)
                {
                    if (dgTxAccessTable[0, i].Value != null)
                    {
                        if (dgTxAccessTable[0, i].Value.GetString("").Split(new[] { '\n', '\r' })[0] == txIP)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    AddTxAccessTableEntry(txIP + ":");
                }
            }
        }

        /// <summary>
        /// Loads an .acg file as written by ExportToFile; a file without an ac_timestamp line
        /// changes nothing.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "acg|*.acg";

            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            LoadAccessLines(File.ReadAllLines(dlg.FileName));
        }

        /// <summary>
        /// Set as the listener's callback with one access server's answers: timestamp, group list,
        /// tx list and user list, one a line. They replace the shown tables only when the timestamp
        /// is hex and newer than what is shown.
        /// </summary>
        private void UpdateAccessTable(string ip, string str)
        {
            // For example, with the stamp at 0, an answer stamped "F4240" loads. Another device
            // answering later with "F0000" is ignored because its stamp is not greater. An answer
            // with fewer than four lines is ignored.
            this.Invoke(new MethodInvoker(() =>
            {
                string[] values = str.Split('\n');
                ulong ts;

                if (values.Length >= 4 && ulong.TryParse(values[0], System.Globalization.NumberStyles.AllowHexSpecifier, null, out ts) && ts > UI_AccessStamp)
                {
                    LoadAccessLines(new[] { "ac_timestamp=" + values[0], "ac_grouplist=" + values[1], "ac_txlist=" + values[2], "ac_userlist=" + values[3] });
                }
            }));
        }

        /// <summary>
        /// Applies "key=value" lines. An ac_timestamp line clears the grids and sets the stamp, and
        /// the lines before it are ignored. The other keys may follow in any order. A stamp that is
        /// not hex makes Convert.ToUInt64 throw.
        /// </summary>
        private void LoadAccessLines(IEnumerable<string> lines)
        {
            bool bTimestampRead = false;

            foreach (var line in lines)
            {
                string[] info = line.Split('=');

                if (info[0].Equals("ac_timestamp"))
                {
                    ulong ts = Convert.ToUInt64(info[1], 16);
                    InitMatrix();
                    bTimestampRead = true;
                    UI_AccessStamp = ts;
                }
                else if (bTimestampRead)
                {
                    if (info[0].Equals("ac_txlist"))
                    {
                        // Each TX entry is "addressHex:groupMask", as written by the TX save.
                        foreach (string entry in info[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var entryBuffer = entry.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (entryBuffer.Length >= 2)
                            {
                                var ipBytesString = entryBuffer[0];
                                var groupHex = entryBuffer[1];
                                // Reverses the address bytes back. For example, "0A00A8C0" gives
                                // 192.168.0.10.
                                var ipString = new IPAddress(StringToByteArray(ipBytesString).Reverse().ToArray()).ToString();
                                if (!hdgTxList.Contains(ipString))
                                {
                                    hdgTxList.Add(ipString);
                                    var groupBits = HexStringToBinaryString(groupHex);
                                    var sb = new StringBuilder();

                                    // The bits are read from the last to the first, and a set bit
                                    // at j means group 32-j, so the lowest bit is group 1. For
                                    // example, mask "00000005" gives groups 1 and 3, passed on as
                                    // "1,3,".
                                    for (int j = groupBits.Length - 1; j >= 0; --j)
                                    {
                                        if (groupBits[j] == '1')
                                        {
                                            sb.AppendFormat("{0},", (NUM_GROUPS - j));
                                        }
                                    }

                                    AddTxAccessTableEntry(string.Format("{0}:{1}", ipString, sb.ToString()));
                                }
                            }                                
                        }
                    }
                    else if (info[0].Equals("ac_userlist"))
                    {
                        // Each user entry is "user:pass:mask0:mask1", optionally followed by
                        // ":level" and ":E".
                        foreach (string entry in info[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var entryBuffer = entry.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (entryBuffer.Length >= 4)
                            {
                                var username = entryBuffer[0];
                                if (!hdgUserList.Contains(username))
                                {
                                    hdgUserList.Add(username);
                                    var password = entryBuffer[1];
                                    var cell0 = entryBuffer[2];
                                    var cell1 = entryBuffer[3];
                                    var lvl = "0";
                                    var exclusive = "0";
                                    if (entryBuffer.Length > 4)
                                    {
                                        lvl = entryBuffer[4];
                                    }

                                    if (entryBuffer.Length > 5)
                                    {
                                        exclusive = entryBuffer[5];
                                    }

                                    var sb = new StringBuilder();
                                    var isAdmin = 0;                                        
                                    var isExclusive = 0;
                                    if (exclusive == "E")
                                    {
                                        isExclusive = 1;
                                    }

                                    // Two X masks mark an admin: level 2 and right 2 in every
                                    // group.
                                    if (cell0 == "XXXXXXXX" && cell1 == "XXXXXXXX")
                                    {
                                        lvl = "2";
                                        isAdmin = 1;
                                        for (int j = 0; j < NUM_GROUPS; ++j)
                                        {
                                            sb.Append("2,");
                                        }
                                    }
                                    else
                                    {
                                        // A single X mask counts as all 32 bits set.
                                        if (cell0 == "XXXXXXXX")
                                        {
                                            cell0 = "FFFFFFFF";
                                        }

                                        if (cell1 == "XXXXXXXX")
                                        {
                                            cell1 = "FFFFFFFF";
                                        }

                                        var bitString0 = HexStringToBinaryString(cell0);
                                        var bitString1 = HexStringToBinaryString(cell1);

                                        // An entry whose masks are not 32 bits is skipped, though
                                        // its name stays in hdgUserList.
                                        if (bitString0.Length != NUM_GROUPS || bitString1.Length != NUM_GROUPS)
                                        {
                                            continue;
                                        }                                            

                                        // Builds the rights from group 1 upward: 2 if the bit is
                                        // set in mask1, otherwise 1 if it is set in mask0,
                                        // otherwise 0. For example, mask0 00000001 and mask1
                                        // 00000004 give "1,0,2,0,...".
                                        for (int j = (bitString0.Length - 1); j >= 0; --j)
                                        {
                                            var level = bitString1[j] == '1' ? 2 : 0;

                                            if (level == 0)
                                            {
                                                level = bitString0[j] == '1' ? 1 : 0;
                                            }

                                            sb.AppendFormat("{0},", level);
                                        }
                                    }
                                    // Rebuilds the entry in the layout AddUserListEntry parses,
                                    // joining name and password with '|'.
                                    AddUserListEntry(string.Format("{0}|{1}:{2}:{3}:{4}:{5}", username, password, sb.ToString(), isAdmin, lvl, isExclusive));
                                }
                            }
                        }
                    }
                    else if (info[0].Equals("ac_grouplist"))
                    {
                        UpdateGroupTitle(info[1]);
                    }
                }
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            ExportToFile();
        }

        /// <summary>
        /// Writes ac_timestamp, ac_txlist, ac_userlist and ac_grouplist lines in the encodings the
        /// write path uses, but without shell quoting. Each list is built in its own try, and a
        /// failing one is left out of the file. The timestamp line comes first, so importing still
        /// clears the grids.
        /// </summary>
        void ExportToFile()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "acg|*.acg";

            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            // Syncs the access grid with the user list before it is encoded.
            UpdateUserAccess();

            double seconds = (DateTime.Now - new DateTime(2000, 1, 1, 0, 0, 0)).TotalSeconds;
            var sHex = string.Format("{0:X}", Convert.ToUInt64(seconds));
            var sb = new StringBuilder();

            sb.Append("ac_timestamp=" + sHex + "\n");
            dgTxAccessTable.EndEdit();

            try
            {
                var dg = dgTxAccessTable;
                var sbTX = new StringBuilder();

                // Same row rules and address encoding as the TX save: locked white address cells,
                // parseable addresses only, and reversed bytes in hex.
                foreach (DataGridViewRow row in dg.Rows)
                {
                    if (row.Cells[0].Value != null)
                    {
                        row.Cells[0].ReadOnly = true;
                        row.Cells[0].Style.BackColor = Color.White;
                        IPAddress tmp;

                        if (IPAddress.TryParse(row.Cells[0].Value.GetString("").Split(new[] { '\n', '\r' })[0], out tmp))
                        {
                            IList<string> buf = new List<string>();
                            for (int i = 1; i < NUM_GROUPS + 1; i++)
                            {
                                if (row.Cells[i].GetType() == typeof(DataGridViewImageCell))
                                {
                                    buf.Add(i.ToString());
                                }
                            }

                            byte[] ipBytes = tmp.GetAddressBytes().Reverse().ToArray();
                            sbTX.AppendFormat("{0}:{1},", ByteArrayToString(ipBytes), NetUserAccessListener.FormatGroupString(buf));
                        }
                    }
                }

                if (sbTX.Length > 1)
                {
                    sbTX.Remove(sbTX.Length - 1, 1);
                }

                sb.Append("ac_txlist="+ sbTX.ToString()+"\n");
            }
            catch { }

            dgUserList.EndEdit();
            dgUserAccessTable.EndEdit();

            try
            {
                var dg = dgUserAccessTable;
                var sbUL = new StringBuilder();
                var adminList = new List<string>();

                // The same admin and exclusive normalisation as the user save, which also changes
                // the grid.
                for (int i = 0; i < dgUserList.Rows.Count - 1; i++)
                {
                    if (dgUserList[4, i].Value.GetString("False").ToUpper() == "TRUE")
                    {
                        adminList.Add(dgUserList[1, i].Value.GetString(""));
                        dgUserList[3, i].Tag = 2;
                        dgUserList[3, i].Value = strPrivilegeList[2];
                        dgUserList[5, i].ReadOnly = false;
                    }
                    else
                    {
                        if (dgUserList[3, i].Tag.ParseInt(0) != 2)
                        {
                            dgUserList[5, i].Value = false;
                            dgUserList[5, i].ReadOnly = true;
                        }
                    }
                }

                foreach (DataGridViewRow row in dg.Rows)
                {
                    if (row.Cells[0].Value != null)
                    {
                        var username = row.Cells[0].Value.GetString("");
                        var password = string.Empty;
                        var privilege = 0;
                        var isExclusive = 0;

                        foreach (DataGridViewRow dRow in dgUserList.Rows)
                        {
                            if (dRow.Cells[1].Value != null)
                            {
                                if (username == dRow.Cells[1].Value.GetString(""))
                                {
                                    password = dRow.Cells[2].Value.GetString("");
                                    privilege = dRow.Cells[3].Tag.ParseInt(0);
                                    if (dRow.Cells[5].Value.GetString("False").ToUpper() == "TRUE")
                                    {
                                        isExclusive = 1;
                                    }
                                    break;
                                }
                            }
                        }

                        // Same entries as the user save: X masks for admins, with ":9:E" when
                        // exclusive, and two bit masks plus the level otherwise.
                        if (adminList.Contains(username))
                        {
                            if (privilege == 2 && isExclusive != 0)
                            {
                                sbUL.AppendFormat("{0}:{1}:XXXXXXXX:XXXXXXXX:9:E,",
                                    username, password);
                            }
                            else
                            {
                                sbUL.AppendFormat("{0}:{1}:XXXXXXXX:XXXXXXXX,",
                                    username, password);
                            }
                        }
                        else
                        {
                            uint[] cells = new uint[2];
                            for (int i = 1; i < NUM_GROUPS + 1; i++)
                            {
                                var cell = row.Cells[i];
                                var right = UserAccessRight.Disabled;
                                if (cell.Tag != null)
                                {
                                    right = (UserAccessRight)cell.Tag;
                                }

                                var action = (int)right;
                                if (action == (int)UserAccessRight.View || action == (int)UserAccessRight.Control)
                                {
                                    cells[action - 1] |= (uint)(1 << (i - 1));
                                }
                            }
                            if (privilege == 2 && isExclusive != 0)
                            {
                                sbUL.AppendFormat("{0}:{1}:{2:X8}:{3:X8}:{4}:E,",
                                    username, password, cells[0], cells[1], privilege);
                            }
                            else
                            {
                                sbUL.AppendFormat("{0}:{1}:{2:X8}:{3:X8}:{4},",
                                    username, password, cells[0], cells[1], privilege);
                            }

                        }
                    }
                }

                if (sbUL.Length > 1)
                {
                    sbUL.Remove(sbUL.Length - 1, 1);
                }

                sb.Append("ac_userlist="+sbUL.ToString()+"\n");
            }
            catch { }

            try
            {
                var dg = dgTxAccessTable;
                var sbDT = new StringBuilder();

                // The 32 titles in column order, with empty names keeping their place.
                for (int i = 1; i < NUM_GROUPS + 1; i++)
                {
                    var groupName = dg[i, 0].Value.GetString("").Split(new[] { '\n', '\r' });

                    if (groupName.Length > 1)
                    {
                        sbDT.Append(groupName[1]);
                    }

                    sbDT.Append(",");
                }

                if (sbDT.Length > 1)
                {
                    sbDT.Remove(sbDT.Length - 1, 1);
                }

                sb.Append("ac_grouplist=" + sbDT.ToString() + "\n");
            }
            catch { }

            using (StreamWriter sw = new StreamWriter(dlg.FileName))
            {
                // WriteLine adds one more line break after the last "\n". LoadAccessLines matches
                // no key on that blank line and ignores it.
                sw.WriteLine(sb);
                sw.Close();
            }
        }            
    }
}
