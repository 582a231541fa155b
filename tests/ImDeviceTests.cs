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
            // The array is the module's memory from register 0 on; anything not set below stays 0.
            byte[] b = new byte[0x17cc];
            // Takes BitConverter bytes in host order, taken as little endian. Big endian reverses
            // the whole value, while little-endian words keep the low word first and swap the
            // bytes within each word. For 12345u (host order 39 30 00 00), big endian gives 00 00
            // 30 39 and little-endian words give 30 39 00 00.
            void Put(int offset, byte[] hostOrder)
            {
                if (!littleEndianWords) Array.Reverse(hostOrder);
                else for (int w = 0; w < hostOrder.Length; w += 2) Array.Reverse(hostOrder, w, 2);
                hostOrder.CopyTo(b, offset);
            }
            void U16(int offset, int v) => Put(offset, BitConverter.GetBytes((ushort)v));
            // Text is copied byte for byte in both word orders and gets no terminator of its own;
            // the zeros that follow end it.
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

        /// <summary>
        /// Each value is typed exactly as the item delivers it, because Assert.Equal on objects
        /// uses Equals, so (ushort)5 does not equal an int 5.
        /// </summary>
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
            // The logger still keeps its messages but prints none.
            MainDriver driver = new MainDriver(new Services { Log = { Print = false } });
            // Without this the IM type stays unregistered, and its device is not polled.
            driver._DriverUnregged[(int)MainDriver.ProgTypes.IM] = 0;
            IDriverElement im = driver.AddChild(new Options("IM_Device"), new Callback("IM", TimeSpan.Zero));
            im.AddChild(Harness.Connection(port, 1), new Callback("Link", TimeSpan.Zero) { Print = false });
            items = new Dictionary<string, (IDriverElement, Callback)>();
            foreach (string kind in kinds)
            {
                // Each item polls every 200 ms and its callback keeps every value, so Last is
                // always the newest.
                Callback values = new Callback(kind, TimeSpan.FromMilliseconds(200)) { Print = false };
                // An item's kind is its path with the prefix the description gives items.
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
                    // Every item must reach Good within 20 s; on failure the message names the
                    // items that did not.
                    Assert.True(Harness.WaitFor(() => items.Values.All(i => i.values.Last?.Quality == OpcQuality.Good)),
                        string.Join(", ", items.Where(i => i.Value.values.Last?.Quality != OpcQuality.Good).Select(i => i.Key)));
                    foreach (var e in Expected) Assert.Equal(e.Value, items[e.Key].values.Last.Value);
                    device.Kill();
                    Assert.True(Harness.WaitFor(() => items.Values.All(i => i.values.Last.Quality < OpcQuality.Uncertain)));
                }
            }
            finally
            {
                // Killed here too if an assertion failed first; by then the using has already
                // disposed the driver.
                if (!device.HasExited) device.Kill();
            }
        }

        static byte[] Registers(int port, int start, int count)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                byte[] q = { 1, 3, (byte)(start >> 8), (byte)start, 0, (byte)count, 0, 0 };
                ushort crc = Service.Crc16(q, 6);
                // The CRC goes low byte first.
                q[6] = (byte)crc;
                q[7] = (byte)(crc >> 8);
                client.GetStream().Write(q, 0, 8);
                // The answer is address, function, byte count, 2 bytes per register and 2 CRC
                // bytes, which is 7 bytes for one register.
                byte[] a = new byte[5 + 2 * count];
                for (int n = 0; n < a.Length;) n += client.GetStream().Read(a, n, a.Length - n);
                // Only the register bytes are returned, each register big endian, so [1] of one
                // register is its low byte.
                return a.Skip(3).Take(2 * count).ToArray();
            }
        }

        static int Write(IDriverElement item, object value)
        {
            Answer answer = new Answer("write");
            ((IRuntimeElement)item).Write(value, answer);
            // Result is the write's HRESULT, where 0 means success.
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
                    // Waits for a first good poll, so the link is up before any write.
                    Assert.True(Harness.WaitFor(() => items["Identification.Name"].values.Last?.Quality == OpcQuality.Good));
                    Assert.Equal(0, Write(items["Identification.Name"].item, "Boiler 2"));
                    Assert.Equal(0, Write(items["DiscretePart.TimeOuts.1.K"].item, 15));
                    // A relay is set in the write image, then the whole control block goes to the device.
                    Assert.Equal(0, Write(items["DiscretePart.Values.Outputs.1.WorkState"].item, true));
                    // Register 0xB4 is bytes 0x168 and 0x169, and its low byte still reads 0
                    // before CommandToWrite is sent.
                    Assert.Equal(0x00, Registers(port, 0x168 / 2, 1)[1]);
                    Assert.Equal(0, Write(items["DiscretePart.Values.Outputs.1.CommandToWrite"].item, true));

                    // Eight registers are 16 bytes. The ninth byte being 0 shows the new name is
                    // terminated, because the old name "Pump station" had 't' there.
                    Assert.Equal("Boiler 2\0", Encoding.ASCII.GetString(Registers(port, 0x2fc / 2, 8), 0, 9));
                    // Register 0x62 (bytes 0xc4 and 0xc5) now holds 15, big endian.
                    Assert.Equal(new byte[] { 0, 15 }, Registers(port, 0xc4 / 2, 1));
                    // After CommandToWrite, the same low byte reads 0x80.
                    Assert.Equal(0x80, Registers(port, 0x168 / 2, 1)[1]);
                    // The poll must also read the written values back; K comes back as a ushort.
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

        [Fact]
        public void KindsOutsideTheParsersAreRefused()
        {
            using (MainDriver driver = new MainDriver(new Services { Log = { Print = false } }))
            {
                IDriverElement im = driver.AddChild(new Options("IM_Device"), new Callback("IM", TimeSpan.Zero));
                // Any exception type passes; only the message is compared.
                string Refusal(string kind) => Assert.ThrowsAny<Exception>(() => im.AddChild(new Options(kind), new Callback(kind, TimeSpan.Zero))).Message;
                // Three different refusals, each with its own message: a path under AllVariables
                // that the device does not know, a kind of no known form, and a device kind below
                // the top level.
                Assert.Equal("Создание типа, не относящегося к узлу 'Все переменные' (DriverItem___AllVariables.Relays.1.State)", Refusal("DriverItem___AllVariables.Relays.1.State"));
                Assert.Equal("Несоответствие категорий! Неизвестное kind==Relay", Refusal("Relay"));
                Assert.Equal("Несоответствие категорий! Недопустимо создание переменной 'Устройство' не на верхнем уровне!", Refusal("IM_Device"));
            }
        }

        /// <summary>The module over an in-process Modbus slave serving image (0x03 and 0x10).</summary>
        static CPeripheryModule Module(byte[] image)
        {
            CModbusManager.TIOParameters io = new CModbusManager.TIOParameters
            {
                m_RxBinBuf = new byte[300], m_TxBinBuf = new byte[300], m_RxBinLen = new CIntWraper(), m_TxBinLen = new CIntWraper(),
                m_IsConnected = new CIntWraper { m_Value = 1 }, m_NetNum = 1, m_pService = new Services { Log = { Print = false } }
            };
            // The slave answers synchronously inside the delegate. It takes the start and count
            // from request bytes 2 to 5 and echoes the first six bytes.
            io.m_pSendQueryTo = () =>
            {
                byte[] tx = io.m_TxBinBuf, rx = io.m_RxBinBuf;
                int start = tx[2] << 8 | tx[3], n = tx[4] << 8 | tx[5];
                Array.Copy(tx, rx, 6);
                // Function 0x10 carries its data from byte 7, after the byte count, and the data
                // is written into the image at 2 * start.
                if (tx[1] == 0x10) Array.Copy(tx, 7, image, 2 * start, 2 * n);
                else Array.Copy(image, 2 * start, rx, 3, rx[2] = (byte)(2 * n));
                // Both lengths include the two CRC bytes of an RTU frame: 8 for a write echo and
                // 13 for that four-register read.
                io.m_RxBinLen.m_Value = tx[1] == 0x10 ? 8 : 5 + 2 * n;
                return 1;
            };
            CPeripheryModule module = new CPeripheryModule(io);
            // The version block is read first and must succeed.
            Assert.Equal(1, module.ReadVersionInfo());
            return module;
        }

        [Fact]
        public void LittleEndianWordOrderDecodesAlike()
        {
            // The same values with the other word order; only the image layout differs.
            CPeripheryModule m = Module(Image(littleEndianWords: true));
            m.ReadPhysMeans_IM_RAM();
            m.ReadTechParams_IM();
            m.ReadLogicConfig_IM();
            m.ReadSecondVals_IM(0);
            // The decoded word order is reported as text.
            Assert.Equal("little endian", m.GetOpcValueByItem4DeviceInfo((int)DEVICE_INFO_TYPE.STR_WORD_ORDER, 0, "").Value);
            Assert.Equal("2.3", m.GetOpcValueByItem4DeviceInfo((int)DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION, 0, "").Value);
            Assert.Equal(12345u, m.GetOpcValueByItem4AnalogPartTechValues((int)ANALOG_PART_TECH_VALUE_TYPE.VALUE_ADC, 0, "").Value);
            Assert.Equal(50.5f, m.GetOpcValueByItem4AnalogPartTechValues((int)ANALOG_PART_TECH_VALUE_TYPE.VALUE_F, 0, "").Value);
            Assert.Equal(1234.5, m.GetOpcValueByItem4AnalogPartSecondValues((int)ANALOG_PART_SECOND_VALUE_TYPE.V, 0, "").Value);
        }

        [Fact]
        public void SecondValuesStayBadUntilTheirBlockIsRead()
        {
            CPeripheryModule m = Module(Image());
            m.ReadLogicConfig_IM();
            // Use comes from the logic configuration, so it is good after that read alone.
            OpcValue use = m.GetOpcValueByItem4AnalogPartSecondValues((int)ANALOG_PART_SECOND_VALUE_TYPE.USE, 0, "");
            Assert.Equal(("P", OpcQuality.Good), ((string)use.Value, use.Quality));
            foreach (ANALOG_PART_SECOND_VALUE_TYPE t in new[] { ANALOG_PART_SECOND_VALUE_TYPE.VALUE, ANALOG_PART_SECOND_VALUE_TYPE.V, ANALOG_PART_SECOND_VALUE_TYPE.NS })
                Assert.Equal(OpcQuality.Bad_CommFailure, m.GetOpcValueByItem4AnalogPartSecondValues((int)t, 0, "").Quality);
            m.ReadSecondVals_IM(0);
            OpcValue v = m.GetOpcValueByItem4AnalogPartSecondValues((int)ANALOG_PART_SECOND_VALUE_TYPE.VALUE, 0, "");
            Assert.Equal((101.325f, OpcQuality.Good), ((float)v.Value, v.Quality));
        }

        [Fact]
        public void ChannelModesAndPinCountsDecideTheValues()
        {
            CPeripheryModule m = Module(Image());
            m.ReadPhysMeans_IM_RAM();
            m.ReadTechParams_IM();
            m.ReadNs_IM();
            m.ReadConfig_IM_Extention();
            m.ReadReadInfo_IM_Extention();
            // Item 9 is channel 0 in mode 3 (R(2)): its ADC and NS are configuration errors; item 2 is unused.
            Assert.Equal("R(2)", m.GetOpcValueByItem4AnalogPartTunes(0, 8, "").Value);
            Assert.Equal("Не исп.", m.GetOpcValueByItem4AnalogPartTunes(0, 1, "").Value);
            OpcValue adc = m.GetOpcValueByItem4AnalogPartTechValues((int)ANALOG_PART_TECH_VALUE_TYPE.VALUE_ADC, 8, "");
            Assert.Equal((0u, OpcQuality.Bad_ConfigurationError), ((uint)adc.Value, adc.Quality));
            Assert.Equal(OpcQuality.Bad_ConfigurationError, m.GetOpcValueByItem4AnalogPartNs((int)ANALOG_PART_NS_TYPE.VALUE_NS_IR, 8, "").Quality);
            // Frequency 2 is not in mode 4: its value is shown, flagged as a configuration error.
            Assert.Equal(OpcQuality.Bad_ConfigurationError, m.GetOpcValueByItem4AnalogPartTechValues((int)ANALOG_PART_TECH_VALUE_TYPE.VALUE_F, 1, "").Quality);
            // Pins are named by their place in the output or input table; inputs past the count (2) are errors.
            Assert.Equal("Выход 02", m.GetOpcValueByItem4DiscretePartTune(0, 1, "").Value);
            // Index 2 is the first input pin, after output pins 0 and 1, so it is named as input
            // 01. Index 4 is past the four pins set in the image.
            Assert.Equal("__Вход 01", m.GetOpcValueByItem4DiscretePartTune(0, 2, "").Value);
            Assert.Equal("Не исп.", m.GetOpcValueByItem4DiscretePartTune(0, 4, "").Value);
            Assert.Equal(OpcQuality.Good, m.GetOpcValueByItem4DiscretePartReadStruct((int)DISCRETE_PART_VALUES_READ_STRUCT_TYPE.INPUT_STATE, 1, "").Quality);
            // Input indices 0 and 1 lie within the input count of 2, and index 2 is past it.
            Assert.Equal(OpcQuality.Bad_ConfigurationError, m.GetOpcValueByItem4DiscretePartReadStruct((int)DISCRETE_PART_VALUES_READ_STRUCT_TYPE.INPUT_STATE, 2, "").Quality);
        }

        [Fact]
        public void StagedFieldsLandInTheirRegisters()
        {
            byte[] image = Image();
            CPeripheryModule m = Module(image);
            m.ReadConfig_IM_Extention();
            m.ReadDeviceStatus_IM();
            m.CopyModbusMeasModule();
            // Output 11's three input numbers follow output 10's (3 bytes each), stored 0-based.
            Assert.Equal(-1, m.PrepareAndControlWriteItem(5, BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT, (int)DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_2, 10, ""));
            // The staged field reaches the image only through this block write. Byte 0x1da + 10 *
            // 3 + 1 = 0x1F9 holds 5 - 1 = 4.
            Assert.Equal(1, m.WriteControl_IM_Extention());
            Assert.Equal(4, image[0x1da + 10 * 3 + 1]);
            // The startup-cause reset writes 0 to that word alone.
            image[0x4a + 1] = 9;
            Assert.Equal(1, m.PrepareAndControlWriteItem(true, BIG_SOURCE_NAME.DEVICE_STATUS, (int)DEVICE_STATUS_TYPE.RESET_STATUS_STARTUP, 0, ""));
            Assert.Equal(1, m.WriteModbusCommandStartup_IM());
            Assert.Equal(1, m.ReadDeviceStatus_IM());
            Assert.Equal((ushort)0, m.GetOpcValueByItem4DeviceStatus((int)DEVICE_STATUS_TYPE.STATUS_STARTUP, 0, "").Value);
            // Byte 0x4b was changed in the image after the module's status read. Reading 9 after
            // the reset shows that the write did not send back the module's older copy of the
            // neighbouring words.
            Assert.Equal((ushort)9, m.GetOpcValueByItem4DeviceStatus((int)DEVICE_STATUS_TYPE.DATA_SEGMENT_ERROR, 0, "").Value);
        }
    }
}
