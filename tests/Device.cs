using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CydaRel.Data;
using Xunit;

// ReaderApi keeps static state (SerialPortManage.receptionDataLen, Receiver_CMD): one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CydaRel.Tests
{
    /// <summary>
    /// Lines written down as they come, from the stand-in device or from ReaderApi's events
    /// </summary>
    class Lines
    {
        private readonly List<string> lines = new List<string>();

        public void Add(string line)
        {
            // Lines are added from the reader thread and event threads while the test thread
            // counts them.
            lock (lines)
            {
                lines.Add(line);
            }
        }

        public int Count(string line)
        {
            lock (lines)
            {
                return lines.FindAll(l => l == line).Count;
            }
        }

        /// <summary>
        /// Waits up to 3 s (or ms) until the line has come the given times
        /// </summary>
        public bool Wait(string line, int times = 1, int ms = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 20 ms. A Wait that should fail costs its full timeout, and the last
            // Count still catches a line that arrives at the deadline.
            while (Count(line) < times && watch.ElapsedMilliseconds < ms)
            {
                Thread.Sleep(20);
            }
            return Count(line) >= times;
        }
    }

    /// <summary>
    /// The stand-in device, stubs/reader_device.py, on a pseudo-terminal: its port, and the lines it prints
    /// </summary>
    class Device : Lines, IDisposable
    {
        private readonly Process process;
        public readonly string Port;

        static Device()
        {
            // the serial port's reads and ReaderApi's handlers hold pool threads, and a test host
            // starts with as many as there are cores: with fewer, replies wait and run together
            ThreadPool.SetMinThreads(16, 16);
        }

        public Device(params string[] args)
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the build output. If stubs is never found, GetDirectoryName returns
            // null at the root and Path.Combine throws ArgumentNullException.
            while (!File.Exists(Path.Combine(dir, "stubs", "reader_device.py")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            ProcessStartInfo info = new ProcessStartInfo("python3") { RedirectStandardInput = true, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(dir, "stubs", "reader_device.py"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            process = Process.Start(info);
            // The stub must print its port as the first line; this blocks until it does.
            Port = process.StandardOutput.ReadLine();
            // A background thread so it never keeps the test host alive; it ends when the stub's
            // output closes after Kill.
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            // Flushes so the stub sees each line at once, not when the buffer fills.
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            // Waits for the exit so the stub is gone before the next test starts its own.
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Every event that ReaderApi may raise, one line each
    /// </summary>
    class Events : Lines
    {
        public Events(ReaderApi api)
        {
            api.HeartbeatEventHandlerh += delegate (int bat) { Add("battery " + bat); };
            api.OnSettingEventHandler += delegate (Setting setting)
            {
                // One line per field lets tests wait on each value alone.
                Add("version " + setting.version);
                Add("power " + setting.power);
                Add("sound " + setting.sound);
            };
            api.InventoryTagEventHandler += delegate (string tag) { Add("tag " + tag); };
            api.InventoryTagInfoEventHandler += delegate (TagInfo tag) { Add("info " + tag.epc + " " + tag.rssi); };
            // Two hex digits, matching expected lines such as "20 1 ...".
            api.OnCmdEventHandler += delegate (byte cmd, byte status, string msg) { Add(cmd.ToString("X2") + " " + status + " " + msg); };
            api.OnKeypadEventHandler += delegate (KeypadStatus keypad) { Add("keypad " + keypad); };
            api.GetTagDataEndEventHandler += delegate () { Add("end"); };
            api.OnScanStartEventHandler += delegate () { Add("scan start"); };
            api.OnScanResultHandler += delegate (string mac) { Add("found " + mac); };
            api.OnScanFinishEventHandler += delegate () { Add("scan finish"); };
            api.OnConnectSuccessHandler += delegate () { Add("connected"); };
        }
    }
}
