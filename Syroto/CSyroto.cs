/*
 * Models one SK-321 device on top of the shared Modbus device base. It keeps three unmanaged
 * memory blocks: the register snapshot that the value calculations read, a second register area
 * that is zeroed alongside it, and a block for earlier archive info. OPC reads follow one path:
 * each public GetOpcValueByItem4… wrapper packs the item indices and one of
 * m_pOPCValuesCollection's arrays into a CCalcOpcValueParam. It then hands that to
 * GetOpcValueByItem with a matching calculation delegate, and the value is recomputed only when it
 * is stale. Writes to the manual-control fields go through PrepareAndControlWriteItem, which
 * range-checks the value, stores it in m_pManualManage and flags every manual-control OPC item for
 * recalculation.
 */
using System;
using System.Runtime.InteropServices;
using SpeconDevice;
using PeripheryModule;
using InSAT.OPC;
using Microsoft.VisualC;
using Globals;

namespace Syroto
{
	///<summary>
	/// Класс, описывающий устройство СК-321
	///</summary>
	public partial class CSyroto : CSpeconDeviceCommon //Дополнения к этому модулю находятся в других частичных классах
	{
		/// <summary>
		/// Default and fallback quality in this class for values that cannot be produced, such as
		/// when the device is disconnected or the item is unknown; it is built by casting a raw
		/// number to the enum.
		/// </summary>
		private const OpcQuality OpcQualityCommFailure = (OpcQuality)24;

		/// <summary>
		/// Allocated with 31116 bytes in the constructor, zeroed by ClearData and freed in
		/// Syroto_Dispose. The DeviceInfo calculation reads fixed byte offsets in it: a ushort at
		/// 0, version words at 2 and 4, order flags at 6 and 7, and null-terminated strings at 8
		/// and 24.
		/// </summary>
		public unsafe TAllModbusDataSlave_SK321* m_pAll = null;				// постоянно читаемые Modbus-регистры для Modbus-потока
		/// <summary>
		/// Same size and lifetime as m_pAll, and zeroed together with it in ClearData.
		/// </summary>
		public unsafe TAllModbusDataSlave_SK321* m_pAll4Write = null;			// временная область для Modbus-регистров для записи в Modbus-поток
		/// <summary>
		///  коллекция ОРС групп
		/// </summary>
		public COPCValuesCollection m_pOPCValuesCollection;
		/// <summary>
		///  менеджер архива
		/// </summary>
		public CArchiveManager m_pArchiveManager;
		/// <summary>
		///  структура для обмена(менеджер обмена в потоке)
		/// </summary>
		public unsafe TArchAllInfoModbus_SK321* m_pPrevArchInfo = null;
		public static int m_MaxInOutItemsCnt = 38;

		///<summary>
		/// Конструктор класса
		///</summary>
		///<param name="pIo">Свойства обмена c прибором</param>
		public unsafe CSyroto(Globals.CModbusManager.TIOParameters pIo) : base(pIo)
		{
			// Success stays false if anything below throws, so the finally block can undo the base
			// initialisation; on normal completion the object is left intact.
			var Success = false;
			try
			{
				//Менеджер ручного управления (не сохраняется в архиве) переменные корректируются при записи в ОРС значении из параметра Exe
				m_pManualManage = new CManualManage();

				m_pOPCValuesCollection = new COPCValuesCollection();
				// m_pManualManageValues refers to the same array object that ClearData and
				// PrepareAndControlWriteItem iterate, so flags set through either name are shared.
				m_pManualManageValues = m_pOPCValuesCollection.m_pManualManage;
				// AllocHGlobal does not zero memory, so both register blocks hold garbage until
				// ClearData(1) zeroes them a few lines later; ClearData does not touch the
				// 172-byte archive-info block.
				m_pAll = (TAllModbusDataSlave_SK321*)Marshal.AllocHGlobal(31116).ToPointer();
				m_pAll4Write = (TAllModbusDataSlave_SK321*)Marshal.AllocHGlobal(31116).ToPointer();
				m_pPrevArchInfo = (TArchAllInfoModbus_SK321*)Marshal.AllocHGlobal(172).ToPointer();
				m_pArchiveManager = new CArchiveManager();
				// Must come after all allocations and after the collection and archive manager
				// exist, because ClearData dereferences every one of them; the argument 1 also
				// clears the archive.
				ClearData(1);
				Success = true;
			}
			finally
			{
				if (!Success)
				{
					base.Dispose(true);
				}
			}
		}
		///<summary>
		/// Деструктор класса
		///</summary>
		private unsafe void Syroto_Dispose()
		{
			// Each pointer is set to null after it is freed, so a second call skips it instead of
			// freeing the same block twice.
			if (m_pAll != null)
			{
				Marshal.FreeHGlobal(new IntPtr(m_pAll)); m_pAll = null;
			}

			if (m_pAll4Write != null)
			{
				Marshal.FreeHGlobal(new IntPtr(m_pAll4Write)); m_pAll4Write = null;
			}

			if (m_pPrevArchInfo != null)
			{
				Marshal.FreeHGlobal(new IntPtr(m_pPrevArchInfo)); m_pPrevArchInfo = null;
			}
		}

		/// <summary>
		/// Заполнение области памяти нулями
		/// </summary>
		/// <param name="pMemory">Начало области памяти</param>
		/// <param name="size">Размер области в байтах</param>
		private static unsafe void FillZero(void* pMemory, int size)
		{
			// Writes one byte at a time; a size of 0 leaves the memory untouched.
			var p = (byte*)pMemory;
			for (var k = 0; k < size; k++)
			{
				p[k] = 0;
			}
		}

		///<summary>
		/// Очистка данных структуры CSyroto
		///<param name="ClearArchive">Если значение = 0, архивы не очищаются</param>
		/// </summary>
		public unsafe void ClearData(int ClearArchive)
		{
			m_IsCrcExtDevListGood = 0;
			m_IsCrcPhysMeansGood = 0;
			FillZero(m_pAll, 31116);
			FillZero(m_pAll4Write, 31116);
			m_pOPCValuesCollection.Clear();
			// Any nonzero argument clears the archive manager; 0 keeps the archived data while the
			// live data is reset.
			if (ClearArchive != 0)
			{
				m_pArchiveManager.Clear();
			}
			// After the collection is cleared, every manual-control item is flagged for update and
			// marked known, so its next GetOpcValueByItem call recomputes it from m_pManualManage.
			var i = 0;
			while (i < m_pOPCValuesCollection.m_pManualManage.Length)
			{
				m_pOPCValuesCollection.m_pManualManage[i].SetIsMustUpdate(1);
				m_pOPCValuesCollection.m_pManualManage[i].SetIsUnknown(0);
				i += 1;
			}
		}
		
		///<summary>
		///  Сопоставляет данные с именем ОРС-элемента и инициирует перезапись
		/// параметров ModBus-потока
		///</summary>
		///<param name="bigSourceName">Тип блока ОРС-элементов</param>
		///<param name="write_value">Записываемое значение</param>
		///<param name="iType">Номер элемента внутри блока ОРС-элементов</param>
		///<param name="ItemNumber">Номер сегмента ОРС-элемента</param>
		///<param name="pKind">Имя элемента в котором произошел сбой при попытке записи</param>
		///<returns>Успешно ли пройдена операция записи(не 0/0)</returns>
		public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
		{
			// The result is 0 when the write is rejected, -1 when it is accepted, and 1 when EXE
			// is accepted. For example, MECH_TYPE = 5 is stored and returns -1, while MECH_TYPE =
			// 16 returns 0 and is logged.
			int @bool = 0;
			// A disconnected device rejects every write before any field changes, and this path
			// returns without writing the rejection log message.
			if (m_pIoParameters.m_IsConnected.m_Value == 0)
			{
				return 0;
			}

			short i = 0;
			// Only MANUAL_MANAGE is handled; any other source name leaves @bool at 0, so the write
			// is rejected and logged.
			switch (bigSourceName)
			{
				case BIG_SOURCE_NAME.MANUAL_MANAGE:
					switch ((MANUAL_MANAGE_TYPE)iType)
					{
						case MANUAL_MANAGE_TYPE.MECH_TYPE:
							// Convert.ToUInt32 throws on negative, fractional-overflow or
							// non-numeric input, so such values raise an exception instead of
							// reaching the range check.
							var mechType = Convert.ToUInt32(write_value);
							// Accepted mechanism types are 0 to 15.
							if (mechType < 16)
							{
								m_pManualManage.m_MechType = mechType;
								@bool = -1;
							}
							else
							{
								@bool = 0;
							}

							break;

						case MANUAL_MANAGE_TYPE.MECH_NO:
							m_pManualManage.m_MechNo = Convert.ToUInt32(write_value);
							@bool = -1;
							break;

						case MANUAL_MANAGE_TYPE.CMD:
							var cmd = Convert.ToUInt32(write_value);
							// Accepted commands are 0 to 6.
							if (cmd < 7)
							{
								m_pManualManage.m_Cmd = cmd;
								@bool = -1;
							}
							else
							{
								@bool = 0;
							}

							break;

						case MANUAL_MANAGE_TYPE.TOUT:
							// TOUT has no range check; any value convertible to float is stored.
							m_pManualManage.m_Tout = Convert.ToSingle(write_value);
							@bool = -1;
							break;

						case MANUAL_MANAGE_TYPE.EXE:
							m_pManualManage.m_Exe = Convert.ToUInt32(write_value);
							// EXE is the only case that returns 1 instead of -1, although both
							// count as success.
							@bool = 1;
							break;

						default:
							@bool = 0;
							break;
					}

					// After any accepted write, every manual-control item is flagged so that
					// readers see the new field values on their next request.
					if (@bool != 0)
					{
						i = 0;
						while (i < m_pOPCValuesCollection.m_pManualManage.Length)
						{
							m_pOPCValuesCollection.m_pManualManage[i].SetIsMustUpdate(1);
							m_pOPCValuesCollection.m_pManualManage[i].SetIsUnknown(0);
							i += 1;
						}
					}

					break;
			}

			if (@bool == 0)
			{
				CGlobals.AddLogMessage("Запрос на запись отклонен. Запись в устройство не производилась!",
					m_pIoParameters.m_pService);
			}

			return @bool;
		}

		/// <summary>
		/// Прочитать ОРС-значение в зависимости от параметров[архивное/текущее/менеджер ручного управления и.т.д]
		/// </summary>
		/// <param name="pFunction">функция подсчета нового ОРС-значения</param>
		/// <param name="pParam">Введенные параметры для работы [тип данных для работы в функции/номер сегмента в PLC/ОРС-имя элемента]</param>
		/// <returns>ОРС-значение</returns>
		public OpcValue GetOpcValueByItem(CCalcOpcValueParam pParam, CalcOpcValue pFunction)
		{
			// Only upper bounds are checked here; an out-of-range index returns an uncached uint 0
			// with quality 0. A negative index reaches the array access and throws
			// IndexOutOfRangeException.
			if (pParam.m_iType >= pParam.m_pOPCValueArray.Length)
			{
				return new OpcValue((uint)0, 0, DateTime.Now);
			}

			if (pParam.m_ItemNumber >= pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp.Length)
			{
				return new OpcValue((uint)0, 0, DateTime.Now);
			}

			// A change in connection state since this item was last computed forces recalculation,
			// so a connect or disconnect refreshes cached values.
			if (m_pIoParameters.m_IsConnected.m_Value !=
			    pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected)
			{
				pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 1;
			}

			// This is the cache rule: compute on first request or when flagged, otherwise return
			// the stored OpcValue, including its original timestamp.
			if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue == null) ||
			    (pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate != 0))
			{
				pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue =
					pFunction(pParam);
			}

			// Clears the flag and records the current connection state for the comparison on the
			// next call.
			pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 0;
			pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected =
				m_pIoParameters.m_IsConnected.m_Value;
			return pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue;
		}

		#region Поучения ОРС-значения и подсчет его для DeviceInfo 
		
			/// <summary>
			/// Получить ОРС-значение DeviceInfo
			/// </summary>
			/// <param name="iType">тип OPC-данных для работы в функции</param>
			/// <param name="ItemNumber">номер сегмента в PLC</param>
			/// <param name="pKind">OPC-имя элемента </param>
			/// <returns>ОРС-значение</returns>
			public OpcValue GetOpcValueByItem4DeviceInfo(int iType, int ItemNumber, string pKind)
			{
				// The parameter object ties the item indices to the DeviceInfo array, which
				// CalcOpcValueByItem4DeviceInfo checks by reference.
				CCalcOpcValueParam tempVar = new CCalcOpcValueParam();
				tempVar.m_iType = iType;
				tempVar.m_ItemNumber = ItemNumber;
				tempVar.m_pKind = pKind;
				tempVar.m_pOPCValueArray = m_pOPCValuesCollection.m_pDeviceInfo;
				CalcOpcValue tempVar2 = new CalcOpcValue(CalcOpcValueByItem4DeviceInfo);
				return GetOpcValueByItem(tempVar, tempVar2);
			}

			/// <summary>
			/// Подсчет ОРС-значения
			/// </summary>
			/// <param name="pParam">Входной параметр для работы в данной функции</param>
			/// <returns>Новое ОРС-значение для DeviceInfo</returns>
			public unsafe OpcValue CalcOpcValueByItem4DeviceInfo(CCalcOpcValueParam pParam)
			{
				object v = null;
				var valueQuality = OpcQuality.Bad;
				bool isDeviceInfoGood;
				string s = null;
				string s1 = null;
				string s2 = null;
				string s3 = null;
				string s4 = null;
				string s5 = null;
				var deviceInfoType = (DEVICE_INFO_TYPE)pParam.m_iType;
				v = 0;
				valueQuality = OpcQualityCommFailure;
				isDeviceInfoGood = true;
				if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pDeviceInfo)
				{
					CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения (элемент {0})",
						pParam.m_pKind), m_pIoParameters.m_pService);
				}

				// An unknown item or a disconnected device makes every case below return an empty
				// string with the fallback quality.
				if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) ||
				    (m_pIoParameters.m_IsConnected.m_Value == 0))
				{
					isDeviceInfoGood = false;
				}

				switch (deviceInfoType)
				{
					case DEVICE_INFO_TYPE.STR_DEVICE_TYPE:
						if (isDeviceInfoGood && pParam.m_ItemNumber >= 0)
						{
							// Reads a null-terminated string starting at byte 24 and passes it,
							// together with the ushort at offset 0, to GetStrDeviceName, which
							// produces the reported name.
							s = new string((sbyte*)m_pAll + 24);
							s = m_ModbusManager.GetStrDeviceName(*(ushort*)m_pAll, s);
							v = s;
							valueQuality = OpcQuality.Good;
						}
						else
						{
							v = "";
							valueQuality = OpcQualityCommFailure;
						}

						break;

					case DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION:
						if (isDeviceInfoGood && pParam.m_ItemNumber >= 0)
						{
							// The high byte is the major number and the low byte the minor one: a
							// word of 0x0203 gives "2.3".
							s1 =
								$"{((*(ushort*)((byte*)m_pAll + 2)) >> 8) & 255}.{(*(ushort*)((byte*)m_pAll + 2)) & 255}";
							v = s1;
							valueQuality = OpcQuality.Good;
						}
						else
						{
							v = "";
							valueQuality = OpcQualityCommFailure;
						}

						break;

					case DEVICE_INFO_TYPE.STR_HARDWARE_VERSION:
						if (isDeviceInfoGood && pParam.m_ItemNumber >= 0)
						{
							// Same split as the software version, applied to the word at byte 4.
							s2 = $"{((*(ushort*)((byte*)m_pAll + 4)) >> 8) & 255}.{(*(ushort*)((byte*)m_pAll + 4)) & 255}";
							v = s2;
							valueQuality = OpcQuality.Good;
						}
						else
						{
							v = "";
							valueQuality = OpcQualityCommFailure;
						}

						break;

					case DEVICE_INFO_TYPE.STR_BYTE_ORDER:
						if (isDeviceInfoGood && pParam.m_ItemNumber >= 0)
						{
							// A zero in byte 6 reports "big endian"; any other value reports
							// "little endian".
							s4 = (*(byte*)((byte*)m_pAll + 6)) == 0 ? "big endian" : "little endian";
							v = s4;
							valueQuality = OpcQuality.Good;
						}
						else
						{
							v = "";
							valueQuality = OpcQualityCommFailure;
						}

						break;

					case DEVICE_INFO_TYPE.STR_WORD_ORDER:
						if (isDeviceInfoGood && pParam.m_ItemNumber >= 0)
						{
							// Byte 7 is decoded with the same zero/non-zero rule as the byte
							// order.
							s3 = (*(byte*)((byte*)m_pAll + 7)) == 0 ? "big endian" : "little endian";
							v = s3;
							valueQuality = OpcQuality.Good;
						}
						else
						{
							v = "";
							valueQuality = OpcQualityCommFailure;
						}

						break;

					case DEVICE_INFO_TYPE.STR_RELEASE_DATE:
						if (isDeviceInfoGood && pParam.m_ItemNumber >= 0)
						{
							// new string(sbyte*) reads from byte 8 up to the first zero byte.
							s5 = new string((sbyte*)((byte*)m_pAll + 8));
							v = s5;
							valueQuality = OpcQuality.Good;
						}
						else
						{
							v = "";
							valueQuality = OpcQualityCommFailure;
						}

						break;

					// Unhandled types are logged and return an empty string with quality 0, not
					// the comm-failure quality.
					default:
						CGlobals.AddErrorLogMessage(
							string.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind),
							m_pIoParameters.m_pService);
						v = "";
						valueQuality = 0;
						break;
				}

				// The timestamp is the calculation time; since GetOpcValueByItem caches the
				// result, it stays the same until the item is recomputed.
				var dataTime = DateTime.Now;
				var resolt = new OpcValue(v, valueQuality, dataTime);
				return resolt;
			}

		#endregion

		#region Получения ОРС-значения и подсчет его для CurrentRecord

		/// <summary>
		/// получить ОРС-значение CurrentRecord
		/// </summary>
		/// <param name="iType">тип OPC-данных для работы в функции</param>
		/// <param name="ItemNumber">номер сегмента в PLC</param>
		/// <param name="pKind">OPC-имя элемента/param>
		/// <returns>ОРС-значение</returns>
		public OpcValue GetOpcValueByItem4CurrentRecord(int iType, int ItemNumber, string pKind)
		{
			CCalcOpcValueParam tempVar = new CCalcOpcValueParam();
			tempVar.m_iType = iType;
			tempVar.m_ItemNumber = ItemNumber;
			tempVar.m_pKind = pKind;
			tempVar.m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecord;
			CalcOpcValue tempVar2 = new CalcOpcValue(CalcOpcValueByItem4CurrentRecord);
			return GetOpcValueByItem(tempVar, tempVar2);
		}

		/// <summary>
		/// Подсчет ОРС-значения
		/// </summary>
		/// <param name="pParam">Входной параметр для работы в данной функции</param>
		/// <returns>ОРС-значение</returns>
		public OpcValue CalcOpcValueByItem4CurrentRecord(CCalcOpcValueParam pParam)
		{
			// Current-record items share the record calculation, with the source fixed to
			// CURRENT_RECORD.
			var resolt = CalcOpcValueByItem4Record(pParam, BIG_SOURCE_NAME.CURRENT_RECORD);
			return resolt;
		}	
		
		/// <summary>
		/// Подсчет ОРС-значения в архивной и в текущей записей
		/// </summary>
		/// <param name="pParam">Входной параметр для работы в данной функции/param>
		/// <param name="rec_type">Тип BIG_SOURCE_NAME.CURRENT_RECORD</param>
		/// <returns>Новое ОРС-значение для CurrentRecord</returns>
		public unsafe OpcValue CalcOpcValueByItem4Record(CCalcOpcValueParam pParam, BIG_SOURCE_NAME rec_type)
		{
			COPCValueArray[] pOpcValueArray = null;
			pOpcValueArray = null;
			bool isCurrRecordGood;
			OpcValue resolt;
			TModbusDataRecord_SK321* pRecord = null;

			// CURRENT_RECORD is the only accepted source; any other source is reported through
			// ThrowFunction and yields null.
			if (rec_type != BIG_SOURCE_NAME.CURRENT_RECORD)
			{
				CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения в CalcOpcValueByItem4Record (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
				return null;
			}
			pOpcValueArray = m_pOPCValuesCollection.m_pCurrentRecord;
			// The record read is whatever the archive manager currently exposes as its current
			// record.
			pRecord = m_pArchiveManager.m_pCurrentRecord;
			isCurrRecordGood = true;
			if (pParam.m_pOPCValueArray!=pOpcValueArray)
			{
				CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
			}
			// Uses the same rule as DeviceInfo: an unknown item or a lost connection marks the
			// record as not good, and CalcAndGetOpcValueByItem4Record receives that flag.
			if (pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown!=0 || m_pIoParameters.m_IsConnected.m_Value==0)
			{
				isCurrRecordGood = false;
			}
			resolt = CalcAndGetOpcValueByItem4Record(pParam, pRecord, isCurrRecordGood);
			return resolt;
		}

		#endregion

		#region Получения ОРС-значения и подсчет его для ManualManage

		/// <summary>
		/// Подсчет ОРС-значения
		/// </summary>
		/// <param name="pParam">Входной параметр для работы в данной функции RESULT/param>
		/// <returns>Новое ОРС-значение для ManualManage</returns>
		public OpcValue CalcOpcValueByItem4ManualManage(CCalcOpcValueParam pParam)
		{
			object v = null;
			var valueQuality = OpcQuality.Bad;
			var isManualManageInfoGood = true;
			var manualManageType = (MANUAL_MANAGE_TYPE)pParam.m_iType;
			v = 0;
			valueQuality = OpcQualityCommFailure;
			isManualManageInfoGood = true;
			if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pManualManage)
			{
				CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения (элемент {0})",
					pParam.m_pKind), m_pIoParameters.m_pService);
			}

			// Only the connection gates these values; the unknown flag is not consulted here, and
			// ClearData and accepted writes reset it to 0 anyway.
			if (m_pIoParameters.m_IsConnected.m_Value == 0)
			{
				isManualManageInfoGood = false;
			}

			switch (manualManageType)
			{
				// Connected with m_MechType = 5 yields 5 with Good quality; disconnected yields 0U
				// with the fallback quality. Each fallback keeps the field's type: uint, float for
				// TOUT, string for RESULT.
				case MANUAL_MANAGE_TYPE.MECH_TYPE:
					if (isManualManageInfoGood && pParam.m_ItemNumber >= 0)
					{
						v = m_pManualManage.m_MechType;
						valueQuality = OpcQuality.Good;
					}
					else
					{
						v = 0U;
						valueQuality = OpcQualityCommFailure;
					}

					break;

				case MANUAL_MANAGE_TYPE.MECH_NO:
					if (isManualManageInfoGood && pParam.m_ItemNumber >= 0)
					{
						v = m_pManualManage.m_MechNo;
						valueQuality = OpcQuality.Good;
					}
					else
					{
						v = 0U;
						valueQuality = OpcQualityCommFailure;
					}

					break;

				case MANUAL_MANAGE_TYPE.CMD:
					if (isManualManageInfoGood && pParam.m_ItemNumber >= 0)
					{
						v = m_pManualManage.m_Cmd;
						valueQuality = OpcQuality.Good;
					}
					else
					{
						v = 0U;
						valueQuality = OpcQualityCommFailure;
					}

					break;

				case MANUAL_MANAGE_TYPE.TOUT:
					if (isManualManageInfoGood && pParam.m_ItemNumber >= 0)
					{
						v = m_pManualManage.m_Tout;
						valueQuality = OpcQuality.Good;
					}
					else
					{
						v = 0F;
						valueQuality = OpcQualityCommFailure;
					}

					break;

				case MANUAL_MANAGE_TYPE.EXE:
					if (isManualManageInfoGood && pParam.m_ItemNumber >= 0)
					{
						v = m_pManualManage.m_Exe;
						valueQuality = OpcQuality.Good;
					}
					else
					{
						v = 0U;
						valueQuality = OpcQualityCommFailure;
					}

					break;

				// RESULT can only be read: PrepareAndControlWriteItem has no RESULT case, so a
				// write to it falls to the default branch and is rejected.
				case MANUAL_MANAGE_TYPE.RESULT:
					if (isManualManageInfoGood && pParam.m_ItemNumber >= 0)
					{
						v = m_pManualManage.m_Result;
						valueQuality = OpcQuality.Good;
					}
					else
					{
						v = "";
						valueQuality = OpcQualityCommFailure;
					}

					break;

				default:
					CGlobals.AddErrorLogMessage(
						string.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind),
						m_pIoParameters.m_pService);
					v = "";
					valueQuality = 0;
					break;
			}

			var dataTime = DateTime.Now;
			var resolt = new OpcValue(v, valueQuality, dataTime);
			return resolt;
		}		
		
		/// <summary>
		/// получить ОРС-значение ManualManage
		/// </summary>
		/// <param name="iType">тип OPC-данных для работы в функции</param>
		/// <param name="ItemNumber">номер сегмента в PLC</param>
		/// <param name="pKind">OPC-имя элемента</param>
		/// <returns>ОРС-значение</returns>
		public OpcValue GetOpcValueByItem4ManualManage(int iType, int ItemNumber, string pKind)
		{
			CCalcOpcValueParam tempVar = new CCalcOpcValueParam();
			tempVar.m_iType = iType;
			tempVar.m_ItemNumber = ItemNumber;
			tempVar.m_pKind = pKind;
			// Points the parameter at the manual-control array, which is the array that
			// PrepareAndControlWriteItem and ClearData flag for update.
			tempVar.m_pOPCValueArray = m_pOPCValuesCollection.m_pManualManage;
			CalcOpcValue tempVar2 = new CalcOpcValue(CalcOpcValueByItem4ManualManage);
			return GetOpcValueByItem(tempVar, tempVar2);
		}

		#endregion
		#region Копирование структур данных

		/// <summary>
		/// Скопировать временные структуры данных, взависимости от типа
		/// </summary>
		/// <param name="bigSourceName">Тип, блока ОРС-элементов</param>
		/// <returns>Возвращает 1 - если произведено успешное копирование, 0 - если ошибка</returns>
		public int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
		{
			int resolt;
			var copyResult = 0;
			resolt = copyResult;
			return resolt;
		}		
		#endregion // Копирование структур данных

		/// <summary>
		/// Освобождение ресурсов
		/// </summary>
		/// <param name="disposing">Освобождать ли управляемые ресурсы</param>
		protected override void Dispose(bool disposing)
		{
			// When disposing, the unmanaged blocks are freed first, and the finally block makes
			// sure base.Dispose(true) runs even if freeing throws. The false branch only calls
			// base.Dispose(false).
			if (disposing)
			{
				try
				{
					Syroto_Dispose();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
