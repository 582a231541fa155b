/*
 * Connects a driver device to one field controller through the protocol object held in _Sk296,
 * maps configured OPC item names onto (source group, item type, item number) attributes, and
 * services client reads, writes, subscriptions and history requests against it. GetConnect runs a
 * fixed chain of reads and switches the device to WORK only if every step succeeds. WorkLoop then
 * re-sorts items into per-group buckets whenever the change counters move, and runs the DA, HDA
 * and subscription passes in that order. Chrono (history) items live in one list and all other
 * items in another, and the HDA pass drives archive reads one record per pass.
 */
using System;

using InSAT.MasterOpc.Common;
using InSAT.OPC;

using Torleria.OPC.Generation8.Common; 
using SpeconDevice;
using VelmeVik;
using Globals;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk296
{
	#region COPY

	/// <summary>
	/// Per-group arrays below are indexed by casting a BIG_SOURCE_NAME value to int, so each
	/// group's bucket sits at that enum value's position.
	/// </summary>
	class Generation8_Sk296_Device : Generation8_Specon_Device
	{
		#region PUBLIC FIELDS
		/// <summary>
		/// Created in InitSpeconDriver from the I/O parameter block; every device read, write and
		/// value lookup in this class goes through it.
		/// </summary>
		public VelmeVik.CVelmeVik _Sk296 = null;

		/// <summary>
		/// Counts successful connects; while it is still 0, GetConnect asks ClearData for a full
		/// clear (argument 1), and later reconnects pass 0.
		/// </summary>
		private int _SuccessConnectCnt = 0;

		private const int E_FAIL = (int)OPCError.E_FAIL;

		public UInt64 _need_read_hda_cmd_immediatelly_cnt = 0;	//количество команд, которые требуется прочитать в первую очередь (те, для которых ещё не было мгновенного слепка параметров)
		public UInt64 _hda_cmd_cnt = 0;                         //количество команд, необходимых для чтения
		public UInt64 _HDACommandsInUse = 0;	//используются
		/// <summary>
		/// Number of current-list items with a nonzero subscribe period, recounted by
		/// SortItemAttributesByCommand; WorkLoop skips ReadSubscribeValues while it is 0.
		/// </summary>
		public UInt64 _subscribed_da_cnt = 0;

		/// <summary>
		/// Holds every non-Chrono item; SortItemAttributesByCommand spreads it into the per-group
		/// buckets of the array on the next line.
		/// </summary>
		public ItemAttributesSk296Array _attributesArrayAll_Current = new ItemAttributesSk296Array();
		public ItemAttributesSK296Command[] _ItemAttributesSK296Command_Current = new ItemAttributesSK296Command[9];

		/// <summary>
		/// Holds only Chrono (history) items, as chosen at the end of ParseItemAttributes.
		/// </summary>
		public ItemAttributesSk296Array _attributesArrayAll_Archive = new ItemAttributesSk296Array();
		public ItemAttributesSK296Command[] _ItemAttributesSK296Command_Archive = new ItemAttributesSK296Command[9];	//запросы к архивным группам

		/// <summary>
		/// Per-group lists of pending Advise and HistoryRead commands, rebuilt by SortHDAItems and
		/// walked by Execute_HDA_ClientCommand.
		/// </summary>
		public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[9];

		/// <summary>
		/// Gates for the three passes in WorkLoop; all start at 1, and any value of 0 or less turns
		/// that pass off.
		/// </summary>
		int _executeDaEnabled = 1;
		int _executeHdaEnabled = 1;		//hda
		int _readSubscribedEnabled = 1;		//non-hda

		#endregion

		#region CONSTRUCTORS
		public Generation8_Sk296_Device(IElementOptions options, MainDriver driver
		, IItemCallback callback, IServices Services
		, MainDriver.ProgTypes DriverType)
			: base(options, driver, callback, Services, DriverType)
		{
			_SuccessConnectCnt = 0;
			_StrDeviceTypeName = "СПЕКОН СК-296";

			#region Initialize array members
			// Every bucket is created up front so the sort, DA and HDA loops can index any group
			// without a null check.
			for (int i = 0; i < _ItemAttributesSK296Command_Current.Length; i++)
				_ItemAttributesSK296Command_Current[i] = new ItemAttributesSK296Command();

			for (int i = 0; i < _ItemAttributesSK296Command_Archive.Length; i++)
				_ItemAttributesSK296Command_Archive[i] = new ItemAttributesSK296Command();

			for (int i = 0; i < _cmd_array_hda.Length; i++)
				_cmd_array_hda[i] = new ClientCommandArray();
			#endregion

			// Runs after the base constructor because it wires the base class's buffers and
			// connection status into the I/O block.
			InitSpeconDriver();
		}

		~Generation8_Sk296_Device()
		{

		}
		#endregion

		#region SIMPLE METHODS

		/// <summary>
		/// Resets the change counters, clears cached data, then performs five reads in order; the
		/// first read that returns 0 sets status to SKIP and returns 0, leaving the device
		/// unconnected.
		/// </summary>
		public override int GetConnect()
		{
			_io.m_NetNum = (byte)(_NetAddress);
			_io.m_ProtocolType = _ProtocolType;
			_io.m_ModbusType = _ModbusType;
			AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));

			// The zero time makes the first HDA pass read the archive catalogue right away,
			// because Execute_HDA_ClientCommand tests for exactly this value.
			_LastReadArchInfoTime = new DateTime(0);
			_need_read_hda_cmd_immediatelly_cnt = 0;
			_hda_cmd_cnt = 0;
			_HDACommandsInUse = 0;
			_OnChangeCnt = 0;
			// Setting each Prev counter to UInt32.MaxValue while its live counter is 0 makes them
			// differ, so the first WorkLoop after connect re-sorts every bucket and HDA list.
			_PrevOnChangeCnt = System.UInt32.MaxValue;
			_HDACommandChangeCnt = 0;
			_PrevHDACommandChangeCnt = System.UInt32.MaxValue;
			_ChildrenCnt = 0;
			_PrevChildrenCnt = System.UInt32.MaxValue;

			_Sk296.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);

			if (ReadVersionInfo() == 0)
			{
				_connectionStatus.m_Value = 0; _Status = Status.SKIP; return 0;
			}

			if (ReadCheckSumms_RAM() == 0)
			{
				_connectionStatus.m_Value = 0; _Status = Status.SKIP; return 0;
			}

			if (ReadExtDevices_FLASH() == 0)
			{
				_connectionStatus.m_Value = 0; _Status = Status.SKIP; return 0;
			}

			if (ReadPhysMeans_FLASH() == 0)
			{
				_connectionStatus.m_Value = 0; _Status = Status.SKIP; return 0;
			}

			if (ReadArchiveInfo_RAM(1) == 0)
			{
				_connectionStatus.m_Value = 0; _Status = Status.SKIP; return 0;
			}

			// Reached only when all five reads returned nonzero; the shared data is copied once,
			// before status becomes WORK.
			_Sk296.CopyAllData();

			_connectionStatus.m_Value = 1;
			_Status = Status.WORK;
			// Signals threads waiting for a connection; this happens only after status is WORK, so
			// they never see a half-initialised device.
			_deviceConnected.Set();

			_ConnectedTime = System.DateTime.Now;
			_SuccessConnectCnt++;

			AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return 1;
		}

		/// <summary>
		/// Does nothing unless status is WORK, and returns 1 in all cases, so failures show up only
		/// through status and the connection flag.
		/// </summary>
		public override int WorkLoop()
		{
			if (_Status != Status.WORK)
				return 1;

			// The counters are copied before sorting, so a change made by another thread during
			// the sort still differs from the stored Prev value and triggers another sort on the
			// next pass.
			UInt64 CurrentHDACommandChangeCnt = _HDACommandChangeCnt;
			UInt64 on_change_cnt = _OnChangeCnt;
			UInt64 children_cnt = _ChildrenCnt;

			// The current buckets are re-sorted on an item or child change, and the 1 recounts
			// subscriptions and minimum intervals.
			if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
				lock (_attributesArrayAll_Current)
				{ SortItemAttributesByCommand(_attributesArrayAll_Current
						, _ItemAttributesSK296Command_Current, 1); }
			// The archive buckets change only when children are added or removed, and their sort
			// passes 0 so the subscription count built from current items is kept.
			if (_ChildrenCnt != _PrevChildrenCnt)
				lock (_attributesArrayAll_Archive)
				{ SortItemAttributesByCommand(_attributesArrayAll_Archive
						, _ItemAttributesSK296Command_Archive, 0); }
			// Must follow the archive sort because SortHDAItems reads the archive buckets; it also
			// runs when GetItemRequiredOperation has bumped _HDACommandChangeCnt.
			if (CurrentHDACommandChangeCnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
				SortHDAItems();

			_PrevOnChangeCnt = on_change_cnt;
			_PrevChildrenCnt = children_cnt;
			_PrevHDACommandChangeCnt = CurrentHDACommandChangeCnt;

			if (_executeDaEnabled > 0) {
                Execute_DA_ClientCommand();
            }
			// The HDA pass is skipped when there are no Chrono items or no pending HDA commands.
			if (_executeHdaEnabled > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0) {
                Execute_HDA_ClientCommand();
            }
            if (_readSubscribedEnabled > 0 && _subscribed_da_cnt > 0) {
                ReadSubscribeValues();
            }
			
			return 1;
        }

        /// <summary>
        /// Connection items are answered first by the base helper; every other item must carry
        /// Sk296 attributes or an exception is thrown.
        /// </summary>
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
			if (item == null)
				throw new UserException(
                    "Недопустимое значение параметра!", _Services);
            ItemAttributesSk296 iAttr = null;

			OpcValue retVal = GetOpcValueByItem4Connection(item);
            if (retVal != null)
				return retVal;

            iAttr = (ItemAttributesSk296)item._iAttr;
            if (iAttr == null)
                throw new UserException(string.Format(
                    "Не найдены атрибуты для элемента {0}", item._options.Kind)
					, _Services);
						
			BIG_SOURCE_NAME bigSourceName;
			bigSourceName = iAttr._bigSourceName;

			// Current, archive, register and numbered-archive records share one handler; a source
			// with no case here, such as CONNECTION_PARAMS, falls through to a null result.
			switch (bigSourceName)
			{
				case BIG_SOURCE_NAME.DEVICE_INFO:
					return GetOpcValueByItem4DeviceInfo(iAttr);

				case BIG_SOURCE_NAME.MANUAL_MANAGE:
					return GetOpcValueByItem4ManualManage(iAttr);

				case BIG_SOURCE_NAME.CURRENT_RECORD:
				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
				    return GetOpcValueByItem4Record(iAttr );

				case BIG_SOURCE_NAME.CHANGE_BD_RECORD:
				    return GetOpcValueByItem4ChangeBdRecord(iAttr );

				case BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
				    return GetOpcValueByItem4AdminEventRecord(iAttr );
			}

            return null;                                  
        }
		#endregion

		#region UNIQUE METHODS

		/// <summary>
		/// Builds the I/O block that the protocol object uses, with this device's buffers and
		/// TransmitBuffer as the send callback.
		/// </summary>
		public void InitSpeconDriver()
		{
			_io = new CModbusManager.TIOParameters();

			//Fill pipes
			_io.m_RxBinBuf = _inBuffer;
			_io.m_RxBinLen = _nBytesRead;
			_io.m_TxBinBuf = _outBuffer;
			_io.m_TxBinLen = _poketLength;
			_io.m_IsConnected = _connectionStatus;
			// The network address and protocol set here are overwritten on each GetConnect,
			// because a Connection item parsed later can change _NetAddress.
			_io.m_NetNum = (byte)(_NetAddress);
			_io.m_ProtocolType = CModbusManager.TProtocolType.MODBUS_RTU;
			_io.m_ModbusType = _ModbusType;
			_io.m_pService= _Services;
			_io.m_pSendQueryTo = new CModbusManager.SendQueryTo(TransmitBuffer);
			_Sk296 = new VelmeVik.CVelmeVik(_io);
		}

		#region DA
		#region MAIN DEVICE GROUP

		public int ReadVersionInfo()
		{
			AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk296.ReadVersionInfo();
		}

		public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk296 iAttr )
		{
			return _Sk296.GetOpcValueByItem4DeviceInfo(iAttr._ItemType
                    , iAttr._ItemNumber, iAttr._DriverItem._options.Kind );
		}
		#endregion

		#region COMMON DEVICE ROUTINES

		/// <summary>
		/// Re-reads one group from the device. Connection and manual-manage groups do no I/O and
		/// report 1, and an unlisted type is logged but still reports 1, because rc starts at 1.
		/// </summary>
		public int ReReadDataGroupByType(VelmeVik.BIG_SOURCE_NAME type)
		{
			int rc = 1;

			switch(type)
			{
				case VelmeVik.BIG_SOURCE_NAME.CONNECTION_PARAMS:
					rc = 1; break;

				case VelmeVik.BIG_SOURCE_NAME.MANUAL_MANAGE:
					rc = 1; break;

				case VelmeVik.BIG_SOURCE_NAME.DEVICE_INFO:
					rc = ReadVersionInfo(); break;

				case VelmeVik.BIG_SOURCE_NAME.CURRENT_RECORD:
					rc = ReadCurrentRecordClassicModbus(); break;

				default:
					_Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
					break;
			}

			return rc;
		}

		/// <summary>
		/// Polls subscribed groups: a group is read once its smallest subscribe period has passed
		/// since its last read. It always returns 1, and a failed read is signalled by status SKIP.
		/// </summary>
		public int ReadSubscribeValues()
		{
			int rc = 0;

			if (_Status != Status.WORK)
				return 1;

			for (rc = 0; rc < (int)VelmeVik.BIG_SOURCE_NAME.SIZE; rc++)
			{
				if (_ItemAttributesSK296Command_Current[rc]._MinInterval != TimeSpan.Zero 
                    && _ItemAttributesSK296Command_Current[rc]._AttributesArray.GetCount() > 0)
				{
                    var timedif = DateTime.Now - _ItemAttributesSK296Command_Current[rc]._LastTime;
                    if (timedif >= _ItemAttributesSK296Command_Current[rc]._MinInterval)
					{
						int readed = 1;
						// Only CURRENT_RECORD triggers a device read; any other due group keeps
						// readed at 1 and simply has its time stamp advanced.
						switch ((VelmeVik.BIG_SOURCE_NAME)rc)
						{
							case VelmeVik.BIG_SOURCE_NAME.CURRENT_RECORD:
								readed = ReReadDataGroupByType((VelmeVik.BIG_SOURCE_NAME)rc);
								break;
						}

						if (readed != 0)
						{
                            _ItemAttributesSK296Command_Current[rc]._LastTime = DateTime.Now;
						}
						else
						{
							// A failed read stops polling the remaining groups; GetConnect has to
							// run again before work resumes.
							_connectionStatus.m_Value = 0;
							_Status = Status.SKIP;
							return 1;
						}
					}
				}
			}

			return 1;
		}

		/// <summary>
		/// Handles DirectWrite and DirectRead commands for each group. Writes are validated one by
		/// one and then sent as a single group write; reads share one group re-read. Every handled
		/// command is marked ready with 0 or E_FAIL.
		/// </summary>
		public int Execute_DA_ClientCommand()
		{
			int rc = 1;
			int i = 0;
			int j = 0;
			int k = 0;

			if (_Status != Status.WORK)
				return 1;

			//цикл по группам
			for (i = 0; i < (int)VelmeVik.BIG_SOURCE_NAME.SIZE; i++)
			{
				// New per-group collections; ccWrite and iaWrite are filled together, so the same
				// index pairs a write command with its item's attributes.
				ClientCommandArray ccAll = new ClientCommandArray();
				ClientCommandArray ccWrite = new ClientCommandArray();
				ItemAttributesSk296Array iaWrite = new ItemAttributesSk296Array();

				//цикл по атрибутам в группе
				for (j = 0; j < _ItemAttributesSK296Command_Current[i]._AttributesArray.GetCount(); j++)
				{
					ItemAttributesSk296 iAttr = _ItemAttributesSK296Command_Current[i]._AttributesArray.GetAt(j);

					lock (iAttr._DriverItem._clienCmd)
					{
						for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
						{
							ClientCommand clientCmd = iAttr._DriverItem._clienCmd.GetAt(k);

							// Commands already answered are left alone, so a command is completed
							// at most once.
							if (clientCmd._is_ready)
								continue;

							switch (clientCmd._type)
							{
								case ClientCommand.TType.DirectWrite:
									ccWrite.Add(clientCmd); iaWrite.Add(iAttr); break;

								case ClientCommand.TType.DirectRead:
									ccAll.Add(clientCmd); break;

								// Advise and HistoryRead are served by the HDA pass, not here.
								case ClientCommand.TType.Advise:
								case ClientCommand.TType.HistoryRead:
									break;		//skip

								default:
									throw new UserException(string.Format(
                                        "Generation8_Sk296_Device: Execute_DA_ClientCommand (1): {0}"
                                        , _options.Kind), _device._Services);
							}
						}
					}
				}

				if (ccWrite.GetCount() > 0)
				{
					int execute;
					int testValue;
					ClientCommand cmd;

					execute = 0;

					for (j = 0; j < ccWrite.GetCount(); j++)
					{
						cmd = ccWrite.GetAt(j);

						// The protocol object checks and stages each value: -1 finishes the
						// command as success without a device write, 0 fails it, and 1 counts it
						// for the group write below.
						testValue = PrepareAndControlWriteItem(iaWrite.GetAt(j), cmd._writing_value);
						switch (testValue)
						{
							case -1:
								ccWrite.GetAt(j)._result_code = 0;
								ccWrite.GetAt(j)._is_ready = true;
								break;

							case 0:
								ccWrite.GetAt(j)._result_code = E_FAIL;
								ccWrite.GetAt(j)._is_ready = true;
								break;

							case 1:
								execute++;
								break;
						}
					}

					// One write covers the whole group. For example, three staged values with a
					// successful write and re-read all get result 0; if the write or the follow-up
					// re-read fails, all three get E_FAIL.
					if (execute > 0)
					{
						int result_code;
						ClientCommand cmd1;

						result_code = 0;
						rc = 1;

						rc = WriteDataGroupByType((VelmeVik.BIG_SOURCE_NAME)i);

						if (rc > 0)
						{
							// After a successful write the group is read back and copied, so later
							// value lookups show the device's state; this re-read's result decides
							// the write commands' result code.
							rc = ReReadDataGroupByType((VelmeVik.BIG_SOURCE_NAME)i);
							CopyStructsByType((VelmeVik.BIG_SOURCE_NAME)i);
						}

						result_code = rc > 0 ? 0 : E_FAIL;

						for (j = 0; j < ccWrite.GetCount(); j++)
						{
							cmd1 = ccWrite.GetAt(j);

							if (!cmd1._is_ready)
							{
								ccWrite.GetAt(j)._result_code = result_code;
								ccWrite.GetAt(j)._is_ready = true;
							}
						}
					}
				}

				// A single re-read answers every DirectRead in the group with the same result
				// code.
				if (ccAll.GetCount() > 0)
				{
					int result_code1 = 0;
					int j1;

					rc = 1;

					rc = ReReadDataGroupByType((VelmeVik.BIG_SOURCE_NAME)i);
					result_code1 = rc > 0 ? 0 : E_FAIL;

					for (j1 = 0; j1 < ccAll.GetCount(); j1++)
					{
						ccAll.GetAt(j1);

						ccAll.GetAt(j1)._result_code = result_code1;
						ccAll.GetAt(j1)._is_ready = true;
					}
				}
			}

			return 1;
		}

		public int PrepareAndControlWriteItem(ItemAttributesSk296 iAttr, object write_value)
		{
			return _Sk296.PrepareAndControlWriteItem(write_value
				, iAttr._bigSourceName, iAttr._ItemType
				, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}

		/// <summary>
		/// Only the manual-manage group is writable; any other type is logged and reports 0, so its
		/// write commands get E_FAIL.
		/// </summary>
		public int WriteDataGroupByType(VelmeVik.BIG_SOURCE_NAME type)
		{
			int rc = 0;

			switch(type)
			{
				case VelmeVik.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    rc = WriteManualManage(); break;

				default:
					_Services.Logger.AddMessage("Недопустимый тип группы для записи!");
					return 0;
			}

			return rc;
		}

		public int CopyStructsByType(VelmeVik.BIG_SOURCE_NAME type)
		{
			return _Sk296.CopyStructsByType(type);
		}

		#endregion

		#region DRIVER ELEMENTS MANAGEMENT

		/// <summary>
		/// Accepts only items whose kind classifies as ITEM; unknown and group kinds are rejected
		/// with an exception.
		/// </summary>
		public override ItemAttributes SetItemAttributese(DriverItem item)
		{
			if (item == null)
				throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);

			KindOfItem kit = GetKindOfItem(item._options);
			if (kit == KindOfItem.UNKNOWN)
				throw new UserException(string.Format(
                    "Несоответствие категорий! Неизвестное kind=={0}"
					, item._options.Kind), _Services);
			if (kit == KindOfItem.GROUP)
				throw new UserException(string.Format(
                    "Недопустимый kind элемента {0}", item._options.Kind), _Services);
			if (kit == KindOfItem.ITEM)
				return ParseItemAttributes(item);
			else
				throw new UserException(string.Format(
                    "Неизвестное kind=={0}", item._options.Kind), _Services);
		}

		/// <summary>
		/// Turns an item's kind string into attributes. Fixed connection kinds are handled
		/// directly; every other kind must start with DriverItem___ or Group___ and then
		/// AllVariables. followed by a known section, or an exception is thrown.
		/// </summary>
		public ItemAttributesSk296 ParseItemAttributes(DriverItem item)
		{
			string kind = item._options.Kind;
			ItemAttributesSk296 iAttr = new ItemAttributesSk296(item);

			// Starts with no subscribe period; the section parsers set one only if the item has an
			// Interval property.
			iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

			switch (kind)
			{
				case "Connection":
					var netaddress = item._options.Properties.Find("NetAddress");
					if (netaddress == null)
						new UserException(string.Format(
                            "Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!")
							, _Services);
					else
						_NetAddress = (int)netaddress.Value;

					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = VelmeVik.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 0;
					break;

				case "ModemConnected":
					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = VelmeVik.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 1;
					break;

				case "Ready4Disconnect":
					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = VelmeVik.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 1;
					break;

				case "CanDisconnect":
					iAttr._ArchType = ARCHIVE_TYPE.Bounds;
					iAttr._bigSourceName = VelmeVik.BIG_SOURCE_NAME.CONNECTION_PARAMS;
					iAttr._ItemType = 3;
					break;

				default:
					// Worked path: DriverItem___AllVariables.Record.ArchiveNs.3.Chrono.1 loses its
					// prefixes down to 3.Chrono.1, the file number becomes 2, and ParseRecord
					// receives Chrono.1.
					if (kind.StartsWith("DriverItem___"))
					{
                        kind = kind.Replace("DriverItem___", "");
					}
					else if (kind.StartsWith("Group___"))
					{
                        kind = kind.Replace("Group___", "");
					}
					else
						throw new UserException(string.Format(
                            "Ошибка выполнения ParseItemAttributes для переменной ({0})"
							, item._options.Kind), _Services);

					if (kind.StartsWith("AllVariables.DeviceInfo."))
					{
						kind = kind.Replace("AllVariables.DeviceInfo.", "");

						ParseDeviceInfo(item, iAttr, kind, ARCHIVE_TYPE.Bounds);
					}
					else if (kind.StartsWith("AllVariables.ManualManage."))
					{
						kind = kind.Replace("AllVariables.ManualManage.", "");

						ParseManualManage(item, iAttr, kind, ARCHIVE_TYPE.Bounds);
					}
					else if (kind.StartsWith("AllVariables.Record."))
					{
						BIG_SOURCE_NAME RecType = BIG_SOURCE_NAME.SIZE;
						ARCHIVE_TYPE archive_type = ARCHIVE_TYPE.Unknown;

						kind = kind.Replace("AllVariables.Record.", "");

						if (kind.StartsWith("Current."))
						{
							archive_type = ARCHIVE_TYPE.Bounds;
							RecType = BIG_SOURCE_NAME.CURRENT_RECORD;
							kind = kind.Replace("Current.", "");
						}
						else if (kind.StartsWith("ArchiveCurrent."))
						{
							archive_type = ARCHIVE_TYPE.Chrono;
							RecType = BIG_SOURCE_NAME.ARCHIVE_RECORD;
							kind = kind.Replace("ArchiveCurrent.", "");
						}
						else if (kind.StartsWith("ArchiveRegister."))
						{
							archive_type = ARCHIVE_TYPE.Chrono;
							RecType = BIG_SOURCE_NAME.REGISTER_RECORD;
							kind = kind.Replace("ArchiveRegister.", "");
						}
						else if (kind.StartsWith("ArchiveChangeBD."))
						{
							archive_type = ARCHIVE_TYPE.Chrono;
							RecType = BIG_SOURCE_NAME.CHANGE_BD_RECORD;
							kind = kind.Replace("ArchiveChangeBD.", "");
						}
						else if (kind.StartsWith("ArchiveAdminEvent."))
						{
							archive_type = ARCHIVE_TYPE.Chrono;
							RecType = BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
							kind = kind.Replace("ArchiveAdminEvent.", "");
						}
						else if (kind.StartsWith("ArchiveNs."))
						{
							archive_type = ARCHIVE_TYPE.Chrono;
							RecType = BIG_SOURCE_NAME.NS_ARCH_RECORD;
							kind = kind.Replace("ArchiveNs.", "");

							int idx = kind.IndexOf(".");
							if (idx == -1)
								throw new UserException(string.Format(
                                    "Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
							string substr = kind.Substring(0, idx);
							kind = kind.Remove(0, idx + 1);

							// Files are numbered from 1 in the kind string and stored 0-based;
							// int.Parse throws on a non-numeric segment.
							iAttr._ArchNsFileNum = (int.Parse(substr)) - 1;
						}
						else
						{
							throw new UserException(string.Format(
                                "Необрабатываемый тип для ({0})", item._options.Kind), _Services);
						}

						switch (RecType)
						{
							case BIG_SOURCE_NAME.CURRENT_RECORD:
							case BIG_SOURCE_NAME.ARCHIVE_RECORD:
							case BIG_SOURCE_NAME.REGISTER_RECORD:
							case BIG_SOURCE_NAME.NS_ARCH_RECORD:
								ParseRecord(item, iAttr, kind, archive_type, RecType); break;

							case BIG_SOURCE_NAME.CHANGE_BD_RECORD:
								ParseChangeBdRecord(item, iAttr, kind, archive_type, RecType); break;

							case BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
								ParseAdminEventRecord(item, iAttr, kind, archive_type, RecType); break;

							default:
								throw new UserException(string.Format(
                                    "Необрабатываемый тип для ({0})", item._options.Kind), _Services);
						}
					}
					else
						throw new UserException(string.Format(
                            "Создание типа, не относящегося к узлу 'Все переменные' ({0})"
							, item._options.Kind), _Services);

					break;
			}

			// Each item is stored in exactly one list; Chrono items go to the archive list, and
			// Bounds items, including the connection kinds, go to the current list.
			if (iAttr._ArchType == ARCHIVE_TYPE.Chrono)
				_attributesArrayAll_Archive.Add(iAttr);
			else
				_attributesArrayAll_Current.Add(iAttr);

			_all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();

			return iAttr;
		}

		/// <summary>
		/// Returns 0 for any item that is not Bounds, so history items cannot be read through this
		/// path.
		/// </summary>
		public override int Read(DriverItem item)
		{
			ItemAttributesSk296 iAttr = (ItemAttributesSk296)item._iAttr;

			if (iAttr._ArchType != ARCHIVE_TYPE.Bounds)
				return 0;

			return 1;
		}

		public int Write(DriverItem item, object value)
		{
			ItemAttributesSk296 iAttr = (ItemAttributesSk296)item._iAttr;

			if (iAttr._WriteEnable == false)
				return 0;
			return 1;
		}

		/// <summary>
		/// Maps device-info field names to item types 0 through 5; an unknown name falls back to
		/// type 0.
		/// </summary>
		public void ParseDeviceInfo(DriverItem item, ItemAttributesSk296 iAttr, string kind, ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = VelmeVik.BIG_SOURCE_NAME.DEVICE_INFO;

			IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
            
            iAttr._ItemNumber = 0;

			switch (kind)
			{
				case "DeviceType":
					iAttr._ItemType = 0; break;

				case "SoftwareVersion":
					iAttr._ItemType = 1; break;

				case "HardwareVersion":
					iAttr._ItemType = 2; break;

				case "ByteOrder":
					iAttr._ItemType = 3; break;

				case "WordOrder":
					iAttr._ItemType = 4; break;

				case "ReleaseDate":
					iAttr._ItemType = 5; break;

				default:
					iAttr._ItemType = 0; break;
			}
		}

		/// <summary>
		/// Empties every bucket of the given array and refills it from arrayAll by source group.
		/// With CheckSubscribePeriod above 0 it also recounts subscribed items and keeps, per
		/// group, the smallest nonzero period; for example, periods of 5 s and 2 s leave 2 s.
		/// </summary>
		public void SortItemAttributesByCommand(ItemAttributesSk296Array arrayAll, ItemAttributesSK296Command[] ItemAttributesSK296Command, int CheckSubscribePeriod)
		{
			int i = 0;
			int max_count = (int)VelmeVik.BIG_SOURCE_NAME.SIZE;

			for (i = 0; i < max_count; i++)
				ItemAttributesSK296Command[i].Clear();

			if (CheckSubscribePeriod > 0)
				_subscribed_da_cnt = 0;

			for (i = 0; i < arrayAll.GetCount(); i++)
			{
				ItemAttributesSk296 iAttr = arrayAll.GetAt(i);
				// Items still marked SIZE never got a source group and are left out of every
				// bucket.
				if (iAttr._bigSourceName != BIG_SOURCE_NAME.SIZE)
				{
					ItemAttributesSK296Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);
					if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
					{
						_subscribed_da_cnt++;
						if (ItemAttributesSK296Command[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero || iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK296Command[(int)iAttr._bigSourceName]._MinInterval)
							ItemAttributesSK296Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
					}
				}
			}
		}

		/// <summary>
		/// A modem link requires the three connection-control items; they parse as Bounds, so only
		/// the current list is searched. Other link types pass with no check.
		/// </summary>
		public override void CheckBeforeModemConnect()
		{
			if (_DevCommSettings.Count < 1)
				throw new UserException(
                    string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!")
					, _Services);

			DeviceCommSettings devCommSettings = (DeviceCommSettings)_DevCommSettings[0];
            if (devCommSettings._ConnectType == "Модемное")
			{
				string[] need = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
				string[] needmsg = { "Соединение с объектом установлено"
					, "Готовность разорвать соединение", "Команда разорвать соединение" };

				for (int needidx = 0; needidx < need.Length; needidx++)
				{
					bool found = false;
					for (int i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
					{
						if (_attributesArrayAll_Current.GetAt(i)._DriverItem._options.Kind == need[needidx])
						{
							found = true;
							break;
						}
					}
					if (!found)
						throw new UserException(string.Format(
                            "При коммутируемом соединении должна быть создана ОРС переменная {0}"
							, needmsg[needidx]), _Services);
				}
			}
		}
		#endregion
		#endregion

		#region HDA
		public int ReadCurrentRecordClassicModbus()
		{
			AddLogString(string.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk296.ReadCurrentRecordClassicModbus();
		}

		/// <summary>
		/// Sets group and archive flag, then decodes the rest of the kind. Numbers written 1-based
		/// become 0-based item numbers, such as AnalogParams.4 giving type 1, number 3.
		/// </summary>
		public void ParseRecord(DriverItem item, ItemAttributesSk296 iAttr, string kind, ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;

			switch (RecType)
			{
				case BIG_SOURCE_NAME.CURRENT_RECORD:
					iAttr._IsArchiveItem = 0; break;

				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
					iAttr._IsArchiveItem = 1; break;

			}

			IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
            
            if (kind.StartsWith("Chrono."))
			{
				kind = kind.Replace("Chrono.", "");
				iAttr._ItemType = 0;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}
			else if (kind.StartsWith("AnalogParams."))
			{
				kind = kind.Replace("AnalogParams.", "");
				iAttr._ItemType = 1;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}
			else if (kind.StartsWith("AvarPredSit."))
			{
				kind = kind.Replace("AvarPredSit.", "");
				iAttr._ItemType = 2;
				iAttr._ItemNumber = 0;
				if (kind.StartsWith("BitArray_"))
				{
					kind = kind.Replace("BitArray_", "");
				}
				// The optional BitArray_ prefix is dropped, so AvarPredSit.BitArray_7 and
				// AvarPredSit.7 both map to item number 6.
				iAttr._ItemNumber += int.Parse(kind) - 1;
			}
			else if (kind.StartsWith("SysSost."))
			{
				kind = kind.Replace("SysSost.", "");
				iAttr._ItemType = 3;

				switch (kind)
				{
					case "String":
						iAttr._ItemNumber = 0; break;

					case "Number":
						iAttr._ItemNumber = 1; break;
				}
			}
			else if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
			{
				int idx = -1;
				int BitNumberAll = 0;
				int BitNumber = 0;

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

				idx = kind.IndexOf(".");
				if (idx == -1)
					throw new UserException(string.Format(
                        "Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
				string substr = kind.Substring(0, idx);
				string substr1 = kind.Substring(idx + 1);

				if (substr1.StartsWith("BitArray_"))
				{
					substr1 = substr1.Replace("BitArray_", "");
				}

				BitNumberAll = (int.Parse(substr)) - 1;
				BitNumber = (int.Parse(substr1)) - 1;

				// The first number picks a block and the second a bit within it:
				// SostInputs.2.BitArray_5 gives 1 times m_MaxInOutItemsCnt plus 4.
				iAttr._ItemNumber = BitNumberAll
                    * VelmeVik.CVelmeVik.m_MaxInOutItemsCnt + BitNumber;
			}
			else if (kind.StartsWith("Common."))
			{
				kind = kind.Replace("Common.", "");
				iAttr._ItemType = 6;

				switch (kind)
				{
					case "CauseOfAvar":
						iAttr._ItemNumber = 0; break;

					case "BlockedZno":
						iAttr._ItemNumber = 1; break;

					case "CurrentOper":
						iAttr._ItemNumber = 2; break;
				}
			}
			else if (kind.StartsWith("SostK."))
			{
				kind = kind.Replace("SostK.", "");
				iAttr._ItemType = 7;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}
			else if (kind.StartsWith("SostReg."))
			{
				kind = kind.Replace("SostReg.", "");
				iAttr._ItemType = 8;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}
			else if (kind.StartsWith("SostMech."))
			{
				kind = kind.Replace("SostMech.", "");
				iAttr._ItemType = 9;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}
			else if (kind.StartsWith("NasosSost."))
			{
				kind = kind.Replace("NasosSost.", "");
				iAttr._ItemType = 10;

				// Worked case: NasosSost.3.Purpose gives item number 2, and the field name after
				// the dot has to be one of the five listed names.
				int idx = kind.IndexOf(".");
				iAttr._ItemNumber = (int.Parse(kind.Substring(0, idx))) - 1;
				kind = kind.Remove(0, idx + 1);

				switch (kind)
				{
					case "ToutResurs":
						break;
					case "ToutAvarNasos":
						break;
					case "Purpose":
						break;
					case "SostZadw":
						break;
					case "SostZadwAfter":
						break;

					default:
						throw new UserException(string.Format(
                            "Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
				}
			}
			else if (kind.StartsWith("NasosGrSost."))
			{
				kind = kind.Replace("NasosGrSost.", "");
				iAttr._ItemType = 11;
				iAttr._ItemNumber = int.Parse(kind) - 1;
			}
			else
				throw new UserException(string.Format(
                    "Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}

		/// <summary>
		/// Only current records give live values here; archive-type records return a text value
		/// with COMM_FAILURE quality that points clients to HDA.
		/// </summary>
		public OpcValue GetOpcValueByItem4Record(ItemAttributesSk296 iAttr)
		{
			switch (iAttr._bigSourceName)
			{
				case BIG_SOURCE_NAME.CURRENT_RECORD:
					return _Sk296.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber
						, iAttr._DriverItem._options.Kind);

				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
					return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
			}

			return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
		}

		public int ReadCheckSumms_RAM()
		{
			AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk296.ReadCheckSumms_RAM();
		}

		public int ReadExtDevices_FLASH()
		{
			AddLogString(string.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk296.ReadExtDevices_FLASH();
		}

		public int ReadPhysMeans_FLASH()
		{
			AddLogString(string.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return _Sk296.ReadPhysMeans_FLASH();
		}

		/// <summary>
		/// Runs only when some command needs an immediate read, when the catalogue has never been
		/// read, or when the last catalogue read is more than 30 s old; otherwise it returns 1
		/// without touching any command.
		/// </summary>
		public int Execute_HDA_ClientCommand()
		{
			if (_Status != Status.WORK)
				return 1;

			if (_hda_cmd_cnt == 0)
				return 1;

			int i, j;

			//если в данной порции обслуживались HDA команды - обновляем архивный каталог
			if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime(0) 
                || (_need_read_hda_cmd_immediatelly_cnt == 0 
                && DateTime.Now - _LastReadArchInfoTime > new TimeSpan(0, 0, 30)))
			{
				if (ReadArchiveInfo_RAM(1) == 0)
				{
					// A failed catalogue read drops the device to SKIP, the same as the failures
					// in GetConnect.
					_connectionStatus.m_Value = 0;
					_Status = Status.SKIP;
					return 0;
				}
			}
			else
				return 1;

			// Starts with no read requested, so if no command needs one, no archive record is
			// fetched in this pass.
			THDAParams hda_params = new THDAParams();

			hda_params.m_IsMustRead = 0;
			hda_params.m_IsMustUpdate = 0;
			hda_params.m_ArchType = 0;
			hda_params.m_FileNo = 0;
			hda_params.m_RecNo = 0;

			for (i = 0; i < (int)VelmeVik.BIG_SOURCE_NAME.SIZE; i++)
			{
				for (j = 0; j < _cmd_array_hda[i].GetCount(); j++)
				{
					ClientCommand cmd = _cmd_array_hda[i].GetAt(j);
					// Every pending HDA command gets its values updated, but only the first
					// command that needs a device read is read in this pass; others wait for later
					// passes.
					// The step runs under the command's lock, which the timer thread holds while it answers it.
					lock (cmd)
					{
					THDAParams hda_params1 = GetItemRequiredOperation(cmd);

					if (hda_params1.m_IsMustUpdate != 0)
						UpdateHDAItemClientCmdValue(cmd, hda_params1);

					if (hda_params1.m_IsMustRead != 0 && hda_params.m_IsMustRead == 0)
						hda_params = hda_params1;
					}
				}
			}

			// A failed record read returns 0 but leaves status unchanged, so the same record can
			// be requested again on a later pass.
			if (hda_params.m_IsMustRead != 0 
                && ReadArchiveRecordClassicModbus(hda_params) < 1)
				return 0;

			return 1;
		}

		/// <summary>
		/// Copies the command's progress state into a parameter block, lets the protocol object
		/// decide whether to read and/or update, and writes the updated progress back onto the
		/// command.
		/// </summary>
		private THDAParams GetItemRequiredOperation(ClientCommand cmd)
		{
			byte old_is_advising = 0;
			THDAParams Res = new THDAParams();
			ItemAttributesSk296 iAttr = (ItemAttributesSk296)cmd._iAttr;

			Res.m_IsMustRead = 0;
			Res.m_IsMustUpdate = 0;
			Res.m_pOPCValues = new System.Collections.ArrayList();
			Res.m_StartTime = cmd._startTime;
			Res.m_EndTime = cmd._endTime;
			Res.m_ArchType = (ushort)iAttr._bigSourceName;
			Res.m_FileNo = 0;
			Res.m_RecNo = 0;
			Res.m_iType = iAttr._ItemType;
			Res.m_ItemNumber = iAttr._ItemNumber;
			Res.m_pKind = iAttr._DriverItem._options.Kind;
            Res.m_IsAdvise = (byte)(
                cmd._type == ClientCommand.TType.Advise ? 1 : 0);
            Res.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
			Res.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
			Res.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
			Res.m_LastHDATime = cmd._LastHDATime;

			switch (iAttr._bigSourceName)
			{
				case BIG_SOURCE_NAME.CURRENT_RECORD:
				case BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case BIG_SOURCE_NAME.REGISTER_RECORD:
				case BIG_SOURCE_NAME.CHANGE_BD_RECORD:
				case BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
					Res.m_FileNo = 0;
					break;

				// Only numbered archives carry a file number; the other record groups use file 0,
				// and an unlisted group returns with both flags 0 and no protocol call.
				case BIG_SOURCE_NAME.NS_ARCH_RECORD:
					Res.m_FileNo = (ushort)iAttr._ArchNsFileNum;
					break;

				default:
					Res.m_IsMustRead = 0;
					Res.m_IsMustUpdate = 0;
					return Res;
			}

			old_is_advising = Res.m_IsAdvisingNow;
			_Sk296.GetItemRequiredOperation(Res);

			cmd._IsHDAMandatoryFinished = Res.m_IsHDAMandatoryFinished;
			cmd._IsAdvisingNow = Res.m_IsAdvisingNow;
			cmd._LastHDAIdxOfRec = Res.m_LastHDAIdxOfRec;
			cmd._LastHDATime = Res.m_LastHDATime;
			// A change in advising state raises the HDA change counter, so the next WorkLoop
			// rebuilds the HDA command lists and immediate-read counts.
			if (old_is_advising != Res.m_IsAdvisingNow)
				_HDACommandChangeCnt++;
			return Res;
		}

		/// <summary>
		/// Moves values produced by the protocol object into the command as new OpcValue objects
		/// and empties the shared list. The command completes when values arrived, or when an empty
		/// batch follows a stored count of -1.
		/// </summary>
		private void UpdateHDAItemClientCmdValue(ClientCommand cmd, THDAParams hda_params)
		{

			int count = hda_params.m_pOPCValues.Count;

			for (int i = 0; i < hda_params.m_pOPCValues.Count; i++)
			{
				OpcValue old_value = (OpcValue)hda_params.m_pOPCValues[i];
				cmd._OPC_HDA_Values.Add(new OpcValue(old_value.Value, old_value.Quality, old_value.Time));
			}
			hda_params.m_pOPCValues.Clear();

			if (count > 0 || (count == 0 && cmd._LastUpdateValCnt == -1))
				cmd._is_ready = true;
			cmd._LastUpdateValCnt = count;
		}

		/// <summary>
		/// The time stamp is taken whether or not the read succeeded, so it also resets the 30 s
		/// timer in Execute_HDA_ClientCommand.
		/// </summary>
		public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
		{
			AddLogString(string.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			int rc = _Sk296.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
			_LastReadArchInfoTime = DateTime.Now;
			return rc;
		}


		public int ReadArchiveRecordClassicModbus(THDAParams hda_params)
		{
			AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
			int rc = _Sk296.ReadArchiveRecordClassicModbus(hda_params);
			return rc;
		}

		#region ChangeBdRecord
		public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk296 iAttr, string kind, ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

            if (kind == "Text")
			{
				iAttr._ItemType = 0;
				iAttr._ItemNumber = 0;
			}
			else
				throw new UserException(string.Format(
                    "Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}

		public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk296 iAttr)
		{
			CHANGE_BD_RECORD cbd = (CHANGE_BD_RECORD)iAttr._ItemType;

			switch (cbd)
			{
				case CHANGE_BD_RECORD.TEXT:
					return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
			}

			return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
		}
		#endregion

		#region AdminEventRecord
		public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk296 iAttr, string kind, ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = RecType;
			iAttr._IsArchiveItem = 1;

			IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
            
            if (kind == "Text")
			{
				iAttr._ItemType = 0;
				iAttr._ItemNumber = 0;
			}
			else
				throw new UserException(string.Format(
                    "Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}

		public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk296 iAttr)
		{
			ADMIN_RECORD ar = (ADMIN_RECORD)iAttr._ItemType;

			switch (ar)
			{
				case ADMIN_RECORD.TEXT:
					return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
			}

			return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
		}
		#endregion

		/// <summary>
		/// Rebuilds the per-group HDA command lists from the archive buckets and recounts pending,
		/// immediate-read and in-use commands; DirectRead and DirectWrite are left to the DA pass.
		/// </summary>
		public void SortHDAItems()
		{
			int i = 0;
			int j = 0;
			int k = 0;
			UInt64 HDACommandsInUse = 0;	//используются
			
			_need_read_hda_cmd_immediatelly_cnt = 0;
			_hda_cmd_cnt = 0;

			int max_count = (int)VelmeVik.BIG_SOURCE_NAME.SIZE;
			for (i = 0; i < max_count; i++)
			{
				_cmd_array_hda[i].Clear();

				//цикл по атрибутам в группе
				for (j = 0; j < _ItemAttributesSK296Command_Archive[i]._AttributesArray.GetCount(); j++)
				{
					ItemAttributesSk296 iAttr = _ItemAttributesSK296Command_Archive[i]._AttributesArray.GetAt(j);

					lock (iAttr._DriverItem._clienCmd)
					{
						for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
						{
							ClientCommand clientCmd = iAttr._DriverItem._clienCmd.GetAt(k);

							if (clientCmd._is_ready)
								continue;

							switch (clientCmd._type)
							{
								case ClientCommand.TType.Advise:
								case ClientCommand.TType.HistoryRead:
									// A command needs an immediate read while its mandatory
									// history part is unfinished or while it is advising now.
									if (clientCmd._IsHDAMandatoryFinished == 0 
                                        || clientCmd._IsAdvisingNow == 1)
										_need_read_hda_cmd_immediatelly_cnt++;
									if (clientCmd._IsHDAMandatoryFinished == 0)
										HDACommandsInUse++;
									_cmd_array_hda[i].Add(clientCmd);
									_hda_cmd_cnt++;
									break;

								case ClientCommand.TType.DirectWrite:
								case ClientCommand.TType.DirectRead:
									break; //skip

								default:
									throw new UserException(string.Format(
                                        "Generation8_Sk296_Device: SortHDAItems (1): {0}", _options.Kind)
										, _device._Services);
							}
						}
					}
				}
			}

			// Only commands with unfinished mandatory history count as in use;
			// CheckReady4Disconnect reports ready only when this is 0.
			_HDACommandsInUse = HDACommandsInUse;
		}

        public override int CheckReady4Disconnect()
		{
			if (_HDACommandsInUse != 0)
                return 0;
			return 1;
		}

        /// <summary>
        /// Removes an element's attributes from whichever list holds them; the current list is
        /// searched first.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
			int pos = 0;
            for (pos = 0; pos < _attributesArrayAll_Current.GetCount(); pos++)
            {
                ItemAttributesSk296 iAttr = _attributesArrayAll_Current.GetAt(pos);
                if (iAttr._DriverItem == element)
                {
                    _attributesArrayAll_Current.Remove(iAttr);
					// Setting pos to -1 marks the element as found, so the archive list is not
					// searched.
					pos = -1;
					break;
                }
            }

            if (pos >= 0)
			{
				for (pos = 0; pos < _attributesArrayAll_Archive.GetCount(); pos++)
				{
					ItemAttributesSk296 iAttr = _attributesArrayAll_Archive.GetAt(pos);
					if (iAttr._DriverItem == element)
					{
						_attributesArrayAll_Archive.Remove(iAttr);
						pos = -1;
						return;
					}
				}
			}
        }
		#endregion

		#region MANUAL MANAGE
		/// <summary>
		/// Maps manual-manage field names to item types 0 through 5; an unknown name falls back to
		/// type 0, the same as MechType.
		/// </summary>
		public void ParseManualManage(DriverItem item, ItemAttributesSk296 iAttr, string kind, ARCHIVE_TYPE archType)
		{
			iAttr._ArchType = archType;
			iAttr._bigSourceName = VelmeVik.BIG_SOURCE_NAME.MANUAL_MANAGE;

			IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

			iAttr._ItemNumber = 0;

			switch (kind)
			{
				case "MechType":
					iAttr._ItemType = 0; break;

				case "MechNo":
					iAttr._ItemType = 1; break;

				case "Cmd":
					iAttr._ItemType = 2; break;

				case "Tout":
					iAttr._ItemType = 3; break;

				case "Exe":
					iAttr._ItemType = 4; break;

				case "Result":
					iAttr._ItemType = 5; break;

				default:
					iAttr._ItemType = 0; break;
			}
		}

		public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk296 iAttr)
		{
			return _Sk296.GetOpcValueByItem4ManualManage(iAttr._ItemType
                    , iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		}

		/// <summary>
		/// Sends the staged manual-manage values; Execute_DA_ClientCommand treats a result above 0
		/// as success.
		/// </summary>
		public int WriteManualManage()
		{
			return _Sk296.WriteManualManage();
		}
		#endregion
		#endregion
	}

	#endregion
}
