/*
 * Drives one controller through an ObtaTro.CObtaTro helper (_Sk601) that is built over a Modbus
 * I/O parameter block. Items are parsed from their Kind strings into attributes that hold a group
 * (BIG_SOURCE_NAME), an item type and an item number. They are filed into a current list or an
 * archive (Chrono) list. GetConnect runs a fixed chain of device reads and switches the status to
 * WORK. WorkLoop then regroups items when change counters move, serves direct read and write
 * commands, serves history (HDA) commands and refreshes subscribed groups. A failed device read in
 * the connect chain, in a subscription refresh or in the archive catalog read sets the connection
 * status to 0 and the status to SKIP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InSAT.OPC;
using InSAT.MasterOpc.Common;

using Torleria.OPC.Generation8.Common;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk601_RD
{
	internal class Generation8_Sk601_RD_Device : Generation8_Specon_Device
	{
		/// <summary>
		/// Created by InitSpeconDriver over _io. All device reads, writes, staged write values and
		/// value lookups go through it, so it must exist before GetConnect or WorkLoop runs.
		/// </summary>
		public ObtaTro.CObtaTro _Sk601;
		
		/// <summary>
		/// Flat list of every item whose archive type is not Chrono. ParseItemAttributes adds to
		/// it, RemoveChildByDevice removes from it, and WorkLoop regroups it into
		/// _ItemAttributesSk601_RD_Command_Current while holding a lock on this list.
		/// </summary>
		public ItemAttributesSk601_RD_Array _attributesArrayAll_Current = new ItemAttributesSk601_RD_Array();
		/// <summary>
		/// Per-group buckets indexed by (int)BIG_SOURCE_NAME. Every loop runs up to
		/// BIG_SOURCE_NAME.SIZE, so SIZE must not exceed the array length of 11.
		/// </summary>
		public ItemAttributesSk601_RD_Command[] _ItemAttributesSk601_RD_Command_Current = new ItemAttributesSk601_RD_Command[11];
		/// <summary>
		/// Flat list of Chrono (archive) items. WorkLoop groups it into
		/// _ItemAttributesSk601_RD_Command_Archive, and SortHDAItems reads that grouping.
		/// </summary>
		public ItemAttributesSk601_RD_Array _attributesArrayAll_Archive = new ItemAttributesSk601_RD_Array();
		public ItemAttributesSk601_RD_Command[] _ItemAttributesSk601_RD_Command_Archive = new ItemAttributesSk601_RD_Command[11];
		
		/// <summary>
		/// Zero only until the first successful GetConnect. It decides the flag passed to
		/// ClearData.
		/// </summary>
		private int _SuccessConnectCnt;
		/// <summary>
		/// Recounted by SortHDAItems: pending history commands whose mandatory part is unfinished
		/// or that are advising now. While it is nonzero, every HDA pass rereads the archive
		/// catalog instead of waiting 30 seconds.
		/// </summary>
		public ulong _need_read_hda_cmd_immediatelly_cnt;

		/// <summary>
		/// Pending Advise/HistoryRead commands collected by the last SortHDAItems. WorkLoop skips
		/// the HDA stage when it is zero.
		/// </summary>
		public ulong _hda_cmd_cnt;
		/// <summary>
		/// Pending history commands whose mandatory part is not finished. CheckReady4Disconnect
		/// refuses while it is nonzero.
		/// </summary>
		public ulong _HDACommandsInUse;
		/// <summary>
		/// History commands bucketed by group, rebuilt from scratch by each SortHDAItems.
		/// </summary>
		public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[11];

		/// <summary>
		/// Items that have a nonzero subscribe period, recounted only when the current list is
		/// regrouped. ReadSubscribeValues runs only when this is above zero.
		/// </summary>
		public ulong _subscribed_da_cnt;

		/// <summary>
		/// Stage switches for WorkLoop: any value above zero enables direct commands, history
		/// commands and subscription reads in turn.
		/// </summary>
		private int _is_enable_dac = 1;
		private int _is_enable_hda = 1;
		private int _is_enable_subscribe_values = 1;
		
		///////////////////////////////////////////////////////////////////////////
		//Инициализируем конкретную модель	
		public Generation8_Sk601_RD_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
			: base(options, driver, callback, Services, DriverType)
		{
			_SuccessConnectCnt = 0;
			
			_StrDeviceTypeName = "СПЕКОН СК-602 РД";
			// Every bucket and command array slot is created here because later code calls Clear,
			// Add and GetCount on them without null checks.
			for (int i = 0; i < _ItemAttributesSk601_RD_Command_Current.Length; i++)
			{
				_ItemAttributesSk601_RD_Command_Current[i] = new ItemAttributesSk601_RD_Command();
			}
			for (int i = 0; i < _ItemAttributesSk601_RD_Command_Archive.Length; i++)
			{
				_ItemAttributesSk601_RD_Command_Archive[i] = new ItemAttributesSk601_RD_Command();
			}
			for (int i = 0; i < _cmd_array_hda.Length; i++)
			{
				_cmd_array_hda[i] = new ClientCommandArray();
			}
			// _Sk601 stays null until this call.
			InitSpeconDriver();
		}
		
		///////////////////////////////////////////////////////////////////////////
		//! Деструктор
		~Generation8_Sk601_RD_Device()
		{
		}
		
		///////////////////////////////////////////////////////////////////////////
		//! Подключение к прибору
		//! Возвращает: 0 - если подключение не выполнено
		public override int GetConnect()
		{
			int bCssOk;
			
			//Выставляем требуемые парметры в коммуникационном модуле
			_io.m_NetNum = (byte)_NetAddress;
			_io.m_ProtocolType = _ProtocolType;
			_io.m_ModbusType = _ModbusType;
			
			AddLogString(String.Format("Попытка связи с прибором...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));
			
			// A zero time means the archive catalog has never been read, which makes the next
			// Execute_HDA_ClientCommand reread it at once.
			_LastReadArchInfoTime = new DateTime(0);

			_need_read_hda_cmd_immediatelly_cnt = 0;

			_hda_cmd_cnt = 0;
			_HDACommandsInUse = 0;

			_OnChangeCnt = 0;
			// The Prev counters start at 4294967295 while the live counters start at 0. The first
			// WorkLoop therefore sees a difference and rebuilds every grouping.
			_PrevOnChangeCnt = 4294967295; //init value
			_HDACommandChangeCnt = 0;
			_PrevHDACommandChangeCnt = 4294967295; //init value

			_ChildrenCnt = 0;
			_PrevChildrenCnt = 4294967295; //init value

			// Passes 1 only before the first successful connect and 0 on every reconnect.
			_Sk601.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);

			// The reads run in a fixed order: version, checksums, external devices, physical
			// channels, archive catalog. The first one returning 0 ends the connect with status 0
			// and SKIP, and the later reads are not attempted.
			bCssOk = ReadVersionInfo();
			if (bCssOk == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			bCssOk = ReadCheckSumms_RAM();
			if (bCssOk == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			bCssOk = ReadExtDevices_FLASH();
			if (bCssOk == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			bCssOk = ReadPhysMeans_FLASH();
			if (bCssOk == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			bCssOk = ReadArchiveInfo_RAM(1);
			if (bCssOk == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			// Reached only when all five reads succeeded.
			_Sk601.CopyAllData();
			
			_connectionStatus.m_Value = 1;			
			_Status = Status.WORK;
			_deviceConnected.Set();
			
			_ConnectedTime = DateTime.Now;
			// From here on, reconnects pass 0 to ClearData.
			_SuccessConnectCnt++;
			
			AddLogString(String.Format("Переход в рабочий режим опроса...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));
			
			return 1;
		}

		///////////////////////////////////////////////////////////////////////////
		//! Выполняется во время работы драйвера
		public override int WorkLoop()
		{
			// Returns 1 even when idle, so the caller gets no signal from the return value about
			// the status.
			if (_Status != Status.WORK)
			{
				return 1;
			}

			//Делаем упорядочивание только при изменении состава переменной объекта.
			//Полагаем, что это происходит только при создании/удалении группы переменных объекта.
			
			ulong cur_hda_cmd_change_cnt = _HDACommandChangeCnt;
			ulong on_change_cnt = _OnChangeCnt;
			ulong children_cnt = _ChildrenCnt;
			
			// Current items are regrouped on either counter change, with the subscription recount
			// enabled (flag 1). Archive items are regrouped only when the children count changes,
			// and without that recount (flag 0).
			if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
			{
				lock (_attributesArrayAll_Current)
				{
					SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSk601_RD_Command_Current, 1);
				}
			}

			if (_ChildrenCnt != _PrevChildrenCnt)
			{
				lock (_attributesArrayAll_Archive)
				{
					SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSk601_RD_Command_Archive, 0);
				}
			}

			// Runs after the archive regrouping because SortHDAItems reads the archive buckets
			// built just above.
			if (cur_hda_cmd_change_cnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
			{
				SortHDAItems();
			}
			
			// The Prev counters take the snapshots from the top of the pass, not the live values.
			// An increment made later in this pass, for example by GetItemRequiredOperation during
			// Execute_HDA_ClientCommand, still differs on the next pass and triggers another
			// SortHDAItems.
			_PrevOnChangeCnt = on_change_cnt;
			_PrevChildrenCnt = children_cnt;
			_PrevHDACommandChangeCnt = cur_hda_cmd_change_cnt;

			if (_is_enable_dac > 0)
			{
				Execute_DA_ClientCommand();
			}

			// History is served only when archive items exist and the last SortHDAItems found
			// pending history commands.
			if (_is_enable_hda > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
			{
				Execute_HDA_ClientCommand();
			}

			if (_is_enable_subscribe_values > 0 && _subscribed_da_cnt > 0)
			{
				ReadSubscribeValues();
			}

			return 1;
		}

		///////////////////////////////////////////////////////////////////////////
		//! Возвращает OpcValue for client
		public override OpcValue GetOpcValueByItem(DriverItem item)
		{
			if (item == null)
			{
				throw new UserException("Недопустимое значение параметра!", _Services);
			}
			
			ItemAttributesSk601_RD iAttr = null;
			// Connection-type items are answered by the base helper; a non-null result ends the
			// lookup.
			OpcValue opcValue = GetOpcValueByItem4Connection(item);
			if (opcValue != null)
			{
				return opcValue;
			}

			// The cast requires the attributes to be ItemAttributesSk601_RD; any other attribute
			// type throws InvalidCastException here.
			iAttr = (ItemAttributesSk601_RD)item._iAttr;
			if (iAttr == null)
			{
				throw new UserException(String.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);
			}
			
			// Dispatches on the item's group. Any group not listed, including SIZE, yields null.
			switch (iAttr._bigSourceName)
			{
				case ObtaTro.BIG_SOURCE_NAME.DEVICE_INFO:
					return GetOpcValueByItem4DeviceInfo(iAttr);

				case ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE:
					return GetOpcValueByItem4ManualManage(iAttr);

				case ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
					return GetOpcValueByItem4PuskOstanovManage(iAttr);

				case ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS:
					return GetOpcValueByItem4AbstractParams(iAttr);

				case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
				case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD:
				case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
					return GetOpcValueByItem4Record(iAttr);

				case ObtaTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
					return GetOpcValueByItem4ChangeBdRecord(iAttr);

				case ObtaTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
					return GetOpcValueByItem4AdminEventRecord(iAttr);

				default:
					return null;
			}
		}

		//Init of the specific driver model
		public void InitSpeconDriver()
		{
			// _io is given the device's receive and transmit buffers and lengths, the
			// connection-status holder and the TransmitBuffer delegate, and _Sk601 is built on top
			// of it.
			_io = new Globals.CModbusManager.TIOParameters();
			_io.m_RxBinBuf = _inBuffer;
			_io.m_RxBinLen = _nBytesRead;
			_io.m_TxBinBuf = _outBuffer;
			_io.m_TxBinLen = _poketLength;
			_io.m_IsConnected = _connectionStatus;
			_io.m_NetNum = (byte)_NetAddress;
			// Protocol starts as MODBUS_RTU; GetConnect replaces it with _ProtocolType.
			_io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;   //default  
			_io.m_ModbusType = _ModbusType;
			_io.m_pService = _Services;
			_io.m_pSendQueryTo = new Globals.CModbusManager.SendQueryTo(TransmitBuffer);

			_Sk601 = new ObtaTro.CObtaTro(_io);
		}

		public int ReadVersionInfo()
		{
			AddLogString(String.Format("Чтение информации об устройстве...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));
			
			return _Sk601.ReadVersionInfo();
		}

		public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk601_RD iAttr)
		{
			return _Sk601.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}

		public int ReReadDataGroupByType(ObtaTro.BIG_SOURCE_NAME type)
		{
			// Group 0, manual, pusk-stop and abstract-parameter groups report 1 without any device
			// exchange. Device info rereads the version and the current record rereads the record.
			// Any other group logs a message but still returns 1, because res keeps its initial
			// value.
			int res = 1;
			switch (type)
			{
				case 0:
					res = 1;
					break;
				case ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE:
					res = 1;
					break;
				case ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
					res = 1;
					break;
				case ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS:
					res = 1;
					break;
				case ObtaTro.BIG_SOURCE_NAME.DEVICE_INFO:
					res = ReadVersionInfo();
					break;
				case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
					res = ReadCurrentRecordClassicModbus();
					break;
				default:
					_Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
					break;
			}
			return res;
		}

		public int ReadSubscribeValues()
		{
			if (_Status != Status.WORK)
			{
				return 1;
			}

			// For each group with a nonzero minimum interval and at least one item, the time since
			// _LastTime is compared with that interval. For example, with a 5 s interval a group
			// last read 3 s ago is skipped and one read 6 s ago is due.
			for (int i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE;  i++)
			{
				if (_ItemAttributesSk601_RD_Command_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesSk601_RD_Command_Current[i]._AttributesArray.GetCount() > 0)
				{
					TimeSpan diff = TimeSpan.FromTicks(DateTime.Now.Ticks - _ItemAttributesSk601_RD_Command_Current[i]._LastTime.Ticks);

					if (diff >= _ItemAttributesSk601_RD_Command_Current[i]._MinInterval)
					{
						int read_res = 1;
						ObtaTro.BIG_SOURCE_NAME name = (ObtaTro.BIG_SOURCE_NAME)i;
						// Only CURRENT_RECORD triggers a device read. Other due groups keep
						// read_res at 1 and just get _LastTime refreshed.
						switch (name)
						{
							case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
								read_res = ReReadDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
								break;
							default:
								break;
						}
						if (read_res != 0)
						{
							_ItemAttributesSk601_RD_Command_Current[i]._LastTime = DateTime.Now;
						}
						else
						{
							// A failed read drops the connection to SKIP and stops the loop, so
							// later groups are not read this pass. It still returns 1.
							_connectionStatus.m_Value = 0;
							_Status = Status.SKIP;
							return 1;
						}
					}
				}
			}

			return 1;
		}

		public int Execute_DA_ClientCommand()
		{
			int ok = 1;
			int i = 0;
			int j = 0;
			int cmd_index = 0;

			if (_Status != Status.WORK)
			{
				return 1;
			}

			// Each group is handled independently. Pending commands are collected from every
			// item's command list under a lock on that list, then writes are done before reads.
			for (i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE; i++)
			{
				//Формируем массивы для чтения параметров (через инд. устройство) и записи параметров (через инд. устройство)
				ClientCommandArray cmd_array = new ClientCommandArray();
				ClientCommandArray cmd_array_write = new ClientCommandArray();
				// Parallel to cmd_array_write: index k in both refers to the same command and its
				// item, so they must always be added together.
				ItemAttributesSk601_RD_Array attrArray_write = new ItemAttributesSk601_RD_Array();

				for (j = 0; j < _ItemAttributesSk601_RD_Command_Current[i]._AttributesArray.GetCount(); j++)
				{
					ItemAttributesSk601_RD iAttr = _ItemAttributesSk601_RD_Command_Current[i]._AttributesArray.GetAt(j);

					lock (iAttr._DriverItem._clienCmd)
					{
						for (cmd_index = 0; cmd_index < iAttr._DriverItem._clienCmd.GetCount(); cmd_index++)
						{
							ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(cmd_index);
							if (cmd._is_ready == false)
							{
								switch (cmd._type)
								{
									// Advise and HistoryRead commands are left for SortHDAItems
									// and Execute_HDA_ClientCommand. Any unknown command type
									// throws.
									case ClientCommand.TType.Advise:
										break;
									case ClientCommand.TType.HistoryRead:
										break;
									case ClientCommand.TType.DirectWrite:
										cmd_array_write.Add(cmd);
										attrArray_write.Add(iAttr);
										break;
									case ClientCommand.TType.DirectRead:
										cmd_array.Add(cmd);
										break;
									default:
										throw new UserException(String.Format("Generation8_Sk601_Device: Execute_DA_ClientCommand (1): {0}", this._options.Kind),
											this._device._Services);
								}
							}
						}
					}
				}

				if (cmd_array_write.GetCount() > 0)
				{
					int cmd_write_index = 0;
					int pw_cmd_res = 0;
					int prepared_cmd_cnt = 0;
					for (cmd_write_index = 0; cmd_write_index < cmd_array_write.GetCount(); cmd_write_index++)
					{
						ClientCommand cmd = cmd_array_write.GetAt(cmd_write_index);
						// Results from PrepareAndControlWriteItem mean: -1 is finished with
						// success (0), 0 is finished with E_FAIL, and 1 is staged for one group
						// write. Any other value leaves the command unready, and it receives the
						// group result only if some other command in the group was staged.
						pw_cmd_res = PrepareAndControlWriteItem(attrArray_write.GetAt(cmd_write_index), cmd._writing_value);
						switch (pw_cmd_res)
						{
							case -1:
								cmd_array_write.GetAt(cmd_write_index)._result_code = 0;
								cmd_array_write.GetAt(cmd_write_index)._is_ready = true;
								break;
							case 0:
								cmd_array_write.GetAt(cmd_write_index)._result_code = (int)OPCError.E_FAIL;
								cmd_array_write.GetAt(cmd_write_index)._is_ready = true;
								break;
							case 1:
								prepared_cmd_cnt++;
								break;
						}
					}

					//Если есть подготовленные задания на запись, читаем все значения группы
					if (prepared_cmd_cnt > 0)
					{
						// The whole group is written once for all staged commands, not once per
						// command.
						int write_res = 0;
						ok = 1;
						//Пишем группу параметров
						ok = WriteDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
						if (ok > 0)
						{
							// After a successful write the group is reread and its structures
							// copied. ok then holds the reread result, so for example write 1
							// followed by reread 0 gives E_FAIL for every command still unready.
							ok = ReReadDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
							CopyStructsByType((ObtaTro.BIG_SOURCE_NAME)i);
						}
						// 0 is success and E_FAIL the general COM failure code returned to clients.
						write_res = (ok > 0) ? 0 : (int)OPCError.E_FAIL;
						//Выставляем результат записи для тех заданий, для которых еще не задан результат записи
						for (cmd_write_index = 0; cmd_write_index < cmd_array_write.GetCount(); cmd_write_index++)
						{
							ClientCommand cmd = cmd_array_write.GetAt(cmd_write_index);

							if (cmd._is_ready == false)
							{
								cmd_array_write.GetAt(cmd_write_index)._result_code = write_res;
								cmd_array_write.GetAt(cmd_write_index)._is_ready = true;
							}
						}
					}
				}

				// All DirectRead commands of the group share one reread and its result. For groups
				// where ReReadDataGroupByType does no exchange, they succeed at once.
				if (cmd_array.GetCount() > 0)
				{
					int cmd_read_index = 0;
					int read_res = 0;
					ok = 1;
					ok = ReReadDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
					read_res = (ok > 0) ? 0 : (int)OPCError.E_FAIL;
					for (cmd_read_index = 0; cmd_read_index < cmd_array.GetCount(); cmd_read_index++)
					{
						//Выставляем результат чтения для всех заданий
						cmd_array.GetAt(cmd_read_index)._result_code = read_res;
						cmd_array.GetAt(cmd_read_index)._is_ready = true;
					}
				}
			}

			// Failures here reach clients only through command result codes; this method never
			// changes the connection status.
			return 1;
		}

		public int PrepareAndControlWriteItem(ItemAttributesSk601_RD iAttr, object write_value)
		{
			// Passes the item's group, type and number so _Sk601 can check the value and stage it.
			// The return codes are interpreted in Execute_DA_ClientCommand.
			return _Sk601.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, 
				iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}

		public int WriteDataGroupByType(ObtaTro.BIG_SOURCE_NAME type)
		{
			// Only manual, pusk-stop and abstract-parameter groups are writable. Any other group
			// logs and returns 0, which becomes E_FAIL for its commands.
			int res = 0;
			switch (type)
			{
				case ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE:
					res = WriteManualManage();
					break;
				case ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
					res = WritePuskOstanovManage();
					break;
				case ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS:
					res = WriteAbstractParams();
					break;
				default:
					_Services.Logger.AddMessage("Недопустимый тип группы для записи!");
					return 0;
			}
			return res;
		}

		public int CopyStructsByType(ObtaTro.BIG_SOURCE_NAME type)
		{
			return _Sk601.CopyStructsByType(type);
		}

		public override ItemAttributes SetItemAttributese(DriverItem item)
		{
			if (item == null)
			{
				throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);
			}

			// Kind 0 means the item's kind is unknown. Groups are rejected, and only plain items
			// are parsed.
			KindOfItem kind = GetKindOfItem(item._options);

			if (kind == 0)
			{
				throw new UserException(String.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
			}

			if (kind == KindOfItem.GROUP)
			{
				throw new UserException(String.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
			}
			else if (kind == KindOfItem.ITEM)
			{
                return ParseItemAttributes(item);
            }
			
			throw new UserException(String.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
		}

		public ItemAttributesSk601_RD ParseItemAttributes(DriverItem item)
		{
			String kind = item._options.Kind;
			ItemAttributesSk601_RD iAttr = new ItemAttributesSk601_RD(item);
			// Reset to zero here; only the parse helpers that find an Interval property set it
			// again. Items without that property are never counted as subscribed.
			iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

			// The four connection-related kinds keep group 0 and the Bounds type, so they land in
			// the current list. Their item types are 0, 1, 1 and 3.
			if (kind == "Connection")
			{
				IProperty prop = item._options.Properties.Find("NetAddress");
				if (prop == null)
				{
					new UserException(String.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
				}
				else
				{
					// The unboxing cast needs the property value to be a boxed int, otherwise
					// InvalidCastException is thrown.
					_NetAddress = (int)prop.Value;
				}
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = 0;
				iAttr._ItemType = 0;
			}
			else if (kind == "ModemConnected")
			{
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = 0;
				iAttr._ItemType = 1;
			}
			else if (kind == "Ready4Disconnect")
			{
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = 0;
				iAttr._ItemType = 1;
			}
			else if (kind == "CanDisconnect")
			{
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = 0;
				iAttr._ItemType = 3;
			}
			else
			{
				// Replace removes every occurrence of the prefix text in the kind, not only the
				// leading one.
				if (kind.StartsWith(@"DriverItem___"))
				{
					kind = kind.Replace(@"DriverItem___", @"");
				}
				else if (kind.StartsWith(@"Group___"))
				{
					kind = kind.Replace(@"Group___", @"");
				}
				else
				{
					throw new UserException(String.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);
				}

				// Control groups all become Bounds (current list). Under Record, only Current is
				// Bounds and every archive subtype is Chrono (archive list).
				if (kind.StartsWith("AllVariables.DeviceInfo."))
				{
					kind = kind.Replace("AllVariables.DeviceInfo.", "");
					ParseDeviceInfo(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
				}
				else if (kind.StartsWith("AllVariables.ManualManage."))
				{
					kind = kind.Replace("AllVariables.ManualManage.", "");
					ParseManualManage(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
				}
				else if (kind.StartsWith("AllVariables.PuskOstanovManage."))
				{
					kind = kind.Replace("AllVariables.PuskOstanovManage.", "");
					ParsePuskOstanovManage(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
				}
				else if (kind.StartsWith("AllVariables.AbstractParams."))
				{
					kind = kind.Replace("AllVariables.AbstractParams.", "");
					ParseAbstractParams(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
				}
				else if (kind.StartsWith("AllVariables.Record."))
				{
					SpeconDevice.ARCHIVE_TYPE archType = SpeconDevice.ARCHIVE_TYPE.Unknown;
					ObtaTro.BIG_SOURCE_NAME RecType = ObtaTro.BIG_SOURCE_NAME.SIZE; 

					kind = kind.Replace("AllVariables.Record.", "");
					if (kind.StartsWith("Current."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Bounds;
						RecType = ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD;
						kind = kind.Replace("Current.", "");
					}
					else if (kind.StartsWith("ArchiveCurrent."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						RecType = ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD;
						kind = kind.Replace("ArchiveCurrent.", "");
					}
					else if (kind.StartsWith("ArchiveRegister."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						RecType = ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD;
						kind = kind.Replace("ArchiveRegister.", "");
					}
					else if (kind.StartsWith("ArchiveChangeBD."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						RecType = ObtaTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
						kind = kind.Replace("ArchiveChangeBD.", "");
					}
					else if (kind.StartsWith("ArchiveAdminEvent."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						RecType = ObtaTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
						kind = kind.Replace("ArchiveAdminEvent.", "");
					}
					else if (kind.StartsWith("ArchiveNs."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						RecType = ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD;
						kind = kind.Replace("ArchiveNs.", "");
						// NS archive kinds carry a 1-based file number before the next dot. For
						// example "ArchiveNs.3.Chrono.1" gives _ArchNsFileNum 2 and leaves
						// "Chrono.1" for ParseRecord. A non-numeric file number makes int.Parse
						// throw FormatException.
						int ns_ind = kind.IndexOf(".");
						if (ns_ind == -1)
						{
							throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
						}
						String ns_num_str = kind.Substring(0, ns_ind);
						kind = kind.Remove(0, ns_ind + 1);
						iAttr._ArchNsFileNum = int.Parse(ns_num_str) - 1;
					}
					else
					{
						throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
					}

					switch (RecType)
					{
						case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
						case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
						case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD:
						case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
							ParseRecord(item, iAttr, kind, archType, RecType);
							break;
						case ObtaTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
							ParseChangeBdRecord(item, iAttr, kind, archType, RecType);
							break;
						case ObtaTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
							ParseAdminEventRecord(item, iAttr, kind, archType, RecType);
							break;
						default:
							throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
					}
				}
				else
				{
					throw new UserException(String.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
				}
			}

			// Chrono items go to the archive list and all others to the current list. The total
			// count is recomputed from both lists.
			if (iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
			{
				_attributesArrayAll_Archive.Add(iAttr);
			}
			else
			{
				_attributesArrayAll_Current.Add(iAttr);
			}
			
			_all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();
			
			return iAttr;
		}

		public override int Read(DriverItem item)
		{
			ItemAttributesSk601_RD iAttr = (ItemAttributesSk601_RD)item._iAttr;
			
			//Пока запретим чтение архивных данных
			if (iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
			{
				return 0;
			}

			return 1;
		}

		public int Write(DriverItem item, object value)
		{
			ItemAttributesSk601_RD iAttr = (ItemAttributesSk601_RD)item._iAttr;
			
			if (iAttr._WriteEnable == false)
			{
				return 0;
			}
			
			return 1;
		}

		public void ParseDeviceInfo(DriverItem item, ItemAttributesSk601_RD iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.DEVICE_INFO;
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			iAttr._ItemNumber = 0;
			// An unknown name falls back to type 0, the same as DeviceType, without an error.
			switch (kind)
			{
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
			return;
		}

		/// <summary>
		/// Rebuilds the per-group item lists from the flat list, indexed by BIG_SOURCE_NAME; items
		/// with SIZE (no group) are left out.
		/// </summary>
		public void SortItemAttributesByCommand(ItemAttributesSk601_RD_Array arrayAll, ItemAttributesSk601_RD_Command[] ItemAttributesSk601_RD_Command, int CheckSubscribePeriod)
		{
			// Clears all SIZE buckets, then redistributes every item by its group. Items whose
			// group is SIZE are left out.
			int i = 0;
			int length = (int)ObtaTro.BIG_SOURCE_NAME.SIZE;

			for (i = 0; i < length; i++)
			{
				ItemAttributesSk601_RD_Command[i].Clear();
			}

			// With the flag set, _subscribed_da_cnt is recounted, and it is this field that gets
			// recounted whichever array is passed in.
			if (CheckSubscribePeriod > 0)
			{
				_subscribed_da_cnt = 0;
			}

			for (i = 0; i < arrayAll.GetCount(); i++)
			{
				ItemAttributesSk601_RD iAttr = arrayAll.GetAt(i);
				if (iAttr._bigSourceName != ObtaTro.BIG_SOURCE_NAME.SIZE)
				{
					ItemAttributesSk601_RD_Command[(int)(iAttr._bigSourceName)]._AttributesArray.Add(iAttr);
					// Each group keeps the smallest nonzero period among its items. For example,
					// periods of 10 s, 2 s and 0 in CURRENT_RECORD give _MinInterval 2 s and add 2
					// to _subscribed_da_cnt.
					if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
					{
						_subscribed_da_cnt++;
						if (ItemAttributesSk601_RD_Command[(int)(iAttr._bigSourceName)]._MinInterval == TimeSpan.Zero ||
							iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSk601_RD_Command[(int)(iAttr._bigSourceName)]._MinInterval)
						{
							ItemAttributesSk601_RD_Command[(int)(iAttr._bigSourceName)]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
						}
					}
				}
			}
		}

		public override void CheckBeforeModemConnect()
		{
			// At least one communication settings entry must exist, and only the first one is
			// examined.
			if (_DevCommSettings.Count < 1)
			{
				throw new UserException(String.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
			}

			DeviceCommSettings dcs = (DeviceCommSettings)_DevCommSettings[0];
			// For a modem connection, each of the three modem items must exist in the current list
			// with exactly that Kind. The first missing one throws.
			if (dcs._ConnectType == @"Модемное")
			{
				//Проверяем, созданы ли переменные для модемного соединения
				string[] check_kinds = { @"ModemConnected", @"Ready4Disconnect", @"CanDisconnect" };
				string[] check_kinds_msg = { @"Соединение с объектом установлено",
												@"Готовность разорвать соединение",
												@"Команда разорвать соединение" };

				for (int cnt = 0; cnt < check_kinds.Length; cnt++)
				{
					bool isItemExist = false;
					for (int i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
					{
						if (_attributesArrayAll_Current.GetAt(i)._DriverItem._options.Kind == check_kinds[cnt])
						{
							isItemExist = true;
							break;
						}
					}
					if (!isItemExist)
					{
						throw new UserException(String.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", check_kinds_msg[cnt]), _Services);
					}
				}
			}
		}

		public int ReadCurrentRecordClassicModbus()
		{
			AddLogString(String.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));

			return _Sk601.ReadCurrentRecordClassicModbus();
		}

		public void ParseRecord(DriverItem item, ItemAttributesSk601_RD iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType, ObtaTro.BIG_SOURCE_NAME RecType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			// Current records are marked 0 and archive-type records 1. Any other RecType leaves
			// _IsArchiveItem unchanged.
			switch (RecType)
			{
				case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
					iAttr._IsArchiveItem = 0;
					break;
				case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD:
				case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
					iAttr._IsArchiveItem = 1;
					break;
			}
			
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			// Names carry 1-based numbers that are stored 0-based. For example "AnalogParams.4"
			// gives type 1, number 3. A non-numeric suffix makes int.Parse throw.
			if (kind.StartsWith("Chrono."))
			{
				kind = kind.Replace("Chrono.", "");
				iAttr._ItemType = 0;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}
			else if (kind.StartsWith("AnalogParams."))
			{
				kind = kind.Replace("AnalogParams.", "");
				iAttr._ItemType = 1;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}
			else if (kind.StartsWith("AvarPredSit."))
			{
				kind = kind.Replace("AvarPredSit.", "");
				iAttr._ItemType = 2;
				iAttr._ItemNumber = 0;
				// The BitArray_ prefix is optional. "AvarPredSit.BitArray_7" and "AvarPredSit.7"
				// both give number 6.
				if (kind.StartsWith("BitArray_"))
				{
					kind = kind.Replace("BitArray_", "");
				}
				iAttr._ItemNumber += (int.Parse(kind) - 1);
			}
			else if (kind.StartsWith("SysSost."))
			{
				kind = kind.Replace("SysSost.", "");
				iAttr._ItemType = 3;
				// An unknown SysSost name leaves _ItemNumber as it was.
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
				int ind = -1;
				int gr_num = 0;
				int item_num = 0;
				if (kind.StartsWith("SostInputs."))
				{
					kind = kind.Replace("SostInputs.", "");
					iAttr._ItemType = 4;
				}
				else
				{
					kind = kind.Replace("SostOutputs.", "");
					iAttr._ItemType = 5;
				}
				// Inputs and outputs use "group.item" with both parts 1-based. For example
				// "SostInputs.2.BitArray_5" gives 1 * m_MaxInOutItemsCnt + 4.
				ind = kind.IndexOf(".");
                if (ind == -1)
				{
					throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
				}
				String group_num_str = kind.Substring(0, ind);
				String item_num_str = kind.Substring(ind + 1);
				if (item_num_str.StartsWith("BitArray_"))
				{
					item_num_str = item_num_str.Replace("BitArray_", "");
				}
				gr_num = int.Parse(group_num_str) - 1;
				item_num = int.Parse(item_num_str) - 1;
				iAttr._ItemNumber = (gr_num * ObtaTro.CObtaTro.m_MaxInOutItemsCnt + item_num);
			}
			else if (kind.StartsWith("Common."))
			{
				kind = kind.Replace("Common.", "");
				iAttr._ItemType = 6;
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
					// An unknown Common name leaves _ItemNumber as it was.
					default:
						break;
				}
			}
			else if (kind.StartsWith("SostReg."))
			{
				kind = kind.Replace("SostReg.", "");
				iAttr._ItemType = 12;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}

			else if (kind.StartsWith("Fun."))
			{
				kind = kind.Replace("Fun.", "");
				iAttr._ItemType = 7;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}
			else if (kind.StartsWith("Noria."))
			{
				kind = kind.Replace("Noria.", "");
				iAttr._ItemType = 8;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}
			else if (kind.StartsWith("Transport."))
			{
				kind = kind.Replace("Transport.", "");
				iAttr._ItemType = 9;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}
			else if (kind.StartsWith("Valve."))
			{
				kind = kind.Replace("Valve.", "");
				iAttr._ItemType = 10;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}
			else if (kind.StartsWith("Clapper."))
			{
				kind = kind.Replace("Clapper.", "");
				iAttr._ItemType = 11;
				iAttr._ItemNumber = (int.Parse(kind) - 1);
			}
			else
			{
				// Any other record prefix is rejected.
				throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
			}
		}

		public OpcValue GetOpcValueByItem4Record(ItemAttributesSk601_RD iAttr)
		{
			OpcValue res = null;
							
			// Only current-record values come from _Sk601. Archive-type records answer a
			// NotFound-quality string pointing to HDA, and any other group answers 0 with Bad
			// quality.
			switch (iAttr._bigSourceName)
			{
				case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
					res = _Sk601.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
					break;
				case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD:
				case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
					res = new OpcValue("Use OPC HDA server", OpcQuality.NotFound, DateTime.Now);
					break;
				default:
					res = new OpcValue(0, OpcQuality.Bad, DateTime.Now);
					break;
			}
			
			return res;
		}

		public int ReadCheckSumms_RAM()
		{
			AddLogString(String.Format("Чтение контрольных сумм...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));

			return _Sk601.ReadCheckSumms_RAM();
		}

		public int ReadExtDevices_FLASH()
		{
			AddLogString(String.Format("Чтение списка подключенных внешних устройств...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));

			return _Sk601.ReadExtDevices_FLASH();
		}

		public int ReadPhysMeans_FLASH()
		{
			AddLogString(String.Format("Чтение физ. каналов внешних устройств...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));

			return _Sk601.ReadPhysMeans_FLASH();
		}

		public int Execute_HDA_ClientCommand()
		{
			int i = 0;
			int j = 0;
			if (_Status != Status.WORK)
			{
				return 1;
			}

			if (_hda_cmd_cnt == 0)
			{
				return 1;
			}

			// The catalog is reread when a command needs it now, when it was never read, or when
			// more than 30 s have passed. Otherwise the whole pass ends. For example, with no
			// urgent command and a last read 12 s ago, nothing happens.
			if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime(0) ||
				(_need_read_hda_cmd_immediatelly_cnt == 0 && (DateTime.Now - _LastReadArchInfoTime).TotalSeconds > 30))
			{
				int res = ReadArchiveInfo_RAM(1);
				if (res == 0)
				{
					_connectionStatus.m_Value = 0;
					_Status = Status.SKIP;
					// A catalog read failure drops the connection to SKIP.
					return 0;
				}
			}
			else
			{
				return 1;
			}

			// Only the first command needing an archive read, in group then command order, is
			// kept. At most one archive read happens per pass, and the others wait for later
			// passes.
			SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
			hda_params.m_IsMustRead = 0;
			hda_params.m_IsMustUpdate = 0;
			hda_params.m_ArchType = 0;
			hda_params.m_FileNo = 0;
			hda_params.m_RecNo = 0;

			for (i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE; i++)
			{
				for (j = 0; j < _cmd_array_hda[i].GetCount(); j++)
				{
					ClientCommand cmd = _cmd_array_hda[i].GetAt(j);

					// The step runs under the command's lock, which the timer thread holds while it answers it.
					lock (cmd)
					{
					SpeconDevice.THDAParams tmp_hda_params = GetItemRequiredOperation(cmd);

					if (tmp_hda_params.m_IsMustUpdate != 0)
					{
						// Every command gets its values updated, even when it is not the one
						// chosen for reading.
						UpdateHDAItemClientCmdValue(cmd, tmp_hda_params);
					}

					if (tmp_hda_params.m_IsMustRead != 0 && hda_params.m_IsMustRead == 0)
					{
						hda_params = tmp_hda_params;
					}
					}
				}
			}

			// A failed archive read returns 0 but, unlike a catalog failure, leaves the status
			// unchanged.
			if (hda_params.m_IsMustRead != 0 && ReadArchiveRecordClassicModbus(hda_params) < 1)
			{
				return 0;
			}

			return 1;
		}


		private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
		{
			byte is_advising_now_old = 0;
			SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
			ItemAttributesSk601_RD iAttr = (ItemAttributesSk601_RD)cmd._iAttr;

			// Copies the command's progress state (mandatory-finished flag, advising flag, last
			// record index and time) into the parameters so _Sk601 can decide whether to read or
			// update.
			hda_params.m_IsMustRead = 0;
			hda_params.m_IsMustUpdate = 0;
			hda_params.m_pOPCValues = new ArrayList();

			hda_params.m_StartTime = cmd._startTime;
			hda_params.m_EndTime = cmd._endTime;
			hda_params.m_ArchType = (ushort)iAttr._bigSourceName;
			hda_params.m_FileNo = 0;
			hda_params.m_RecNo = 0;

			hda_params.m_iType = iAttr._ItemType;
			hda_params.m_ItemNumber = iAttr._ItemNumber;
			hda_params.m_pKind = iAttr._DriverItem._options.Kind;
			hda_params.m_IsAdvise = (byte)(cmd._type == ClientCommand.TType.Advise ? 1 : 0);
			hda_params.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
			hda_params.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
			hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
			hda_params.m_LastHDATime = cmd._LastHDATime;

			switch (iAttr._bigSourceName)
			{
				case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD: //(3)
				case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD: //(4)
				case ObtaTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD: //(5)
				case ObtaTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD: //(6)
					hda_params.m_FileNo = 0;
					break;
				case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:  //(7)
					// NS records use the file number parsed from the item name. Groups that are
					// not archive types return with no read and no update before _Sk601 is
					// consulted.
					hda_params.m_FileNo = (ushort)iAttr._ArchNsFileNum;
					break;
				default:
					hda_params.m_IsMustRead = 0;
					hda_params.m_IsMustUpdate = 0;
					return hda_params;
			}

			is_advising_now_old = hda_params.m_IsAdvisingNow;

            _Sk601.GetItemRequiredOperation(hda_params);

			// _Sk601 may advance the progress state, so it is written back to the command for the
			// next pass.
			cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
			cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
			cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
			cmd._LastHDATime = hda_params.m_LastHDATime;
			// A change of the advising flag bumps _HDACommandChangeCnt, so the next WorkLoop
			// reruns SortHDAItems and recounts urgent commands.
			if (is_advising_now_old != hda_params.m_IsAdvisingNow)
			{
				_HDACommandChangeCnt++;
			}

			return hda_params;
		}

		private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
		{
			// Each returned value is copied into a new OpcValue and appended to the command, then
			// the parameters' list is emptied.
			int lastValCnt = hda_params.m_pOPCValues.Count;
			for (int k = 0; k < hda_params.m_pOPCValues.Count; k++)
			{
				OpcValue val = (OpcValue)hda_params.m_pOPCValues[k];
				OpcValue newOpcVal = new OpcValue(val.Value, val.Quality, val.Time);
				cmd._OPC_HDA_Values.Add(newOpcVal);
			}
			hda_params.m_pOPCValues.Clear();
			// The command becomes ready when values arrived, or when none arrived and
			// _LastUpdateValCnt is -1. For example, an update with 0 values and a stored -1 marks
			// it ready and stores 0, while a later update with 0 values and a stored 0 does not.
			if (lastValCnt > 0 || (lastValCnt == 0 && cmd._LastUpdateValCnt == -1))
			{
				cmd._is_ready = true;
			}
			cmd._LastUpdateValCnt = lastValCnt;
		}

		public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
		{
			AddLogString(String.Format("Чтение каталога архива...({0} №{1})", this._StrDeviceTypeName, this._NetAddress));

			int res = _Sk601.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
			// The time is stamped even when the read fails, so the 30 s wait in
			// Execute_HDA_ClientCommand restarts either way.
			_LastReadArchInfoTime = DateTime.Now;

			return res;
		}

		public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
		{
			AddLogString(String.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", 
				hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, 
				this._StrDeviceTypeName, this._NetAddress));

			return _Sk601.ReadArchiveRecordClassicModbus(hda_params);
		}

        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk601_RD iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType, ObtaTro.BIG_SOURCE_NAME RecType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			// Only the "Text" item is accepted; any other name throws.
			if (kind == "Text")
			{
				iAttr._ItemType = 0;
				iAttr._ItemNumber = 0;
			}
			else
			{
				throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
			}
		}

		public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk601_RD iAttr)
		{
			OpcValue res = null;
			ObtaTro.CHANGE_BD_RECORD type = (ObtaTro.CHANGE_BD_RECORD)iAttr._ItemType;

			// The text item answers a NotFound-quality string pointing to HDA, since its data
			// comes only through history reads.
			switch (type)
			{
				case ObtaTro.CHANGE_BD_RECORD.TEXT:
					res = new OpcValue("Use OPC HDA server", OpcQuality.NotFound, DateTime.Now);
					break;
				default:
					res = new OpcValue(0, OpcQuality.Bad, DateTime.Now);
					break;
			}
			
			return res;
		}
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk601_RD iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType, ObtaTro.BIG_SOURCE_NAME RecType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			// Same rule as for the change-BD record: only "Text" is accepted.
			if (kind == "Text")
			{
				iAttr._ItemType = 0;
				iAttr._ItemNumber = 0;
			}
			else
			{
				throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
			}
		}

		public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk601_RD iAttr)
		{
			OpcValue res = null;
			ObtaTro.ADMIN_RECORD type = (ObtaTro.ADMIN_RECORD)iAttr._ItemType;
			
			switch (type)
			{
				case ObtaTro.ADMIN_RECORD.TEXT:
					res = new OpcValue("Use OPC HDA server", OpcQuality.NotFound, DateTime.Now);
					break;
				default:
					res = new OpcValue(0, OpcQuality.Bad, DateTime.Now);
					break;
			}
			
			return res;
		}

		public void SortHDAItems()
		{
			int i = 0;
			int j = 0;
			int cmd_index = 0;
			ulong HDACommandsInUse = 0;

			// The counters are reset and the buckets rebuilt from the archive grouping, taking
			// only unready Advise and HistoryRead commands. A direct command found here is
			// skipped, and an unknown type throws.
			_need_read_hda_cmd_immediatelly_cnt = 0;

			_hda_cmd_cnt = 0;
			for (i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE; i++)
			{
				_cmd_array_hda[i].Clear();
			
				for (j = 0; j < _ItemAttributesSk601_RD_Command_Archive[i]._AttributesArray.GetCount(); j++)
				{
					ItemAttributesSk601_RD iAttr = _ItemAttributesSk601_RD_Command_Archive[i]._AttributesArray.GetAt(j);

					lock (iAttr._DriverItem._clienCmd)
					{
						for (cmd_index = 0; cmd_index < iAttr._DriverItem._clienCmd.GetCount(); cmd_index++)
						{
							ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(cmd_index);
							if (cmd._is_ready == false)
							{
								switch (cmd._type)
								{
									case ClientCommand.TType.DirectWrite:
										break;
									case ClientCommand.TType.DirectRead:
										break;
									case ClientCommand.TType.Advise:
									case ClientCommand.TType.HistoryRead:
										// A command is urgent when its mandatory part is
										// unfinished or it is advising now, but it is in use only
										// when the mandatory part is unfinished. For example,
										// finished 1 with advising 1 counts as urgent but not in
										// use.
										if (cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1)
										{
											_need_read_hda_cmd_immediatelly_cnt++;
										}
										if (cmd._IsHDAMandatoryFinished == 0)
										{
											HDACommandsInUse++;
										}
										_cmd_array_hda[i].Add(cmd);
										_hda_cmd_cnt++;
										break;
									default:
										throw new UserException(String.Format("Generation8_Sk601_Device: SortHDAItems (1): {0}", this._options.Kind),
											this._device._Services);
								}
							}
						}
					}

                }
			}
			// The in-use count is summed in a local and stored once, so readers see the finished
			// count rather than a running one.
			_HDACommandsInUse = HDACommandsInUse;
		}

		public override int CheckReady4Disconnect()
		{
			// Disconnect is allowed only when no history command still has an unfinished mandatory
			// part.
			if (_HDACommandsInUse != 0)
			{
				//Если активных заданий на чтение истории архива нет - можем отключиться
				//Иначе - не можем
				return 0;
			}

			return 1;
		}

		public override void RemoveChildByDevice(IDriverElement element)
		{
			int i = 0;

			// Removes only the first entry whose item matches. Setting i to -1 marks it found, so
			// the archive list is searched only when the current list had no match. The group
			// buckets are not touched here.
			for (i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
			{
				ItemAttributesSk601_RD iAttr = _attributesArrayAll_Current.GetAt(i);
				if (iAttr._DriverItem == element)
				{
					_attributesArrayAll_Current.Remove(iAttr);
					i = -1;
					break;
				}
			}

			if (i >= 0)
			{
				for (i = 0; i < _attributesArrayAll_Archive.GetCount(); i++)
				{
					ItemAttributesSk601_RD iAttr = _attributesArrayAll_Archive.GetAt(i);
					if (iAttr._DriverItem == element)
					{
						_attributesArrayAll_Archive.Remove(iAttr);
						i = -1;
						break;
					}
				}
			}
		}

        public void ParseManualManage(DriverItem item, ItemAttributesSk601_RD iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE;
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			iAttr._ItemNumber = 0;
			// An unknown name falls back to type 0, the same as MechType.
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
			return;
		}

		public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk601_RD iAttr)
		{
			return _Sk601.GetOpcValueByItem4ManualManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}

		public int WriteManualManage()
		{
			// Sends what _Sk601 holds for this group after PrepareAndControlWriteItem ran.
			// Execute_DA_ClientCommand calls it once per group.
			return _Sk601.WriteManualManage();
		}

		public void ParsePuskOstanovManage(DriverItem item, ItemAttributesSk601_RD iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE;
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			iAttr._ItemNumber = 0;
			// An unknown name falls back to type 2, the same as Result.
			switch (kind)
			{
				case "Password":
					iAttr._ItemType = 0;
					break;
				case "Cmd":
					iAttr._ItemType = 1;
					break;
				case "Result":
					iAttr._ItemType = 2;
					break;
				default:
					iAttr._ItemType = 2;
					break;
			}
			return;
		}

		public OpcValue GetOpcValueByItem4PuskOstanovManage(ItemAttributesSk601_RD iAttr)
		{
			return _Sk601.GetOpcValueByItem4PuskOstanovManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}

		public int WritePuskOstanovManage()
		{
			// Sends the group as held in _Sk601, once per group, like WriteManualManage.
			return _Sk601.WritePuskOstanovManage();
		}

		public void ParseAbstractParams(DriverItem item, ItemAttributesSk601_RD iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS;
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			iAttr._ItemNumber = 0;
			// An unknown name falls back to type 0, the same as ParNo.
			switch (kind)
			{
				case "ParNo":
					iAttr._ItemType = 0;
					break;
				case "Value":
					iAttr._ItemType = 1;
					break;
				case "ExtValue":
					iAttr._ItemType = 2;
					break;
				case "Password":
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
			return;
		}

		public OpcValue GetOpcValueByItem4AbstractParams(ItemAttributesSk601_RD iAttr)
		{
			return _Sk601.GetOpcValueByItem4AbstractParams(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}

		public int WriteAbstractParams()
		{
			// Logs the number, value and extra value currently held in _Sk601.m_pAbstractParams
			// before they are sent.
			AddLogString(String.Format("Запись параметра №{0}, значение {1}, доп. значение {2}...({3} №{4})",
					_Sk601.m_pAbstractParams.m_ParNo,
					_Sk601.m_pAbstractParams.m_Value,
					_Sk601.m_pAbstractParams.m_ExtValue,
					this._StrDeviceTypeName, this._NetAddress));

			return _Sk601.WriteAbstractParams();
		}
    }
}
