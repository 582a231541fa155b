using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using InSAT.OPC;
using PeripheryModule;
using TChrono = Vkt8.TChrono;

namespace SpeconDevice
{
    /// <summary>
    /// The reads and archive handling every Specon device shares. What differs between the devices
    /// (their TSpeconMap, buffers, value groups and banks) comes from the derived
    /// class. Each Read* returns 1 when done and 0 when the device gave no valid answer.
    /// </summary>
    public abstract unsafe partial class CSpeconDeviceCommon
    {
        public int m_IsCrcExtDevListGood;
        public int m_IsCrcPhysMeansGood;

        protected abstract TSpeconMap Map { get; }
        /// <summary>The memory image (TAllModbusDataSlave_*), its copy for writing, and the archive info as last processed.</summary>
        protected abstract byte* All { get; }
        protected abstract byte* All4Write { get; }
        protected abstract byte* PrevArchInfo { get; }
        protected abstract byte* CurrentRecord { get; }
        protected abstract COPCValueArray[] DeviceInfoValues { get; }
        protected abstract COPCValueArray[] CurrentRecordValues { get; }
        protected abstract IArchiveRecordBank GetBank(int ArchiveNo);

        public void CopyAllData()
        {
            Module1.memcpy(All4Write, All, (uint)Map.m_AllSize);
        }

        public int ReadVersionInfo()
        {
            return Known(ReadBlock(Map.m_Header), DeviceInfoValues);
        }

        public int ReadCheckSumms_RAM()
        {
            return ReadBlock(Map.m_CheckSums);
        }

        public int ReadExtDevices_FLASH()
        {
            return ReadFlash(Map.m_ExtDevices, 0, ref m_IsCrcExtDevListGood);
        }

        public int ReadPhysMeans_FLASH()
        {
            return ReadFlash(Map.m_PhysMeans, 2, ref m_IsCrcPhysMeansGood);
        }

        public int ReadCurrentRecordClassicModbus()
        {
            int res = ReadBlock(Map.m_CurrentRecord);
            if (res != 0)
                Module1.memcpy(CurrentRecord, All + Map.m_CurrentRecord[0], (uint)Map.m_CurrentRecord[1]);
            return Known(res, CurrentRecordValues);
        }

        /// <summary>
        /// Reads the archive info: per archive { uint max records, uint slot the next record goes
        /// to, uint records written so far }. The slots written since the info was last processed
        /// (all of them when the count went back) are cleared in the bank, so they are read again.
        /// </summary>
        public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
        {
            if (ReadBlock(Map.m_ArchInfo) == 0)
                return 0;
            uint* pPrev = (uint*)PrevArchInfo;
            for (int a = 0; a < 14; a++)
            {
                int max, cnt, next;
                uint written = GetArchiveState(a, out max, out cnt, out next);
                uint added = (written < pPrev[3 * a + 2]) ? (uint)max : written - pPrev[3 * a + 2];
                for (int k = 1; k <= Math.Min(added, (uint)max); k++)
                    GetBank(a).ClearRecordNo((next - k + max) % max);
            }
            if (CopyCurrentInfoToPrevInfo != 0)
                Module1.memcpy(PrevArchInfo, All + Map.m_ArchInfo[0], (uint)Map.m_ArchInfo[1]);
            return 1;
        }

        /// <summary>
        /// Looks through the archive from its newest record back, for the records of the asked
        /// range (an advise, once its range is done, for those after the last one sent). A record
        /// not read yet is asked for in m_RecNo (m_IsMustRead); records are in time order, so the
        /// first one before the range ends the search. The values found go to m_pOPCValues, oldest
        /// first (m_IsMustUpdate); the first pass always answers (a source that is no archive: with
        /// no values), and finishes the asked range.
        /// </summary>
        public void GetItemRequiredOperation(THDAParams p)
        {
            p.m_IsMustRead = 0;
            p.m_IsMustUpdate = 0;
            int a = GetArchiveNo(p);
            bool follow = p.m_IsHDAMandatoryFinished != 0;
            if (follow && p.m_IsAdvise == 0)
                return;
            int max = 0, cnt = 0, next = 0;
            if (a >= 0)
                GetArchiveState(a, out max, out cnt, out next);
            ArrayList found = new ArrayList();
            TChrono date;
            for (int k = 1; k <= cnt; k++)
            {
                int no = (next - k + max) % max;
                if (GetBank(a).IsRecordAvalible(no) == 0)
                {
                    p.m_IsMustRead = 1;
                    p.m_RecNo = (ushort)no;
                    return;
                }
                DateTime t = ChronoToDateTime(GetBank(a).GetDate(&date, no));
                if (follow ? t <= p.m_LastHDATime : t < p.m_StartTime)
                    break;
                if (follow || t <= p.m_EndTime)
                {
                    OpcValue v = CalcOpcValueByItem4Archive(p, (byte*)GetBank(a).GetPtrOnRecordNo(no));
                    found.Insert(0, new OpcValue(v.Value, v.Quality, t));
                }
            }
            p.m_pOPCValues.AddRange(found);
            p.m_IsMustUpdate = (byte)((!follow || found.Count > 0) ? 1 : 0);
            p.m_IsHDAMandatoryFinished = 1;
            p.m_IsAdvisingNow = (byte)((p.m_IsAdvise != 0 && found.Count > 0) ? 1 : 0);
            if (!follow)
                p.m_LastHDATime = p.m_EndTime;
            else if (found.Count > 0)
                p.m_LastHDATime = ((OpcValue)found[found.Count - 1]).Time;
        }

        /// <summary>Reads record m_RecNo of the request's archive from its window into the bank.</summary>
        public int ReadArchiveRecordClassicModbus(THDAParams p)
        {
            int a = GetArchiveNo(p);
            int[] rec = IsEventArchive(a) ? Map.m_EventRecord : Map.m_CurrentRecord;
            byte* pRecord = (byte*)GetBank(a).GetPtrOnRecordNo(p.m_RecNo);
            int reg = Map.m_AllSize / 2 + p.m_RecNo * rec[1] / 2;
            for (int b = 0; b < a; b++)
                reg += (IsEventArchive(b) ? Map.m_EventCnt * Map.m_EventRecord[1] : Map.m_RecordCnt * Map.m_CurrentRecord[1]) / 2;
            if (m_ModbusManager.ReadRegisters((ushort)reg, rec[1] / 2, pRecord) == 0)
                return 0;
            ToHostOrder(pRecord, rec);
            GetBank(a).SetRecordAvalible(p.m_RecNo, (TChrono*)pRecord);
            return 1;
        }

        /// <summary>
        /// The archives of every Specon device, in the order of the archive info and of the
        /// windows: 0 archive records, 1 register, 2 settings changes, 3 admin events, 4..13 Ns
        /// files 1..10; -1 for any other source.
        /// </summary>
        public static int GetArchiveNo(THDAParams p)
        {
            if (p.m_ArchType == 7)
                return (p.m_FileNo < 10) ? 4 + p.m_FileNo : -1;
            return (p.m_ArchType >= 3 && p.m_ArchType <= 6) ? p.m_ArchType - 3 : -1;
        }

        /// <summary>A record's date; one that is no date gives new DateTime(0), as all zeros do.</summary>
        public static DateTime ChronoToDateTime(TChrono* p)
        {
            try
            {
                return Vkt8.CCmpChronology.TChronoToDateTime(p);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DateTime(0);
            }
        }

        /// <summary>
        /// Turns a block's numbers from wire order to host order, by the image's byte order (byte 6)
        /// and word order (byte 7), those of the block itself when it is the header; 0 = big endian.
        /// </summary>
        public void ToHostOrder(byte* pBlock, int[] Block)
        {
            byte* flags = (Block == Map.m_Header) ? pBlock : All;
            bool bigBytes = flags[6] == 0, bigWords = flags[7] == 0;
            for (int r = 2; r < Block.Length; r += 3)
            {
                for (byte* p = pBlock + Block[r]; p < pBlock + Block[r] + Block[r + 1] * Block[r + 2]; p += Block[r + 1])
                {
                    if (Block[r + 1] == 2)
                        *(ushort*)p = Word(p, bigBytes);
                    else
                        *(uint*)p = (uint)Word(bigWords ? p : p + 2, bigBytes) << 16 | Word(bigWords ? p + 2 : p, bigBytes);
                }
            }
        }

        private static ushort Word(byte* p, bool big)
        {
            return (ushort)(big ? p[0] << 8 | p[1] : p[1] << 8 | p[0]);
        }

        private bool IsEventArchive(int a)
        {
            return a == 2 || a == 3;
        }

        /// <summary>Ring size (at most the window's), records held and the slot the next goes to; returns the count written.</summary>
        private uint GetArchiveState(int a, out int max, out int cnt, out int next)
        {
            uint* pInfo = (uint*)(All + Map.m_ArchInfo[0]) + 3 * a;
            max = (int)Math.Min(pInfo[0], (uint)(IsEventArchive(a) ? Map.m_EventCnt : Map.m_RecordCnt));
            cnt = (int)Math.Min(pInfo[2], (uint)max);
            next = (max == 0) ? 0 : (int)(pInfo[1] % (uint)max);
            return pInfo[2];
        }

        /// <summary>
        /// Reads a block into a scratch copy and turns it into host order there before it takes its
        /// place in the image, so the values got on the timer thread never see it half turned.
        /// </summary>
        private int ReadBlock(int[] Block)
        {
            byte[] scratch = new byte[Block[1]];
            fixed (byte* p = scratch)
            {
                if (m_ModbusManager.ReadRegisters((ushort)(Block[0] / 2), Block[1] / 2, p) == 0)
                    return 0;
                ToHostOrder(p, Block);
                Module1.memcpy(All + Block[0], p, (uint)Block[1]);
            }
            return 1;
        }

        /// <summary>Reads a flash block and checks it against its CRC16 in the checksums block (at CrcAt).</summary>
        private int ReadFlash(int[] Block, int CrcAt, ref int IsCrcGood)
        {
            byte[] raw = new byte[Block[1]];
            if (m_ModbusManager.ReadRegisters((ushort)(Block[0] / 2), Block[1] / 2, All + Block[0]) == 0)
                return 0;
            Marshal.Copy((IntPtr)(All + Block[0]), raw, 0, raw.Length);
            IsCrcGood = (Torleria.OPC.Generation8.Service.Crc16(raw, (ulong)raw.Length) == *(ushort*)(All + Map.m_CheckSums[0] + CrcAt)) ? 1 : 0;
            ToHostOrder(All + Block[0], Block);
            return 1;
        }

        /// <summary>
        /// Writes a command (manual manage, start/stop, parameter) to its window in the image
        /// (TSpeconMap.m_ManualManage, m_PuskStop, m_AbstractParams: { byte offset, byte size }).
        /// Fields go from the window's start, packed in the given order: uint and float as 32-bit,
        /// ushort as 16-bit numbers in the image's byte and word order, a string as 16 bytes of
        /// NUL-padded text. They go out in one write (from All4Write); then the whole window is
        /// read back into All, and Result gets the device's answer, the NUL-terminated text in the
        /// window's last 32 bytes. Returns 1 when both went through, else 0 (Result unchanged).
        /// </summary>
        protected int WriteCommandBlock(int[] Window, ref string Result, params object[] Fields)
        {
            byte* p = All4Write + Window[0];
            int[] runs = new int[2 + 3 * Fields.Length];
            int at = 0, r = 2;
            foreach (object f in Fields)
            {
                if (f is string)
                {
                    byte[] text = Encoding.Default.GetBytes((string)f);
                    Module1.memset(p + at, 0, 16);
                    Marshal.Copy(text, 0, (IntPtr)(p + at), Math.Min(text.Length, 16));
                    at += 16;
                    continue;
                }
                runs[r++] = at;
                runs[r++] = (f is ushort) ? 2 : 4;
                runs[r++] = 1;
                if (f is ushort)
                    *(ushort*)(p + at) = (ushort)f;
                else if (f is float)
                    *(float*)(p + at) = (float)f;
                else
                    *(uint*)(p + at) = (uint)f;
                at += runs[r - 2];
            }
            ToHostOrder(p, runs);   // the order change is its own inverse: here host to wire
            if (m_ModbusManager.WriteRegisters((ushort)(Window[0] / 2), at / 2, p) == 0
                || m_ModbusManager.ReadRegisters((ushort)(Window[0] / 2), Window[1] / 2, All + Window[0]) == 0)
                return 0;
            ToHostOrder(All + Window[0], runs);
            Result = Text((sbyte*)All + Window[0] + Window[1] - 32, 32);
            return 1;
        }

        /// <summary>The manual-manage command and its items' values; a device that has the command sets both.</summary>
        public Syroto.CManualManage m_pManualManage;
        public COPCValueArray[] m_pManualManageValues;

        /// <summary>
        /// Sends the manual-manage command (mechanism type and number, command, time, execute) in the
        /// map's m_ManualManage block and takes the device's answer as its Result.
        /// </summary>
        public int WriteManualManage()
        {
            Syroto.CManualManage m = m_pManualManage;
            return Known(WriteCommandBlock(Map.m_ManualManage, ref m.m_Result, m.m_MechType, m.m_MechNo, m.m_Cmd, m.m_Tout, m.m_Exe),
                m_pManualManageValues);
        }

        /// <summary>Item n of a group of BitCnt bits in 32-bit parts: bit n, or past the bits the part n - BitCnt.</summary>
        protected static object BitOrPart(uint* pParts, int n, int BitCnt)
        {
            if (n < BitCnt)
                return ((pParts[n / 32] >> (n % 32)) & 1) != 0;
            return pParts[n - BitCnt];
        }

        /// <summary>A NUL-terminated string of at most Max characters.</summary>
        protected static string Text(sbyte* p, int Max)
        {
            int len = 0;
            while (len < Max && p[len] != 0)
                len++;
            return new string(p, 0, len);
        }

        /// <summary>
        /// A record item's value: GOOD, or without allowConvert empty (0, false, "") and
        /// BAD_COMM_FAILURE.
        /// </summary>
        protected static OpcValue RecordValue(object value, bool allowConvert)
        {
            if (!allowConvert)
                value = (value is string) ? "" : Activator.CreateInstance(value.GetType());
            return new OpcValue(value, allowConvert ? OpcQuality.GOOD : OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
        }

        /// <summary>After a good read (or write) the group's values are known and due to be worked out again.</summary>
        protected static int Known(int res, COPCValueArray[] Values)
        {
            for (int i = 0; res != 0 && i < Values.Length; i++)
            {
                Values[i].SetIsUnknown(0);
                Values[i].SetIsMustUpdate(1);
            }
            return res;
        }
    }
}
