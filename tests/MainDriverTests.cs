/*
 * Tests how MainDriver handles devices added as children. The cases are refusal of an unknown
 * kind, a reader constructor that throws before finishing, polling only once a device type is
 * registered, sharing of one connection by devices on the same port, and removal of a device.
 * Device adds a device, its link and one current-record item polled every 0.2 s. DeviceStandIn
 * processes report each request and connection as an output line, and the tests count those lines.
 */
using System;
using System.Threading;
using InSAT.MasterOpc.Common;
using OpcServerStandIn;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    public class MainDriverTests
    {
        [Fact]
        public void AnUnknownDeviceKindIsRefused()
        {
            Services services = new Services { Log = { Print = false } };
            using (MainDriver driver = new MainDriver(services))
            {
                // The exact message text, which includes the refused kind, is part of what is
                // checked.
                Exception e = Assert.ThrowsAny<Exception>(() => driver.AddChild(new Options("Unknown_Device"), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Несоответствие категорий! Неизвестное kind==Unknown_Device", e.Message);
                // Every _DriverUnregged entry stays 1: a fresh driver starts with all types
                // unregistered, and the failed AddChild leaves them that way.
                Assert.All(driver._DriverUnregged, flag => Assert.Equal(1, flag));
            }
        }

        [Fact]
        public void AReaderRefusedForWantOfDevicesLeavesAFinalizerThatDoesNotFail()
        {
            // An empty DeviceArray makes the constructor throw. Forcing a collection then runs the
            // finalizer of the partly built object, and an exception there would end the test
            // process.
            Assert.Throws<ArgumentNullException>(() => new MultyDevicesReader(new DeviceArray(), "Channel", new Services()));
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>An SK-264 with its link and one polled current-record item.</summary>
        static IDriverElement Device(MainDriver driver, int port, int address)
        {
            IDriverElement device = driver.AddChild(new Options("Specon_SK264_Device"), new Callback("SK264", TimeSpan.Zero));
            // The link options carry the port and the Modbus address, so several devices can share
            // one port under different addresses.
            device.AddChild(Harness.Connection(port, address), new Callback("Link", TimeSpan.Zero) { Print = false });
            device.AddChild(new Options("DriverItem___AllVariables.Record.Current.SostK.1").With("Interval", "TimeSpan", "00:00:00.2"), new Callback("SostK", TimeSpan.Zero) { Print = false });
            return device;
        }

        [Fact]
        public void DevicesOfOneChannelShareOneReaderAndUnregisteredOnesAreNotPolled()
        {
            Services services = new Services { Log = { Print = false } };
            // Process a serves two images, at addresses 1 and 2, on one port; process b serves one
            // image on another port.
            using (Sk264Image.StandIn a = new Sk264Image.StandIn(new Sk264Image().B, new Sk264Image().B))
            using (Sk264Image.StandIn b = new Sk264Image.StandIn(new Sk264Image().B))
            using (MainDriver driver = new MainDriver(services))
            {
                Device(driver, a.Port, 1);
                Device(driver, a.Port, 2);
                Device(driver, b.Port, 1);
                // While SK264 is still unregistered, 2.5 s of waiting must produce no successful
                // reply from either process.
                Thread.Sleep(2500);
                Assert.Equal(0, a.Count(": ok") + b.Count(": ok"));

                // Clearing the flag registers the type, and polling then starts without the
                // devices being added again.
                driver._DriverUnregged[(int)MainDriver.ProgTypes.SK264] = 0;
                // More than 100 reads for each address shows that all three devices are polled.
                Assert.True(Harness.WaitFor(() => a.Count("addr 1, func 03") > 100 && a.Count("addr 2, func 03") > 100 && b.Count("addr 1, func 03") > 100));
                // Opens minus closes equal to 1 means each port holds exactly one open connection,
                // shared on a by both addresses.
                Assert.Equal(1, a.Count("connected") - a.Count("closed"));
                Assert.Equal(1, b.Count("connected") - b.Count("closed"));
            }
        }

        [Fact]
        public void ARemovedDeviceIsNoLongerPolled()
        {
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn a = new Sk264Image.StandIn(new Sk264Image().B, new Sk264Image().B))
            using (MainDriver driver = new MainDriver(services))
            {
                // Registered before the devices are added, so polling starts at once.
                driver._DriverUnregged[(int)MainDriver.ProgTypes.SK264] = 0;
                Device(driver, a.Port, 1);
                IDriverElement second = Device(driver, a.Port, 2);
                Assert.True(Harness.WaitFor(() => a.Count("addr 2, func 03") > 100));
                driver.RemoveChild(second);
                // The first pause lets requests in flight finish. Over the second pause, address 2
                // must gain no reads while address 1 keeps rising.
                Thread.Sleep(1500);
                int first = a.Count("addr 1, func 03"), removed = a.Count("addr 2, func 03");
                Thread.Sleep(1500);
                Assert.Equal(removed, a.Count("addr 2, func 03"));
                Assert.True(a.Count("addr 1, func 03") > first);
            }
        }
    }
}
