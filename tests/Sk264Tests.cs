/*
 * Tests the SK-264 reader at two levels. Sk264Image builds a byte image in the device's layout, in
 * a chosen byte and word order. Its StandIn runs DeviceStandIn over TCP with one image per Modbus
 * address and collects the output lines. DriverPollsTheStandIn drives MainDriver end to end,
 * through items, refused duplicates, a refused write, a history read and the quality drop once the
 * process stops. The other tests build CGarbeRio directly on an in-process send callback that
 * answers function 3 from the image. They check number decoding, record items, flash CRC checks,
 * and archive reads in history and advise modes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarbeRio;
using Globals;
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using OpcServerStandIn;
using SpeconDevice;
using Torleria.OPC.Generation8;
using Xunit;

namespace Torleria.Tests
{
    /// <summary>An SK-264 register image (README, "Specon register layout") in the device's byte and word order.</summary>
    class Sk264Image
    {
        /// <summary>
        /// Windows is the byte offset where archive slots start; Record is the byte offset of the
        /// current record.
        /// </summary>
        public const int Windows = 0x54bc, Record = 216;
        /// <summary>
        /// Header area, then 60 slots of 1512 bytes and 128 of 92 bytes: 21692 + 90720 + 11776 =
        /// 124188 bytes.
        /// </summary>
        public readonly byte[] B = new byte[Windows + 12 * 5 * 1512 + 2 * 64 * 92];
        readonly bool littleBytes, littleWords;

        /// <summary>
        /// A non-zero flag selects the low byte first within a word, or the low word first within
        /// 32 bits. The flags are stored at bytes 6 and 7, so the reader learns the order from the
        /// image.
        /// </summary>
        public Sk264Image(byte byteOrder = 0, byte wordOrder = 0)
        {
            littleBytes = byteOrder != 0;
            littleWords = wordOrder != 0;
            // Type 264, software version 0x0203 (read as 2.3) and 0x0105 (read as hardware version
            // 1.5), all written in the chosen order.
            U16(0, 264); U16(2, 0x0203); U16(4, 0x0105);
            B[6] = byteOrder; B[7] = wordOrder;
            Text(8, "2021-03-15"); Text(24, "SK-264");
        }
        public void U16(int at, int v)
        {
            // 264 = 0x0108 is stored as 01 08 by default and as 08 01 with littleBytes.
            B[at + (littleBytes ? 1 : 0)] = (byte)(v >> 8);
            B[at + (littleBytes ? 0 : 1)] = (byte)v;
        }
        /// <summary>
        /// 0x01020304 is stored as 01 02 03 04 with both flags clear and as 04 03 02 01 with both
        /// set.
        /// </summary>
        public void U32(int at, uint v) { U16(at + (littleWords ? 2 : 0), (int)(v >> 16)); U16(at + (littleWords ? 0 : 2), (int)(v & 0xFFFF)); }
        /// <summary>
        /// Stores the float's IEEE bit pattern as a 32-bit value.
        /// </summary>
        public void F32(int at, float v) => U32(at, BitConverter.ToUInt32(BitConverter.GetBytes(v), 0));
        public void Text(int at, string s) => Encoding.ASCII.GetBytes(s).CopyTo(B, at);
        /// <summary>
        /// Six bytes: day, month, years since 2000, hour, minute and second.
        /// </summary>
        public void Chrono(int at, DateTime t) => new byte[] { (byte)t.Day, (byte)t.Month, (byte)(t.Year - 2000), (byte)t.Hour, (byte)t.Minute, (byte)t.Second }.CopyTo(B, at);
        /// <summary>Archive a's info: max records, slot of the next record, records written.</summary>
        public void Info(int a, uint max, uint next, uint written) { U32(44 + 12 * a, max); U32(48 + 12 * a, next); U32(52 + 12 * a, written); }
        /// <summary>Byte offset of a record slot of archive 0 (archive records) or 2 (settings changes).</summary>
        public static int Slot(int a, int slot) => Windows + (a == 2 ? 10 * 1512 + slot * 92 : slot * 1512);

        /// <summary>The device stand-in on a free port serving images at addresses 1, 2, ...; it keeps the stand-in's output lines.</summary>
        public class StandIn : IDisposable
        {
            /// <summary>
            /// Each StandIn takes its own free port at construction.
            /// </summary>
            public readonly int Port = Harness.FreePort();
            readonly Process process;
            readonly List<string> lines = new List<string>();

            public StandIn(params byte[][] images)
            {
                // Each image goes to a temporary file passed as index=path, so the first image
                // answers address 1.
                string args = string.Concat(images.Select((im, i) => { string f = Path.GetTempFileName(); File.WriteAllBytes(f, im); return " " + (i + 1) + "=" + f; }));
                process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Harness.BinFolder, "DeviceStandIn.exe")}\" tcp {Port}{args}") { UseShellExecute = false, RedirectStandardOutput = true });
                // Output arrives on another thread, so lines is locked both here and in Count.
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                process.BeginOutputReadLine();
                // Waits until a line containing "tcp " appears; the result is not checked.
                Harness.WaitFor(() => Count("tcp ") > 0, 5);
            }
            public int Count(string text) { lock (lines) return lines.Count(x => x.Contains(text)); }
            /// <summary>
            /// Dispose may run twice, as DriverPollsTheStandIn disposes early, so Kill is skipped
            /// once the process has exited.
            /// </summary>
            public void Dispose() { if (!process.HasExited) process.Kill(); process.WaitForExit(); }
        }
    }

    public class Sk264Tests
    {
        /// <summary>
        /// A local time; history timestamps are compared after ToUniversalTime.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Local);

        /// <summary>A test image: current record values and five records in archive 0, whose ring has wrapped (slot 2 oldest).</summary>
        static Sk264Image Sample(byte byteOrder = 0, byte wordOrder = 0)
        {
            Sk264Image im = new Sk264Image(byteOrder, wordOrder);
            int r = Sk264Image.Record;
            im.Chrono(r, T0);
            im.F32(r + 8, 1.5f);
            // Parts are 4 bytes each, so + 4 is part 2, and the value 2 sets its bit 1.
            im.U32(r + 264 + 4, 2);            // situation 34 (bit 1 of part 2)
            im.U32(r + 480, 7);
            im.Text(r + 484, "Work");
            im.U32(r + 516 + 8, 1u << 2 | 1u << 31);   // inputs, module 2, part 1: bits 3 and 32
            im.Text(r + 676 + 64, "Protection 5");
            im.U32(r + 868 + 4, 0x01020304);
            // Archive 0 has 5 slots, next slot 2 and 7 written: the ring has wrapped, and slot 2
            // holds the oldest record.
            im.Info(0, 5, 2, 7);
            for (int slot = 0; slot < 5; slot++)
            {
                int at = Sk264Image.Slot(0, slot);
                // Slots 2, 3, 4, 0, 1 get minutes 0, 10, 20, 30, 40 and values 100+slot, so in
                // time order the values run 102, 103, 104, 100, 101.
                im.Chrono(at, T0.AddMinutes(10 * ((slot + 3) % 5)));
                im.F32(at + 8, 100 + slot);
            }
            return im;
        }

        static Options Item(string kind, string interval = "00:00:00.1") => new Options(kind).With("Interval", "TimeSpan", interval);

        [Fact]
        public void DriverPollsTheStandIn()
        {
            Services services = new Services { Log = { Print = false } };
            using (Sk264Image.StandIn standIn = new Sk264Image.StandIn(Sample().B))
            using (MainDriver driver = new MainDriver(services))
            {
                // Registers the type before the device is added, so polling starts at once.
                driver._DriverUnregged[(int)MainDriver.ProgTypes.SK264] = 0;
                IDriverElement device = driver.AddChild(new Options("Specon_SK264_Device"), new Callback("SK264", TimeSpan.Zero));
                Dictionary<string, Callback> items = new Dictionary<string, Callback>();
                Dictionary<string, IDriverElement> elements = new Dictionary<string, IDriverElement>();
                // add keeps the callback and the element under one name: values are read from
                // items, and writes or history reads go through elements.
                Action<string, Options> add = (name, o) => { items[name] = new Callback(name, TimeSpan.Zero) { Print = false }; elements[name] = device.AddChild(o, items[name]); };
                add("Connection", Harness.Connection(standIn.Port, 1));
                foreach (string k in new[] { "ModemConnected", "Ready4Disconnect", "CanDisconnect" }) add(k, Item(k));
                string[] info = { "DeviceType", "SoftwareVersion", "HardwareVersion", "ByteOrder", "WordOrder", "ReleaseDate" };
                foreach (string k in info) add(k, Item("DriverItem___AllVariables.DeviceInfo." + k));
                foreach (string k in new[] { "AnalogParams.1", "SysSost.String", "SostK.2" }) add(k, Item("DriverItem___AllVariables.Record.Current." + k));
                add("Archive", Item("DriverItem___AllVariables.Record.ArchiveCurrent.AnalogParams.1"));

                // A second link on the same device is refused.
                Exception second = Assert.ThrowsAny<Exception>(() => device.AddChild(Harness.Connection(standIn.Port, 1), new Callback("x", TimeSpan.Zero)));
                Assert.Contains("Недопустимо создание более одной переменной 'Канал связи'", second.Message);
                Exception unknown = Assert.ThrowsAny<Exception>(() => device.AddChild(Item("DriverItem___AllVariables.Record.Current.Flow.1"), new Callback("x", TimeSpan.Zero)));
                Assert.Equal("Недопустимый тип данных для элемента DriverItem___AllVariables.Record.Current.Flow.1", unknown.Message);

                // Waits until a record item and an info item are Good, Connection reports 1 and
                // Ready4Disconnect is true.
                Assert.True(Harness.WaitFor(() => items["SostK.2"].Last?.Quality == OpcQuality.Good && items["DeviceType"].Last?.Quality == OpcQuality.Good
                    && 1.Equals(items["Connection"].Last?.Value) && true.Equals(items["Ready4Disconnect"].Last?.Value)), string.Join("\n", services.Log.Messages));
                Assert.Equal(new object[] { "SK-264", "2.3", "1.5", "big endian", "big endian", "2021-03-15" }, info.Select(k => items[k].Last.Value));
                Assert.Equal(1.5f, items["AnalogParams.1"].Last.Value);
                Assert.Equal("Work", items["SysSost.String"].Last.Value);
                Assert.Equal(0x01020304u, items["SostK.2"].Last.Value);
                // ModemConnected and CanDisconnect report a configuration-error quality on this
                // TCP link.
                Assert.Equal(OpcQuality.BAD_CONFIG_ERROR, items["ModemConnected"].Last.Quality);
                Assert.Equal(OpcQuality.BAD_CONFIG_ERROR, items["CanDisconnect"].Last.Quality);

                Answer write = new Answer("write"), history = new Answer("history");
                ((IRuntimeElement)elements["SostK.2"]).Write(5u, write);
                ((IHistoricRuntimeElement)elements["Archive"]).Read(T0.AddMinutes(5), T0.AddMinutes(35), history);
                // Both requests complete asynchronously, and each Answer signals Done.
                Assert.True(write.Done.WaitOne(15000) && history.Done.WaitOne(15000));
                // 0x80004005 is the COM E_FAIL code; the write is refused, and the log holds the
                // refusal line.
                Assert.Equal(unchecked((int)0x80004005), write.Result);
                Assert.Contains("Запрос на запись отклонен. Запись в устройство не производилась!", services.Log.Messages);
                // 10:05 to 10:35 takes the records at 10:10, 10:20 and 10:30, which Sample gave
                // the values 103, 104 and 100.
                Assert.Equal(new object[] { 103f, 104f, 100f }, history.Values.Select(v => v.Value));
                Assert.Equal(new[] { 10, 20, 30 }.Select(m => T0.AddMinutes(m).ToUniversalTime()), history.Values.Select(v => v.Time));

                // Stopping the process must drop the polled items to BAD_COMM_FAILURE and
                // Ready4Disconnect to false.
                standIn.Dispose();
                Assert.True(Harness.WaitFor(() => new[] { "SostK.2", "Connection", "SoftwareVersion" }.All(k => items[k].Last.Quality == OpcQuality.BAD_COMM_FAILURE)
                    && false.Equals(items["Ready4Disconnect"].Last.Value)));
            }
        }

        /// <summary>CGarbeRio on an in-process link that answers 0x03 from the image; Reads lists the first register of each request.</summary>
        static CGarbeRio Device(Sk264Image image, List<int> reads = null)
        {
            // Buffers of 2058 bytes, and the connected flag set to 1 so the manager sees a live
            // link.
            CModbusManager.TIOParameters io = new CModbusManager.TIOParameters
            {
                m_RxBinBuf = new byte[2058], m_TxBinBuf = new byte[2058], m_RxBinLen = new CIntWraper(), m_TxBinLen = new CIntWraper(),
                m_IsConnected = new CIntWraper { m_Value = 1 }, m_NetNum = 1, m_pService = new Services { Log = { Print = false } }
            };
            io.m_pSendQueryTo = () =>
            {
                // Bytes 2-3 of the request hold the first register and bytes 4-5 the count, both
                // high byte first, as in a function-3 request.
                int start = io.m_TxBinBuf[2] << 8 | io.m_TxBinBuf[3], n = io.m_TxBinBuf[4] << 8 | io.m_TxBinBuf[5];
                reads?.Add(start);
                // Reply header: address 1, function 3, byte count 2n, then 2n image bytes taken
                // from byte 2*start.
                new byte[] { 1, 3, (byte)(2 * n) }.CopyTo(io.m_RxBinBuf, 0);
                Array.Copy(image.B, 2 * start, io.m_RxBinBuf, 3, 2 * n);
                // Three header bytes, the data and two CRC bytes; e.g. n = 2 gives 9.
                io.m_RxBinLen.m_Value = 5 + 2 * n;
                // Returning 1 reports the send as successful.
                return 1;
            };
            return new CGarbeRio(io);
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 1)]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void ByteAndWordOrderFlagsGiveTheNumbers(byte byteOrder, byte wordOrder)
        {
            CGarbeRio dev = Device(Sample(byteOrder, wordOrder));
            // The version info carries the order flags, so it is read before the record is
            // decoded; every flag combination must give the same numbers.
            Assert.Equal(1, dev.ReadVersionInfo());
            Assert.Equal(1, dev.ReadCurrentRecordClassicModbus());
            Assert.Equal("2.3", dev.GetOpcValueByItem4DeviceInfo(1, 0, "").Value);
            Assert.Equal(byteOrder == 0 ? "big endian" : "little endian", dev.GetOpcValueByItem4DeviceInfo(3, 0, "").Value);
            Assert.Equal(1.5f, dev.GetOpcValueByItem4CurrentRecord(1, 0, "").Value);
            // Type 7, item 1 is the second 4-byte value after Record + 868.
            Assert.Equal(0x01020304u, dev.GetOpcValueByItem4CurrentRecord(7, 1, "").Value);
        }

        [Fact]
        public void RecordItemsDecodeBitsPartsModulesAndTexts()
        {
            CGarbeRio dev = Device(Sample());
            Func<int, int, object> item = (type, no) => dev.GetOpcValueByItem4CurrentRecord(type, no, "").Value;
            Assert.Equal(OpcQuality.BAD_COMM_FAILURE, dev.GetOpcValueByItem4CurrentRecord(1, 0, "").Quality);   // not read yet
            dev.ReadVersionInfo();
            dev.ReadCurrentRecordClassicModbus();
            Assert.Equal(T0, item(0, 0));
            // Bit items count from 0 across 32-bit parts: 33 is bit 1 of part 2, set by Sample,
            // and 32 is bit 0 of part 2.
            Assert.Equal(true, item(2, 33));
            Assert.Equal(false, item(2, 32));
            Assert.Equal(2u, item(2, 1680 + 1));                  // BitArray_1682: part 2
            Assert.Equal("Work", item(3, 0));
            Assert.Equal(7u, item(3, 1));
            // Inputs of module 2 start at item 38, and 38 + 2 is its bit 2, set by 1 << 2; the
            // same bit of module 1 is clear.
            Assert.Equal(true, item(4, 38 + 2));                  // SostInputs.2.3
            Assert.Equal(false, item(4, 2));                      // SostInputs.1.3
            Assert.Equal(true, item(4, 38 + 31));                 // SostInputs.2.32
            Assert.Equal(1u << 2 | 1u << 31, item(4, 38 + 36));   // SostInputs.2.BitArray_37
            // Type 6, item 1 reads the text at Record + 676 + 64, 64 bytes after item 0.
            Assert.Equal("Protection 5", item(6, 1));
        }

        [Fact]
        public void FlashBlocksAreCheckedAgainstTheirCrc()
        {
            Sk264Image im = Sample();
            // The CRC of bytes 1728 to 2751 is stored at byte 40, and that value plus one at byte
            // 42, so one flash check passes and the other fails.
            ushort crc = Service.Crc16(im.B.Skip(1728).Take(1024).ToArray(), 1024);
            im.U16(40, crc);
            im.U16(42, crc + 1);
            CGarbeRio dev = Device(im);
            dev.ReadVersionInfo();
            // The stored checksums are read before the flash blocks that are compared against
            // them.
            dev.ReadCheckSumms_RAM();
            Assert.Equal(1, dev.ReadExtDevices_FLASH());
            Assert.Equal(1, dev.ReadPhysMeans_FLASH());
            Assert.Equal(1, dev.m_IsCrcExtDevListGood);
            Assert.Equal(0, dev.m_IsCrcPhysMeansGood);
        }

        /// <summary>Runs a request as the driver does: asks, reads the record asked for, until the answer.</summary>
        static OpcValue[] Run(CGarbeRio dev, THDAParams p)
        {
            p.m_pOPCValues = new ArrayList();
            // GetItemRequiredOperation decides whether another record must be read; every read
            // must succeed until m_IsMustRead clears.
            for (dev.GetItemRequiredOperation(p); p.m_IsMustRead != 0; dev.GetItemRequiredOperation(p))
                Assert.Equal(1, dev.ReadArchiveRecordClassicModbus(p));
            // Null when the request produced no update.
            return p.m_IsMustUpdate != 0 ? p.m_pOPCValues.Cast<OpcValue>().ToArray() : null;
        }

        /// <summary>The reads that start a record of archive 0 (a record takes several requests).</summary>
        static IEnumerable<int> RecordReads(List<int> reads) => reads.Where(r => (r - Sk264Image.Windows / 2) % 756 == 0);

        /// <summary>
        /// Minutes are offsets from T0; archType and type go into the request as given.
        /// </summary>
        static THDAParams Request(int archType, int minutesFrom, int minutesTo, int type = 1) => new THDAParams
        {
            m_ArchType = (ushort)archType, m_iType = type, m_StartTime = T0.AddMinutes(minutesFrom), m_EndTime = T0.AddMinutes(minutesTo)
        };

        [Fact]
        public void HistoryReadsNewestFirstUntilARecordBeforeTheRange()
        {
            List<int> reads = new List<int>();
            CGarbeRio dev = Device(Sample(), reads);
            dev.ReadVersionInfo();
            // The archive info gives the reader the ring state before any request is made.
            dev.ReadArchiveInfo_RAM(1);
            reads.Clear();
            // The scan runs newest first: slot 1 (10:40), then 0, 4 and 3. Slot 3 (10:10) lies
            // before 10:15, so the scan stops there, as the start reads show.
            THDAParams p = Request(3, 15, 35);
            OpcValue[] got = Run(dev, p);
            Assert.Equal(new object[] { 104f, 100f }, got.Select(v => v.Value));
            Assert.Equal(new[] { T0.AddMinutes(20), T0.AddMinutes(30) }, got.Select(v => v.Time));
            Assert.Equal(new[] { 1, 0, 4, 3 }.Select(s => Sk264Image.Slot(0, s) / 2), RecordReads(reads));   // slot 2 (10:00) is never read
            Assert.Equal(1, p.m_IsHDAMandatoryFinished);
            Assert.Null(Run(dev, p));                                                        // a finished read gives nothing more

            // Even the newest record (10:40) is before 10:50, so the scan stops at once; the
            // answer is an empty array, not null.
            THDAParams empty = Request(3, 50, 55);
            Assert.Empty(Run(dev, empty));                                                   // answered, with no values
            Assert.Equal(1, empty.m_IsHDAMandatoryFinished);
        }

        [Fact]
        public void NewRecordsInTheArchiveInfoAreReadAgain()
        {
            Sk264Image im = Sample();
            List<int> reads = new List<int>();
            CGarbeRio dev = Device(im, reads);
            dev.ReadVersionInfo();
            dev.ReadArchiveInfo_RAM(1);
            // A full-range read fills the cache with all five records first.
            Run(dev, Request(3, -10, 60));
            // Next 3 and written 8 mean slot 2 was overwritten, so only that slot is dropped from
            // the cache.
            im.Info(0, 5, 3, 8);                                 // one more record, in slot 2
            im.Chrono(Sk264Image.Slot(0, 2), T0.AddMinutes(50));
            im.F32(Sk264Image.Slot(0, 2) + 8, 200);
            dev.ReadArchiveInfo_RAM(1);
            Assert.Equal(0, dev.m_pArchiveManager.m_pCurrentArchive.IsRecordAvalible(2));
            Assert.Equal(1, dev.m_pArchiveManager.m_pCurrentArchive.IsRecordAvalible(1));
            reads.Clear();
            // 104, 100 and 101 come from the cache and 200 from the new slot, which is the only
            // record read from the device.
            Assert.Equal(new object[] { 104f, 100f, 101f, 200f }, Run(dev, Request(3, 15, 60)).Select(v => v.Value));
            Assert.Equal(new[] { Sk264Image.Slot(0, 2) / 2 }, RecordReads(reads));

            im.Info(0, 5, 0, 2);                                 // the count went back: the archive was cleared
            dev.ReadArchiveInfo_RAM(1);
            // A written count lower than before clears every slot.
            Assert.All(Enumerable.Range(0, 5), s => Assert.Equal(0, dev.m_pArchiveManager.m_pCurrentArchive.IsRecordAvalible(s)));
        }

        [Fact]
        public void AdviseSendsTheRangeThenEachNewRecordOnce()
        {
            Sk264Image im = Sample();
            // Slot 0 of archive 2 gets a record at T0, with its text after the 6-byte time; the
            // info gives 64 slots, next 1, written 1.
            int at = Sk264Image.Slot(2, 0);
            im.Chrono(at, T0);
            im.Text(at + 6, "Setting 12 changed");
            im.Info(2, 64, 1, 1);
            CGarbeRio dev = Device(im);
            dev.ReadVersionInfo();
            dev.ReadArchiveInfo_RAM(1);
            // Range T0-5 to T0+5 with item type 0; in advise mode the range is answered first,
            // then each new record.
            THDAParams p = Request(5, -5, 5, 0);
            p.m_IsAdvise = 1;
            Assert.Equal(new object[] { "Setting 12 changed" }, Run(dev, p).Select(v => v.Value));
            Assert.Equal(1, p.m_IsAdvisingNow);

            Assert.Null(Run(dev, p));                            // nothing new
            Assert.Equal(0, p.m_IsAdvisingNow);
            // The second record is 92 bytes on, in slot 1, at 10:20; the updated info announces
            // it.
            im.Chrono(at + 92, T0.AddMinutes(20));
            im.Text(at + 92 + 6, "Admin login");
            im.Info(2, 64, 2, 2);
            dev.ReadArchiveInfo_RAM(1);
            OpcValue[] next = Run(dev, p);
            Assert.Equal(new object[] { "Admin login" }, next.Select(v => v.Value));
            Assert.Equal(T0.AddMinutes(20), next[0].Time);
            // Each record is sent only once, so the next pass returns null.
            Assert.Null(Run(dev, p));
        }
    }
}
