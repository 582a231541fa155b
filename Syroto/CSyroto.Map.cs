using System;
using System.Runtime.InteropServices;
using Globals;
using InSAT.OPC;
using PeripheryModule;
using SpeconDevice;
using TChrono = Vkt8.TChrono;

/// <summary>
/// The SK-321's memory image (register N = bytes 2N, 2N+1; CSyroto.s_Map): header (device info)
/// at 0, checksums at 40, archive info at 44, current record at 216, external devices at 1924,
/// physical channels at 2948, the manual-manage command block in the last 64 bytes.
/// </summary>
public unsafe struct TAllModbusDataSlave_SK321
{
	public fixed byte m_Bytes[31116];
}

/// <summary>14 × { uint max records, uint slot the next record goes to, uint records written }, 4 spare bytes.</summary>
public unsafe struct TArchAllInfoModbus_SK321
{
	public fixed byte m_Bytes[172];
}

/// <summary>One record of the SK-321 (current or archived); numbers are 32-bit; bytes 1268 on are spare.</summary>
[StructLayout(LayoutKind.Explicit, Size = 1708)]
public unsafe struct TModbusDataRecord_SK321
{
	[FieldOffset(0)] public TChrono m_Chrono;
	[FieldOffset(8)] public fixed float m_AnalogParams[64];
	/// <summary>2728 situation bits in 86 parts.</summary>
	[FieldOffset(264)] public fixed uint m_AvarPredSit[86];
	[FieldOffset(608)] public uint m_SysSostNumber;
	[FieldOffset(612)] public fixed sbyte m_SysSostString[32];
	/// <summary>10 modules × 2 parts (36 bits used of each module's 64).</summary>
	[FieldOffset(644)] public fixed uint m_SostInputs[20];
	[FieldOffset(724)] public fixed uint m_SostOutputs[20];
	/// <summary>Cause of alarm, blocked protection, operator: 64 characters each.</summary>
	[FieldOffset(804)] public fixed sbyte m_Common[192];
	[FieldOffset(996)] public fixed uint m_SostReg[24];
	[FieldOffset(1092)] public fixed uint m_SostValve[14];
	[FieldOffset(1148)] public fixed uint m_SostFun[4];
	[FieldOffset(1164)] public fixed uint m_SostClapper[2];
	[FieldOffset(1172)] public fixed uint m_NasosSost[12];
	[FieldOffset(1220)] public fixed uint m_NasosGrSost[12];
}

namespace Syroto
{
	public partial class CSyroto
	{
		public static readonly TSpeconMap s_Map = new TSpeconMap
		{
			m_AllSize = 31116,
			m_Header = new int[] { 0, 40, 0, 2, 3 },
			m_CheckSums = new int[] { 40, 4, 0, 2, 2 },
			m_ArchInfo = new int[] { 44, 172, 0, 4, 42 },
			m_CurrentRecord = new int[] { 216, 1708, 8, 4, 151, 644, 4, 40, 996, 4, 68 },
			m_ExtDevices = new int[] { 1924, 1024 },
			m_PhysMeans = new int[] { 2948, 18940 },
			m_EventRecord = new int[] { 0, 92 },
			// 4 records a data archive keep the windows below register 0x10000.
			m_RecordCnt = 4,
			m_EventCnt = 64,
			m_ManualManage = new int[] { 31116 - 64, 64 }
		};

		protected override TSpeconMap Map { get { return s_Map; } }
		protected override unsafe byte* All { get { return (byte*)m_pAll; } }
		protected override unsafe byte* All4Write { get { return (byte*)m_pAll4Write; } }
		protected override unsafe byte* PrevArchInfo { get { return (byte*)m_pPrevArchInfo; } }
		protected override unsafe byte* CurrentRecord { get { return (byte*)m_pArchiveManager.m_pCurrentRecord; } }
		protected override COPCValueArray[] DeviceInfoValues { get { return m_pOPCValuesCollection.m_pDeviceInfo; } }
		protected override COPCValueArray[] CurrentRecordValues { get { return m_pOPCValuesCollection.m_pCurrentRecord; } }

		protected override IArchiveRecordBank GetBank(int ArchiveNo)
		{
			switch (ArchiveNo)
			{
				case 0: return m_pArchiveManager.m_pCurrentArchive;
				case 1: return m_pArchiveManager.m_pArchiveRegister;
				case 2: return m_pArchiveManager.m_pArchiveChangeBd;
				case 3: return m_pArchiveManager.m_pArchiveAdminEvent;
				default: return m_pArchiveManager.m_pArchiveNsArray[ArchiveNo - 4];
			}
		}

		protected override unsafe OpcValue CalcOpcValueByItem4ArchiveRecord(CCalcOpcValueParam param, byte* pRecord)
		{
			return CalcAndGetOpcValueByItem4Record(param, (TModbusDataRecord_SK321*)pRecord, true);
		}

		/// <summary>
		/// The value of item m_ItemNumber of group m_iType (RECORD) in a record. A bit item counts
		/// from bit 0 of its group's (or module's) first 32-bit part; the BitArray items after the
		/// bits are the parts. A pump's five items (NasosSost) all give its one number.
		/// </summary>
		public unsafe OpcValue CalcAndGetOpcValueByItem4Record(CCalcOpcValueParam pParam, TModbusDataRecord_SK321* pRecord, bool allowConvert)
		{
			int n = pParam.m_ItemNumber;
			int module = 2 * (n / m_MaxInOutItemsCnt);
			object value;
			switch ((RECORD)pParam.m_iType)
			{
				case RECORD.WORK_CHRONO: value = ChronoToDateTime(&pRecord->m_Chrono); break;
				case RECORD.ANALOG_VALUES: value = pRecord->m_AnalogParams[n]; break;
				case RECORD.AVAR_PRED_SIT: value = BitOrPart(pRecord->m_AvarPredSit, n, 2728); break;
				case RECORD.SYS_SOST: value = (n == 0) ? (object)Text(pRecord->m_SysSostString, 32) : pRecord->m_SysSostNumber; break;
				case RECORD.SOST_INPUTS: value = BitOrPart(pRecord->m_SostInputs + module, n % m_MaxInOutItemsCnt, 36); break;
				case RECORD.SOST_OUTPUTS: value = BitOrPart(pRecord->m_SostOutputs + module, n % m_MaxInOutItemsCnt, 36); break;
				case RECORD.COMMON: value = Text(pRecord->m_Common + 64 * n, 64); break;
				case RECORD.SOST_REG: value = pRecord->m_SostReg[n]; break;
				case RECORD.SOST_VALVE: value = pRecord->m_SostValve[n]; break;
				case RECORD.SOST_FUN: value = pRecord->m_SostFun[n]; break;
				case RECORD.SOST_CLAPPER: value = pRecord->m_SostClapper[n]; break;
				case RECORD.SOST_NASOS: value = pRecord->m_NasosSost[n]; break;
				case RECORD.SOST_NASOS_GR: value = pRecord->m_NasosGrSost[n]; break;
				default:
					CGlobals.AddErrorLogMessage(string.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
					return new OpcValue("", OpcQuality.BAD, DateTime.Now);
			}
			return RecordValue(value, allowConvert);
		}
	}
}
