/*
 * Drives one Modbus device through a CTalleRex exchange object. GetConnect runs a fixed sequence
 * of device reads and switches to WORK. After that, WorkLoop regroups item attributes whenever
 * change counters move, then runs pending client write/read commands, history commands and timed
 * subscription reads. Items are parsed from their Kind path into ItemAttributesSk411 records, each
 * naming a data group (BIG_SOURCE_NAME) and a type and number inside it. Chrono items go to the
 * archive list and all other items to the current list, and per-group arrays indexed by
 * BIG_SOURCE_NAME hold the sorted attributes and history commands. A failed connect read,
 * subscription read or archive-info refresh sets connection status 0 and state SKIP, and WorkLoop
 * then does nothing until the state is WORK again.
 */
using System;


using Globals;

using Insat.Opc;
using InSAT.OPC;

using Torleria.OPC.Generation8.Common;

using InSAT.MasterOpc.Common;

using SpeconDevice;
using TalleRex;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk411
{
    /************************************************************************
    * Класс прибора СПЕКОН 411
     * 
    *************************************************************************/
    internal class Generation8_Sk411_Device : Generation8_Specon_Device
    {
		/// <summary>
		/// Result code stored in a command that failed; successful answers store 0 instead.
		/// </summary>
		private const Int32 E_FAIL_RESULT = (Int32)OPCError.E_FAIL;

		/// <summary>
		/// Created in InitSpeconDriver. Every device read, write, value lookup and archive query of
		/// this class goes through it, so it must exist before GetConnect runs.
		/// </summary>
		public CTalleRex _Sk411;
		/// <summary>
		/// Counts completed GetConnect calls. While it is 0, GetConnect passes 1 to ClearData, and
		/// after the first success it passes 0.
		/// </summary>
		private Int32 _SuccessConnectCnt;
		/// <summary>
		/// Set by SortHDAItems to the number of pending history or advise commands whose mandatory
		/// part is unfinished or which are advising now. Any non-zero value makes
		/// Execute_HDA_ClientCommand refresh the archive info at once instead of waiting 30
		/// seconds.
		/// </summary>
		public UInt64 _need_read_hda_cmd_immediatelly_cnt;
		/// <summary>
		/// Total pending history and advise commands found by SortHDAItems. While it is 0, WorkLoop
		/// skips Execute_HDA_ClientCommand and that method returns at once.
		/// </summary>
		public UInt64 _hda_cmd_cnt;
		/// <summary>
		/// Pending history commands whose mandatory part is not finished. CheckReady4Disconnect
		/// answers 1 only when this is 0.
		/// </summary>
		public UInt64 _HDACommandsInUse;
		/// <summary>
		/// Number of current-list items with a non-zero subscribe period, recounted by the
		/// current-list sort. WorkLoop calls ReadSubscribeValues only while it is above 0.
		/// </summary>
		public UInt64 _subscribed_da_cnt;
		/// <summary>
		/// All non-Chrono attributes: connection, device info, control structures and current
		/// record. ParseItemAttributes adds to it, RemoveChildByDevice removes from it, and
		/// WorkLoop regroups it under a lock on this list.
		/// </summary>
		public ItemAttributesSk411Array _attributesArrayAll_Current = new ItemAttributesSk411Array();
		/// <summary>
		/// Current attributes split by group and indexed by (Int32)BIG_SOURCE_NAME. Each slot also
		/// keeps the smallest subscribe interval of its items and the time of its last subscription
		/// read.
		/// </summary>
		public ItemAttributesSK411Command[] _ItemAttributesSK411Command_Current = new ItemAttributesSK411Command[(Int32)BIG_SOURCE_NAME.SIZE];
		/// <summary>
		/// All Chrono attributes (archive, register, NS archive, change log, admin events). They
		/// are regrouped into _ItemAttributesSK411Command_Archive only when the children count
		/// changes.
		/// </summary>
		public ItemAttributesSk411Array _attributesArrayAll_Archive = new ItemAttributesSk411Array();
		public ItemAttributesSK411Command[] _ItemAttributesSK411Command_Archive = new ItemAttributesSK411Command[(Int32)BIG_SOURCE_NAME.SIZE];
		/// <summary>
		/// Pending history and advise commands per group, rebuilt by SortHDAItems from the archive
		/// groups and walked by Execute_HDA_ClientCommand.
		/// </summary>
		public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[(Int32)BIG_SOURCE_NAME.SIZE];
		/// <summary>
		/// Switches for the three WorkLoop steps: DA commands, history commands and subscriptions.
		/// A value above 0 enables a step, and all three start enabled.
		/// </summary>
		private Int32 is_da_write = 1;
		private Int32 is_hda_write = 1;
		private Int32 is_subscribe = 1;

        /*********************************************************************
        * Генерация 8
        * 
        * Конструктор
        *********************************************************************/
        public Generation8_Sk411_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services,
					MainDriver.ProgTypes DriverType)
    : base(options, driver, callback, Services, DriverType)
        {
			// Each slot of the three per-group arrays gets its own object, so indexing by
			// BIG_SOURCE_NAME never meets null. InitSpeconDriver runs last and creates _Sk411 from
			// the exchange settings it builds.
			Int32 f;
			_SuccessConnectCnt = 0;
			_StrDeviceTypeName = "СПЕКОН СК-602 ДСП";

			/* Стркутуры текущей конфигурации */
			for (f = 0; f < _ItemAttributesSK411Command_Current.Length; f++)
			{
				_ItemAttributesSK411Command_Current[f] = new ItemAttributesSK411Command();
			}

			/* Стркутуры архивных данных */
			for (f = 0; f < _ItemAttributesSK411Command_Archive.Length; f++)
			{
				_ItemAttributesSK411Command_Archive[f] = new ItemAttributesSK411Command();
			}

			/* Команды архивных данных */
			for (f = 0; f < _cmd_array_hda.Length; f++)
			{
				_cmd_array_hda[f] = new ClientCommandArray();
			}

			InitSpeconDriver(); //Инициализация структуры обмена
        }

		/*********************************************************************
		* Генерация 8
		* 
		* Деструктор
		*********************************************************************/
		~Generation8_Sk411_Device()
		{
		}

		/*********************************************************************
		 * Перегружаемая функция GetConnect
		 * Установка связи
		 *********************************************************************/
		public override Int32 GetConnect()
		{
			// Инициализация
			_io.m_NetNum = (Byte)_NetAddress;
			// The exchange settings are refreshed on every connect. A network address taken from
			// the Connection item after construction, and the configured protocol and Modbus type,
			// therefore replace the values set in InitSpeconDriver.
			_io.m_ProtocolType = _ProtocolType;
			_io.m_ModbusType = _ModbusType;
			AddLogString(System.String.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			// Time 0 marks the archive info as never read. ReadArchiveInfo_RAM in the sequence
			// below overwrites it whether the read succeeds or fails.
			_LastReadArchInfoTime = new DateTime(0);
			_need_read_hda_cmd_immediatelly_cnt = 0;
			_hda_cmd_cnt = 0;
			_HDACommandsInUse = 0;
			_OnChangeCnt = 0;
			// Prev counters get 0xFFFFFFFF while the live counters get 0. The first WorkLoop after
			// a connect therefore sees a difference and runs all three sorts.
			_PrevOnChangeCnt = 0xFFFFFFFF;
			_HDACommandChangeCnt = 0;
			_PrevHDACommandChangeCnt = 0xFFFFFFFF;
			_ChildrenCnt = 0;
			_PrevChildrenCnt = 0xFFFFFFFF;


			/* Очистка данных устройства */
			_Sk411.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);

			/* Чтение всей инф. об устройстве для первого успешного соединения */
			if (ReadVersionInfo() == 0)
			{
				// The read sequence stops at the first step that returns 0: connection status 0,
				// state SKIP, return 0. _SuccessConnectCnt is left unchanged, so if no connect has
				// succeeded yet, the next attempt again clears with the first-connect flag.
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}
			if (ReadCheckSumms_RAM() == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}
			if (ReadExtDevices_FLASH() == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}
			if (ReadPhysMeans_FLASH() == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}
			// Passing 1 asks CTalleRex to copy the current archive info to the previous one. The
			// call also stamps _LastReadArchInfoTime, so the 30-second refresh in
			// Execute_HDA_ClientCommand is counted from this connect.
			if (ReadArchiveInfo_RAM(1) == 0)
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			_Sk411.CopyAllData();

			/* Переход в рабочий режим опроса */
			_connectionStatus.m_Value = 1;
			_Status = Status.WORK; 	//Переходим в режим обмена с прибором.
			// Waiters on _deviceConnected are released only after all five reads succeeded and the
			// data was copied. Incrementing the success count makes later reconnects pass 0 to
			// ClearData.
			_deviceConnected.Set();
			_ConnectedTime = DateTime.Now;
			_SuccessConnectCnt++;
			AddLogString(System.String.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return 1;
		}

		/*********************************************************************
		 * Перегружаемая функция задачи EventLoop1
		 *********************************************************************/
		public override Int32 WorkLoop()
		{
			// Outside WORK (for example after a failed connect or a failed subscription read set
			// SKIP), the loop does nothing and still reports 1.
			if (_Status != Status.WORK)
			{
				return 1;
			}

			// The counters are copied before sorting, and these copies become the Prev values. A
			// change made by another thread while the sorts run leaves live and Prev values
			// different, so it is handled on the next loop instead of being lost.
			UInt64	hda_cmd_change_cnt = _HDACommandChangeCnt;
			var on_change_cnt = _OnChangeCnt;
			var children_cnt = _ChildrenCnt;

			/* Сортировка данных */
			if ((_OnChangeCnt != _PrevOnChangeCnt)
				|| (_ChildrenCnt != _PrevChildrenCnt))
			{
				// The current list is regrouped on either an on-change or a children change. Flag
				// 1 also recounts subscribed items and recomputes each group's minimum interval.
				lock(_attributesArrayAll_Current)
				{
					SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK411Command_Current, 1);
				}
			}

			if (_ChildrenCnt != _PrevChildrenCnt)
			{
				// The archive list is regrouped only when the children count changed. Flag 0
				// leaves the subscription data built from the current list untouched.
				lock(_attributesArrayAll_Archive)
				{
					SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK411Command_Archive, 0);
				}
			}

			// History commands are regrouped when GetItemRequiredOperation reported an advising
			// change or when children changed. SortHDAItems reads the archive groups, so it has to
			// run after the archive sort above.
			if ((hda_cmd_change_cnt != _PrevHDACommandChangeCnt)
				|| (_ChildrenCnt != _PrevChildrenCnt))
			{
				SortHDAItems();
			}

			_PrevOnChangeCnt = on_change_cnt;
			_PrevChildrenCnt = children_cnt;
			_PrevHDACommandChangeCnt = hda_cmd_change_cnt;

			/* Запись ТС/ТИ */
			if (is_da_write > 0)
			{
				Execute_DA_ClientCommand();
			}

			/* Запись архивных команд */
			if (is_hda_write > 0)
			{
				// The history step runs only when archive items exist and SortHDAItems found
				// pending history or advise commands.
				if ((_attributesArrayAll_Archive.GetCount() > 0)
					&& (_hda_cmd_cnt > 0))
				{
					Execute_HDA_ClientCommand();
				}
			}

			/* Подписки */
			if (is_subscribe > 0)
			{
				if (_subscribed_da_cnt > 0)
				{
					ReadSubscribeValues();
				}
			}

			return 1;
		}

		/*********************************************************************
		 * Перегружаемая функция GetOpcValueByItem
		 * Получение значения элемента.
		 *********************************************************************/
		public override OpcValue GetOpcValueByItem(DriverItem item)
		{
			if (item == null)
			{
				throw new UserException("Недопустимое значение параметра!", _Services);
			}

			ItemAttributesSk411 iAttr = null;

			// Connection items are answered by the base helper. A non-null value ends the lookup
			// before the attributes are cast.
			OpcValue	val = GetOpcValueByItem4Connection(item);
			if (val != null)
			{
				return (val);
			}


			/* Проверяем атрибуты элемента */
			iAttr = (ItemAttributesSk411)item._iAttr;
			if (iAttr == null)
			{
				throw new UserException(System.String.Format("Не найдены атрибуты для элемента {0}",
                    item._options.Kind), _Services);
			}

			/* Обработка запроса */
			switch (iAttr._bigSourceName)
			{
				case BIG_SOURCE_NAME.DEVICE_INFO: //Версия прибора
					return (GetOpcValueByItem4DeviceInfo(iAttr));
				case BIG_SOURCE_NAME.MANUAL_MANAGE: //Структура ручного управления
					return (GetOpcValueByItem4ManualManage(iAttr));
				case BIG_SOURCE_NAME.PUSK_STOP_MANAGE: // Структура пуск/останов
					return (GetOpcValueByItem4PuskOstanovManage(iAttr));
				case BIG_SOURCE_NAME.ABSTRACT_PARAMS: //Структура абстрактных параметров
					return (GetOpcValueByItem4AbstractParams(iAttr));
				//
				case BIG_SOURCE_NAME.CURRENT_RECORD:
				// All record groups go to GetOpcValueByItem4Record, which serves only
				// CURRENT_RECORD from device data. CONNECTION_PARAMS and any group not listed fall
				// to default and return null.
				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
					return (GetOpcValueByItem4Record(iAttr));
				case BIG_SOURCE_NAME.CHANGE_BD_RECORD:
					return (GetOpcValueByItem4ChangeBdRecord(iAttr));
				case BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
					return (GetOpcValueByItem4AdminEventRecord(iAttr));
				default:
					return null;
			}
		}

		/***********************************************************************
		 * Инициализация структуры обмена
		 ***********************************************************************/
		public void InitSpeconDriver()
		{
			// The receive and send buffers and the connection status are shared with the Modbus
			// layer by reference, and CTalleRex does all its exchanges through this
			// structure.
			_io = new Globals.CModbusManager.TIOParameters();
			_io.m_RxBinBuf = _inBuffer;
			_io.m_RxBinLen = _nBytesRead;
			_io.m_TxBinBuf = _outBuffer;
			_io.m_TxBinLen = _poketLength;
			_io.m_IsConnected = _connectionStatus;
			_io.m_NetNum = (Byte)_NetAddress;
			// MODBUS_RTU is only the starting protocol; GetConnect replaces it with _ProtocolType
			// before any exchange.
			_io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
			_io.m_ModbusType = _ModbusType;
			_io.m_pService = _Services;
			_io.m_pSendQueryTo = TransmitBuffer;
			// CTalleRex is created only after every field of _io is filled, since it receives this
			// structure in its constructor.
			_Sk411 = new CTalleRex(_io);
		}

		/***********************************************************************
		 * Чтение инф. о связи
		 ***********************************************************************/
		public Int32 ReadVersionInfo()
		{
			AddLogString(System.String.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk411.ReadVersionInfo();
		}

		/***********************************************************************
		 * Получить значение по элементу для узла "Информация о приборе"
		 ***********************************************************************/
		public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk411 iAttr)
		{
			return (_Sk411.GetOpcValueByItem4DeviceInfo((Int32)iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind));
		}
		
		/***********************************************************************
		 * Прочитать все устройство с прибора.
		 ***********************************************************************/
		public int ReReadDataGroupByType(BIG_SOURCE_NAME type)
		{
			// The start value 1 makes the connection, manual control, start/stop and
			// abstract-parameter groups succeed without a device read. Any other unlisted group is
			// logged and also returns 1; only DEVICE_INFO and CURRENT_RECORD actually talk to the
			// device.
			Int32 success = 1;

			switch (type)
			{
				case BIG_SOURCE_NAME.CONNECTION_PARAMS:
				case BIG_SOURCE_NAME.MANUAL_MANAGE:
				case BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
				case BIG_SOURCE_NAME.ABSTRACT_PARAMS:
					success = 1;
					break;
				case BIG_SOURCE_NAME.DEVICE_INFO: //Версия прибора
					success = ReadVersionInfo();
					break;
				case BIG_SOURCE_NAME.CURRENT_RECORD:
					success = ReadCurrentRecordClassicModbus();
					break;
				default:
					_Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
					break;
			}
			return (success);
		}

		/***********************************************************************
		 * Выполнить подписки
		 ***********************************************************************/
		public int ReadSubscribeValues()
		{
			Int32 i;

			if (_Status != Status.WORK)
			{
				return (1);
			}

			// A group is read only when it has items, a non-zero minimum interval, and that
			// interval has passed since _LastTime. Example: with _MinInterval 2 s, a last read 1.5
			// s ago is skipped, and one 2.3 s ago triggers a read and restarts the timer.
			for (i = 0; i < (Int32)BIG_SOURCE_NAME.SIZE; i++) //Только данные текущей конфигурации
			{
				TimeSpan t;
				/* attributesArray */
				if (_ItemAttributesSK411Command_Current[i]._MinInterval == TimeSpan.Zero ||
				    _ItemAttributesSK411Command_Current[i]._AttributesArray.GetCount() <= 0)
				{
					continue;
				}
				/* ItemAttributesSK411Command */
				t = DateTime.Now - _ItemAttributesSK411Command_Current[i]._LastTime;

				/* Интервал не наступил */
				if (t < _ItemAttributesSK411Command_Current[i]._MinInterval)
				{
					continue;
				}

				/* Обработка группы */
				{
					Int32 success = 1;

					// Only CURRENT_RECORD causes a device read here. For every other group success
					// stays 1, so only its timer moves on.
					switch ((BIG_SOURCE_NAME)i)
					{
						case BIG_SOURCE_NAME.CURRENT_RECORD: //Структура текущей рабочей записи 
							success = ReReadDataGroupByType((BIG_SOURCE_NAME)i);
							break;
						default:
							break;
					}
					/* обновляем таймер */
					if (success != 0)
					{
						_ItemAttributesSK411Command_Current[i]._LastTime = DateTime.Now;
					}
					/* Обработка ошибки */
					else
					{
						// A failed read ends the pass and drops the connection to SKIP; groups
						// after this index are not visited this time. The method still returns 1.
						_connectionStatus.m_Value = 0;
						_Status = Status.SKIP;
						return (1);
					}
				}
			}
			return (1);
		}

		/***********************************************************************
		 * Команды ТС/ТИ (не Архив!)
		 ***********************************************************************/
		public int Execute_DA_ClientCommand()
		{
			Int32 _success = 1;
			Int32 i = 0, n = 0;
			Int32 m = 0;
			// The three work arrays are reused for each group and cleared at the top of each pass.
			// write_attr_array is filled in step with write_cmd_array, so the same index gives a
			// write command and the attributes of its item.
			ClientCommandArray write_cmd_array = new ClientCommandArray();
			ClientCommandArray read_cmd_array = new ClientCommandArray();
			ItemAttributesSk411Array write_attr_array = new ItemAttributesSk411Array();

			if (_Status != Status.WORK)
			{
				return (1);
			}

			for (n = 0; n < (Int32)BIG_SOURCE_NAME.SIZE; n++) //Только данные текущей конфигурации
			{
				/* Разделяем команды по типу на запись/чтение */
				write_cmd_array.Clear();
				read_cmd_array.Clear();
				write_attr_array.Clear();
				for (i = 0; i < _ItemAttributesSK411Command_Current[n]._AttributesArray.GetCount(); i++)
				{
					ItemAttributesSk411 iAttr = _ItemAttributesSK411Command_Current[n]._AttributesArray.GetAt(i);
					ClientCommand cmd;

					// The item's command list is locked only while pending commands are copied
					// out. Ready commands are skipped, Advise and HistoryRead are left to the
					// history path, and any other type throws.
					lock (iAttr._DriverItem._clienCmd)
					{
						for (m = 0; m < iAttr._DriverItem._clienCmd.GetCount(); m++)
						{
							cmd = iAttr._DriverItem._clienCmd.GetAt(m);
							if (cmd._is_ready)
							{
								continue;
							}

							switch (cmd._type)
							{
								case ClientCommand.TType.DirectWrite:
									write_cmd_array.Add(cmd);
									write_attr_array.Add(iAttr);
									break;
								case ClientCommand.TType.DirectRead:
									read_cmd_array.Add(cmd);
									break;
								case ClientCommand.TType.Advise:
								case ClientCommand.TType.HistoryRead:
									break;
								default:
									throw new UserException(System.String.Format("Generation8_Sk411_Device: Execute_DA_ClientCommand (1): {0}",
                                        _options.Kind), _device._Services);
							}
						}
					}
				}

				/* Запись */
				if (write_cmd_array.GetCount() > 0)
				{
					Int32 pre_result;
					Int32 write_success_cnt = 0;
					//Проверяем возможность записи, подготавливаем значения
					for (i = 0; i < write_cmd_array.GetCount(); i++)
					{
						ClientCommand cmd = (ClientCommand)write_cmd_array.GetAt(i);
						pre_result = PrepareAndControlWriteItem(write_attr_array.GetAt(i), cmd._writing_value);
						// Each value is checked and prepared by CTalleRex before anything is sent.
						// -1 answers the command with 0 without writing, 0 answers E_FAIL, and 1
						// counts it as accepted. Any other result leaves the command pending: it
						// takes the group result below if some write of the group was accepted;
						// otherwise it is examined again on the next pass.
						switch (pre_result)
						{
							case -1: //No write permission
								write_cmd_array.GetAt(i)._result_code = 0;
								write_cmd_array.GetAt(i)._is_ready = true;
								break;
							case 0: //Err parsing client command value
								write_cmd_array.GetAt(i)._result_code = E_FAIL_RESULT;
								write_cmd_array.GetAt(i)._is_ready = true;
								break;
							case 1: //OK
								write_success_cnt++;
								break;
						}
					}

					/* Write group */
					if (write_success_cnt > 0)
					{
						Int32 err;
						/* Write group and Reread */
						_success = 1;
						// The whole group is written once for all accepted commands. Only on
						// success is it reread and copied by CopyStructsByType, and the reread
						// result replaces the write result. Example: write 1 and reread 0 give
						// E_FAIL to every still-pending write; a write of 0 skips the reread and
						// gives E_FAIL as well.
						_success = WriteDataGroupByType((BIG_SOURCE_NAME)n);
						if (_success > 0)
						{
							/* Reread group */
							_success = ReReadDataGroupByType((BIG_SOURCE_NAME)n);
							CopyStructsByType((BIG_SOURCE_NAME)n);
						}
						err = _success > 0 ?
							0 : E_FAIL_RESULT;

						/* answer */
						for (i = 0; i < write_cmd_array.GetCount(); i++)
						{
							ClientCommand cmd = (ClientCommand)write_cmd_array.GetAt(i);
							// Commands already answered by the preparation step keep their own
							// result code.
							if (!cmd._is_ready)
							{
								write_cmd_array.GetAt(i)._result_code = err;
								write_cmd_array.GetAt(i)._is_ready = true;
							}
						}
					}
				}

				/* Чтение */
				if (read_cmd_array.GetCount() > 0)
				{
					Int32 err;
					/* Reread group */
					_success = 1;
					// All pending reads of one group share one reread and one result. For groups
					// without a device read, ReReadDataGroupByType returns 1, so those reads are
					// answered with 0.
					_success = ReReadDataGroupByType((BIG_SOURCE_NAME)n);
					err = _success > 0 ? 0 : E_FAIL_RESULT;

					/* answer */
					for (i = 0; i < read_cmd_array.GetCount(); i++)
					{
						read_cmd_array.GetAt(i)._result_code = err;
						read_cmd_array.GetAt(i)._is_ready = true;
					}
				}
			}
			return (1);
		}

		/***********************************************************************
		 * Подготовка данных и запись на прибор, если возможно
		 * return -1: нет разрешения на запись, 0: нет прав записи, 1: разрешения есть
		 ***********************************************************************/
		public int PrepareAndControlWriteItem(ItemAttributesSk411 iAttr, object write_value)
		{
			// Passes the value plus group, type, number and Kind to CTalleRex, whose -1, 0 or 1
			// result is handled in Execute_DA_ClientCommand.
			return(_Sk411.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName,
				iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind));
		}

		/***********************************************************************
		 * Запись группы на прибор
		 ***********************************************************************/
		public int WriteDataGroupByType(BIG_SOURCE_NAME type)
		{
			// Only the manual control, start/stop and abstract-parameter groups can be written.
			// Any other group is logged and gives 0, which Execute_DA_ClientCommand turns into
			// E_FAIL for that group's accepted writes.
			Int32 success = 0;


			switch (type)
			{
				case BIG_SOURCE_NAME.MANUAL_MANAGE: //Структура ручного управления
					success = WriteManualManage();
					break;
				case BIG_SOURCE_NAME.PUSK_STOP_MANAGE: // Структура пуск/останов
					success = WritePuskOstanovManage();
					break;
				case BIG_SOURCE_NAME.ABSTRACT_PARAMS: //Структура абстрактных параметров
					success = WriteAbstractParams();
					break;
				default:
					_Services.Logger.AddMessage("Недопустимый тип группы для записи!");
					return (0);
			}
			return (success);
		}

		/***********************************************************************
		 * Копирование структур для входов/выходов и др.
		 * type - тип архива
		 ***********************************************************************/
		public Int32 CopyStructsByType(BIG_SOURCE_NAME type)
		{
			return (_Sk411.CopyStructsByType(type));
		}

		/***********************************************************************
		 * Функция создания доп. атрибутов для элемента
		 ***********************************************************************/
		public override ItemAttributes SetItemAttributese(DriverItem item)
		{
			if (item == null)
			{
				throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);
			}
			// Only kinds classified as ITEM get attributes; GROUP, UNKNOWN and any other
			// classification throw.
			KindOfItem kind = GetKindOfItem(item._options);
			if(kind == KindOfItem.UNKNOWN)
			{
				throw new UserException(System.String.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
			}
			if(kind == KindOfItem.GROUP)
			{
				throw new UserException(System.String.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
			}
			if(kind == KindOfItem.ITEM)
			{
				return (ParseItemAttributes(item));
			}
			throw new UserException(System.String.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
		}

		/***********************************************************************
		 * Парсинг и создание ItemAttributesSk411
		 ***********************************************************************/
		public ItemAttributesSk411 ParseItemAttributes(DriverItem item)
		{
			String kind = item._options.Kind;
			// Four fixed Kind names are connection items. Any other Kind must start with
			// DriverItem___ or Group___ and continue with an AllVariables path whose next part
			// picks the parser; anything else throws.
			ItemAttributesSk411 iAttr = new ItemAttributesSk411(item);
			// The subscription period starts at zero. An item counts as subscribed only if its
			// parser finds an Interval property.
			iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;
			switch(kind)
			{
				case "Connection": //Связь
#region CONNECTION
					IProperty prop;
					// The Connection item also carries the network address of the device, which
					// GetConnect copies into the exchange settings.
					prop = item._options.Properties.Find("NetAddress");
					if (prop == null)
					{
						new UserException(System.String.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
					}
					else
					{
						_NetAddress = (Int32)prop.Value;
					}
					// Connection items are Bounds, so they end up in the current list under
					// CONNECTION_PARAMS with the _ItemType set per name.
					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 0;
					break;
#endregion
				case "ModemConnected": //Связь
					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 1;
					break;
				case "Ready4Disconnect": //Связь
					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 1;
					break;
				case "CanDisconnect": //Связь
					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 3;
					break;
				default:
				{
#region OTHER
					/* Имя может быть и в формате DriverItem___..., преобразуем */
					if (kind.StartsWith("DriverItem___"))
					{
						// After the prefix is stripped, the rest must begin with one of the
						// AllVariables paths below, or the final else throws.
						kind = kind.Replace("DriverItem___", "");
					}
					/* Имя может быть и в формате Group___..., преобразуем */
					else if (kind.StartsWith("Group___"))
					{
						kind = kind.Replace("Group___", "");
					}
					else
					{
						throw new UserException(System.String.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);
					}

					if (kind.StartsWith("AllVariables.DeviceInfo.")) //Информация о приборе
					{
						kind = kind.Replace("AllVariables.DeviceInfo.", "");
						ParseDeviceInfo(item, iAttr, kind, ARCHIVE_TYPE.Bounds);
					}
					else if(kind.StartsWith("AllVariables.ManualManage.")) //Структура ручного управления
					{
						kind = kind.Replace("AllVariables.ManualManage.", "");
						ParseManualManage(item, iAttr, kind, ARCHIVE_TYPE.Bounds);
					}
					else if(kind.StartsWith("AllVariables.PuskOstanovManage.")) // Структура пуск/останов
					{
						kind = kind.Replace("AllVariables.PuskOstanovManage.", "");
						ParsePuskOstanovManage(item, iAttr, kind, ARCHIVE_TYPE.Bounds);
					}
					else if(kind.StartsWith("AllVariables.AbstractParams.")) //Структура абстрактных параметров
					{
						kind = kind.Replace("AllVariables.AbstractParams.", "");
						ParseAbstractParams(item, iAttr, kind, ARCHIVE_TYPE.Bounds);
					}
					//Записи
					else if(kind.StartsWith("AllVariables.Record."))
					{
						// Record items start as Chrono with SIZE as group. Every branch below
						// either sets both values or throws, so SIZE never reaches the record
						// parsers.
						ARCHIVE_TYPE archTyp = ARCHIVE_TYPE.Chrono;
						BIG_SOURCE_NAME recTyp = BIG_SOURCE_NAME.SIZE;

						kind = kind.Replace("AllVariables.Record.", "");

						if (kind.StartsWith("Current."))
						{
							archTyp = ARCHIVE_TYPE.Bounds;
							recTyp = BIG_SOURCE_NAME.CURRENT_RECORD;
							kind = kind.Replace("Current.", "");
						}
						else if (kind.StartsWith("ArchiveCurrent."))
						{
							archTyp = ARCHIVE_TYPE.Chrono;
							recTyp = BIG_SOURCE_NAME.ARCHIVE_RECORD;
							kind = kind.Replace("ArchiveCurrent.", "");
						}
						else if (kind.StartsWith("ArchiveRegister."))
						{
							archTyp = ARCHIVE_TYPE.Chrono;
							recTyp = BIG_SOURCE_NAME.REGISTER_RECORD;
							kind = kind.Replace("ArchiveRegister.", "");
						}
						else if (kind.StartsWith("ArchiveChangeBD."))
						{
							archTyp = ARCHIVE_TYPE.Chrono;
							recTyp = BIG_SOURCE_NAME.CHANGE_BD_RECORD;
							kind = kind.Replace("ArchiveChangeBD.", "");
						}
						else if (kind.StartsWith("ArchiveAdminEvent."))
						{
							archTyp = ARCHIVE_TYPE.Chrono;
							recTyp = BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
							kind = kind.Replace("ArchiveAdminEvent.", "");
						}
						else if (kind.StartsWith("ArchiveNs."))
						{
							Int32 m;
							String sTmp;
							archTyp = ARCHIVE_TYPE.Chrono;
							recTyp = BIG_SOURCE_NAME.NS_ARCH_RECORD;
							kind = kind.Replace("ArchiveNs.", "");
							// NS archive paths carry a 1-based file number before the field path.
							// "3.AnalogParams.5" gives _ArchNsFileNum 2 and leaves
							// "AnalogParams.5" for ParseRecord, which sets _ItemNumber 4. A
							// missing dot throws, and a non-numeric file part makes Int32.Parse
							// throw.
							m = kind.IndexOf(".");
							if (m == -1)
							{
								throw new UserException(System.String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
							}
							sTmp = kind.Substring(0, m);
							kind = kind.Remove(0, m+1);
							iAttr._ArchNsFileNum = Int32.Parse(sTmp) - 1;
						}
						else
						{
							throw new UserException(System.String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
						}

						// Current, archive, register and NS archive records share ParseRecord.
						// Change-log and admin-event records have their own parsers, and those
						// accept only "Text".
						switch (recTyp)
						{
							case BIG_SOURCE_NAME.CURRENT_RECORD:
							case BIG_SOURCE_NAME.ARCHIVE_RECORD:
							case BIG_SOURCE_NAME.REGISTER_RECORD:
							case BIG_SOURCE_NAME.NS_ARCH_RECORD:
								ParseRecord(item, iAttr, kind, archTyp, recTyp);
								break;
							case BIG_SOURCE_NAME.CHANGE_BD_RECORD:
								ParseChangeBdRecord(item, iAttr, kind, archTyp, recTyp);
								break;
							case BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
								ParseAdminEventRecord(item, iAttr, kind, archTyp, recTyp);
								break;
							default:
								throw new UserException(System.String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
						}
					}
					else
					{
						throw new UserException(System.String.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
					}
#endregion
				} break;
			}
			// The list is chosen by the archive type set above. Chrono items feed history
			// commands, and all others feed DA commands and subscriptions. _all_items_cnt is
			// recomputed from both lists after every add.
			if (iAttr._ArchType == ARCHIVE_TYPE.Chrono)
			{
				_attributesArrayAll_Archive.Add(iAttr);
			}
			else
			{
				_attributesArrayAll_Current.Add(iAttr);
			}
			_all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();
			return (iAttr);
		}

		/*********************************************************************
		 * Перегруженная функция Read
		 * return = 1 -	также вызывать ReadSync, 
		 *        = 0 -	Не вызывать ReadSync
		 *********************************************************************/
		public override Int32 Read(DriverItem item)
		{
			// Non-Bounds items return 0, so no synchronous read is made for them; Bounds items
			// return 1.
			ItemAttributesSk411 iAttr = (ItemAttributesSk411)item._iAttr;
			if(iAttr._ArchType != ARCHIVE_TYPE.Bounds)
			{
				return(0);
			}
			return(1);
		}


		/*********************************************************************
		 * Перегруженная функция Write
		 * return = 1 -	также вызывать WriteSync, 
		 *        = 0 -	Не вызывать WriteSync
		 *********************************************************************/
		public Int32 Write(DriverItem item, object value)
		{
			// Items whose _WriteEnable is false return 0, so no synchronous write follows.
			ItemAttributesSk411 iAttr = (ItemAttributesSk411)item._iAttr;
			if(iAttr._WriteEnable == false)
			{
				return(0);
			}
			return(1);
		}


		/***********************************************************************
		 * Парсинг и создание структуре DeviceInfo
		 ***********************************************************************/
		public void ParseDeviceInfo(DriverItem item, ItemAttributesSk411 iAttr, String kind, ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = BIG_SOURCE_NAME.DEVICE_INFO;
			// The Interval property is optional. When present, it becomes the item's subscribe
			// period and takes part in its group's minimum interval.
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}
			iAttr._ItemNumber = 0;
			// Unknown names fall back to the device type field instead of throwing, and
			// _ItemNumber is 0 for every device-info item.
			switch(kind)
			{
				case "DeviceType":
					iAttr._ItemType = (Int32)DEVICE_INFO_TYPE.STR_DEVICE_TYPE;
					break;
				case "SoftwareVersion":
					iAttr._ItemType = (Int32)DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION;
					break;
				case "HardwareVersion":
					iAttr._ItemType = (Int32)DEVICE_INFO_TYPE.STR_HARDWARE_VERSION;
					break;
				case "ByteOrder":
					iAttr._ItemType = (Int32)DEVICE_INFO_TYPE.STR_BYTE_ORDER;
					break;
				case "WordOrder":
					iAttr._ItemType = (Int32)DEVICE_INFO_TYPE.STR_WORD_ORDER;
					break;
				case "ReleaseDate":
					iAttr._ItemType = (Int32)DEVICE_INFO_TYPE.STR_RELEASE_DATE;
					break;
				default:
					iAttr._ItemType = (Int32)DEVICE_INFO_TYPE.STR_DEVICE_TYPE;
					break;
			}
		}

		/***********************************************************************
		 * Сортировка атрибутов по командам
		 ***********************************************************************/
		public void SortItemAttributesByCommand(ItemAttributesSk411Array arrayAll, ItemAttributesSK411Command[] ItemAttributesSK411Command, Int32 CheckSubscribePeriod)
		{
			Int32 n;
			Int32 count = (Int32)BIG_SOURCE_NAME.SIZE;

			for (n = 0; n < count; n++)
			{
				// Every slot is cleared before regrouping, so the groups are rebuilt from the full
				// list on each call.
				ItemAttributesSK411Command[n].Clear();
			}

			// Only the current-list call (flag above 0) resets and recounts _subscribed_da_cnt and
			// the minimum intervals.
			if (CheckSubscribePeriod > 0)
			{
				_subscribed_da_cnt = 0;
			}

			/* Общий проход */
			for (n = 0; n < arrayAll.GetCount(); ++n)
			{
				ItemAttributesSk411 iAttr = arrayAll.GetAt(n);
				// SIZE means the record type was never assigned and is also the
				// array size, so such items are skipped to stay in bounds.
				if (iAttr._bigSourceName == BIG_SOURCE_NAME.SIZE)
				{
					continue;
				}
				ItemAttributesSK411Command[(Int32)iAttr._bigSourceName]._AttributesArray.Add(iAttr);

				if (CheckSubscribePeriod > 0)
				{
					// A group's _MinInterval becomes the smallest non-zero period among its items.
					// Example: items with 5 s, 0 and 2 s give 2 s and add 2 to _subscribed_da_cnt.
					if (iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
					{
						_subscribed_da_cnt++;
						if (ItemAttributesSK411Command[(Int32)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero
							|| iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK411Command[(Int32)iAttr._bigSourceName]._MinInterval)
						{
							ItemAttributesSK411Command[(Int32)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
						}
					}
				}
			}
		}

		/***********************************************************************
		 * При коммутируемом соединении проверяет, есть ли все необходимые для него
		 * переменные в области. Исключение, если нет
		 ***********************************************************************/
		public override void CheckBeforeModemConnect()
		{
			// At least one connection settings entry must exist, and only the first entry's
			// connect type is checked.
			if (_DevCommSettings.Count < 1)
			{
				throw new UserException(System.String.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
			}
			DeviceCommSettings sett = (DeviceCommSettings)_DevCommSettings[0];
			if (sett._ConnectType == "Модемное")
			{
				// The two arrays are parallel. The i-th Kind is searched in the current list, and
				// if it is missing, the i-th text names it in the exception; the loop bound 3
				// matches their length.
				String[] mod = new String[] {"ModemConnected", "Ready4Disconnect", "CanDisconnect"};
				String[] modSh = new String[] {"Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение"};
				Int32 i;
				for (i = 0; i < 3; ++i)
				{
					Boolean isFound = false;
					for (Int32 j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
					{
						if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == mod[i])
						{
							isFound = true;
							break;
						}
					}
					if (!isFound)
					{
						throw new UserException(System.String.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", modSh[i]), _Services);
					}
				}
			}
		}

		/***********************************************************************
		 * Чтение текущей рабочей записи (type 1 по модбас нумерации)
		 ***********************************************************************/
		public Int32 ReadCurrentRecordClassicModbus()
		{
			// Returns the result from CTalleRex unchanged; callers treat 0 as a failed read.
			AddLogString(System.String.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk411.ReadCurrentRecordClassicModbus();
		}

		/***********************************************************************
		 * Функция для парсинга одной записи
		 ***********************************************************************/
		public void ParseRecord(DriverItem item, ItemAttributesSk411 iAttr, String kind, ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			// Current-record items are marked non-archive, and archive, register and NS items are
			// marked archive. Any other group leaves _IsArchiveItem unchanged.
			switch (RecType)
			{
				case BIG_SOURCE_NAME.CURRENT_RECORD:
					iAttr._IsArchiveItem = 0;
					break;
				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
					iAttr._IsArchiveItem = 1;
					break;
			}

			/* Интервал */
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			/* Маркер записи */
			if(kind.StartsWith("Chrono."))
            {
				kind = kind.Replace("Chrono.","");
				iAttr._ItemType = (Int32)RECORD.WORK_CHRONO;
				iAttr._ItemNumber = Int32.Parse(kind) - 1;
				return;
            }

			/* Аналоговые параметры */
			if (kind.StartsWith("AnalogParams."))
			{
				kind = kind.Replace("AnalogParams.", "");
				iAttr._ItemType = (Int32)RECORD.ANALOG_VALUES;
				iAttr._ItemNumber = Int32.Parse(kind) - 1;
				return;
			}

			/* Слово предаварийной ситуации */
			if(kind.StartsWith("AvarPredSit."))
			{
				// "AvarPredSit.4" and "AvarPredSit.BitArray_4" both give _ItemNumber 3.
				kind = kind.Replace("AvarPredSit.","");
				iAttr._ItemType = (Int32)RECORD.AVAR_PRED_SIT;
				iAttr._ItemNumber = 0;
				if(kind.StartsWith("BitArray_"))
				{
					kind = kind.Replace("BitArray_","");
				}
				iAttr._ItemNumber += Int32.Parse(kind) - 1;
				return;
			}

			/* Состояние системы */
			if(kind.StartsWith("SysSost."))
			{
				kind = kind.Replace("SysSost.","");
				iAttr._ItemType = (Int32)RECORD.SYS_SOST;
				// Names other than String and Number keep the _ItemNumber the attributes already
				// had.
				switch(kind)
				{
					case "String":
						iAttr._ItemNumber = (Int32)RECORD_SYS_SOST.STRING;
						break;
					case "Number":
						iAttr._ItemNumber = (Int32)RECORD_SYS_SOST.NUMBER;
						break;
					default:
						break;
				}
				return;
			}

			/* Состояние входов/выходов */
			if (kind.StartsWith("SostInputs.")
				|| kind.StartsWith("SostOutputs."))
			{
				Int32 mInd = -1;
				Int32 du_ind = 0, df_ind = 0;
				String tStr = null;
				String tStr2 = null;
				if(kind.StartsWith("SostInputs."))
				{
					kind = kind.Replace("SostInputs.","");
					iAttr._ItemType = (Int32)RECORD.SOST_INPUTS;
				}
				else
				{
					kind = kind.Replace("SostOutputs.","");
					iAttr._ItemType = (Int32)RECORD.SOST_OUTPUTS;
				}
				// The path holds two 1-based indexes: the first before the dot, the second after
				// it and optionally prefixed with BitArray_. They are combined row by row with
				// CTalleRex.m_MaxInOutItemsCnt entries per row, so "2.BitArray_3" gives 1 *
				// m_MaxInOutItemsCnt + 2.
				mInd = kind.IndexOf(".");
				if(mInd == -1)
				{
					throw new UserException(System.String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
				}

				tStr = kind.Substring(0, mInd);
				tStr2 = kind.Substring(mInd + 1);
				if(tStr2.StartsWith("BitArray_"))
				{
					tStr2 = tStr2.Replace("BitArray_","");
				}
				du_ind = Int32.Parse(tStr) - 1;
				df_ind = Int32.Parse(tStr2) - 1;
				iAttr._ItemNumber = du_ind * CTalleRex.m_MaxInOutItemsCnt + df_ind;
				return;
			}

			/* Общее состояние */
			if (kind.StartsWith("Common."))
			{
				kind = kind.Replace("Common.", "");
				iAttr._ItemType = (Int32)RECORD.COMMON;
				// Names other than the three listed keep the existing _ItemNumber.
				switch(kind)
				{
					case "CauseOfAvar":
						iAttr._ItemNumber = (Int32)COMMON_TYPE.CAUSE_OF_AVAR;
						break;
					case "BlockedZno":
						iAttr._ItemNumber = (Int32)COMMON_TYPE.BLOCKED_Z_NO;
						break;
					case "CurrentOper":
						iAttr._ItemNumber = (Int32)COMMON_TYPE.CURRENT_OPER;
						break;
					default:
						break;
				}				
				return;
			}

			/* Состояние регуляторов */
			if(kind.StartsWith("SostReg."))
			{
				kind = kind.Replace("SostReg.","");
				iAttr._ItemType = (Int32)RECORD.SOST_REG;
				iAttr._ItemNumber = Int32.Parse(kind) - 1;
				return;
			}

			/* Состояние ФК */
			if(kind.StartsWith("Valve."))
			{
				kind = kind.Replace("Valve.","");
				iAttr._ItemType = (Int32)RECORD.SOST_VALVE;
				iAttr._ItemNumber = Int32.Parse(kind) - 1;
				return;
			}

			/* Состояние задвижек */
			if(kind.StartsWith("Latch."))
			{
				kind = kind.Replace("Latch.","");
				iAttr._ItemType = (Int32)RECORD.SOST_LATCH;
				iAttr._ItemNumber = Int32.Parse(kind) - 1;
				return;
			}
			// Any record path not matched by a prefix above is rejected here.
			throw new UserException(System.String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}

		/***********************************************************************
		 * Получить значение по элементу для записи
		 ***********************************************************************/
		public OpcValue GetOpcValueByItem4Record(ItemAttributesSk411 iAttr)
		{
			switch (iAttr._bigSourceName)
			{
				// Only the current record is served from device data. Archive-type records answer
				// with a text value of COMM_FAILURE quality, and any other group gets Int32 0 with
				// BAD quality.
				case BIG_SOURCE_NAME.CURRENT_RECORD:
					return (_Sk411.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind));
				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
					return (new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now));
				default:
					break;
			}

			Int32 val = new Int32();
			OpcQuality q = new OpcQuality();
			val = 0;
			q = OpcQuality.BAD;
			return(new OpcValue(val, q, DateTime.Now));
		}

		/***********************************************************************
		 * Чтение всех контрольных сумм в RAM
		 ***********************************************************************/
		public Int32 ReadCheckSumms_RAM()
		{
			AddLogString(System.String.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk411.ReadCheckSumms_RAM();
		}

		/***********************************************************************
		 * Чтение списка ВУ в памяти типа FLASH
		 ***********************************************************************/
		public Int32 ReadExtDevices_FLASH()
		{
			AddLogString(System.String.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk411.ReadExtDevices_FLASH();
		}

		/***********************************************************************
		 * Чтение физ. каналов ВУ в памяти типа FLASH
		 ***********************************************************************/
		public Int32 ReadPhysMeans_FLASH()
		{
			AddLogString(System.String.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk411.ReadPhysMeans_FLASH();
		}

		/***********************************************************************
		 * Выполнение комманд истории
		 ***********************************************************************/
		public int Execute_HDA_ClientCommand()
		{
			Int32 i = 0, n = 0;
			SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();

			if (_Status != Status.WORK)
			{
				return 1;
			}

			// Returns at once when SortHDAItems found no pending history commands.
			if (_hda_cmd_cnt == 0)
			{
				return (1);
			}

			/* Обновляем информацию об архиве */
			if ((_need_read_hda_cmd_immediatelly_cnt > 0)
				|| (_LastReadArchInfoTime == new DateTime(0))
				|| ((_need_read_hda_cmd_immediatelly_cnt == 0) && ((DateTime.Now - _LastReadArchInfoTime) > new TimeSpan(0, 0, 30))))
			{
				/* Если не удается прочитать инф. о конфигурации, то вывываем ReadSync */
				if (ReadArchiveInfo_RAM(1) == 0)
				{
					// This point is reached when a command needs immediate service, the archive
					// info was never read, or more than 30 s passed since the last read; otherwise
					// the method returns 1 without touching any command. Example: with nothing
					// urgent and a read 10 s ago it returns, and at 31 s it refreshes. A failed
					// refresh drops the connection to SKIP.
					_connectionStatus.m_Value = 0;
					_Status = Status.SKIP;
					return (0);
				}
			}
			else
			{
				return (1);
			}

			// hda_params keeps the request of the first command that needs a device read. Only
			// that one archive record is read per call, and other commands wait for later calls.
			hda_params.m_IsMustRead = 0;
			hda_params.m_IsMustUpdate = 0;
			hda_params.m_ArchType = 0;
			hda_params.m_FileNo = 0;
			hda_params.m_RecNo = 0;
			for (n = 0; n < (Int32)BIG_SOURCE_NAME.SIZE; n++)
			{
				for (i = 0; i < _cmd_array_hda[n].GetCount(); i++)
				{
					ClientCommand cmd = _cmd_array_hda[n].GetAt(i);
					// The step runs under the command's lock, which the timer thread holds while it answers it.
					lock (cmd)
					{
					// Each command first receives any values CTalleRex has collected for it. A
					// read request is kept only if no earlier command supplied one.
					SpeconDevice.THDAParams current_params = GetItemRequiredOperation(cmd);
					if (current_params.m_IsMustUpdate != 0)
					{
						UpdateHDAItemClientCmdValue(cmd, current_params);
					}
					if ((current_params.m_IsMustRead != 0)
						&& (hda_params.m_IsMustRead == 0))
					{
						hda_params = current_params;
					}
					}
				}
			}

			/* По чтению */
			if (
				(hda_params.m_IsMustRead != 0)
				&& (ReadArchiveRecordClassicModbus(hda_params) < 1))
			{
					// A read result below 1 returns 0 but leaves the state unchanged.
					return (0);
			}

			return (1);
		}

		/***********************************************************************
		 * Получить дескриптор операций с данным констреном.
		 * Необходимо, чтобы выбрать - чтение, обновление.
		 * Не блокирующая, блокировка переменной снаружи!
		 ***********************************************************************/
		SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
		{
			// The request is built from the command's time range and the item's group, type and
			// number. The command's stored progress is copied in so CTalleRex can continue from
			// it.
			SpeconDevice.THDAParams returnVal = new SpeconDevice.THDAParams();
			ItemAttributesSk411 iAttr = (ItemAttributesSk411)cmd._iAttr;
			returnVal.m_IsMustRead = 0;
			returnVal.m_IsMustUpdate = 0;
			returnVal.m_pOPCValues = new System.Collections.ArrayList();
			returnVal.m_StartTime = cmd._startTime;
			returnVal.m_EndTime = cmd._endTime;
			returnVal.m_ArchType = (UInt16)iAttr._bigSourceName;
			returnVal.m_FileNo = 0;
			returnVal.m_RecNo = 0;
			returnVal.m_iType = iAttr._ItemType;
			returnVal.m_ItemNumber = iAttr._ItemNumber;
			returnVal.m_pKind = iAttr._DriverItem._options.Kind;
			returnVal.m_IsAdvise = (Byte)((cmd._type == ClientCommand.TType.Advise) ? 1 : 0);
			// стрые данные из инфы о команде
			returnVal.m_IsHDAMandatoryFinished = (Byte)cmd._IsHDAMandatoryFinished;
			returnVal.m_IsAdvisingNow = (Byte)cmd._IsAdvisingNow;
			returnVal.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
			returnVal.m_LastHDATime = cmd._LastHDATime;
			// A non-advise request whose start and end times are equal needs no work and returns
			// with both flags 0.
			if ((returnVal.m_IsAdvise == 0) && (cmd._startTime == cmd._endTime))
			{
				returnVal.m_IsMustRead = 0;
				returnVal.m_IsMustUpdate = 0;
				return returnVal;
			}
			// NS archive requests carry the item's file number, while archive, register,
			// change-log and admin-event requests use file 0. Any other group needs no history
			// work.
			switch (iAttr._bigSourceName)
			{
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
					returnVal.m_FileNo = (UInt16)iAttr._ArchNsFileNum;
					break;
				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.CHANGE_BD_RECORD:
				case BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
					returnVal.m_FileNo = 0;
					break;
				default:
					returnVal.m_IsMustRead = 0;
					returnVal.m_IsMustUpdate = 0;
					return returnVal;
			}
			// The advising flag is saved before the call. If CTalleRex changes it,
			// _HDACommandChangeCnt is raised, and the next WorkLoop reruns SortHDAItems to recount
			// the urgent commands.
			Byte ccmdCount = returnVal.m_IsAdvisingNow;

			_Sk411.GetItemRequiredOperation(returnVal);

			// обновление состояний
			cmd._IsHDAMandatoryFinished = returnVal.m_IsHDAMandatoryFinished;
			cmd._IsAdvisingNow = returnVal.m_IsAdvisingNow;
			cmd._LastHDAIdxOfRec = returnVal.m_LastHDAIdxOfRec;
			cmd._LastHDATime = returnVal.m_LastHDATime;
			if (ccmdCount != returnVal.m_IsAdvisingNow)
			{
				_HDACommandChangeCnt++;
			}
			return returnVal;
		}

		/***********************************************************************
		 * Обновляет значения Item для ОПС команды
		 * Входной параметр hda_params заполнен функцией GetItemRequiredOperation
		 ***********************************************************************/
		void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
		{
			// The count is taken before the values are moved and the list is cleared. The command
			// becomes ready when values arrived, or when none arrived and the stored count was -1;
			// the count is then saved for the next call. Example: stored 3 and now 0 leaves the
			// command pending, with 0 stored.
			Int32 val = hda_params.m_pOPCValues.Count;
			for (int i = 0; i < hda_params.m_pOPCValues.Count; i++)
			{
				OpcValue val_in = (OpcValue)hda_params.m_pOPCValues[i];
				cmd._OPC_HDA_Values.Add(new OpcValue(val_in.Value, val_in.Quality, val_in.Time)); 
			}
			hda_params.m_pOPCValues.Clear();
			if ((val > 0) || ((val == 0) && (cmd._LastUpdateValCnt == -1)))
			{
				cmd._is_ready = true;
			}
			cmd._LastUpdateValCnt = val;
		}
		
		/***********************************************************************
		 * Чтение архивной инф
		 ***********************************************************************/
		public Int32 ReadArchiveInfo_RAM(Int32 CopyCurrentInfoToPrevInfo)
		{
			AddLogString(System.String.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			// The timestamp is set whatever the result, so a failed read also restarts the
			// 30-second refresh interval.
			Int32 rv = _Sk411.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
			_LastReadArchInfoTime = DateTime.Now;
			return rv;
		}

		/***********************************************************************
		 * Чтение архивной записи
		 ***********************************************************************/
		public Int32 ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
		{
			AddLogString(System.String.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", 
				hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
			return _Sk411.ReadArchiveRecordClassicModbus(hda_params);
		}

		/***********************************************************************
		 * Функция для парсинга одиночной переменной для журнала изменений
		 ***********************************************************************/
		public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk411 iAttr, String kind, ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
		{
			// Change-log items are Chrono archive items. Only the "Text" field is accepted, and
			// any other name throws.
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			/* Интервал */
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			if(kind == "Text")
			{
				iAttr._ItemType = (Int32)CHANGE_BD_RECORD.TEXT;
				iAttr._ItemNumber = 0;
				return;
			}

			throw new UserException(System.String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}

		/***********************************************************************
		 * Получить значение по элементу для журнала изменений
		 ***********************************************************************/
		public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk411 iAttr)
		{
			CHANGE_BD_RECORD type = (CHANGE_BD_RECORD)iAttr._ItemType;
			// "Text" items answer with the text value of COMM_FAILURE quality; any other type gets
			// 0 with BAD quality.
			if (type == CHANGE_BD_RECORD.TEXT)
			{
				return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
			}

			Int32 val = new Int32();
			OpcQuality q = new OpcQuality();
			val = 0;
			q = OpcQuality.BAD;
			return(new OpcValue(val, q, DateTime.Now));
		}

		/***********************************************************************
		 * Функция для парсинга одиночной переменной для админсобытий
		 ***********************************************************************/
		public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk411 iAttr, String kind, ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
		{
			// Admin-event items follow the same rules as change-log items: Chrono, archive, and
			// only "Text" accepted.
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			/* Интервал */
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}

			if(kind == "Text")
			{
				iAttr._ItemType = (Int32)ADMIN_RECORD.TEXT;
				iAttr._ItemNumber = 0;
				return;
			}

			throw new UserException(System.String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}

		/***********************************************************************
		 * Получить значение по элементу для админсобытий
		 ***********************************************************************/
		public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk411 iAttr)
		{
			ADMIN_RECORD type = (ADMIN_RECORD)iAttr._ItemType;
			if (type == ADMIN_RECORD.TEXT)
			{
				return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
			}

			Int32 val = new Int32();
			OpcQuality q = new OpcQuality();
			val = 0;
			q = OpcQuality.BAD;
			return(new OpcValue(val, q, DateTime.Now));
		}

		/***********************************************************************
		 * Сортировка данных
		 ***********************************************************************/
		public void SortHDAItems()
		{
			Int32 n = 0;
			Int32 i = 0;
			Int32 m = 0;
			UInt64 cmdInUseTmp = 0;

			// The counters are reset and rebuilt from the archive groups. Ready commands and
			// direct reads and writes are skipped, and unknown command types throw.
			_need_read_hda_cmd_immediatelly_cnt = 0;
			_hda_cmd_cnt = 0;

			/* Команды архивных записей */
			for (n = 0; n < (Int32)BIG_SOURCE_NAME.SIZE; n++)
			{
				_cmd_array_hda[n].Clear();
				for (i = 0; i < _ItemAttributesSK411Command_Archive[n]._AttributesArray.GetCount(); i++)
				{
					ItemAttributesSk411 iAttr = _ItemAttributesSK411Command_Archive[n]._AttributesArray.GetAt(i);
					ClientCommand cmd;
					lock (iAttr._DriverItem._clienCmd)
					{
						for (m = 0; m < iAttr._DriverItem._clienCmd.GetCount(); m++)
						{
							cmd = iAttr._DriverItem._clienCmd.GetAt(m);
							if (cmd._is_ready)
							{
								continue;
							}

							switch(cmd._type)
							{
								case ClientCommand.TType.DirectWrite:
								case ClientCommand.TType.DirectRead:
									break;
								case ClientCommand.TType.Advise:
								case ClientCommand.TType.HistoryRead:
									// Example: an unfinished mandatory part counts toward urgent
									// and in-use; finished but advising now counts as urgent only;
									// finished and not advising counts only toward the total.
									if ((cmd._IsHDAMandatoryFinished == 0) || (cmd._IsAdvisingNow == 1))
									{
										_need_read_hda_cmd_immediatelly_cnt++;
									}
									if (cmd._IsHDAMandatoryFinished == 0)
									{
										cmdInUseTmp++;
									}
									_cmd_array_hda[n].Add(cmd);
									_hda_cmd_cnt++;
									break;
								default:
									throw new UserException(System.String.Format("Generation8_Sk411_Device: SortHDAItems (1): {0}",
										_options.Kind), _device._Services);
							}
						}
					}
				}
			}
			// The in-use count is gathered in a local and published once, so CheckReady4Disconnect
			// reads either the previous total or the new one.
			_HDACommandsInUse = cmdInUseTmp;
		}

		public override Int32 CheckReady4Disconnect()
		{
            // 1 means no pending history command still has an unfinished mandatory part.
            return ((_HDACommandsInUse == 0) ? 1 : 0);
        }

		/***********************************************************************
		 * ПОЛЕЗНЫЕ ФУНКЦИИ
		 ***********************************************************************/
		public override void RemoveChildByDevice(IDriverElement element)
		{
			Int32 i;
			// Only the first matching attribute is removed. Setting i to -1 marks a hit, so the
			// archive list is searched only when the current list had no match.
			for (i = 0; i < _attributesArrayAll_Current.GetCount(); ++i)
			{
				ItemAttributesSk411 iAttr = (ItemAttributesSk411)_attributesArrayAll_Current.GetAt(i);
				if (iAttr._DriverItem == element)
				{
					_attributesArrayAll_Current.Remove(iAttr);
					i = -1;
					break;
				}
			}
			if (i >= 0)
			{
				for (i = 0; i < _attributesArrayAll_Archive.GetCount(); ++i)
				{
					ItemAttributesSk411 iAttr = (ItemAttributesSk411)_attributesArrayAll_Archive.GetAt(i);
					if (iAttr._DriverItem == element)
					{
						_attributesArrayAll_Archive.Remove(iAttr);
						i = -1;
						break;
					}
				}
			}
		}

		/***********************************************************************
		 * Парсинг и создание структуре ManualManage
		 ***********************************************************************/
		public void ParseManualManage(DriverItem item, ItemAttributesSk411 iAttr, String kind, ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = BIG_SOURCE_NAME.MANUAL_MANAGE;
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}
			iAttr._ItemNumber = 0;
			// Unknown names fall back to MECH_TYPE, and _ItemNumber is 0 for every manual-control
			// item.
			switch(kind)
			{
				case "MechType":
					iAttr._ItemType = (Int32)MANUAL_MANAGE_TYPE.MECH_TYPE;
					break;
				case "MechNo":
					iAttr._ItemType = (Int32)MANUAL_MANAGE_TYPE.MECH_NO;
					break;
				case "Cmd":
					iAttr._ItemType = (Int32)MANUAL_MANAGE_TYPE.CMD;
					break;
				case "Tout":
					iAttr._ItemType = (Int32)MANUAL_MANAGE_TYPE.TOUT;
					break;
				case "Exe":
					iAttr._ItemType = (Int32)MANUAL_MANAGE_TYPE.EXE;
					break;
				case "Result":
					iAttr._ItemType = (Int32)MANUAL_MANAGE_TYPE.RESULT;
					break;
				default:
					iAttr._ItemType = (Int32)MANUAL_MANAGE_TYPE.MECH_TYPE;
					break;
			}
		}

		/***********************************************************************
		 * Получить значение по элементу для узла "Структура для ручного управления"
		 ***********************************************************************/
		public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk411 iAttr)
		{
			return (_Sk411.GetOpcValueByItem4ManualManage((Int32)iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind));
		}

		/***********************************************************************
		 * Запись параметров ручного управления
		 ***********************************************************************/
		public Int32 WriteManualManage()
		{
			return (_Sk411.WriteManualManage());
		}

		/***********************************************************************
		 * Парсинг и создание структуре PuskOstanov
		 ***********************************************************************/
		public void ParsePuskOstanovManage(DriverItem item, ItemAttributesSk411 iAttr, String kind, ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = BIG_SOURCE_NAME.PUSK_STOP_MANAGE;
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}
			iAttr._ItemNumber = 0;
			// Unknown names fall back to RESULT rather than throwing.
			switch(kind)
			{
				case "Password":
					iAttr._ItemType = (Int32)PUSK_STOP_TYPE.PASSWORD;
					break;
				case "Cmd":
					iAttr._ItemType = (Int32)PUSK_STOP_TYPE.CMD;
					break;
				case "Result":
					iAttr._ItemType = (Int32)PUSK_STOP_TYPE.RESULT;
					break;
				default:
					iAttr._ItemType = (Int32)PUSK_STOP_TYPE.RESULT;
					break;
			}
		}

		/***********************************************************************
		 * Получить значение по элементу для узла "Структура для пуск/останова"
		 ***********************************************************************/
		public OpcValue GetOpcValueByItem4PuskOstanovManage(ItemAttributesSk411 iAttr)
		{
			return (_Sk411.GetOpcValueByItem4PuskOstanovManage((Int32)iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind));
		}

		/***********************************************************************
		 * Запись параметров для пуск/останова
		 ***********************************************************************/
		public Int32 WritePuskOstanovManage()
		{
			return (_Sk411.WritePuskOstanovManage());
		}

		/***********************************************************************
		 * Парсинг и создание структуре AbstractParams
		 ***********************************************************************/
		public void ParseAbstractParams(DriverItem item, ItemAttributesSk411 iAttr, String kind, ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = BIG_SOURCE_NAME.ABSTRACT_PARAMS;
			IProperty prop = item._options.Properties.Find("Interval");
			if (prop != null)
			{
				iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
			}
			iAttr._ItemNumber = 0;
			// Unknown names fall back to PAR_NO rather than throwing.
			switch(kind)
			{
				case "ParNo":
					iAttr._ItemType = (Int32)ABSTRACT_PARAMS_TYPE.PAR_NO;
					break;
				case "Value":
					iAttr._ItemType = (Int32)ABSTRACT_PARAMS_TYPE.VALUE;
					break;
				case "ExtValue":
					iAttr._ItemType = (Int32)ABSTRACT_PARAMS_TYPE.EXT_VALUE;
					break;
				case "Password":
					iAttr._ItemType = (Int32)ABSTRACT_PARAMS_TYPE.PASSWORD;
					break;
				case "Exe":
					iAttr._ItemType = (Int32)ABSTRACT_PARAMS_TYPE.EXE;
					break;
				case "Result":
					iAttr._ItemType = (Int32)ABSTRACT_PARAMS_TYPE.RESULT;
					break;
				default:
					iAttr._ItemType = (Int32)ABSTRACT_PARAMS_TYPE.PAR_NO;
					break;
			}
		}

		/***********************************************************************
		 * Получить значение по элементу для узла "Структура для абстрактных параметров"
		 ***********************************************************************/
		public OpcValue GetOpcValueByItem4AbstractParams(ItemAttributesSk411 iAttr)
		{
			return (_Sk411.GetOpcValueByItem4AbstractParams((Int32)iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind));
		}

		/***********************************************************************
		 * Запись параметров для абстрактных параметров
		 ***********************************************************************/
		public Int32 WriteAbstractParams()
		{
			// Logs the parameter number, value and extra value held in _Sk411.m_pAbstractParams
			// before writing, so the log shows what was sent even when the write returns 0.
			AddLogString(System.String.Format("Запись параметра №{0}, значение {1}, доп. значение {2}...({3} №{4})",
				_Sk411.m_pAbstractParams.m_ParNo,
				_Sk411.m_pAbstractParams.m_Value,
				_Sk411.m_pAbstractParams.m_ExtValue,
				_StrDeviceTypeName,
				_NetAddress));
			return (_Sk411.WriteAbstractParams());
		}
    }
}
