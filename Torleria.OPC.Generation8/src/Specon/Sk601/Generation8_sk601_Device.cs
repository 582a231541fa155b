/*
 * Drives one field instrument over Modbus by holding a CJalvivia protocol object that does every
 * read and write and caches the device data that OPC values are served from. Items are parsed from
 * their Kind strings into attributes: a source group, an item type and a 0-based number. Items of
 * the Chrono archive type go to an archive list and all others to a current list. GetConnect runs
 * a fixed chain of device reads and switches the status to WORK only if every read succeeds. Each
 * WorkLoop pass first regroups items into per-group buckets when the change counters differ from
 * their saved snapshots. It then answers direct reads and writes, then history and advise
 * requests, then periodic subscription reads. Counters such as _hda_cmd_cnt and _subscribed_da_cnt
 * are recomputed during regrouping and gate the later steps of the loop.
 */
using System;
using InSAT.OPC;
using InSAT.MasterOpc.Common;
using Torleria.OPC;
using Globals;
using System.Collections.Generic;
using Torleria.OPC.Generation8.Common;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk601
{
    /// <summary>
    /// Specialises the Generation8_Specon_Device base for this instrument. It keeps two parallel
    /// sets of state: the current list with its buckets, used for direct access and subscriptions,
    /// and the archive list with its buckets and command lists, used for history and advise
    /// requests.
    /// </summary>
    class Generation8_Sk601_Device : Generation8_Specon_Device
    {
        #region Поля класса

        /// <summary>
        /// Protocol object created in InitSpeconDriver over the shared _io parameters. Every device
        /// exchange, every staged write value and every cached value read by the GetOpcValueByItem4
        /// methods goes through it.
        /// </summary>
        public Jalvivia.CJalvivia _Sk601;
        /// <summary>
        /// Every parsed item whose archive type is not Chrono, including the connection items.
        /// WorkLoop locks this list while it rebuilds the current buckets from it, and
        /// CheckBeforeModemConnect searches it by Kind.
        /// </summary>
        public ItemAttributesSk601Array _attributesArrayAll_Current = new ItemAttributesSk601Array();
        /// <summary>
        /// One bucket per BIG_SOURCE_NAME value below SIZE, indexed by that value.
        /// SortItemAttributesByCommand rebuilds the buckets from the current list, and the direct
        /// command and subscription code reads them.
        /// </summary>
        public ItemAttributesSK601Command[] _ItemAttributesSK601Command_Current = new ItemAttributesSK601Command[(int)ObtaTro.BIG_SOURCE_NAME.SIZE];
        /// <summary>
        /// Every parsed item with archive type Chrono. These are the archive records, whose values
        /// are delivered only through history and advise requests.
        /// </summary>
        public ItemAttributesSk601Array _attributesArrayAll_Archive = new ItemAttributesSk601Array();
        /// <summary>
        /// Archive buckets, indexed the same way as the current ones. They are rebuilt without
        /// subscription bookkeeping, and SortHDAItems reads them to collect pending history
        /// commands.
        /// </summary>
        public ItemAttributesSK601Command[] _ItemAttributesSK601Command_Archive = new ItemAttributesSK601Command[(int)ObtaTro.BIG_SOURCE_NAME.SIZE];
        /// <summary>
        /// Incremented only after a connect sequence has fully succeeded. It therefore stays 0
        /// across every failed attempt made before the first success.
        /// </summary>
        private int _SuccessConnectCnt;    // этот счётчик используется только в GetConnect()
        // _need_read_hda_cmd_immediatelly_cnt предусматривает HistRead, Advise, а также завершающий прогон после, когда в массиве ничего нет
        public ulong _need_read_hda_cmd_immediatelly_cnt;// общий счётчик команд по всем типам HDA, которым нужно чтение с прибора без условий
        /// <summary>
        /// Recomputed by SortHDAItems as the number of pending Advise and HistoryRead commands
        /// collected. While it is zero, WorkLoop and Execute_HDA_ClientCommand skip all history
        /// work.
        /// </summary>
        public ulong _hda_cmd_cnt;          // общий счётчик команд по всем типам HDA (_need_read_immediatelly_cnt <= _hda_cmd_cnt)
        /// <summary>
        /// Assigned once at the end of SortHDAItems from a local count. CheckReady4Disconnect
        /// refuses to disconnect while this value is nonzero.
        /// </summary>
        public ulong _HDACommandsInUse;     // Число elements, в ожидании обработки по всем _cmd_array_hda[] (но только тех, у которых IsHDAMandatoryFinished=0)
        /// <summary>
        /// Counted only when SortItemAttributesByCommand runs with CheckSubscribePeriod above 0,
        /// which happens only for the current list. While it is zero, WorkLoop skips
        /// ReadSubscribeValues.
        /// </summary>
        public ulong _subscribed_da_cnt;
        /// <summary>
        /// Per-group lists of pending Advise and HistoryRead commands, rebuilt by SortHDAItems and
        /// walked by Execute_HDA_ClientCommand. The commands themselves stay owned by their items'
        /// _clienCmd lists.
        /// </summary>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[(int)ObtaTro.BIG_SOURCE_NAME.SIZE];
        /// <summary>
        /// These three flags start at 1 and are only read in WorkLoop, where a value above 0
        /// enables the matching processing stage.
        /// </summary>
        private int _DAProcessingEnabled = 1;
        private int _HDAProcessingEnabled = 1;
        private int _SubscribeProcessingEnabled = 1;

        #endregion

        #region Конструктор и деструктор объекта класса
        /// <summary>
        /// The base constructor runs first. The arrays are then filled so that every slot holds an
        /// object before any loop indexes it, and the protocol object is built last.
        /// </summary>
        public Generation8_Sk601_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            _SuccessConnectCnt = 0;
            // Becomes format argument 0 in every log line this class writes.
            _StrDeviceTypeName = "СПЕКОН СК-602 ДСП";
            
            // Every slot up to SIZE must be non-null, because the sort, DA, subscription and HDA
            // loops index all slots without checking for null.
            for (int i = 0; i < _ItemAttributesSK601Command_Current.Length; i++)
                _ItemAttributesSK601Command_Current[i] = new ItemAttributesSK601Command();
            for (int i = 0; i < _ItemAttributesSK601Command_Archive.Length; i++)
                _ItemAttributesSK601Command_Archive[i]   = new ItemAttributesSK601Command();
            for (int i = 0; i < _cmd_array_hda.Length; i++)
                _cmd_array_hda[i] = new ClientCommandArray();

            // Runs last because it wires buffers and the connection status, which come from the
            // base, into the new protocol object.
            InitSpeconDriver();
        }

        ~Generation8_Sk601_Device()
        {

        }

        #endregion

        #region Общие функции, переопределённые из базового класса

        /// <summary>
        /// Copies the current addressing into _io on every attempt, so a network address changed
        /// since construction takes effect here. It resets the change counters and then runs five
        /// device reads in a fixed order. The first read that returns 0 sets the connection value
        /// to 0 and the status to SKIP and makes the method return 0. Only a complete run reaches
        /// WORK and returns 1.
        /// </summary>
        public override int GetConnect()
		{
            // The cast to Byte keeps only the low 8 bits of the address in an unchecked context;
            // for example, 300 becomes 44.
            _io.m_NetNum = (Byte)_NetAddress;
            _io.m_ProtocolType = _ProtocolType;
            _io.m_ModbusType = _ModbusType;

            AddLogString(String.Format("Попытка связи с прибором...({0} №{1})",_StrDeviceTypeName, _NetAddress));

            // The zero DateTime is the sentinel that makes the first Execute_HDA_ClientCommand
            // call re-read the archive catalog without waiting for the 30 second pause.
            _LastReadArchInfoTime = new DateTime(0);

            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;
            _HDACommandsInUse = 0;
            _OnChangeCnt = 0;
            // Each Prev snapshot is set to MaxValue while its live counter is set to 0. The next
            // WorkLoop therefore sees a difference and regroups the current items, the archive
            // items and the HDA commands.
            _PrevOnChangeCnt = UInt32.MaxValue;
            _HDACommandChangeCnt = 0;
            _PrevHDACommandChangeCnt = UInt32.MaxValue;
            _ChildrenCnt = 0;
            _PrevChildrenCnt = UInt32.MaxValue;

            // Passes 1 while no connect has yet succeeded and 0 on every reconnect after that.
            _Sk601.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);
            
			// Reads run in this order: version, checksums, external devices, physical channels and
			// archive catalog. A failure stops the chain, so the later reads are not attempted.
			if(ReadVersionInfo() == 0)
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

            // The archive catalog read also stamps _LastReadArchInfoTime through the wrapper
            // method, which restarts the 30 second timer used by Execute_HDA_ClientCommand.
            if (ReadArchiveInfo_RAM(1) == 0)
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }

            // Runs only after all five reads have succeeded.
            _Sk601.CopyAllData();

            _connectionStatus.m_Value = 1;
            _Status = Status.WORK;
            // Signals the _deviceConnected event only on success, after the status has been set to
            // WORK.
            _deviceConnected.Set();
            _ConnectedTime = DateTime.Now;
            _SuccessConnectCnt++;

            AddLogString(String.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            
			return 1;
		}

        /// <summary>
        /// Does nothing outside WORK and returns 1 on every path. Failures show up only as a status
        /// change made inside the called methods, or as result codes placed on client commands.
        /// </summary>
        public override int WorkLoop()
        {
           
             if(_Status != Status.WORK)
				 return 1;

            // Сбор полных групп
            // ----------------- 

            // В этот момент в processMessage могут вызываться функции AddItemToDev(), Execute_DA_ClientCommand(), Execute_HDA_ClientCommand()
            // и установлены счётчики:
            ulong new_HDA_Cnt = _HDACommandChangeCnt;
            // The snapshots are taken before the comparisons below, and the Prev fields are later
            // set from these snapshots rather than from the live counters. A counter bumped by
            // another thread during regrouping therefore still differs on the next cycle.
            ulong on_change_cnt = _OnChangeCnt;
            ulong children_cnt = _ChildrenCnt;

           // Executes only if items changed
            if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
            {
                // Current items are regrouped when either the item-change counter or the child
                // counter has moved. Archive items are regrouped only when the child counter has
                // moved.
                lock (_attributesArrayAll_Current)
                {
                    // Passing 1 also recomputes _subscribed_da_cnt and the minimum polling
                    // interval of each bucket.
                    SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK601Command_Current, 1);
                }
            }
            if (_ChildrenCnt != _PrevChildrenCnt)
            {
                lock (_attributesArrayAll_Archive)
                {
                    // Passing 0 leaves the subscription counter and the intervals untouched,
                    // because archive items are not polled.
                    SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK601Command_Archive, 0);
                }
            }

            // Must run after the archive regrouping, because SortHDAItems reads the archive
            // buckets just rebuilt. It also runs when GetItemRequiredOperation has bumped
            // _HDACommandChangeCnt.
            if (new_HDA_Cnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
                SortHDAItems();

            _PrevOnChangeCnt = on_change_cnt;
            _PrevChildrenCnt = children_cnt;
            // After the snapshots are saved, each cycle runs in order: direct commands, then HDA
            // commands if archive items and HDA commands exist, then subscription reads if any
            // item is subscribed.
            _PrevHDACommandChangeCnt = new_HDA_Cnt;

            // Обработка DA-запросов
            // ---------------------

            if (_DAProcessingEnabled > 0)
                Execute_DA_ClientCommand();

            // Обработка HDA-запросов
            // ---------------------
            if (_HDAProcessingEnabled > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
                Execute_HDA_ClientCommand();

            // Время подписки 
            // --------------
            if (_SubscribeProcessingEnabled > 0 && _subscribed_da_cnt > 0)
                ReadSubscribeValues();

			return 1;
		}

        /// <summary>
        /// Connection items are answered first by GetOpcValueByItem4Connection. All other items are
        /// dispatched by source group, and any group not listed in the switch, including
        /// CONNECTION_PARAMS items that the connection check did not answer, yields null.
        /// </summary>
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            // A null item is rejected with a UserException before any attribute lookup takes
            // place.
            if (item == null)
                throw new UserException("Недопустимое значение параметра!", _Services);

            ItemAttributesSk601 iAttr = null;

            OpcValue value_for_check = GetOpcValueByItem4Connection(item);
            if (value_for_check != null)
                return value_for_check;

            // Casting a null reference gives null, so a missing attribute object is caught by the
            // check below; an attribute of another type throws InvalidCastException instead.
            iAttr = (ItemAttributesSk601)item._iAttr;

            if (iAttr == null)
                throw new UserException(String.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);

            // The source group was fixed by ParseItemAttributes when the item was created, so this
            // switch mirrors the prefixes handled there.
            switch (iAttr._bigSourceName)
            {
                case ObtaTro.BIG_SOURCE_NAME.DEVICE_INFO:
                   return GetOpcValueByItem4DeviceInfo(iAttr);

                   //переменные 6196 - new
                case ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    return GetOpcValueByItem4ManualManage(iAttr);
                case ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
                    return GetOpcValueByItem4PuskOstanovManage(iAttr);
                case ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS:
                    return GetOpcValueByItem4AbstractParams(iAttr);
                
                // переменные архива
                case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                // All four record kinds share one method, which serves only current records from
                // the cache and returns a placeholder for the archive kinds.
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
        #endregion

        #region Общие методы для работы спекона

        /// <summary>
        /// Builds the I/O parameter block that binds the shared receive and transmit buffers, the
        /// connection status and TransmitBuffer as the send callback, and then creates the protocol
        /// object over it. Only the constructor calls it in this class.
        /// </summary>
        public void InitSpeconDriver()
        {
            _io = new Globals.CModbusManager.TIOParameters();
            // Загрузка объекта драйвера обмена 
            _io.m_RxBinBuf = _inBuffer;
            _io.m_RxBinLen = _nBytesRead;
            _io.m_TxBinBuf = _outBuffer;
            _io.m_TxBinLen = _poketLength;
            _io.m_IsConnected = _connectionStatus;

            _io.m_NetNum = (Byte)_NetAddress;
            // The protocol starts as Modbus RTU; GetConnect later replaces it with the configured
            // _ProtocolType.
            _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
            _io.m_ModbusType = _ModbusType;
            _io.m_pService = _Services;
            // Outgoing frames are handed to this device's TransmitBuffer method rather than sent
            // by the protocol object itself.
            _io.m_pSendQueryTo = TransmitBuffer;

            // Replaces any previous protocol object together with all data it had cached.
            _Sk601 = new Jalvivia.CJalvivia(_io);
        }

        #endregion

        #region Работа с данными типа DEVICES_INFO

        //new
        public int ReadVersionInfo()
        {
            AddLogString(String.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            // Callers treat 0 as a failed exchange: GetConnect moves to SKIP and
            // ReReadDataGroupByType passes the 0 on.
            return _Sk601.ReadVersionInfo();
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk601 iAttr)
        {
            // Only the item type, the 0-based number and the Kind string identify the value inside
            // the cached data.
            return _Sk601.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        //new
        public int ReReadDataGroupByType(ObtaTro.BIG_SOURCE_NAME type)
        {
            // Only DEVICE_INFO and CURRENT_RECORD cause device traffic. The connection and control
            // groups return 1 without reading, so after a write to a control group the read-back
            // step in Execute_DA_ClientCommand reports success with no read. Unknown types are
            // logged and still return 1.
            int lResult = 1;

            switch (type)
            {
                case ObtaTro.BIG_SOURCE_NAME.CONNECTION_PARAMS:
                    lResult = 1;
                    break;
                case ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    lResult = 1;
                    break;
                case ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
                    lResult = 1;
                    break;
                case ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS:
                    lResult = 1;
                    break;
                case ObtaTro.BIG_SOURCE_NAME.DEVICE_INFO:
                    lResult = ReadVersionInfo();
                    break;
                case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                    lResult = ReadCurrentRecordClassicModbus();
                    break;
                   
                // The default branch only logs; lResult keeps its initial 1, so callers count this
                // as success.
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;
            }

            return lResult;
        }

        //***************************************//
        //****** ПЕРИОДИЧЕСКОЕ ЧТЕНИЕ *************//
        public int ReadSubscribeValues()
        {
            // For each bucket with a nonzero minimum interval and at least one item, a bucket
            // whose interval has elapsed since its last read is refreshed. For example, with an
            // interval of 5 s and a last read 7 s ago the bucket is read. Only CURRENT_RECORD
            // causes a device read; other due buckets just get a new timestamp. A failed read sets
            // SKIP and returns at once, leaving the remaining buckets for later.
            int i;

            if (_Status != Status.WORK)
                return 1;

            for (i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE; i++)
                if (_ItemAttributesSK601Command_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesSK601Command_Current[i]._AttributesArray.GetCount() > 0)
                {
                    TimeSpan time = DateTime.Now - _ItemAttributesSK601Command_Current[i]._LastTime;

                    if (time >= _ItemAttributesSK601Command_Current[i]._MinInterval)
                    {

                        int lResult = 1;
                        switch ((ObtaTro.BIG_SOURCE_NAME)i)
                        {
                            case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                                lResult = ReReadDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
                                break;

                            default:
                                break;
                        }

                        if (lResult != 0)
                        {
                            // The timestamp is taken after the read, so the interval counts from
                            // the completion of the previous read.
                            _ItemAttributesSK601Command_Current[i]._LastTime = DateTime.Now;
                        }
                        else
                        {
                            // Dropping to SKIP stops WorkLoop work until a later GetConnect
                            // succeeds.
                            _connectionStatus.m_Value = 0;
                            _Status = Status.SKIP;
                            return 1;
                        }
                    }
                }

            return 1;
        }

        /// <summary>
        /// Works through the current buckets one group at a time. It gathers the not-ready
        /// DirectWrite and DirectRead commands of each item while holding that item's command-list
        /// lock. Advise and HistoryRead are left for the HDA path, and any other command type
        /// throws. Writes are handled before reads, so a read in the same group and cycle follows
        /// the write-back. The method returns 1 even when the device fails; failures reach clients
        /// only through E_FAIL result codes.
        /// </summary>
        public int Execute_DA_ClientCommand()
        {
            int lResult = 1;
            int i, j;
            int val_to_write_ok_cnt = 0;
            int val_wrong_code = 0;
            if (_Status != Status.WORK)
                return 1;
            
            for (i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE; i++)
            {
                // Created fresh for each group, so one group's commands never get another group's
                // result.
                ClientCommandArray read_cmd_array = new ClientCommandArray();
                ClientCommandArray write_cmd_array = new ClientCommandArray();
                ItemAttributesSk601Array write_attr_array = new ItemAttributesSk601Array();
                for (j = 0; j < _ItemAttributesSK601Command_Current[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk601 iAttr = _ItemAttributesSK601Command_Current[i]._AttributesArray.GetAt(j);
                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (int cmd = 0; cmd < iAttr._DriverItem._clienCmd.GetCount(); cmd++)
                        {
                            ClientCommand now_cmd = iAttr._DriverItem._clienCmd.GetAt(cmd);
                            if (!now_cmd._is_ready)
                            {
                                switch (now_cmd._type)
                                {
                                    case ClientCommand.TType.Advise:
                                        break; 
                                    case ClientCommand.TType.HistoryRead:
                                        break; 
                                    case ClientCommand.TType.DirectWrite:
                                        write_cmd_array.Add(now_cmd);
                                        // The two write arrays stay index-aligned: entry n of
                                        // write_attr_array is the item that owns command n. They
                                        // must always be appended together.
                                        write_attr_array.Add(iAttr);
                                        break;
                                    
                                    case ClientCommand.TType.DirectRead:
                                        read_cmd_array.Add(now_cmd);
                                        break;
                                    default:
                                        throw new UserException(String.Format("Generation8_Sk601_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
                                }
                            }
                        }
                    }
                }

                // Each value is first staged and checked by the protocol object. +1 counts it for
                // the group write, -1 finishes the command with code 0 without writing, and 0
                // finishes it with E_FAIL. Any other return leaves the command unfinished for now.
                if (write_cmd_array.GetCount() > 0)
                {
                    val_to_write_ok_cnt = 0;
                    for (int cmd = 0; cmd < write_cmd_array.GetCount(); cmd++)
                    {
                        ClientCommand now_cmd = write_cmd_array.GetAt(cmd);
                        switch (PrepareAndControlWriteItem(write_attr_array.GetAt(cmd), now_cmd._writing_value))
                        {
                            case +1: // успешно
                                val_to_write_ok_cnt++;
                                break;
                            case -1: // пропустить - значение не записано
                                write_cmd_array.GetAt(cmd)._result_code = 0;
                                write_cmd_array.GetAt(cmd)._is_ready = true;
                                break;
                            case 0: // ошибка
                                write_cmd_array.GetAt(cmd)._result_code = (int)OPCError.E_FAIL;
                                write_cmd_array.GetAt(cmd)._is_ready = true;
                                break;
                            default:
                                break;
                        }
                    }
                    
                    // One device write covers every value staged for this group. It is skipped
                    // entirely when no value was staged, and commands left unfinished by an
                    // unexpected return code then stay pending.
                    if (val_to_write_ok_cnt > 0)
                    {
                        lResult = 1;
                        lResult = WriteDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
                        if (lResult > 0)
                        {
                            // After a successful write the group is re-read and then copied with
                            // CopyStructsByType. The copy runs whatever the re-read returns, while
                            // the result code follows the re-read.
                            lResult = ReReadDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
                            CopyStructsByType((ObtaTro.BIG_SOURCE_NAME)i);
                        }

                        // The result code is 0 when the last step returned above 0, and E_FAIL
                        // otherwise. For example, a write returning 1 followed by a re-read
                        // returning 0 gives E_FAIL.
                        val_wrong_code = lResult > 0 ? 0 : (int)OPCError.E_FAIL;
                        for (int cmd = 0; cmd < write_cmd_array.GetCount(); cmd++)
                        {
                            ClientCommand now_cmd = write_cmd_array.GetAt(cmd);
                            // Commands already finished as skipped or failed keep their own code
                            // and are not given the group result.
                            if (!now_cmd._is_ready)
                            {
                                write_cmd_array.GetAt(cmd)._result_code = val_wrong_code;
                                write_cmd_array.GetAt(cmd)._is_ready = true;
                            }
                        }
                    }
                }
                
                // One re-read of the group answers every direct read queued for it in this cycle,
                // and all of them receive the same result code.
                if (read_cmd_array.GetCount() > 0)
                {
                    int my_result_code;
                    lResult = 1;
                    lResult = ReReadDataGroupByType((ObtaTro.BIG_SOURCE_NAME)i);
                    my_result_code = lResult > 0 ? 0 : (int)OPCError.E_FAIL;
                    for (int cmd = 0; cmd < read_cmd_array.GetCount(); cmd++)
                    {
                        read_cmd_array.GetAt(cmd)._result_code = my_result_code;
                        read_cmd_array.GetAt(cmd)._is_ready = true;
                    }     
                }
              

            }

            return 1;
        }

        /// <summary>
        /// Checks and stages the value inside the protocol object, keyed by group, type and number.
        /// The +1, -1 and 0 results are read as described in Execute_DA_ClientCommand.
        /// </summary>
        public int PrepareAndControlWriteItem(ItemAttributesSk601 iAttr, Object write_value)
        {
            return _Sk601.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }


        /// <summary>
        /// Only the three control groups can be written. Any other group is logged and returns 0,
        /// which makes every staged command of that group finish with E_FAIL.
        /// </summary>
        public int WriteDataGroupByType(ObtaTro.BIG_SOURCE_NAME type)
        {
            int lResult = 0;

            switch (type)
            {
                
                case ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    lResult = WriteManualManage();
                    break;
                case ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
                    lResult = WritePuskOstanovManage();
                    break;
                case ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS:
                    lResult = WriteAbstractParams();
                    break;
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для записи!");
                    return 0;
            }

            return lResult;
        }

        /// <summary>
        /// Called after the post-write re-read, whatever the outcome of that re-read.
        /// </summary>
        public int CopyStructsByType(ObtaTro.BIG_SOURCE_NAME type)
        {
            return _Sk601.CopyStructsByType(type);
        }

        /// <summary>
        /// Получение атрибутов соответствующих тэгу.
        /// </summary>
        /// <param name="item">для отладки</param>
        /// <returns></returns>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            // Only items classed as ITEM are parsed. UNKNOWN, GROUP and any other kind throw
            // UserException, so an item either gets attributes or is not created.
            KindOfItem KindOfTag;

            if (item == null)
                throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);

            KindOfTag = GetKindOfItem(item._options);

            if (KindOfTag == KindOfItem.UNKNOWN)
                throw new UserException(String.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);

            if (KindOfTag == KindOfItem.GROUP)
                throw new UserException(String.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);

            if (KindOfTag == KindOfItem.ITEM)
                return ParseItemAttributes(item);

            throw new UserException(String.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
        }

        /// <summary>
        /// Turns a Kind string into attributes. The four connection names are fixed; anything else
        /// must begin with DriverItem___ or Group___ and continue with an AllVariables subtree. For
        /// example, DriverItem___AllVariables.Record.Current.AnalogParams.3 gives Bounds,
        /// CURRENT_RECORD, item type 1 and number 2. The result always lands in exactly one of the
        /// two lists.
        /// </summary>
        public ItemAttributesSk601 ParseItemAttributes(DriverItem item)
        {
            string str = item._options.Kind;
            ItemAttributesSk601 iAttr = new ItemAttributesSk601(item);
            // The subscription period starts at zero, and the sub-parsers replace it only when the
            // item carries an Interval property.
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

            IProperty prop;

            switch (str)
            {
                case "Connection":
                    // The address read here is copied into _io by the next GetConnect.
                    prop = item._options.Properties.Find("NetAddress");
                    if (prop == null)
                        new UserException(String.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
                    else
                        _NetAddress = (int)prop.Value;

                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 0;
                    break;
                case "ModemConnected":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 1;
                    break; // 2 - если связь установлена через модем
                case "Ready4Disconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 1;
                    break;
                case "CanDisconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 3;
                    break;
                default: // Проверка существования переменной в сервере: не имеет смысла, т.к. заранее известен верный вариант iTagIdentification == OPC.IAttr.AD_ATTR   

                    if (str.StartsWith("DriverItem___"))
                        str = str.Replace("DriverItem___", "");
                    else if (str.StartsWith("Group___"))
                        str = str.Replace("Group___", "");
                    else
                        throw new UserException(String.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);

                    // Each subtree hands the remaining suffix to its own parser. The non-record
                    // subtrees are always Bounds and therefore end up in the current list.
                    if (str.StartsWith("AllVariables.DeviceInfo."))
                    {
                        str = str.Replace("AllVariables.DeviceInfo.", "");
                        ParseDeviceInfo(item, iAttr, str, SpeconDevice.ARCHIVE_TYPE.Bounds);
                    }
                    //переменные 6196 - new
                    else if (str.StartsWith("AllVariables.ManualManage."))
                    {
                        str = str.Replace("AllVariables.ManualManage.", "");
                        ParseManualManage(item, iAttr, str, SpeconDevice.ARCHIVE_TYPE.Bounds);
                    }
                    else if (str.StartsWith("AllVariables.PuskOstanovManage."))
                    {
                        str = str.Replace("AllVariables.PuskOstanovManage.", "");
                        ParsePuskOstanovManage(item, iAttr, str, SpeconDevice.ARCHIVE_TYPE.Bounds);
                    }
                    else if (str.StartsWith("AllVariables.AbstractParams."))
                    {
                        str = str.Replace("AllVariables.AbstractParams.", "");
                        ParseAbstractParams(item, iAttr, str, SpeconDevice.ARCHIVE_TYPE.Bounds);
                    }
                    // Архивные переменные
                    else if (str.StartsWith("AllVariables.Record."))
                    {
                        // SIZE stays as the record type only when no known prefix matches, and
                        // that case throws before the switch below.
                        SpeconDevice.ARCHIVE_TYPE ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;

                        ObtaTro.BIG_SOURCE_NAME RecType = ObtaTro.BIG_SOURCE_NAME.SIZE;

                        str = str.Replace("AllVariables.Record.", "");

                       // Current is the only record kind stored as Bounds; all the archive kinds
                       // are Chrono.
                       if (str.StartsWith("Current."))
                        {
                            ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                            RecType = ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD;
                            str = str.Replace("Current.", "");
                        }             
                        else if (str.StartsWith("ArchiveCurrent."))
                        {
                            ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                            RecType = ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD;
                            str = str.Replace("ArchiveCurrent.", "");
                        }    

                        else if (str.StartsWith("ArchiveRegister."))
                        {
                            ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                            RecType = ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD;
                            str = str.Replace("ArchiveRegister.", "");
                        }
                        else if (str.StartsWith("ArchiveChangeBD."))
                        {
                            ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                            RecType = ObtaTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
                            str = str.Replace("ArchiveChangeBD.", "");
                        }
                        else if (str.StartsWith("ArchiveAdminEvent."))
                        {
                            ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                            RecType = ObtaTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
                            str = str.Replace("ArchiveAdminEvent.", "");
                        }
                        else if (str.StartsWith("ArchiveNs."))
                        {
                            ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                            RecType = ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD;
                            str = str.Replace("ArchiveNs.", "");

                            // The segment before the first dot is the 1-based archive file number,
                            // and it is stored 0-based. For example, ArchiveNs.2.Chrono.1 gives
                            // file 1 and leaves Chrono.1. A non-numeric segment makes Int32.Parse
                            // throw FormatException.
                            int idx = str.IndexOf(".");

                            if (idx == -1)
                                throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

                            string FileNumber = str.Substring(0, idx);
                            str = str.Remove(0, idx + 1);

                            iAttr._ArchNsFileNum = Int32.Parse(FileNumber) - 1;
                        }
                       
                        else
                            throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);

                        // Change-database and admin-event records accept only the Text suffix; the
                        // other four kinds go through the general record parser.
                        switch (RecType)
                        {
                            case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                            case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                            case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                            case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                                ParseRecord(item, iAttr, str, ArchType, RecType);
                                break;
                            case ObtaTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                                ParseChangeBdRecord(item, iAttr, str, ArchType, RecType);
                                break;
                            case ObtaTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                                ParseAdminEventRecord(item, iAttr, str, ArchType, RecType);
                                break;
                            default:
                                throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
                        }
                    }
                    else
                        throw new UserException(String.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
                    break;
            }

            // Chrono items are reached only through the HDA path; every other item is read
            // directly and can be subscribed.
            if (iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
                _attributesArrayAll_Archive.Add(iAttr);
            else
                _attributesArrayAll_Current.Add(iAttr);

            // The total is recounted from both lists after each add rather than incremented.
            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();
            return iAttr;
        }

        /// <summary>
        /// Метод проверяет возможность чтения значения тэга с прибора.
        /// </summary>
        /// <param name="item">Элемент устройства</param>
        /// <returns>0 - нельзя прочитать значение, 1 - можно</returns>
        public override int Read(DriverItem item)
        {
            // Only Bounds items are reported as readable; Chrono archive items return 0 because
            // their data comes through history requests.
            ItemAttributesSk601 iAttr = (ItemAttributesSk601)item._iAttr;

            if (iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
                return 0;

            return 1;
        }

        /// <summary>
        /// Метод проверяет возможность записи значения тэга на прибор.
        /// </summary>
        /// <param name="item">Элемент устройства</param>
        /// <returns>0 - нельзя записать значение, 1 - можно</returns>
        public int Write(DriverItem item, Object value)
        {
            // The answer depends only on the item's _WriteEnable flag.
            ItemAttributesSk601 iAttr = (ItemAttributesSk601)item._iAttr;

            if (iAttr._WriteEnable == false)
                return 0;

            return 1;
        }

        //новый
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk601 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            // Все переменные, читаемые здесь - постоянные
            iAttr._ArchType = archType;
            // Every name maps to number 0 and an item type from 0 to 5.
            iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.DEVICE_INFO;

            // A present Interval property makes the item a subscribed one, counted in the next
            // regrouping of the current list.
            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

            iAttr._ItemNumber = 0;

            // An unknown name does not throw; it falls back to type 0, the same as DeviceType.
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
        }

        /// <summary>
        /// Empties every bucket and then puts each item into the bucket of its source group. With
        /// CheckSubscribePeriod above 0 it also counts the items that have a nonzero period and
        /// keeps each bucket's smallest nonzero period, treating zero as unset. For example,
        /// periods of 10 s, 2 s and 0 in one bucket give a count of 2 and a minimum of 2 s.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk601Array arrayAll, ItemAttributesSK601Command[] ItemAttributesSK601Command, int CheckSubscribePeriod)
        {
            int i;
            int count = (int)ObtaTro.BIG_SOURCE_NAME.SIZE;

            for (i = 0; i < count; i++)
                ItemAttributesSK601Command[i].Clear();

            if (CheckSubscribePeriod > 0)
                _subscribed_da_cnt = 0;

            for (i = 0; i < arrayAll.GetCount(); i++)
            {
                ItemAttributesSk601 iAttr = arrayAll.GetAt(i);
                // Items left with SIZE as their group are not placed in any bucket, so they take
                // part in no direct, subscription or history processing.
                if (iAttr._bigSourceName != ObtaTro.BIG_SOURCE_NAME.SIZE)
                {
                    ItemAttributesSK601Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);
                    if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                    {
                        _subscribed_da_cnt++;
                        if (ItemAttributesSK601Command[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero || iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK601Command[(int)iAttr._bigSourceName]._MinInterval)
                            ItemAttributesSK601Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
                    }
                }
            }
        }
        /// <summary>
        /// At least one communication settings entry is required, and only the first entry is
        /// examined. For a modem connection type, the three control items must all exist among the
        /// current items, matched by exact Kind. vars2 holds the message text for the same index of
        /// vars1.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            // Проверка правил соединения, реализация интерфейса 'IConnection'
            if (_DevCommSettings.Count < 1)
                throw new UserException(String.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);

            DeviceCommSettings settings;
            settings = (DeviceCommSettings)(_DevCommSettings[0]);

            if (settings._ConnectType == "Модемное")
            {
                string[] vars1 = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] vars2 = { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };
                for (int i = 0; i < 3; i++)
                {
                    bool lFound = false;

                    for (int j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
                        if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == vars1[i])
                        {
                            lFound = true;
                            break;
                        }

                    if (!lFound)
                        throw new UserException(String.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", vars2[i]), _Services);
                }
            }
        
        }

        //новый
        public int ReadCurrentRecordClassicModbus()
        {
            // Callers treat a 0 return as failure; for example, ReadSubscribeValues then drops the
            // device to SKIP.
            AddLogString(String.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk601.ReadCurrentRecordClassicModbus();
        }

        //новый 
        public void ParseRecord(DriverItem item, ItemAttributesSk601 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, ObtaTro.BIG_SOURCE_NAME RecType)
        {
            
            // Sets the group and archive type first; the suffix parsing below only fills in the
            // item type and number.
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;

            // The current record is marked as not archived and the three archive kinds as
            // archived. Other groups are not passed in here.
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
            };

            // The Interval property is read for every record kind, but only current items take
            // part in subscription counting.
            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

            // Numbers in the names are 1-based and are stored 0-based; for example, Chrono.1 gives
            // number 0. A non-numeric suffix makes Int32.Parse throw.
            if (kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");
                iAttr._ItemType = 0;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else if (kind.StartsWith("AnalogParams."))
            {
                kind = kind.Replace("AnalogParams.", "");
                iAttr._ItemType = 1;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            
            else if (kind.StartsWith("AvarPredSit."))
            {
                kind = kind.Replace("AvarPredSit.", "");

                iAttr._ItemType = 2;
                iAttr._ItemNumber = 0;

                // The BitArray_ prefix is optional; both AvarPredSit.5 and AvarPredSit.BitArray_5
                // give number 4.
                if (kind.StartsWith("BitArray_"))
                    kind = kind.Replace("BitArray_", "");

                iAttr._ItemNumber += Int32.Parse(kind) - 1;
            }
           
            else if (kind.StartsWith("SysSost."))
            {
                kind = kind.Replace("SysSost.", "");

                iAttr._ItemType = 3;
                // Only String and Number are recognised; any other name leaves _ItemNumber
                // unchanged.
                switch (kind)
                {
                    case "String":
                        iAttr._ItemNumber = 0;
                        break;
                    case "Number":
                        iAttr._ItemNumber = 1;
                        break;
                }
            }
            else if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
            {
                // The suffix has the form file.bit, with both parts 1-based. They are folded into
                // one flat 0-based index of file times m_MaxInOutItemsCnt plus bit; for example,
                // SostInputs.2.BitArray_3 gives one times m_MaxInOutItemsCnt plus 2.
                int idx = -1;
                int InFileNum = 0, BitNum = 0;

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
                    throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

                string InFileNumber = kind.Substring(0, idx);
                string InBitNumber = kind.Substring(idx + 1);

                if (InBitNumber.StartsWith("BitArray_"))
                    InBitNumber = InBitNumber.Replace("BitArray_", "");

                InFileNum = Int32.Parse(InFileNumber) - 1;
                BitNum = Int32.Parse(InBitNumber) - 1;
                iAttr._ItemNumber = InFileNum * Jalvivia.CJalvivia.m_MaxInOutItemsCnt + BitNum;

            }

            else if (kind.StartsWith("Common."))
            {
                kind = kind.Replace("Common.", "");
                iAttr._ItemType = 6; // Общие переменные
                // An unrecognised Common name keeps the item type of 6 but leaves _ItemNumber
                // unchanged.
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

            else if (kind.StartsWith("SostReg."))
            {
                kind = kind.Replace("SostReg.", "");
                iAttr._ItemType = 12; // Переменные состояния регуляторов
                iAttr._ItemNumber = Int32.Parse(kind) - 1; 
            }
           
            else if (kind.StartsWith("Fun."))
            {
                kind = kind.Replace("Fun.", "");
                iAttr._ItemType = 7; // Технологические функции СДТУ
                iAttr._ItemNumber = Int32.Parse(kind) - 1; // Номер переменной нумеруется с нуля
            }
           
            else if (kind.StartsWith("Noria."))
            {
                kind = kind.Replace("Noria.", "");
                iAttr._ItemType = 8; // Нории
                iAttr._ItemNumber = Int32.Parse(kind) - 1; // Номер переменной нумеруется с нуля
            }
            else if (kind.StartsWith("Transport."))
            {
                kind = kind.Replace("Transport.", "");
                iAttr._ItemType = 9; // Транспортеры
                iAttr._ItemNumber = Int32.Parse(kind) - 1; // Номер переменной нумеруется с нуля
            }
            else if (kind.StartsWith("Valve."))
            {
                kind = kind.Replace("Valve.", "");
                iAttr._ItemType = 10; // Задвижки
                iAttr._ItemNumber = Int32.Parse(kind) - 1; // Номер переменной нумеруется с нуля
            }
            else if (kind.StartsWith("Clapper."))
            {
                kind = kind.Replace("Clapper.", "");
                iAttr._ItemType = 11; // Заслонки
                iAttr._ItemNumber = Int32.Parse(kind) - 1; // Номер переменной нумеруется с нуля
            }
            else
                throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        //новый
        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk601 iAttr)
        {
            // Current records are read from the cached data. The archive kinds return a
            // placeholder string marked Good plus LastUsableValue at the current time, because
            // their real values come only through history requests.
            switch (iAttr._bigSourceName)
            {
                case ObtaTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                    return _Sk601.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD: // Это и есть "PassiveValue". "USE_OPC_HDA_SERVER" передаётся в ret_val.m_Value
                    return new OpcValue("Use OPC HDA server", OpcQuality.Good | OpcQuality.Uncertain_LastUsableValue, DateTime.Now);
                default:
                    return new OpcValue(0, OpcQuality.Bad, DateTime.Now);
            }
        }

        //новый
        public int ReadCheckSumms_RAM()
        {
            // The checksum read is the second step of GetConnect, and a 0 result ends the connect
            // attempt there.
            AddLogString(String.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk601.ReadCheckSumms_RAM();
        }

        public int ReadExtDevices_FLASH()
        {
            AddLogString(String.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            // The external-device list read is the third step of GetConnect; a 0 result ends the
            // connect attempt.
            return _Sk601.ReadExtDevices_FLASH();
        }

        public int ReadPhysMeans_FLASH()
        {
            AddLogString(String.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            // The physical channel read is the fourth step of GetConnect and the last one before
            // the archive catalog.
            return _Sk601.ReadPhysMeans_FLASH();
        }

        //******  ЧТЕНИЕ СООБЩЕНИЙ    ******//
        public int Execute_HDA_ClientCommand()
        {
            // Works only after the archive catalog has been re-read. That happens when some
            // command needs an immediate read, when the catalog was never read, or when the last
            // read was more than 30 s ago; otherwise the call returns 1 and does nothing this
            // cycle. For example, with nothing urgent and a last read 25 s ago nothing happens,
            // while at 31 s the catalog is read. A failed catalog read sets SKIP and returns 0.
            if (_Status != Status.WORK)
                return 1;

            if (_hda_cmd_cnt == 0) // должно быть равно нулю одновременно с _attributesArrayAll_Archive.GetCount()
                return 1;

            int i, j;

            if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime(0) || (_need_read_hda_cmd_immediatelly_cnt == 0 && DateTime.Now - _LastReadArchInfoTime > new TimeSpan(0, 0, 30)))  // 30 сек
            {
                if (ReadArchiveInfo_RAM(1 /*CopyCurrentInfoToPrevInfo*/) == 0) // Проверка на непрерывность; позиционирование для 'UpdateHDAItems'; позиционирование в ExecHda -> ReadRecords
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
            }
            else
                return 1;


            // The result starts as no-read, so the archive read below runs only if at least one
            // command asked for it.
            SpeconDevice.THDAParams HDAParamsResult = new SpeconDevice.THDAParams();
            HDAParamsResult.m_IsMustRead = 0;
            HDAParamsResult.m_IsMustUpdate = 0;
            HDAParamsResult.m_ArchType = 0;
            HDAParamsResult.m_FileNo = 0;
            HDAParamsResult.m_RecNo = 0;

            for (i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE; i++)
            {
                // For every pending command the method decides the next step, delivers any values
                // already gathered, and remembers the first command that wants new records.
                for (j = 0; j < _cmd_array_hda[i].GetCount(); j++)
                {
                    ClientCommand item_clientCmd = _cmd_array_hda[i].GetAt(j);
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (item_clientCmd)
                    {
                    SpeconDevice.THDAParams THDA_Params = GetItemRequiredOperation(item_clientCmd); // m_IsMustRead, m_IsMustUpdate, m_pOPCValues, m_ArchType, m_FileNo, m_RecNo, m_ItemNumber, m_pKind, m_IsHDAMandatoryFinished=1 etc.

                    // Values are delivered before this cycle's archive read, so records fetched
                    // below reach clients only on a later cycle.
                    if (THDA_Params.m_IsMustUpdate != 0)
                        UpdateHDAItemClientCmdValue(item_clientCmd, THDA_Params);

                    // Only the first read request is kept, so each call reads the archive for at
                    // most one command.
                    if (THDA_Params.m_IsMustRead != 0 && HDAParamsResult.m_IsMustRead == 0)
                        HDAParamsResult = THDA_Params;    // Результирующий елемент с атрибутами, по которым БУДЕТ вычитываться архив
                    }
                }
            }

            if (HDAParamsResult.m_IsMustRead != 0)
            {
                // A failed record read returns 0 but, unlike a failed catalog read, leaves the
                // status unchanged.
                int lResult = ReadArchiveRecordClassicModbus(HDAParamsResult);// Вычитывается HDAParamResult.m_RecNumber записей начиная с HDAParamResult.m_RecStart

                if (lResult < 1)
                    return 0;
            }

            return 1;
        }

        /// <summary>
        /// Fills a parameter block from the command and its item. Groups other than the five
        /// archive kinds return with both flags 0. The protocol object decides what is needed, and
        /// the command's HDA state is then written back from the block. When the advising flag
        /// changes, the HDA change counter is bumped so WorkLoop regroups the commands and
        /// recomputes the HDA counters.
        /// </summary>
        private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            Byte old_IsAdvisingNow = 0;
            SpeconDevice.THDAParams HDAParams = new SpeconDevice.THDAParams();

            HDAParams.m_IsMustRead = 0;
            HDAParams.m_IsMustUpdate = 0;
            // A new list for each call. The protocol object fills it with values, and
            // UpdateHDAItemClientCmdValue empties it.
            HDAParams.m_pOPCValues = new System.Collections.ArrayList();

            ItemAttributesSk601 iAttr = (ItemAttributesSk601)cmd._iAttr;
            HDAParams.m_StartTime = cmd._startTime;
            HDAParams.m_EndTime = cmd._endTime;
            
            HDAParams.m_ArchType = (UInt16)iAttr._bigSourceName;
            HDAParams.m_FileNo = 0;
            HDAParams.m_RecNo = 0;
            
            HDAParams.m_iType = iAttr._ItemType;
            HDAParams.m_ItemNumber = iAttr._ItemNumber;
            HDAParams.m_pKind = iAttr._DriverItem._options.Kind;

            HDAParams.m_IsAdvise = (Byte)(cmd._type == ClientCommand.TType.Advise ? 1 : 0);
            HDAParams.m_IsHDAMandatoryFinished = (Byte)(cmd._IsHDAMandatoryFinished);
            HDAParams.m_IsAdvisingNow = (Byte)(cmd._IsAdvisingNow);
            HDAParams.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            HDAParams.m_LastHDATime = cmd._LastHDATime;

            switch (iAttr._bigSourceName)
            {
                case ObtaTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case ObtaTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                case ObtaTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                case ObtaTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    HDAParams.m_FileNo = 0; // Главный циклический буфер
                    break;
                case ObtaTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    // The 0-based file number stored by ParseItemAttributes is passed on as
                    // UInt16.
                    HDAParams.m_FileNo = (UInt16)iAttr._ArchNsFileNum;
                    break;
                default:
                    HDAParams.m_IsMustRead = 0;
                    HDAParams.m_IsMustUpdate = 0;
                    return HDAParams;
            }

            // Kept so that a change made by the protocol object can be detected after the call.
            old_IsAdvisingNow = HDAParams.m_IsAdvisingNow;
                                                    // На выходе: IsMustUpdate IsMustRead IsAdvisingNow IndexOfRec IsHDAMandatoryFinished 
            _Sk601.GetItemRequiredOperation(HDAParams);

            // The parameter block is recreated on each call, so progress survives between cycles
            // only through these fields on the command.
            cmd._IsHDAMandatoryFinished = HDAParams.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = HDAParams.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = HDAParams.m_LastHDAIdxOfRec;
            cmd._LastHDATime = HDAParams.m_LastHDATime;

            if (old_IsAdvisingNow != HDAParams.m_IsAdvisingNow)
                _HDACommandChangeCnt++;

            return HDAParams;
        }

        /// <summary>
        /// Appends a new OpcValue for each gathered value to the command's result list and then
        /// empties the source list. The command is marked ready when this batch holds values, or
        /// when it is empty and the previous count was -1. For example, a batch of 3 marks it ready
        /// and stores 3, while a following empty batch stores 0 without marking it ready. Nothing
        /// here clears the ready flag.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
        {
            int lPrevLastUpdateValCnt = hda_params.m_pOPCValues.Count;

            for (int i = 0; i < hda_params.m_pOPCValues.Count; i++)
            {
                OpcValue v = (OpcValue)hda_params.m_pOPCValues[i];
                cmd._OPC_HDA_Values.Add(new OpcValue(v.Value, v.Quality, v.Time));
            }

            hda_params.m_pOPCValues.Clear();

            // Set _is_ready for read
            if (lPrevLastUpdateValCnt > 0 ||
                (lPrevLastUpdateValCnt == 0 && cmd._LastUpdateValCnt == -1)) // i.e.  lPrevLastUpdateValCnt==0 && cmd._LastUpdateValCnt==0 isn't ready
                cmd._is_ready = true;

            cmd._LastUpdateValCnt = lPrevLastUpdateValCnt;
        }

        //new
        public int ReadArchiveInfo_RAM(Int32 CopyCurrentInfoToPrevInfo)
        {
            AddLogString(String.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            // The timestamp is set whether the read succeeds or not, so the 30 second pause also
            // counts from a failed read.
            int res = _Sk601.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
            _LastReadArchInfoTime = DateTime.Now;
            return res;
        }

        //новый
        public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
        {
            // Logs the archive type, file and record number held in the block before the read.
            AddLogString(String.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
            return _Sk601.ReadArchiveRecordClassicModbus(hda_params);
        }


        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk601 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, ObtaTro.BIG_SOURCE_NAME RecType)
        {
            // Все переменные, читаемые здесь - архивные
            iAttr._ArchType = archType;
            // Only the exact suffix Text is accepted, as item type 0 and number 0; any other
            // suffix throws.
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
                throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk601 iAttr)
        {
            // Text items get the same placeholder as archive records, because their content is
            // delivered only through history requests; any other type is reported as Bad 0.
            ObtaTro.CHANGE_BD_RECORD type = (ObtaTro.CHANGE_BD_RECORD)iAttr._ItemType;
            if (type == ObtaTro.CHANGE_BD_RECORD.TEXT)
            {
                return new OpcValue("Use OPC HDA server", OpcQuality.Good | OpcQuality.Uncertain_LastUsableValue, DateTime.Now);
            }
            else
                return new OpcValue(0, OpcQuality.Bad, DateTime.Now);
        }

        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk601 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, ObtaTro.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            // Parsed in the same way as change-database records: only the exact suffix Text is
            // accepted, and anything else throws.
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
                throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk601 iAttr)
        {
            // Follows the same placeholder-or-Bad rule as change-database records.
            ObtaTro.ADMIN_RECORD type = (ObtaTro.ADMIN_RECORD)iAttr._ItemType;
            if (type == ObtaTro.ADMIN_RECORD.TEXT)
            {
                return new OpcValue("Use OPC HDA server", OpcQuality.Good | OpcQuality.Uncertain_LastUsableValue, DateTime.Now);
            }
            else
                return new OpcValue(0, OpcQuality.Bad, DateTime.Now);
        }

        /// <summary>
        /// Rebuilds the per-group lists of pending Advise and HistoryRead commands from the archive
        /// buckets and recounts from zero. For example, an unfinished Advise, a finished
        /// HistoryRead and a finished Advise that is still advising give 3 commands, 2 needing
        /// immediate reads and 1 in use.
        /// </summary>
        public void SortHDAItems()
        {
            int i, j;
            ClientCommand item_clientCmd;
            ItemAttributesSk601 iAttr;
            ulong HDACommandsInUseLocal = 0;

            // The total and the immediate count are zeroed here and incremented during the scan,
            // while the in-use count is built in a local and assigned once at the end.
            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;


            for (i = 0; i < (int)ObtaTro.BIG_SOURCE_NAME.SIZE; i++)
            {
                _cmd_array_hda[i].Clear();
                for (j = 0; j < _ItemAttributesSK601Command_Archive[i]._AttributesArray.GetCount(); j++)
                {
                    iAttr = _ItemAttributesSK601Command_Archive[i]._AttributesArray.GetAt(j);
                    // Holds the same per-item lock that Execute_DA_ClientCommand uses while
                    // scanning that item's commands.
                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (int cmd = 0; cmd < iAttr._DriverItem._clienCmd.GetCount(); cmd++)
                        {
                            item_clientCmd = iAttr._DriverItem._clienCmd.GetAt(cmd);

                            if (!item_clientCmd._is_ready)
                            {
                                switch (item_clientCmd._type)
                                {
                                    // Direct reads and writes of archive items are not collected
                                    // here, and any other command type throws.
                                    case ClientCommand.TType.DirectWrite:
                                    case ClientCommand.TType.DirectRead:
                                        break;
                                    case ClientCommand.TType.Advise:
                                    case ClientCommand.TType.HistoryRead:

                                        if (item_clientCmd._IsHDAMandatoryFinished == 0 || item_clientCmd._IsAdvisingNow == 1)// Для корректного определения запросов из HistoryRead с завершившейся операцией чтением архивов
                                            _need_read_hda_cmd_immediatelly_cnt++;

                                        //HistRead добавится в это условие, когда завершится IsHDAMandatoryFinished
                                        if (item_clientCmd._IsHDAMandatoryFinished == 0)
                                            HDACommandsInUseLocal++;

                                        _cmd_array_hda[i].Add(item_clientCmd);
                                        _hda_cmd_cnt++;
                                        break;

                                    default:
                                        throw new UserException(String.Format("Generation8_Sk601_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
                                }
                            }
                        }
                    }
                }
            }
            _HDACommandsInUse = HDACommandsInUseLocal;
        }

        public override int CheckReady4Disconnect()
        {
            // Disconnecting is refused while any history command counted at the last SortHDAItems
            // had not finished its mandatory read.
            if (_HDACommandsInUse != 0)
                return 0;

            return 1;
        }

        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i;
            // Removes at most one attribute, the first whose item is the given element, searching
            // the current list before the archive list. Setting i to -1 marks a hit and skips the
            // archive search; with no hit, i ends at the list count, which is at least 0, so an
            // empty current list still leads to the archive search. The buckets change only when
            // SortItemAttributesByCommand runs again.
            for (i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk601 iAttr = _attributesArrayAll_Current.GetAt(i);
                if (iAttr._DriverItem == element)
                {
                    _attributesArrayAll_Current.Remove(iAttr);
                    i = -1;
                    break;
                }
            }

            if (i >= 0)
                for (i = 0; i < _attributesArrayAll_Archive.GetCount(); i++)
                {
                    ItemAttributesSk601 iAttr = _attributesArrayAll_Archive.GetAt(i);
                    if (iAttr._DriverItem == element)
                    {
                        _attributesArrayAll_Archive.Remove(iAttr);
                        i = -1;
                        break;
                    }
                }
        }

        //переменные 6196 - new
        public void ParseManualManage(DriverItem item, ItemAttributesSk601 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            // Все переменные, читаемые здесь - постоянные
            iAttr._ArchType = archType;
            // Every name maps to number 0; an unknown name falls back to type 0, the same as
            // MechType.
            iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.MANUAL_MANAGE;

            // Items given an Interval property are counted as subscribed, but ReadSubscribeValues
            // re-reads only current records, so for this group it only advances the timestamp.
            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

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

        public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk601 iAttr)
        {
            // Served from the manual-management data cached in the protocol object.
            return _Sk601.GetOpcValueByItem4ManualManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        //new
        public int WriteManualManage()
        {
            // Sends the values staged by earlier PrepareAndControlWriteItem calls and is reached
            // only through WriteDataGroupByType.
            return _Sk601.WriteManualManage();
        }

        //переменные 6196 - new
        public void ParsePuskOstanovManage(DriverItem item, ItemAttributesSk601 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            // Все переменные, читаемые здесь - постоянные
            iAttr._ArchType = archType;
            // An unknown name falls back to type 2, the same as Result, unlike the other control
            // parsers, which fall back to 0.
            iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.PUSK_STOP_MANAGE;

            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

            iAttr._ItemNumber = 0;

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
        }

        public OpcValue GetOpcValueByItem4PuskOstanovManage(ItemAttributesSk601 iAttr)
        {
            // Served from the start-stop data cached in the protocol object.
            return _Sk601.GetOpcValueByItem4PuskOstanovManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        //new
        public int WritePuskOstanovManage()
        {
            // Reached only through WriteDataGroupByType, after at least one value of the group was
            // staged.
            return _Sk601.WritePuskOstanovManage();
        }

        //new
        #region Абстрактные параметры СДТУ

        //переменные 6196 - new
        public void ParseAbstractParams(DriverItem item, ItemAttributesSk601 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            // Все переменные, читаемые здесь - постоянные
            iAttr._ArchType = archType;
            // Every name maps to number 0; an unknown name falls back to type 0, the same as
            // ParNo.
            iAttr._bigSourceName = ObtaTro.BIG_SOURCE_NAME.ABSTRACT_PARAMS;

            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

            iAttr._ItemNumber = 0;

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
        }

        public OpcValue GetOpcValueByItem4AbstractParams(ItemAttributesSk601 iAttr)
        {
            // Served from the abstract-parameter data cached in the protocol object.
            return _Sk601.GetOpcValueByItem4AbstractParams(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        //new
        public int WriteAbstractParams()
        {
            // Logs the parameter number, value and extended value held in m_pAbstractParams at the
            // moment the write is made.
            AddLogString(String.Format("Запись параметра №{0}, значение {1}, доп. значение {2}...({3} №{4})",
                _Sk601.m_pAbstractParams.m_ParNo, _Sk601.m_pAbstractParams.m_Value, _Sk601.m_pAbstractParams.m_ExtValue, _StrDeviceTypeName, _NetAddress));
            return _Sk601.WriteAbstractParams();
        }
        #endregion абстрактные параметры
        #endregion

       }
}
