/*
 * Builds the byte frames sent to the reader device. Each public method returns a new array that
 * starts with HEAD_1 HEAD_2 and ends with END_1 END_2, with a command code at index 2 and the
 * payload after it. Most frames are nine bytes carrying one data byte. SetBootLogo and
 * SetBluetoothName size the frame from their input, and SendNum carries two data bytes. The byte
 * just before the tail is the low byte of the sum from the command code through the data, produced
 * by one of the private sum helpers after the other fields are filled.
 */
using System;
using CydaRel.Data;
using CydaRel.Util;
using CydaRel.Correspondence;
using CydaRel.API;

namespace CydaRel.API
{
    /// <summary>
    /// 由上位机发送的命令
    /// </summary>
    class Cmd
    {
         /// <summary>
         /// HEAD_1 then HEAD_2 open every frame built here, at indices 0 and 1. DataBuffer searches
         /// received bytes for this same pair to find where a reply frame starts.
         /// </summary>
         public const byte HEAD_1 = 0x6B;//命令头
         public const byte HEAD_2 = 0x68;//命令头

         /// <summary>
         /// END_1 then END_2 close every frame at its last two indices. DataBuffer treats the first
         /// END_1 END_2 pair after a head as the end of a frame, including the END_2 byte.
         /// </summary>
         public const byte END_1 = 0xB6;//命令尾
         public const byte END_2 = 0x16;//命令尾

         public const byte SET_SUCCESS = 0x01;//设置成功
         public const byte SET_ERROR = 0x00;//设置失败

        public const int SPLIT_LEN = 30;

         /// <summary>
         /// 检查是否连接
         /// </summary>
         /// <returns></returns>
         public static byte[] conn()
         {
             // The nine-byte layout is shared by most builders: head at 0–1, command code at 2,
             // 0x01 at 3, data length 0x01 at 4, one data byte at 5, checksum at 6 and tail at
             // 7–8. Here bytes 2..5 are 01 01 01 00, so the checksum is 0x03 and the frame is 6B
             // 68 01 01 01 00 03 B6 16.
             byte[] conn = new byte[9];
             conn[0] = HEAD_1;
             conn[1] = HEAD_2;
             conn[2] = 0x01;
             conn[3] = 0x01;
             conn[4] = 0x01;
             conn[5] = 0x00;
             // CheckSum reads indices 2 through 5, so it must run after they are filled. Changing
             // any of them afterwards would leave a stale checksum byte.
             conn[6] = CheckSum(conn);
             conn[7] = END_1;
             conn[8] = END_2;
             return conn;
         }

        /// <summary>
         /// 停止通讯，在启动测试之后启动
         /// </summary>
         /// <returns></returns>
         public static byte[] stopRES()
         {
             byte[] stopRES = new byte[9];
             stopRES[0] = HEAD_1;
             stopRES[1] = HEAD_2;
             // This uses the same command code 0x32 as StartDevice and StopDevice, but index 3 is
             // 0x04 instead of 0x01. The sum is 0x32+0x04+0x01+0x01 = 0x38.
             stopRES[2] = 0x32;
             stopRES[3] = 0x04;
             stopRES[4] = 0x01;
             stopRES[5] = 0x01;
             stopRES[6] = CheckSum(stopRES);
             stopRES[7] = END_1;
             stopRES[8] = END_2;
             return stopRES;
         }


        /// <summary>
         /// 获取电池电量
         /// </summary>
         /// <returns></returns>
         public static byte[] GetBattery()
         {
             byte[] conn = new byte[9];
             conn[0] = HEAD_1;
             conn[1] = HEAD_2;
             // Command 0x02 is the frame SerialPortBleManage.SendHeartbeat sends on each timer
             // tick while connected. Its checksum is 0x02+1+1+1 = 0x05.
             conn[2] = 0x02;
             conn[3] = 0x01;
             conn[4] = 0x01;
             conn[5] = 0x01;
             conn[6] = CheckSum(conn);
             conn[7] = END_1;
             conn[8] = END_2;
             return conn;
         }


        #region 声音设置
        /// <summary>
         /// 读取声音设置
         /// </summary>
         /// <returns></returns>
         public static byte[] GetSound()
         {
             byte[] conn = new byte[9];
             conn[0] = HEAD_1;
             conn[1] = HEAD_2;
             conn[2] = 0x11;   //   读取SOUND
             conn[3] = 0x01;
             conn[4] = 0x01;
             conn[5] = 0x01;
             conn[6] = CheckSum(conn);
             conn[7] = END_1;
             conn[8] = END_2;
             return conn;
         }

         /// <summary>
         /// 设置声音
         /// </summary>
         /// <param name="type"></param>
         /// <returns></returns>
         public static byte[] setSound(int type)
         {
             // Any type other than MST1126.SOOUND_OFF (8) or SOOUND_ON (6) leaves the data byte at
             // 0x00 instead of failing. For SOOUND_ON the checksum is 0x10+1+1+0x06 = 0x18.
             byte sound = 0x00;
             if (type == MST1126.SOOUND_OFF)
             {
                 sound = MST1126.SOOUND_OFF;
             }
             else if (type == MST1126.SOOUND_ON)
             {
                 sound = MST1126.SOOUND_ON;
             }
             byte[] send_sound = new byte[9];
             send_sound[0] = HEAD_1;
             send_sound[1] = HEAD_2;
             send_sound[2] = 0x10;  //   设置SOUND
             send_sound[3] = 0x01;
             send_sound[4] = 0x01;
             send_sound[5] = sound;
             send_sound[6] = CheckSum(send_sound);
             send_sound[7] = END_1;
             send_sound[8] = END_2;
             return send_sound;
         }
        #endregion

        #region 功率设置

        /// <summary>
         /// 读取功率设置
         /// </summary>
         /// <returns></returns>
         public static byte[] GetPower()
         {
             byte[] conn = new byte[9];
             conn[0] = HEAD_1;
             conn[1] = HEAD_2;
             conn[2] = 0x21;   //   读取POWER
             conn[3] = 0x01;
             conn[4] = 0x01;
             conn[5] = 0x01;
             conn[6] = CheckSum(conn);
             conn[7] = END_1;
             conn[8] = END_2;
             return conn;
         }

         /// <summary>
         /// 设置功率
         /// </summary>
         /// <param name="p">设置的功率</param>
         /// <returns></returns>
         public static byte[] SetPower(int p)
         {
             byte[] setRes = new byte[9];
             setRes[0] = HEAD_1;
             setRes[1] = HEAD_2;
             setRes[2] = 0x20;   //   设置POWER
             setRes[3] = 0x01;
             setRes[4] = 0x01;
             // Convert.ToByte throws OverflowException for p below 0 or above 255. The value is
             // not compared with MST1126.MAX_POWER here and is sent as given. For example, p = 25
             // gives data 0x19 and checksum 0x20+1+1+0x19 = 0x3B.
             setRes[5] = Convert.ToByte(p);
             setRes[6] = CheckSum(setRes);
             setRes[7] = END_1;
             setRes[8] = END_2;
             return setRes;
         }



        #endregion

        #region 标签盘点
        /// <summary>
         /// 获取标签信息
         /// </summary>
         /// <returns></returns>
         public static byte[] GetTagData()
         {
             byte[] tagData = new byte[9];
             tagData[0] = HEAD_1;
             tagData[1] = HEAD_2;
             // Code 0x40 with data 0x01 requests tag data. StopReadBuffer uses the same code with
             // data 0x00, so only index 5 tells the two frames apart.
             tagData[2] = 0x40;
             tagData[3] = 0x01;
             tagData[4] = 0x01;
             tagData[5] = 0x01;
             tagData[6] = CheckSum(tagData);
             tagData[7] = END_1;
             tagData[8] = END_2;
             return tagData;
         }

         public static byte[] CleanData() {
             byte[] tagData = new byte[9];

             tagData[0] = HEAD_1;
             tagData[1] = HEAD_2;
             // Command 0x50 with data 0x01 gives checksum 0x53.
             tagData[2] = 0x50;
             tagData[3] = 0x01;
             tagData[4] = 0x01;
             tagData[5] = 0x01;
             tagData[6] = CheckSum(tagData);
             tagData[7] = END_1;
             tagData[8] = END_2;
             return tagData;
         }

        #endregion

        #region 工作模式

        //设置工作模式
         public static byte[] SetWorkingMode(int status)
         {
             byte[] ab = new byte[9];
             ab[0] = HEAD_1;
             ab[1] = HEAD_2;
             ab[2] = 0x30;
             ab[3] = 0x01;
             ab[4] = 0x01;
             // Only status 0 maps to 0x01. Every other value, negatives included, maps to 0x02.
             ab[5] = (status == 0 ? (byte)0x01 : (byte)0x02);
             ab[6] = CheckSum(ab);
             ab[7] = END_1;
             ab[8] = END_2;
             return ab;
         }

         public static byte[] getWorkingMode()
         {
             byte[] ab = new byte[9];
             ab[0] = HEAD_1;
             ab[1] = HEAD_2;
             ab[2] = 0x31;
             ab[3] = 0x01;
             ab[4] = 0x01;
             ab[5] = 0x01;
             ab[6] = CheckSum(ab);
             ab[7] = END_1;
             ab[8] = END_2;
             return ab;
         }

         #endregion

        #region  启动设备-停止设备
        /// <summary>
         /// 启动设备
         /// </summary>
         /// <returns></returns>
         public static byte[] StartDevice()
         {
             byte[] data = new byte[9];
             data[0] = HEAD_1;
             data[1] = HEAD_2;
             // Start and stop share command 0x32 and differ only in the data byte: 0x01 here and
             // 0x02 in StopDevice, giving checksums 0x35 and 0x36.
             data[2] = 0x32;
             data[3] = 0x01;
             data[4] = 0x01;
             data[5] = 0x01;
             data[6] = CheckSum(data);
             data[7] = END_1;
             data[8] = END_2;
             return data;
         }

         /// <summary>
         /// 停止设备
         /// </summary>
         /// <returns></returns>
         public static byte[] StopDevice()
         {
             byte[] data = new byte[9];
             data[0] = HEAD_1;
             data[1] = HEAD_2;
             data[2] = 0x32;
             data[3] = 0x01;
             data[4] = 0x01;
             data[5] = 0x02;
             data[6] = CheckSum(data);
             data[7] = END_1;
             data[8] = END_2;
             return data;
         }
        #endregion

        #region 占空比
         public static byte[] GetDutyCycle()
         {
             byte[] r = new byte[9];
             r[0] = HEAD_1;
             r[1] = HEAD_2;
             // This query sends code 0x35 with a fixed data byte 0x01, so its checksum is 0x38.
             r[2] = 0x35;
             r[3] = 0x01;
             r[4] = 0x01;
             r[5] = 0x01;
             r[6] = CheckSum(r);
             r[7] = END_1;
             r[8] = END_2;
             return r;
         }

        #endregion

        #region 读取设备状态
        public static byte[] GetDeviceStatus()
         {
             byte[] r = new byte[9];
             r[0] = HEAD_1;
             r[1] = HEAD_2;
             // Code 0x33 with data 0x01 gives checksum 0x36.
             r[2] = 0x33;
             r[3] = 0x01;
             r[4] = 0x01;
             r[5] = 0x01;
             r[6] = CheckSum(r);
             r[7] = END_1;
             r[8] = END_2;
             return r;
         }
        #endregion

        #region 读取RFID领域
         //设置RFID领域
         public static byte[] SetRfidRegion(byte b)
         {
             byte[] ab = new byte[9];
             ab[0] = HEAD_1;
             ab[1] = HEAD_2;
             ab[2] = 0x22;
             ab[3] = 0x01;
             ab[4] = 0x01;
             // The region byte is copied into the data slot unchanged and also enters the
             // checksum.
             ab[5] = b;
             ab[6] = CheckSum(ab);
             ab[7] = END_1;
             ab[8] = END_2;
             return ab;
         }

         public static byte[] GetRfidRegion()
         {
             byte[] ab = new byte[9];
             ab[0] = HEAD_1;
             ab[1] = HEAD_2;
             // Code 0x23 with data 0x01 gives checksum 0x26.
             ab[2] = 0x23;
             ab[3] = 0x01;
             ab[4] = 0x01;
             ab[5] = 0x01;
             ab[6] = CheckSum(ab);
             ab[7] = END_1;
             ab[8] = END_2;
             return ab;
         }
        #endregion

        #region 校验
        /// <summary>
        /// CheckSum生成校验位 累加CMD LENGTH STATUS DATA 求和后取最后一个字节（低字节）
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
         private static byte CheckSum(byte[] bytes)
         {
             // Four bytes of at most 255 sum to at most 1020, so the int cannot overflow. Masking
             // with 0xff keeps the low byte; for example 0x20+0x01+0x01+0xFF = 0x121 gives 0x21.
             int Sum = 0;
             for (int i = 2; i <= 5; i++)
             {
                 Sum += bytes[i];
             }
             return (byte)(Sum & 0xff);
         }

         /// <summary>
         /// Byte addition wraps modulo 256, so this running sum over index 2 to the end gives the
         /// same low byte as an int sum masked with 0xff.
         /// </summary>
         private static byte CheckEpcSum(byte[] bytes) {
             byte db = 0x00;
             for (int i = 2; i < bytes.Length; i++) {
                 db += bytes[i];
                 
             }
             return db;
         }
        #endregion

         public static byte[] GetVersion() {
             byte[] conn = new byte[9];
             conn[0] = HEAD_1;
             conn[1] = HEAD_2;
             // With command 0xFF, the sum 0xFF+1+1+1 = 0x102 leaves 0x02 as the checksum byte.
             conn[2] = 0xFF;
             conn[3] = 0x01;
             conn[4] = 0x01;
             conn[5] = 0x01;
             conn[6] = CheckSum(conn);
             conn[7] = END_1;
             conn[8] = END_2;
             return conn;
         }


         public static byte[] StopReadBuffer() {
             byte[] tagData = new byte[9];
             tagData[0] = HEAD_1;
             tagData[1] = HEAD_2;
             tagData[2] = 0x40;
             tagData[3] = 0x01;
             tagData[4] = 0x01;
             tagData[5] = 0x00;
             tagData[6] = CheckSum(tagData);
             tagData[7] = END_1;
             tagData[8] = END_2;
             return tagData;
         }
         //设置开机
         public static byte[] SetBoot()
         {
             byte[] sendData = new byte[9];
             sendData[0] = HEAD_1;
             sendData[1] = HEAD_2;
             // Code 0x60 with data 0x00 gives checksum 0x62.
             sendData[2] = 0x60;
             sendData[3] = 0x01;
             sendData[4] = 0x01;
             sendData[5] = 0x00;
             sendData[6] = CheckSum(sendData);
             sendData[7] = END_1;
             sendData[8] = END_2;
             return sendData;
         }
         public static byte[] SetBootLogo(byte[] logoData)
         {
             // The frame is five header bytes, the data, the checksum and two tail bytes, hence 8
             // + length. For example, a 10-byte logo gives 18 bytes: data at 5..14, checksum at 15
             // and tail at 16..17.
             int dataLen = 8 + logoData.Length;
             byte[] sendData = new byte[dataLen];
             sendData[0] = HEAD_1;
             sendData[1] = HEAD_2;
             sendData[2] = 0x61;
             sendData[3] = 0x01;
             // Index 4 holds the data length, as converted by HexUtil.HexToByte, in a single byte.
             sendData[4] = HexUtil.HexToByte(logoData.Length);
             for (int i = 0; i < logoData.Length; i++)
             {
                 sendData[i + 5] = logoData[i];
             }
             // CheckLongDataSum sums from index 2 to the end of the array. At this point the
             // checksum and tail slots are still zero, so the result covers only the command,
             // index 3, the length and the data. It must therefore be computed before the tail
             // bytes are written.
             sendData[dataLen - 3] = CheckLongDataSum(sendData);
             sendData[dataLen - 2] = END_1;
             sendData[dataLen - 1] = END_2;
             return sendData;
         }

         //设置蓝牙名称
         public static byte[] SetBluetoothName(byte[] nameData)
         {
             int dataLen = 8 + nameData.Length;
             byte[] sendData = new byte[dataLen];
             sendData[0] = HEAD_1;
             sendData[1] = HEAD_2;
             sendData[2] = 0x62;
             sendData[3] = 0x01;
             // The layout is identical to SetBootLogo under command code 0x62, and the same
             // ordering rule for the checksum applies.
             sendData[4] = HexUtil.HexToByte(nameData.Length);
             for (int i = 0; i < nameData.Length; i++)
             {
                 sendData[i + 5] = nameData[i];
             }
             sendData[dataLen - 3] = CheckLongDataSum(sendData);
             sendData[dataLen - 2] = END_1;
             sendData[dataLen - 1] = END_2;

             // The finished frame is also echoed to the console as hex.
             Console.WriteLine("SetBluetoothName:" + HexUtil.ByteArrayToHexString(sendData));
             return sendData;
         }

         //设置持续蜂鸣还是一次蜂鸣
         public static byte[] SetBuzzerType(bool isContinued)
         {
             // true selects 0xAA and false selects 0x55; no other data values are produced.
             byte mode = isContinued ? (byte)0xAA : (byte)0x55;
             byte[] sendData = new byte[9];
             sendData[0] = HEAD_1;
             sendData[1] = HEAD_2;
             sendData[2] = 0x63;
             sendData[3] = 0x01;
             sendData[4] = 0x01;
             sendData[5] = mode;
             sendData[6] = CheckSum(sendData);
             sendData[7] = END_1;
             sendData[8] = END_2;
             return sendData;
         }
         //设置蓝牙广播名称类型
         public static byte[] SetDisplayName(bool is2)
         {
             // This uses the same 0xAA/0x55 encoding as SetBuzzerType, under code 0x64.
             byte mode = is2 ? (byte)0xAA : (byte)0x55;
             byte[] sendData = new byte[9];
             sendData[0] = HEAD_1;
             sendData[1] = HEAD_2;
             sendData[2] = 0x64;
             sendData[3] = 0x01;
             sendData[4] = 0x01;
             sendData[5] = mode;
             sendData[6] = CheckSum(sendData);
             sendData[7] = END_1;
             sendData[8] = END_2;
             return sendData;
         }

         //重启
         public static byte[] Restart()
         {
             byte[] sendData = new byte[9];
             sendData[0] = HEAD_1;
             sendData[1] = HEAD_2;
             // Code 0x65 with data 0x00 gives checksum 0x67.
             sendData[2] = 0x65;
             sendData[3] = 0x01;
             sendData[4] = 0x01;
             sendData[5] = 0x00;
             sendData[6] = CheckSum(sendData);
             sendData[7] = END_1;
             sendData[8] = END_2;
             return sendData;
         }

         //发送数字
         public static byte[] SendNum(byte[] data) {
             // This ten-byte variant carries two data bytes: length 0x02 at index 4, data at 5–6,
             // checksum at 7 and tail at 8–9.
             byte[] sendData = new byte[10];
             sendData[0] = HEAD_1;
             sendData[1] = HEAD_2;
             sendData[2] = 0x03;
             sendData[3] = 0x01;
             sendData[4] = 0x02;
             // Only data[0] and data[1] are sent. A shorter array throws IndexOutOfRangeException,
             // and extra bytes are ignored.
             sendData[5] = data[0];
             sendData[6] = data[1];
             // CheckSendSum covers indices 2..6 to include both data bytes; CheckSum would leave
             // out data[1].
             sendData[7] = CheckSendSum(sendData);
             sendData[8] = END_1;
             sendData[9] = END_2;
             return sendData;
         }

         private static byte CheckLongDataSum(byte[] bytes)
         {
             // This sums every byte from index 2 to the end with byte wraparound. Callers must
             // leave the trailing slots zero until it returns.
             byte b = 0x00;
             for (int i = 2; i < bytes.Length; i++)
             {
                 b += bytes[i];
             }
             return b;
         }
         private static byte CheckSendSum(byte[] bytes)
         {
             // The range 2..6 fits the ten-byte SendNum frame. For example, code 0x03, 0x01, 0x02
             // and data 0x10 0x20 sum to 0x36.
             int Sum = 0;
             for (int i = 2; i <= 6; i++)
             {
                 Sum += bytes[i];
             }
             return (byte)(Sum & 0xff);
         }
    }
}
