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
    /// <summary>The SK-360 and SK-290 keep the SK-264's image layout (README), so one poll test serves both.</summary>
    public class Sk360Sk290Tests
    {
        [Theory]
        [InlineData("Specon_SK360_Device", (int)MainDriver.ProgTypes.SK360, 360, "SostInputs.2.3", true, "SostK.1")]
        [InlineData("Specon_SK290_Device", (int)MainDriver.ProgTypes.SK290, 290, "SostK.2", 0x01020304u, "Flow.1")]
        public void DriverPollsTheStandIn(string kind, int type, int code, string own, object ownValue, string refused)
        {
            // The header holds the device code at offset 0 and its name at offset 24. Record
            // fields sit at fixed offsets from Sk264Image.Record.
            Sk264Image im = new Sk264Image();
            im.U16(0, code);
            im.Text(24, "SK-" + code);
            int r = Sk264Image.Record;
            im.F32(r + 8, 1.5f);
            im.Text(r + 484, "Work");
            // Only bit 2 of this word is set, so the SK-360 case reads SostInputs.2.3 as true.
            im.U32(r + 516 + 8, 1u << 2);
            // The SK-290 case expects SostK.2 to return this word unchanged.
            im.U32(r + 868 + 4, 0x01020304);
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(im.B))
            using (MainDriver driver = new MainDriver(services))
            {
                driver._DriverUnregged[type] = 0;
                IDriverElement device = driver.AddChild(new Options(kind), new Callback(kind, TimeSpan.Zero));
                List<Callback> items = new List<Callback>();
                Action<string, Options> add = (name, o) => { items.Add(new Callback(name, TimeSpan.Zero) { Print = false }); device.AddChild(o, items.Last()); };
                add("Connection", Harness.Connection(standIn.Port, 1));
                foreach (string k in new[] { "DeviceType", "SoftwareVersion" })
                    add(k, new Options("DriverItem___AllVariables.DeviceInfo." + k).With("Interval", "TimeSpan", "00:00:00.1"));
                foreach (string k in new[] { "AnalogParams.1", "SysSost.String", own })
                    add(k, new Options("DriverItem___AllVariables.Record.Current." + k).With("Interval", "TimeSpan", "00:00:00.1"));
                string bad = "DriverItem___AllVariables.Record.Current." + refused;
                // The refused item must fail when it is added, and its message must match exactly.
                Exception e = Assert.ThrowsAny<Exception>(() => device.AddChild(new Options(bad), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Недопустимый тип данных для элемента " + bad, e.Message);

                // If this times out, the joined driver log becomes the failure message.
                Assert.True(Harness.WaitFor(() => items.All(c => c.Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));
                // Values are compared in the order the items were added: connection, the two
                // device-info items, the float at r+8, the text at r+484, and then the variant's
                // own item.
                Assert.Equal(new object[] { 1, "SK-" + code, "2.3", 1.5f, "Work", ownValue }, items.Select(c => c.Last.Value));
            }
        }
    }
}
