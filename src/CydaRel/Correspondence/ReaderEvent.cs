using System;
using CydaRel.Data;

namespace CydaRel.Correspondence
{
    /// <summary>
    /// 事件
    /// </summary>
    public class ReaderEvent
    {
        /// <summary>
        /// 连接成功之后的回调
        /// </summary>
        public delegate void OnConnectSuccessHandler();
        /// <summary>
        /// 返回按键状态
        /// </summary>
        /// <param name="keypad"></param>
        public delegate void OnKeypadEventHandler(KeypadStatus keypad);
        /// <summary>
        /// 回复cmd命令返回事件。
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="status"></param>
        /// <param name="msg"></param>
        public delegate void OnCmdEventHandler(byte cmd, byte status, String msg);

        /// <summary>
        /// 返回设置信息
        /// </summary>
        /// <param name="setting"></param>
        public delegate void OnSettingEventHandler(Setting setting);

        /// <summary>
        /// 返回蓝牙模块扫描MAC地址
        /// </summary>
        /// <param name="mac"></param>
        public delegate void OnScanResultHandler(String mac);

        /// <summary>
        /// 返回蓝牙模块扫描开始
        /// </summary>
        public delegate void OnScanStartEventHandler();

        /// <summary>
        /// 返回蓝牙模块扫描结束
        /// </summary>
        public delegate void OnScanFinishEventHandler();

        /// <summary>
        /// RFID读卡器扫描标签EPC
        /// </summary>
        public delegate void InventoryTagEventHandler(String tag);
        /// <summary>
        /// RFID读卡器扫描标签EPC以及RSSI
        /// </summary>
        public delegate void InventoryTagInfoEventHandler(TagInfo tag);
        /// <summary>
        /// 电池返回电池电量百分比0~100
        /// </summary>
        public delegate void HeartbeatEventHandler(int bat);
        /// <summary>
        /// 当连续点击盘点接收结束的回调
        /// </summary>
        public delegate void GetTagDataEndEventHandler();
    }
}
