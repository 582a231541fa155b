using System;
using System.Linq;
using InSAT.OPC;
using OpcServerStandIn;
using Torleria.OPC.Generation8;
using Xunit;
using static Torleria.Tests.Sk321Sk601Tests;

namespace Torleria.Tests
{
    /// <summary>SK-124 and SK-244: the SK-264's image with the manual-manage block at byte 0x54bc (README "SK-124 and SK-244").</summary>
    public class Sk124Sk244Tests
    {
        [Theory]
        [InlineData("Specon_SK124_Device", (int)MainDriver.ProgTypes.SK124, 124, "SostMech.28", 1080, "NasosSost.1.Purpose")]
        [InlineData("Specon_SK244_Device", (int)MainDriver.ProgTypes.SK244, 244, "NasosGrSost.1", 1092, "Flow.1")]
        public void DriverPollsTheStandIn(string kind, int type, int code, string own, int ownAt, string refused)
        {
            Sk264Image im = new Sk264Image();
            im.U16(0, code);
            im.Text(24, "SK-" + code);
            im.F32(Sk264Image.Record + 8, 1.5f);
            im.Text(Sk264Image.Record + 484, "Work");
            im.U32(Sk264Image.Record + ownAt, 0x01020304);
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(im.B))
            using (MainDriver driver = new MainDriver(services))
            {
                driver._DriverUnregged[type] = 0;
                string[] kinds = { "DeviceInfo.DeviceType", "DeviceInfo.SoftwareVersion", "Record.Current.AnalogParams.1", "Record.Current.SysSost.String", "Record.Current." + own };
                var (device, values, _) = Start(driver, kind, standIn.Port, kinds);
                string bad = "DriverItem___AllVariables.Record.Current." + refused;
                Exception e = Assert.ThrowsAny<Exception>(() => device.AddChild(new Options(bad), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Недопустимый тип данных для элемента " + bad, e.Message);

                Assert.True(Harness.WaitFor(() => values.Values.All(v => v.Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));
                Assert.Equal(new object[] { "SK-" + code, "2.3", 1.5f, "Work", 0x01020304u }, kinds.Select(k => values[k].Last.Value));
            }
        }

        [Theory]
        [InlineData("Specon_SK124_Device", (int)MainDriver.ProgTypes.SK124)]
        [InlineData("Specon_SK244_Device", (int)MainDriver.ProgTypes.SK244)]
        public void ManualManageCommandReachesTheDevice(string kind, int type)
        {
            Sk264Image im = new Sk264Image();
            im.Text(0x54bc + 32, "Done");
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(im.B))
            using (MainDriver driver = new MainDriver(services))
            {
                driver._DriverUnregged[type] = 0;
                var (_, values, items) = Start(driver, kind, standIn.Port,
                    new[] { "MechType", "MechNo", "Cmd", "Tout", "Exe", "Result" }.Select(k => "ManualManage." + k).ToArray());
                Assert.True(Harness.WaitFor(() => values.Values.All(v => v.Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));

                Assert.Equal(0, Write(items["ManualManage.MechType"], 2));
                Assert.Equal(unchecked((int)0x80004005), Write(items["ManualManage.MechType"], 16));   // out of range: refused
                Assert.Equal(0, Write(items["ManualManage.MechNo"], 5));
                Assert.Equal(0, Write(items["ManualManage.Cmd"], 1));
                Assert.Equal(0, Write(items["ManualManage.Tout"], 1.5f));
                Assert.Equal(0, standIn.Count("func 10"));
                Assert.Equal(0, Write(items["ManualManage.Exe"], 1));
                Assert.Equal(1, standIn.Count("addr 1, func 10, registers 10846..10855: ok"));
                Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0, 5, 0, 0, 0, 1, 0x3f, 0xc0, 0, 0, 0, 0, 0, 1 }, Registers(standIn.Port, 10846, 10));
                Assert.True(Harness.WaitFor(() => "Done".Equals(values["ManualManage.Result"].Last.Value)));
            }
        }
    }
}
