/*
 * Connects to the reader on the serial port named by the first argument and prints every reply the
 * library raises as an event. It then runs one fixed session: read the firmware version, power and
 * sound mode, take inventory for about two seconds, stop, and close. The handlers are attached
 * before Connect, so replies that arrive right after connecting are printed too.
 */
using System;
using System.Threading;
using CydaRel;

namespace Example
{
    /// <summary>
    /// 示例：连接读卡器，读取版本、功率、声音，盘点约两秒后关闭
    /// Usage: dotnet run --project example -- /dev/pts/N
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            ReaderApi reader = ReaderApi.Instance();
            reader.HeartbeatEventHandlerh += delegate (int bat)
            {
                Console.WriteLine("battery: " + bat + "%");
            };
            reader.OnSettingEventHandler += delegate (CydaRel.Data.Setting setting)
            {
                Console.WriteLine("setting: version " + setting.version + ", power " + setting.power + ", sound " + setting.sound);
            };
            reader.InventoryTagInfoEventHandler += delegate (CydaRel.Data.TagInfo tag)
            {
                Console.WriteLine("tag: " + tag.epc + " rssi " + tag.rssi);
            };
            reader.OnCmdEventHandler += delegate (byte cmd, byte status, string msg)
            {
                Console.WriteLine("cmd " + cmd.ToString("X2") + ": " + status + " " + msg);
            };
            reader.OnKeypadEventHandler += delegate (CydaRel.Data.KeypadStatus keypad)
            {
                Console.WriteLine("trigger: " + keypad);
            };
            reader.GetTagDataEndEventHandler += delegate ()
            {
                Console.WriteLine("stored tags: end");
            };

            // With no argument the || short-circuits, so Connect is never called and the exit code
            // is 1.
            if (args.Length < 1 || !reader.Connect(args[0]))
            {
                Console.WriteLine("could not connect to " + (args.Length < 1 ? "(no port given)" : args[0]));
                return 1;
            }
            reader.GetFirmwareVersion();
            reader.GetPower();
            reader.GetSonudMode();
            reader.StartInventory();
            // Tags are printed by the handlers while this thread sleeps.
            Thread.Sleep(2000);
            reader.StopInventory();
            // Gives the replies to the last requests time to arrive before Close.
            Thread.Sleep(300);
            reader.Close();
            return 0;
        }
    }
}
