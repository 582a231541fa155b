/*
 * Polls one field controller over a Modbus-style transport for an OPC driver, and serves its data
 * as OPC items. The constructor builds nine per-source command slots and the transport parameters.
 * GetConnect then runs a fixed chain of device reads and switches to WORK only if every read
 * succeeds. Each WorkLoop pass re-sorts item attributes when the shared change counters differ
 * from their saved snapshots, then runs direct read and write commands, archive (HDA) commands and
 * timed subscription reads, in that order. Items are parsed from their Kind path into a source, an
 * item type and a zero-based item number, and filed into a current list or an archive list. Values
 * come from the _Sk124 object's stored data; archive sources return a placeholder that points the
 * client to HDA.
 */
using System;
using Torleria.OPC.Generation8.Common;
using Torleria.OPC.Generation8.Specon;
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using InSAT.WinApi;


namespace Torleria.OPC.Generation8.Specon.Sk124
{
    /// <summary>
    /// Device subclass that adds this controller's item parsing, connect sequence, polling loop and
    /// archive handling to the shared device base, and delegates every exchange and decoding to
    /// _Sk124.
    /// </summary>
    internal class Generation8_Sk124_Device : Generation8_Specon_Device
    {
        

        //=========================================================================================

        const int RESULT_E_FAIL = (int)OPCError.E_FAIL;

        /// <summary>
        /// Protocol object built in InitSpeconDriver over _io. It performs the exchanges and keeps
        /// the decoded device data that every GetOpcValueByItem4* method reads from.
        /// </summary>
        public MelleTro.CMelleTro _Sk124;
        /// <summary>
        /// Number of completed GetConnect runs. While it is zero, ClearData receives 1; on every
        /// later reconnect it receives 0.
        /// </summary>
        int _SuccessConnectCnt;

        /// <summary>
        /// Every parsed item whose archive type is not Chrono. It is locked while WorkLoop sorts it
        /// into the current slots.
        /// </summary>
        public ItemAttributesSk124Array _attributesArrayAll_Current = new ItemAttributesSk124Array();
        /// <summary>
        /// Nine slots, one per numeric value of BIG_SOURCE_NAME below SIZE. The loops in this
        /// class assume this fixed size.
        /// </summary>
        public ItemAttributesSK124Command[] _ItemAttributesSK124Command_Current = new ItemAttributesSK124Command[9];
        /// <summary>
        /// Chrono (archive) items only. They are sorted into the archive slots and feed
        /// SortHDAItems.
        /// </summary>
        public ItemAttributesSk124Array _attributesArrayAll_Archive = new ItemAttributesSk124Array();
        /// <summary>
        /// Archive slots, indexed the same way as the current ones. They are sorted without
        /// subscription periods, so _MinInterval plays no part here.
        /// </summary>
        public ItemAttributesSK124Command[] _ItemAttributesSK124Command_Archive = new ItemAttributesSK124Command[9];

        /// <summary>
        /// Set by SortHDAItems to the number of HDA commands that have not finished their mandatory
        /// part or are advising now. While it is above zero, Execute_HDA_ClientCommand re-reads the
        /// archive catalog on every pass instead of every 30 s.
        /// </summary>
        public UInt64 _need_read_hda_cmd_immediatelly_cnt;

        /// <summary>
        /// Total number of pending Advise and HistoryRead commands collected by SortHDAItems; zero
        /// makes WorkLoop skip the HDA step.
        /// </summary>
        public UInt64 _hda_cmd_cnt;
        /// <summary>
        /// Per-source lists of those pending HDA commands, rebuilt from scratch by each
        /// SortHDAItems call.
        /// </summary>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[9];

        /// <summary>
        /// HDA commands whose mandatory history part is unfinished. CheckReady4Disconnect returns 0
        /// while this is nonzero.
        /// </summary>
        public UInt64 _HDACommandsInUse;
        /// <summary>
        /// Current items with a nonzero subscription period, recounted when the current slots are
        /// sorted. Zero makes WorkLoop skip ReadSubscribeValues.
        /// </summary>
        public UInt64 _subscribed_da_cnt;

        /// <summary>
        /// Feature switches that WorkLoop tests for &gt; 0. This class sets them to 1 and never
        /// changes them.
        /// </summary>
        int isDA_Supported = 1;
        int isHDA_Supported = 1;
        int isDA_Advise_Supported = 1;

        //=========================================================================================
        #region --Конструктор и деструктор--

        /// <summary>
        /// Обязательное переопределение - конструктор драйвера
        /// </summary>
        /// <param name="options">Параметры тэга</param>
        /// <param name="driver">Драйвер</param>
        /// <param name="callback">Интерфейс обратного вызова</param>
        /// <param name="Services">Интерфейс сервисов, например с логгерами</param>
        public Generation8_Sk124_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            _SuccessConnectCnt = 0;

            _StrDeviceTypeName = "СПЕКОН СК-124";

            // Array slots start out null, and the sort and command loops call members on every
            // slot, so each one must be filled before the first WorkLoop.
            for (int i = 0; i < _ItemAttributesSK124Command_Current.Length; i++)
                _ItemAttributesSK124Command_Current[i] = new ItemAttributesSK124Command();

            for (int i = 0; i < _ItemAttributesSK124Command_Archive.Length; i++)
                _ItemAttributesSK124Command_Archive[i] = new ItemAttributesSK124Command();

            // HDA command lists per source, cleared and refilled by SortHDAItems.
            for (int i = 0; i < _cmd_array_hda.Length; i++)
                _cmd_array_hda[i] = new ClientCommandArray(); 

            // Runs after the base constructor because it wires the base class buffers, connection
            // status and services into _io, and it creates _Sk124, which GetConnect needs.
            InitSpeconDriver();
        }
        /// <summary>
        /// Обязательное переопределение - деструктор драйвера
        /// </summary>
        ~Generation8_Sk124_Device()
        {
            
        }

        /// <summary>
        /// Обязательное переопределение - метод соединения драйвера
        /// </summary>
        public override int GetConnect()
        {
            // Copied again on every connect because _NetAddress can change after construction when
            // a Connection item is parsed, and because InitSpeconDriver sets MODBUS_RTU, which
            // _ProtocolType overrides here.
            _io.m_NetNum = (byte)_NetAddress;
            _io.m_ProtocolType = _ProtocolType;
            _io.m_ModbusType = _ModbusType;

            AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            // A zero DateTime means the archive catalog has never been read. ReadArchiveInfo_RAM
            // below replaces it once the catalog read runs.
            _LastReadArchInfoTime = new DateTime(0);
            _need_read_hda_cmd_immediatelly_cnt = 0;

            _hda_cmd_cnt = 0;
            _HDACommandsInUse = 0;

            // Each Prev snapshot is set to UInt32.MaxValue while its counter restarts at 0, so the
            // first WorkLoop after a connect sees a change and rebuilds the current slots, the
            // archive slots and the HDA lists.
            _OnChangeCnt = 0;
            _PrevOnChangeCnt = UInt32.MaxValue;

            _HDACommandChangeCnt = 0;
            _PrevHDACommandChangeCnt = UInt32.MaxValue;

            _ChildrenCnt = 0;
            _PrevChildrenCnt = UInt32.MaxValue;

            // Passes 1 only before the first successful connect (_SuccessConnectCnt == 0) and 0 on
            // reconnects.
            _Sk124.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);

            // Each read returns 0 on failure. The first failure drops the connection flag, sets
            // SKIP and returns 0, so no later step runs. The order is version, checksums, external
            // devices, physical channels, archive catalog.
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

            // Argument 1 is passed through to _Sk124 as CopyCurrentInfoToPrevInfo. The wrapper
            // also stamps _LastReadArchInfoTime, which starts the 30 s catalog timer used by the
            // HDA step.
            if (ReadArchiveInfo_RAM(1) == 0)
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }
             
            // Reached only after all five reads have succeeded.
            _Sk124.CopyAllData();
  
            // Connection flag 1, WORK status and _deviceConnected.Set() together mark the device
            // as usable. WorkLoop and the other command handlers do nothing until the status is
            // WORK.
            _connectionStatus.m_Value = 1;
            _Status = Status.WORK;
            _deviceConnected.Set();
            _ConnectedTime = DateTime.Now;
            _SuccessConnectCnt++;

            AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return 1;
        }


        /// <summary>
        /// Runs one polling pass and returns 1 on every path. Connection failures show up as SKIP
        /// status, not in the return value.
        /// </summary>
        public override int WorkLoop()
        {
            // Outside WORK the pass is skipped, so nothing is sorted or exchanged before a
            // successful GetConnect.
            if (_Status != Status.WORK)
                return 1;

            // The counters are read once into locals, and those locals become the new Prev values.
            // A change made while the pass runs, including _HDACommandChangeCnt++ in
            // GetItemRequiredOperation during the HDA step, still differs next pass and triggers a
            // re-sort.
            UInt64 _mySaveHDACommandChangeCnt = _HDACommandChangeCnt;
            UInt64 on_change_cnt = _OnChangeCnt;
            UInt64 children_cnt = _ChildrenCnt;
            // Current slots are re-sorted when item options or the set of children change. The 1
            // argument also recomputes _subscribed_da_cnt and each slot's minimum subscription
            // interval.
            if (_OnChangeCnt != _PrevOnChangeCnt ||
                _ChildrenCnt != _PrevChildrenCnt)
            {


                lock (_attributesArrayAll_Current)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK124Command_Current, 1);
                }
            }

            // Archive slots change only with the set of children, so option changes alone do not
            // re-sort them.
            if (_ChildrenCnt != _PrevChildrenCnt)
            {
                lock (_attributesArrayAll_Archive)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK124Command_Archive, 0);
                }
            }

            // The HDA lists are rebuilt after the archive slots, because SortHDAItems reads
            // _ItemAttributesSK124Command_Archive.
            if (_mySaveHDACommandChangeCnt != _PrevHDACommandChangeCnt ||
                 _ChildrenCnt != _PrevChildrenCnt)
            {
                SortHDAItems();
            }

            _PrevOnChangeCnt = on_change_cnt;
            _PrevChildrenCnt = children_cnt;
            _PrevHDACommandChangeCnt = _mySaveHDACommandChangeCnt;

            
            // Direct commands run first, then HDA, then subscriptions. A step that drops the
            // status to SKIP makes the later steps return at once through their own WORK checks.
            if (isDA_Supported > 0)
                Execute_DA_ClientCommand();

            // The HDA step is skipped when there are no archive items or no pending HDA command.
            if (isHDA_Supported > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
                Execute_HDA_ClientCommand();

            if (isDA_Advise_Supported > 0 && _subscribed_da_cnt > 0)
                ReadSubscribeValues();

 
            return 1;
        }

        #endregion

        //=========================================================================================
        #region --Функции-обработчики ОРС событий--
        
        /// <summary>
        /// Обязательное переопределение -  получение значения тэга для ОРС сервера по свойству kind
        /// </summary>
        /// <param name="item">Класс-интерфейсом тэга</param>
        /// <returns>Значение тэга для ОРС сервера</returns>
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            // A null item is rejected before any attribute access.
            if (item == null)
                throw new UserException("Недопустимое значение параметра!", _Services);
             
            ItemAttributesSk124 attr = null;
            OpcValue value = null;

            // A non-null result from the base connection helper is returned as is, before the
            // attributes are cast.
            value = GetOpcValueByItem4Connection(item);
            if (value != null)
                return value;
 
            // The cast assumes the attributes were created by ParseItemAttributes, which always
            // builds an ItemAttributesSk124.
            attr = (ItemAttributesSk124)item._iAttr;
            if (attr == null)
                throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);

            // Dispatch by source. CONNECTION_PARAMS items not answered by the connection helper,
            // and any source not listed here, fall through to null.
            switch (attr._bigSourceName)
            {
                case MelleTro.BIG_SOURCE_NAME.DEVICE_INFO:
                    return GetOpcValueByItem4DeviceInfo(attr);

                case MelleTro.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    return GetOpcValueByItem4ManualManage(attr);
  
                case MelleTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                case MelleTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case MelleTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                case MelleTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    return GetOpcValueByItem4Record(attr);

                 case MelleTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                    return GetOpcValueByItem4ChangeBdRecord(attr);

                case MelleTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    return GetOpcValueByItem4AdminEventRecord(attr);
            }


            // Reached for sources that have no case above.
            return null;
        }

        #endregion

        #region --Функции с общими алгоритмами-- 

        /// <summary>
        /// инициализация драйвера
        /// </summary>
        public void InitSpeconDriver()
        {
            //Устанавливаем переменные для транспорта
            _io = new Globals.CModbusManager.TIOParameters();
            // The transport parameters hold references to the base class receive and transmit
            // buffers, so the protocol object and TransmitBuffer exchange data through the same
            // storage.
            _io.m_RxBinBuf  = _inBuffer;
            _io.m_RxBinLen  = _nBytesRead;
            _io.m_TxBinBuf  = _outBuffer;
            _io.m_TxBinLen  = _poketLength;
            _io.m_IsConnected = _connectionStatus;
            _io.m_NetNum = (byte)_NetAddress;
            // Only an initial value; GetConnect overwrites it with _ProtocolType before any
            // exchange.
            _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
            _io.m_ModbusType = _ModbusType;
            _io.m_pService = _Services;
            // Every query built by the protocol object is sent through this delegate to
            // TransmitBuffer.
            _io.m_pSendQueryTo = new Globals.CModbusManager.SendQueryTo(TransmitBuffer);

            _Sk124 = new MelleTro.CMelleTro(_io);
        }


        /// <summary>
        /// Чтение информации об версии исполнения контроллера
        /// </summary>
        /// <returns></returns>
        public int ReadVersionInfo()
        {
            // Logs the attempt, then returns the protocol result unchanged (0 means failure).
            AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk124.ReadVersionInfo();
        }

        /// <summary>
        /// Decoding is done by _Sk124 from the item type, the item number and the Kind text stored
        /// at parse time.
        /// </summary>
        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk124 iAttr)
        {
            return _Sk124.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        #endregion

        #region --Функции опроса/записи/циклического чтения--

        /// <summary>
        /// Only device info and the current record can be re-read. CONNECTION_PARAMS counts as success with no
        /// exchange.
        /// </summary>
        public int ReReadDataGroupByType(MelleTro.BIG_SOURCE_NAME type)
        {
            // ret starts at 1, so the default branch only logs and still reports success. For
            // example, the re-read after a successful MANUAL_MANAGE write logs this message and
            // returns 1, so the write is reported as S_OK.
            int ret = 1;

            switch (type)
            {
                case MelleTro.BIG_SOURCE_NAME.CONNECTION_PARAMS:
                    ret = 1;
                    break;
                case MelleTro.BIG_SOURCE_NAME.DEVICE_INFO:
                    ret = ReadVersionInfo();
                    break;
                case MelleTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                    ret = ReadCurrentRecordClassicModbus();
                    break;
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Обработка подписок
        /// </summary>
        /// <returns></returns>
        public int ReadSubscribeValues()
        {
            int i;

            // Returns 1 even when a read fails. The failure is visible only as the SKIP status set
            // below.
            if (_Status != Status.WORK)
                return 1;

            // Slot index i is the numeric value of the source. Example: slot with minimum interval
            // 5 s, last read at 0 s: a pass at 4 s skips it, and a pass at 5 s or later reads it.
            for (i = 0; i < 9; i++)
            {
                // A slot takes part only if at least one of its items has a nonzero period and the
                // slot is not empty.
                if ((_ItemAttributesSK124Command_Current[i]._MinInterval != TimeSpan.Zero) && _ItemAttributesSK124Command_Current[i]._AttributesArray.GetCount() > 0)
                {
                    TimeSpan diff = (DateTime.Now - _ItemAttributesSK124Command_Current[i]._LastTime);
                    if (diff >= _ItemAttributesSK124Command_Current[i]._MinInterval)
                    {
                        int ret = 1;

                        // Only CURRENT_RECORD causes an exchange. Other due slots keep ret = 1 and
                        // only get _LastTime advanced.
                        switch ((MelleTro.BIG_SOURCE_NAME)i)
                        {
                            case MelleTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                                ret = ReReadDataGroupByType((MelleTro.BIG_SOURCE_NAME)i);
                                break;
                            default:
                                break;
                        }

                        // _LastTime moves only on success. A failed read stops the whole scan,
                        // drops the connection flag and sets SKIP, which sends the driver back to
                        // GetConnect.
                        if (ret != 0)
                            _ItemAttributesSK124Command_Current[i]._LastTime = DateTime.Now;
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
        /// Обработка обменов по записи - сначала зыпись. потом чтение используемых групп
        /// </summary>
        /// <returns></returns>
        public int Execute_DA_ClientCommand()
        {
            int ret = 1;
            int i = 0, j = 0, k = 0;

            // Returns 1 on every path. Per-command outcomes go into each command's _result_code
            // and _is_ready rather than into the return value.
            if (_Status != Status.WORK)
                return 1;

            // Slot index i is the numeric source, cast back to BIG_SOURCE_NAME for the write,
            // re-read and copy calls.
            for (i = 0; i < 9; i++)
            {
                // write_cmd_array and write_attr_array are filled in step, so index j pairs each
                // write command with the item it belongs to.
                ClientCommandArray write_cmd_array = new ClientCommandArray(); 
                ClientCommandArray read_cmd_array = new ClientCommandArray();   
                ItemAttributesSk124Array write_attr_array = new ItemAttributesSk124Array();

                for (j = 0; j < _ItemAttributesSK124Command_Current[i]._AttributesArray.GetCount(); j++)
                {
                    
                    ItemAttributesSk124 iAttr = _ItemAttributesSK124Command_Current[i]._AttributesArray.GetAt(j);

                    // The item's command list is locked while it is scanned, so code that locks
                    // the same list cannot change it mid-scan.
                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cln_cmd = iAttr._DriverItem._clienCmd.GetAt(k);

                            // Commands already answered stay in the list but are skipped.
                            if (cln_cmd._is_ready)
                                continue;

                            switch ((ClientCommand.TType)cln_cmd._type)
                            {
                                // Advise and HistoryRead are left to the HDA path (SortHDAItems
                                // and Execute_HDA_ClientCommand).
                                case ClientCommand.TType.Advise:
                                    break;
                                case ClientCommand.TType.HistoryRead:
                                    break;
                                case ClientCommand.TType.DirectWrite:
                                    write_cmd_array.Add(cln_cmd);
                                    write_attr_array.Add(iAttr);
                                    break;
                                case ClientCommand.TType.DirectRead:
                                    read_cmd_array.Add(cln_cmd);
                                    break;
                                // Any other command type stops the pass with an exception.
                                default:
                                    throw new UserException(string.Format("Generation8_Sk124_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
                            }
                        }
                    }
                }

                if (write_cmd_array.GetCount() > 0)
                {
                    int c_error_hardware_counter = 0;
                    int c_items_RW_count = 0;

                    for (j = 0; j < write_cmd_array.GetCount(); j++)
                    {
                        ClientCommand cln_cmd = write_cmd_array.GetAt(j);

                        // Each value is checked and staged through _Sk124 before anything is sent.
                        // The whole group is written in one exchange below, not one exchange per
                        // item.
                        int del_res = PrepareAndControlWriteItem(write_attr_array.GetAt(j), cln_cmd._writing_value);
                        // -1: value equals the current one, answered S_OK with no exchange. 0:
                        // invalid value, answered E_FAIL. 1: staged for writing. Any other result
                        // leaves the command pending, and it gets the group result if a write
                        // follows.
                        switch (del_res)
                        {
                            case -1://Значения не отличаются
                                write_cmd_array.GetAt(j)._result_code = (int)InSAT.WinApi.OPCError.S_OK;
                                write_cmd_array.GetAt(j)._is_ready = true;
                                break;
                            case 0://Неверное значение
                                write_cmd_array.GetAt(j)._result_code = RESULT_E_FAIL;
                                write_cmd_array.GetAt(j)._is_ready = true;
                                break;
                            case 1://Нормальное значение
                                c_items_RW_count++;
                                break;
                        }
                    }

                    // The group is written only if at least one value was staged. Otherwise
                    // commands answered above are final, and any others stay pending.
                    if (c_items_RW_count > 0)
                    {
                        int wrt_error = 0;
                        ret = 1;

                        // Only MANUAL_MANAGE has a writer. Any other source returns 0, so all of
                        // its staged commands are answered E_FAIL.
                        ret = WriteDataGroupByType((MelleTro.BIG_SOURCE_NAME)i);
                        if (ret > 0)
                        {
                            // After a successful write, the group is re-read and the data copied,
                            // and ret becomes the re-read result. A successful write followed by a
                            // failed re-read (0) is therefore reported as E_FAIL.
                            ret = ReReadDataGroupByType((MelleTro.BIG_SOURCE_NAME)i);
                            CopyStructsByType((MelleTro.BIG_SOURCE_NAME)i);
                        }

                        wrt_error = (ret > 0) ? (int)InSAT.WinApi.OPCError.S_OK : RESULT_E_FAIL;

                        // Commands already answered as unchanged or invalid keep their own result;
                        // the rest get the group result.
                        for (j = 0; j < write_cmd_array.GetCount(); j++)
                        {
                            ClientCommand cln_cmd = write_cmd_array.GetAt(j);
                            if (!cln_cmd._is_ready)
                            {
                                write_cmd_array.GetAt(j)._result_code = wrt_error;
                                write_cmd_array.GetAt(j)._is_ready = true;
                            }
                        }
                    }
                }

                // All direct reads of one source share one re-read, and each of them gets the same
                // result code.
                if (read_cmd_array.GetCount() > 0)
                {
                    int read_error = 0;
                    ret = 1;

                    // For example, DEVICE_INFO re-reads the version data and CURRENT_RECORD
                    // re-reads the current record. Other sources only log and count as success.
                    ret = ReReadDataGroupByType((MelleTro.BIG_SOURCE_NAME)i);
                    read_error = (ret > 0) ? (int)InSAT.WinApi.OPCError.S_OK : RESULT_E_FAIL;

                    for (j = 0; j < read_cmd_array.GetCount(); j++)
                    {
                        ClientCommand cln_cmd = read_cmd_array.GetAt(j);

                        read_cmd_array.GetAt(j)._result_code = read_error;
                        read_cmd_array.GetAt(j)._is_ready = true;
                    }
                }
            }

            return 1;
        }

   
         /// <summary>
         /// The protocol object checks and stages the value for the item's source, type and number,
         /// and returns -1, 0 or 1 as used by Execute_DA_ClientCommand.
         /// </summary>
         public int PrepareAndControlWriteItem(ItemAttributesSk124 iAttr, object write_value)
        {
            return _Sk124.PrepareAndControlWriteItem(
                write_value,
                iAttr._bigSourceName,
                iAttr._ItemType,
                iAttr._ItemNumber,
                iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Sends the staged values of a whole source group. Only MANUAL_MANAGE is writable; other
        /// sources log a message and return 0.
        /// </summary>
        public int WriteDataGroupByType(MelleTro.BIG_SOURCE_NAME type)
        {
            if (type == MelleTro.BIG_SOURCE_NAME.MANUAL_MANAGE)
                return WriteManualManage();
            _Services.Logger.AddMessage("Недопустимый тип группы для записи!");
            return (0);
        }

        /// <summary>
        /// Copies the freshly read structures of one source inside _Sk124. Execute_DA_ClientCommand
        /// calls it after a successful re-read.
        /// </summary>
        public int CopyStructsByType(MelleTro.BIG_SOURCE_NAME type)
        {
            return _Sk124.CopyStructsByType(type);
 
        }

        #endregion

        #region --Функции разбора параметров item--       
        
        /// <summary>
        /// Only plain items get attributes. GROUP and UNKNOWN kinds, and any other classification,
        /// raise an exception.
        /// </summary>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            if (item == null)
                throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);
             
            // The classification comes from the base class and is based on the item's options.
            KindOfItem kind = base.GetKindOfItem(item._options);
            if (kind == KindOfItem.UNKNOWN)
                throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);

            if (kind == KindOfItem.GROUP)
                throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);

            if (kind == KindOfItem.ITEM)
            {
                return ParseItemAttributes(item);
            }
 
            throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
        }

        /// <summary>
        /// Turns the Kind text into source, archive type, item type and zero-based item number,
        /// then files the attributes by archive type. Example:
        /// "DriverItem___AllVariables.Record.ArchiveNs.3.AnalogParams.5" gives NS_ARCH_RECORD,
        /// Chrono, file 2, ANALOG_VALUES, item 4.
        /// </summary>
        public ItemAttributesSk124 ParseItemAttributes(DriverItem item)
        {
            string kind = item._options.Kind;
            ItemAttributesSk124 iAttr = new ItemAttributesSk124(item);
            // A zero period means "not subscribed". Only items with an Interval property override
            // it, so other items are not counted in _subscribed_da_cnt.
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;
  
            switch (kind)
            {
                // The connection and modem control items are matched by exact Kind before any
                // prefix parsing. All of them become Bounds CONNECTION_PARAMS items in the current
                // list.
                case "Connection":
                    IProperty connAddr = item._options.Properties.Find("NetAddress");
                    if (connAddr == null)
                        new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
                    else
                        _NetAddress = (int)connAddr.Value;
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = MelleTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 0;
                    return AddItemAttributesToArrays(iAttr);

                case "ModemConnected":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = MelleTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = (int)MelleTro.CONNECTION_PARAMS_TYPE.MODEM_CONNECTED;
                    return AddItemAttributesToArrays(iAttr);

                case "Ready4Disconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = MelleTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = (int)MelleTro.CONNECTION_PARAMS_TYPE.MODEM_CONNECTED;
                    return AddItemAttributesToArrays(iAttr);

                case "CanDisconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = MelleTro.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = (int)MelleTro.CONNECTION_PARAMS_TYPE.CAN_DISCONNECT;
                    return AddItemAttributesToArrays(iAttr);
            }

            // Anything that is neither a variable nor a group path is rejected. Replace removes
            // every occurrence of the marker text, not just the leading one.
            if (kind.StartsWith("DriverItem___"))//Если переменная
                kind = kind.Replace("DriverItem___", "");
            else if (kind.StartsWith("Group___"))//Если группа
                kind = kind.Replace("Group___", "");
            else
                throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);

            // Prefix order matters only in that each branch strips its own prefix and passes the
            // remaining path to its parser.
            if (kind.StartsWith("AllVariables.DeviceInfo."))//Узел 'Информация об устройстве'
            {
                kind = kind.Replace("AllVariables.DeviceInfo.", "");
                ParseDeviceInfo(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
            }
            else if (kind.StartsWith("AllVariables.ManualManage."))//Узел 'Управление вручную'
            {
                kind = kind.Replace("AllVariables.ManualManage.", "");
                ParseManualManage(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
            }
            else if (kind.StartsWith("AllVariables.Record."))//Узел 'Запись'
            {
                // Unknown and SIZE mean "not chosen yet". Every record branch below sets both
                // values or throws.
                SpeconDevice.ARCHIVE_TYPE archType = SpeconDevice.ARCHIVE_TYPE.Unknown;
                MelleTro.BIG_SOURCE_NAME RecType = MelleTro.BIG_SOURCE_NAME.SIZE;
  
                kind = kind.Replace("AllVariables.Record.", "");
                if (kind.StartsWith("Current."))
                {
                    archType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    RecType = MelleTro.BIG_SOURCE_NAME.CURRENT_RECORD;
                    kind = kind.Replace("Current.", "");
                }
                else if (kind.StartsWith("ArchiveCurrent."))
                {
                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                    RecType = MelleTro.BIG_SOURCE_NAME.ARCHIVE_RECORD;
                    kind = kind.Replace("ArchiveCurrent.", "");
                }
                else if (kind.StartsWith("ArchiveRegister."))
                {
                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                    RecType = MelleTro.BIG_SOURCE_NAME.REGISTER_RECORD;
                    kind = kind.Replace("ArchiveRegister.", "");
                }
                else if (kind.StartsWith("ArchiveChangeBD."))
                {
                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                    RecType = MelleTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
                    kind = kind.Replace("ArchiveChangeBD.", "");
                }
                else if (kind.StartsWith("ArchiveAdminEvent."))
                {
                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                    RecType = MelleTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
                    kind = kind.Replace("ArchiveAdminEvent.", "");
                }
                else if (kind.StartsWith("ArchiveNs."))
                {
                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                    RecType = MelleTro.BIG_SOURCE_NAME.NS_ARCH_RECORD;
                    kind = kind.Replace("ArchiveNs.", "");

                    // The NS archive path carries a one-based file number before the next dot.
                    // Example: "3.AnalogParams.5" yields "3" and leaves "AnalogParams.5". Text
                    // with no dot is rejected, and non-numeric text makes int.Parse throw.
                    int n_end = kind.IndexOf(".");
                    if (n_end == -1)
                        throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

                    string sss = kind.Substring(0, n_end);
                    kind = kind.Remove(0, n_end + 1);

                    // Stored zero-based: file "3" becomes 2. GetItemRequiredOperation later uses
                    // it as the archive file number.
                    iAttr._ArchNsFileNum = int.Parse(sss) - 1;
                }
                else 
                    throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);

                // The CURRENT, ARCHIVE, REGISTER and NS records share one field layout. The
                // change-log and admin-event archives have their own parsers.
                switch (RecType)
                {
                    case MelleTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                    case MelleTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                    case MelleTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                    case MelleTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:                 
                      ParseRecord(item, iAttr, kind, archType, RecType);
                      break;

                    case MelleTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                        ParseChangeBdRecord(item, iAttr, kind, archType, RecType);
                        break;

                    case MelleTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                        ParseAdminEventRecord(item, iAttr, kind, archType, RecType);
                        break;

                    default:
                        throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
                }
 
            }
            else
                throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);

            // Every record and node path ends here after parsing. The connection items returned
            // earlier through the same helper.
            return AddItemAttributesToArrays(iAttr);
        }

        /// <summary>
        /// Chrono items go to the archive list and everything else to the current list. There is no
        /// duplicate check, so parsing the same item twice adds it twice.
        /// </summary>
        private ItemAttributesSk124 AddItemAttributesToArrays(ItemAttributesSk124 iAttr)
        {
            if (iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
                _attributesArrayAll_Archive.Add(iAttr);
            else
                _attributesArrayAll_Current.Add(iAttr);

            // The total item count is recomputed after each add as the sum of both lists.
            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();

            return iAttr;
        }
        
        /// <summary>
        /// Недопустимая операция (текущие параметры и архив)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override int Read(DriverItem item)
        {
            // No exchange happens here. Items that are not Bounds (archive items) are refused with
            // 0, and all others return 1.
            ItemAttributesSk124 da_iAttr = (ItemAttributesSk124)item._iAttr;
            if (da_iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
                return (0);

            return (1);//OK
        }
        
        /// <summary>
        /// Недопустимая операция (текущие параметры и архив)
        /// </summary>
        /// <param name="item"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Write(DriverItem item, object value)
        {
            // No exchange happens here. Device writes go through DirectWrite client commands in
            // Execute_DA_ClientCommand; this only returns 0 when the item is not write-enabled.
            ItemAttributesSk124 da_iAttr = (ItemAttributesSk124)item._iAttr;
            if (!da_iAttr._WriteEnable)
                return (0);
 
            return (1);//OK
        }


        /// <summary>
        /// Device-info items always have item number 0. The name picks the item type, and an
        /// optional Interval property makes the item subscribed.
        /// </summary>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk124 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = MelleTro.BIG_SOURCE_NAME.DEVICE_INFO;
            IProperty propInterval = item._options.Properties.Find("Interval");
            if (propInterval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)propInterval.Value;
            iAttr._ItemNumber = 0;

            switch (kind)
            {
                case "DeviceType": 
                    iAttr._ItemType = (int)MelleTro.DEVICE_INFO_TYPE.STR_DEVICE_TYPE; 
                    break;
                case "SoftwareVersion": 
                    iAttr._ItemType = (int)MelleTro.DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION;
                    break;
                case "HardwareVersion": 
                    iAttr._ItemType = (int)MelleTro.DEVICE_INFO_TYPE.STR_HARDWARE_VERSION;
                    break;

                case "ByteOrder":
                    iAttr._ItemType = (int)MelleTro.DEVICE_INFO_TYPE.STR_BYTE_ORDER;
                    break;

                case "WordOrder":
                    iAttr._ItemType = (int)MelleTro.DEVICE_INFO_TYPE.STR_WORD_ORDER;
                    break;

                case "ReleaseDate":
                    iAttr._ItemType = (int)MelleTro.DEVICE_INFO_TYPE.STR_RELEASE_DATE;
                    break;
                    
                // Names not listed fall back to STR_DEVICE_TYPE instead of raising an exception.
                default: 
                    iAttr._ItemType = (int)MelleTro.DEVICE_INFO_TYPE.STR_DEVICE_TYPE;
                      break;
            } 
        }

        /// <summary>
        /// Rebuilds the per-source slots from a full list. The caller holds the list's lock. A
        /// CheckSubscribePeriod above 0 also recounts subscribed items and keeps each slot's
        /// smallest nonzero period.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk124Array arrayAll, ItemAttributesSK124Command[] ItemAttributesSK124Command, int CheckSubscribePeriod)
        {
            int i = 0;
            int size = ItemAttributesSK124Command.Length;

            // Every slot is cleared first, so an item that changed source or was removed does not
            // linger in its old slot.
            for (i = 0; i < size; i++)
                ItemAttributesSK124Command[i].Clear();

            // Only the current-slot sort recounts subscriptions; the archive sort leaves
            // _subscribed_da_cnt untouched.
            if (CheckSubscribePeriod > 0)
                _subscribed_da_cnt = 0;

            // Items whose source is still SIZE are left out of every slot.
            for (i = 0; i < arrayAll.GetCount(); i++)
            {
                ItemAttributesSk124 iattr = arrayAll.GetAt(i);
                if (iattr._bigSourceName != MelleTro.BIG_SOURCE_NAME.SIZE)
                {
                    // The command arrays hold 9 slots indexed by the numeric value of
                    // _bigSourceName. SIZE marks an unassigned source and is never stored.
                    ItemAttributesSK124Command[(int)iattr._bigSourceName]._AttributesArray.Add(iattr);

                    if (CheckSubscribePeriod > 0)
                        if (iattr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                        {
                            _subscribed_da_cnt++;
                            // The slot interval becomes the smallest nonzero period. Example:
                            // items with 10 s and 3 s periods in one slot give 3 s, whatever their
                            // order.
                            if (ItemAttributesSK124Command[(int)iattr._bigSourceName]._MinInterval == TimeSpan.Zero ||
                                iattr._DriverItem._ParentSubscribePeriod < ItemAttributesSK124Command[(int)iattr._bigSourceName]._MinInterval)
                                ItemAttributesSK124Command[(int)iattr._bigSourceName]._MinInterval = iattr._DriverItem._ParentSubscribePeriod;
                        }
                }

            }

        }

        /// <summary>
        /// Run before a modem connection. It fails when no comm settings exist, or when a dial-up
        /// connection lacks any of the three modem control items.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            if (_DevCommSettings.Count < 1)
                throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);

            // Only the first comm settings entry is checked, and the check applies only when its
            // connect type equals the dial-up text.
            if (((DeviceCommSettings)_DevCommSettings[0])._ConnectType == "Модемное")
            {
                // The two arrays are paired by index. The first holds the exact Kind each item
                // must have; the second holds the text shown in the exception.
                string[] attrNames = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] report = { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };

                for (int i = 0; i < 3; i++)
                {
                    //Проверим наличие переменной
                    bool bFind = false;
                    // Only current items are searched. The modem control items are always parsed
                    // as Bounds.
                    for (int j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
                    {
                        if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == attrNames[i])
                        {
                            bFind = true;
                            break;
                        }
                    }
                    if (!bFind)
                        throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", report[i]), _Services);
                }
            }
        }

        /// <summary>
        /// Logs, then returns the protocol result (0 on failure). ReReadDataGroupByType and
        /// ReadSubscribeValues rely on that 0.
        /// </summary>
        public int ReadCurrentRecordClassicModbus()
        {
            AddLogString(string.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk124.ReadCurrentRecordClassicModbus();
        }

        /// <summary>
        /// Fills item type and zero-based item number for one record field. Each numbered path
        /// segment is one-based, so "AnalogParams.5" gives item 4. A segment that is not a number
        /// makes int.Parse throw.
        /// </summary>
        public void ParseRecord(DriverItem item, ItemAttributesSk124 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, MelleTro.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            // _IsArchiveItem is 0 for the current record and 1 for the three archive record kinds.
            switch (RecType)
            {
                case MelleTro.BIG_SOURCE_NAME.CURRENT_RECORD : 
                    iAttr._IsArchiveItem = 0; 
                    break;
                case MelleTro.BIG_SOURCE_NAME.ARCHIVE_RECORD :
                case MelleTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                case MelleTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    iAttr._IsArchiveItem = 1;
                    break;
            }
            IProperty intPropetrty = item._options.Properties.Find("Interval");
            if (intPropetrty != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intPropetrty.Value;

            //Часы
            if (kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.WORK_CHRONO;
                // For example, "Chrono.1" gives WORK_CHRONO with item number 0.
                iAttr._ItemNumber = int.Parse(kind) - 1;

                return;
            }

            //Аналоговые
            if (kind.StartsWith("AnalogParams."))
            {
                kind = kind.Replace("AnalogParams.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.ANALOG_VALUES;
                iAttr._ItemNumber = int.Parse(kind) - 1;

                return;
            }

            //Признаки наличия аварий/предупреждений
            if (kind.StartsWith("AvarPredSit."))
            {
                kind = kind.Replace("AvarPredSit.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.AVAR_PRED_SIT;
                iAttr._ItemNumber = 0;

                // The "BitArray_" marker is optional: "AvarPredSit.7" and "AvarPredSit.BitArray_7"
                // both give item 6.
                if (kind.StartsWith("BitArray_"))
                    kind = kind.Replace("BitArray_", "");

                iAttr._ItemNumber += int.Parse(kind) - 1;

                return;
            }

            //СостСистемы
            if (kind.StartsWith("SysSost."))
            {
                kind = kind.Replace("SysSost.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.SYS_SOST;
                // Only "String" (0) and "Number" (1) set the item number. Other names leave it as
                // it was and still return without an error.
                switch (kind)
                {
                    case "String" :
                        iAttr._ItemNumber = 0;
                        break;
                    
                    case "Number" :
                        iAttr._ItemNumber = 1;
                        break;
                    
                }

                return;
            }

            //Состояния входов, выходов
            if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
            {
                int n_end = -1;
                int _10_base = 0;
                int _1_base = 0;

                if (kind.StartsWith("SostInputs."))
                {
                    kind = kind.Replace("SostInputs.", "");
                    iAttr._ItemType = (int)MelleTro.RECORD.SOST_INPUTS;
                }
                else
                {
                    kind = kind.Replace("SostOutputs.", "");
                    iAttr._ItemType = (int)MelleTro.RECORD.SOST_OUTPUTS;
                }

                // Inputs and outputs use a two-level "group.index" path; a path with no dot is
                // rejected.
                n_end = kind.IndexOf(".");
                if (n_end == -1)
                    throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

                string _10_i = kind.Substring(0, n_end);
                string _1_i = kind.Substring(n_end + 1);

                if (_1_i.StartsWith("BitArray_"))
                    _1_i = _1_i.Replace("BitArray_", "");

                // Both levels are one-based in the path and made zero-based here.
                _10_base = int.Parse(_10_i) - 1;
                _1_base = int.Parse(_1_i) - 1;

                // Flattened index: with m_MaxInOutItemsCnt = N, "SostInputs.2.BitArray_3" gives
                // (2-1)*N + (3-1) = N + 2.
                iAttr._ItemNumber = (_10_base * MelleTro.CMelleTro.m_MaxInOutItemsCnt) + _1_base;

                return;
            }

            //Общие параметры
            if (kind.StartsWith("Common."))
            {
                kind = kind.Replace("Common.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.COMMON;
                // Only the three listed names set a number. Others leave it unchanged and return
                // without an error.
                switch (kind)
                {
                    case "CauseOfAvar" :
                        iAttr._ItemNumber = 0;//Bool
                        break;

                    case "BlockedZno": 
                        iAttr._ItemNumber = 1;//Bool
                        break;

                    case "CurrentOper":
                        iAttr._ItemNumber = 2;//share
                        break;
                    
                }

                return;
            }

            //Состояния контроллеров
            if (kind.StartsWith("SostK."))
            {
                kind = kind.Replace("SostK.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.SOST_K;
                // Controller, regulator and mechanism states all map a one-based number to a
                // zero-based one in the same way.
                iAttr._ItemNumber = int.Parse(kind) - 1;

                return;
            }

            //Состояния регуляторов
            if (kind.StartsWith("SostReg."))
            {
                kind = kind.Replace("SostReg.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.SOST_REG;
                iAttr._ItemNumber = int.Parse(kind) - 1;

                return;
            }

            //Состояния механизмов
            if (kind.StartsWith("SostMech."))
            {
                kind = kind.Replace("SostMech.", "");

                iAttr._ItemType = (int)MelleTro.RECORD.SOST_MECH;
                iAttr._ItemNumber = int.Parse(kind) - 1;

                return;
            }

            // Any field group not matched above is rejected with the full Kind in the message.
            throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

        }

        /// <summary>
        /// Only the current record is decoded here. The three archive kinds answer with a text
        /// value of BadCommFailure quality, which sends the client to the HDA server.
        /// </summary>
        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk124 iAttr)
        {
            switch (iAttr._bigSourceName)
            {
                case MelleTro.BIG_SOURCE_NAME.CURRENT_RECORD:
                    return _Sk124.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
      

                case MelleTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, DateTime.Now);

                case MelleTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, DateTime.Now);

                case MelleTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, DateTime.Now);
            }    

            // Any other source gets an Int32 zero with Bad quality.
            return new OpcValue((Int32)0, OpcQuality.Bad, DateTime.Now);
        }
        #endregion

        #region --Архив--

        /// <summary>
        /// Second step of the connect chain; returns the protocol result, 0 on failure.
        /// </summary>
        public int ReadCheckSumms_RAM()
        {
            AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk124.ReadCheckSumms_RAM();
        }

        /// <summary>
        /// Third step of the connect chain; returns the protocol result, 0 on failure.
        /// </summary>
        public int ReadExtDevices_FLASH()
        {
            AddLogString(string.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk124.ReadExtDevices_FLASH();
        }

        /// <summary>
        /// Fourth step of the connect chain; returns the protocol result, 0 on failure.
        /// </summary>
        public int ReadPhysMeans_FLASH()
        {
            AddLogString(string.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk124.ReadPhysMeans_FLASH();
        }

        /// <summary>
        /// Returns 0 when the catalog read or the archive record read fails, and 1 otherwise. Only
        /// the catalog failure also sets SKIP.
        /// </summary>
        public int Execute_HDA_ClientCommand()
        {
            if (_Status != Status.WORK)
                return 1;

            // Repeats WorkLoop's guard, so the method also holds up when called on its own.
            if (_hda_cmd_cnt == 0)
                return 1;

            int i, j;
            i = j = 0;

            // The catalog is re-read when commands need it now, when it was never read, or when it
            // is older than 30 s. Otherwise the pass ends here. Example: with no urgent command, a
            // read 20 s ago returns 1, and one 31 s ago triggers a re-read.
            if (_need_read_hda_cmd_immediatelly_cnt > 0 ||
                _LastReadArchInfoTime == new DateTime(0) ||
                (_need_read_hda_cmd_immediatelly_cnt == 0 && (DateTime.Now - _LastReadArchInfoTime) > new TimeSpan(0, 0, 30)))
            {
                if (ReadArchiveInfo_RAM(1) == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
            }
            else
                return 1;

            // m_IsMustRead starts at 0 so that the first command needing a read can claim this
            // slot.
            SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_ArchType = 0;
            hda_params.m_FileNo = 0;
            hda_params.m_RecNo = 0;
            
            // Every pending command is checked and updated, but at most one archive read happens
            // per pass: the first command that needs one wins, and the others wait for later
            // passes.
            for (i = 0; i < 9; i++)
            {
                for (j = 0; j < _cmd_array_hda[i].GetCount(); j++)
                {
                    ClientCommand hda_cmd = _cmd_array_hda[i].GetAt(j);
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (hda_cmd)
                    {
                    SpeconDevice.THDAParams item_hda_params = GetItemRequiredOperation(hda_cmd);

                    // Values already available for a command are delivered without a new exchange.
                    if (item_hda_params.m_IsMustUpdate != 0)
                        UpdateHDAItemClientCmdValue(hda_cmd, item_hda_params);

                    // hda_params is replaced only while it still has m_IsMustRead == 0, so later
                    // commands cannot overwrite the first request.
                    if (item_hda_params.m_IsMustRead != 0 && hda_params.m_IsMustRead == 0)
                        hda_params = item_hda_params;
                    }
                }
            }

            // The read runs outside the per-command locks, with the chosen command's parameters.
            if (hda_params.m_IsMustRead != 0 &&
                ReadArchiveRecordClassicModbus(hda_params) < 1)
                return 0;

            return 1;
        }

        /// <summary>
        /// Builds the request parameters from the command and its item, asks _Sk124 what to do, and
        /// writes the updated progress state back into the command so the next pass resumes from
        /// it.
        /// </summary>
        private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            Byte should_advising_now;
            // A fresh, empty value list is created for each call. UpdateHDAItemClientCmdValue
            // drains it into the command.
            SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
            ItemAttributesSk124 iAttr = (ItemAttributesSk124)cmd._iAttr;

            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_pOPCValues = new System.Collections.ArrayList();

            hda_params.m_StartTime = cmd._startTime;
            hda_params.m_EndTime = cmd._endTime;

            // The archive type sent to the device is the numeric value of the item's source.
            hda_params.m_ArchType = (UInt16)iAttr._bigSourceName;
            hda_params.m_FileNo = 0;

            hda_params.m_RecNo = 0;

            hda_params.m_iType = iAttr._ItemType;
            hda_params.m_ItemNumber = iAttr._ItemNumber;
            hda_params.m_pKind = iAttr._DriverItem._options.Kind;

            // Marks subscription (Advise) requests as opposed to one-time history reads.
            hda_params.m_IsAdvise = (Byte)(cmd._type == ClientCommand.TType.Advise ? 1 : 0);

            // The progress fields come from the command so that _Sk124 continues from where the
            // previous pass stopped.
            hda_params.m_IsHDAMandatoryFinished = (Byte)cmd._IsHDAMandatoryFinished;
            hda_params.m_IsAdvisingNow = (Byte)cmd._IsAdvisingNow;
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            hda_params.m_LastHDATime = cmd._LastHDATime;

            // Most archive sources use file 0. The NS archive uses the file number parsed from the
            // path.
            switch (iAttr._bigSourceName)
            {
                case MelleTro.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case MelleTro.BIG_SOURCE_NAME.REGISTER_RECORD:
                case MelleTro.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                case MelleTro.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                    hda_params.m_FileNo = 0;
                    break;
                   
                case MelleTro.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    hda_params.m_FileNo = (UInt16)iAttr._ArchNsFileNum;
                    break;


                // Sources that are not archives return with neither a read nor an update
                // requested, and _Sk124 is not called.
                default:
                    hda_params.m_IsMustRead = 0;
                    hda_params.m_IsMustUpdate = 0;
                    return hda_params;
            }

           

            // Saved so that a change in the advising state can be detected after the call.
            should_advising_now = hda_params.m_IsAdvisingNow;
    

            // The fields of hda_params read after this call, the read and update flags and the
            // progress state, are the ones the method and its caller act on.
            _Sk124.GetItemRequiredOperation(hda_params); 
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow; 
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;  
            cmd._LastHDATime = hda_params.m_LastHDATime;  

            // A change in advising state bumps _HDACommandChangeCnt, so the next WorkLoop rebuilds
            // the HDA lists and recounts urgent commands.
            if (should_advising_now != hda_params.m_IsAdvisingNow)
                _HDACommandChangeCnt++;

            return hda_params;
        }

        /// <summary>
        /// Moves the values collected for one command into its HDA value list and decides whether
        /// the command counts as answered.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
        {
            // The count is taken before the list is cleared; it becomes the command's last
            // delivered count.
            Int32 last_upd_cnt = hda_params.m_pOPCValues.Count;

            // Each value is copied into a new OpcValue, so later changes to the collected list do
            // not affect what the command holds.
            for (int i = 0; i < hda_params.m_pOPCValues.Count; i++)
            {
                OpcValue opv = (OpcValue)hda_params.m_pOPCValues[i];
                cmd._OPC_HDA_Values.Add(new OpcValue(opv.Value, opv.Quality, opv.Time));
            }

            // Emptied so that the same values cannot be delivered twice.
            hda_params.m_pOPCValues.Clear();

            // && binds tighter than ||. A command is answered when it gets at least one value, or
            // when it gets none and its last count is -1. Example: 3 values gives ready with count
            // 3; a later update with 0 values after that stays pending.
            if (last_upd_cnt > 0 || last_upd_cnt == 0 && cmd._LastUpdateValCnt == -1)
            {
                cmd._is_ready = true;
            }
                
            // Stored after the check, so the next call compares against this update's count.
            cmd._LastUpdateValCnt = last_upd_cnt;
        }

        /// <param name="CopyCurrentInfoToPrevInfo"></param>
        /// <returns></returns>
        public int ReadArchiveInfo_RAM(Int32 CopyCurrentInfoToPrevInfo)
        {
            // Logs, then asks _Sk124 to read the archive catalog.
            AddLogString(string.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            int ret = _Sk124.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
            // Stamped whether or not the read succeeded. It restarts the 30 s timer in
            // Execute_HDA_ClientCommand.
            _LastReadArchInfoTime = DateTime.Now;
            return ret;
        }

        /// <param name="hda_params"></param>
        /// <returns></returns>
        public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
        {
            // The log line shows the archive type, file and record number of the read request.
            AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
            return _Sk124.ReadArchiveRecordClassicModbus(hda_params);
        }

        /// <summary>
        /// Change-log archive items accept only the "Text" field, with item number 0; any other
        /// name is rejected.
        /// </summary>
        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk124 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, MelleTro.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1; 
            IProperty intPropetrty = item._options.Properties.Find("Interval");
            if (intPropetrty != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intPropetrty.Value;

            // Exact match: the text left after the "ArchiveChangeBD." prefix was removed must be
            // "Text".
            if (kind == "Text")
            {
                iAttr._ItemType = (int)MelleTro.CHANGE_BD_RECORD.TEXT;
                iAttr._ItemNumber = 0;
                return;
            }

            throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }
        /// <summary>
        /// Current values of change-log text are not served here. TEXT answers with a placeholder
        /// that points to HDA, and other types get an Int32 zero with Bad quality.
        /// </summary>
        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk124 iAttr)
        {
            MelleTro.CHANGE_BD_RECORD rType = (MelleTro.CHANGE_BD_RECORD)iAttr._ItemType;

            switch (rType)
            {
            
                case MelleTro.CHANGE_BD_RECORD.TEXT:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, DateTime.Now);
                   

                default:
                    return new OpcValue((Int32)0, OpcQuality.Bad, DateTime.Now);
            }
        }

        /// <summary>
        /// Admin-event archive items follow the same rule as the change log: only "Text", with item
        /// number 0.
        /// </summary>
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk124 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, MelleTro.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;
            IProperty intPropetrty = item._options.Properties.Find("Interval");
            if (intPropetrty != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intPropetrty.Value;

            if (kind == "Text")
            {
                iAttr._ItemType = (int)MelleTro.ADMIN_RECORD.TEXT;
                iAttr._ItemNumber = 0;
                return;
            }

            throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }
        /// <summary>
        /// Same placeholder scheme as the change log, keyed on ADMIN_RECORD.
        /// </summary>
        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk124 iAttr)
        {
            MelleTro.ADMIN_RECORD rType = (MelleTro.ADMIN_RECORD)iAttr._ItemType;

            switch (rType)
            {
                case MelleTro.ADMIN_RECORD.TEXT:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, DateTime.Now);


                default:
                    return new OpcValue((Int32)0, OpcQuality.Bad, DateTime.Now);
            }
        }

        /// <summary>
        /// Rebuilds the per-source HDA command lists from the archive slots and recounts total,
        /// urgent and unfinished commands. It reads _ItemAttributesSK124Command_Archive, so it must
        /// run after that has been sorted.
        /// </summary>
        public void SortHDAItems()
        {
            int i = 0;
            int j = 0;
            int k = 0;

            // The unfinished count is gathered in a local and published once at the end, so
            // _HDACommandsInUse never shows a partial count.
            UInt64 new_HDACommandsInUse = 0;

            // Both counters restart at zero because the lists are rebuilt from scratch.
            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;

            for (i = 0; i < 9; i++)
            {
                _cmd_array_hda[i].Clear();
                
                for (j = 0; j < _ItemAttributesSK124Command_Archive[i]._AttributesArray.GetCount(); j++)
                {
                    
                    ItemAttributesSk124 iAttr = _ItemAttributesSK124Command_Archive[i]._AttributesArray.GetAt(j);

                    // Same lock on the item's command list as in Execute_DA_ClientCommand.
                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cln_cmd = iAttr._DriverItem._clienCmd.GetAt(k);
                            // Answered commands are not collected, so they stop affecting HDA work
                            // and the disconnect check.
                            if (cln_cmd._is_ready)
                                continue;
                
                            switch ((ClientCommand.TType)cln_cmd._type)
                            {
                            
                                // Direct reads and writes are handled by Execute_DA_ClientCommand,
                                // which scans only the current slots.
                                case ClientCommand.TType.DirectWrite:
                                    break;
                                case ClientCommand.TType.DirectRead:
                                    break;
                                case ClientCommand.TType.Advise:
                                case ClientCommand.TType.HistoryRead:
                                    // A command is urgent when its mandatory history part is
                                    // unfinished (0) or it is advising now (1). Urgent commands
                                    // force a catalog re-read on every HDA pass.
                                    if (cln_cmd._IsHDAMandatoryFinished==0 || cln_cmd._IsAdvisingNow == 1)
                                        _need_read_hda_cmd_immediatelly_cnt++;
                                    // Unfinished mandatory history keeps the device from reporting
                                    // that it is ready to disconnect.
                                    if (cln_cmd._IsHDAMandatoryFinished == 0)
                                        new_HDACommandsInUse++;

                                    _cmd_array_hda[i].Add(cln_cmd);
                                    _hda_cmd_cnt++;
                                    break;
                                // Any other command type stops the sort with an exception.
                                default:
                                    throw new UserException(string.Format("Generation8_Sk124_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
                            }
                        }
                    }
                }
            }

            _HDACommandsInUse = new_HDACommandsInUse;
        }

        /// <summary>
        /// Returns 0 while any collected HDA command is unfinished, and 1 otherwise. The value
        /// reflects the last SortHDAItems run.
        /// </summary>
        public override int CheckReady4Disconnect()
        {
            if (_HDACommandsInUse != 0)
                return 0;
            return 1;
        }

        /// <summary>
        /// Removes the first attribute entry whose DriverItem is the same object as element,
        /// looking in the current list first and then the archive list.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i = 0, j = 0;

            for (i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk124 iAttr = _attributesArrayAll_Current.GetAt(i);
                if (iAttr._DriverItem == element)
                {
                    _attributesArrayAll_Current.Remove(iAttr);
                    // i = -1 is used as a "found" flag; the search then ends without looking at
                    // the archive list.
                    i = -1;
                    break;
                }
            }

            // An element found among current items is not searched for among archive items.
            if (i < 0)
                return;

            for (j = 0; j < _attributesArrayAll_Archive.GetCount(); j++)
            {
                ItemAttributesSk124 iAttr = _attributesArrayAll_Archive.GetAt(j);
                if (iAttr._DriverItem == element)
                {
                    _attributesArrayAll_Archive.Remove(iAttr);
                    j = -1;
                    break;
                }
            }
        }

        /// <summary>
        /// Manual control items always have item number 0. The name picks the item type, and they
        /// are the only source that WriteDataGroupByType can write.
        /// </summary>
        public void ParseManualManage(DriverItem item, ItemAttributesSk124 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = MelleTro.BIG_SOURCE_NAME.MANUAL_MANAGE;
            IProperty propInterval = item._options.Properties.Find("Interval");
            if (propInterval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)propInterval.Value;
            iAttr._ItemNumber = 0;

            switch (kind)
            {
                case "MechType":
                    iAttr._ItemType = (int)MelleTro.MANUAL_MANAGE_TYPE.MECH_TYPE;
                        break;
                case "MechNo":
                    iAttr._ItemType = (int)MelleTro.MANUAL_MANAGE_TYPE.MECH_NO;
                    break;
                case "Cmd":
                    iAttr._ItemType = (int)MelleTro.MANUAL_MANAGE_TYPE.CMD;
                    break;
                case "Tout":
                    iAttr._ItemType = (int)MelleTro.MANUAL_MANAGE_TYPE.TOUT;
                    break;

                case "Exe":
                    iAttr._ItemType = (int)MelleTro.MANUAL_MANAGE_TYPE.EXE;
                    break;
                case "Result":
                    iAttr._ItemType = (int)MelleTro.MANUAL_MANAGE_TYPE.RESULT;
                    break;

                // Names not listed fall back to MECH_TYPE instead of raising an exception.
                default:
                    iAttr._ItemType = (int)MelleTro.MANUAL_MANAGE_TYPE.MECH_TYPE;
                    break;
            }
        }
        /// <summary>
        /// Values are decoded by _Sk124 from its stored manual control data.
        /// </summary>
        public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk124 iAttr)
        {
            return _Sk124.GetOpcValueByItem4ManualManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Sends all manual control values staged by PrepareAndControlWriteItem in one exchange and
        /// returns the protocol result; 0 means failure.
        /// </summary>
        public int WriteManualManage()
        {
            return _Sk124.WriteManualManage();
        }

        #endregion
    }
}
