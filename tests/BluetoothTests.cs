/*
 * Runs ReaderApi in BLE mode against two kinds of receiver run by reader_device.py: one that
 * answers AT+SCAN, and an HM-10 that must be configured first. Each test connects to the device's
 * port and then drives a scan or a connect by MAC. It checks the events ReaderApi raises, as
 * collected by Events, or the commands the device printed.
 */
using System.Threading;
using CydaRel.Util;
using Xunit;

namespace CydaRel.Tests
{
    /// <summary>
    /// ReaderApi in BLE mode against the stand-in receivers: the AT+SCAN receiver and the HM-10
    /// </summary>
    public class BluetoothTests
    {
        private readonly ReaderApi api = new ReaderApi();
        private readonly Events events;

        public BluetoothTests()
        {
            // static in the library, and "HMSoft" once an HM-10 was seen
            Receiver_CMD.CurrentDevice = "";
            // Both static fields are cleared before every test, so a receiver seen in an earlier
            // test cannot change how this one talks to its receiver.
            Receiver_CMD.CurrentCmd = "";
            api.SetConnType(ReaderApi.CONNTYPE.BLE);
            events = new Events(api);
        }

        [Fact]
        public void AtReceiver_SearchesThenConnects()
        {
            using (Device device = new Device("ble", "AA:BB:CC:DD:EE:01=ReaderOne", "AA:BB:CC:DD:EE:02=ReaderTwo"))
            {
                Assert.True(api.Connect(device.Port));
                api.SerchDevice();
                Assert.True(events.Wait("scan finish"));
                Assert.Equal(1, events.Count("scan start"));
                Assert.Equal(1, events.Count("found AA:BB:CC:DD:EE:01 ReaderOne"));
                Assert.Equal(1, events.Count("found AA:BB:CC:DD:EE:02 ReaderTwo"));
                // The receiver's own name must not be reported as a found device.
                Assert.Equal(0, events.Count("found BT-RECEIVER V2.1"));
                api.ConnBle("AA:BB:CC:DD:EE:02");
                Assert.True(events.Wait("connected"));
                api.Close();
            }
        }

        [Fact]
        public void AtReceiver_DoesNotConnectToAReaderThatIsNotNear()
        {
            using (Device device = new Device("ble", "AA:BB:CC:DD:EE:01=ReaderOne"))
            {
                Assert.True(api.Connect(device.Port));
                api.ConnBle("AA:BB:CC:DD:EE:09");
                // The connect request still sends AT+SCAN with the MAC it was given. Because no
                // such reader is listed, no connected event comes within 600 ms.
                Assert.True(device.Wait("AT+SCAN=AA:BB:CC:DD:EE:09"));
                Assert.False(events.Wait("connected", 1, 600));
                api.Close();
            }
        }

        [Fact]
        public void Hm10_IsConfiguredAndResetOnce_ThenSearchesAndConnects()
        {
            using (Device device = new Device("hm10", "A1B2C3D4E5F6=ReaderOne"))
            {
                Assert.True(api.Connect(device.Port));
                Assert.True(device.Wait("AT+IMME1"));
                Assert.True(device.Wait("AT+ROLE1"));
                Assert.True(device.Wait("AT+RESET"));
                // Waits so that a second AT+RESET, if ReaderApi sent one, would show up in the
                // count.
                Thread.Sleep(500);
                Assert.Equal(1, device.Count("AT+RESET"));
                api.SerchDevice();
                Assert.True(events.Wait("scan finish"));
                Assert.Equal(1, events.Count("scan start"));
                Assert.Equal(1, events.Count("found A1B2C3D4E5F6 1 -060 ReaderOne\r\n"));
                api.ConnBle("A1B2C3D4E5F6");
                Assert.True(events.Wait("connected"));
                api.Close();
            }
        }
    }
}
