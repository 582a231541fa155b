/*
 * Connects an OPC server to one device over Modbus through a protocol object, `_Sk360`, which
 * shares this class's buffers and send delegate through `_io`. Configured items have their kind
 * paths parsed into attributes: a source group, an item type and an item number. Bounds items go
 * into a current list and Chrono items into an archive list, and both lists are then bucketed per
 * source group. GetConnect runs a fixed chain of device reads and switches the status to WORK.
 * After that, WorkLoop re-buckets items whenever its change counters differ from their stored
 * snapshots, then runs pending direct read/write commands, history commands and periodic
 * subscription reads, in that order. Any failed device exchange sets the connection value to 0 and
 * the status to SKIP, which stops polling until the next successful connect.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Windows.Forms;
using static Globals.CModbusManager;
using InSAT.OPC;
using InSAT.MasterOpc.Common;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk360
{
using SpeconDeviceSk360;

/// <summary>
/// Device class that plugs the item parsing, per-group polling and history command handling
/// described above into the shared device base class.
/// </summary>
class Generation8_Sk360_Device : Generation8_Specon_Device
{
	/// <summary>
	/// Protocol object created in InitSpeconDriver; every device read, value lookup and history
	/// step is delegated to it.
	/// </summary>
	public CSpeconDeviceSk360 _Sk360;
	/// <summary>
	/// Attributes of all items whose archive type is not Chrono. ParseItemAttributes fills it, and
	/// WorkLoop locks it while re-bucketing.
	/// </summary>
	public ItemAttributesSk360Array _attributesArrayAll_Current = new ItemAttributesSk360Array();
	/// <summary>
	/// Per-source buckets of current items, indexed by the integer value of the item's source
	/// group. The length RECORD_NS + 1 requires every source value used as an index to be at most
	/// RECORD_NS.
	/// </summary>
	public ItemAttributesSK360Command[] _ItemAttributesSK360Command_Current = new ItemAttributesSK360Command[(int)SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS + 1];
	/// <summary>
	/// Attributes of all Chrono (history) items. RemoveChildByDevice removes from it, and the
	/// archive re-bucketing in WorkLoop reads from it.
	/// </summary>
	public ItemAttributesSk360Array _attributesArrayAll_Archive = new ItemAttributesSk360Array();
	/// <summary>
	/// Per-source buckets of archive items. SortHDAItems collects pending history commands from
	/// these buckets.
	/// </summary>
	public ItemAttributesSK360Command[] _ItemAttributesSK360Command_Archive = new ItemAttributesSK360Command[(int)SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS + 1];
	/// <summary>
	/// Per-source lists of pending Advise and HistoryRead commands. SortHDAItems rebuilds them, and
	/// Execute_HDA_ClientCommand walks them.
	/// </summary>
	public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[(int)SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS + 1];
	/// <summary>
	/// Number of pending history commands whose mandatory part is unfinished or that are advising
	/// now. While it is nonzero, every HDA pass rereads the archive directory.
	/// </summary>
	public ulong _need_read_hda_cmd_immediatelly_cnt;
	/// <summary>
	/// Total number of history commands collected by SortHDAItems. When it is zero, WorkLoop skips
	/// history processing entirely.
	/// </summary>
	public ulong _hda_cmd_cnt;
	/// <summary>
	/// Number of history commands whose mandatory part is unfinished. While it is nonzero,
	/// CheckReady4Disconnect reports that the device is not ready.
	/// </summary>
	public ulong _HDACommandsInUse;
	/// <summary>
	/// Number of current items with a nonzero subscribe period, counted by the last current-list
	/// sort. It gates ReadSubscribeValues.
	/// </summary>
	public ulong _subscribed_da_cnt;
	/// <summary>
	/// Count of successful connects. Only the very first connect passes 1 to ClearData.
	/// </summary>
	private int _SuccessConnectCnt;
	/// <summary>
	/// Enable switches for the three WorkLoop stages. Any value above zero enables a stage.
	/// </summary>
	private int _ExecuteDaEnabled = 1;
	private int _ExecuteHdaEnabled = 1;
	private int _ReadSubscribeEnabled = 1;
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public Generation8_Sk360_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
		:	base(options, driver, callback, Services, DriverType)
	{
	   // Reset here so that the first GetConnect takes the first-connect branch of ClearData.
	   _SuccessConnectCnt = 0;
       _StrDeviceTypeName = "СПЕКОН СК-360";
       // A new array of a reference type holds only nulls, and later code uses each slot without a
       // null check, so every bucket and command list is created up front.
       for (int i2 = 0; i2 < _ItemAttributesSK360Command_Current.Length; i2++)
       {
            _ItemAttributesSK360Command_Current[i2] = new ItemAttributesSK360Command();
       }
       for (int i2 = 0; i2 < _ItemAttributesSK360Command_Archive.Length; i2++)
       {
            _ItemAttributesSK360Command_Archive[i2] = new ItemAttributesSK360Command();
       }
       for (int i2 = 0; i2 < _cmd_array_hda.Length; i2++)
       {
            _cmd_array_hda[i2] = new ClientCommandArray();
       }
       // Builds `_io` and `_Sk360`, so the protocol object exists before GetConnect or any parse
       // method runs.
       InitSpeconDriver();
	}


	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	~Generation8_Sk360_Device()
	{
	   
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public override int GetConnect()
	{
		// Copied again on each connect because ParseItemAttributes can change `_NetAddress` after
		// InitSpeconDriver ran. This also replaces the fixed Modbus RTU protocol type set in
		// InitSpeconDriver with `_ProtocolType`.
		_io.m_NetNum = (byte)_NetAddress;
		_io.m_ProtocolType = _ProtocolType;
		_io.m_ModbusType = _ModbusType;


		AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));
		// A zero time means the archive directory has never been read, which makes the first HDA
		// pass read it.
		_LastReadArchInfoTime = new DateTime(0);
		_need_read_hda_cmd_immediatelly_cnt = 0;
		_hda_cmd_cnt = 0;
		_HDACommandsInUse = 0;
		_OnChangeCnt = 0;
		// Previous counters are set to 0xFFFFFFFF while the current ones are 0. They differ, so
		// the first WorkLoop re-buckets all items and rebuilds the history command lists.
		_PrevOnChangeCnt = (ulong)0xFFFFFFFF;
		_HDACommandChangeCnt = 0;
		_PrevHDACommandChangeCnt = (ulong)0xFFFFFFFF;
		_ChildrenCnt = 0;
		_PrevChildrenCnt = (ulong)0xFFFFFFFF;

       // Argument 1 is passed only when no connect has succeeded yet; on reconnects it is 0.
       _Sk360.ClearData(_SuccessConnectCnt != 0 ? 0 : 1);

		// The reads run in this order, and the first one that returns 0 jumps to FAILED and skips
		// the rest. ReadArchiveInfo_RAM also stamps `_LastReadArchInfoTime`.
		if(ReadVersionInfo() == 0) goto FAILED;
		if(ReadCheckSumms_RAM() == 0) goto FAILED;
		if(ReadExtDevices_FLASH() == 0) goto FAILED;
		if(ReadPhysMeans_FLASH() == 0) goto FAILED;
		if(ReadArchiveInfo_RAM(1) == 0) goto FAILED;
		


		// Reached only after all five reads succeed, so the copy never mixes data from a failed
		// pass.
		_Sk360.CopyAllData();
		
		// The connection value, the WORK status and the connected event are set together; WorkLoop
		// polls only while the status is WORK.
		_connectionStatus.m_Value = 1;
		_Status = Status.WORK;
		_deviceConnected.Set();
		_ConnectedTime = DateTime.Now;
		_SuccessConnectCnt++;
		AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));

		return 1;
	
		// The failure path leaves `_SuccessConnectCnt` unchanged, so the next attempt passes the
		// same ClearData argument.
		FAILED:;
		_connectionStatus.m_Value = 0;
		_Status = Status.SKIP;
		return 0;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public override int WorkLoop()
	{
		int i2;
		// Outside WORK nothing is polled. The caller still gets 1 here, just as it does after a
		// full pass.
		if(_Status != Status.WORK) return 1;

		// The counters are snapshotted before sorting and the snapshots are stored as the previous
		// values. An increment made during this pass, such as one from GetItemRequiredOperation,
		// therefore still differs next pass and triggers a new sort.
		ulong hda_command_prev_change_cnt = _HDACommandChangeCnt;
		ulong on_change_cnt = _OnChangeCnt;
		ulong children_cnt = _ChildrenCnt;
		// Current buckets are rebuilt on an OnChange or a child-count change. This is the call
		// (flag 1) that recomputes minimum intervals and `_subscribed_da_cnt`.
		if(_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
		{
			lock(_attributesArrayAll_Current)
			{
				SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK360Command_Current, 1);
			}
		}
		// Archive buckets depend only on the set of children, so only a child-count change
		// rebuilds them.
		if(_ChildrenCnt != _PrevChildrenCnt)
		{
			lock(_attributesArrayAll_Archive)
			{
				SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK360Command_Archive, 0);
			}
		}
		// SortHDAItems reads the archive buckets, so it runs after they were rebuilt above in the
		// same pass.
		if(hda_command_prev_change_cnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
		{
			SortHDAItems();
		}

		_PrevOnChangeCnt = on_change_cnt;
		_PrevChildrenCnt = children_cnt;
		_PrevHDACommandChangeCnt = hda_command_prev_change_cnt;

		// Stage order is direct commands, then history commands, then subscription polling.
		// History runs only if archive items exist and commands were collected.
		if(_ExecuteDaEnabled > 0)
		{
			Execute_DA_ClientCommand();
		}
		if(_ExecuteHdaEnabled > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
		{
			Execute_HDA_ClientCommand();
		}
		if(_ReadSubscribeEnabled > 0 && _subscribed_da_cnt > 0)
		{
			ReadSubscribeValues();
		}
		return 1;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public override InSAT.OPC.OpcValue GetOpcValueByItem(DriverItem item)
	{
		// Rejects a null item before any lookup.
		if(item == null) throw new UserException("Недопустимое значение параметра!", _Services);

		ItemAttributesSk360 iAttr = null;


		// Connection items are answered by the base helper first; a non-null result ends the
		// lookup.
		InSAT.OPC.OpcValue opcValue = GetOpcValueByItem4Connection(item);
		if(opcValue != null) return opcValue;

		// Assumes the attributes were created by ParseItemAttributes, so the cast target matches.
		iAttr = (ItemAttributesSk360)item._iAttr;
		if(iAttr == null) throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);

		// Dispatch by source group. Sources not listed here, such as CONNECTION when the base
		// helper returned null, fall through to a null result.
		switch(iAttr._bigSourceName)
		{
		case BIG_SOURCE_NAME.DEVICE_INFO:
			return GetOpcValueByItem4DeviceInfo(iAttr);
		case BIG_SOURCE_NAME.RECORD_CURRENT:
		case BIG_SOURCE_NAME.RECORD_ARCHIVE:
		case BIG_SOURCE_NAME.RECORD_NS:
		case BIG_SOURCE_NAME.RECORD_REGISTRATION:
			return GetOpcValueByItem4Record(iAttr);
		case BIG_SOURCE_NAME.RECORD_CHANGE_BD:
			return GetOpcValueByItem4ChangeBdRecord(iAttr);
		case BIG_SOURCE_NAME.RECORD_ADMIN_EVENT:
			return GetOpcValueByItem4AdminEventRecord(iAttr);
		}
		return null;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public void InitSpeconDriver()
	{
	    // Fresh parameter block. The receive and transmit buffers, lengths and connection status
	    // are shared with this class, so the protocol object works on the same buffers.
	    _io = new TIOParameters();

		_io.m_RxBinBuf = _inBuffer;
		_io.m_RxBinLen = _nBytesRead;
		_io.m_TxBinBuf = _outBuffer;
		_io.m_TxBinLen = _poketLength;
		_io.m_IsConnected = _connectionStatus;
		_io.m_NetNum = (byte)_NetAddress;
		_io.m_ProtocolType = TProtocolType.MODBUS_RTU;
		_io.m_ModbusType = _ModbusType;
		_io.m_pService = (IServices)_Services;
		// The protocol object sends each query through this device's TransmitBuffer.
		_io.m_pSendQueryTo = new SendQueryTo(TransmitBuffer);
		// Built last so the protocol object receives the fully filled parameter block.
		_Sk360 = new CSpeconDeviceSk360(_io);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReadVersionInfo()
	{
		// Logs before the exchange. The protocol object's return value, where 0 means failure, is
		// passed through to GetConnect and ReReadDataGroupByType.
		AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
		return _Sk360.ReadVersionInfo();
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public InSAT.OPC.OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk360 iAttr)
	{
		// Passes the item kind along with the type and number so the protocol object can use it.
		return _Sk360.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReReadDataGroupByType(SpeconDeviceSk360.BIG_SOURCE_NAME type)
	{
		// Starts at 1. CONNECTION needs no exchange, and an unsupported group is logged but still
		// returns 1, so callers count it as a success.
		int ret = 1;
		switch(type)
		{
		case SpeconDeviceSk360.BIG_SOURCE_NAME.CONNECTION:	/*управление отдельным соединением*/
			ret = 1;		
			break;
		case SpeconDeviceSk360.BIG_SOURCE_NAME.DEVICE_INFO:	/*информация об устройстве*/
			ret = ReadVersionInfo();
			break;
		case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CURRENT:	/*текущая рабочая запись*/
			ret = ReadCurrentRecordClassicModbus();
			break;
		default:
			_Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
			break;
		}
		return ret;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReadSubscribeValues()
	{
		int i2;
		// Stops at once if a failure earlier in this WorkLoop already left WORK.
		if(_Status != Status.WORK) return 1;

		// Visits every source index. Only buckets that have items and a nonzero minimum interval
		// are polled.
		for(i2 = 0; i2 < (int)BIG_SOURCE_NAME.RECORD_NS + 1; i2++)
		{
			if(_ItemAttributesSK360Command_Current[i2]._MinInterval != TimeSpan.Zero && _ItemAttributesSK360Command_Current[i2]._AttributesArray.GetCount() > 0)
			{
				// A bucket is due when the elapsed time reaches its minimum interval. For example,
				// with a minimum of 5 s and a last read 6 s ago, the group is read now.
				TimeSpan interval = DateTime.Now - _ItemAttributesSK360Command_Current[i2]._LastTime;
				if(interval >= _ItemAttributesSK360Command_Current[i2]._MinInterval)
				{
					int res = 1;
					BIG_SOURCE_NAME type = (BIG_SOURCE_NAME)i2;
					// Only RECORD_CURRENT triggers a device read. Other due buckets keep res = 1
					// and just have their timestamp refreshed.
					switch(type)
					{
					case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CURRENT:	/*текущая рабочая запись*/
						res = ReReadDataGroupByType((SpeconDeviceSk360.BIG_SOURCE_NAME)i2);
						break;
					}
					// On success the timestamp moves forward. On failure the connection is dropped
					// and the method returns 1, leaving WorkLoop to end normally with status SKIP.
					if(res != 0)
					{
						_ItemAttributesSK360Command_Current[i2]._LastTime = DateTime.Now;
					}
					else
					{
						_connectionStatus.m_Value = 0;
						_Status = Status.SKIP;
						return 1;
					}
				}
			}
		}		
		return 1;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int Execute_DA_ClientCommand()
	{
		// res is shared across all source groups and reassigned before each use.
		int res = 1;
		int i2 = 0;
		int j = 0;
		int k = 0;
		
		// Stops at once if a failure earlier in this WorkLoop already left WORK.
		if(_Status != Status.WORK) return 1;

		for(i2 = 0; i2 < (int)BIG_SOURCE_NAME.RECORD_NS + 1; i2++)
		{
			// Fresh lists per source group, so each group's commands are answered by that group's
			// own exchange.
			ClientCommandArray clientCmdReadArray = new ClientCommandArray();
			ClientCommandArray clientCmdWrittenArray = new ClientCommandArray();
			ItemAttributesSk360Array attributesArrayWritten = new ItemAttributesSk360Array();
			
			for(j = 0; j < _ItemAttributesSK360Command_Current[i2]._AttributesArray.GetCount(); j++)
			{
				ItemAttributesSk360 iAttr = _ItemAttributesSK360Command_Current[i2]._AttributesArray.GetAt(j);
				
				// Locks the item's command list only while collecting. Device exchanges below run
				// without holding it.
				lock (iAttr._DriverItem._clienCmd)
				{
					for(k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
					{
						ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(k);
						// Commands already answered are skipped, so each command is processed
						// once.
						if(cmd._is_ready) continue;
						
						switch(cmd._type)
						{
						// Advise and HistoryRead commands are left to SortHDAItems and the history
						// path.
						case ClientCommand.TType.Advise:
							break;
						case ClientCommand.TType.HistoryRead:
							break;
						case ClientCommand.TType.DirectWrite:
							// The command and its item are appended together, so index p in both
							// lists refers to the same pair.
							clientCmdWrittenArray.Add(cmd);
							attributesArrayWritten.Add(iAttr);
							break;
						case ClientCommand.TType.DirectRead:
							clientCmdReadArray.Add(cmd);
							break;
						default:
							// Any other command type aborts the whole pass with an exception.
							throw new UserException(string.Format("Generation8_Sk360_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
						}
					}
				}
			}

			if(clientCmdWrittenArray.GetCount() > 0)
			{
				int p = 0; 
				int prepare_ok_cnt = 0;
				for(p = 0; p < clientCmdWrittenArray.GetCount(); p++)
				{
					ClientCommand cmd = clientCmdWrittenArray.GetAt(p);
					// Result -1 completes the command with S_OK, 0 completes it with E_FAIL, and 1
					// counts it for the group write. Any other value leaves the command pending
					// for a later pass.
					int prepareRes = PrepareAndControlWriteItem(attributesArrayWritten.GetAt(p), cmd._writing_value);
					switch(prepareRes)
					{
					case -1:	/*только чтение*/
							clientCmdWrittenArray.GetAt(p)._result_code = (int)OPCError.S_OK;
							clientCmdWrittenArray.GetAt(p)._is_ready = true;
							break;
					case 0:		/*какая-то ошибка*/
							clientCmdWrittenArray.GetAt(p)._result_code = (int)OPCError.E_FAIL;
							clientCmdWrittenArray.GetAt(p)._is_ready = true;
							break;
					case 1:		/*все ОК*/
							prepare_ok_cnt++;
							break;
					}//switch
				}//for(p = 0; p < clientCmdWrittenArray.GetCount(); p++)
				// One group write per source when at least one command was prepared. A successful
				// write is followed by a reread and a struct copy so that reads see the new data.
				if(prepare_ok_cnt > 0)
				{
					int cmd_result_code = 0;
					res = 1;
					res = WriteDataGroupByType((BIG_SOURCE_NAME)i2);	/*посылка по модбасу*/
					if(res > 0)
					{
 						res = ReReadDataGroupByType((BIG_SOURCE_NAME)i2);
						CopyStructsByType((BIG_SOURCE_NAME)i2);
					}
					
					// A single result code is applied to the whole group. It becomes S_OK only if
					// both the write and the reread returned a positive value.
					cmd_result_code = res > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;
					for(p = 0; p < clientCmdWrittenArray.GetCount(); p++)
					{
						ClientCommand cmd = clientCmdWrittenArray.GetAt(p);
						// Commands already finished by the prepare step keep their own result
						// code.
						if(cmd._is_ready) continue;
						clientCmdWrittenArray.GetAt(p)._result_code = cmd_result_code;
						clientCmdWrittenArray.GetAt(p)._is_ready = true;
					}

				}
			}
			// All pending reads for a group share one reread and one result code, however many
			// commands there are.
			if(clientCmdReadArray.GetCount() > 0)
			{
				int cmd_result_code = 0;
				res = 1;
				res = ReReadDataGroupByType((BIG_SOURCE_NAME)i2);
				cmd_result_code = res > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;
				for(int p = 0; p < clientCmdReadArray.GetCount(); p++)
				{
					ClientCommand cmd = clientCmdReadArray.GetAt(p);
					clientCmdReadArray.GetAt(p)._result_code = cmd_result_code;
					clientCmdReadArray.GetAt(p)._is_ready = true;
				}
			}
		}

		// Returns 1 even when exchanges fail; failures reach clients only through the command
		// result codes.
		return 1;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int PrepareAndControlWriteItem(ItemAttributesSk360 iAttr, object write_value)
	{
		// The protocol object validates and stages the value. Its -1/0/1 result is interpreted by
		// Execute_DA_ClientCommand.
		return _Sk360.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);   
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	*    Возвращаемое значение равно 1 (ВСЕ НОРМАЛЬНО), если все нормально
	        и 0, если ошибка обмена по протоколу или канал связи разорван.
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int WriteDataGroupByType(SpeconDeviceSk360.BIG_SOURCE_NAME type)
	{
		// Logs and returns 0 for any type. As a result, in Execute_DA_ClientCommand a prepared
		// write skips the reread and completes with E_FAIL.
		_Services.Logger.AddMessage("Недопустимый тип группы для записи!");
		return 0;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int CopyStructsByType(SpeconDeviceSk360.BIG_SOURCE_NAME type)
	{
		// Copies the freshly read data for one group into the structures that value lookups read
		// from.
		return _Sk360.CopyStructsByType(type);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public override ItemAttributes SetItemAttributese(DriverItem item)
	{
		// Item kinds are classified first; unknown kinds and groups are rejected, and only plain
		// items get attributes.
		if(item == null) throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);

		Torleria.OPC.Generation8.Common.KindOfItem category = GetKindOfItem(item._options);
		if(category == Torleria.OPC.Generation8.Common.KindOfItem.UNKNOWN) 
		{
			throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
		}

		if(category == Torleria.OPC.Generation8.Common.KindOfItem.GROUP) 
		{
			throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
		}

		else if(category == Torleria.OPC.Generation8.Common.KindOfItem.ITEM) 
		{
			return ParseItemAttributes(item);
		}
		// Any other category also throws, so the method never returns null.
		throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public ItemAttributesSk360 ParseItemAttributes(DriverItem item)
	{
		// The subscribe period starts at zero. Only the device-info and record parse methods set
		// it from an "Interval" property, so connection items are never polled by subscription.
		string kind = item._options.Kind;
		ItemAttributesSk360 iAttr = new ItemAttributesSk360(item);
		iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

		switch(kind)
		{
		case "Connection":
			{
				// The "NetAddress" property sets the device address that GetConnect copies into
				// `_io` on the next connect.
				IProperty prop = item._options.Properties.Find("NetAddress");
				if(prop != null)
				{
					_NetAddress = (int)prop.Value;
				}
				else
				{
					new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
				}
				// Connection kinds use Bounds, so they land in the current list and
				// CheckBeforeModemConnect can find them there.
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = SpeconDeviceSk360.BIG_SOURCE_NAME.CONNECTION;
				iAttr._ItemType = (int)SKV.CONNECTION_ItemType.CONNECTION_STATUS;
				break;
			}
		case "ModemConnected":
			{
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = SpeconDeviceSk360.BIG_SOURCE_NAME.CONNECTION;
				iAttr._ItemType = (int)SKV.CONNECTION_ItemType.CONNECTED_FLAG;
				break;
			}
		case "Ready4Disconnect":
			{
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = SpeconDeviceSk360.BIG_SOURCE_NAME.CONNECTION;
				iAttr._ItemType = (int)SKV.CONNECTION_ItemType.CONNECTED_FLAG;
				break;
			}
		case "CanDisconnect":
			{
				iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
				iAttr._bigSourceName = SpeconDeviceSk360.BIG_SOURCE_NAME.CONNECTION;
				iAttr._ItemType = (int)SKV.CONNECTION_ItemType.READY4DOWN_FLAG;
				break;
			}
		default:
			{

				// Strips the prefix. Replace removes every occurrence, not only the leading one.
				// For example, "DriverItem___AllVariables.Record.Current.AnalogParams.3" becomes
				// "AllVariables.Record.Current.AnalogParams.3".
				if(kind.StartsWith("DriverItem___"))
				{
					kind = kind.Replace("DriverItem___", "");
				}
				else if(kind.StartsWith("Group___"))
				{
					kind = kind.Replace("Group___", "");
				}
				else
				{
					throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);
				}
			
			
			
				
				
				// Device-info items are Bounds, so they land in the current list.
				if(kind.StartsWith("AllVariables.DeviceInfo."))
				{
					kind = kind.Replace("AllVariables.DeviceInfo.", "");
					ParseDeviceInfo(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
				}
				else if(kind.StartsWith("AllVariables.Record."))
				{
					// These defaults matter only if no branch below matches, and in that case the
					// method throws.
					SpeconDevice.ARCHIVE_TYPE archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
					SpeconDeviceSk360.BIG_SOURCE_NAME type = SpeconDeviceSk360.BIG_SOURCE_NAME.NO_SOURCE;

					kind = kind.Replace("AllVariables.Record.", "");

					// Only "Current." items are Bounds and served directly. Every archive prefix
					// gives Chrono, so those items are served only through history commands.
					if(kind.StartsWith("Current."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Bounds;
						type = SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CURRENT;
						kind = kind.Replace("Current.", "");
					}
					else if(kind.StartsWith("ArchiveCurrent."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						type = SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_ARCHIVE;
						kind = kind.Replace("ArchiveCurrent.", "");
					}
					else if(kind.StartsWith("ArchiveRegister."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						type = SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_REGISTRATION;
						kind = kind.Replace("ArchiveRegister.", "");
					}
					else if(kind.StartsWith("ArchiveChangeBD."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						type = SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CHANGE_BD;
						kind = kind.Replace("ArchiveChangeBD.", "");
					}
					else if(kind.StartsWith("ArchiveAdminEvent."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						type = SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_ADMIN_EVENT;
						kind = kind.Replace("ArchiveAdminEvent.", "");
					}
					else if(kind.StartsWith("ArchiveNs."))
					{
						archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
						type = SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS;
						kind = kind.Replace("ArchiveNs.", "");

						// For NS archives the next segment is a 1-based file number. For example,
						// "2.AnalogParams.5" gives file index 1 and kind "AnalogParams.5". A
						// segment that is not a number makes int.Parse throw.
						int point_pos = kind.IndexOf(".");
						if(point_pos == -1) throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
						string fileNoStr = kind.Substring(0, point_pos);
						kind = kind.Remove(0, point_pos + 1);
						iAttr._ArchNsFileNum = int.Parse(fileNoStr) - 1; /*Начинается с 0-ля. 1-ый файл - 0-ой в списке. 2-ой файл - 1-ый в списке*/
					}
					else
					{
						throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
					}
					// The record families route to ParseRecord; change-log and admin-event files
					// have their own parsers.
					switch(type)
					{
					case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CURRENT:	/*Текущая рабочая запись (может запрашиваться и через OPC)*/
					case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_ARCHIVE:
					case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_REGISTRATION:
					case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS:
						ParseRecord(item, iAttr, kind, archType, type);
						break;
					case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CHANGE_BD:
						ParseChangeBdRecord(item, iAttr, kind, archType, type);
						break;
					case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_ADMIN_EVENT:
						ParseAdminEventRecord(item, iAttr, kind, archType, type);
						break;
					default:
						throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services); 
					}

				}
				else
				{
					throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
				}
				break; //break Default
			}
			
		}
		// The list is chosen by the archive type set by the parser. The current-plus-archive total
		// is kept in `_all_items_cnt`.
		if(iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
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
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public override int Read(DriverItem item)
	{  
		// Succeeds only for Bounds items, without any device exchange; archive items are reported
		// as not readable here.
		ItemAttributesSk360 iAttr = (ItemAttributesSk360)item._iAttr;
		if(iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds) return 0;
		return 1;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int Write(DriverItem item, object value)
	{
		ItemAttributesSk360 iAttr = (ItemAttributesSk360)item._iAttr;

		// Write-disabled items return 0. Enabled ones return 1 without touching the device.
		if(!iAttr._WriteEnable) return 0;

		/*По хорошему надо бы проверить на неизменность значения, 
		однако, согласно документации, уже записанное значение 
		перезаписанно быть не может(не приходит OPC_STATUS_OUTOFSERVICE), 
		так что просто выходим - общий результат равен 1*/

		return 1;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public void ParseDeviceInfo(DriverItem item, ItemAttributesSk360 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
	{	
		// Device-info items always have item number 0. An unrecognised name falls back to
		// DEVICE_TYPE instead of throwing.
		iAttr._ArchType = archType;
		iAttr._bigSourceName = SpeconDeviceSk360.BIG_SOURCE_NAME.DEVICE_INFO;

		IProperty prop = item._options.Properties.Find("Interval");
		if(prop != null)
		{
		    iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
		}
		
		iAttr._ItemNumber = 0;
		switch(kind)
		{
		case "DeviceType":
			{
				iAttr._ItemType = (int)DEVICE_INFO_ItemType.DEVICE_TYPE; //DEVICE_TYPE
			}
			break;
		case "SoftwareVersion":
			{
				iAttr._ItemType = (int)DEVICE_INFO_ItemType.SOFTWARE_VERSION;
			}
			break;
		case "HardwareVersion":
			{
				iAttr._ItemType = (int)DEVICE_INFO_ItemType.HARDWARE_VERSION;
			}
			break;
		case "ByteOrder":
			{
				iAttr._ItemType = (int)DEVICE_INFO_ItemType.BYTE_ORDER;
			}
			break;
		case "WordOrder":
			{
				iAttr._ItemType = (int)DEVICE_INFO_ItemType.WORD_ORDER;
			}
			break;
		case "ReleaseDate":
			{
				iAttr._ItemType = (int)DEVICE_INFO_ItemType.RELEASE_DATE;
			}
			break;
		default:
			{
				iAttr._ItemType = (int)DEVICE_INFO_ItemType.DEVICE_TYPE;
			}
			break;
		}
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public void SortItemAttributesByCommand(ItemAttributesSk360Array arrayAll, ItemAttributesSK360Command[] ItemAttributesSK360Command, int CheckSubscribePeriod)
	{
		int i2 = 0;
		// Every bucket index from 0 to RECORD_NS is cleared, so an item that was removed or moved
		// disappears from its old bucket.
		int cnt = (int)SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS + 1;
		
		for(i2 = 0; i2 < cnt; i2++)
		{
			ItemAttributesSK360Command[i2].Clear();
		}
			
		// Only the current-list call, with flag 1, resets and recounts subscriptions. The archive
		// call leaves `_subscribed_da_cnt` untouched.
		if(CheckSubscribePeriod > 0)// use MIN interval
		{
			_subscribed_da_cnt = 0;
		}

		for(i2 = 0; i2 < arrayAll.GetCount(); i2++)
		{
			ItemAttributesSk360 iAttr = arrayAll.GetAt(i2);

			// Items without a source are kept in the list but never bucketed.
			if(iAttr._bigSourceName == BIG_SOURCE_NAME.NO_SOURCE) continue;

			ItemAttributesSK360Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);
			if(CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
			{
			    _subscribed_da_cnt++;
				// A zero minimum interval means unset, so the first period found is taken. For
				// example, periods of 10 s, 2 s and 5 s in one bucket give a minimum of 2 s and
				// add 3 to the count.
				if(ItemAttributesSK360Command[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero 
					|| iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK360Command[(int)iAttr._bigSourceName]._MinInterval)
				{
					ItemAttributesSK360Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
				}
			}
		}
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public override void CheckBeforeModemConnect()
	{
		// Needs at least one comm-settings entry; only the first one is inspected.
		if(_DevCommSettings.Count < 1) 
			throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
		
		DeviceCommSettings commSettings = (DeviceCommSettings)_DevCommSettings[0];
		// In modem mode, each of the three connection items must exist in the current list under
		// its exact kind. The message for the first missing kind is reported.
		if(commSettings._ConnectType == "Модемное")
		{
			string[] kind_arr = new string[]{"ModemConnected",
											"Ready4Disconnect",
											"CanDisconnect"};
			string[] msg_arr = new string[]{"Соединение с объектом установлено",
											"Готовность разорвать соединение",
											"Команда разорвать соединение"};
			for(int i2 = 0; i2 < 3; i2++)
			{
				bool found = false;
				for(int j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
				{
					if(_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == kind_arr[i2])
					{
						found = true;
						break;
					}
				}
				if(found == false) throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", msg_arr[i2]), _Services);
			}
		}
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */	
	public int ReadCurrentRecordClassicModbus()
	{
		AddLogString(string.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
		// Logs, then reads the current record; the return value (0 means failure) goes to
		// ReReadDataGroupByType.
		return _Sk360.ReadCurrentRecordClassicModbus();
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public void ParseRecord(DriverItem item, ItemAttributesSk360 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, SpeconDeviceSk360.BIG_SOURCE_NAME RecType)
	{
		// Sets the source group and archive type before item parsing, so they are set even if
		// parsing later throws.
		iAttr._ArchType = archType;
		iAttr._bigSourceName = RecType;
		switch(RecType)
		{
		case BIG_SOURCE_NAME.RECORD_CURRENT:	/*Текущая рабочая запись*/
            case BIG_SOURCE_NAME.RECORD_ARCHIVE:	/*Текущий архивный файл*/
            case BIG_SOURCE_NAME.RECORD_REGISTRATION:	/*Текущий архивный файл регистратора*/
            case BIG_SOURCE_NAME.RECORD_NS:
				// Only the current record is marked as non-archive; the three archive sources get
				// 1.
				iAttr._IsArchiveItem = (byte)((RecType == BIG_SOURCE_NAME.RECORD_CURRENT) ? 0 : 1);
				break;
		}
		IProperty prop = item._options.Properties.Find("Interval");
		if(prop != null)
		{
		    iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
		}
		// Numbers in the kind are 1-based and stored 0-based. For example, "Chrono.1" gives item
		// number 0.
		if(kind.StartsWith("Chrono."))
		{
			kind = kind.Replace("Chrono.", "");
			iAttr._ItemType = (int)CURRENT_RECORD_ItemType.CHRONO_ITEM;	   /* элемэнт хронографа*/
			iAttr._ItemNumber = int.Parse(kind)-1;
			return;
		}
		else if(kind.StartsWith("AnalogParams."))
		{
			kind = kind.Replace("AnalogParams.", "");
			iAttr._ItemType = (int)CURRENT_RECORD_ItemType.ANALOG_PARAMS_ITEM;	  /* параметр*/
			iAttr._ItemNumber = int.Parse(kind)-1;
			return;
		}
		else if(kind.StartsWith("AvarPredSit."))
		{
			kind = kind.Replace("AvarPredSit.", "");
			iAttr._ItemType = (int)CURRENT_RECORD_ItemType.AVAR_PRED_SIT_ITEM;	  /* аварии*/
			iAttr._ItemNumber = 0;/*смотри CSpeconDevice.cpp*/
			// The "BitArray_" marker is optional. For example, "BitArray_4" and "4" both give item
			// number 3.
			if(kind.StartsWith("BitArray_"))
			{
				kind = kind.Replace("BitArray_", "");
			}
			iAttr._ItemNumber += int.Parse(kind)-1;
			return;
		}
		else if(kind.StartsWith("SysSost."))
		{
			kind = kind.Replace("SysSost.", "");
			iAttr._ItemType = (int)CURRENT_RECORD_ItemType.SYS_SOST_ITEM;		  /* внутр состояния*/
			// Unrecognised names return without setting `_ItemNumber`.
			switch(kind)
			{
				case "String":	   { iAttr._ItemNumber = (int)SYS_SOST_ItemNumber.STRING; return;	 }
				case "Number":	   { iAttr._ItemNumber = (int)SYS_SOST_ItemNumber.NUMBER; return;	 }
			}
			return;
		}
		else if(kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
		{
			/*смотри CSpeconDevice.cpp*/
			int point_pos = -1;
			// The kind has the form cell.input. The item number flattens both as cell *
			// m_MaxInOutItemsCnt + input, with both 0-based.
			int cell_idx = 0;
			int input_idx = 0;
			
			
			if(kind.StartsWith("SostInputs."))
			{
				kind = kind.Replace("SostInputs.", "");
				iAttr._ItemType = (int)CURRENT_RECORD_ItemType.SOST_INPUTS_ITEM;   /* входы*/
			}
			else
			{
				kind = kind.Replace("SostOutputs.", "");
				iAttr._ItemType = (int)CURRENT_RECORD_ItemType.SOST_OUTPUTS_ITEM;  /* выходы*/
			}
			
			point_pos = kind.IndexOf(".");
			// A kind without a dot has no cell part and is rejected.
			if(point_pos == -1) throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
			string cell_idx_string = kind.Substring(0, point_pos);
			string input_idx_string = kind.Substring(point_pos+1);
			if(input_idx_string.StartsWith("BitArray_"))
			{
				input_idx_string = input_idx_string.Replace("BitArray_", "");
			}

			cell_idx = int.Parse(cell_idx_string)-1;
			input_idx = int.Parse(input_idx_string)-1;
			// For example, "2.BitArray_3" gives cell 1 and input 2, so the number is
			// m_MaxInOutItemsCnt + 2.
			iAttr._ItemNumber = cell_idx * CSpeconDeviceSk360.m_MaxInOutItemsCnt + input_idx;/*смотри CSpeconDevice.cpp*/
			return;
		}
		else if(kind.StartsWith("Common."))
		{
			kind = kind.Replace("Common.", "");
			iAttr._ItemType = (int)CURRENT_RECORD_ItemType.COMMON_ITEM;		  /* общая инфа*/
			// Unrecognised names return without setting `_ItemNumber`.
			switch(kind)
			{
			case "CauseOfAvar":	   { iAttr._ItemNumber = (int)COMMON_ItemNumber.COMMON_ITEM_CAUSE_OF_AVAR; return;	  }
			case "BlockedZno":	   { iAttr._ItemNumber = (int)COMMON_ItemNumber.COMMON_ITEM_BLOCKED_ZNO; return;		}
			case "CurrentOper":	   { iAttr._ItemNumber = (int)COMMON_ItemNumber.COMMON_ITEM_CURRENT_OPER; return;	 }
			}
			return;
		}
		else
		{
			// Any other record segment is rejected.
			throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public InSAT.OPC.OpcValue GetOpcValueByItem4Record(ItemAttributesSk360 iAttr)
	{
		// Current record values come from data the protocol object has already read. Archive
		// sources return a text placeholder with communication-failure quality, directing clients
		// to history reads.
		switch(iAttr._bigSourceName)
		{
		case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CURRENT:		/*текущая рабочая запись */
			return _Sk360.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
		case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_ARCHIVE:		/*текущий архивный файл */
		case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_REGISTRATION:	/*текущий файл регистрации */
		case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS:			/*текущий файл нс */
			return new InSAT.OPC.OpcValue("Use OPC HDA server", InSAT.OPC.OpcQuality.OPC_QUALITY_COMM_FAILURE, DateTime.Now);
		}
		// Any other source gets value 0 with bad quality.
		return new InSAT.OPC.OpcValue(0, InSAT.OPC.OpcQuality.OPC_QUALITY_BAD, DateTime.Now);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReadCheckSumms_RAM()
	{
		AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
		// Second step of GetConnect; a 0 result aborts the connect.
		return _Sk360.ReadCheckSumms_RAM();
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReadExtDevices_FLASH()
	{
		AddLogString(string.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
		// Third step of GetConnect; a 0 result aborts the connect.
		return _Sk360.ReadExtDevices_FLASH();
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReadPhysMeans_FLASH()
	{
		AddLogString(string.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
		// Fourth step of GetConnect; a 0 result aborts the connect.
		return _Sk360.ReadPhysMeans_FLASH();
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int Execute_HDA_ClientCommand()
	{
		// Repeats WorkLoop's guards so the method is safe to call directly.
		if(_Status != Status.WORK) return 1;
		if(_hda_cmd_cnt == 0) return 1;
		
		int j = 0;
		int k = 0;
		
		// The directory is reread when immediate commands exist, when it was never read, or when
		// more than 30 s have passed. Otherwise the method returns without touching any command.
		// For example, with no immediate commands and a read 10 s ago, nothing runs this pass.
		if(_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime(0) || (_need_read_hda_cmd_immediatelly_cnt == 0 && DateTime.Now - _LastReadArchInfoTime > new TimeSpan(0, 0, 30)))
		{
			/*если есть команды немедленно выполнить или просто никогда не обновляли, или просто пора пообновляться*/
			if(ReadArchiveInfo_RAM(1) == 0) goto FAILED;
		}
		else
		{
			return 1;
		}
		// All zeros means no command needs a record read yet.
		SpeconDevice.THDAParams read_params = new SpeconDevice.THDAParams();
		
		read_params.m_IsMustRead = 0;
		read_params.m_IsMustUpdate = 0;
		read_params.m_ArchType = 0;
		read_params.m_FileNo = 0;
		read_params.m_RecNo = 0;

		// Every collected command gets its pending values pushed, but only the first one that
		// needs a record read is served. Each pass therefore reads at most one archive record.
		for( j = 0; j < (int)BIG_SOURCE_NAME.RECORD_NS + 1; j++)
		{
			for(k = 0; k < _cmd_array_hda[j].GetCount(); k++)
			{
				ClientCommand cmd = _cmd_array_hda[j].GetAt(k);
				// The step runs under the command's lock, which the timer thread holds while it answers it.
				lock (cmd)
				{
				SpeconDevice.THDAParams cmd_params = GetItemRequiredOperation(cmd);
				if(cmd_params.m_IsMustUpdate != 0) UpdateHDAItemClientCmdValue(cmd, cmd_params);
				if(cmd_params.m_IsMustRead != 0 && read_params.m_IsMustRead == 0) read_params = cmd_params;
				}
			}
		}
		
		// A failed record read returns 0 but leaves the status unchanged, unlike a failed
		// directory read.
		if(read_params.m_IsMustRead !=0 && ReadArchiveRecordClassicModbus(read_params) < 1) return 0;
		
		return 1;

 // A failed directory read drops the connection, so WorkLoop stops until the next connect.
 FAILED:
		_connectionStatus.m_Value = 0;
		_Status = Status.SKIP;
		return 0;      
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
	{
		// Parameters are built from the command's saved progress fields so the protocol object can
		// continue where the last pass stopped.
		byte tmp = 0;
		SpeconDevice.THDAParams item_params = new SpeconDevice.THDAParams();
		ItemAttributesSk360 iAttr = (ItemAttributesSk360)cmd._iAttr;

        item_params.m_IsMustRead = 0;
		item_params.m_IsMustUpdate = 0;
        item_params.m_pOPCValues = new System.Collections.ArrayList();
		item_params.m_StartTime = cmd._startTime;
		item_params.m_EndTime = cmd._endTime;
		item_params.m_ArchType = (ushort)iAttr._bigSourceName;		
		item_params.m_FileNo = 0;
		item_params.m_RecNo = 0;
		item_params.m_iType = iAttr._ItemType;
		item_params.m_ItemNumber = iAttr._ItemNumber;

		

		item_params.m_pKind = iAttr._DriverItem._options.Kind;
		// Advise commands are flagged so the protocol object can treat them differently from
		// one-shot history reads.
		item_params.m_IsAdvise = (byte)((cmd._type == ClientCommand.TType.Advise) ? 1 : 0);
		item_params.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
		item_params.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
		item_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
		item_params.m_LastHDATime = cmd._LastHDATime;
		
		// Only archive sources take part in history. Any other source returns with both flags 0,
		// so nothing is read or updated.
		switch(iAttr._bigSourceName)
		{
        case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_ARCHIVE:	/*текущий архивный файл */
        case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_REGISTRATION:	/*текущий файл регистрации */
        case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_CHANGE_BD:	/*файл событий*/
        case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_ADMIN_EVENT:	/*файл системных событий*/
                item_params.m_FileNo = 0;
			break;
        case SpeconDeviceSk360.BIG_SOURCE_NAME.RECORD_NS:			/*текущий файл нс */
                // The 0-based NS file index stored by ParseItemAttributes selects the file.
                item_params.m_FileNo = (ushort)iAttr._ArchNsFileNum; /*Начинается с 0-ля. 1-ый файл - 0-ой в списке. 2-ой файл - 1-ый в списке*/
			break;
		default:
			item_params.m_IsMustRead = 0;
			item_params.m_IsMustUpdate = 0;
			return item_params;
		}
		
		
		// The advising flag is saved to detect whether the protocol object changes it.
		tmp = item_params.m_IsAdvisingNow;

		// The protocol object sets the read and update flags, may add values, and advances the
		// progress fields. Those fields are copied back so they persist across passes.
		_Sk360.GetItemRequiredOperation(item_params);
		
		cmd._IsHDAMandatoryFinished = item_params.m_IsHDAMandatoryFinished;
		cmd._IsAdvisingNow = item_params.m_IsAdvisingNow;
		cmd._LastHDAIdxOfRec = item_params.m_LastHDAIdxOfRec;
		cmd._LastHDATime = item_params.m_LastHDATime;
		
		
		// A change in advising state bumps the counter, which makes the next WorkLoop rerun
		// SortHDAItems and recount immediate commands.
		if(tmp != item_params.m_IsAdvisingNow)
		{
			_HDACommandChangeCnt++;
		}
		
		return item_params;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
	{
		// Values are copied into the command's own list, and the parameter list is then emptied.
		int pushed_cnt = hda_params.m_pOPCValues.Count;
		for(int j = 0; j < hda_params.m_pOPCValues.Count; j++)
		{
			InSAT.OPC.OpcValue value = (InSAT.OPC.OpcValue)hda_params.m_pOPCValues[j];
			cmd._OPC_HDA_Values.Add(new OpcValue(value.Value, value.Quality, value.Time));
		}
		hda_params.m_pOPCValues.Clear();
		// The command completes when values were pushed, or when none were pushed and the stored
		// count is -1. For example, an update with no values after a stored count of 3 leaves the
		// command pending.
		if(pushed_cnt > 0 || (pushed_cnt == 0 && cmd._LastUpdateValCnt == -1))
		{
			cmd._is_ready = true;
		}
		cmd._LastUpdateValCnt = pushed_cnt;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
	{
		// Logs, then reads the archive directory; the flag is passed through to the protocol
		// object.
		AddLogString(string.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));
		int retVal = _Sk360.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
		// Stamped whether or not the read succeeded, so a failed read also restarts the 30 s
		// timer.
		_LastReadArchInfoTime = DateTime.Now;
		return retVal;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
	{
		// Logs the archive type, file and record numbers before delegating the record read.
		AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", 
			hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
		return _Sk360.ReadArchiveRecordClassicModbus(hda_params);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */	
	public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk360 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, SpeconDeviceSk360.BIG_SOURCE_NAME RecType)
	{
		// Change-log items are archive items with a single field, "Text". Any other name throws.
		iAttr._ArchType = archType;
		iAttr._bigSourceName = RecType;
		iAttr._IsArchiveItem = 1;
		IProperty prop = item._options.Properties.Find("Interval");
		if(prop != null)
		{
		    iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
		}
		if(kind == "Text")
		{
			iAttr._ItemType = (int)CHANGE_BD_RECORD.TEXT;
			iAttr._ItemNumber = 0;
			return;
		}
		else
		{
			throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public InSAT.OPC.OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk360 iAttr)
	{
		// The text field returns a placeholder directing clients to history reads; anything else
		// gets value 0 with bad quality.
		CHANGE_BD_RECORD itemType = (CHANGE_BD_RECORD)iAttr._ItemType;
		if(itemType == CHANGE_BD_RECORD.TEXT)		/*текст записи */
			return new InSAT.OPC.OpcValue("Use OPC HDA server", InSAT.OPC.OpcQuality.OPC_QUALITY_COMM_FAILURE, DateTime.Now);
		return new InSAT.OPC.OpcValue(0, InSAT.OPC.OpcQuality.OPC_QUALITY_BAD, DateTime.Now);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */	
	public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk360 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, SpeconDeviceSk360.BIG_SOURCE_NAME RecType)
	{
		// Admin-event items are archive items with a single field, "Text". Any other name throws.
		iAttr._ArchType = archType;
		iAttr._bigSourceName = RecType;
		iAttr._IsArchiveItem = 1;
		IProperty prop = item._options.Properties.Find("Interval");
		if(prop != null)
		{
		    iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
		}
		if(kind == "Text")
		{
			iAttr._ItemType = (int)ADMIN_RECORD.TEXT;
			iAttr._ItemNumber = 0;
			return;
		}
		else
		{
			throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
		}
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */
	public InSAT.OPC.OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk360 iAttr)
	{
		// Same rule as change-log items: the text field gets a placeholder and anything else gets
		// bad quality.
		ADMIN_RECORD itemType = (ADMIN_RECORD)iAttr._ItemType;
		if(itemType == ADMIN_RECORD.TEXT)		/*текст записи */
			return new InSAT.OPC.OpcValue("Use OPC HDA server", InSAT.OPC.OpcQuality.OPC_QUALITY_COMM_FAILURE, DateTime.Now);
		return new InSAT.OPC.OpcValue(0, InSAT.OPC.OpcQuality.OPC_QUALITY_BAD, DateTime.Now);
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */		
	public void SortHDAItems()
	{
		int i2 = 0;
		int j = 0;
		int k = 0;
		// Counted locally and published only after the full pass.
		ulong hda_commands_in_use = 0;
		// Both counters restart at zero and are rebuilt from the current set of pending commands.
		_need_read_hda_cmd_immediatelly_cnt = 0;
		_hda_cmd_cnt = 0;

		for(i2 = 0; i2 < (int)BIG_SOURCE_NAME.RECORD_NS + 1; i2++)
		{
			// Each source list is rebuilt from scratch from the archive bucket of the same index.
			_cmd_array_hda[i2].Clear();

			for(j = 0; j < _ItemAttributesSK360Command_Archive[i2]._AttributesArray.GetCount(); j++)
			{
				ItemAttributesSk360 iAttr = _ItemAttributesSK360Command_Archive[i2]._AttributesArray.GetAt(j);

				// Holds the item's command list lock while scanning, the same lock that
				// Execute_DA_ClientCommand takes.
				lock (iAttr._DriverItem._clienCmd)
				{
					for(k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
					{
						ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(k);
						// Answered commands are not collected.
						if(cmd._is_ready) continue;
						switch(cmd._type)
						{
						case ClientCommand.TType.DirectWrite:
							break;
						case ClientCommand.TType.DirectRead:
							break;
						case ClientCommand.TType.Advise:
						case ClientCommand.TType.HistoryRead:
							// A command is immediate if its mandatory part is unfinished or it is
							// advising now. Only unfinished mandatory work counts as in use.
							if(cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1)
							{
								_need_read_hda_cmd_immediatelly_cnt++;
							}
							if(cmd._IsHDAMandatoryFinished == 0)
							{
								hda_commands_in_use++;
							}
							// Every pending Advise or HistoryRead command is collected, whatever
							// its state.
							_cmd_array_hda[i2].Add(cmd); /*все, что выше - кладем в массив*/
							_hda_cmd_cnt++;
							break;
						default:
							// Any other command type aborts the sort with an exception.
							throw new UserException(string.Format("Generation8_Sk360_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
						}
					}
				}
			}
		}
		// Published once at the end, so the counter holds the total from a complete scan.
		_HDACommandsInUse = hda_commands_in_use;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */		
	public override int CheckReady4Disconnect()
	{
		// Disconnect is allowed only when no history command still has unfinished mandatory work.
		if(_HDACommandsInUse != 0) return 0;
		return 1;
	}
	/* * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * 
	 * * * * * * * * * * * * * * * * * * * * * * * * * * * * * */		
	public override void RemoveChildByDevice(IDriverElement element)
	{
		// The current list is searched first. Setting j to -1 marks a hit so the archive list is
		// skipped. Buckets are left as they are until the next sort.
		int j = 0;
		for(j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
		{
			ItemAttributesSk360 iAttr = _attributesArrayAll_Current.GetAt(j);
			if(iAttr._DriverItem == element)
			{
				_attributesArrayAll_Current.Remove(iAttr); 
				j = -1;
				break;
			}
		}
		if(j >= 0)
		{
			for(j = 0; j < _attributesArrayAll_Archive.GetCount(); j++)
			{
				ItemAttributesSk360 iAttr = _attributesArrayAll_Archive.GetAt(j);
				if(iAttr._DriverItem == element)
				{
					_attributesArrayAll_Archive.Remove(iAttr); 
					break;
				}
			}
		}
	}//RemoveChildByDevice
}
}
