/*
 * Polls one field device over a Modbus-style link on behalf of an OPC server, serving current
 * values, writes and archive history. ParseItemAttributes sorts each configured item into a
 * current list or an archive list and tags it with a source group. WorkLoop regroups those lists
 * into per-source command tables whenever a change counter differs from its saved copy, then runs
 * pending direct reads and writes, history requests and timed subscription reads. All protocol I/O
 * and value storage go through the _Sk244 object built in InitSpeconDriver, which shares the base
 * class's buffers and connection status. A failed device read sets the connection value to 0 and
 * status to SKIP, and while status is not WORK the polling methods return at once.
 */
using System;
using System.Collections;
using InSAT;
using InSAT.OPC;
using InSAT.WinApi;
using InSAT.Library.Interop;
using InSAT.MasterOpc;
using InSAT.MasterOpc.Common;
using InSAT.MasterOpc.Utilities;
using Globals;
using Torleria.OPC.Generation8.Common;
using SpeconDevice;
using Dalnetec;
using Vkt8;
using THDAParams = SpeconDevice.THDAParams;
using Torleria.OPC.Generation8;
using PeripheryModule;



namespace Torleria.OPC.Generation8.Specon.Sk244
{
    /// <summary>
    /// Device driver whose items are grouped by BIG_SOURCE_NAME. The same enum value indexes the
    /// current table, the archive table and the HDA command lists.
    /// </summary>
    class Generation8_Sk244_Device : Generation8_Specon_Device
	{
		/// <summary>
		/// Created by InitSpeconDriver from the constructor. Does the framing, device reads and
		/// writes, and keeps the decoded values that GetOpcValueByItem* return.
		/// </summary>
		public CDalneTec _Sk244;

		/// <summary>
		/// Holds every item whose archive type is not Chrono: connection, device info, manual
		/// management and current record items. WorkLoop locks it while regrouping it into
		/// _ItemAttributesSK244Command_Current.
		/// </summary>
		public ItemAttributesSk244Array _attributesArrayAll_Current = new ItemAttributesSk244Array();
		/// <summary>
		/// Both command tables are indexed by the BIG_SOURCE_NAME value, so their length must cover
		/// SIZE; the loops over that enum would otherwise go out of range.
		/// </summary>
		public ItemAttributesSK244Command[] _ItemAttributesSK244Command_Current = new ItemAttributesSK244Command[9];

		/// <summary>
		/// Holds only Chrono (archive) items. It is grouped into
		/// _ItemAttributesSK244Command_Archive, and SortHDAItems collects history commands only
		/// from those groups.
		/// </summary>
		public ItemAttributesSk244Array _attributesArrayAll_Archive = new ItemAttributesSk244Array();
		public ItemAttributesSK244Command[] _ItemAttributesSK244Command_Archive = new ItemAttributesSK244Command[9];

		/// <summary>
		/// One list per source group of pending Advise and HistoryRead commands. SortHDAItems
		/// rebuilds these lists and Execute_HDA_ClientCommand walks them.
		/// </summary>
		public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[9];

		/// <summary>
		/// Counts successful connects. While it is 0, GetConnect passes 1 to ClearData; on later
		/// reconnects it passes 0.
		/// </summary>
		private int _SuccessConnectCnt;

		/// <summary>
		/// Counts pending history commands whose mandatory history is unfinished or that are
		/// advising now. While it is nonzero, every HDA pass rereads the archive catalog without
		/// waiting.
		/// </summary>
		public ulong _need_read_hda_cmd_immediatelly_cnt;
		/// <summary>
		/// Total pending history commands from the last SortHDAItems run. When it is 0, both
		/// WorkLoop and Execute_HDA_ClientCommand skip history work.
		/// </summary>
		public ulong _hda_cmd_cnt;
		/// <summary>
		/// Pending commands whose mandatory history is not finished. CheckReady4Disconnect refuses
		/// a disconnect while this is nonzero.
		/// </summary>
		public ulong _HDACommandsInUse;
		/// <summary>
		/// Current items with a nonzero subscribe period, recounted only by the current-table
		/// regroup. ReadSubscribeValues runs only when this is above 0.
		/// </summary>
		public ulong _subscribed_da_cnt;

		/// <summary>
		/// Stage switches read by WorkLoop. A value above 0 enables the stage, and all three start
		/// at 1.
		/// </summary>
		private int DA_READ_DATA = 1;
		private int HDA_READ_DATA = 1;
		private int SUBSCRIBE_READ_DATA = 1;

		////////////////////////////////////////////////////
		// Инициализация: Конструктор и деструктор
		////////////////////////////////////////////////////
		public Generation8_Sk244_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
		 : base(options, driver, callback, Services, DriverType)
		{
			// Every slot of the three per-source arrays is filled here, so later loops indexed by
			// BIG_SOURCE_NAME never meet a null entry. InitSpeconDriver runs last because it needs
			// the base class's buffers and connection status already set.
			_SuccessConnectCnt = 0;
			_StrDeviceTypeName = "СПЕКОН СК-244";

			int i;
			for (i = 0; i < _ItemAttributesSK244Command_Current.Length; i++)
			{
				_ItemAttributesSK244Command_Current[i] = new ItemAttributesSK244Command();
			}
			for (i = 0; i < _ItemAttributesSK244Command_Archive.Length; i++)
			{
				_ItemAttributesSK244Command_Archive[i] = new ItemAttributesSK244Command();
			}

			for (i = 0; i < _cmd_array_hda.Length; i++)
			{
				_cmd_array_hda[i] = new ClientCommandArray();
			}

			// Инициализации разбора кадров Спекон
			InitSpeconDriver();
		}


				~Generation8_Sk244_Device()
		{
		}

        ////////////////////////////////////////////////////
        // Основной внешний интерфейс - устройство
        ////////////////////////////////////////////////////
        public override int GetConnect()
		{
			// Copies the address, protocol and Modbus type into _io on every connect attempt. This
			// replaces the MODBUS_RTU that InitSpeconDriver set, and picks up an address that
			// ParseItemAttributes may have changed.
			_io.m_NetNum = (byte)_NetAddress;
            _io.m_ProtocolType = _ProtocolType;
            _io.m_ModbusType = _ModbusType;
			AddLogString(String.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));

			// Setting the time to tick 0 makes Execute_HDA_ClientCommand treat the archive catalog
			// as never read.
			_LastReadArchInfoTime = new DateTime(0);
			_need_read_hda_cmd_immediatelly_cnt = 0;
			_hda_cmd_cnt = 0;
			_HDACommandsInUse = 0;
			
			_OnChangeCnt = 0;
			// Each saved copy starts at MaxValue, so the first WorkLoop sees every counter as
			// changed and rebuilds all groups. For example, _OnChangeCnt 0 differs from MaxValue,
			// which triggers a regroup.
			_PrevOnChangeCnt = UInt32.MaxValue;

			_HDACommandChangeCnt = 0;
			_PrevHDACommandChangeCnt = UInt32.MaxValue;

			_ChildrenCnt = 0;
			_PrevChildrenCnt = UInt32.MaxValue;


			// ClearData gets 1 only before the first successful connect and 0 on every reconnect.
			_Sk244.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);

			// читаем информацию о приборе  
			if (ReadVersionInfo() == 0)
			{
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
			
			// читаем информацию об архиве
			if (ReadArchiveInfo_RAM(1) == 0) // первый запуск или смена текущей записи
			{
				_connectionStatus.m_Value = 0;
				_Status = Status.SKIP;
				return 0;
			}

			// CopyAllData runs only after every read in the sequence has succeeded.
			_Sk244.CopyAllData();

			_connectionStatus.m_Value = 1;
			_Status = Status.WORK;
			// Signals _deviceConnected, records the connect time and counts the success, which
			// switches ClearData to its reconnect mode next time.
			_deviceConnected.Set();
			_ConnectedTime = DateTime.Now;
			_SuccessConnectCnt++;
			AddLogString(String.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));
			return 1;
		}

		public override int WorkLoop()
		{
			if (_Status != Status.WORK)
			{
				return 1;
			}

			// The counters are copied before regrouping, and the copies become the new saved
			// values afterwards. An increment made after the copy, such as the one
			// GetItemRequiredOperation makes later in this pass, therefore shows up as a change on
			// the next pass.
			UInt64 PrevHDACommandChangeCnt = _HDACommandChangeCnt;
			UInt64 on_change_cnt = _OnChangeCnt;
			UInt64 children_cnt = _ChildrenCnt;
			// Current groups, with subscription periods, are rebuilt when the on-change or
			// children counter moved. Archive groups are rebuilt only when the children counter
			// moved, and their subscription periods are ignored.
			if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
			{
				lock (_attributesArrayAll_Current) { SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK244Command_Current, 1); }
			}

			if (_ChildrenCnt != _PrevChildrenCnt)
			{
				lock (_attributesArrayAll_Archive) { SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK244Command_Archive, 0); }
			}

			// SortHDAItems reads the archive groups, so it must run after they are rebuilt above.
			// It runs when the HDA change counter moved since the last pass or when children
			// changed.
			if (PrevHDACommandChangeCnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
			{
				SortHDAItems();
			}

			_PrevOnChangeCnt = on_change_cnt;
			_PrevChildrenCnt = children_cnt;
			_PrevHDACommandChangeCnt = PrevHDACommandChangeCnt;

			// The stages run in a fixed order: direct reads and writes, then history, then timed
			// subscriptions. History runs only when archive items exist and at least one history
			// command is pending.
			if (DA_READ_DATA > 0) { Execute_DA_ClientCommand(); }
			if (HDA_READ_DATA > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0) { Execute_HDA_ClientCommand(); }

			if (SUBSCRIBE_READ_DATA > 0 && _subscribed_da_cnt > 0) { ReadSubscribeValues(); }

			return 1;
		}

		public override OpcValue GetOpcValueByItem(DriverItem item)
		{
			// Connection items are answered by GetOpcValueByItem4Connection first. A non-null
			// result from it ends the lookup.
			if (item == null) { throw new UserException("Недопустимое значение параметра!", _Services); }

			ItemAttributesSk244 iAttr = null;

			OpcValue resValue = GetOpcValueByItem4Connection(item);
			if (resValue != null) { return resValue; }

			iAttr = (ItemAttributesSk244)item._iAttr;

			if (iAttr == null) { throw new UserException(String.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services); }

			// Each source group has its own value getter. CONNECTION_PARAMS and any group not
			// listed fall through and return null.
			switch (iAttr._bigSourceName)
			{
				case Dalnetec.BIG_SOURCE_NAME.DEVICE_INFO: return GetOpcValueByItem4DeviceInfo(iAttr); // информация об устройстве
				case Dalnetec.BIG_SOURCE_NAME.MANUAL_MANAGE: return GetOpcValueByItem4ManualManage(iAttr);
				case Dalnetec.BIG_SOURCE_NAME.CURRENT_RECORD:
				case Dalnetec.BIG_SOURCE_NAME.ARCHIVE_RECORD:
				case Dalnetec.BIG_SOURCE_NAME.REGISTER_RECORD:
				case Dalnetec.BIG_SOURCE_NAME.NS_ARCH_RECORD:
					return GetOpcValueByItem4Record(iAttr);
				case Dalnetec.BIG_SOURCE_NAME.CHANGE_BD_RECORD: return GetOpcValueByItem4ChangeBdRecord(iAttr);
				case Dalnetec.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD: return GetOpcValueByItem4AdminEventRecord(iAttr);
			}

			return null;
		}

        ////////////////////////////////////////////////////
        // Инициализация драйвера Спекон
        ////////////////////////////////////////////////////
        public void InitSpeconDriver()
        {
            // _io refers to the base class's receive and transmit buffers and lengths and to its
            // connection status object. Outgoing frames leave through TransmitBuffer.
            _io = new CModbusManager.TIOParameters();

            // переделка входного и выходного буфера
            _io.m_RxBinBuf = _inBuffer;
            _io.m_RxBinLen = _nBytesRead;
            _io.m_TxBinBuf = _outBuffer;
            _io.m_TxBinLen = _poketLength;
            _io.m_IsConnected = _connectionStatus;
            _io.m_NetNum = (byte)_NetAddress;
            _io.m_ProtocolType = CModbusManager.TProtocolType.MODBUS_RTU;
            _io.m_ModbusType = _ModbusType;
            _io.m_pService = _Services;
            _io.m_pSendQueryTo = TransmitBuffer;

            // создание класса прибора
            _Sk244 = new CDalneTec(_io);
        }

        ////////////////////////////////////////////////////
        // Работа с прибором
        ////////////////////////////////////////////////////
        public int ReadVersionInfo()
        {
            AddLogString(String.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return _Sk244.ReadVersionInfo();
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk244 iAttr)
        {
            return _Sk244.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// CONNECTION_PARAMS returns 1 without any I/O. DEVICE_INFO and CURRENT_RECORD read from
        /// the device and return its result. Any other type, MANUAL_MANAGE included, is logged and
        /// still returns 1, so callers count it as a success.
        /// </summary>
        public int ReReadDataGroupByType(Dalnetec.BIG_SOURCE_NAME type)
        {
            int ret = 1;

            switch (type)
            {
                case Dalnetec.BIG_SOURCE_NAME.CONNECTION_PARAMS: ret = 1; break;

                case Dalnetec.BIG_SOURCE_NAME.DEVICE_INFO: ret = ReadVersionInfo(); break;

                case Dalnetec.BIG_SOURCE_NAME.CURRENT_RECORD: ret = ReadCurrentRecordClassicModbus(); break;

                default: _Services.Logger.AddMessage("Недопустимый тип группы для чтения!"); break;
            }

            return ret;
        }

        /// <summary>
        /// Checks each source group that has subscribed items, that is, a nonzero minimum interval
        /// and at least one item. When the time since the group's last read reaches its interval,
        /// the group is reread; for example, a 5 s interval last served 6 s ago is due. Only
        /// CURRENT_RECORD causes device I/O here; other due groups just get their time stamp
        /// refreshed.
        /// </summary>
        public int ReadSubscribeValues()
        {
            int i;

            if (_Status != Status.WORK) { return 1; }

            for (i = 0; i < (int)Dalnetec.BIG_SOURCE_NAME.SIZE; i++)
            {
                if (_ItemAttributesSK244Command_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesSK244Command_Current[i]._AttributesArray.GetCount() > 0)
                {
                    TimeSpan timeSpan = DateTime.Now - _ItemAttributesSK244Command_Current[i]._LastTime;
                    if (timeSpan >= _ItemAttributesSK244Command_Current[i]._MinInterval)
                    {
                        int ret = 1;
                        switch ((Dalnetec.BIG_SOURCE_NAME)i)
                        {
                            case Dalnetec.BIG_SOURCE_NAME.CURRENT_RECORD: { ret = ReReadDataGroupByType((Dalnetec.BIG_SOURCE_NAME)i); } break;
                        }

                        // A failed read drops the device to SKIP and stops the loop. The method
                        // still returns 1.
                        if (ret != 0)
                        {
                            _ItemAttributesSK244Command_Current[i]._LastTime = DateTime.Now;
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

        /// <summary>
        /// For each source group, gathers the not-ready DirectWrite and DirectRead commands of its
        /// current items, holding each item's command-list lock. Advise and HistoryRead commands
        /// are left to the history path, and an unknown command type throws.
        /// </summary>
        public int Execute_DA_ClientCommand()
        {
            int ret = 1;
            int i = 0;
            int j = 0;
            int k = 0;

            if (_Status != Status.WORK) { return 1; }

            for (i = 0; i < (int)Dalnetec.BIG_SOURCE_NAME.SIZE; i++)
            {
                ClientCommandArray clientCmdWrite = new ClientCommandArray();
                ClientCommandArray clientCmdRead = new ClientCommandArray();
                // Kept parallel to clientCmdWrite, so index s pairs each write command with its
                // item.
                ItemAttributesSk244Array iAttrCmdWrite = new ItemAttributesSk244Array();

                for (j = 0; j < _ItemAttributesSK244Command_Current[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk244 iAttr = _ItemAttributesSK244Command_Current[i]._AttributesArray.GetAt(j);

                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(k);
                            if (cmd._is_ready) { continue; }
                            switch (cmd._type)
                            {
                                case ClientCommand.TType.Advise: break;
                                case ClientCommand.TType.HistoryRead: break;
                                case ClientCommand.TType.DirectWrite: clientCmdWrite.Add(cmd); iAttrCmdWrite.Add(iAttr); break;
                                case ClientCommand.TType.DirectRead: clientCmdRead.Add(cmd); break;
                                default: throw new UserException(String.Format("Generation8_Sk244_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
                            }
                        }
                    }
                }

                if (clientCmdWrite.GetCount() != 0)
                {
                    int writeItemStatus;
                    int s;
                    int q = 0;
                    for (s = 0; s < clientCmdWrite.GetCount(); s++)
                    {
                        ClientCommand cmd = clientCmdWrite.GetAt(s);
                        // The result of PrepareAndControlWriteItem decides the command. -1
                        // completes it with S_OK without a device write, 0 completes it with
                        // E_FAIL, and 1 stages the value for a group write. Any other value leaves
                        // the command pending.
                        writeItemStatus = PrepareAndControlWriteItem(iAttrCmdWrite.GetAt(s), cmd._writing_value);
                        switch (writeItemStatus)
                        {
                            case -1: { clientCmdWrite.GetAt(s)._result_code = (int)OPCError.S_OK; clientCmdWrite.GetAt(s)._is_ready = true; break; }
                            case 0: { clientCmdWrite.GetAt(s)._result_code = (int)OPCError.E_FAIL; clientCmdWrite.GetAt(s)._is_ready = true; break; }
                            case 1: { q++; break; }
                            default: { break; }
                        }
                    }

                    // One group write sends every staged value. The group is reread and its
                    // structures are copied only if the write succeeded. Each write still pending
                    // then gets the same result code.
                    if (q > 0)
                    {
                        int res_code = 0;

                        ret = 1;
                        ret = WriteDataGroupByType((Dalnetec.BIG_SOURCE_NAME)i);
                        if (ret > 0) { ret = ReReadDataGroupByType((Dalnetec.BIG_SOURCE_NAME)i); CopyStructsByType((Dalnetec.BIG_SOURCE_NAME)i); }

                        res_code = ret > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;

                        for (s = 0; s < clientCmdWrite.GetCount(); s++)
                        {
                            ClientCommand cmd = clientCmdWrite.GetAt(s);
                            if (!cmd._is_ready)
                            {
                                clientCmdWrite.GetAt(s)._result_code = res_code;
                                clientCmdWrite.GetAt(s)._is_ready = true;
                            }
                        }
                    }
                }
                // One reread of the group answers every collected DirectRead command with a single
                // result code.
                if (clientCmdRead.GetCount() != 0)
                {
                    int res_code = 0;

                    ret = 1;
                    ret = ReReadDataGroupByType((Dalnetec.BIG_SOURCE_NAME)i);
                    res_code = ret > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;

                    int s = 0;
                    for (s = 0; s < clientCmdRead.GetCount(); s++)
                    {
                        // The result code is set on every collected read. Those not yet ready are
                        // also marked ready.
                        if (clientCmdRead.GetAt(s)._is_ready) { clientCmdRead.GetAt(s)._result_code = res_code; }
                        else
                        {
                            clientCmdRead.GetAt(s)._result_code = res_code;
                            clientCmdRead.GetAt(s)._is_ready = true;
                        }
                    }
                }
            }

            return 1;
        }

        public int PrepareAndControlWriteItem(ItemAttributesSk244 iAttr, object write_value)
        {
            // Passes the value and the item's source group, type, number and kind to _Sk244, which
            // checks and stages it.
            return _Sk244.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Only MANUAL_MANAGE can be written. Any other type is logged and returns 0, so its staged
        /// commands end with E_FAIL.
        /// </summary>
        public int WriteDataGroupByType(Dalnetec.BIG_SOURCE_NAME type)
        {
            if (type == Dalnetec.BIG_SOURCE_NAME.MANUAL_MANAGE) { return WriteManualManage(); }
            _Services.Logger.AddMessage("Недопустимый тип группы для записи!");

            return 0;
        }

        public int CopyStructsByType(Dalnetec.BIG_SOURCE_NAME type)
        {
            return _Sk244.CopyStructsByType(type);
        }

        /// <summary>
        /// Only ITEM kinds get attributes. GROUP, UNKNOWN and any other kind throw.
        /// </summary>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            if (item == null) { throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services); }

            Common.KindOfItem kind = GetKindOfItem(item._options);
            if (kind == Common.KindOfItem.UNKNOWN) { throw new UserException(String.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services); }
            if (kind == Common.KindOfItem.GROUP) { throw new UserException(String.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services); }

            if (kind == Common.KindOfItem.ITEM)
            {
                return ParseItemAttributes(item);
            }

            throw new UserException(String.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
        }

        public ItemAttributesSk244 ParseItemAttributes(DriverItem item)
        {
            string kind = item._options.Kind;

            ItemAttributesSk244 iAttr = new ItemAttributesSk244(item);

            // The subscribe period starts at zero, so the item counts as unsubscribed unless a
            // parse step finds an Interval property.
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

            // Параметры узла "Сеть"
            if (kind == "Connection")
            {
                IProperty p1 = item._options.Properties.Find("NetAddress");
                if (p1 == null)
                {
                    new UserException(String.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
                }
                else
                {
                    _NetAddress = (int)p1.Value;
                }
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = Dalnetec.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = 0;
            }
            else if (kind == "ModemConnected")
            {
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = Dalnetec.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = 1;
            }
            else if (kind == "Ready4Disconnect")
            {
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = Dalnetec.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = 1;
            }
            else if (kind == "CanDisconnect")
            {
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = Dalnetec.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = 3;
            }
            // Параметры узла "Устройство"
            else
            {
                // Replace removes every occurrence of the prefix, not just the leading one. For
                // example, "DriverItem___AllVariables.Record.Current.AnalogParams.3" becomes
                // "AllVariables.Record.Current.AnalogParams.3", and ParseRecord then receives
                // "AnalogParams.3".
                if (kind.StartsWith("DriverItem___")) { kind = kind.Replace("DriverItem___", ""); }
                else if (kind.StartsWith("Group___")) { kind = kind.Replace("Group___", ""); }
                else { throw new UserException(String.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services); }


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
                else if (kind.StartsWith("AllVariables.Record."))
                {
                    // Every branch below either sets both the archive type and the record type or
                    // throws, so the defaults do not reach the switch.
                    SpeconDevice.ARCHIVE_TYPE archType = SpeconDevice.ARCHIVE_TYPE.Unknown;
                    Dalnetec.BIG_SOURCE_NAME RecType = Dalnetec.BIG_SOURCE_NAME.SIZE;
                    kind = kind.Replace("AllVariables.Record.", "");
                    if (kind.StartsWith("Current."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                        RecType = Dalnetec.BIG_SOURCE_NAME.CURRENT_RECORD;
                        kind = kind.Replace("Current.", "");
                    }
                    else if (kind.StartsWith("ArchiveCurrent."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        RecType = Dalnetec.BIG_SOURCE_NAME.ARCHIVE_RECORD;
                        kind = kind.Replace("ArchiveCurrent.", "");
                    }
                    else if (kind.StartsWith("ArchiveRegister."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        RecType = Dalnetec.BIG_SOURCE_NAME.REGISTER_RECORD;
                        kind = kind.Replace("ArchiveRegister.", "");
                    }
                    else if (kind.StartsWith("ArchiveChangeBD."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        RecType = Dalnetec.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
                        kind = kind.Replace("ArchiveChangeBD.", "");
                    }
                    else if (kind.StartsWith("ArchiveAdminEvent."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        RecType = Dalnetec.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
                        kind = kind.Replace("ArchiveAdminEvent.", "");
                    }
                    else if (kind.StartsWith("ArchiveNs."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        RecType = Dalnetec.BIG_SOURCE_NAME.NS_ARCH_RECORD;
                        kind = kind.Replace("ArchiveNs.", "");
                        // Archive "Ns" names carry a 1-based file number before the field path.
                        // For "2.Chrono.1", _ArchNsFileNum becomes 1 and "Chrono.1" remains. A
                        // non-numeric file part makes Int32.Parse throw.
                        int idx = kind.IndexOf(".");
                        if (idx == -1) { throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services); }
                        string val = kind.Substring(0, idx);
                        kind = kind.Remove(0, idx + 1);
                        iAttr._ArchNsFileNum = Int32.Parse(val) - 1;
                    }
                    else { throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services); }

                    switch (RecType)
                    {
                        case Dalnetec.BIG_SOURCE_NAME.CURRENT_RECORD:
                        case Dalnetec.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                        case Dalnetec.BIG_SOURCE_NAME.REGISTER_RECORD:
                        case Dalnetec.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                            ParseRecord(item, iAttr, kind, archType, RecType);
                            break;

                        case Dalnetec.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                            ParseChangeBdRecord(item, iAttr, kind, archType, RecType);
                            break;

                        case Dalnetec.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                            ParseAdminEventRecord(item, iAttr, kind, archType, RecType);
                            break;

                        default: throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
                    }
                }
                else
                {
                    throw new UserException(String.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
                }
            }

            // Chrono items go to the archive list and all others to the current list.
            // _all_items_cnt is then recomputed over both lists.
            if (iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
                _attributesArrayAll_Archive.Add(iAttr);
            else
                _attributesArrayAll_Current.Add(iAttr);

            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();

            return iAttr;
        }

        public override int Read(DriverItem item)
        {
            // Archive items, meaning anything not Bounds, return 0. Current items return 1. No
            // device I/O happens here.
            ItemAttributesSk244 iAttr = (ItemAttributesSk244)item._iAttr;

            if (iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds) { return 0; }

            return 1;
        }

        public int Write(DriverItem item, object value)
        {
            // Only checks the item's write flag. The write itself goes through DirectWrite
            // commands in Execute_DA_ClientCommand.
            ItemAttributesSk244 iAttr = (ItemAttributesSk244)item._iAttr;

            if (!iAttr._WriteEnable) { return 0; }

            return 1;
        }

        /// <summary>
        /// Device info items take their item type from the field name with item number 0. An
        /// unrecognised name falls back to type 0, the same as DeviceType, rather than throwing.
        /// </summary>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk244 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = Dalnetec.BIG_SOURCE_NAME.DEVICE_INFO;

            IProperty cs_Interval = item._options.Properties.Find("Interval");
            if (cs_Interval != null) { iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)cs_Interval.Value; }
            iAttr._ItemNumber = 0;

            if (kind == "DeviceType") { iAttr._ItemType = 0; }
            else if (kind == "SoftwareVersion") { iAttr._ItemType = 1; }
            else if (kind == "HardwareVersion") { iAttr._ItemType = 2; }
            else if (kind == "ByteOrder") { iAttr._ItemType = 3; }
            else if (kind == "WordOrder") { iAttr._ItemType = 4; }
            else if (kind == "ReleaseDate") { iAttr._ItemType = 5; }
            else { iAttr._ItemType = 0; }
        }

        /// <summary>
        /// Clears all SIZE group slots, then files each item under its source group. With
        /// CheckSubscribePeriod above 0, it also recounts subscribed items and keeps each group's
        /// smallest nonzero period. For example, starting from zero with periods 10 s, 0 and 3 s,
        /// the interval becomes 3 s and the count 2. With 0, counts and intervals are left
        /// untouched.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk244Array arrayAll, ItemAttributesSK244Command[] ItemAttributesSK244Command, int CheckSubscribePeriod)
        {
            int i = 0;
            int j = (int)Dalnetec.BIG_SOURCE_NAME.SIZE;
            for (i = 0; i < j; i++) { ItemAttributesSK244Command[i].Clear(); }

            if (CheckSubscribePeriod > 0) { _subscribed_da_cnt = 0; }


            for (i = 0; i < arrayAll.GetCount(); i++)
            {
                ItemAttributesSk244 iAttr = arrayAll.GetAt(i);

                // Items still set to SIZE (no source) are left out of every group.
                if (iAttr._bigSourceName == Dalnetec.BIG_SOURCE_NAME.SIZE) { continue; }

                ItemAttributesSK244Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);

                if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                {
                    _subscribed_da_cnt++;

                    if (ItemAttributesSK244Command[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero) { ItemAttributesSK244Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod; }
                    else
                    {
                        if (iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK244Command[(int)iAttr._bigSourceName]._MinInterval)
                        {
                            ItemAttributesSK244Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
                        }
                    }
                }
            }
        }

        public override void CheckBeforeModemConnect()
        {
            string[] arr_node_name = { "ModemConnected",		"Ready4Disconnect",		"CanDisconnect" };
            string[] arr_node_name2 = { "Соединение с объектом установлено",	"Готовность разорвать соединение", "Команда разорвать соединение" };

            // Only the first comm-settings entry is checked. When its connect type is the modem
            // value, all three connection items must exist in the current list, matched by exact
            // Kind. Otherwise it throws, naming the missing item by its display name from the
            // parallel array.
            if (_DevCommSettings.Count < 1) { throw new UserException(String.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services); }
            DeviceCommSettings dcs = (DeviceCommSettings)_DevCommSettings[0];

            if (dcs._ConnectType == "Модемное")
            {
                for (int i = 0; i < arr_node_name.Length; i++)
                {
                    bool IsExists = false;

                    for (int k = 0; k < _attributesArrayAll_Current.GetCount(); k++)
                    {
                        if (_attributesArrayAll_Current.GetAt(k)._DriverItem._options.Kind == arr_node_name[i])
                        {
                            IsExists = true;
                            break;
                        }
                    }

                    if (!IsExists) { throw new UserException(String.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", arr_node_name2[i]), _Services); }
                }
            }
        }

        public int ReadCurrentRecordClassicModbus()
        {
            AddLogString(String.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return _Sk244.ReadCurrentRecordClassicModbus();
        }

        /// <summary>
        /// Turns the rest of the name into an item type and number. Numbers are 1-based in the name
        /// and stored 0-based; for example, "AnalogParams.3" gives type 1 and number 2. A name
        /// matching no branch throws at the end.
        /// </summary>
        public void ParseRecord(DriverItem item, ItemAttributesSk244 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, Dalnetec.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;

            switch (RecType)
            {
                case Dalnetec.BIG_SOURCE_NAME.CURRENT_RECORD: iAttr._IsArchiveItem = 0; break;
                case Dalnetec.BIG_SOURCE_NAME.ARCHIVE_RECORD: iAttr._IsArchiveItem = 1; break;
                case Dalnetec.BIG_SOURCE_NAME.REGISTER_RECORD: iAttr._IsArchiveItem = 1; break;
                case Dalnetec.BIG_SOURCE_NAME.NS_ARCH_RECORD: iAttr._IsArchiveItem = 1; break;
            }

            IProperty cs_Interval = item._options.Properties.Find("Interval");
            if (cs_Interval != null) { iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)cs_Interval.Value; }

            if (kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");
                iAttr._ItemType = 0;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
                return;
            }
            else if (kind.StartsWith("AnalogParams."))
            {
                kind = kind.Replace("AnalogParams.", "");
                iAttr._ItemType = 1;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
                return;
            }
            else if (kind.StartsWith("AvarPredSit."))
            {
                kind = kind.Replace("AvarPredSit.", "");
                iAttr._ItemType = 2;
                iAttr._ItemNumber = 0;

                // The "BitArray_" marker is optional. Both "AvarPredSit.4" and
                // "AvarPredSit.BitArray_4" give number 3.
                if (kind.StartsWith("BitArray_")) { kind = kind.Replace("BitArray_", ""); }
                iAttr._ItemNumber += Int32.Parse(kind) - 1;
                return;
            }
            else if (kind.StartsWith("SysSost."))
            {
                kind = kind.Replace("SysSost.", "");
                iAttr._ItemType = 3;

                // An unrecognised SysSost field returns without setting _ItemNumber, leaving it as
                // the constructor set it.
                switch (kind)
                {
                    case "String": { iAttr._ItemNumber = 0; return; }
                    case "Number": { iAttr._ItemNumber = 1; return; }
                    default: { return; }
                }
            }
            else if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
            {
                // Input and output bits are flattened into one index. For example,
                // "SostInputs.2.BitArray_5" gives 1 * m_MaxInOutItemsCnt + 4. Indices stay
                // distinct only while the bit position stays below m_MaxInOutItemsCnt.
                int idx = -1;
                string indx = "";
                int item_idx = 0;

                int pos_item_idx = 0;

                if (kind.StartsWith("SostInputs.")) { kind = kind.Replace("SostInputs.", ""); iAttr._ItemType = 4; }
                else { kind = kind.Replace("SostOutputs.", ""); iAttr._ItemType = 5; }

                idx = kind.IndexOf(".");
                if (idx == -1) { throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services); }

                indx = kind.Substring(0, idx);

                string val = kind.Substring(idx + 1);
                if (val.StartsWith("BitArray_")) { val = val.Replace("BitArray_", ""); }

                item_idx = Int32.Parse(indx) - 1;
                pos_item_idx = Int32.Parse(val) - 1;

                iAttr._ItemNumber = item_idx * CDalneTec.m_MaxInOutItemsCnt + pos_item_idx;
                return;
            }
            else if (kind.StartsWith("Common."))
            {
                kind = kind.Replace("Common.", "");
                iAttr._ItemType = 6;
                // An unrecognised Common field also returns without setting _ItemNumber.
                switch (kind)
                {
                    case "CauseOfAvar": { iAttr._ItemNumber = 0; return; }
                    case "BlockedZno": { iAttr._ItemNumber = 1; return; }
                    case "CurrentOper": { iAttr._ItemNumber = 2; return; }
                    default: { return; }
                }
            }
            else if (kind.StartsWith("SostK."))
            {
                kind = kind.Replace("SostK.", "");
                iAttr._ItemType = 7;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
                return;
            }
            else if (kind.StartsWith("SostReg."))
            {
                kind = kind.Replace("SostReg.", "");
                iAttr._ItemType = 8;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
                return;
            }
            else if (kind.StartsWith("SostMech."))
            {
                kind = kind.Replace("SostMech.", "");
                iAttr._ItemType = 9;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
                return;
            }
            else if (kind.StartsWith("NasosSost."))
            {
                kind = kind.Replace("NasosSost.", "");
                iAttr._ItemType = 10;
                // "NasosSost.2.Purpose" gives number 1. The field after the dot is only checked
                // against the five allowed names and is not stored.
                int idx = kind.IndexOf(".");
                iAttr._ItemNumber = Int32.Parse(kind.Substring(0, idx)) - 1;
                kind = kind.Remove(0, idx + 1);

                switch (kind)
                {
                    case "ToutResurs": break;
                    case "ToutAvarNasos": break;
                    case "Purpose": break;
                    case "SostZadw": break;
                    case "SostZadwAfter": break;

                    default:
                        throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
                }
                return;
            }
            else if (kind.StartsWith("NasosGrSost."))
            {
                kind = kind.Replace("NasosGrSost.", "");
                iAttr._ItemType = 11;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
                return;
            }

            throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk244 iAttr)
        {
            // Only the current record returns a live value. Archive-type items return a
            // placeholder string with CommFailure quality that directs clients to HDA, and
            // anything else returns 0 with Bad quality.
            switch (iAttr._bigSourceName)
            {
                case Dalnetec.BIG_SOURCE_NAME.CURRENT_RECORD:
                    return _Sk244.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);

                case Dalnetec.BIG_SOURCE_NAME.ARCHIVE_RECORD: return new OpcValue("Use OPC HDA server", OpcQuality.CommFailure, DateTime.Now);
                case Dalnetec.BIG_SOURCE_NAME.REGISTER_RECORD: return new OpcValue("Use OPC HDA server", OpcQuality.CommFailure, DateTime.Now);
                case Dalnetec.BIG_SOURCE_NAME.NS_ARCH_RECORD: return new OpcValue("Use OPC HDA server", OpcQuality.CommFailure, DateTime.Now);
            }
            return new OpcValue(0, OpcQuality.Bad, DateTime.Now);
        }

        /// <summary>
        /// Each of these connect-sequence steps logs, then returns the _Sk244 result, where 0 means
        /// failure.
        /// </summary>
        public int ReadCheckSumms_RAM()
        {
            AddLogString(String.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return _Sk244.ReadCheckSumms_RAM();
        }

        public int ReadExtDevices_FLASH()
        {
            AddLogString(String.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return _Sk244.ReadExtDevices_FLASH();
        }

        public int ReadPhysMeans_FLASH()
        {
            AddLogString(String.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return _Sk244.ReadPhysMeans_FLASH();
        }

        /// <summary>
        /// Serves pending history commands. Returns 0 only when the catalog read or the record read
        /// fails, and only the catalog failure changes the status.
        /// </summary>
        public int Execute_HDA_ClientCommand()
        {
            int i = 0;
            int j = 0;

            if (_Status != Status.WORK) { return 1; }
            if (_hda_cmd_cnt == 0) { return 1; }

            // The catalog is reread when an urgent command is pending, when it was never read, or
            // when the last read is over 30 s old. Otherwise the method returns without serving
            // history this pass. For example, with no urgent commands and a read 20 s ago it
            // returns; at 31 s it rereads.
            if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime(0) || (_need_read_hda_cmd_immediatelly_cnt == 0 && DateTime.Now - _LastReadArchInfoTime > new TimeSpan(0, 0, 30)))
            {
                if (ReadArchiveInfo_RAM(1) == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
            }
            else { return 1; }

            // Starts with no record to read. The loop keeps the first command that needs a device
            // read, scanning groups in order, so at most one archive record is read per pass.
            THDAParams hda_params = new THDAParams();
            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_ArchType = 0;
            hda_params.m_FileNo = 0;
            hda_params.m_RecNo = 0;

            for (i = 0; i < (int)Dalnetec.BIG_SOURCE_NAME.SIZE; i++)
            {
                for (j = 0; j < _cmd_array_hda[i].GetCount(); j++)
                {
                    ClientCommand cmd = _cmd_array_hda[i].GetAt(j);
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (cmd)
                    {
                    THDAParams cur_params = GetItemRequiredOperation(cmd);

                    if (cur_params.m_IsMustUpdate != 0)
                    {
                        UpdateHDAItemClientCmdValue(cmd, cur_params);
                    }
                    if ((cur_params.m_IsMustRead != 0) && (hda_params.m_IsMustRead == 0)) { hda_params = cur_params; }
                    }
                }
            }

            // The record read is done only after every command has been updated from the data
            // already held.
            if (hda_params.m_IsMustRead != 0 && ReadArchiveRecordClassicModbus(hda_params) < 1) { return 0; }



            return 1;
        }

        /// <summary>
        /// Builds the request from the command's time range and its saved progress, and from the
        /// item's source group, type and number. Non-archive groups return with both flags 0. For
        /// archive groups, _Sk244 decides whether to read or update and fills in the values.
        /// </summary>
        THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            byte m_IsAdvisingNow_pre = 0;

            THDAParams hda_params = new THDAParams();
            ItemAttributesSk244 iAttr = (ItemAttributesSk244)cmd._iAttr;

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

            hda_params.m_IsAdvise = (byte)(cmd._type == ClientCommand.TType.Advise ? 1: 0);

            hda_params.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
            hda_params.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            hda_params.m_LastHDATime = cmd._LastHDATime;

            switch (iAttr._bigSourceName)
            {
                case Dalnetec.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case Dalnetec.BIG_SOURCE_NAME.REGISTER_RECORD:
                case Dalnetec.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                case Dalnetec.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    hda_params.m_FileNo = 0;
                    break;
                case Dalnetec.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    hda_params.m_FileNo = (ushort)iAttr._ArchNsFileNum;
                    break;
                default:
                    hda_params.m_IsMustRead = 0;
                    hda_params.m_IsMustUpdate = 0;
                    return hda_params;
            }

            m_IsAdvisingNow_pre = (byte)hda_params.m_IsAdvisingNow;
            _Sk244.GetItemRequiredOperation(ref hda_params);
            // Progress is written back to the command so the next pass resumes from it. A change
            // in advising state bumps _HDACommandChangeCnt, so WorkLoop re-sorts the HDA lists on
            // its next pass.
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
            cmd._LastHDATime = hda_params.m_LastHDATime;
            if (m_IsAdvisingNow_pre != hda_params.m_IsAdvisingNow) { _HDACommandChangeCnt++; }

            return hda_params;
        }

        /// <summary>
        /// Copies each returned value into the command's own list as a new OpcValue, then clears
        /// the request list. The command is marked ready when at least one value arrived, or when
        /// none arrived and _LastUpdateValCnt is -1. The count is then saved in _LastUpdateValCnt.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, THDAParams hda_params)
        {
            int i = 0;

            int OldHDA_Count = hda_params.m_pOPCValues.Count;

            for (i = 0; i < hda_params.m_pOPCValues.Count; i++)
            {
                OpcValue tmp_val = (OpcValue)hda_params.m_pOPCValues[i];

                cmd._OPC_HDA_Values.Add(new OpcValue(tmp_val.Value, tmp_val.Quality, tmp_val.Time));
            }
            hda_params.m_pOPCValues.Clear();

            if (OldHDA_Count > 0 || OldHDA_Count == 0 && cmd._LastUpdateValCnt == -1)
            {
                cmd._is_ready = true;
            }
            cmd._LastUpdateValCnt = OldHDA_Count;
        }

        public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
        {
            AddLogString(String.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            int ret = _Sk244.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);

            // The time stamp is set even when the read fails, so the 30-second catalog timer
            // restarts either way.
            _LastReadArchInfoTime = DateTime.Now;

            return ret;
        }

        public int ReadArchiveRecordClassicModbus(THDAParams hda_params)
        {
            AddLogString(String.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));

            return _Sk244.ReadArchiveRecordClassicModbus(hda_params);
        }

        /// <summary>
        /// Change-database records accept only the "Text" field, as type 0 and number 0. Any other
        /// field throws.
        /// </summary>
        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk244 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, Dalnetec.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty cs_Interval = item._options.Properties.Find("Interval");
            if (cs_Interval != null) { iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)cs_Interval.Value; }

            if (kind == "Text")
            {
                iAttr._ItemType = 0;
                iAttr._ItemNumber = 0;
                return;
            }

            throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk244 iAttr)
        {
            // Only the TEXT field returns the HDA placeholder. Any other type returns 0 with Bad
            // quality.
            Dalnetec.CHANGE_BD_RECORD ItemType = (Dalnetec.CHANGE_BD_RECORD)iAttr._ItemType;

            switch (ItemType)
            {
                case Dalnetec.CHANGE_BD_RECORD.TEXT: return new OpcValue("Use OPC HDA server", OpcQuality.CommFailure, DateTime.Now);
            }

            return new OpcValue(0, OpcQuality.Bad, DateTime.Now);
        }

        /// <summary>
        /// Admin event records accept only the "Text" field, the same way as change-database
        /// records.
        /// </summary>
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk244 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, Dalnetec.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty cs_Interval = item._options.Properties.Find("Interval");
            if (cs_Interval != null) { iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)cs_Interval.Value; }

            if (kind == "Text")
            {
                iAttr._ItemType = 0;
                iAttr._ItemNumber = 0;
                return;
            }

            throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk244 iAttr)
        {
            // Only the TEXT field returns the HDA placeholder. Any other type returns 0 with Bad
            // quality.
            Dalnetec.ADMIN_RECORD ItemType = (Dalnetec.ADMIN_RECORD)iAttr._ItemType;

            switch (ItemType)
            {
                case Dalnetec.ADMIN_RECORD.TEXT: return new OpcValue("Use OPC HDA server", OpcQuality.CommFailure, DateTime.Now);
            }

            return new OpcValue(0, OpcQuality.Bad, DateTime.Now);
        }

        /// <summary>
        /// Rebuilds the per-group history lists from the archive groups and recounts the HDA
        /// counters. Ready commands and direct reads or writes are skipped. For example, an
        /// unfinished command that is not advising counts toward urgent, in-use and total. A
        /// finished command that is advising counts toward urgent and total only.
        /// </summary>
        public void SortHDAItems()
        {
            int i = 0;
            int j = 0;
            int k = 0;

            UInt64 HDACommandsInUse = 0;

            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;

            for (i = 0; i < (int)Dalnetec.BIG_SOURCE_NAME.SIZE; i++)
            {
                _cmd_array_hda[i].Clear();

                for (j = 0; j < _ItemAttributesSK244Command_Archive[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk244 iAttr = _ItemAttributesSK244Command_Archive[i]._AttributesArray.GetAt(j);

                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(k);
                            if (cmd._is_ready) { continue; }
                            switch (cmd._type)
                            {
                                case ClientCommand.TType.DirectWrite: continue;
                                case ClientCommand.TType.DirectRead: continue;
                                case ClientCommand.TType.Advise:
                                case ClientCommand.TType.HistoryRead:
                                    if (cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1) { _need_read_hda_cmd_immediatelly_cnt++; }
                                    if (cmd._IsHDAMandatoryFinished == 0) { HDACommandsInUse++; }
                                    _cmd_array_hda[i].Add(cmd);
                                    _hda_cmd_cnt++;
                                    break;
                                default: throw new UserException(String.Format("Generation8_Sk244_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
                            }
                        }
                    }
                }
            }

            _HDACommandsInUse = HDACommandsInUse;
        }

        public override int CheckReady4Disconnect()
        {
            // Not ready while any history command still has mandatory history unfinished, as
            // counted by the last SortHDAItems run.
            if (_HDACommandsInUse != 0) { return 0; }

            return 1;
        }

        /// <summary>
        /// Removes the first entry whose driver item matches the element. Setting i to -1 marks a
        /// match in the current list, so the archive list is searched only when nothing was found
        /// there.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i = 0;

            for (i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk244 iAttr = _attributesArrayAll_Current.GetAt(i);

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
                    ItemAttributesSk244 iAttr = _attributesArrayAll_Archive.GetAt(i);

                    if (iAttr._DriverItem == element)
                    {
                        _attributesArrayAll_Archive.Remove(iAttr);
                        i = -1;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Manual management items take their item type from the field name with item number 0. An
        /// unrecognised name falls back to type 0, the same as MechType.
        /// </summary>
        public void ParseManualManage(DriverItem item, ItemAttributesSk244 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = Dalnetec.BIG_SOURCE_NAME.MANUAL_MANAGE;

            IProperty cs_Interval = item._options.Properties.Find("Interval");
            if (cs_Interval != null) { iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)cs_Interval.Value; }
            iAttr._ItemNumber = 0;

            if (kind == "MechType") { iAttr._ItemType = 0; }
            else if (kind == "MechNo") { iAttr._ItemType = 1; }
            else if (kind == "Cmd") { iAttr._ItemType = 2; }
            else if (kind == "Tout") { iAttr._ItemType = 3; }
            else if (kind == "Exe") { iAttr._ItemType = 4; }
            else if (kind == "Result") { iAttr._ItemType = 5; }
            else { iAttr._ItemType = 0; }
        }

        public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk244 iAttr)
        {
            return _Sk244.GetOpcValueByItem4ManualManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Sends the values staged by PrepareAndControlWriteItem and returns the _Sk244 result,
        /// where a value above 0 counts as success in Execute_DA_ClientCommand.
        /// </summary>
        public int WriteManualManage()
        {
            return _Sk244.WriteManualManage();
        }
    }
}
