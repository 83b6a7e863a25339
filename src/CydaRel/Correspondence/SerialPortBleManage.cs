/*
 * Drives a serial link to a Bluetooth receiver module at 115200 baud, 8 data bits, one stop bit
 * and no parity. Conn opens the port, subscribes DataReceived and sends a version query. Received
 * bytes are then either split into CR LF lines, when Receiver_CMD.CurrentDevice is HMDEVICE, or
 * passed on whole, and ProcessData decides what each reply means. ProcessData runs a setup
 * handshake counted by initStep and keyed on Receiver_CMD.CurrentCmd, then raises the scan-start,
 * scan-finish, connect and scan-result events. Commands go out through SendData, and a timer can
 * send Cmd's battery query every five seconds while isConn is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Timers;
using CydaRel.API;
using CydaRel.Util;
using System.Threading;

namespace CydaRel.Correspondence
{
    public  class SerialPortBleManage
    {
        #region 事件
        /// <summary>
        /// 扫描结果	
        /// </summary>
        public  event ReaderEvent.OnScanStartEventHandler OnScanStartEventHandler;
        public  event ReaderEvent.OnScanFinishEventHandler OnScanFinishEventHandler;
        public  event ReaderEvent.OnScanResultHandler OnScanResultHandler;
        public event ReaderEvent.OnConnectSuccessHandler OnConnectSuccessHandler;

        #endregion

        #region 变量
        private SerialPort serialPort;
        /// <summary>
        /// DeviceStr holds a partial scan reply across DataReceived calls until the reply following
        /// an OK+DIS0 line arrives.
        /// </summary>
        private string DeviceStr = "";
        /// <summary>
        /// 接收数据拼接缓存
        /// </summary>
        private static List<byte> byteList;
        #endregion

        #region 构造方法
        public SerialPortBleManage()
        {
            Init();
        }
        #endregion

        #region 初始化串口
        private void Init()
        {
            serialPort = new SerialPort();
            serialPort.BaudRate = 115200;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Parity = Parity.None;
            // With a 500 ms write timeout, a Write that cannot finish throws TimeoutException.
            // Conn catches it, but SendData itself does not.
            serialPort.ReadTimeout = 2000;
            serialPort.WriteTimeout = 500;
        }
        #endregion

        #region 连接串口
        /// <summary>
        /// 连接串口
        /// </summary>
        /// <param name="comName">COMXX</param>
        /// <returns></returns>
        private System.Timers.Timer timer;
        /// <summary>
        /// isConn gates the battery heartbeat. It is set after a successful open and cleared when
        /// opening or receiving throws.
        /// </summary>
        private bool isConn;
        private bool isIsq;
        public bool Conn(String comName)
        {
            serialPort.PortName = comName;
            try
            {
                // An already open port returns true without adding the receive handler again.
                if (serialPort.IsOpen)
                {
                    return true;
                }
                else
                {
                    serialPort.Open();
                    // byteList is created before DataReceived is subscribed because the handler
                    // appends to it. It is static, so every instance shares one line buffer.
                    byteList = new List<byte>();
                    serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
                    // A version query is the first command sent after opening. ProcessData later
                    // recognises its reply through Receiver_CMD.CurrentCmd.
                    SendData(Receiver_CMD.GetHMVersion());
                    isConn = true;
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("发送数据异常：" + e.Message);
                isConn = false;
                return false;
            }
        }

        int initStep;
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
               
                if (serialPort.IsOpen)
                {
                    // This reads exactly the bytes reported available right now. Later bytes raise
                    // another DataReceived call on the port's event thread.
                    Byte[] buf = new Byte[serialPort.BytesToRead];
                    serialPort.Read(buf, 0, buf.Length);
                   if (Receiver_CMD.CurrentDevice.Equals(Receiver_CMD.HMDEVICE)) {
                       foreach (byte b in buf)
                       {
                           byteList.Add(b);
                           // Lines end at CR LF (0x0D 0x0A). Each complete line is copied, the
                           // accumulator is cleared and the copy is converted to text. Several
                           // lines in one read are therefore handled in turn, and a partial line
                           // waits for the next read.
                           if (byteList.Count >= 2 && byteList[byteList.Count - 1] == 0x0A && byteList[byteList.Count - 2] == 0x0D)
                           {
                               List<byte> tempList = new List<byte>(byteList);
                               Console.WriteLine("拼接后数据：" + HexUtil.bytesToHexString(tempList.ToArray(), true));
                               byteList.Clear();
                               //拼接成功
                               String result = HexUtil.ConvertHexToAscii(tempList);
                               ProcessData(result, null);
                           }
                       }
                   }
                   else {
                       // When the HM device is not selected, each read is handed over whole, with
                       // no line splitting.
                       ProcessData("", buf);
                   }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or handling data, including exceptions thrown from
                // ProcessData, clears isConn and so stops the heartbeat from sending.
                isConn = false;
                Console.WriteLine("接收数据异常：" + ex.Message);
            }
        }

        private void ProcessData(String str, byte[] data) {
            String reply = "";
            // Raw bytes take precedence over str and are decoded as UTF-8; otherwise the already
            // converted line is used.
            if (data != null && data.Length > 0) {
                reply = Encoding.UTF8.GetString(data);
            }
            else {
                reply = str;
            }
            if (String.IsNullOrEmpty(reply))
            {
                return;
            }
            Console.WriteLine("蓝牙接收器数据：" + reply);
            // This branch is checked first. Any reply naming the HM device, or any reply while
            // initStep is above 0, goes into the setup handshake, so scan and connect events are
            // not raised until initStep is back to 0.
            if (reply.Contains(Receiver_CMD.HMDEVICE) || initStep>0)
            {
                Receiver_CMD.CurrentDevice = Receiver_CMD.HMDEVICE;
                if (initStep == 0)
                {
                    // Step 0: the first HM reply starts the handshake by querying IMME.
                    initStep++;
                    Console.WriteLine("检查IMME");
                    SendData(Receiver_CMD.GetIMMEState());
                }
                else if (Receiver_CMD.CurrentCmd.Equals(Receiver_CMD.GetIMME) && !reply.Contains("1"))
                {
                    // An IMME or ROLE reply without "1" sends the matching set command and raises
                    // initStep, which later makes the reset branch reachable.
                    initStep++;
                    Console.WriteLine("设置IMME");
                    SendData(Receiver_CMD.SetIMMEState());
                }
                else if (Receiver_CMD.CurrentCmd.Equals(Receiver_CMD.SetIMME))
                {
                    Console.WriteLine("检查ROLE");
                    SendData(Receiver_CMD.GetROLEState());
                }
                else if (Receiver_CMD.CurrentCmd.Equals(Receiver_CMD.GetRole) && !reply.Contains("1"))
                {
                    initStep++;
                    Console.WriteLine("设置ROLE");
                    SendData(Receiver_CMD.SetROLEState());
                }
                else if (initStep > 1 && !Receiver_CMD.CurrentCmd.Equals(Receiver_CMD.ReSet))
                {
                    // This is reached only after a set command has pushed initStep above 1, and is
                    // not sent while CurrentCmd already equals ReSet.
                    Console.WriteLine("重启蓝牙模块");
                    SendData(Receiver_CMD.ReSetHM());
                }
                else {
                    // The handshake ends here. For example, when CurrentCmd is GetIMME and the
                    // reply contains "1", initStep is still 1, no earlier branch matches, and it
                    // returns to 0.
                    initStep = 0;
                }
            }
            else if (reply.Contains(Receiver_CMD.SCAN_START) || reply.Contains(Receiver_CMD.HMSEARCHING))
            {
                Console.WriteLine("开始扫描：");
                if (OnScanStartEventHandler != null)
                {
                    OnScanStartEventHandler();
                }
            }
            else if (reply.Contains(Receiver_CMD.SCAN_FINISH) || reply.Contains(Receiver_CMD.SCAN_COMPLET) || reply.Contains(Receiver_CMD.HMSCANFINISHED))
            {
                if (OnScanFinishEventHandler != null)
                {
                    OnScanFinishEventHandler();
                }
            }
            else if (reply.Contains(Receiver_CMD.CONN_SUCCESS) && String.IsNullOrEmpty(Receiver_CMD.CurrentDevice))
            {
                // Plain CONN_SUCCESS counts only while no device is selected; the HM variant below
                // requires CurrentDevice to equal HMDEVICE.
                if (OnConnectSuccessHandler != null)
                {
                    OnConnectSuccessHandler();
                }
            }
            else if (reply.Contains(Receiver_CMD.HMCONN_SUCCESS) && Receiver_CMD.CurrentDevice.Equals(Receiver_CMD.HMDEVICE))
            {
                if (OnConnectSuccessHandler != null)
                {
                    OnConnectSuccessHandler();
                }
            }
            else if (OnScanResultHandler != null && String.IsNullOrEmpty(Receiver_CMD.CurrentDevice))
            {
                if (Receiver_CMD.CurrentCmd.Equals(Receiver_CMD.HMVersion))
                {
                    // The answer to the initial version query is not reported as a scan result. It
                    // is swallowed and CurrentCmd is cleared so that later replies are reported.
                    Receiver_CMD.CurrentCmd = "";
                }
                else {
                    // One reply may hold several CR LF separated results, and each non-empty line
                    // is raised separately.
                    String[] strsArray = reply.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    foreach (String s in strsArray)
                    {
                        if (!String.IsNullOrEmpty(s))
                        {
                            OnScanResultHandler(s);
                        }
                    }
                }
            }
            else if (OnScanResultHandler != null && !Receiver_CMD.CurrentCmd.Equals(Receiver_CMD.HMVersion))
            {
                if (reply.Contains("OK+DIS0"))
                {
                    // A reply containing OK+DIS0 is only buffered; the next reply completes the
                    // record.
                    DeviceStr += reply;
                }
                else
                {
                    DeviceStr += reply;
                    // The combined text is split on ':' and rebuilt from the first 12 characters
                    // of part 1, a literal "1", the first 4 characters of part 2 and all of part
                    // 3, joined by spaces. Fewer than four parts, or parts that are too short,
                    // throw; DataReceived catches the exception and DeviceStr is left uncleared.
                    String[] strArray = new String[] { DeviceStr.Split(':')[1].Substring(0, 12), "1", DeviceStr.Split(':')[2].Substring(0, 4), DeviceStr.Split(':')[3] };
                    String macinfo = String.Join(" ", strArray);
                    OnScanResultHandler(macinfo);
                    DeviceStr = "";
                }
            }
        }
        #endregion

        #region 发送串口数据
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        public void SendData(byte[] data)
        {
            if (serialPort.IsOpen)
            {
                serialPort.Write(data, 0, data.Length);
                // Each write is followed by a 50 ms pause to space out commands. When called from
                // ProcessData, the pause also delays the receive thread.
                Thread.Sleep(50);
                Console.WriteLine("发送数据：" + HexUtil.ByteArrayToHexString(data));
            }
        }
        #endregion

        private void InitHeartbeatTimer()
        {
            // The timer repeats every 5000 ms on a thread-pool thread, and each tick calls
            // SendHeartbeat.
            this.timer = new System.Timers.Timer
            {
                Interval = 5000.0,
                Enabled = true
            };
            this.timer.Elapsed += new ElapsedEventHandler(this.SendHeartbeat);
            this.timer.AutoReset = true;
            this.timer.Enabled = true;
        }

        public void SendHeartbeat(object sender, ElapsedEventArgs e)
        {
            if (this.isConn)
            {
                // The battery query frame from Cmd is sent only while isConn is true.
                this.SendData(Cmd.GetBattery());
            }
        }

        #region 关闭串口
        public void Close()
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    // Unread input is discarded before closing, and any exception from discarding
                    // or closing is ignored.
                    serialPort.DiscardInBuffer();
                }
                serialPort.Close();
            }
            catch { }
        }
        #endregion
    }
}
