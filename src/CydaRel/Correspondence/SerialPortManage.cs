/*
 * Drives a reader over a serial port at 115200 baud with 8 data bits, no parity and one stop bit,
 * and turns incoming bytes into events. Received chunks go from DataReceived to StickyPackage,
 * which rebuilds whole frames across reads. DataAnalysis then checks each frame's checksum and
 * dispatches on the command byte at index 2 to the setting, inventory, heartbeat, keypad or
 * command-reply handler. Setting replies build up in one shared Setting object. Conn must open the
 * port first, because SendData silently skips writes while the port is closed.
 */
using CydaRel.API;
using CydaRel.Data;
using CydaRel.Util;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Timers;

namespace CydaRel.Correspondence
{
    public class SerialPortManage
    {
        // SerialPort 的实例
        private SerialPort serialPort;
        // 設定表示狀態的timer
        private System.Timers.Timer timer;
        // 是否連接成功
        private bool isConn;
        // 是否已询问标志位
        private bool isIsq;
        // 数据粘包变量
        private List<byte> byteList;
        /// <summary>
        /// Expected length of the frame being assembled, taken from its fifth byte. It is static,
        /// so every instance shares it; 0 means no length has been read yet.
        /// </summary>
        private static int receptionDataLen;

        #region 事件

        // 表示狀態事件處理
        public event ReaderEvent.HeartbeatEventHandler heartbeatEventHandlerh;
        // 標籤資料處理
        public event ReaderEvent.InventoryTagEventHandler InventoryTagEventHandler;
        // 標籤資訊處理
        public event ReaderEvent.InventoryTagInfoEventHandler InventoryTagInfoEventHandler;
        // 參數設定處理
        public event ReaderEvent.OnSettingEventHandler OnSettingEventHandler;
        // 按鍵事件操作
        public event ReaderEvent.OnKeypadEventHandler OnKeypadEventHandler;
        // 命令回应处理
        public event ReaderEvent.OnCmdEventHandler OnCmdEventHandler;
        // 盘点标签数据结束
        public event ReaderEvent.GetTagDataEndEventHandler GetTagDataEndEventHandler;
        #endregion

        // 用于构造设备初始信息
        private Setting setting = new Setting();
        /// <summary>
        /// Holds bytes of a frame that is not yet complete between DataReceived calls; cleared
        /// after each complete frame or bad second byte.
        /// </summary>
        private DataBuffer dataBuffer = new DataBuffer();

        public SerialPortManage()
        {
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            serialPort = new SerialPort
            {
                BaudRate = 115200,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                ReadTimeout = 2000,
                WriteTimeout = 500
            };
            byteList = new List<byte>();
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="comName"></param>
        /// <returns></returns>
        public bool Conn(string comName)
        {
            // The port name is assigned before the IsOpen check; an already open port returns true
            // without subscribing or starting another timer.
            serialPort.PortName = comName;
            try
            {
                if (serialPort.IsOpen)
                {
                    return true;
                }
                serialPort.Open();
                // The handler is attached only after Open succeeds, so a failed open leaves no
                // subscription behind.
                serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceived);
                //連結成功
                SendData(Cmd.GetBattery());
                // The first battery request is written before isConn is set. SendData only checks
                // IsOpen, so the write still goes out.
                isConn = true;
                InitHeartbeatTimer();
                // Clears any frame length left in the shared static field by an earlier
                // connection.
                receptionDataLen = 0;
                return true;
            }
            catch (Exception e)
            {
                // Any failure in Open, the first write or timer setup lands here and reports
                // false.
                Console.WriteLine("发送数据异常：" + e.Message);
                this.isConn = false;
                return false;
            }
        }

        /// <summary>
        /// 串口返回数据监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    // Reads only what is buffered now, so one call may hold part of a frame or
                    // several frames; StickyPackage joins them.
                    byte[] dataByte = new byte[serialPort.BytesToRead];
                    serialPort.Read(dataByte, 0, dataByte.Length);
                    StickyPackage(dataByte);
                }
            }
            catch (Exception)
            {
                // A read error clears isConn, which stops SendHeartbeat from sending until the
                // next successful Conn.
                this.isConn = false;
            }
        }

        /// <summary>
        /// 发送讯框
        /// </summary>
        /// <param name="data"></param>
        public void SendData(byte[] data)
        {
            if (serialPort.IsOpen)
            {
                serialPort.Write(data, 0, data.Length);
                // Blocks the caller for 50 ms after each write. That includes the heartbeat timer
                // thread and Conn.
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// 初始化表示狀態timer
        /// </summary>
        private void InitHeartbeatTimer()
        {
            // Fires SendHeartbeat every 5000 ms on a thread-pool thread, repeating because
            // AutoReset is true.
            this.timer = new System.Timers.Timer()
            {
                Interval = 5 * 1000,
                Enabled = true
            };
            timer.Elapsed += new ElapsedEventHandler(this.SendHeartbeat);
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        /// <summary>
        /// 發送表示狀態
        /// </summary>
        public void SendHeartbeat(object sender, ElapsedEventArgs e)
        {
            // Close does not stop this timer. After Close, SendData skips the write because the
            // port is no longer open.
            if (isConn)
            {
                ///发送心跳
                SendData(Cmd.GetBattery());
            }
        }

        /// <summary>
        /// 關閉串口
        /// </summary>
        public void Close()
        {
            try
            {
                if (serialPort.IsOpen)
                {
                    // Drops unread input before closing. Bytes already in byteList stay there.
                    serialPort.DiscardInBuffer();
                }
                // Exceptions from discarding or closing are swallowed, so Close never throws.
                serialPort.Close();
            }
            catch
            {
                //nothing
            }
        }

        /// <summary>
        /// 参数设置
        /// </summary>
        /// <param name="data"></param>
        private void Setting(byte[] data)
        {
            // Only the five setting commands that DataAnalysis routes here are handled; any other
            // command returns without raising the event.
            byte cmd = data[2];
            if (cmd != 0x21 && cmd != 0x11 && cmd != 0x35 && cmd != 0x23 && cmd != 0xff)
            {
                return;
            }
            switch (cmd)
            {
                //查看功率输出
                case 0x21:
                    // Each reply updates only its own field of the shared setting object; the
                    // other fields keep values from earlier replies.
                    setting.power = data[5];
                    break;
                //查看蜂鸣开关
                case 0x11:
                    bool sound = false;
                    // A value that matches neither constant leaves sound false.
                    if (data[5] == MST1126.SOOUND_ON)
                    {
                        sound = true;
                    }
                    else if (data[5] == MST1126.SOOUND_OFF)
                    {
                        sound = false;
                    }
                    setting.sound = sound;
                    break;
                //循环开关
                case 0x35:
                    //设置工作时间
                    setting.readingCycle = data[6];
                    //设置停止时间
                    setting.restCycle = data[8];
                    break;
                //查看频道模式显示为中文的方法
                case 0x23:
                    // A byte that matches none of the six codes sets WorkingFrequency to null.
                    string workingFrequency = null;
                    if (data[5] == 0x01)
                    {
                        workingFrequency = MST1126.CHINA1;
                    }
                    if (data[5] == 0x02)
                    {
                        workingFrequency = MST1126.CHINA2;
                    }
                    if (data[5] == 0x04)
                    {
                        workingFrequency = MST1126.EUROPE;
                    }
                    if (data[5] == 0x08)
                    {
                        workingFrequency = MST1126.USA;
                    }
                    if (data[5] == 0x16)
                    {
                        workingFrequency = MST1126.KOREA;
                    }
                    if (data[5] == 0x32)
                    {
                        workingFrequency = MST1126.JAPAN;
                    }
                    setting.WorkingFrequency = workingFrequency;
                    break;
                //版本
                case 0xff:
                    // Two bytes form the version as decimal numbers; bytes 1 and 2 give "1.2".
                    setting.version = data[6] + "." + data[7];
                    break;
            }
            if (OnSettingEventHandler != null)
            {
                // Raises the event with the whole accumulated setting, not just the field this
                // reply changed.
                OnSettingEventHandler(this.setting);
            }
        }

        /// <summary>
        /// 数据上传
        /// </summary>
        /// <param name="data"></param>
        private void Inventory(byte[] data)
        {
            // Hex-character count of the payload: the length byte at index 4, times two characters
            // per byte.
            int len = data[4] * 2;
            string upstream = HexUtil.ByteArrayToHexString(data);
            Console.WriteLine(upstream);
            // A frame of nine bytes or fewer carries no tag and marks the end of inventory data.
            if (data.Length <= 9)
            {
                if (GetTagDataEndEventHandler != null)
                {
                    GetTagDataEndEventHandler();
                }
                return;
            }
            //返回顺序：esp2数据长度  esp1 输出的data[0]~data[7]数据长度+data[8]~data[9]EPC字长+ data[8]~ data[9]之后到倒数4位的EPC数据+1字节RSSI+1字节Antenna共8字节
            if (InventoryTagEventHandler != null)
            {
                // Hex string offset 10 is byte 5, so this passes the full payload of data[4]
                // bytes.
                InventoryTagEventHandler(upstream.Substring(10, len));
            }
            if (InventoryTagInfoEventHandler != null)
            {
                //计算RSSI信号强度
                double rssi = Convert.ToDouble(Convert.ToInt32(upstream.Substring(upstream.Length - 10, 4), 16) - 65536) / 10;
                TagInfo info = new TagInfo();
                // The EPC is the payload minus its last two bytes.
                info.epc = upstream.Substring(10, len - 4);
                info.rssi = Convert.ToString(rssi);
                InventoryTagInfoEventHandler(info);
            }
        }

        /// <summary>
        /// 表示状态
        /// </summary>
        /// <param name="data"></param>
        private void Heartbeat(byte[] data)
        {
            //aa 0A 02 06 a2 00 ff ff ff XX YY ZZ oo tt nn ee cc dd bb bd
            if (heartbeatEventHandlerh != null)
            {
                // Passes only the byte at index 5 to subscribers.
                heartbeatEventHandlerh(data[5]);
            }
        }

        /// <summary>
        /// 扳机数据上传
        /// </summary>
        /// <param name="data"></param>
        public void Keypad(byte[] data)
        {
            // Values other than 0x01 and 0x02 raise no event.
            if (OnKeypadEventHandler == null)
            {
                return;
            }
            else if(data[5] == 0x01)
            {
                //按下扳机
                OnKeypadEventHandler(KeypadStatus.START);
            }
            else if (data[5] == 0x02)
            {
                //释放扳机
                OnKeypadEventHandler(KeypadStatus.STOP);
            }
        }

        /// <summary>
        /// 检查接收
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool CheckRcv(byte[] data)
        {
            // Frames shorter than eight bytes are rejected before indexing.
            if (data == null || data.Length < 8)
            {
                return false;
            }
            int receiveData = 0;
            // Sums bytes from index 2 up to but not including the checksum byte; the last three
            // bytes are the checksum and two end bytes.
            for (int i = 2; i < data.Length - 3; i++)
            {
                receiveData += data[i];
            }
            // Only the low byte counts: a sum of 0x1A3 must match a checksum byte of 0xA3.
            byte mCheckData = (byte)(receiveData & 0xFF);
            if (data[data.Length - 3] == mCheckData)//校验
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a command reply into a status byte plus readable text. A command not listed keeps
        /// an empty string but still raises the event.
        /// </summary>
        private void ResCmd(byte[] data)
        {
            //获取命令类型
            byte cmd = data[2];
            string cmdinfo = string.Empty;
            byte status = GetStatus(data);
            switch (cmd)
            {
                case 0x10:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "设置蜂鸣器成功" : "设置蜂鸣器失败";
                    break;
                case 0x60:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "开机画面指令成功" : "开机画面指令失败";
                    break;
                case 0x61:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "传输开机画面数据成功" : "传输开机画面数据失败";
                    break;
                case 0x62:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "设置蓝牙名称成功" : "设置蓝牙名称失败";
                    break;
                case 0x63:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "设置标签蜂鸣器蜂鸣方式成功" : "设置标签蜂鸣器蜂鸣方式失败";
                    break;
                case 0x64:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "开机蓝牙名称显示类型设置成功" : "开机蓝牙名称显示类型设置失败";
                    break;
                case 0x65:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "重启设备成功" : "重启设备失败";
                    break;
                case 0x20:
                    cmdinfo = status == Cmd.SET_SUCCESS ? "设置功率成功" : "设置功率失败";
                    break;
                    
            }

            if (OnCmdEventHandler != null)
            {
                OnCmdEventHandler(cmd, status, cmdinfo);
            }
        }

        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte GetStatus(byte[] data)
        {
            // The status byte sits just before the checksum, fourth from the end.
            return data[data.Length - 4];
        }

        /// <summary>
        /// 数据粘包处理
        /// </summary>
        /// <param name="data"></param>
        private void StickyPackage(byte[] data)
        {
            if (data == null)
            {
                return;
            }
            foreach (byte d in data) {
                // Bytes before a first header byte are dropped so that a frame starts on HEAD_1.
                if (byteList.Count == 0 && d != Cmd.HEAD_1)
                {
                    continue;
                }
                /**解决心跳包数据错乱问题*/
                if (byteList.Count == 1 && d != Cmd.HEAD_2)
                {
                    // A wrong second byte discards the partial frame and the byte itself, even if
                    // that byte is HEAD_1.
                    byteList.Clear();
                    continue;
                }
                byteList.Add(d);
                //若byteList的长度为5，则取数据流长度
                if (byteList.Count == 5)
                {
                    // The fifth byte is the payload length; the two header bytes plus bytes 2 to 4
                    // make 5, and the two end bytes make 2. A length of 6 expects 13 bytes.
                    receptionDataLen = d + 5 + 2;
                }
                //数据流长度达到预期时，判断结束错误检查码
                if (byteList.Count >= receptionDataLen && d == Cmd.END_2 && byteList.Count > 2 && byteList[byteList.Count - 2] == Cmd.END_1)
                {
                    // The list is copied and reset before dispatch, so event handlers see a stable
                    // array and a clean buffer for the next frame.
                    byte[] data2 = byteList.ToArray();
                    byteList.Clear();
                    receptionDataLen = 0;
                    DataAnalysis(data2);
                }
            }
        }
        

        /// <summary>
        /// 数据分析
        /// </summary>
        /// <param name="data"></param>
        private void DataAnalysis(byte[] data)
        {
            // Frames that fail the checksum are dropped without notice.
            if (data == null || !(CheckRcv(data)))
            {
                return;
            }
            //获取命令类型
            byte cmdType = data[2];
            switch (cmdType)
            {
                /**表示状态*/
                case 0x02:
                    Heartbeat(data);
                    break;
                case 0x21:
                case 0x11:
                case 0x23:
                case 0x35:
                case 0xff:
                    Setting(data);
                    break;
                case 0x40:
                    Inventory(data);
                    break;
                case 0x33:
                    Keypad(data);
                    break;
                case 0x10:
                case 0x20:
                case 0x60:
                case 0x61:
                case 0x62:
                case 0x63:
                case 0x64:
                case 0x65:
                    ResCmd(data);
                    break;
                // Unknown command bytes are ignored.
                default:
                    break;

            }
        }

        
    }
}
