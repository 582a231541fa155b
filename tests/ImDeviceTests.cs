using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Globals;
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using OpcServerStandIn;
using PeripheryModule;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    public class ImDeviceTests
    {
        /// <summary>An IM register image (big endian): register N = bytes 2N, 2N+1 of the module's memory.</summary>
        public static byte[] Image(bool littleEndianWords = false)
        {
            byte[] b = new byte[0x17cc];
            void Put(int offset, byte[] hostOrder)
            {
                if (!littleEndianWords) Array.Reverse(hostOrder);
                else for (int w = 0; w < hostOrder.Length; w += 2) Array.Reverse(hostOrder, w, 2);
                hostOrder.CopyTo(b, offset);
            }
            void U16(int offset, int v) => Put(offset, BitConverter.GetBytes((ushort)v));
            void Text(int offset, string s) => Encoding.ASCII.GetBytes(s).CopyTo(b, offset);
            U16(0, 2300); U16(2, 0x0203); U16(4, 0x0101); b[7] = (byte)(littleEndianWords ? 1 : 0);
            Text(8, "12.05.16"); Text(24, "IM2300");
            U16(0x38, 100); b[0x3b] = 1; b[0x3c] = 4;                          // COM port: rx timeout, address, 9600
            U16(0x40, 30); U16(0x44, 2); U16(0x48, 0x0005); U16(0x4a, 1);       // restart timeout, startup cause, status
            b[0x4c] = b[0x4d] = 2; b[0x4e] = b[0x4f] = 1;                       // pins 0, 1 outputs; 2, 3 inputs
            U16(0x70, 2); U16(0x72, 2); b[0x78] = 0; b[0x79] = 1; b[0x9c] = 2; b[0x9d] = 3;
            U16(0xc4, 10); U16(0xc6, 20); b[0xc8] = 0x80; b[0xce] = 0x40;      // multipliers; input 1 on, output 2 on
            Text(0x2fc, "Pump station");
            b[0x64c + 24] = 1; b[0x64c] = 3; b[0x64c + 16] = 4;                 // modes: item 1 current, item 9 R(2), frequency 1
            Put(0x730, BitConverter.GetBytes(12345u)); Put(0x6b0, BitConverter.GetBytes(50.5f)); Put(0x6b4, BitConverter.GetBytes(7u));
            Put(0x810, BitConverter.GetBytes(12.5f));
            b[0x834 + 24] = 3;
            for (int i = 0; i < 32; i++) b[0x870 + i * 80] = 5;                 // second-value channels unused but 1 (P)
            b[0x870] = 1;
            Put(0x149c, BitConverter.GetBytes(101.325f)); U16(0x151c, 6); Put(0x155c, BitConverter.GetBytes(1234.5));
            return b;
        }

        static readonly Dictionary<string, object> Expected = new Dictionary<string, object>
        {
            ["Identification.Name"] = "Pump station", ["DeviceInfo.DeviceType"] = "IM2300", ["DeviceInfo.SoftwareVersion"] = "2.3",
            ["DeviceInfo.StatusRegister"] = (ushort)5, ["DeviceInfo.CalibrEnable"] = true, ["DeviceInfo.JumperAccessEnable"] = false,
            ["DeviceInfo.StartupStatus"] = (ushort)2, ["WatchDog.StartupTimeout"] = (ushort)30, ["CommPort.BaudRate"] = 9600,
            ["AnalogPart.Tunes.1.Type"] = "I", ["AnalogPart.TechValues.1.ValueADC"] = 12345u, ["AnalogPart.TechValues.1.ValueF"] = 50.5f,
            ["AnalogPart.TechValues.1.ValueN"] = 7u, ["AnalogPart.FirstValues.1.ValueI"] = 12.5f, ["AnalogPart.Ns.1.ValueNS_IR"] = (byte)3,
            ["AnalogPart.SecondValues.1.Use"] = "P", ["AnalogPart.SecondValues.1.Value"] = 101.325f,
            ["AnalogPart.SecondValues.1.V"] = 1234.5, ["AnalogPart.SecondValues.1.NS"] = (ushort)6,
            ["DiscretePart.Values.Inputs.1.State"] = true, ["DiscretePart.Values.Inputs.2.State"] = false,
            ["DiscretePart.TimeOuts.1.K"] = (ushort)10, ["DiscretePart.Values.Outputs.2.CurrentState"] = true,
        };

        /// <summary>A driver with one IM device on the stand-in's port, its items polled every 200 ms.</summary>
        static MainDriver Driver(int port, out Dictionary<string, (IDriverElement item, Callback values)> items, params string[] kinds)
        {
            MainDriver driver = new MainDriver(new Services { Log = { Print = false } });
            driver._DriverUnregged[(int)MainDriver.ProgTypes.IM] = 0;
            IDriverElement im = driver.AddChild(new Options("IM_Device"), new Callback("IM", TimeSpan.Zero));
            im.AddChild(Harness.Connection(port, 1), new Callback("Link", TimeSpan.Zero) { Print = false });
            items = new Dictionary<string, (IDriverElement, Callback)>();
            foreach (string kind in kinds)
            {
                Callback values = new Callback(kind, TimeSpan.FromMilliseconds(200)) { Print = false };
                items[kind] = (im.AddChild(new Options("DriverItem___AllVariables." + kind).With("Interval", "TimeSpan", "00:00:00.2"), values), values);
            }
            return driver;
        }

        [Fact]
        public void ThePollCarriesTheImageAndTurnsBadWithoutTheDevice()
        {
            int port = Harness.FreePort();
            Process device = Harness.StartDevice(port, (1, Image()));
            try
            {
                using (Driver(port, out var items, Expected.Keys.ToArray()))
                {
                    Assert.True(Harness.WaitFor(() => items.Values.All(i => i.values.Last?.Quality == OpcQuality.Good)),
                        string.Join(", ", items.Where(i => i.Value.values.Last?.Quality != OpcQuality.Good).Select(i => i.Key)));
                    foreach (var e in Expected) Assert.Equal(e.Value, items[e.Key].values.Last.Value);
                    device.Kill();
                    Assert.True(Harness.WaitFor(() => items.Values.All(i => i.values.Last.Quality < OpcQuality.Uncertain)));
                }
            }
            finally
            {
                if (!device.HasExited) device.Kill();
            }
        }

        static byte[] Registers(int port, int start, int count)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                byte[] q = { 1, 3, (byte)(start >> 8), (byte)start, 0, (byte)count, 0, 0 };
                ushort crc = Service.Crc16(q, 6);
                q[6] = (byte)crc;
                q[7] = (byte)(crc >> 8);
                client.GetStream().Write(q, 0, 8);
                byte[] a = new byte[5 + 2 * count];
                for (int n = 0; n < a.Length;) n += client.GetStream().Read(a, n, a.Length - n);
                return a.Skip(3).Take(2 * count).ToArray();
            }
        }

        static int Write(IDriverElement item, object value)
        {
            Answer answer = new Answer("write");
            ((IRuntimeElement)item).Write(value, answer);
            Assert.True(answer.Done.WaitOne(20000));
            return answer.Result.Value;
        }

        [Fact]
        public void WritesReachTheDeviceAndReadBack()
        {
            int port = Harness.FreePort();
            Process device = Harness.StartDevice(port, (1, Image()));
            try
            {
                using (Driver(port, out var items, "Identification.Name", "DiscretePart.TimeOuts.1.K",
                    "DiscretePart.Values.Outputs.1.WorkState", "DiscretePart.Values.Outputs.1.CommandToWrite"))
                {
                    Assert.True(Harness.WaitFor(() => items["Identification.Name"].values.Last?.Quality == OpcQuality.Good));
                    Assert.Equal(0, Write(items["Identification.Name"].item, "Boiler 2"));
                    Assert.Equal(0, Write(items["DiscretePart.TimeOuts.1.K"].item, 15));
                    // A relay is set in the write image, then the whole control block goes to the device.
                    Assert.Equal(0, Write(items["DiscretePart.Values.Outputs.1.WorkState"].item, true));
                    Assert.Equal(0x00, Registers(port, 0x168 / 2, 1)[1]);
                    Assert.Equal(0, Write(items["DiscretePart.Values.Outputs.1.CommandToWrite"].item, true));

                    Assert.Equal("Boiler 2\0", Encoding.ASCII.GetString(Registers(port, 0x2fc / 2, 8), 0, 9));
                    Assert.Equal(new byte[] { 0, 15 }, Registers(port, 0xc4 / 2, 1));
                    Assert.Equal(0x80, Registers(port, 0x168 / 2, 1)[1]);
                    Assert.True(Harness.WaitFor(() => "Boiler 2".Equals(items["Identification.Name"].values.Last.Value)
                        && ((ushort)15).Equals(items["DiscretePart.TimeOuts.1.K"].values.Last.Value)
                        && true.Equals(items["DiscretePart.Values.Outputs.1.WorkState"].values.Last.Value)));
                }
            }
            finally
            {
                if (!device.HasExited) device.Kill();
            }
        }
    }
}
