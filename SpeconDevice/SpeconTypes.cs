using System;
using System.Collections;
using System.Runtime.InteropServices;
using TChrono = Vkt8.TChrono;

namespace SpeconDevice
{
    /// <summary>
    /// How an item's values are got: Bounds = current values, Chrono = time-stamped archive records
    /// (history only). Arch_3600 is an item's value before its kind is parsed.
    /// </summary>
    public enum ARCHIVE_TYPE { Bounds, Chrono, Arch_3600, Unknown }

    /// <summary>
    /// One historical request on an archive item, as the driver hands it to the device class and
    /// gets it back: which record to read next, or the values found.
    /// </summary>
    public class THDAParams
    {
        public byte m_IsMustRead;
        public byte m_IsMustUpdate;
        public ArrayList m_pOPCValues;
        public DateTime m_StartTime;
        public DateTime m_EndTime;
        /// <summary>The item's BIG_SOURCE_NAME: 3..7 (archive records, register, settings changes, admin events, Ns).</summary>
        public ushort m_ArchType;
        public ushort m_FileNo;
        public ushort m_RecNo;
        public int m_iType;
        public int m_ItemNumber;
        public string m_pKind;
        public byte m_IsAdvise;
        public byte m_IsHDAMandatoryFinished;
        public byte m_IsAdvisingNow;
        public int m_LastHDAIdxOfRec;
        public DateTime m_LastHDATime;
        /// <summary>1: a settings-change or admin-event request on the same record as the one before (SK-321RTP).</summary>
        public byte m_AnotherRecordWSameStructId;
    }

    /// <summary>
    /// What the shared archive code uses of a device's archive bank (the banks' parent class of
    /// each device implements it).
    /// </summary>
    public unsafe interface IArchiveRecordBank
    {
        void ClearRecordNo(int No);
        int IsRecordAvalible(int No);
        TChrono* GetDate(TChrono* p0, int No);
        void* GetPtrOnRecordNo(int No);
        /// <summary>Marks record No as read, dated *pDate.</summary>
        void SetRecordAvalible(int No, TChrono* pDate);
    }

    /// <summary>
    /// Where a Specon device keeps its data (README, "Specon register layout"). The memory image
    /// TAllModbusDataSlave_* is read from register 0 (register N = bytes 2N, 2N+1). A block is
    /// { byte offset in the image, byte size, then per run of numbers: offset in the block, width
    /// 2 or 4, count }; bytes outside the runs are kept as they come. Past the image lie the
    /// archive windows, in archive order (CSpeconDeviceCommon.GetArchiveNo); record i of an
    /// archive starts i record sizes into its window. Every record starts with its TChrono.
    /// </summary>
    public class TSpeconMap
    {
        public int m_AllSize;
        public int[] m_Header, m_CheckSums, m_ExtDevices, m_PhysMeans, m_ArchInfo, m_CurrentRecord;
        /// <summary>A settings-change or admin-event record (its offset is not used).</summary>
        public int[] m_EventRecord;
        /// <summary>Records in the window of each data archive, and of each event archive.</summary>
        public int m_RecordCnt, m_EventCnt;
        /// <summary>
        /// Command windows in the image, { byte offset, byte size }, of the devices that have the
        /// commands: 64 bytes each at the image's end, in this order (CSpeconDeviceCommon.WriteCommandBlock).
        /// </summary>
        public int[] m_ManualManage, m_PuskStop, m_AbstractParams;
        /// <summary>Item counts of the record's own u32 groups (RECORD after COMMON), back to back from byte 868.</summary>
        public int[] m_Groups;
    }

    /// <summary>The groups every Specon record starts with (RECORD WORK_CHRONO .. COMMON); numbers are 32-bit.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 868)]
    public unsafe struct TSpeconRecord
    {
    [FieldOffset(0)] public TChrono m_Chrono;
    [FieldOffset(8)] public fixed float m_AnalogParams[64];
    /// <summary>1680 situation bits in 54 parts.</summary>
    [FieldOffset(264)] public fixed uint m_AvarPredSit[54];
    [FieldOffset(480)] public uint m_SysSostNumber;
    [FieldOffset(484)] public fixed sbyte m_SysSostString[32];
    /// <summary>10 modules × 2 parts (36 bits used of each module's 64).</summary>
    [FieldOffset(516)] public fixed uint m_SostInputs[20];
    [FieldOffset(596)] public fixed uint m_SostOutputs[20];
    /// <summary>Cause of alarm, blocked protection, operator: 64 characters each.</summary>
    [FieldOffset(676)] public fixed sbyte m_Common[192];
    }
}
