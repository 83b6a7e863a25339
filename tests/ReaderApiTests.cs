/*
 * Tests ReaderApi in USB mode against reader_device.py holding two tags with set RSSI values.
 * xUnit builds the class anew for each test, so every test gets a new device process and a new,
 * connected ReaderApi. Dispose closes the API before killing the process. Requests go out through
 * ReaderApi methods, and results are checked either as Events lines from its handlers or as lines
 * the device prints about what it received.
 */
using System;
using System.Threading;
using CydaRel.Data;
using Xunit;

namespace CydaRel.Tests
{
    /// <summary>
    /// ReaderApi in USB mode against the stand-in reader, with two tags in its field
    /// </summary>
    public class ReaderApiTests : IDisposable
    {
        const string TAG1 = "E20000172211010118905449";
        const string TAG2 = "E2000017221101011890544A";

        /// <summary>
        /// Each tag is given as EPC:RSSI, and the info events report these RSSI values as -52.5 and
        /// -61.
        /// </summary>
        private readonly Device device = new Device("usb", TAG1 + ":-52.5", TAG2 + ":-61");
        private readonly ReaderApi api = new ReaderApi();
        private readonly Events events;

        public ReaderApiTests()
        {
            events = new Events(api);
            Assert.True(api.Connect(device.Port));
        }

        public void Dispose()
        {
            api.Close();
            device.Dispose();
        }

        [Fact]
        public void Connect_ReportsTheBatteryAtOnce()
        {
            // The battery report arrives within a second of Connect, without any request.
            Assert.True(events.Wait("battery 87", 1, 1000));
        }

        [Fact]
        public void Connect_ToAPortThatDoesNotExist_Fails()
        {
            Assert.False(new ReaderApi().Connect("/dev/no-such-reader"));
        }

        [Fact]
        public void Close_ThenConnectAgain()
        {
            api.Close();
            api.GetPower();
            // After Close the request must not reach the device, and the same instance can then
            // connect again.
            Assert.False(device.Wait("power? 25", 1, 500));
            Assert.True(api.Connect(device.Port));
            api.GetPower();
            Assert.True(device.Wait("power? 25"));
            Assert.True(events.Wait("power 25"));
        }

        [Fact]
        public void Get_ReportsVersionPowerAndSound()
        {
            api.GetFirmwareVersion();
            // Each setting event adds version, power and sound lines together, so each step waits
            // only for the field it asked about.
            Assert.True(events.Wait("version 1.3"));
            api.GetPower();
            Assert.True(events.Wait("power 25"));
            api.GetSonudMode();
            Assert.True(events.Wait("sound True"));
        }

        [Fact]
        public void Set_IsAcknowledged_AndReadBack()
        {
            api.SetPower(20);
            // Acknowledgements read as the command byte in hex, then the status, then the message;
            // here that is command 20 with status 1.
            Assert.True(events.Wait("20 1 设置功率成功"));
            api.GetPower();
            Assert.True(events.Wait("power 20"));
            api.SetSonudMode(false);
            Assert.True(events.Wait("10 1 设置蜂鸣器成功"));
            api.GetSonudMode();
            Assert.True(events.Wait("sound False"));
            api.SetBuzzerType(true);
            Assert.True(events.Wait("63 1 设置标签蜂鸣器蜂鸣方式成功"));
            api.SetDisplayName(true);
            Assert.True(events.Wait("64 1 开机蓝牙名称显示类型设置成功"));
            api.Restart();
            Assert.True(events.Wait("65 1 重启设备成功"));
            Assert.True(device.Wait("restart"));
        }

        [Fact]
        public void SetWorkingMode_ReachesTheReader()
        {
            api.SetWorkingMode(WorkingMode.BARCODE);
            Assert.True(device.Wait("mode BARCODE"));
            api.SetWorkingMode(WorkingMode.RFID);
            Assert.True(device.Wait("mode RFID"));
        }

        [Fact]
        public void Inventory_ReportsEachTag_UntilStopped()
        {
            api.StartInventory();
            Assert.True(events.Wait("info " + TAG1 + " -52.5"));
            Assert.True(events.Wait("info " + TAG2 + " -61"));
            // The plain tag event carries the EPC followed by four more hex characters.
            Assert.True(events.Wait("tag " + TAG1 + "FDF3"));
            api.StopInventory();
            // The pause lets reads already under way arrive, after which the next 600 ms must
            // bring no new read.
            Thread.Sleep(300);
            int seen = events.Count("info " + TAG1 + " -52.5");
            Assert.False(events.Wait("info " + TAG1 + " -52.5", seen + 1, 600));
        }

        [Fact]
        public void Inventory_ReachesACallerWhoTakesTheTagInfoAlone()
        {
            // The shared API is closed first so that only the new reader holds the port. The new
            // reader has no handler except the tag info one.
            api.Close();
            ReaderApi reader = new ReaderApi();
            Lines tags = new Lines();
            reader.InventoryTagInfoEventHandler += delegate (TagInfo tag) { tags.Add(tag.epc); };
            Assert.True(reader.Connect(device.Port));
            reader.StartInventory();
            Assert.True(tags.Wait(TAG1));
            reader.Close();
        }

        [Fact]
        public void GetTagData_ReportsTheStoredTags_ThenEndOnce_AndTheHeartbeatGoesOn()
        {
            api.StartInventory();
            Assert.True(events.Wait("info " + TAG2 + " -61"));
            api.StopInventory();
            Thread.Sleep(300);
            int seen = events.Count("info " + TAG2 + " -61");
            api.GetTagData();
            Assert.True(events.Wait("end"));
            // GetTagData adds exactly one more TAG2 info event, then raises end once and no empty
            // tag, while the heartbeat keeps coming.
            Assert.Equal(seen + 1, events.Count("info " + TAG2 + " -61"));
            Thread.Sleep(200);
            Assert.Equal(1, events.Count("end"));
            Assert.Equal(0, events.Count("tag 00"));
            Assert.True(events.Wait("battery 87", 2, 7000));
        }

        [Fact]
        public void Trigger_ReportsPressAndRelease()
        {
            // The device takes press and release on its standard input and sends the matching
            // trigger states to the reader.
            device.Send("press");
            Assert.True(events.Wait("keypad START"));
            device.Send("release");
            Assert.True(events.Wait("keypad STOP"));
        }

        [Fact]
        public void SetBootLogo_SendsTheLogoIn30ByteChunks()
        {
            api.SetBootLogo(new byte[70]);
            Assert.True(events.Wait("60 1 开机画面指令成功"));
            // 70 bytes make chunks of 30, 30 and 10, so three data acknowledgements follow the
            // start command's acknowledgement.
            Assert.True(events.Wait("61 1 传输开机画面数据成功", 3));
            Assert.True(device.Wait("logo chunk 0 (30 bytes)"));
            Assert.True(device.Wait("logo chunk 2 (10 bytes)"));
        }

        [Fact]
        public void SetBluetoothName_SendsIdOrMacNames()
        {
            api.SetBluetoothName("0001", "0002");
            // The device prints the names with a flag byte: 55 for ID names, and AA when the last
            // argument is true.
            Assert.True(device.Wait("bluetooth name 55 ID_SPP0001ID_BLE0002"));
            api.SetBluetoothName("0001", "0002", true);
            Assert.True(device.Wait("bluetooth name AA MAC_SPP0001MAC_BLE0002"));
            Assert.True(events.Wait("62 1 设置蓝牙名称成功", 2));
        }

        [Fact]
        public void SetDeviceDisplayNum_ShowsTheNumber_Within0To65535()
        {
            api.SetDeviceDisplayNum(1234);
            Assert.True(device.Wait("display 1234"));
            api.SetDeviceDisplayNum(70000);
            // Values outside 0 to 65535 are clamped to the nearest end.
            Assert.True(device.Wait("display 65535"));
            api.SetDeviceDisplayNum(-5);
            Assert.True(device.Wait("display 0"));
        }
    }
}
