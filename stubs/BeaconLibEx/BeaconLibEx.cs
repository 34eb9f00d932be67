// Stand-in for the device maker's BeaconLibEx library, which no registry serves. It holds only the
// members AccessControl calls, and builds and reads the wire format of shared/DESIGN.md.
using System;
using System.Collections;
using System.Text;

namespace BeaconLibEx
{
    public static class NetUtil
    {
        private static ushort sequence;

        /// <summary>
        /// "AV9z", 0xFF 0xFF, reply port, sequence, type and payload length (all big-endian), then
        /// the payload.
        /// </summary>
        private static byte[] FormatMessage(ushort port, ushort type, byte[] payload)
        {
            byte[] bs = new byte[14 + payload.Length];
            Encoding.ASCII.GetBytes("AV9z").CopyTo(bs, 0);
            bs[4] = bs[5] = 0xFF;
            sequence++;
            ushort[] fields = new ushort[] { port, sequence, type, (ushort)payload.Length };
            for (int i = 0; i < fields.Length; i++)
            {
                bs[6 + 2 * i] = (byte)(fields[i] >> 8);
                bs[7 + 2 * i] = (byte)fields[i];
            }
            payload.CopyTo(bs, 14);
            return bs;
        }

        public static byte[] FormatDiscoveryMessage(ushort port, byte[] payload)
        {
            return FormatMessage(port, 0x0001, payload ?? new byte[0]);
        }

        /// <summary>
        /// The payload is a reply flag, two zero bytes and the command text.
        /// </summary>
        public static byte[] FormatConsoleCommandMessage(ushort port, string command, bool waitForResponse)
        {
            byte[] text = Encoding.Default.GetBytes(command);
            byte[] payload = new byte[3 + text.Length];
            payload[0] = (byte)(waitForResponse ? 1 : 0);
            text.CopyTo(payload, 3);
            return FormatMessage(port, 0x0002, payload);
        }

        public static bool CheckHeader(byte[] bs, int offset)
        {
            return bs != null && bs.Length >= offset + 4 && Encoding.ASCII.GetString(bs, offset, 4) == "AV9z";
        }
    }

    /// <summary>
    /// One device as its beacon describes it.
    /// </summary>
    public class AVInfo
    {
        public byte[] rawData;
        public string ip;
        public string name;
        public int type_id;
        public long ticks;
        public string status;

        public AVInfo(int type_id)
        {
            this.type_id = type_id;
        }

        /// <summary>
        /// Bit 1 of beacon byte 19 marks a master or slave access server.
        /// </summary>
        public bool IsAccessServer()
        {
            return rawData != null && rawData.Length > 19 && (rawData[19] & 2) != 0;
        }
    }

    /// <summary>
    /// The devices seen, keyed by IP.
    /// </summary>
    public static class AV950
    {
        public static SortedList slTxList = new SortedList();
        public static SortedList slRxList = new SortedList();
    }

    public static class Logger
    {
        public static void ToLog(string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
        }
    }
}
