/*
 * Access-right helpers: looking up a name from numeric text, cycling through rights, and loading
 * an access table file into a dictionary keyed by the text before a colon.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AccessControl
{
    public static class UserAccessUtil
    {
        private static readonly string[] UserAccessRightNames = new string[] { "Disabled", "View", "Control" };

        public const string USER_CONFIG_FILE = "user_config.txt";
        public const string USER_ACCESS_TABLE_FILE = "user_access_table.txt";
        public const string TX_ACCESS_TABLE_FILE = "tx_access_table.txt";
        public const string ACCESS_SERVER_IP_FILE = "access_server_ip.txt";

        /// <summary>
        /// "1" gives "View"; text that is not a number, or is outside 0–2, gives an empty string.
        /// </summary>
        public static string GetUserAccessDesc(string v)
        {
            int index = 0;
            if (!int.TryParse(v, out index))
            {
                return "";
            }
            if (index < 0 || index >= UserAccessRightNames.Length)
            {
                return "";
            }
            else
            {
                return UserAccessRightNames[index];
            }
        }
        public static Dictionary<string, string[]> GetAccessTable(string configFile)
        {
            Dictionary<string, string[]> accessTable = new Dictionary<string, string[]>();
            if (File.Exists(configFile))
            {
                using (StreamReader reader = new StreamReader(configFile))
                {
                    while (true)
                    {
                        string str = reader.ReadLine();
                        if (str == null)
                        {
                            break;
                        }
                        // A line counts only if it has exactly one colon and exactly 32 non-empty
                        // comma-separated values after it; other lines are skipped. A later line
                        // for the same key replaces an earlier one, and a missing file gives an
                        // empty table.
                        String[] ss = str.Split(':');
                        if (ss.Length == 2)
                        {
                            string[] result = ss[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (result.Length == 32)
                            {
                                if (accessTable.ContainsKey(ss[0])) accessTable[ss[0]] = result;
                                else accessTable.Add(ss[0], result);
                            }
                        }
                    }
                }
            }
            return accessTable;
        }

        public static UserAccessRight FetchNext(UserAccessRight right)
        {
            int i = (int)right + 1;
            // Cycles Disabled to View to Control, then back to Disabled.
            if (i > 2) i = 0;
            return (UserAccessRight)i;
        }
        public static String GetUserAccessRightDesc(this UserAccessRight right)
        {
            // The "G" format yields the member name, so Control gives "Control"; a value with no
            // member gives its number.
            return right.ToString("G");
        }
    }
}
