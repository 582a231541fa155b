using System;
using System.Runtime.InteropServices;
using Globals;
using InSAT.OPC;
using ObtaTro;
using SpeconDevice;
using CCalcOpcValueParam = PeripheryModule.CCalcOpcValueParam;
using COPCValueArray = PeripheryModule.COPCValueArray;
using TChrono = Vkt8.TChrono;

/// <summary>The header every Specon image starts with (the fields CJalvivia reads).</summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct TInfoDevice_SK601
{
	public ushort uchDeviceType;
	public ushort usSoftwareVersionKind;
	public ushort usHardwareReleaseKind;
	public byte uchByteOrder;
	public byte uchWordOrder;
	public fixed sbyte strDateCreate[16];
	public fixed sbyte strDeviceType[16];
}

/// <summary>
/// The SK-601's memory image (register N = bytes 2N, 2N+1; CJalvivia.s_Map): header at 0,
/// checksums at 40, archive info at 44, current record at 216, external devices at 1644, physical
/// channels at 2668, the manual-manage, start/stop and parameter command blocks at 21608, 21672,
/// 21736.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 21800)]
public struct TAllModbusDataSlave_SK601
{
	[FieldOffset(0)] public TInfoDevice_SK601 infoDevice;
}

/// <summary>14 × { uint max records, uint slot the next record goes to, uint records written }, 4 spare bytes.</summary>
public unsafe struct TArchAllInfoModbus_SK601
{
	public fixed byte m_Bytes[172];
}

/// <summary>One record of the SK-601 (current or archived); numbers are 32-bit; bytes 912 on are spare.</summary>
[StructLayout(LayoutKind.Explicit, Size = 1428)]
public unsafe struct TModbusDataRecord_SK601
{
	[FieldOffset(0)] public TChrono m_Chrono;
	[FieldOffset(8)] public fixed float m_AnalogParams[32];
	/// <summary>1305 situation bits in 41 parts.</summary>
	[FieldOffset(136)] public fixed uint m_AvarPredSit[41];
	[FieldOffset(300)] public uint m_SysSostNumber;
	[FieldOffset(304)] public fixed sbyte m_SysSostString[32];
	/// <summary>10 modules × 2 parts (36 bits used of each module's 64).</summary>
	[FieldOffset(336)] public fixed uint m_SostInputs[20];
	[FieldOffset(416)] public fixed uint m_SostOutputs[20];
	/// <summary>Cause of alarm, blocked protection, operator: 64 characters each.</summary>
	[FieldOffset(496)] public fixed sbyte m_Common[192];
	[FieldOffset(688)] public fixed uint m_SostFun[8];
	[FieldOffset(720)] public fixed uint m_SostNoria[3];
	[FieldOffset(732)] public fixed uint m_SostTransport[8];
	[FieldOffset(764)] public fixed uint m_SostValve[22];
	[FieldOffset(852)] public fixed uint m_SostClapper[11];
	[FieldOffset(896)] public fixed uint m_SostReg[4];
}

namespace Jalvivia
{
	public partial class CJalvivia
	{
		public static readonly TSpeconMap s_Map = new TSpeconMap
		{
			m_AllSize = 21800,
			m_Header = new int[] { 0, 40, 0, 2, 3 },
			m_CheckSums = new int[] { 40, 4, 0, 2, 2 },
			m_ArchInfo = new int[] { 44, 172, 0, 4, 42 },
			m_CurrentRecord = new int[] { 216, 1428, 8, 4, 74, 336, 4, 40, 688, 4, 56 },
			m_ExtDevices = new int[] { 1644, 1024 },
			m_PhysMeans = new int[] { 2668, 18940 },
			m_EventRecord = new int[] { 0, 92 },
			m_RecordCnt = 5,
			m_EventCnt = 64,
			m_ManualManage = new int[] { 21800 - 3 * 64, 64 },
			m_PuskStop = new int[] { 21800 - 2 * 64, 64 },
			m_AbstractParams = new int[] { 21800 - 64, 64 }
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
			return CalcAndGetOpcValueByItem4Record(param, (TModbusDataRecord_SK601*)pRecord, true);
		}

		/// <summary>
		/// The value of item m_ItemNumber of group m_iType (RECORD) in a record. A bit item counts
		/// from bit 0 of its group's (or module's) first 32-bit part; the BitArray items after the
		/// bits are the parts.
		/// </summary>
		public unsafe OpcValue CalcAndGetOpcValueByItem4Record(CCalcOpcValueParam pParam, TModbusDataRecord_SK601* pRecord, bool allowConvert)
		{
			int n = pParam.m_ItemNumber;
			int module = 2 * (n / m_MaxInOutItemsCnt);
			object value;
			switch ((RECORD)pParam.m_iType)
			{
				case RECORD.WORK_CHRONO: value = ChronoToDateTime(&pRecord->m_Chrono); break;
				case RECORD.ANALOG_VALUES: value = pRecord->m_AnalogParams[n]; break;
				case RECORD.AVAR_PRED_SIT: value = BitOrPart(pRecord->m_AvarPredSit, n, 1305); break;
				case RECORD.SYS_SOST: value = (n == 0) ? (object)Text(pRecord->m_SysSostString, 32) : pRecord->m_SysSostNumber; break;
				case RECORD.SOST_INPUTS: value = BitOrPart(pRecord->m_SostInputs + module, n % m_MaxInOutItemsCnt, 36); break;
				case RECORD.SOST_OUTPUTS: value = BitOrPart(pRecord->m_SostOutputs + module, n % m_MaxInOutItemsCnt, 36); break;
				case RECORD.COMMON: value = Text(pRecord->m_Common + 64 * n, 64); break;
				case RECORD.SOST_FUN: value = pRecord->m_SostFun[n]; break;
				case RECORD.SOST_NORIA: value = pRecord->m_SostNoria[n]; break;
				case RECORD.SOST_TRANSPORT: value = pRecord->m_SostTransport[n]; break;
				case RECORD.SOST_VALVE: value = pRecord->m_SostValve[n]; break;
				case RECORD.SOST_CLAPPER: value = pRecord->m_SostClapper[n]; break;
				case RECORD.SOST_REG: value = pRecord->m_SostReg[n]; break;
				default:
					CGlobals.AddErrorLogMessage(String.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
					return new OpcValue("", OpcQuality.BAD, DateTime.Now);
			}
			return RecordValue(value, allowConvert);
		}

		/// <summary>Sends the start/stop command with its password and takes the device's answer as its Result.</summary>
		public int WritePuskOstanovManage()
		{
			CPuskOstanovManage m = m_pPuskOstanovManage;
			return Known(WriteCommandBlock(s_Map.m_PuskStop, ref m.m_Result, m.m_Password, m.m_Cmd),
				m_pOPCValuesCollection.m_pPuskOstanovManage);
		}

		/// <summary>
		/// Sends a parameter's new value (number, value, extra value, password, execute) and takes
		/// the device's answer as its Result.
		/// </summary>
		public int WriteAbstractParams()
		{
			CAbstractParams m = m_pAbstractParams;
			return Known(WriteCommandBlock(s_Map.m_AbstractParams, ref m.m_Result, m.m_ParNo, m.m_Value, m.m_ExtValue, m.m_Password, m.m_Exe),
				m_pOPCValuesCollection.m_pAbstractParams);
		}
	}
}
