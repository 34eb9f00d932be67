/*
 * A dialog that picks one local IPv4 address and returns it in selected_ip. On load it gathers the
 * unicast addresses of all interfaces, drops loopback and anything that is not four dotted numbers
 * from 0 to 255, and lists the rest as "description [address]". When there is nothing to choose it
 * closes with OK at once; otherwise the combo box enables OK_Button, and OK cuts the address back
 * out of the chosen entry.
 */
using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace AccessControl
{
    public partial class NIC : Form
    {
        private string pos;
        private int selected_index;
        public string selected_ip;
        /// <summary>
        /// Interfaces are read once, when the form object is built, not when it loads.
        /// </summary>
        public NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
        IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();

        public NIC()
        {
            InitializeComponent();
        }

        private void NIC_Load(object sender, EventArgs e)
        {
            // With zero or one interface there is nothing to choose, so the dialog returns OK and
            // leaves selected_ip as it was.
            if (nics.Length <= 1)
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            SortedList sl = new SortedList();

            ComboBox1.Items.Clear();

            foreach (NetworkInterface ni in nics)
            {
                foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                {
                    bool valid;
                    if (ip.Address.GetString("127.0.0.1").Equals("127.0.0.1"))
                    {
                        valid = false;
                    }
                    else
                    {
                        string[] ss = ip.Address.ToString().Split('.');
                        if (ss.Length != 4) valid = false;
                        else
                        {
                            valid = true;
                            int v;
                            foreach (string s in ss)
                            {
                                v = s.ParseInt(-1);
                                if (v < 0 || v > 255)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (valid)
                    {
                        sl.Add(ip.Address.ToString(), ni.Description + " [" + ip.Address.ToString() + "]");
                    }
                }
            }

            if (sl.Count <= 0)
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            else if (sl.Count == 1)
            {
                // A single usable address is taken without showing the dialog.
                selected_ip = sl.GetKey(0).ToString();
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            else
            {
                int selected = -1;
                int first_10_net = -1;
                for (int i = 0; i <= sl.Count - 1; i++)
                {
                    ComboBox1.Items.Add(sl.GetByIndex(i));

                    if (selected == -1)
                    {
                        // A selected_ip set before loading is preselected. Failing that, the first
                        // 10.x address is preselected. Failing both, nothing is selected and OK
                        // stays disabled.
                        if (sl.GetKey(i).Equals(selected_ip)) selected = i;
                    }

                    if (first_10_net == -1)
                    {
                        // Every key is a valid dotted address of at least seven characters, so the
                        // three-character prefix is in range.
                        if (sl.GetKey(i).ToString().Substring(0, 3).Equals("10.")) first_10_net = i;
                    }
                }
                if (selected >= 0)
                {
                    ComboBox1.SelectedIndex = selected;
                }
                else if (first_10_net >= 0)
                {
                    ComboBox1.SelectedIndex = first_10_net;
                }
                OK_Button.Focus();
            }
        }

        private void ComboBox1_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(((ComboBox)sender).Text))
            {
                OK_Button.Enabled = true;
                selected_index = ((ComboBox)sender).SelectedIndex;
            }
            else
            {
                OK_Button.Enabled = false;
            }
        }

        private void OK_Button_Click(object sender, EventArgs e)
        {
            selected_ip = ComboBox1.Items[selected_index].ToString();
            selected_ip = selected_ip.Substring(selected_ip.IndexOf("[", 0) + 1, selected_ip.IndexOf("]", 0) - selected_ip.IndexOf("[", 0) - 1);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void Cancel_Button_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
