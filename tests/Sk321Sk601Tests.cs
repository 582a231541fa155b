using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using OpcServerStandIn;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    /// <summary>SK-321 and SK-601 through MainDriver and the device stand-in (big-endian images, README "Specon register layout").</summary>
    public class Sk321Sk601Tests
    {
        static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>An image of AllSize bytes and its archive windows, with a header and the current record's date; fill puts big-endian numbers and texts.</summary>
        internal static byte[] Image(int type, int allSize, int record, int records, Action<Action<int, object>> fill)
        {
            byte[] b = new byte[allSize + 12 * records * record + 2 * 64 * 92];
            Action<int, object> put = (at, v) =>
            {
                byte[] x = v is string s ? Encoding.ASCII.GetBytes(s) : v is float f ? BitConverter.GetBytes(f) : v is ushort u ? BitConverter.GetBytes(u) : BitConverter.GetBytes((uint)(int)v);
                if (!(v is string)) Array.Reverse(x);
                x.CopyTo(b, at);
            };
            put(0, (ushort)type); put(2, (ushort)0x0203); put(4, (ushort)0x0105); put(8, "2022-06-01"); put(24, "SK-" + type);
            new byte[] { 1, 5, 24, 10, 0, 0 }.CopyTo(b, 216);
            fill(put);
            return b;
        }

        /// <summary>Registers read straight from the stand-in (0x03 over TCP).</summary>
        internal static byte[] Registers(int port, int start, int count)
        {
            byte[] q = { 1, 3, (byte)(start >> 8), (byte)start, 0, (byte)count, 0, 0 };
            ushort crc = Service.Crc16(q, 6);
            q[6] = (byte)crc; q[7] = (byte)(crc >> 8);
            using (TcpClient c = new TcpClient("127.0.0.1", port))
            {
                c.GetStream().Write(q, 0, 8);
                byte[] a = new byte[5 + 2 * count];
                for (int n = 0; n < a.Length; n += c.GetStream().Read(a, n, a.Length - n)) { }
                return a.Skip(3).Take(2 * count).ToArray();
            }
        }

        /// <summary>The device with its link and the items (kinds after DriverItem___AllVariables.), polled every 0.1 s.</summary>
        internal static (IDriverElement device, Dictionary<string, Callback> values, Dictionary<string, IRuntimeElement> items) Start(
            MainDriver driver, string kind, int port, params string[] kinds)
        {
            IDriverElement device = driver.AddChild(new Options(kind), new Callback(kind, TimeSpan.Zero));
            device.AddChild(Harness.Connection(port, 1), new Callback("Connection", TimeSpan.Zero) { Print = false });
            var values = new Dictionary<string, Callback>();
            var items = new Dictionary<string, IRuntimeElement>();
            foreach (string k in kinds)
            {
                values[k] = new Callback(k, TimeSpan.Zero) { Print = false };
                items[k] = (IRuntimeElement)device.AddChild(new Options("DriverItem___AllVariables." + k).With("Interval", "TimeSpan", "00:00:00.1"), values[k]);
            }
            return (device, values, items);
        }

        internal static int Write(IRuntimeElement item, object value)
        {
            Answer a = new Answer("write");
            item.Write(value, a);
            Assert.True(a.Done.WaitOne(15000));
            return a.Result.Value;
        }

        static readonly string[] Info = { "DeviceType", "SoftwareVersion", "HardwareVersion", "ByteOrder", "WordOrder", "ReleaseDate" };

        [Fact]
        public void Sk321IsPolledAndItsManualManageCommandReachesTheDevice()
        {
            byte[] image = Image(321, 31116, 1708, 4, put =>
            {
                put(216 + 8, 2.5f); put(216 + 612, "Run"); put(216 + 1092, 9); put(216 + 1220 + 4, 7);
                put(31116 - 32, "Done");
            });
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(image))
            using (MainDriver driver = new MainDriver(services))
            {
                driver._DriverUnregged[(int)MainDriver.ProgTypes.SK321] = 0;
                var (device, values, items) = Start(driver, "Specon_SK321_Device", standIn.Port, Info.Select(k => "DeviceInfo." + k)
                    .Concat(new[] { "Record.Current.AnalogParams.1", "Record.Current.SysSost.String", "Record.Current.Valve.1", "Record.Current.NasosGrSost.2" })
                    .Concat(new[] { "MechType", "MechNo", "Cmd", "Tout", "Exe", "Result" }.Select(k => "ManualManage." + k)).ToArray());
                Exception unknown = Assert.ThrowsAny<Exception>(() => device.AddChild(new Options("DriverItem___AllVariables.Record.Current.Flow.1"), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Недопустимый тип данных для элемента DriverItem___AllVariables.Record.Current.Flow.1", unknown.Message);

                Assert.True(Harness.WaitFor(() => values.Values.All(v => v.Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));
                Assert.Equal(new object[] { "SK-321", "2.3", "1.5", "big endian", "big endian", "2022-06-01" }, Info.Select(k => values["DeviceInfo." + k].Last.Value));
                Assert.Equal(new object[] { 2.5f, "Run", 9u, 7u }, new[] { "AnalogParams.1", "SysSost.String", "Valve.1", "NasosGrSost.2" }.Select(k => values["Record.Current." + k].Last.Value));

                Assert.Equal(0, Write(items["ManualManage.MechType"], 2));
                Assert.Equal(0, Write(items["ManualManage.MechNo"], 5));
                Assert.Equal(0, Write(items["ManualManage.Cmd"], 1));
                Assert.Equal(0, Write(items["ManualManage.Tout"], 1.5f));
                Assert.Equal(0, standIn.Count("func 10"));
                Assert.Equal(0, Write(items["ManualManage.Exe"], 1));
                Assert.Equal(1, standIn.Count("addr 1, func 10, registers 15526..15535: ok"));
                Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0, 5, 0, 0, 0, 1, 0x3f, 0xc0, 0, 0, 0, 0, 0, 1 }, Registers(standIn.Port, 15526, 10));
                Assert.True(Harness.WaitFor(() => "Done".Equals(values["ManualManage.Result"].Last.Value)));
                Assert.Equal(unchecked((int)0x80004005), Write(items["ManualManage.Cmd"], 7));   // out of range: refused, nothing sent
                Assert.Equal(unchecked((int)0x80004005), Write(items["ManualManage.MechType"], uint.MaxValue));
            }
        }

        [Fact]
        public void Sk601IsPolledAndItsStartStopAndParameterWritesReachTheDevice()
        {
            byte[] image = Image(601, 21800, 1428, 5, put =>
            {
                put(216 + 8, 4.25f); put(216 + 304, "Stop"); put(216 + 732 + 4, 3); put(216 + 896, 11);
                put(21672 + 32, "Started"); put(21736 + 32, "Saved");
            });
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(image))
            using (MainDriver driver = new MainDriver(services))
            {
                driver._DriverUnregged[(int)MainDriver.ProgTypes.SK601] = 0;
                var (device, values, items) = Start(driver, "Specon_SK601_Device", standIn.Port, Info.Select(k => "DeviceInfo." + k)
                    .Concat(new[] { "Record.Current.AnalogParams.1", "Record.Current.SysSost.String", "Record.Current.Transport.2", "Record.Current.SostReg.1" })
                    .Concat(new[] { "PuskOstanovManage.Password", "PuskOstanovManage.Cmd", "PuskOstanovManage.Result" })
                    .Concat(new[] { "ParNo", "Value", "ExtValue", "Password", "Exe", "Result" }.Select(k => "AbstractParams." + k)).ToArray());

                Assert.True(Harness.WaitFor(() => values.Values.All(v => v.Last?.Quality == OpcQuality.Good)), string.Join("\n", services.Log.Messages));
                Assert.Equal(new object[] { "SK-601", "2.3", "1.5", "big endian", "big endian", "2022-06-01" }, Info.Select(k => values["DeviceInfo." + k].Last.Value));
                Assert.Equal(new object[] { 4.25f, "Stop", 3u, 11u }, new[] { "AnalogParams.1", "SysSost.String", "Transport.2", "SostReg.1" }.Select(k => values["Record.Current." + k].Last.Value));

                Assert.Equal(0, Write(items["PuskOstanovManage.Password"], "1234"));
                Assert.Equal(0, Write(items["PuskOstanovManage.Cmd"], 2));
                Assert.Equal(Encoding.ASCII.GetBytes("1234").Concat(new byte[12]).Concat(new byte[] { 0, 0, 0, 2 }), Registers(standIn.Port, 10836, 10));
                Assert.True(Harness.WaitFor(() => "Started".Equals(values["PuskOstanovManage.Result"].Last.Value)));
                Assert.Equal(unchecked((int)0x80004005), Write(items["PuskOstanovManage.Cmd"], uint.MaxValue));

                Assert.Equal(0, Write(items["AbstractParams.ParNo"], 7));
                Assert.Equal(0, Write(items["AbstractParams.Value"], 2.5f));
                Assert.Equal(0, Write(items["AbstractParams.ExtValue"], 3));
                Assert.Equal(0, Write(items["AbstractParams.Password"], "pw"));
                Assert.Equal(0, Write(items["AbstractParams.Exe"], 1));
                Assert.Equal(new byte[] { 0, 0, 0, 7, 0x40, 0x20, 0, 0, 0, 3, (byte)'p', (byte)'w' }.Concat(new byte[14]).Concat(new byte[] { 0, 0, 0, 1 }),
                    Registers(standIn.Port, 10868, 15));
                Assert.True(Harness.WaitFor(() => "Saved".Equals(values["AbstractParams.Result"].Last.Value)));
            }
        }
    }
}
