/*
 * Builds UTF-8 AT command bytes for the Bluetooth module and records the last HM command in shared
 * static state. CurrentDevice picks the dialect: HM modules get their own search and connect
 * strings, and any other value gets the generic SCAN commands. Each HM builder sets CurrentCmd
 * before it returns, so CurrentCmd names the HM command built most recently.
 */
using System;
using System.Text;

namespace CydaRel.Util
{
    class Receiver_CMD
    {

        /// <summary>
        /// Empty by default, which never equals HMDEVICE, so the generic commands are used until it
        /// is set.
        /// </summary>
        public static string CurrentDevice = "";

        /// <summary>
        /// Not changed by the generic branches, so after a generic search or connect it still holds
        /// the previous HM command.
        /// </summary>
        public static string CurrentCmd = "";

        public const string SCAN_START = "+SCAN:";
        public const string SCAN_FINISH = "SCAN END";
        public const string SCAN_COMPLET = "SCAN Completed";
        public const string CONN_SUCCESS = "OK";

        public const string HMDEVICE = "HMSoft";//HM设备
        public const string HMCONN_SUCCESS = "DATA-OK";

        private static byte[] Res(string data)
        {
            return Encoding.UTF8.GetBytes(data);
        }

        public static byte[] SearchDeviceSpp()
        {
            return Res("AT+SCAN?\r\n");
        }

        public static byte[] SearchDeviceBle()
        {
            // HM modules search with AT+DISC? and record it; others get AT+SCAN? without touching
            // CurrentCmd.
            if (CurrentDevice.Equals(HMDEVICE))//HM设备
            {
                CurrentCmd = HMSearch;
                return Res(HMSearch);
            }
            else
            {
                return Res("AT+SCAN?\r\n");
            }
        }
        public static byte[] Conn(string mac)
        {
            if (CurrentDevice.Equals(HMDEVICE))//HM设备
            {
                CurrentCmd = HMConn;
                // The HM connect string puts the mac between fixed text and has no line ending.
                // CurrentCmd is set to the HMConn marker, not to the text that is sent.
                return Res("AT+CO0" + mac + "00060009WR");
            }
            else
            {
                return Res("AT+SCAN=" + mac + "\r\n");
            }
        }

        //HM设备
        public const string HMSEARCHING = "OK+DISCS";
        public const string HMSCANFINISHED = "OK+DISCE";
        public const string GetRole = "AT+ROLE?\r\n";
        public const string GetIMME = "AT+IMME?\r\n";
        public const string SetRole = "AT+ROLE1\r\n";
        public const string SetIMME = "AT+IMME1\r\n";
        public const string ReSet = "AT+RESET\r\n";
        public const string HMSearch = "AT+DISC?\r\n";
        public const string HMVersion = "AT+VERS?\r\n";
        /// <summary>
        /// This marker is only stored in CurrentCmd by Conn; it is never sent to the module itself.
        /// </summary>
        public const string HMConn = "HMConn";
        public static byte[] GetHMVersion()
        {
            CurrentCmd = HMVersion;
            return Res(HMVersion);
        }
        public static byte[] GetIMMEState()
        {
            CurrentCmd = GetIMME;
            return Res(GetIMME);
        }
        public static byte[] SetIMMEState()
        {
            CurrentCmd = SetIMME;
            return Res(SetIMME);
        }
        public static byte[] GetROLEState()
        {
            CurrentCmd = GetRole;
            return Res(GetRole);
        }
        public static byte[] SetROLEState()
        {
            CurrentCmd = SetRole;
            return Res(SetRole);
        }
        public static byte[] ReSetHM()
        {
            CurrentCmd = ReSet;
            return Res(ReSet);
        }

    }
}
