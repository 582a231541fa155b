using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Globals;
using InSAT.MasterOpc.Common;
using OpcServerStandIn;
using InSAT.OPC;
using InSAT.WinApi;
using Torleria.OPC.Generation8;
using Vkt8;
using Xunit;

namespace Torleria.Tests
{
    public class Vkt8Tests
    {
        /// <summary>
        /// Device clock written into every image; every expected archive boundary and timestamp
        /// below is counted from it.
        /// </summary>
        static readonly DateTime Clock = new DateTime(2024, 5, 1, 12, 30, 0, DateTimeKind.Local);

        /// <summary>A VKT-8 register image (README, "VKT-8 register image").</summary>
        class Image
        {
            /// <summary>
            /// Room for the area below 0xCC00 plus four archive records of 4644 bytes each; the
            /// constructor fills three of them.
            /// </summary>
            public byte[] B = new byte[0xCC00 + 4 * 4644];
            /// <summary>
            /// Also stored in bytes 6 and 7 of the image, and Put uses them for every multi-byte
            /// value.
            /// </summary>
            public bool LittleBytes, LittleWords;

            public Image(bool littleBytes = false, bool littleWords = false)
            {
                LittleBytes = littleBytes;
                LittleWords = littleWords;
                // Register 1 holds 0x0203, which the decode test expects to read back as version
                // "2.3".
                U16(0, 8); U16(2, 0x0203); U16(4, 0x0105);
                B[6] = (byte)(littleBytes ? 1 : 0); B[7] = (byte)(littleWords ? 1 : 0);
                Encoding.ASCII.GetBytes("12.03.2021").CopyTo(B, 8);
                // The text the driver test expects as DeviceInfo.DeviceType.
                Encoding.ASCII.GetBytes("VKT-8").CopyTo(B, 0x18);
                // Chrono writes raw bytes, so the clock reads the same in every byte and word
                // order.
                Chrono(0x2554, Clock);
                int cfg = 0x2a9c;
                B[cfg] = 1;                                        // warm input 1
                B[cfg + 0x140] = 1; B[cfg + 0x160] = 0x01;         // slot 0: warm pipe, warm input 1
                B[cfg + 0x142] = 1; B[cfg + 0x162] = 0x40; B[cfg + 0x1e2] = 1;  // slot 2: gas pipe 1
                // Report day 25 and a 20-minute register period fix the month and register archive
                // boundaries traced in ArchiveRangeEndsAtTheLastWholePeriod.
                B[cfg + 1030] = 25; U16(cfg + 2108, 20);          // report day, register period
                // Index to write 3 of 4, not looped: records 0 to 2 are valid, and they are the
                // three the loop below writes.
                Info(0, 3, 4, false);                              // warm hour archive: 3 records
                int w = 0x7400 + 36, g = 0x8700 + 36;
                // Current values of warm pipe 1; the decode test reads them back in this order,
                // with WI_NUM 1 coming from the slot configuration.
                F32(w, 71.5f); F32(w + 4, 0.6f); U16(w + 128, 3); F64(w + 608, 12345.5); F32(w + 624, 0.25f);
                F32(w + 1152 + 16, 33f);                           // pipe 10 T
                F32(w + 288, 20.25f); U16(w + 484, 5); F64(w + 636, 777.0);
                F32(w + 528, 3.5f); U16(w + 562, 9);
                // Values under g belong to gas pipe 1 through slot 2's display number.
                F32(g + 48, 15.5f); F64(g + 376, 5000.25); F64(g + 480, 2.0); F32(g + 264, 1.25f);
                for (int p = 0; p < 3; p++)
                {
                    // Records are stamped 09:00, 10:00 and 11:00 and hold T values 60, 61 and 62
                    // at offset 36; the history tests select from these.
                    Chrono(0xCC00 + p * 4644, Clock.Date.AddHours(9 + p));
                    F32(0xCC00 + p * 4644 + 36, 60 + p);
                }
            }

            /// <summary>
            /// Writes the info entry for archive k: the index of the next record to write, the
            /// record capacity and the loop flag.
            /// </summary>
            public void Info(int k, int indexToWrite, int maxRecCnt, bool loop)
            {
                // Entries are eight bytes apart in three groups; for example k = 10 lands at
                // 0x6fc4 + 0x320 = 0x72e4, and k = 6 at 0x70cc.
                int e = 0x6fc4 + (k < 5 ? k * 8 : k < 10 ? 0x100 + (k - 5) * 8 : 0x320 + (k - 10) * 8);
                U16(e, indexToWrite); U16(e + 2, maxRecCnt); B[e + 6] = (byte)(loop ? 1 : 0);
            }

            public void Chrono(int ofs, DateTime t)
            {
                // Six raw bytes (day, month, two-digit year, hour, minute, second) that bypass
                // Put, so the order setting never affects them.
                new[] { t.Day, t.Month, t.Year - 2000, t.Hour, t.Minute, t.Second }.Select(x => (byte)x).ToArray().CopyTo(B, ofs);
            }

            /// <summary>
            /// BitConverter yields the machine's order, which Put treats as little-endian before
            /// rearranging.
            /// </summary>
            public void U16(int ofs, int v) { Put(ofs, BitConverter.GetBytes((ushort)v)); }
            public void F32(int ofs, float v) { Put(ofs, BitConverter.GetBytes(v)); }
            public void F64(int ofs, double v) { Put(ofs, BitConverter.GetBytes(v)); }

            /// <summary>Puts a little-endian value in the image's byte and word order.</summary>
            void Put(int ofs, byte[] le)
            {
                // Values are split into 16-bit registers: a float gives two words, a double gives
                // four.
                int words = le.Length / 2;
                for (int w = 0; w < words; w++)
                {
                    // With big word order the highest word goes first; e.g. float bytes b0..b3
                    // become b3 b2 b1 b0 in the all-big image, and b1 b0 b3 b2 with little words
                    // and big bytes.
                    int src = LittleWords ? w : words - 1 - w;
                    B[ofs + 2 * w] = le[2 * src + (LittleBytes ? 0 : 1)];
                    B[ofs + 2 * w + 1] = le[2 * src + (LittleBytes ? 1 : 0)];
                }
            }
        }

        /// <summary>The device code on an in-process link that answers 0x03 from the image.</summary>
        static CVkt8Device Device(Image image)
        {
            // Buffers of 3000 bytes and a connected flag of 1; m_NetNum 1 matches the address byte
            // of every reply.
            CModbusManager.TIOParameters io = new CModbusManager.TIOParameters
            {
                m_RxBinBuf = new byte[3000], m_TxBinBuf = new byte[3000], m_RxBinLen = new CIntWraper(),
                m_TxBinLen = new CIntWraper(), m_IsConnected = new CIntWraper { m_Value = 1 }, m_NetNum = 1,
            };
            // Stands in for the link: it decodes the big-endian start register and register count
            // from the request and answers from the image.
            io.m_pSendQueryTo = () =>
            {
                int start = io.m_TxBinBuf[2] << 8 | io.m_TxBinBuf[3], n = io.m_TxBinBuf[4] << 8 | io.m_TxBinBuf[5];
                io.m_RxBinBuf[0] = 1; io.m_RxBinBuf[1] = 3; io.m_RxBinBuf[2] = (byte)(2 * n);
                // Registers are 16 bits wide, so register r starts at byte 2r of the image.
                Array.Copy(image.B, 2 * start, io.m_RxBinBuf, 3, 2 * n);
                // The length counts three header bytes, the data and two trailing bytes; those two
                // bytes are left as they are.
                io.m_RxBinLen.m_Value = 5 + 2 * n;
                return 1;
            };
            CVkt8Device device = new CVkt8Device(io);
            // & rather than && so every startup read runs; the result is 1 only if each read
            // returns 1.
            Assert.Equal(1, device.ReadVersionInfo() & device.ReadShortConfig_RAM(0) & device.ReadShortConfig_RAM(1) & device.ReadAllArchiveInfo(1));
            // CopyAllData runs only after all the startup reads have filled the device state.
            device.CopyAllData();
            return device;
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void RecordsDecodeInTheImagesByteAndWordOrder(bool littleBytes, bool littleWords)
        {
            // All four orders must decode to the same numbers, so the device code must take the
            // order from bytes 6 and 7.
            CVkt8Device d = Device(new Image(littleBytes, littleWords));
            Assert.Equal(1, d.ReadCurrentRecordWarm() & d.ReadCurrentRecordGas());
            Assert.Equal("2.3", d.GetOpcValueByItem4DeviceInfo((int)DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION, 0, "").Value);
            // The reported word order follows the flag in byte 7.
            Assert.Equal(littleWords ? "little endian" : "big endian", d.GetOpcValueByItem4DeviceInfo((int)DEVICE_INFO_TYPE.STR_WORD_ORDER, 0, "").Value);
            Assert.Equal(Clock, d.GetOpcValueByItem4Common((int)COMMON.CURRENT_DATE_TIME, 0, "").Value);
            Func<PIPE_W, int, object> pipeW = (t, n) => d.GetOpcValueByItem4PipeW((int)t, n, "").Value;
            // Index 9 is pipe 10, whose T the image holds at w + 1168.
            Assert.Equal(new object[] { 71.5f, 0.6f, (ushort)3, 12345.5, 0.25f, (ushort)1, 33f },
                new[] { pipeW(PIPE_W.T_VALUE, 0), pipeW(PIPE_W.P_VALUE, 0), pipeW(PIPE_W.T_NS_MIN, 0), pipeW(PIPE_W.V_ITOG, 0), pipeW(PIPE_W.F_VALUE, 0), pipeW(PIPE_W.WI_NUM, 0), pipeW(PIPE_W.T_VALUE, 9) });
            Assert.Equal(new object[] { 20.25f, (ushort)5, 777.0 }, new[] { WARM_INPUT_W.dT_VALUE, WARM_INPUT_W.QNs, WARM_INPUT_W.Q_ITOG }
                .Select(t => d.GetOpcValueByItem4WarmInput((int)t, 0, "").Value));
            // The boolean selects warm (true) or gas (false) external parameters, both at index 0.
            Assert.Equal(new object[] { 3.5f, (ushort)9, 1.25f }, new[] { d.GetOpcValueByItem4ExtPar(0, 0, "", true).Value,
                d.GetOpcValueByItem4ExtPar((int)EXT_PAR.NS_MAX, 0, "", true).Value, d.GetOpcValueByItem4ExtPar(0, 0, "", false).Value });
            // Gas pipe 1 is the one whose display number in the configuration is 1 (slot 2).
            Assert.Equal(new object[] { 15.5f, 5000.25, 2.0 }, new[] { PIPE_G.T_VALUE, PIPE_G.Vr_ITOG, PIPE_G.tNonCalcTime_VALUE }
                .Select(t => d.GetOpcValueByItem4PipeG((int)t, 0, "").Value));
            // Gas pipe index 1 has no slot in the configuration, so its value comes back with Null
            // quality.
            OpcValue unconfigured = d.GetOpcValueByItem4PipeG((int)PIPE_G.T_VALUE, 1, "");
            Assert.Equal(OpcQuality.Null, unconfigured.Quality);
        }

        /// <summary>
        /// The newest record of an archive is that of the last whole period before the device clock
        /// (12:30 on 1 May 2024; report day 25, register period 20 min); a looped archive of 3
        /// records starts at its IndexToWrite.
        /// </summary>
        [Theory]
        [InlineData(ARCHIVE_TYPE.ARCHIVE_HOUR, "2024-05-01 09:00")]
        [InlineData(ARCHIVE_TYPE.ARCHIVE_DAILY, "2024-04-28 00:00")]
        [InlineData(ARCHIVE_TYPE.ARCHIVE_MONTH, "2024-01-25 00:00")]
        [InlineData(ARCHIVE_TYPE.ARCHIVE_DEC, "2024-03-25 00:00")]
        [InlineData(ARCHIVE_TYPE.ARCHIVE_REGISTER, "2024-05-01 11:20")]
        public void ArchiveRangeEndsAtTheLastWholePeriod(ARCHIVE_TYPE arch, string oldest)
        {
            Image image = new Image();
            // Archive types map to info entries as type minus one; each archive is looped at index
            // 2 with 3 records, so its oldest record is number 2.
            image.Info((int)arch - 1, 2, 3, true);
            THDAParams p = Hda(arch, DateTime.MinValue, DateTime.MaxValue);
            // Records are stamped at the start of their period, so with the clock at 12:30: the
            // newest hour record is 11:00 and the oldest 09:00; daily runs from 28 to 30 April;
            // monthly, from report day 25, runs from 25 January to 25 March; register runs from
            // 11:20 to 12:00.
            Device(image).GetItemRequiredOperation4RegularArchive(p);
            Assert.Equal(1, p.m_IsMustRead);
            Assert.Equal(DateTime.Parse(oldest), p.m_Date4Write);
            Assert.Equal(2, p.m_RecNo);
        }

        /// <summary>
        /// Builds a history request for the T of warm pipe 1 in archive arch between start and end,
        /// with an empty list to receive the values.
        /// </summary>
        static THDAParams Hda(ARCHIVE_TYPE arch, DateTime start, DateTime end)
        {
            return new THDAParams
            {
                m_pOPCValues = new System.Collections.ArrayList(), m_StartTime = start, m_EndTime = end, m_ArchType = (ushort)arch,
                m_iBigSourceName = (int)BIG_SOURCE_NAME.PIPE_W, m_iType = (int)PIPE_W.T_VALUE, m_IsWarm = 1, m_UnitType = UNIT_TYPE.UNIT_WARM_PIPE,
            };
        }

        /// <summary>Runs a history read the way the driver's HDA loop does; returns the records read.</summary>
        static int Walk(CVkt8Device d, THDAParams p, List<OpcValue> values)
        {
            int reads = 0;
            // The driver sets m_IsHDAMandatoryFinished once the range is done; ten rounds bound
            // the loop if it never does.
            for (int i = 0; i < 10 && p.m_IsHDAMandatoryFinished == 0; i++)
            {
                // Cleared each round so a flag left from the previous round cannot trigger a read.
                p.m_IsMustRead = p.m_IsMustUpdate = 0;
                d.GetItemRequiredOperation4RegularArchive(p);
                // Values emitted in each round are moved out and the list is cleared, so none is
                // counted twice.
                values.AddRange(p.m_pOPCValues.Cast<OpcValue>());
                p.m_pOPCValues.Clear();
                if (p.m_IsMustRead != 0)
                {
                    Assert.Equal(1, d.ReadArchiveRecord(p));
                    reads++;
                }
            }
            return reads;
        }

        [Fact]
        public void HistoryReadGivesTheRecordsOfTheRangeReadingEachOnce()
        {
            CVkt8Device d = Device(new Image());
            List<OpcValue> values = new List<OpcValue>();
            // 09:30 to 11:00 covers the 10:00 and 11:00 records (values 61 and 62); the 09:00
            // record lies before the start.
            Assert.Equal(2, Walk(d, Hda(ARCHIVE_TYPE.ARCHIVE_HOUR, Clock.Date.AddHours(9.5), Clock.Date.AddHours(11)), values));
            Assert.Equal(new object[] { 61f, 62f }, values.Select(v => v.Value));
            Assert.Equal(new[] { Clock.Date.AddHours(10), Clock.Date.AddHours(11) }, values.Select(v => v.Time));
            // The records are kept: a wider read asks the device only for the one not read yet.
            values.Clear();
            // 00:00 to 12:30 takes all three records, yet only the 09:00 record is read from the
            // device.
            Assert.Equal(1, Walk(d, Hda(ARCHIVE_TYPE.ARCHIVE_HOUR, Clock.Date, Clock), values));
            Assert.Equal(3, values.Count);
            // A range past the newest record ends at once with nothing.
            THDAParams late = Hda(ARCHIVE_TYPE.ARCHIVE_HOUR, Clock, Clock.AddHours(1));
            // A start of 12:30 is after the newest record at 11:00.
            d.GetItemRequiredOperation4RegularArchive(late);
            Assert.Equal(new byte[] { 0, 1, 1 }, new[] { late.m_IsMustRead, late.m_IsHDAMandatoryFinished, late.m_IsMustUpdate });
            Assert.Empty(late.m_pOPCValues);
        }

        [Fact]
        public void LogReadGivesTheEntriesOfTheRange()
        {
            Image image = new Image();
            // The hour archive is set to zero records, so only the log archive, k = 10, has
            // entries.
            image.Info(0, 0, 0, false);
            image.Info(10, 2, 3, false);
            for (int no = 0; no < 2; no++)
            {
                // Entries are 76 bytes: a six-byte Chrono stamp, then the text at offset 6; entry
                // 0 is a day before the clock and entry 1 is at the clock.
                image.Chrono(0xCC00 + no * 76, Clock.AddDays(no - 1));
                Encoding.ASCII.GetBytes("entry " + no).CopyTo(image.B, 0xCC00 + no * 76 + 6);
            }
            CVkt8Device d = Device(image);
            // The hour up to the clock holds only entry 1.
            THDAParams p = new THDAParams { m_pOPCValues = new System.Collections.ArrayList(), m_StartTime = Clock.AddHours(-1), m_EndTime = Clock, m_ArchType = (ushort)ARCHIVE_TYPE.ARCHIVE_CHANGE_BD };
            // Same bounded request/read cycle as Walk, but through the asynchronous archive calls.
            for (int i = 0; i < 5 && p.m_IsHDAMandatoryFinished == 0; i++)
            {
                p.m_IsMustRead = 0;
                d.GetItemRequiredOperation(p);
                if (p.m_IsMustRead != 0) Assert.Equal(1, d.ReadAsyncArchiveRecord(p));
            }
            OpcValue entry = Assert.Single(p.m_pOPCValues.Cast<OpcValue>());
            Assert.Equal("entry 1", entry.Value);
            Assert.Equal(Clock, entry.Time);
        }

        [Fact]
        public unsafe void ChronologyRules()
        {
            // Years are two-digit offsets from 2000: 24 is a leap year, 25 is not.
            Assert.Equal(29, CCmpChronology.DaysInMonth(2, 24));
            Assert.Equal(28, CCmpChronology.DaysInMonth(2, 25));
            Assert.Equal(30, CCmpChronology.DaysInMonth(11, 25));
            TChrono d = new TChrono { Day = 2, Month = 1, Year = 5 };
            // Day count for 2 January 2005.
            Assert.Equal(1828, CCmpChronology.DaysInDate(&d));
            // Report days 1, 11, 21: forward from the 25th is the 1st of next month, back from the
            // 1st is the 21st of the month before; a third report day of 31 is cut to the month.
            byte* otch = stackalloc byte[3];
            otch[0] = 1; otch[1] = 11; otch[2] = 21;
            d = new TChrono { Day = 25, Month = 12, Year = 23 };
            // Moving forward crosses the year, so Year goes from 23 to 24.
            CCmpChronology.BrowseDec(1, &d, otch);
            Assert.Equal(new byte[] { 1, 1, 24 }, new[] { d.Day, d.Month, d.Year });
            CCmpChronology.BrowseDec(0, &d, otch);
            Assert.Equal(new byte[] { 21, 12, 23 }, new[] { d.Day, d.Month, d.Year });
            otch[0] = 10; otch[1] = 20; otch[2] = 31;
            d = new TChrono { Day = 25, Month = 2, Year = 23 };
            // The report day 31 in February 2023 becomes 28, that month's last day.
            CCmpChronology.BrowseDec(1, &d, otch);
            Assert.Equal(28, d.Day);
            // Packed fields from low to high: day 17 in bits 0–4, month 5 in bits 5–8, year 24 in
            // bits 9–13, hour 13 in bits 14–18, and minute 45 from bit 19.
            HourDateReset packed = new HourDateReset { Packed = 17u | 5u << 5 | 24u << 9 | 13u << 14 | 45u << 19 };
            CCmpChronology.HourDateResetToTChrono(&packed, &d);
            Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 0), CCmpChronology.TChronoToDateTime(&d));
        }

        [Fact]
        public void DriverPollsTheVkt8StandIn()
        {
            int port = Harness.FreePort();
            Process standIn = Harness.StartDevice(port, (1, new Image().B));
            try
            {
                using (MainDriver driver = new MainDriver(new Services { Log = { Print = false } }))
                {
                    driver._DriverUnregged[(int)MainDriver.ProgTypes.Vkt8] = 0;
                    Callback none = new Callback("", TimeSpan.Zero) { Print = false };
                    IDriverElement device = driver.AddChild(new Options(KindDevices.KindVkt8_Device), none);
                    device.AddChild(Harness.Connection(port, 1), none);
                    var expected = new Dictionary<string, object> {
                        { "DeviceInfo.SoftwareVersion", "2.3" }, { "DeviceInfo.DeviceType", "VKT-8" }, { "Common.CurrentDateTime", Clock },
                        { "Warm.Current.Pipe_1.T", 71.5f }, { "Warm.Current.WarmInput_1.dT", 20.25f }, { "Gas.Current.Pipe_1.T", 15.5f },
                        { "Warm.Current.ExtParam_1.Value", 3.5f }, { "Gas.Current.ExtParam_1.Value", 1.25f } };
                    // Each item polls every 300 ms, and its Callback keeps the last value
                    // received.
                    var items = expected.Keys.ToDictionary(k => k, k => new Callback(k, TimeSpan.FromMilliseconds(300)) { Print = false });
                    var elements = items.ToDictionary(i => i.Key, i => device.AddChild(new Options("DriverItem___AllVariables." + i.Key).With("Interval", "TimeSpan", "00:00:00.3"), i.Value));
                    // Waits until every item has reported Good quality before comparing values.
                    Assert.True(Harness.WaitFor(() => items.Values.All(a => a.Last != null && a.Last.Quality == OpcQuality.Good)));
                    Assert.Equal(expected.Values, items.Values.Select(a => a.Last.Value));

                    Answer history = new Answer("history");
                    IHistoricRuntimeElement archive = (IHistoricRuntimeElement)device.AddChild(new Options("DriverItem___AllVariables.Warm.ArchHour.Pipe_1.T").With("Interval", "TimeSpan", "00:00:00.3"), none);
                    // Same range and records as the in-process history test; times are compared
                    // after ToLocalTime because the image clock is local.
                    archive.Read(Clock.Date.AddHours(9.5), Clock.Date.AddHours(11), history);
                    Assert.True(history.Done.WaitOne(20000));
                    Assert.Equal(new object[] { 61f, 62f }, history.Values.Select(v => v.Value));
                    Assert.Equal(new[] { Clock.Date.AddHours(10), Clock.Date.AddHours(11) }, history.Values.Select(v => v.Time.ToLocalTime()));

                    Answer write = new Answer("write");
                    ((IRuntimeElement)elements["Warm.Current.Pipe_1.T"]).Write(1.0f, write);
                    Assert.True(write.Done.WaitOne(20000));
                    Assert.Equal((int)OPCError.E_FAIL, write.Result);

                    // A path outside the all-variables node's kind is refused with exactly this
                    // message.
                    Exception refused = Assert.ThrowsAny<Exception>(() => device.AddChild(new Options("DriverItem___AllVariables.Heat.Current.Pipe_1.T"), none));
                    Assert.Equal("Создание типа, не относящегося к узлу 'Все переменные' (DriverItem___AllVariables.Heat.Current.Pipe_1.T)", refused.Message);

                    standIn.Kill();
                    Assert.True(Harness.WaitFor(() => items.Values.All(a => a.Last.Quality != OpcQuality.Good), 40));
                }
            }
            finally
            {
                if (!standIn.HasExited) standIn.Kill();
            }
        }
    }
}
