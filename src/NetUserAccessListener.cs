/*
 * Talks to devices over UDP: it announces itself by multicast, listens for device announcements,
 * runs console commands on devices and sends text commands. Start launches a receive thread
 * (TStart) and a discovery sender, and both share one socket bound to LocalIP:Port and joined to
 * 225.1.0.0. Each accepted announcement is stored under mxMutex in a list keyed by IP. A device's
 * first sighting raises UpdateDeviceList; for an access server, a worker thread also reads three
 * settings through ConsoleAPI and passes the joined text to UpdateAccessTable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using BeaconLibEx;

namespace AccessControl
{
    public delegate void UpdateAccessTableDelegate(string ip, string str);
    public delegate void UpdateDeviceListDelegate();

    public class NetUserAccessListener
    {
        /// <summary>
        /// Both callbacks must be assigned before Start, because they are invoked without a null
        /// check and from worker threads rather than the creating thread.
        /// </summary>
        public UpdateAccessTableDelegate UpdateAccessTable;
        public UpdateDeviceListDelegate UpdateDeviceList;

        private UdpClient udpClient;

        public const string CMD_ECHO_REQ = "0800";
        public const string CMD_ECHO_RESP = "0810";
        public const string CMD_LOGIN_REQ = "0200";
        public const string CMD_LOGIN_RESP = "0210";
        public const string CMD_QUERY_ACCESSTABLE_REQ = "0300";
        public const string CMD_QUERY_ACCESSTABLE_RESP = "0310";
        public const string CMD_UPDATE_ACCESSTABLE_REQ = "0400";
        public const string CMD_UPDATE_ACCESSTABLE_RESP = "0410";

        /// <summary>
        /// Sequence number for ConsoleAPI requests; it cycles from 1 to 0xFFFE and is written
        /// big-endian into bytes 8–9.
        /// </summary>
        ushort SequenceID;

        public bool UpdateAccessTableOK { get; set; }
        public string LocalIP { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Setting this makes the discovery sender resend early; the sender clears it again.
        /// </summary>
        public bool bRefresh { get; set; }

        /// <summary>
        /// Parsing throws if localIP is not a valid address. ReuseAddress lets other sockets share
        /// the port, and the multicast group is joined on the bound interface.
        /// </summary>
        public NetUserAccessListener(string localIP, int port)
        {
            LocalIP = localIP;
            UpdateAccessTableOK = false;
            Port = port;
            udpClient = new UdpClient();
            IPEndPoint bindEP = new IPEndPoint(IPAddress.Parse(localIP), port);
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(bindEP);
            udpClient.JoinMulticastGroup(IPAddress.Parse("225.1.0.0"), bindEP.Address);
            SequenceID = 0;
        }

        public void Start()
        {
            new Thread(new ThreadStart(TStart)) { IsBackground = true }.Start();

            Task.Run(() =>
            {
                // The discovery message is built once, with this socket's bound port, and is
                // resent unchanged.
                byte[] bs = NetUtil.FormatDiscoveryMessage((ushort)((IPEndPoint)udpClient.Client.LocalEndPoint).Port, null);
                IPEndPoint DesIP = new IPEndPoint(IPAddress.Parse("225.1.0.0"), 48689);
                while (true)
                {
                    try
                    {
                        udpClient.Send(bs, bs.Length, DesIP);
                    }
                    catch (Exception ex)
                    {
                        Logger.ToLog(ex.ToString());
                    }
                    // Waits in five one-second steps between sends, checking bRefresh before each
                    // step. A set flag is cleared and causes a send within about a second, instead
                    // of up to five.
                    for (int i = 0; i < 5; i++)
                    {
                        if (bRefresh)
                        {
                            bRefresh = false;
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
            });
        }

        public byte[] AccessTableConsoleCommand
        {
            get
            {
                // Reads three settings in one shell command, joined by newlines, and asks for a
                // response.
                return FormatConsoleCommand("echo -e \"`astparam g ac_timestamp`\n`astparam g ac_txlist`\n`astparam g ac_userlist`\"", true);
            }
        }

        public byte[] FormatConsoleCommand(string command, bool waitForResponse = false)
        {
            return BeaconLibEx.NetUtil.FormatConsoleCommandMessage((ushort)((IPEndPoint)udpClient.Client.LocalEndPoint).Port, command, waitForResponse);
        }

        /// <summary>
        /// Setting true forgets every device seen, so the next announcement from each is treated as
        /// new again. That re-raises UpdateDeviceList and, for access servers, re-reads the access
        /// table; setting false does nothing.
        /// </summary>
        public bool LoadAccessTable
        {
            set
            {
                if (value)
                {
                    _update_flag_table.Clear();
                }
            }
        }

        private Dictionary<string, bool> _update_flag_table = new Dictionary<string, bool>();

        private void TStart()
        {
            LoadAccessTable = true;

            _update_flag_table.Clear();

            while (true)
            {
                try
                {
                    // Poll takes microseconds, here 1 ms, so the loop comes round often even when
                    // idle.
                    if (udpClient.Client.Poll(1000, SelectMode.SelectRead))
                    {
                        IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, Port);

                        byte[] bs = udpClient.Receive(ref remoteEndPoint);

                        if (!NetUtil.CheckHeader(bs, 0)) continue;
                        if (bs.Length < 12) continue;

                        string ip = remoteEndPoint.Address.ToString();
                        // Bytes 10–11 hold the message type; only 0x8001 announcements of at least
                        // 84 bytes are handled, and all others are dropped.
                        if (bs[10] == 0x80 && bs[11] == 0x01)
                        {
                            if (bs.Length < 84) continue;

                            int k = 12;

                            k += 2;

                            // Only devices with 'T' at byte 14 and bit 0 of byte 19 set are taken;
                            // the name is the 20 bytes at offset 64 with trailing NULs removed.
                            if (bs[k] != 'T') continue;
                            if ((bs[19] & 1) == 0) continue;

                            AVInfo ai = new AVInfo(0);
                            ai.rawData = new byte[bs.Length];
                            Array.Copy(bs, ai.rawData, bs.Length);
                            ai.ip = ip;
                            ai.name = System.Text.Encoding.Default.GetString(bs, 64, 20).TrimEnd(new char[] { (char)0x00 });

                            // The lists are shared, so the entry is written while holding mxMutex;
                            // a newer announcement from the same IP replaces the stored one and
                            // refreshes its ticks.
                            AccessControl.mxMutex.WaitOne();

                            SortedList sl = null;
                            if (bs[k] == 'T')
                            {
                                ai.type_id = 1;
                                sl = AV950.slTxList;
                            }
                            else if (bs[k] == 'R')
                            {
                                ai.type_id = 2;
                                sl = AV950.slRxList;
                            }

                            ai.ticks = DateTime.Now.Ticks;
                            ai.status = "1";

                            if (!sl.ContainsKey(ai.ip)) sl.Add(ai.ip, ai);
                            else sl[ai.ip] = ai;

                            AccessControl.mxMutex.ReleaseMutex();

                            // _update_flag_table marks IPs already handled, so each device
                            // triggers the list update once, and an access server triggers one
                            // access-table read once, until LoadAccessTable is set.
                            if (ai.IsAccessServer())
                            {
                                if (!_update_flag_table.ContainsKey(ai.ip))
                                {
                                    _update_flag_table.Add(ai.ip, true);
                                    UpdateDeviceList();

                                    var t = new Thread(new ParameterizedThreadStart(ThreadGetAccess))
                                    {
                                        IsBackground = true
                                    };
                                    t.Start(ai.ip);
                                }
                            }
                            else
                            {
                                if (!_update_flag_table.ContainsKey(ai.ip))
                                {
                                    _update_flag_table.Add(ai.ip, true);
                                    UpdateDeviceList();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.ToLog(ex.ToString());

                    // After any failure the socket is rebuilt on the same address and port after
                    // five seconds, as the constructor builds it.
                    udpClient.Client.Dispose();
                    Thread.Sleep(5000);
                    udpClient = new UdpClient();
                    IPEndPoint bindEP = new IPEndPoint(IPAddress.Parse(LocalIP), Port);
                    udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpClient.Client.Bind(bindEP);
                    udpClient.JoinMulticastGroup(IPAddress.Parse("225.1.0.0"), bindEP.Address);
                }
            }
        }

        /// <summary>
        /// Runs a console command on one device over its own socket to port 48689 and returns the
        /// reply text. If no valid reply arrives within three tries of ms_timeout each, it returns
        /// defaultStr; at 500 ms that takes up to about 1.5 s.
        /// </summary>
        public string ConsoleAPI(string ipaddr, string cmdAPI, string defaultStr = "", int ms_timeout = 500)
        {
            UdpClient udpClient = new UdpClient();
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Parse(ipaddr), 48689);
            int j = Encoding.Default.GetByteCount(cmdAPI);
            byte[] data = new byte[17 + j];
            udpClient.Connect(remoteEndPoint);
            // Request layout: "AV9z", 0xFFFF, two zero bytes, sequence in bytes 8–9, type 0x0002
            // in 10–11, big-endian length in 12–13, bytes 1,0,0 in 14–16, then the command text.
            Array.Copy(Encoding.Default.GetBytes("AV9z"), data, 4);
            data[4] = 0xff;
            data[5] = 0xff;
            data[6] = 0x00;
            data[7] = 0x00;
            data[10] = 0x00;
            data[11] = 0x02;
            // The length counts the command plus bytes 14–16: a 10-byte command gives 13, so bytes
            // 12–13 are 0 and 13, and the packet is 27 bytes.
            data[12] = (byte)((j + 3) / 256);
            data[13] = (byte)((j + 3) % 256);
            data[14] = 1;
            data[15] = 0;
            data[16] = 0;
            Array.Copy(Encoding.Default.GetBytes(cmdAPI), 0, data, 17, j);

            for (int retry = 0; retry < 3; retry++)
            {
                // Each try gets a fresh sequence number; after 0xFFFE it restarts at 1, so 0 and
                // 0xFFFF are never sent.
                if (SequenceID == 0xFFFE)
                {
                    SequenceID = 0x0;
                }
                SequenceID++;
                data[8] = (byte)((SequenceID) / 256);
                data[9] = (byte)((SequenceID) % 256);
                udpClient.Send(data, 17 + j);

                if (udpClient.Client.Poll(ms_timeout * 1000, SelectMode.SelectRead))
                {
                    try
                    {
                        // A device whose console port is closed answers with ICMP port
                        // unreachable, which makes Receive throw; that counts as a failed try.
                        byte[] data2 = udpClient.Receive(ref remoteEndPoint);

                        // A reply must start with "AV9z" and carry type 0x8002, with a big-endian
                        // payload length at bytes 12–13 and the text from byte 14. Anything else,
                        // or a length running past the datagram's end (which throws), moves on to
                        // the next try.
                        if (data2.Length < 14) continue;
                        if (Encoding.Default.GetString(data2, 0, 4) != "AV9z") continue;
                        if (data2[10] != 0x80 || data2[11] != 0x02) continue;

                        int k = data2[12] * 256 + data2[13];

                        if (k > 0)
                        {
                            string reply = Encoding.Default.GetString(data2, 14, k);
                            udpClient.Close();
                            return reply;
                        }
                        else
                        {
                            udpClient.Close();
                            return "";
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            udpClient.Close();
            return defaultStr;
        }

        private void ThreadGetAccess(Object o)
        {
            string ip = (string)o;

            // Failed queries fall back to bare newlines, so the combined text keeps an empty line
            // for each missing value; UpdateAccessTable runs on this worker thread.
            string data = ConsoleAPI(ip, "echo -e \"`astparam g ac_timestamp`\n`astparam g ac_grouplist`\"", "\n\n", 500);
            data += ConsoleAPI(ip, "echo -e \"`astparam g ac_txlist`\"", "\n", 500);
            data += ConsoleAPI(ip, "echo -e \"`astparam g ac_userlist`\"", "\n", 500);

            UpdateAccessTable(ip, data);
        }


        public void SendMessage(string targetIP, string cmd, string msg)
        {
            IPAddress resultIP;
            if (IPAddress.TryParse(targetIP, out resultIP))
            {
                // The command code is padded with spaces to 20 characters ahead of the message,
                // for example "0400" plus 16 spaces. Target addresses that do not parse are
                // ignored, and the message goes to port 48688.
                msg = string.Format("{0}{1}", FormatHeaderString(cmd), msg);
                SendMessage(new IPEndPoint(resultIP, 48688), msg);
            }
        }
        public void SendMessage(IPEndPoint targetEP, string msg)
        {
            byte[] bs = Encoding.Default.GetBytes(msg);
            udpClient.Send(bs, bs.Length, targetEP);
        }
        public void SendMessage(IPEndPoint targetEP, byte[] bs)
        {
            udpClient.Send(bs, bs.Length, targetEP);
        }

        public string FormatHeaderString(string cmdString)
        {
            return cmdString.PadRight(20, ' ');
        }

        public static String FormatGroupString(IList<string> list)
        {
            // Builds a 32-bit mask in which group number n (1–32) sets bit n-1, printed as eight
            // hex digits: ["1","3"] gives 5, "00000005". Non-numbers and values below 1 are
            // skipped.
            uint v = 0;
            foreach (string s in list)
            {
                int i = 0;
                if (int.TryParse(s, out i))
                {
                    i--;
                    if (i >= 0) v += 1U << i;
                }
            }
            return string.Format("{0:X8}", v);
        }
    }
}
