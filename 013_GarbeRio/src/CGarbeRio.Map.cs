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

/// <summary>One record of the SK-264 (current or archived); numbers are 32-bit.</summary>
[StructLayout(LayoutKind.Explicit, Size = 0x5e8)]
public unsafe struct TModbusDataRecord_SK264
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
        public static readonly TSpeconMap s_Map = new TSpeconMap
        {
            m_AllSize = 0x54bc,
            m_Header = new int[] { 0, 40, 0, 2, 3 },
            m_CheckSums = new int[] { 40, 4, 0, 2, 2 },
            m_ArchInfo = new int[] { 44, 0xac, 0, 4, 42 },
            m_CurrentRecord = new int[] { 216, 0x5e8, 8, 4, 119, 516, 4, 40, 868, 4, 57 },
            m_ExtDevices = new int[] { 1728, 1024 },
            m_PhysMeans = new int[] { 2752, 18940 },
            m_EventRecord = new int[] { 0, 92 },
            m_RecordCnt = 5,
            m_EventCnt = 64
        };

        protected override TSpeconMap Map { get { return s_Map; } }
        protected override unsafe byte* All { get { return (byte*)this.m_pAll; } }
        protected override unsafe byte* All4Write { get { return (byte*)this.m_pAll4Write; } }
        protected override unsafe byte* PrevArchInfo { get { return (byte*)this.m_pPrevArchInfo; } }
        protected override unsafe byte* CurrentRecord { get { return (byte*)this.m_pArchiveManager.m_pCurrentRecord; } }
        protected override COPCValueArray[] DeviceInfoValues { get { return this.m_pOPCValuesCollection.m_pDeviceInfo; } }
        protected override COPCValueArray[] CurrentRecordValues { get { return this.m_pOPCValuesCollection.m_pCurrentRecord; } }

        protected override IArchiveRecordBank GetBank(int ArchiveNo)
        {
            switch (ArchiveNo)
            {
                case 0: return this.m_pArchiveManager.m_pCurrentArchive;
                case 1: return this.m_pArchiveManager.m_pArchiveRegister;
                case 2: return this.m_pArchiveManager.m_pArchiveChangeBd;
                case 3: return this.m_pArchiveManager.m_pArchiveAdminEvent;
                default: return this.m_pArchiveManager.m_pArchiveNsArray[ArchiveNo - 4];
            }
        }

        /// <summary>
        /// Settings-change and admin-event records give their text; the other archives hold
        /// records like the current one.
        /// </summary>
        protected override unsafe OpcValue CalcOpcValueByItem4Archive(THDAParams p, byte* pRecord)
        {
            if (p.m_ArchType == (ushort)BIG_SOURCE_NAME.CHANGE_BD_RECORD || p.m_ArchType == (ushort)BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD)
                return new OpcValue(Text((sbyte*)pRecord + 6, 86), OpcQuality.GOOD, DateTime.Now);
            COPCValueArray[] values = this.m_pOPCValuesCollection.m_pCurrentRecord;
            if ((uint)p.m_iType >= values.Length || (uint)p.m_ItemNumber >= values[p.m_iType].m_pOPCValueWithProp.Length)
                return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
            CCalcOpcValueParam param = new CCalcOpcValueParam { m_iType = p.m_iType, m_ItemNumber = p.m_ItemNumber, m_pKind = p.m_pKind };
            return this.CalcAndGetOpcValueByItem4Record(param, (TModbusDataRecord_SK264*)pRecord, true);
        }

        /// <summary>
        /// The value of item m_ItemNumber of group m_iType (RECORD) in a record. A bit item counts
        /// from bit 0 of its group's (or module's) first 32-bit part; the BitArray items after the
        /// bits are the parts. Without allowConvert the value is empty (0, false, "") and
        /// BAD_COMM_FAILURE.
        /// </summary>
        public unsafe OpcValue CalcAndGetOpcValueByItem4Record(CCalcOpcValueParam pParam, TModbusDataRecord_SK264* pRecord, bool allowConvert)
        {
            int n = pParam.m_ItemNumber;
            int module = 2 * (n / m_MaxInOutItemsCnt);
            object value;
            switch ((RECORD)pParam.m_iType)
            {
                case RECORD.WORK_CHRONO: value = ChronoToDateTime(&pRecord->m_Chrono); break;
                case RECORD.ANALOG_VALUES: value = pRecord->m_AnalogParams[n]; break;
                case RECORD.AVAR_PRED_SIT: value = BitOrPart(pRecord->m_AvarPredSit, n, 1680); break;
                case RECORD.SYS_SOST: value = (n == 0) ? (object)Text(pRecord->m_SysSostString, 32) : pRecord->m_SysSostNumber; break;
                case RECORD.SOST_INPUTS: value = BitOrPart(pRecord->m_SostInputs + module, n % m_MaxInOutItemsCnt, 36); break;
                case RECORD.SOST_OUTPUTS: value = BitOrPart(pRecord->m_SostOutputs + module, n % m_MaxInOutItemsCnt, 36); break;
                case RECORD.COMMON: value = Text(pRecord->m_Common + 64 * n, 64); break;
                case RECORD.SOST_K: value = pRecord->m_SostK[n]; break;
                case RECORD.SOST_REG: value = pRecord->m_SostReg[n]; break;
                case RECORD.SOST_MECH: value = pRecord->m_SostMech[n]; break;
                case RECORD.SOST_NASOS: value = pRecord->m_NasosSost[n]; break;
                case RECORD.SOST_NASOS_GR: value = pRecord->m_NasosGrSost; break;
                default:
                    CGlobals.AddErrorLogMessage($"Необрабатываемый тип данных для (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
                    return new OpcValue("", OpcQuality.BAD, DateTime.Now);
            }
            return RecordValue(value, allowConvert);
        }
    }
}
