using System;
using System.Runtime.InteropServices;
using Globals;
using InSAT.OPC;
using SpeconDevice;
using CCalcOpcValueParam = PeripheryModule.CCalcOpcValueParam;
using COPCValueArray = PeripheryModule.COPCValueArray;
using TChrono = Vkt8.TChrono;

/// <summary>
/// One record of the SK-601 RD (current or archived): the SK-601's record (1428 bytes, the same
/// groups in the same order) with the sizes its description generator writes, 1321 situation bits
/// in 43 parts and 9 transporters; numbers are 32-bit; bytes 924 on are spare.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 1428)]
public unsafe struct TModbusDataRecord_SK601_RD
{
	[FieldOffset(0)] public TChrono m_Chrono;
	[FieldOffset(8)] public fixed float m_AnalogParams[32];
	[FieldOffset(136)] public fixed uint m_AvarPredSit[43];
	[FieldOffset(308)] public uint m_SysSostNumber;
	[FieldOffset(312)] public fixed sbyte m_SysSostString[32];
	/// <summary>10 modules × 2 parts (36 bits used of each module's 64).</summary>
	[FieldOffset(344)] public fixed uint m_SostInputs[20];
	[FieldOffset(424)] public fixed uint m_SostOutputs[20];
	/// <summary>Cause of alarm, blocked protection, operator: 64 characters each.</summary>
	[FieldOffset(504)] public fixed sbyte m_Common[192];
	/// <summary>Fun 8, Noria 3, Transport 9, Valve 22, Clapper 11, SostReg 4 (RECORD SOST_FUN .. SOST_REG).</summary>
	[FieldOffset(696)] public fixed uint m_Sost[57];
}

namespace ObtaTro
{
	/// <summary>
	/// СПЕКОН СК-602 РД. Nothing states a memory of its own; it shares the SK-601's enums and
	/// commands, so it keeps the SK-601's image, banks, value groups, commands and writes
	/// (CJalvivia); only its record (TModbusDataRecord_SK601_RD) and so its current record's runs,
	/// two value groups and the record decoding are its own.
	/// </summary>
	public unsafe class CObtaTro : Jalvivia.CJalvivia
	{
		private static readonly int[] s_SostCnt = { 8, 3, 9, 22, 11, 4 };
		private static readonly TSpeconMap Sk601 = Jalvivia.CJalvivia.s_Map;

		public static new readonly TSpeconMap s_Map = new TSpeconMap
		{
			m_AllSize = Sk601.m_AllSize, m_Header = Sk601.m_Header, m_CheckSums = Sk601.m_CheckSums, m_ArchInfo = Sk601.m_ArchInfo,
			m_CurrentRecord = new int[] { 216, 1428, 8, 4, 76, 344, 4, 40, 696, 4, 57 },
			m_ExtDevices = Sk601.m_ExtDevices, m_PhysMeans = Sk601.m_PhysMeans, m_EventRecord = Sk601.m_EventRecord,
			m_RecordCnt = Sk601.m_RecordCnt, m_EventCnt = Sk601.m_EventCnt,
			m_ManualManage = Sk601.m_ManualManage, m_PuskStop = Sk601.m_PuskStop, m_AbstractParams = Sk601.m_AbstractParams
		};

		public CObtaTro(CModbusManager.TIOParameters pIo) : base(pIo)
		{
			m_pOPCValuesCollection.m_pCurrentRecord[(int)RECORD.AVAR_PRED_SIT] = new COPCValueArray(1321 + 43);
			m_pOPCValuesCollection.m_pCurrentRecord[(int)RECORD.SOST_TRANSPORT] = new COPCValueArray(9);
		}

		protected override TSpeconMap Map { get { return s_Map; } }

		public new OpcValue GetOpcValueByItem4CurrentRecord(int iType, int ItemNumber, string pKind)
		{
			CCalcOpcValueParam param = new CCalcOpcValueParam { m_iType = iType, m_ItemNumber = ItemNumber, m_pKind = pKind, m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecord };
			return GetOpcValueByItem(param, p => CalcAndGetOpcValueByItem4Record(p, (TModbusDataRecord_SK601_RD*)m_pArchiveManager.m_pCurrentRecord,
				p.m_pOPCValueArray[p.m_iType].m_pOPCValueWithProp[p.m_ItemNumber].m_IsUnknown == 0 && m_pIoParameters.m_IsConnected.m_Value != 0));
		}

		protected override unsafe OpcValue CalcOpcValueByItem4ArchiveRecord(CCalcOpcValueParam param, byte* pRecord)
		{
			return CalcAndGetOpcValueByItem4Record(param, (TModbusDataRecord_SK601_RD*)pRecord, true);
		}

		/// <summary>
		/// The value of item m_ItemNumber of group m_iType (RECORD) in a record, as CJalvivia's
		/// over the SK-601's record; the groups after COMMON lie back to back in m_Sost.
		/// </summary>
		public OpcValue CalcAndGetOpcValueByItem4Record(CCalcOpcValueParam pParam, TModbusDataRecord_SK601_RD* pRecord, bool allowConvert)
		{
			int n = pParam.m_ItemNumber;
			int module = 2 * (n / m_MaxInOutItemsCnt);
			object value;
			switch ((RECORD)pParam.m_iType)
			{
				case RECORD.WORK_CHRONO: value = ChronoToDateTime(&pRecord->m_Chrono); break;
				case RECORD.ANALOG_VALUES: value = pRecord->m_AnalogParams[n]; break;
				case RECORD.AVAR_PRED_SIT: value = BitOrPart(pRecord->m_AvarPredSit, n, 1321); break;
				case RECORD.SYS_SOST: value = (n == 0) ? (object)Text(pRecord->m_SysSostString, 32) : pRecord->m_SysSostNumber; break;
				case RECORD.SOST_INPUTS: value = BitOrPart(pRecord->m_SostInputs + module, n % m_MaxInOutItemsCnt, 36); break;
				case RECORD.SOST_OUTPUTS: value = BitOrPart(pRecord->m_SostOutputs + module, n % m_MaxInOutItemsCnt, 36); break;
				case RECORD.COMMON: value = Text(pRecord->m_Common + 64 * n, 64); break;
				default:
					if (pParam.m_iType < (int)RECORD.SOST_FUN || pParam.m_iType >= (int)RECORD.SIZE)
					{
						CGlobals.AddErrorLogMessage(String.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
						return new OpcValue("", OpcQuality.BAD, DateTime.Now);
					}
					for (int g = (int)RECORD.SOST_FUN; g < pParam.m_iType; g++)
						n += s_SostCnt[g - (int)RECORD.SOST_FUN];
					value = pRecord->m_Sost[n];
					break;
			}
			return RecordValue(value, allowConvert);
		}
	}
}
