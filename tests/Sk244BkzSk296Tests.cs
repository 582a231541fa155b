/*
 * Runs four device kinds through the whole driver against a DeviceStandIn process. They share the
 * image layout, with a manual-manage command block at byte 0x54bc. Each theory row gives the kind,
 * its type flag, the code written as device type, and one kind-specific record item with its byte
 * offset. The first test reads device info and record values. The second stages the command
 * fields, checks that nothing is sent until Exe is written, then checks the single ten-register
 * write and its content. Start, Write and Registers come from Sk321Sk601Tests.
 */
using System;
using System.Linq;
using InSAT.OPC;
using OpcServerStandIn;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    /// <summary>The SK-244 BKZ, SK-296, SK-124 and SK-244 keep the SK-264's image with the manual-manage block after it (README).</summary>
    public class Sk244BkzSk296Tests
    {
        /// <summary>
        /// The same offset as Sk264Image.Windows, 21692 bytes, which is register 10846.
        /// </summary>
        const int Block = 0x54bc;

        static Sk264Image Image(int code)
        {
            Sk264Image im = new Sk264Image();
            // The code goes in the first word and, as text, at byte 24, so DeviceType reads "SK-"
            // plus the code.
            im.U16(0, code);
            im.Text(24, "SK-" + code);
            return im;
        }

        /// <summary>
        /// ownAt is the kind's own item's byte offset in the record, 4 bytes per value from 868;
        /// e.g. SostMech.28 sits at 868 + 212 = 1080.
        /// </summary>
        [Theory]
        [InlineData("Specon_SK244BKZ_Device", (int)MainDriver.ProgTypes.SK244BKZ, 244, "SostMech.28", 868 + 4 * 53)]
        [InlineData("Specon_SK296_Device", (int)MainDriver.ProgTypes.SK296, 296, "NasosGrSost.2", 868 + 4 * 23)]
        [InlineData("Specon_SK124_Device", (int)MainDriver.ProgTypes.SK124, 124, "SostMech.28", 868 + 4 * 53)]
        [InlineData("Specon_SK244_Device", (int)MainDriver.ProgTypes.SK244, 244, "NasosGrSost.1", 868 + 4 * 56)]
        public void DriverPollsTheStandIn(string kind, int type, int code, string own, int ownAt)
        {
            Sk264Image im = Image(code);
            int r = Sk264Image.Record;
            im.F32(r + 8, 1.5f);
            im.Text(r + 484, "Work");
            // Four distinct bytes make any byte- or word-order error visible.
            im.U32(r + ownAt, 0x01020304);
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(im.B))
            using (MainDriver driver = new MainDriver(services))
            {
                driver._DriverUnregged[type] = 0;
                string[] kinds = { "DeviceInfo.DeviceType", "DeviceInfo.SoftwareVersion", "Record.Current.AnalogParams.1", "Record.Current.SysSost.String", "Record.Current." + own };
                // From the returned tuple, device receives further children, values holds the
                // callbacks keyed by kind, and items holds the elements that are written to.
                var (device, values, items) = Sk321Sk601Tests.Start(driver, kind, standIn.Port, kinds);
                string bad = "DriverItem___AllVariables.Record.Current.Flow.1";
                Exception e = Assert.ThrowsAny<Exception>(() => device.AddChild(new Options(bad), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Недопустимый тип данных для элемента " + bad, e.Message);

                Assert.True(Harness.WaitFor(() => values.Values.All(v => v.Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));
                Assert.Equal(new object[] { "SK-" + code, "2.3", 1.5f, "Work", 0x01020304u }, kinds.Select(k => values[k].Last.Value));
            }
        }

        [Theory]
        [InlineData("Specon_SK244BKZ_Device", (int)MainDriver.ProgTypes.SK244BKZ, 244)]
        [InlineData("Specon_SK296_Device", (int)MainDriver.ProgTypes.SK296, 296)]
        [InlineData("Specon_SK124_Device", (int)MainDriver.ProgTypes.SK124, 124)]
        [InlineData("Specon_SK244_Device", (int)MainDriver.ProgTypes.SK244, 244)]
        public void ManualManageCommandReachesTheDevice(string kind, int type, int code)
        {
            Sk264Image im = Image(code);
            // The Result text sits 32 bytes into the block.
            im.Text(Block + 32, "Done");
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(im.B))
            using (MainDriver driver = new MainDriver(services))
            {
                driver._DriverUnregged[type] = 0;
                var (device, values, items) = Sk321Sk601Tests.Start(driver, kind, standIn.Port,
                    new[] { "MechType", "MechNo", "Cmd", "Tout", "Exe", "Result" }.Select(k => "ManualManage." + k).ToArray());
                Assert.True(Harness.WaitFor(() => values.Values.All(v => v.Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));

                // Each write returns 0; these four only stage fields and send nothing.
                Assert.Equal(0, Sk321Sk601Tests.Write(items["ManualManage.MechType"], 2));
                Assert.Equal(0, Sk321Sk601Tests.Write(items["ManualManage.MechNo"], 5));
                Assert.Equal(0, Sk321Sk601Tests.Write(items["ManualManage.Cmd"], 1));
                Assert.Equal(0, Sk321Sk601Tests.Write(items["ManualManage.Tout"], 1.5f));
                // No function 0x10 (write multiple registers) request has reached the device yet.
                Assert.Equal(0, standIn.Count("func 10"));
                Assert.Equal(0, Sk321Sk601Tests.Write(items["ManualManage.Exe"], 1));
                // Writing Exe sends the whole block as one request over registers 21692/2 = 10846
                // to 10855.
                Assert.Equal(1, standIn.Count($"addr 1, func 10, registers {Block / 2}..{Block / 2 + 9}: ok"));
                // Five big-endian 32-bit fields: MechType 2, MechNo 5, Cmd 1, Tout 1.5
                // (0x3FC00000) and Exe 1.
                Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0, 5, 0, 0, 0, 1, 0x3f, 0xc0, 0, 0, 0, 0, 0, 1 }, Sk321Sk601Tests.Registers(standIn.Port, Block / 2, 10));
                // MechType is polled back as 2 from the written block, and Result as the text set
                // before the start.
                Assert.True(Harness.WaitFor(() => "Done".Equals(values["ManualManage.Result"].Last.Value) && 2u.Equals(values["ManualManage.MechType"].Last.Value)));
            }
        }
    }
}
