using System;
using System.Collections;
using System.Windows.Forms;
using InSAT.OPC;
using InSAT.MasterOpc.Common;
using Torleria.OPC.Generation8.Common;
using Globals;
using InSAT.WinApi;

#if PERIPHERYMODULE
using PeripheryModule;
#endif

#if CSPEACONDEVICE
using SpeconDevice;
#endif

#if CSPEACONDEVICE_SK224
using SpeconDeviceSk224;
#endif

#if CSPEACONDEVICE_SK244_BKZ
using DalneTec_BKZ;
#endif

#if CSPEACONDEVICE_SK244
using DalneTec;
#endif

#if CSPEACONDEVICE_SK264
using GarbeRio;
#endif

#if CSPEACONDEVICE_SK124
using MelleTro;
#endif

#if CSPEACONDEVICE_SK360
using SpeconDeviceSk360;
#endif

#if CSPEACONDEVICE_SK290
using SpeconDeviecSk290;
#endif

#if CSPEACONDEVICE_SK295
using SpeconDeviceSk295;
#endif

#if CSPEACONDEVICE_SK296
using VelmeVik;
#endif

#if CSPEACONDEVICE_SK411
using TalleRex;
#endif

#if CSPEACONDEVICE_SK601
using JalviVia;
#endif

#if CSPEACONDEVICE_SK601_RD
using ObtaTro;
#endif

#if CSPEACONDEVICE_SK321
using SyroTo;
#endif

#if CSPEACONDEVICE_SK321_RTP
using SyroTo_Rtp;
#endif

namespace Torleria.OPC.Generation8.Specon.Sk321
{
	//
	//======================================================================
	//======================================================================
	// class Generation8_Sk321_Device
	//======================================================================
	//======================================================================
	//
	internal class Generation8_Sk321_Device : Generation8_Specon_Device
	{
		private const int E_FAIL = (int)OPCError.E_FAIL;
		private const int BigSourceCount = 9;

		public Syroto.CSyroto _Sk321;
		int _SuccessConnectCnt;

		public UInt64 _need_read_hda_cmd_immediatelly_cnt;
		public UInt64 _hda_cmd_cnt;
		public UInt64 _HDACommandsInUse;
		public UInt64 _subscribed_da_cnt;
		

		public ItemAttributesSk321Array _attributesArrayAll_Current = new ItemAttributesSk321Array();
		public ItemAttributesSK321Command[] _ItemAttributesSK321Command_Current = new ItemAttributesSK321Command[9];
		//Массивы описаний переменных архива для команд чтения
		public ItemAttributesSk321Array _attributesArrayAll_Archive = new ItemAttributesSk321Array();
		public ItemAttributesSK321Command[] _ItemAttributesSK321Command_Archive = new ItemAttributesSK321Command[9];
		//Массив команд для чтения архива
		public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[9];

		private int _ExecuteDaEnabled = 1;
		private int _ExecuteHdaEnabled = 1;
		private int _ReadSubscribeEnabled = 1;

		//
		//======================================================================
		// CONSTRUCTOR ~
		//======================================================================
		//
		public Generation8_Sk321_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
			: base(options, driver, callback, Services, DriverType)
		{
			_SuccessConnectCnt = 0;

			_StrDeviceTypeName = "СПЕКОН СК-321";

			for (int i = 0; i < _ItemAttributesSK321Command_Current.Length; ++i)
			{
				_ItemAttributesSK321Command_Current[i] = new ItemAttributesSK321Command();
			}

			for (int i = 0; i < _ItemAttributesSK321Command_Archive.Length; ++i)
			{
				_ItemAttributesSK321Command_Archive[i] = new ItemAttributesSK321Command();
			}

			for (int i = 0; i < _cmd_array_hda.Length; ++i)
			{
				_cmd_array_hda[i] = new ClientCommandArray();
			}
			
			InitSpeconDriver();
		}
		//
		//======================================================================
		// DESTRUCTOR ~
		//======================================================================
		//
		~Generation8_Sk321_Device()
		{
		}


		//
		//======================================================================
		// OVERRIDE FOR MAIN THREAD
		//======================================================================
		//
		// 1
		//
		public override int GetConnect()
		{
			_io.m_NetNum = (byte)_NetAddress;
			_io.m_ProtocolType = _ProtocolType;
			_io.m_ModbusType = _ModbusType;

			AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));

			_LastReadArchInfoTime = new DateTime(0);

			_need_read_hda_cmd_immediatelly_cnt = 0;
			_hda_cmd_cnt = 0;
			_HDACommandsInUse = 0;

			_OnChangeCnt = 0;
			_PrevOnChangeCnt = 0xFFFFFFFF;

			_HDACommandChangeCnt = 0;
			_PrevHDACommandChangeCnt = 0xFFFFFFFF;

			_ChildrenCnt = 0;
			_PrevChildrenCnt = 0xFFFFFFFF;

			_Sk321.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);

			if (ReadVersionInfo() == 0) {
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			if (ReadCheckSumms_RAM() == 0) {
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			if (ReadExtDevices_FLASH() == 0) {
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			if (ReadPhysMeans_FLASH() == 0) {
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}
			
			if (ReadArchiveInfo_RAM(1) == 0) {
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			_Sk321.CopyAllData();

			_connectionStatus.m_Value = 1;
			_Status = Status.WORK;
			_deviceConnected.Set();
			_ConnectedTime = DateTime.Now;
			_SuccessConnectCnt++;

			AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));

			return 1;
		}

		//
		// 3 - recall
		//
		public override int WorkLoop()
		{
			if (_Status != Status.WORK) {
				return 1;
			}

			UInt64 HDACommandChangeCnt = _HDACommandChangeCnt;
			UInt64 on_change_cnt = _OnChangeCnt;
			UInt64 children_cnt = _ChildrenCnt;

			if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
			{
				lock (_attributesArrayAll_Current)
				{
					SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK321Command_Current, 1);
				}
			}

			if (_ChildrenCnt != _PrevChildrenCnt)
			{
				lock (_attributesArrayAll_Archive)
				{
					SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK321Command_Archive, 0);
				}
			}

			if (HDACommandChangeCnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
			{
				SortHDAItems();
			}

			_PrevOnChangeCnt = on_change_cnt;
			_PrevChildrenCnt = children_cnt;
			_PrevHDACommandChangeCnt = HDACommandChangeCnt;

			//Чтение меняющихся переменных
			if (_ExecuteDaEnabled > 0) { 
				Execute_DA_ClientCommand();
			}

			//Обработка команды ClientCommand для чтения конфигурации HDA с работающего устройства
			if (_ExecuteHdaEnabled > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
			{
				Execute_HDA_ClientCommand();
			}

			//Обновление подписки длительных параметров
			if (_ReadSubscribeEnabled > 0 && _subscribed_da_cnt > 0)
			{
				ReadSubscribeValues();
			}

			return 1;
		}

		//
		//----------------------------- OVERRIDE BASIC FUNCTIONS ---------------------------------------
		//

		public override OpcValue GetOpcValueByItem(DriverItem item)
		{
			if (item == null) {
				throw new UserException("Недопустимое значение параметра!", _Services);
			}

			ItemAttributesSk321 iAttr = null;

			OpcValue GetOpcValueByItem_Val = GetOpcValueByItem4Connection(item);
			if (GetOpcValueByItem_Val != null)
			{
				return GetOpcValueByItem_Val;
			}
			iAttr = (ItemAttributesSk321)item._iAttr;
			if (iAttr == null)
			{
				throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);
			}


			switch (iAttr._bigSourceName)
			{
				case Syroto.BIG_SOURCE_NAME.DEVICE_INFO:
					return GetOpcValueByItem4DeviceInfo(iAttr);

				case Syroto.BIG_SOURCE_NAME.MANUAL_MANAGE:
					return GetOpcValueByItem4ManualManage(iAttr);

				case Syroto.BIG_SOURCE_NAME.CURRENT_RECORD:
				case Syroto.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case Syroto.BIG_SOURCE_NAME.REGISTER_RECORD:
				case Syroto.BIG_SOURCE_NAME.NS_ARCH_RECORD:
					return GetOpcValueByItem4Record(iAttr);

				case Syroto.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
					return GetOpcValueByItem4ChangeBdRecord(iAttr);

				case Syroto.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
					return GetOpcValueByItem4AdminEventRecord(iAttr);

				default:
					return null;
			}
		}



		//
		//======================================================================
		// Свои функции
		//======================================================================
		//
		public void InitSpeconDriver()
		{
			_io = new CModbusManager.TIOParameters();
			_io.m_RxBinBuf = _inBuffer;
			_io.m_RxBinLen = _nBytesRead;
			_io.m_TxBinBuf = _outBuffer;
			_io.m_TxBinLen = _poketLength;
			_io.m_IsConnected = _connectionStatus;
			_io.m_NetNum = (byte)_NetAddress;
			_io.m_ProtocolType = CModbusManager.TProtocolType.MODBUS_ASCII;
			_io.m_ModbusType = _ModbusType;
			_io.m_pService = _Services;
			_io.m_pSendQueryTo = new CModbusManager.SendQueryTo(TransmitBuffer);
			_Sk321 = new Syroto.CSyroto(_io);
		}

		public int ReadVersionInfo()
		{
			AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk321.ReadVersionInfo(); 
		}
		public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk321 iAttr)
		{
			return _Sk321.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);  
		}

		public int ReReadDataGroupByType(Syroto.BIG_SOURCE_NAME type)
		{
			Syroto.BIG_SOURCE_NAME tp = type;
			int RetVal = 1;
			switch (tp)
			{
				case Syroto.BIG_SOURCE_NAME.CONNECTION_PARAMS:
					RetVal = 1;
					break;
				case Syroto.BIG_SOURCE_NAME.MANUAL_MANAGE:
					RetVal = 1;
					break;
				case Syroto.BIG_SOURCE_NAME.DEVICE_INFO:
					RetVal = ReadVersionInfo();
					break;
				case Syroto.BIG_SOURCE_NAME.CURRENT_RECORD:
					RetVal = ReadCurrentRecordClassicModbus();
					break;
				default:
					_Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
					break;
			}

			return RetVal;
		}
		public  int  ReadSubscribeValues()
		{
			int i = 0;

			if (_Status != Status.WORK) {
				return 1;
			}

			for (i = 0; i < BigSourceCount; ++i)
			{
				if (_ItemAttributesSK321Command_Current[i]._MinInterval != TimeSpan.Zero && 
					_ItemAttributesSK321Command_Current[i]._AttributesArray.GetCount() > 0 )
				{
					TimeSpan rd_tm = DateTime.Now - _ItemAttributesSK321Command_Current[i]._LastTime;

					if ( rd_tm >=  _ItemAttributesSK321Command_Current[i]._MinInterval)
					{
						Syroto.BIG_SOURCE_NAME type = (Syroto.BIG_SOURCE_NAME)i;
						int RetVal = 1;

						switch (type)
						{
							case Syroto.BIG_SOURCE_NAME.CURRENT_RECORD:
								RetVal = ReReadDataGroupByType(type);
								break;
							default:
								break;
						}

						//По подписке: если произошла ошибка, то помечаем, что связи с прибором нет
						if (RetVal == 0)
						{
							_connectionStatus.m_Value = 0;
							_Status = Status.SKIP;
							return 1;
						}
						_ItemAttributesSK321Command_Current[i]._LastTime = DateTime.Now;

					}
				}
			}
			return 1;
		}

		public int Execute_DA_ClientCommand()
		{
			int RetVal = 1;
			int i = 0;
			int j = 0;
			int k = 0;

			if (_Status != Status.WORK) {
				return 1;
			}

			for (i = 0; i < BigSourceCount; ++i)
			{
				ClientCommandArray cmd_array_read = new ClientCommandArray();
				ClientCommandArray cmd_array_write = new ClientCommandArray();
				ItemAttributesSk321Array attrArrayAll = new ItemAttributesSk321Array();

				for (j = 0; j < _ItemAttributesSK321Command_Current[i]._AttributesArray.GetCount(); ++j)
				{
					//Отбираем те переменные, по которым нужно выполнить запись данных
					//Отбираем те переменные, по которым нужно выполнить чтение данных
					ItemAttributesSk321 iattr = _ItemAttributesSK321Command_Current[i]._AttributesArray.GetAt(j);

					lock (iattr._DriverItem._clienCmd)
					{

						//Циклический опрос выполняется всегда
						for (k = 0; k < iattr._DriverItem._clienCmd.GetCount(); ++k)
						{
							//Обрабатываем только те команды, которые еще не готовы
							ClientCommand cmd = iattr._DriverItem._clienCmd.GetAt(k);
							if (cmd._is_ready) continue;

							switch (cmd._type)
							{
								case ClientCommand.TType.Advise:
									break;
								case ClientCommand.TType.HistoryRead:
									break;
								case ClientCommand.TType.DirectWrite:
									cmd_array_write.Add(cmd); attrArrayAll.Add(iattr);
									break;
								case ClientCommand.TType.DirectRead:
									cmd_array_read.Add(cmd);
									break;
								default:
									throw new UserException(string.Format("Generation8_Sk321_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
							}
						}
					}

				}

				//Здесь выполняются команды записи
				if (cmd_array_write.GetCount() > 0)
				{
					int write_ok_cnt = 0;
					//Сначала проверим и подготовим данные для записи
					for (j = 0; j < cmd_array_write.GetCount(); ++j)
					{
						ClientCommand cmd = cmd_array_write.GetAt(j);
						int write_result = PrepareAndControlWriteItem(attrArrayAll.GetAt(j), cmd._writing_value);
						switch (write_result)
						{
							case -1:
								cmd_array_write.GetAt(j)._result_code = 0;
								cmd_array_write.GetAt(j)._is_ready = true;
								break;
							//Входные данные неверные или запись в буфер не выполнена
							case 0:
								cmd_array_write.GetAt(j)._result_code = E_FAIL;
								cmd_array_write.GetAt(j)._is_ready = true;
								break;
							//Все хорошо, буфер заполнен
							case 1:
								++write_ok_cnt;
								break;
							default:
								break;
						}
					}

					//Попытка записать все готовые команды
					//Предпологаем, что тупо можно записать целый кадр записи
					if (write_ok_cnt > 0)
					{
						int result_code_to_write = 0;
						RetVal = 1;
						RetVal = WriteDataGroupByType((Syroto.BIG_SOURCE_NAME)i);

						if (RetVal > 0)
						{
							RetVal = ReReadDataGroupByType((Syroto.BIG_SOURCE_NAME)i);
							CopyStructsByType((Syroto.BIG_SOURCE_NAME)i);
						}

						result_code_to_write = (RetVal > 0) ? 0 : E_FAIL;
						
						//Просто ставим ответ и ставим команду в оперативке
						for (j = 0; j < cmd_array_write.GetCount(); ++j)
						{
							ClientCommand cmd = cmd_array_write.GetAt(j);
							if (cmd._is_ready == false)
							{
								cmd_array_write.GetAt(j)._result_code = result_code_to_write;
								cmd_array_write.GetAt(j)._is_ready = true;
							}
						}
					}
				}


				//Здесь выполняются команды чтения
				if (cmd_array_read.GetCount() > 0)
				{
					int result_code;
					//Попытка прочитать
					RetVal = 1;
					Syroto.BIG_SOURCE_NAME type = (Syroto.BIG_SOURCE_NAME)i;

					RetVal = ReReadDataGroupByType(type);
					result_code = (RetVal > 0) ? 0 : E_FAIL;

					//Просто ставим ответ и ставим команду в оперативке
					for (j = 0; j < cmd_array_read.GetCount(); ++j)
					{
						ClientCommand cmd = cmd_array_read.GetAt(j);

						cmd_array_read.GetAt(j)._result_code = result_code;
						cmd_array_read.GetAt(j)._is_ready = true;
					}
				}
			}

			return 1;
		}

		public int PrepareAndControlWriteItem(ItemAttributesSk321 iAttr, object write_value)
		{
			return _Sk321.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}
		public int WriteDataGroupByType(Syroto.BIG_SOURCE_NAME type)
		{
			int RetVal = 0;
			Syroto.BIG_SOURCE_NAME tp = type;
			if (tp == Syroto.BIG_SOURCE_NAME.MANUAL_MANAGE)
			{
				RetVal = WriteManualManage();
			}
			else
			{
				_Services.Logger.AddMessage("Недопустимый тип группы для записи!");
				return 0;
			}

			return RetVal;
		}

		public int CopyStructsByType(Syroto.BIG_SOURCE_NAME type)
		{
			return _Sk321.CopyStructsByType(type);
		}

		//
		//----------------------------- OVERRIDE COMMON FUNCTIONS ---------------------------------------
		//
		public override ItemAttributes SetItemAttributese(DriverItem item)
		{
			if (item == null) {
				throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);
			}

			KindOfItem kindofitem = GetKindOfItem(item._options);
			if (kindofitem == 0) {
				throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
			}
			if (kindofitem == KindOfItem.GROUP) {
				throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
			}

			if (kindofitem == KindOfItem.ITEM) {

				// Parse for current structure
				return ParseItemAttributes(item);

			}

			throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
		}

		public ItemAttributesSk321 ParseItemAttributes(DriverItem item)
		{
			string Kind = item._options.Kind;
			ItemAttributesSk321 IAttr = new ItemAttributesSk321(item);
			//
			// reset subscribing period
			IAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

			switch (Kind)
			{
				case "Connection":
					IProperty prop = item._options.Properties.Find("NetAddress");
					if (prop == null) {
						new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
					}
					else {
						_NetAddress = (int)prop.Value;
					}
						
					IAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
					IAttr._bigSourceName = Syroto.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					IAttr._ItemType = 0;
					break;
				case "ModemConnected":
					IAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
					IAttr._bigSourceName = Syroto.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					IAttr._ItemType = 1;
					break;
				case "Ready4Disconnect":
					IAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
					IAttr._bigSourceName = Syroto.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					IAttr._ItemType = 1;
					break;
				case "CanDisconnect":
					IAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
					IAttr._bigSourceName = Syroto.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					IAttr._ItemType = 3;
					break;					
				default:
					if (Kind.StartsWith("DriverItem___"))
					{
						Kind = Kind.Replace("DriverItem___", "");
					}
					else if (Kind.StartsWith("Group___"))
					{
						Kind = Kind.Replace("Group___", "");
					}
					else
					{
						throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);
					}
					//Общая информация об устройстве 
					if ( Kind.StartsWith("AllVariables.DeviceInfo."))
					{
						Kind = Kind.Replace("AllVariables.DeviceInfo.", "");
						ParseDeviceInfo(item, IAttr, Kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
					}
					//Ручное управление
					else if (Kind.StartsWith("AllVariables.ManualManage."))
					{
						Kind = Kind.Replace("AllVariables.ManualManage.", "");
						ParseManualManage(item, IAttr, Kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
					}
					//Записи
					else if (Kind.StartsWith("AllVariables.Record."))
					{
						SpeconDevice.ARCHIVE_TYPE ArchT;
						Syroto.BIG_SOURCE_NAME RecType;

						Kind = Kind.Replace("AllVariables.Record.", "");

						//Текущая запись
						if (Kind.StartsWith("Current."))
						{
							ArchT = SpeconDevice.ARCHIVE_TYPE.Bounds;
							RecType = Syroto.BIG_SOURCE_NAME.CURRENT_RECORD;
							Kind = Kind.Replace("Current.", "");
						}

						//Архив последних циклических значений
						else if (Kind.StartsWith("ArchiveCurrent."))
						{
							ArchT = SpeconDevice.ARCHIVE_TYPE.Chrono;
							RecType = Syroto.BIG_SOURCE_NAME.ARCHIVE_RECORD;
							Kind = Kind.Replace("ArchiveCurrent.", "");
						}

						//Архив записей регистраций
						else if (Kind.StartsWith("ArchiveRegister."))
						{
							ArchT = SpeconDevice.ARCHIVE_TYPE.Chrono;
							RecType = Syroto.BIG_SOURCE_NAME.REGISTER_RECORD;
							Kind = Kind.Replace("ArchiveRegister.", "");
						}

						//Архив смен базы данных
						else if (Kind.StartsWith("ArchiveChangeBD."))
						{
							ArchT = SpeconDevice.ARCHIVE_TYPE.Chrono;
							RecType = Syroto.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
							Kind = Kind.Replace("ArchiveChangeBD.", "");
						}

						//Архив событий администратора
						else if (Kind.StartsWith("ArchiveAdminEvent."))
						{
							ArchT = SpeconDevice.ARCHIVE_TYPE.Chrono;
							RecType = Syroto.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
							Kind = Kind.Replace("ArchiveAdminEvent.", "");
						}

						//Архив НС
						else if (Kind.StartsWith("ArchiveNs."))
						{
							ArchT = SpeconDevice.ARCHIVE_TYPE.Chrono;
							RecType = Syroto.BIG_SOURCE_NAME.NS_ARCH_RECORD;
							Kind = Kind.Replace("ArchiveNs.", "");
							int KindLen = Kind.IndexOf(".");
							if (KindLen == -1)
							{
								throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
							}
							string FileNumStr = Kind.Substring(0, KindLen);
							Kind = Kind.Remove(0, KindLen + 1);
							IAttr._ArchNsFileNum = int.Parse(FileNumStr) - 1;
						}
						else
						{
							throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
						}

						switch (RecType)
						{
							case Syroto.BIG_SOURCE_NAME.CURRENT_RECORD:
							case Syroto.BIG_SOURCE_NAME.ARCHIVE_RECORD:
							case Syroto.BIG_SOURCE_NAME.REGISTER_RECORD:
							case Syroto.BIG_SOURCE_NAME.NS_ARCH_RECORD:
								ParseRecord(item, IAttr, Kind, ArchT, RecType);
								break;
							case Syroto.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
								ParseChangeBdRecord(item, IAttr, Kind, ArchT, RecType);
								break;
							case Syroto.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
								ParseAdminEventRecord(item, IAttr, Kind, ArchT, RecType);
								break;
							default:
								throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
						}
					}
					else
					{
						throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
					}

					break;
			}

			//
			// Add IAttr
			if (IAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
			{
				_attributesArrayAll_Archive.Add(IAttr);
			}
			else
			{
				_attributesArrayAll_Current.Add(IAttr);
			}

			_all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();

			return IAttr;
		}


		//
		//--------------------------------------- OVERRIDED ITEM ACCESS FUNCTIONS ------------------------------------------
		//
		public override int Read(DriverItem item)
		{
			ItemAttributesSk321 IAttr = (ItemAttributesSk321)item._iAttr;

			if (IAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
			{
				//Переменные архива, прочтутся в главном потоке
				return 0;
			}

			return 1;
		}

		public int Write(DriverItem item, object value)
		{
			ItemAttributesSk321 IAttr = (ItemAttributesSk321)item._iAttr;

			if (IAttr._WriteEnable == false)
			{
				return 0;
			}

			return 1;
		}

		public void ParseDeviceInfo(DriverItem item, ItemAttributesSk321 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
		{
			Syroto.BIG_SOURCE_NAME RecType = Syroto.BIG_SOURCE_NAME.DEVICE_INFO;
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;

			//Через канал связи мы можем передавать интервал подписки
			//по идее можно передавать для любой переменной собственный период подписки, но пока этого нет
			IProperty retval = item._options.Properties.Find("Interval");
			if (retval != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)retval.Value;
			}


			iAttr._ItemNumber = 0;
			switch (kind)
			{
					//Информация об устройстве
				case "DeviceType":
					iAttr._ItemType = 0;
					break;

				case "SoftwareVersion":
					iAttr._ItemType = 1;
					break;

				case "HardwareVersion":
					iAttr._ItemType = 2;
					break;

				case "ByteOrder":
					iAttr._ItemType = 3;
					break;

				case "WordOrder":
					iAttr._ItemType = 4;
					break;

				case "ReleaseDate":
					iAttr._ItemType = 5;
					break;

				default:
					iAttr._ItemType = 0;
					break;
			}

		}

		//Сортировка массива IAttr в массиве соответствующих групп опроса PeriodGroup 
		public void SortItemAttributesByCommand(ItemAttributesSk321Array arrayAll, ItemAttributesSK321Command[] ItemAttributesSK321Command, int CheckSubscribePeriod)
		{
			int i = 0;

			for (i = 0; i < BigSourceCount; ++i)
			{
				ItemAttributesSK321Command[i].Clear();
			}

			//Здесь нужно отсортировать элементы и заполнить PeriodGroup
			if (CheckSubscribePeriod > 0)
			{
				_subscribed_da_cnt = 0;
			}
			for (i = 0; i < arrayAll.GetCount(); ++i)
			{
				ItemAttributesSk321 iAttr = arrayAll.GetAt(i);
				if ((int)iAttr._bigSourceName == BigSourceCount)
				{
					continue;
				}

				ItemAttributesSK321Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);

				//Если галочка отмечена, то определить минимальный интервал подписки
				if (CheckSubscribePeriod > 0)
				{
					if (iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
					{
						++_subscribed_da_cnt;

						if (ItemAttributesSK321Command[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero || 
							iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK321Command[(int)iAttr._bigSourceName]._MinInterval)
						{
							ItemAttributesSK321Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
						}
					}
				}
			}
		}

		public override void CheckBeforeModemConnect()
		{
			if (_DevCommSettings.Count < 1)
			{
				throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
			}

			DeviceCommSettings pSet = (DeviceCommSettings)_DevCommSettings[0];

			if (pSet._ConnectType == "Модемное")
			{

				//Здесь нужно проверить наличие переменных для обслуживания модема
				string[] str_kind;
				string[] str_kind_err;
				int i = 0;
				bool found = false;
				var kind_names = new string[3];
				kind_names[0] = "ModemConnected";
				kind_names[1] = "Ready4Disconnect";
				kind_names[2] = "CanDisconnect";
				str_kind = kind_names;
				var kind_err_names = new string[3];
				kind_err_names[0] = "Соединение с объектом установлено";
				kind_err_names[1] = "Готовность разорвать соединение";
				kind_err_names[2] = "Команда разорвать соединение";
				str_kind_err = kind_err_names;

				for (i = 0; i < 3; ++i)
				{
					found = false;
					for (int j = 0; j < _attributesArrayAll_Current.GetCount(); ++j)
					{
						if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == str_kind[i])
						{
							found = true;
							break;
						}
					}
					if (found == false)
					{
						throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", str_kind_err[i]), _Services);
					}
				}
			}
		}

		public int ReadCurrentRecordClassicModbus()
		{
			AddLogString(string.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk321.ReadCurrentRecordClassicModbus(); 
		}
		public void ParseRecord(DriverItem item, ItemAttributesSk321 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, Syroto.BIG_SOURCE_NAME RecType)
		{
			int recordKind = 0;
			int i = 0;

			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			switch (RecType)
			{
				case Syroto.BIG_SOURCE_NAME.CURRENT_RECORD:
						iAttr._IsArchiveItem = 0;
					break;

				case Syroto.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case Syroto.BIG_SOURCE_NAME.REGISTER_RECORD:
				case Syroto.BIG_SOURCE_NAME.NS_ARCH_RECORD:
						iAttr._IsArchiveItem = 1;
					break;
			}


			//Через канал связи мы можем передавать интервал подписки
			//по идее можно передавать для любой переменной собственный период подписки, но пока этого нет
			IProperty retval = item._options.Properties.Find("Interval");
			if (retval != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)retval.Value;
			}

			if (kind.StartsWith("Chrono."))
			{
				kind = kind.Replace("Chrono.", "");
				recordKind = 0;
				iAttr._ItemType = recordKind;
				iAttr._ItemNumber = int.Parse(kind) - 1; //номер считаем с нуля
			}

			else if (kind.StartsWith("AnalogParams."))
			{
				kind = kind.Replace("AnalogParams.", "");
				recordKind = 1;
				iAttr._ItemType = recordKind;

				iAttr._ItemNumber = int.Parse(kind) - 1;
			}

			else if (kind.StartsWith("AvarPredSit."))
			{ 
				kind = kind.Replace("AvarPredSit.", "");
				recordKind = 2;
				iAttr._ItemType = recordKind;
				iAttr._ItemNumber = 0;
				if (kind.StartsWith("BitArray_"))
				{
					kind = kind.Replace("BitArray_", "");
				}
				iAttr._ItemNumber += int.Parse(kind) - 1;
			}

			else if (kind.StartsWith("SysSost."))
			{
				kind = kind.Replace("SysSost.", "");
				recordKind = 3;
				iAttr._ItemType = recordKind;
				switch (kind)
				{
					case "String":
						iAttr._ItemNumber = 0;
						break;

					case "Number":
						iAttr._ItemNumber = 1;
						break;

					default:
						break;
				}
			}
			else if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
			{
				int tmp_index = -1;
				int InputsNum = 0;
				int ItemNum = 0;
				if (kind.StartsWith("SostInputs."))
				{
					kind = kind.Replace("SostInputs.", "");
					recordKind = 4;
					iAttr._ItemType = recordKind;
				}
				else
				{
					kind = kind.Replace("SostOutputs.", "");
					recordKind = 5;
					iAttr._ItemType = recordKind;
				}

				tmp_index = kind.IndexOf(".");
				if (tmp_index == -1)
				{
					throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
				}
				string Kind1 = kind.Substring(0, tmp_index);
				string Kind2 = kind.Substring(tmp_index + 1);
				if (Kind2.StartsWith("BitArray_"))
				{
					Kind2 = Kind2.Replace("BitArray_", "");
				}

				InputsNum = int.Parse(Kind1) - 1;
				ItemNum = int.Parse(Kind2) - 1;

				iAttr._ItemNumber = InputsNum * Syroto.CSyroto.m_MaxInOutItemsCnt + ItemNum;

			}
			else if (kind.StartsWith("Common."))
			{
				kind = kind.Replace("Common.", "");
				recordKind = 6;
				iAttr._ItemType = recordKind;
				switch (kind)
				{
					case "CauseOfAvar":
						iAttr._ItemNumber = 0;
						break;

					case "BlockedZno":
						iAttr._ItemNumber = 1;
						break;

					case "CurrentOper":
						iAttr._ItemNumber = 2;
						break;

					default:
						break;
				}
			}
			else if (kind.StartsWith("SostReg."))
			{ 
				kind = kind.Replace("SostReg.", "");
				recordKind = 7;
				iAttr._ItemType = recordKind;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}

			else if (kind.StartsWith("Valve."))
			{
				kind = kind.Replace("Valve.", "");
				recordKind = 8;
				iAttr._ItemType = recordKind;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}

			else if (kind.StartsWith("Fun."))
			{
				kind = kind.Replace("Fun.", "");
				recordKind = 9;
				iAttr._ItemType = recordKind;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}

			else if (kind.StartsWith("Clapper."))
			{
				kind = kind.Replace("Clapper.", "");
				recordKind = 10;
				iAttr._ItemType = recordKind;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}

			else if (kind.StartsWith("NasosSost."))
			{
				kind = kind.Replace("NasosSost.", "");
				recordKind = 11;
				iAttr._ItemType = recordKind;
				i = kind.IndexOf(".");
				iAttr._ItemNumber = int.Parse(kind.Substring(0, i)) - 1;
				kind = kind.Remove(0, i + 1);
				switch (kind)
				{
					case "ToutResurs":
					case "ToutAvarNasos":
					case "Purpose":
					case "SostZadw":
					case "SostZadwAfter":
						break;
					default:
						throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
				}
			}
			else if (kind.StartsWith("NasosGrSost."))
			{ 
				kind = kind.Replace("NasosGrSost.", "");
				recordKind = 12;
				iAttr._ItemType = recordKind;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}
			else
			{
				throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
			}

		}

		public OpcValue GetOpcValueByItem4Record(ItemAttributesSk321 iAttr)
		{
			switch (iAttr._bigSourceName)
			{
				case Syroto.BIG_SOURCE_NAME.CURRENT_RECORD:
					return _Sk321.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind); 
				case Syroto.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case Syroto.BIG_SOURCE_NAME.REGISTER_RECORD:
				case Syroto.BIG_SOURCE_NAME.NS_ARCH_RECORD:
					return new OpcValue("Use OPC HDA server", OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
				default:
					break;
			}

			return new OpcValue(0, OpcQuality.BAD, DateTime.Now);

		}

		public int ReadCheckSumms_RAM()
		{
			AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk321.ReadCheckSumms_RAM(); 
		}

		public int ReadExtDevices_FLASH()
		{
			AddLogString(string.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk321.ReadExtDevices_FLASH(); 
		}
		public int ReadPhysMeans_FLASH()
		{
			AddLogString(string.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk321.ReadPhysMeans_FLASH(); 
		}

		public int Execute_HDA_ClientCommand()
		{
			if (_Status != Status.WORK) {
				return 1;
			}

			if (_hda_cmd_cnt == 0) {
				return 1;
			}

			int i = 0;
			int j = 0;
			//Читаем информацию об архиве сразу при необходимости и раз в 30 секунд в остальных случаях

			if ( _need_read_hda_cmd_immediatelly_cnt > 0 || 
				_LastReadArchInfoTime == new DateTime(0) || 
				( _need_read_hda_cmd_immediatelly_cnt == 0 && DateTime.Now - _LastReadArchInfoTime > (new TimeSpan(0, 0, 30)) )
				) {
				if (ReadArchiveInfo_RAM(1) == 0) {
					_connectionStatus.m_Value = 0;
					_Status = Status.SKIP;
					return 0;
				}
			} else {
				return 1;
			}


			SpeconDevice.THDAParams params_to_read = new SpeconDevice.THDAParams();
			params_to_read.m_IsMustRead = 0;
			params_to_read.m_IsMustUpdate = 0;
			params_to_read.m_ArchType = (ushort)0;
			params_to_read.m_FileNo = 0;
			params_to_read.m_RecNo = 0;


			for (i = 0;i<BigSourceCount;++i)
			{
				for (j = 0; j < _cmd_array_hda[i].GetCount(); ++j)
				{
					ClientCommand cmd = _cmd_array_hda[i].GetAt(j);
					// The step runs under the command's lock, which the timer thread holds while it answers it.
					lock (cmd)
					{
					SpeconDevice.THDAParams my_params = GetItemRequiredOperation(cmd);
					if (my_params.m_IsMustUpdate != 0)
						UpdateHDAItemClientCmdValue(cmd, my_params);
					if (my_params.m_IsMustRead != 0 && params_to_read.m_IsMustRead == 0) params_to_read = my_params;
					}
				}
			}

			if (params_to_read.m_IsMustRead != 0) {

				if (ReadArchiveRecordClassicModbus(params_to_read) < 1)  return 0;
			}

			return 1;
		}

		private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
		{
			byte IsAdvising = 0;

			ItemAttributesSk321 iAttr = (ItemAttributesSk321)cmd._iAttr;
			SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
			hda_params.m_IsMustRead = 0;
			hda_params.m_IsMustUpdate = 0;
			hda_params.m_pOPCValues = new ArrayList();
			hda_params.m_StartTime = cmd._startTime;
			hda_params.m_EndTime = cmd._endTime;
			hda_params.m_ArchType = (ushort)iAttr._bigSourceName; 
			hda_params.m_FileNo = 0xFFFF;
			hda_params.m_RecNo = 0;
			hda_params.m_iType = iAttr._ItemType;
			hda_params.m_ItemNumber = iAttr._ItemNumber;
			hda_params.m_pKind = iAttr._DriverItem._options.Kind;
			hda_params.m_IsAdvise = (byte)((cmd._type == ClientCommand.TType.Advise) ? 1 : 0);
			hda_params.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
			hda_params.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
			hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
			hda_params.m_LastHDATime = cmd._LastHDATime;

			switch (iAttr._bigSourceName)
			{
				case Syroto.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case Syroto.BIG_SOURCE_NAME.REGISTER_RECORD:
				case Syroto.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
				case Syroto.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
					hda_params.m_FileNo = 0;
					break;
				case Syroto.BIG_SOURCE_NAME.NS_ARCH_RECORD:
					hda_params.m_FileNo = (ushort)iAttr._ArchNsFileNum;
					break;
				default:
					hda_params.m_IsMustRead = 0;
					hda_params.m_IsMustUpdate = 0;
					return hda_params;
			}
			IsAdvising = hda_params.m_IsAdvisingNow;
			_Sk321.GetItemRequiredOperation(hda_params);
			cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
			cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
			cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
			cmd._LastHDATime = hda_params.m_LastHDATime;

			if (IsAdvising != hda_params.m_IsAdvisingNow)
			{ 
				++_HDACommandChangeCnt;
			}

			return hda_params;
		}

		private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
		{
			int LastUpdateValCnt = hda_params.m_pOPCValues.Count;

			for (int i = 0;i<hda_params.m_pOPCValues.Count;++i)
			{
				OpcValue value = (OpcValue)hda_params.m_pOPCValues[i];
				cmd._OPC_HDA_Values.Add(new OpcValue(value.Value, value.Quality, value.Time));
			}
			hda_params.m_pOPCValues.Clear();
			if (LastUpdateValCnt > 0 || (LastUpdateValCnt == 0 && cmd._LastUpdateValCnt == -1))
			{
				cmd._is_ready = true;
			}

			cmd._LastUpdateValCnt = LastUpdateValCnt;
		}


		public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
		{
			AddLogString(string.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			int retval = _Sk321.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
			_LastReadArchInfoTime = DateTime.Now;
			return retval;
		}
		public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
		{
			AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
			return _Sk321.ReadArchiveRecordClassicModbus(hda_params); 
		}
		public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk321 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, Syroto.BIG_SOURCE_NAME RecType)
		{
			Syroto.CHANGE_BD_RECORD kind_int;
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			//Через канал связи мы можем передавать интервал подписки
			//по идее можно передавать для любой переменной собственный период подписки, но пока этого нет
			IProperty retval = item._options.Properties.Find("Interval");
			if (retval != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)retval.Value;
			}

			if (kind == "Text")
			{
				kind_int = Syroto.CHANGE_BD_RECORD.TEXT;
			}
			else
			{
				throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
			}

			iAttr._ItemType = (int)kind_int;
			iAttr._ItemNumber = 0;
		}
		public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk321 iAttr)
		{
			Syroto.CHANGE_BD_RECORD kind_int = (Syroto.CHANGE_BD_RECORD)iAttr._ItemType;
			switch (kind_int)
			{
				case Syroto.CHANGE_BD_RECORD.TEXT:
					return new OpcValue("Use OPC HDA server", OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
				default:
					break;
			}
			return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
		}

		public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk321 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, Syroto.BIG_SOURCE_NAME RecType)
		{
			Syroto.ADMIN_RECORD kind_int;
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			//Через канал связи мы можем передавать интервал подписки
			//по идее можно передавать для любой переменной собственный период подписки, но пока этого нет
			IProperty retval = item._options.Properties.Find("Interval");
			if (retval != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)retval.Value;
			}

			if (kind == "Text")
			{
				kind_int = Syroto.ADMIN_RECORD.TEXT;
			}
			else
			{
				throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
			}

			iAttr._ItemType = (int)kind_int;
			iAttr._ItemNumber = 0;
		}
		public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk321 iAttr)
		{
			Syroto.ADMIN_RECORD kind_int = (Syroto.ADMIN_RECORD)iAttr._ItemType;
			switch (kind_int)
			{
				case Syroto.ADMIN_RECORD.TEXT:
					return new OpcValue("Use OPC HDA server", OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
				default:
					break;

			}
			return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
		}

		public void SortHDAItems()
		{
			int i = 0;
			int j = 0;
			int k = 0;

			UInt64 HDACommandsInUse = 0;
			
			_need_read_hda_cmd_immediatelly_cnt = 0;
			_hda_cmd_cnt = 0;

			//Здесь нужно отсортировать элементы ClientCommandArray
			for (i = 0; i < BigSourceCount; ++i)
			{
				_cmd_array_hda[i].Clear();

				for (j = 0; j < _ItemAttributesSK321Command_Archive[i]._AttributesArray.GetCount(); ++j)
				{
					ItemAttributesSk321 attr = _ItemAttributesSK321Command_Archive[i]._AttributesArray.GetAt(j);
					lock (attr._DriverItem._clienCmd)
					{
						for (k = 0; k < attr._DriverItem._clienCmd.GetCount(); ++k)
						{
							ClientCommand cmd = attr._DriverItem._clienCmd.GetAt(k);
							if (cmd._is_ready) continue;
							switch (cmd._type)
							{
								case ClientCommand.TType.DirectWrite:
									break;
								case ClientCommand.TType.DirectRead:
									break;
								case ClientCommand.TType.Advise:
								case ClientCommand.TType.HistoryRead:
									if (cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1)
									{
										++_need_read_hda_cmd_immediatelly_cnt;
									}
									if (cmd._IsHDAMandatoryFinished == 0)
									{
										++HDACommandsInUse;
									}
									_cmd_array_hda[i].Add(cmd);
									++_hda_cmd_cnt;
									break;
								default:
									throw new UserException(string.Format("Generation8_Sk321_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
							}
						}
					}
				}
			}

			_HDACommandsInUse = HDACommandsInUse;
		}

		public override int CheckReady4Disconnect()
		{
			if (_HDACommandsInUse != 0)
			{
				return 0;
			}
			return 1;
		}

		public override void RemoveChildByDevice(IDriverElement element)
		{
			// удаление из массива элементов текущего pData, pAttr
			int i = 0;
			for (i = 0; i < _attributesArrayAll_Current.GetCount(); ++i)
			{
				ItemAttributesSk321 pA = _attributesArrayAll_Current.GetAt(i);
				if ((object)pA._DriverItem == (object)element)
				{
					_attributesArrayAll_Current.Remove(pA);
					i = -1;
					break;
				}
			}

			if (i >= 0)
			{
				for (i = 0; i < _attributesArrayAll_Archive.GetCount(); ++i)
				{
					ItemAttributesSk321 pA = _attributesArrayAll_Archive.GetAt(i);
					if ((object)pA._DriverItem == (object)element)
					{
						_attributesArrayAll_Archive.Remove(pA);

						i = -1;
						break;
					}
				}
			}
		}


		public void ParseManualManage(DriverItem item, ItemAttributesSk321 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
		{
			Syroto.BIG_SOURCE_NAME RecType = Syroto.BIG_SOURCE_NAME.MANUAL_MANAGE;
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;

			//Через канал связи мы можем передавать интервал подписки
			//по идее можно передавать для любой переменной собственный период подписки, но пока этого нет
			IProperty retval = item._options.Properties.Find("Interval");
			if (retval != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)retval.Value;
			}


			iAttr._ItemNumber = 0;
			switch (kind)
			{
				case "MechType":
					iAttr._ItemType = 0;
					break;

				case "MechNo":
					iAttr._ItemType = 1;
					break;

				case "Cmd":
					iAttr._ItemType = 2;
					break;

				case "Tout":
					iAttr._ItemType = 3;
					break;

				case "Exe":
					iAttr._ItemType = 4;
					break;

				case "Result":
					iAttr._ItemType = 5;
					break;

				default:
					iAttr._ItemType = 0;
					break;
			}
		}
		public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk321 iAttr){
			return _Sk321.GetOpcValueByItem4ManualManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind); 
		}

		public int WriteManualManage()
		{
			return _Sk321.WriteManualManage(); 
		}
}//Class Generation8_Sk321_Device ***end***
}
