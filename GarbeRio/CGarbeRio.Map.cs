using System;
using System.Runtime.InteropServices;
using TChrono = Vkt8.TChrono;

/// <summary>
/// The SK-264's memory image (register N = bytes 2N, 2N+1; CGarbeRio.s_Map): header (device
/// info) at 0, checksums at 40, archive info at 44, current record at 216, external devices at
/// 1728, physical channels at 2752.
/// </summary>
public unsafe struct TAllModbusDataSlave_SK264
{
    public fixed byte m_Bytes[0x54bc];
}

/// <summary>14 × { uint max records, uint slot the next record goes to, uint records written }, 4 spare bytes.</summary>
public unsafe struct TArchAllInfoModbus_SK264
{
    public fixed byte m_Bytes[0xac];
}

/// <summary>One record of the SK-264 (current or archived): the groups of every record, then its own u32 groups.</summary>
[StructLayout(LayoutKind.Explicit, Size = 0x5e8)]
public unsafe struct TModbusDataRecord_SK264
{
    [FieldOffset(0)] public SpeconDevice.TSpeconRecord m_Core;
    [FieldOffset(868)] public fixed uint m_SostK[6];
    [FieldOffset(892)] public fixed uint m_SostReg[20];
    [FieldOffset(972)] public fixed uint m_SostMech[28];
    [FieldOffset(1084)] public fixed uint m_NasosSost[2];
    [FieldOffset(1092)] public uint m_NasosGrSost;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct TModbusChangeBdRecord_SK264
{
    public TChrono m_Chrono;
    public fixed sbyte m_Text[86];
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct TModbusAdminRecord_SK264
{
    public TChrono m_Chrono;
    public fixed sbyte m_Text[86];
}

namespace GarbeRio
{
    using Globals;
    using InSAT.OPC;
    using SpeconDevice;
    using PeripheryModule;

    public partial class CGarbeRio
    {
        public static readonly TSpeconMap s_Map = FamilyMap(new int[] { 6, 20, 28, 2, 1 }, false);

        /// <summary>
        /// The SK-264's map for a device of its family: the record's own u32 groups after Common,
        /// and with manual manage its 64-byte command block after the image.
        /// </summary>
        public static TSpeconMap FamilyMap(int[] Groups, bool ManualManage)
        {
            int words = 0;
            foreach (int g in Groups)
                words += g;
            return new TSpeconMap
            {
                m_AllSize = 0x54bc + (ManualManage ? 64 : 0),
                m_Header = new int[] { 0, 40, 0, 2, 3 },
                m_CheckSums = new int[] { 40, 4, 0, 2, 2 },
                m_ArchInfo = new int[] { 44, 0xac, 0, 4, 42 },
                m_CurrentRecord = new int[] { 216, 0x5e8, 8, 4, 119, 516, 4, 40, 868, 4, words },
                m_ExtDevices = new int[] { 1728, 1024 },
                m_PhysMeans = new int[] { 2752, 18940 },
                m_EventRecord = new int[] { 0, 92 },
                m_RecordCnt = 5,
                m_EventCnt = 64,
                m_ManualManage = ManualManage ? new int[] { 0x54bc, 64 } : null,
                m_Groups = Groups
            };
        }

        protected override TSpeconMap Map { get { return s_Map; } }
        protected override unsafe byte* All { get { return (byte*)this.m_pAll; } }
        protected override unsafe byte* All4Write { get { return (byte*)this.m_pAll4Write; } }
        protected override unsafe byte* PrevArchInfo { get { return (byte*)this.m_pPrevArchInfo; } }
        protected override unsafe byte* CurrentRecord { get { return (byte*)this.m_pArchiveManager.m_pCurrentRecord; } }
        protected override COPCValueArray[] DeviceInfoValues { get { return this.m_pOPCValuesCollection.m_pDeviceInfo; } }
        protected override COPCValueArray[] CurrentRecordValues { get { return this.m_pOPCValuesCollection.m_pCurrentRecord; } }

        protected override IArchiveRecordBank GetBank(int ArchiveNo)
        {
            return this.m_pArchiveManager.GetBank(ArchiveNo);
        }
    }
}
