/*
 * Wraps an RFID/barcode reader behind one object that turns method calls into command frames and
 * re-raises the device's events. Two transports sit underneath: a USB serial manager and a BLE
 * serial manager. The constructor forwards each manager event to the public event of the same
 * kind, so subscribers only attach here. connType decides which transport Connect, Close,
 * SerchDevice and ConnBle use. All device commands below are built by API.Cmd and written through
 * the USB serial manager whatever connType holds.
 */
using System;
using Base.Core.Util;
using CydaRel.Correspondence;
using CydaRel.Util;

namespace CydaRel
{
    public class ReaderApi
    {

        /// <summary>
        /// Raised with the battery value that the USB serial manager reports on each heartbeat.
        /// </summary>
        public event ReaderEvent.HeartbeatEventHandler HeartbeatEventHandlerh;

        public event ReaderEvent.InventoryTagEventHandler InventoryTagEventHandler;
        public event ReaderEvent.InventoryTagInfoEventHandler InventoryTagInfoEventHandler;
        public event ReaderEvent.OnSettingEventHandler OnSettingEventHandler;
        public event ReaderEvent.OnKeypadEventHandler OnKeypadEventHandler;


        public event ReaderEvent.OnCmdEventHandler OnCmdEventHandler;

        public event ReaderEvent.GetTagDataEndEventHandler GetTagDataEndEventHandler;

        //蓝牙事件
        public event ReaderEvent.OnScanStartEventHandler OnScanStartEventHandler;
        /// <summary>
        /// The scan and connect events come only from the BLE manager; the other events come only
        /// from the USB serial manager.
        /// </summary>
        public event ReaderEvent.OnScanFinishEventHandler OnScanFinishEventHandler;
        public event ReaderEvent.OnScanResultHandler OnScanResultHandler;
        public event ReaderEvent.OnConnectSuccessHandler OnConnectSuccessHandler;

        private static readonly object syncRoot = new object();

        private static ReaderApi instance;
         
        /// <summary>
        /// Lazily creates one shared reader; the second null check inside the lock means two
        /// threads racing on the first call still build a single object.
        /// </summary>
        public static ReaderApi Instance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new ReaderApi();
                }
            }
            return instance;
        }

        /// <summary>
        /// Both managers are created with the reader, so their events can be wired in the
        /// constructor before any connection exists.
        /// </summary>
        private SerialPortManage serialPortManage = new SerialPortManage();

        private SerialPortBleManage SerialPortBle = new SerialPortBleManage();

        /// <summary>
        /// USB until SetConnType changes it, so Connect and Close go to the serial manager by
        /// default.
        /// </summary>
        CONNTYPE connType = CONNTYPE.USB;
        /// <summary>
        /// Every handler uses ?.Invoke, so a manager event with no subscriber here is dropped
        /// instead of throwing.
        /// </summary>
        public ReaderApi()
        {
            serialPortManage.InventoryTagInfoEventHandler += delegate (Data.TagInfo tag)
            {
                InventoryTagInfoEventHandler?.Invoke(tag);
            };
            serialPortManage.InventoryTagEventHandler += delegate (string tag)
            {
                InventoryTagEventHandler?.Invoke(tag);
            };
            serialPortManage.heartbeatEventHandlerh += delegate (int battery)
            {
                HeartbeatEventHandlerh?.Invoke(battery);
            };
            serialPortManage.OnSettingEventHandler += delegate (Data.Setting setting)
            {
                OnSettingEventHandler?.Invoke(setting);
            };
            serialPortManage.OnKeypadEventHandler += delegate (Data.KeypadStatus keypadStatus)
            {
                OnKeypadEventHandler?.Invoke(keypadStatus);
            };
            serialPortManage.OnCmdEventHandler += delegate (byte cmd, byte status, string msg)
            {
                OnCmdEventHandler?.Invoke(cmd, status, msg);
            };

            SerialPortBle.OnScanStartEventHandler += delegate ()
            {
                OnScanStartEventHandler?.Invoke();
            };
            SerialPortBle.OnScanFinishEventHandler += delegate ()
            {
                OnScanFinishEventHandler?.Invoke();
            };
            SerialPortBle.OnScanResultHandler += delegate (string mac)
            {
                OnScanResultHandler?.Invoke(mac);
            };
            SerialPortBle.OnConnectSuccessHandler += delegate ()
            {
                OnConnectSuccessHandler?.Invoke();
            };

            serialPortManage.GetTagDataEndEventHandler += delegate ()
            {
                GetTagDataEndEventHandler?.Invoke();
            };


        }

        public enum CONNTYPE
        {
            BLE = 0,
            USB = 1,
        }
        /// <summary>
        /// comName is passed unchanged to whichever manager connType selects; the bool result is
        /// that manager's result.
        /// </summary>
        public bool Connect(string comName)
        {
            if (connType == CONNTYPE.USB)
            {
                return serialPortManage.Conn(comName);
            }
            else
            {
                return SerialPortBle.Conn(comName);
            }
        }
        /// <summary>
        /// Does nothing unless connType is BLE; the AT text sent depends on
        /// Receiver_CMD.CurrentDevice.
        /// </summary>
        public void SerchDevice()
        {
            if (connType == CONNTYPE.BLE)
                SerialPortBle.SendData(Receiver_CMD.SearchDeviceBle());
        }
        /// <summary>
        /// Like SerchDevice, only acts in BLE mode; mac is placed inside the AT connect string by
        /// Receiver_CMD.Conn.
        /// </summary>
        public void ConnBle(string mac)
        {
            if (connType == CONNTYPE.BLE)
                SerialPortBle.SendData(Receiver_CMD.Conn(mac));
        }
        public void GetPower()
        {
            byte[] data = API.Cmd.GetPower();
            serialPortManage.SendData(data);
        }

        public void SetPower(int power)
        {
            byte[] data = API.Cmd.SetPower(power);
            serialPortManage.SendData(data);
        }
        public void GetFirmwareVersion()
        {
            byte[] data = API.Cmd.GetVersion();
            serialPortManage.SendData(data);
        }

        public void StartInventory()
        {
            byte[] data = API.Cmd.StartDevice();
            serialPortManage.SendData(data);
        }
        public void StopInventory()
        {
            byte[] data = API.Cmd.StopDevice();
            serialPortManage.SendData(data);
        }

        public void GetSonudMode()
        {
            byte[] data = API.Cmd.GetSound();
            serialPortManage.SendData(data);
        }

        /// <summary>
        /// true selects SOOUND_ON and false SOOUND_OFF before the single-byte value is framed.
        /// </summary>
        public void SetSonudMode(bool isSound)
        {
            byte soundModeData = API.MST1126.SOOUND_ON;
            if (!isSound)
            {
                soundModeData = API.MST1126.SOOUND_OFF;
            }
            byte[] data = API.Cmd.setSound(soundModeData);
            serialPortManage.SendData(data);
        }
        /// <summary>
        /// RFID maps to 0x00 and BARCODE to 0x01; any other enum value keeps the initial 0x00.
        /// </summary>
        public void SetWorkingMode(Data.WorkingMode workingMode)
        {
            int model = 0x00;
            switch (workingMode)
            {
                case Data.WorkingMode.RFID:
                    model = 0x00;
                    break;
                case Data.WorkingMode.BARCODE:
                    model = 0x01;
                    break;
            }
            byte[] data = API.Cmd.SetWorkingMode(model);
            serialPortManage.SendData(data);
        }

        public void GetTagData()
        {
            byte[] data = API.Cmd.GetTagData();
            serialPortManage.SendData(data);
        }

        public void SetBoot()
        {
            byte[] data = API.Cmd.SetBoot();
            serialPortManage.SendData(data);
        }

        /// <summary>
        /// The boot command is written first, then the image, both on the USB serial port, so the
        /// image frames follow it in order.
        /// </summary>
        public void SetBootLogo(byte[] logoData)
        {
            SetBoot();
            //发送图片数据
            SendData2(logoData);

        }

        /// <summary>
        /// The payload is one type byte (0xAA when isMac, else 0x55) followed by the UTF-8 text
        /// prefix+data+prefix+data. Example: nameData2 "01", nameData4 "02", isMac false gives
        /// "ID_SPP01ID_BLE02", 16 bytes, so 17 bytes go to SetBluetoothName.
        /// </summary>
        public void SetBluetoothName(string nameData2, string nameData4, bool isMac = false)
        {
            byte nameType = isMac ? (byte)0xAA : (byte)0x55;
            String Prefix2 = isMac ? "MAC_SPP" : "ID_SPP";
            String Prefix4 = isMac ? "MAC_BLE" : "ID_BLE";
            String nameStr = Prefix2 + nameData2 + Prefix4 + nameData4;
            Console.WriteLine("蓝牙名称数据：" + nameStr);
            byte[] nameByte = System.Text.Encoding.UTF8.GetBytes(nameStr);
            byte[] bytesToSend = new byte[nameByte.Length + 1];
            bytesToSend[0] = nameType;
            System.Array.Copy(nameByte, 0, bytesToSend, 1, nameByte.Length);
            byte[] data = API.Cmd.SetBluetoothName(bytesToSend);
            serialPortManage.SendData(data);

        }

        public void SetBuzzerType(bool isContinued)
        {
            byte[] data = API.Cmd.SetBuzzerType(isContinued);
            serialPortManage.SendData(data);

        }

        public void SetDisplayName(bool is2)
        {
            byte[] data = API.Cmd.SetDisplayName(is2);
            serialPortManage.SendData(data);
        }

        public void Restart()
        {
            byte[] data = API.Cmd.Restart();
            serialPortManage.SendData(data);

        }

        /// <summary>
        /// The number is clamped to 0..65535 so it fits the two big-endian bytes from IntToByte;
        /// for example 300 becomes 0x01 0x2C and 70000 becomes 0xFF 0xFF.
        /// </summary>
        public void SetDeviceDisplayNum(int num)
        {
            //限制0~65535位数字
            if (num > 65535)
            {
                num = 65535;
            }
            if (num < 0)
            {
                num = 0;
            }
            byte[] Nums = Util.HexUtil.IntToByte(num);
            byte[] data = API.Cmd.SendNum(Nums);
            serialPortManage.SendData(data);
        }

        public void Close()
        {
            if (connType == CONNTYPE.USB)
            {
                serialPortManage.Close();
            }
            else
            {
                SerialPortBle.Close();
            }
        }

        /// <summary>
        /// Data longer than SPLIT_LEN is cut into chunks, each prefixed with its index byte and
        /// wrapped by Cmd.SetBootLogo, and sent one after another. Data that fits is sent as given,
        /// with no index byte and no SetBootLogo wrapping.
        /// </summary>
        public void SendData2(byte[] data)
        {
            if (data.Length > API.Cmd.SPLIT_LEN)
            {
                var chunks = Util.HexUtil.SplitAryImgData2(data, API.Cmd.SPLIT_LEN);
                for (int i = 0; i < chunks.Count; i++)
                {
                    serialPortManage.SendData(API.Cmd.SetBootLogo(chunks[i]));
                }
            }
            else
            {
                serialPortManage.SendData(data);
            }
        }

        /// <summary>
        /// Only changes which manager later calls use; it neither closes nor opens any connection.
        /// </summary>
        public void SetConnType(CONNTYPE connType)
        {
            this.connType = connType;
        }

        public CONNTYPE GetConnType()
        {
            return this.connType;
        }


    }
}
