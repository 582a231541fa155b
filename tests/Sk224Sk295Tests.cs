/*
 * Runs an SK-224 and an SK-295 through the whole driver against a DeviceStandIn process serving an
 * Sk264Image, to check that both kinds read that layout. The image is patched with the device
 * name, one analog value, the state text and one state register. The test adds the device, its
 * link and six items, waits for all six to report Good, and compares their values. An item outside
 * these kinds' set must be refused with the exact message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using OpcServerStandIn;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    /// <summary>The SK-224 and SK-295 keep the SK-264's memory image (README, "SK-224 and SK-295").</summary>
    public class Sk224Sk295Tests
    {
        /// <summary>
        /// Each item is polled every 0.1 s.
        /// </summary>
        static Options Item(string kind) => new Options(kind).With("Interval", "TimeSpan", "00:00:00.1");

        [Theory]
        [InlineData("Specon_SK224_Device", (int)MainDriver.ProgTypes.SK224, "SK-224")]
        [InlineData("Specon_SK295_Device", (int)MainDriver.ProgTypes.SK295, "SK-295")]
        public void DriverPollsTheStandIn(string kind, int type, string name)
        {
            Sk264Image im = new Sk264Image();
            // The name overwrites the default type text at byte 24 and ends with a zero byte, so
            // decoding stops at its end.
            im.Text(24, name + "\0");
            // Analog values are 4 bytes each from Record + 8, so + 4 is the second.
            im.F32(Sk264Image.Record + 8 + 4, 2.25f);               // AnalogParams.2
            im.Text(Sk264Image.Record + 484, "Pumping");
            // State registers are 4 bytes each from Record + 892, so + 8 is the third.
            im.U32(Sk264Image.Record + 892 + 8, 77);                // SostReg.3
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(im.B))
            using (MainDriver driver = new MainDriver(services))
            {
                // Registers the type; while the flag is 1, nothing is polled.
                driver._DriverUnregged[type] = 0;
                IDriverElement device = driver.AddChild(new Options(kind), new Callback(name, TimeSpan.Zero));
                device.AddChild(Harness.Connection(standIn.Port, 1), new Callback("Link", TimeSpan.Zero) { Print = false });
                Dictionary<string, Callback> items = new Dictionary<string, Callback>();
                string[] kinds = { "DeviceInfo.DeviceType", "DeviceInfo.SoftwareVersion", "DeviceInfo.ReleaseDate",
                                   "Record.Current.AnalogParams.2", "Record.Current.SysSost.String", "Record.Current.SostReg.3" };
                foreach (string k in kinds)
                    device.AddChild(Item("DriverItem___AllVariables." + k), items[k] = new Callback(k, TimeSpan.Zero) { Print = false });
                Exception unknown = Assert.ThrowsAny<Exception>(() => device.AddChild(Item("DriverItem___AllVariables.Record.Current.Flow.1"), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Недопустимый тип данных для элемента DriverItem___AllVariables.Record.Current.Flow.1", unknown.Message);

                // If the wait times out, the driver's log lines become the failure message.
                Assert.True(Harness.WaitFor(() => kinds.All(k => items[k].Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));
                // The software version 2.3 comes from word 0x0203, and the release date is the
                // text written by the Sk264Image constructor.
                Assert.Equal(new object[] { name, "2.3", "2021-03-15", 2.25f, "Pumping", 77u }, kinds.Select(k => items[k].Last.Value));
            }
        }
    }
}
