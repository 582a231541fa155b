/*
 * Runs one device for an OPC server: it builds a CTorriRo protocol object over the base class's
 * Modbus buffers, connects through a fixed chain of device reads, and then serves OPC requests
 * from a repeating work loop. Configured items are parsed from their kind strings into
 * ItemAttributesSk321RTP records. Chrono (archive) items go to one list and Bounds (current) items
 * to another. WorkLoop sorts these lists into nine per-source slots whenever change counters move.
 * From the slots it serves direct reads and writes, timed subscription reads and HDA archive
 * commands. GetConnect must reach WORK status before WorkLoop does anything, and any failed device
 * exchange drops the device back to SKIP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using Torleria.OPC.Generation8;
using SpeconDevice;
using TorriRo;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk321RTP
{
    /// <summary>
    /// Specializes the base device class for one device type. Values are read from and written to
    /// the single CTorriRo instance, and this class only routes OPC items and commands to it by
    /// source type. The base-class state it uses (_io, _Status, _connectionStatus and the change
    /// counters) is set both here and by WorkLoop's callers.
    /// </summary>
    class Generation8_Sk321RTP_Device : Torleria.OPC.Generation8.Specon.Generation8_Specon_Device
    {
        /// <summary>
        /// Обязательно иметь экземпляр класса СПЕКОНа
        /// </summary>
        public TorriRo.CTorriRo _Sk321RTP;

        /// <summary>
        /// Переменные для обработки опроса
        /// </summary>
        //-------------------------------------------------------------------------
        private int _SuccessConnectCnt;                                 // Число успешных соединений с устройством
        /// <summary>
        /// SortHDAItems recounts this on every regroup. Any nonzero value makes
        /// Execute_HDA_ClientCommand re-read the archive catalog on every pass instead of waiting
        /// 30 seconds between catalog reads.
        /// </summary>
        public ulong _need_read_hda_cmd_immediatelly_cnt;               // Число HDA-запросов, требующих немедленного выполнения
        /// <summary>
        /// Set by SortHDAItems to the number of Advise and HistoryRead commands grouped into
        /// _cmd_array_hda. While it is zero, WorkLoop and Execute_HDA_ClientCommand skip all
        /// archive work.
        /// </summary>
        public ulong _hda_cmd_cnt;                                      // Число HDA-запросов фонового сканирования для Rtp-конфигурации
        /// <summary>
        /// Counts only the HDA commands whose mandatory part is not finished. CheckReady4Disconnect
        /// refuses a disconnect while this is nonzero.
        /// </summary>
        public ulong _HDACommandsInUse;                                 // Число HDA-запросов, требующих обработки
        /// <summary>
        /// Recounted only when SortItemAttributesByCommand runs with CheckSubscribePeriod above 0,
        /// which happens for the current list. WorkLoop calls ReadSubscribeValues only while this
        /// count is above zero.
        /// </summary>
        public ulong _subscribed_da_cnt;                                // Число DA-запросов, требующих подписки
        //-------------------------------------------------------------------------

        /// <summary>
        /// Массивы всех ItemAttributes, полученных в ParseItemAttributes
        /// 0 - Обрабатываются для текущей записи
        /// 1 - Обрабатываются для записей из архива
        /// </summary>
        public ItemAttributesSk321RTPArray _attributesArrayAll_Current = new ItemAttributesSk321RTPArray();
        /// <summary>
        /// Holds one slot per BIG_SOURCE_NAME value, and the value cast to int is used as the
        /// index. Every source sorted into these arrays must therefore be below 9. SIZE is skipped
        /// before indexing. Each slot gathers the attributes of one source, and for the current
        /// list it also keeps the slot's minimum subscription interval and last read time.
        /// </summary>
        public ItemAttributesSK321RTPCommand[] _ItemAttributesSK321RTPCommand_Current = new ItemAttributesSK321RTPCommand[9];
        public ItemAttributesSk321RTPArray _attributesArrayAll_Archive = new ItemAttributesSk321RTPArray();
        public ItemAttributesSK321RTPCommand[] _ItemAttributesSK321RTPCommand_Archive = new ItemAttributesSK321RTPCommand[9];

        /// <summary>
        /// Holds the pending Advise and HistoryRead commands for each source slot. SortHDAItems
        /// rebuilds these lists from the archive slots, and Execute_HDA_ClientCommand walks them on
        /// each pass.
        /// </summary>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[9];

        // Разрешение обработки ОРС-запросов
        private int _daCommandsEnabled = 1;
        /// <summary>
        /// WorkLoop checks each of these flags for a value above zero before it runs the matching
        /// stage. Setting a flag to 0 skips that stage without affecting the others.
        /// </summary>
        private int _hdaCommandsEnabled = 1;
        private int _subscribeReadEnabled = 1;


        /// <summary>
        /// Every slot of the three arrays is filled before InitSpeconDriver runs. This lets the
        /// sorting and command loops index any slot without a null check. _Sk321RTP stays null
        /// until the last call of this constructor.
        /// </summary>
        public Generation8_Sk321RTP_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            // A zero count tells GetConnect that this is the object's first connection attempt,
            // which changes the argument it passes to ClearData.
            _SuccessConnectCnt = 0;
           
            // This name appears in every log line written by the read wrappers, along with the net
            // address.
            _StrDeviceTypeName = "СПЕКОН СК-321 РТП";

            for (int i = 0; i < _ItemAttributesSK321RTPCommand_Current.Length; i++)
            {
                _ItemAttributesSK321RTPCommand_Current[i] = new ItemAttributesSK321RTPCommand();
            }
            for (int i = 0; i < _ItemAttributesSK321RTPCommand_Archive.Length; i++)
            {
                _ItemAttributesSK321RTPCommand_Archive[i] = new ItemAttributesSK321RTPCommand();
            }
            for (int i = 0; i < _cmd_array_hda.Length; i++)
            {
                _cmd_array_hda[i] = new ClientCommandArray();
            }



            // At this point _NetAddress and _ModbusType still hold their construction-time values.
            // GetConnect overwrites the net number, protocol type and Modbus type on _io before
            // every connection attempt.
            InitSpeconDriver();
        }

        ~Generation8_Sk321RTP_Device()
        {
        }

        /// <summary>
        /// Runs five device reads in a fixed order: version info, RAM checksums, external devices,
        /// physical channels and the archive catalog. The first read that returns 0 ends the
        /// attempt with connection value 0, status SKIP and a return of 0. Only a full pass copies
        /// the data, sets WORK, signals _deviceConnected and counts the success.
        /// </summary>
        public override int GetConnect()
        {
            _io.m_NetNum = (byte)_NetAddress;
            _io.m_ProtocolType = _ProtocolType;
            _io.m_ModbusType = _ModbusType;
            AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            // Resetting the time to zero marks the archive catalog as never read.
            // ReadArchiveInfo_RAM stamps the time again when it runs, so the zero remains only if
            // an earlier step in this sequence fails.
            _LastReadArchInfoTime = new DateTime(0);
            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;
            _HDACommandsInUse = 0;
            _OnChangeCnt = 0;
            // Each Prev counter is set to 0xFFFFFFFF while its live counter is reset to 0. The
            // pairs are therefore always unequal, so the first WorkLoop pass after a connect
            // re-sorts the current items, the archive items and the HDA commands.
            _PrevOnChangeCnt = 0xFFFFFFFF;
            _HDACommandChangeCnt = 0;
            _PrevHDACommandChangeCnt = 0xFFFFFFFF;
            _ChildrenCnt = 0;
            _PrevChildrenCnt = 0xFFFFFFFF;
            // ClearData receives 1 only while no connection has succeeded yet during this object's
            // life. It receives 0 on every reconnect after that.
            _Sk321RTP.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);

            // Чтение и обработка информации об устройстве
            if (ReadVersionInfo() == 0)
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }

            // Чтение и обработка контрольных сумм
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

            // Чтение информации об архиве
            if (ReadArchiveInfo_RAM(1) == 0)
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }

            // Копирование данных во временные структуры опроса
            _Sk321RTP.CopyAllData();

            _connectionStatus.m_Value = 1;
            _Status = Status.WORK;
            // _deviceConnected is signalled only after status is WORK and the connection value is
            // 1, so anything that wakes on it sees the working state.
            _deviceConnected.Set();
            _ConnectedTime = DateTime.Now;
            // The count is raised only here, on a fully successful connection. From then on, later
            // calls to GetConnect pass 0 to ClearData.
            _SuccessConnectCnt++;
            AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return 1;
        }

        /// <summary>
        /// Does nothing and returns 1 unless status is WORK. Otherwise it regroups items and
        /// commands only when the change counters moved, and then runs the DA, HDA and subscription
        /// stages in that order. It always returns 1, so failures show up only through _Status and
        /// _connectionStatus.
        /// </summary>
        public override int WorkLoop()
        {
            if (_Status != Status.WORK)
            {
                return 1;
            }

            // Подготовка структур опроса по времени ОРС-запроса
            ulong LocalHDACommandChangeCnt = _HDACommandChangeCnt;
            // The counters are copied before they are compared, and the copies are what get stored
            // as Prev. GetItemRequiredOperation can raise _HDACommandChangeCnt later in this same
            // pass. Such a change then still differs from Prev on the next pass and triggers a
            // regroup.
            ulong on_change_cnt = _OnChangeCnt;
            ulong children_cnt = _ChildrenCnt;
            // Current items are re-sorted after an on-change or a children change. The 1 passed
            // for this list makes the sort also recount subscribed items and their minimum
            // intervals.
            if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
            {
                lock (_attributesArrayAll_Current)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK321RTPCommand_Current, 1);
                }
            }
            // Archive items depend only on the set of children, so they are re-sorted only when
            // the children count moves. The 0 passed leaves the subscription counters untouched.
            if (_ChildrenCnt != _PrevChildrenCnt)
            {
                lock (_attributesArrayAll_Archive)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK321RTPCommand_Archive, 0);
                }
            }
            // SortHDAItems reads the archive slots, so it runs after the archive sort above and
            // sees any items that sort has just placed.
            if (LocalHDACommandChangeCnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
            {
                SortHDAItems();
            }
            // The snapshots, not the live counters, become the new Prev values. Anything that
            // changed after the snapshot is therefore picked up on the next pass.
            _PrevOnChangeCnt = on_change_cnt;
            _PrevChildrenCnt = children_cnt;
            _PrevHDACommandChangeCnt = LocalHDACommandChangeCnt;

            // Обработка ОРС-запросов
            if (_daCommandsEnabled > 0)
            {
                // Direct reads and writes are served on every pass. HDA commands run only when
                // there is at least one archive attribute and at least one grouped HDA command.
                // Subscription reads run only when some current item has a nonzero interval.
                Execute_DA_ClientCommand();
            }
            if (_hdaCommandsEnabled > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
            {
                Execute_HDA_ClientCommand();
            }
            if (_subscribeReadEnabled > 0 && _subscribed_da_cnt > 0)
            {
                ReadSubscribeValues();
            }

            return 1;
        }

        /// <summary>
        /// Connection values are tried first, and a non-null result from
        /// GetOpcValueByItem4Connection is returned at once. Other items are dispatched by source
        /// through their attributes. A source without a case here leaves the value null, and the
        /// null is returned as is.
        /// </summary>
        public override OpcValue GetOpcValueByItem(/*in*/DriverItem item)
        {
            // A null item throws a UserException before any lookup is made.
            if (item == null) throw new UserException("Недопустимое значение параметра!", _Services);

            ItemAttributesSk321RTP iAttr = null;

            // Теперь получим значение
            OpcValue value = GetOpcValueByItem4Connection(/*in*/ item);
            if (value != null) return value;

            iAttr = (ItemAttributesSk321RTP)item._iAttr;
            // An item that was never parsed has no attributes to dispatch on, so it throws a
            // UserException naming its kind.
            if (iAttr == null) throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);

            switch (iAttr._bigSourceName)
            {
                case TorriRo.BIG_SOURCE_NAME.DEVICE_INFO:
                    value = GetOpcValueByItem4DeviceInfo(iAttr);
                    break;
                case TorriRo.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    value = GetOpcValueByItem4ManualManage(iAttr);
                    break;
                case TorriRo.BIG_SOURCE_NAME.CURRENT_RECORD:
                // All four record sources go to one method. That method reads only current records
                // from the device and answers the archive ones with a fixed pointer to HDA.
                case TorriRo.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case TorriRo.BIG_SOURCE_NAME.REGISTER_RECORD:
                case TorriRo.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    value = GetOpcValueByItem4Record(iAttr);
                    break;
                //---------------------------------------------------------
                case TorriRo.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                    value = GetOpcValueByItem4ChangeBdRecord(iAttr);
                    break;
                case TorriRo.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    value = GetOpcValueByItem4AdminEventRecord(iAttr);
                    break;
                //---------------------------------------------------------
                default:
                    break;
            }

            return value;
        }

        //======================================================
        // Общение с прибором
        //======================================================

        public void InitSpeconDriver()
        {
            // Sets up the I/O parameter block the protocol object is built on. It points at the
            // base class's receive and transmit buffers and connection status, and it routes
            // outgoing queries through TransmitBuffer.
            _io = new Globals.CModbusManager.TIOParameters();

            // Заполняем данные о буфере
            _io.m_RxBinBuf = _inBuffer;
            _io.m_RxBinLen = _nBytesRead;
            _io.m_TxBinBuf = _outBuffer;
            _io.m_TxBinLen = _poketLength;

            // Заполняем сетевые данные
            _io.m_IsConnected = _connectionStatus;
            _io.m_NetNum = (byte)_NetAddress;
            // Modbus RTU is only the initial protocol; GetConnect replaces it with _ProtocolType.
            _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
            _io.m_ModbusType = _ModbusType;

            // Общее
            _io.m_pService = _Services;
            // CTorriRo sends every request through this device's TransmitBuffer method, so all
            // device traffic passes through the base class's transport.
            _io.m_pSendQueryTo = TransmitBuffer;

            // The protocol object is created last, after every _io field it may use has been
            // filled in.
            _Sk321RTP = new TorriRo.CTorriRo(_io);
        }

        // Чтение информации об устройстве
        public int ReadVersionInfo()
        {
            // Logs the attempt and returns CTorriRo's result unchanged. Both GetConnect and
            // ReReadDataGroupByType treat 0 as a failed exchange.
            AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk321RTP.ReadVersionInfo();
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk321RTP iAttr)
        {
            // Forwards the item type, item number and full kind string to CTorriRo, which returns
            // the OPC value for the device-info field.
            return _Sk321RTP.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Re-reads the device data behind one source group. Connection parameters and manual
        /// management need no device exchange and report 1. Device info re-reads the version, and
        /// current record reads the current working record. Any other type is logged but still
        /// returns 1. For example, after a manual-management write this returns 1 without another
        /// device exchange.
        /// </summary>
        public int ReReadDataGroupByType(TorriRo.BIG_SOURCE_NAME type)
        {
            int iReturn = 1;
            switch (type)
            {
                case TorriRo.BIG_SOURCE_NAME.CONNECTION_PARAMS:
                    iReturn = 1;
                    break;
                case TorriRo.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    iReturn = 1;
                    break;
                case TorriRo.BIG_SOURCE_NAME.DEVICE_INFO:
                    iReturn = ReadVersionInfo();
                    break;
                case TorriRo.BIG_SOURCE_NAME.CURRENT_RECORD:
                    iReturn = ReadCurrentRecordClassicModbus();
                    break;
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;
            }
            return iReturn;
        }

        /// <summary>
        /// For each of the nine current slots that has a nonzero minimum interval and at least one
        /// item, it checks whether that interval has passed since the slot's last read. For
        /// example, with a 5 s interval and a last read 4 s ago the slot is skipped, and at 5 s it
        /// is served. Only CURRENT_RECORD causes a device read. Other slots simply restamp
        /// _LastTime.
        /// </summary>
        public int ReadSubscribeValues()
        {
            int i = 0;

            if (_Status != Status.WORK) return 1;

            for (i = 0; i < 9; ++i)
            {
                if (_ItemAttributesSK321RTPCommand_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesSK321RTPCommand_Current[i]._AttributesArray.GetCount() > 0)
                {
                    TimeSpan tspan = DateTime.Now - _ItemAttributesSK321RTPCommand_Current[i]._LastTime;

                    if (tspan >= _ItemAttributesSK321RTPCommand_Current[i]._MinInterval)
                    {
                        int readValGroupByType_RetVal = 1;
                        // Slot index i equals the source value because SortItemAttributesByCommand
                        // stores each attribute at (int)_bigSourceName.
                        TorriRo.BIG_SOURCE_NAME bigType = (TorriRo.BIG_SOURCE_NAME)i;
                        if (bigType == TorriRo.BIG_SOURCE_NAME.CURRENT_RECORD)
                        {
                            readValGroupByType_RetVal = ReReadDataGroupByType((TorriRo.BIG_SOURCE_NAME)i);
                        }
                        // A nonzero result restamps the slot, which restarts its interval. A zero
                        // result sets the device to SKIP and ends the pass without restamping.
                        if (readValGroupByType_RetVal != 0)
                        {
                            _ItemAttributesSK321RTPCommand_Current[i]._LastTime = DateTime.Now;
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
        /// Serves pending DirectRead and DirectWrite commands slot by slot, with one device
        /// exchange per slot and direction. Commands are gathered from each item's command list
        /// under that list's lock. Advise and HistoryRead are left for the HDA path, and an unknown
        /// type throws. Writes are handled before reads within a slot. The method always returns 1,
        /// because results are reported through each command's _result_code.
        /// </summary>
        public int Execute_DA_ClientCommand()
        {
            int nRetVal = 1;
            int i = 0, k = 0, m = 0;

            if (_Status != Status.WORK) return 1;
            //-----------------------------------------------------
            for (i = 0; i < 9; ++i)
            {
                // Fresh arrays are built for each slot, so commands from one source are never
                // answered by another source's exchange.
                ClientCommandArray cmdReadArray = new ClientCommandArray();
                ClientCommandArray cmdWriteArray = new ClientCommandArray();
                // attribWriteArray grows in step with cmdWriteArray, so index j pairs each write
                // command with the attributes of the item it belongs to.
                ItemAttributesSk321RTPArray attribWriteArray = new ItemAttributesSk321RTPArray();
                k = 0;
                for (k = 0; k < _ItemAttributesSK321RTPCommand_Current[i]._AttributesArray.GetCount(); k++)
                {
                    ItemAttributesSk321RTP iAttr = _ItemAttributesSK321RTPCommand_Current[i]._AttributesArray.GetAt(k);
                    // The item's command list is locked while it is scanned. This keeps the list
                    // from changing in the middle of the scan.
                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (m = 0; m < iAttr._DriverItem._clienCmd.GetCount(); ++m)
                        {
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(m);
                            // Commands that are already answered are left alone, so they are never
                            // counted or answered a second time.
                            if (cmd._is_ready) continue;

                            switch (cmd._type)
                            {
                                case ClientCommand.TType.Advise:
                                case ClientCommand.TType.HistoryRead:
                                    break;
                                case ClientCommand.TType.DirectWrite:
                                    cmdWriteArray.Add(cmd);
                                    attribWriteArray.Add(iAttr);
                                    break;
                                case ClientCommand.TType.DirectRead:
                                    cmdReadArray.Add(cmd);
                                    break;
                                default:
                                    throw new UserException(string.Format("Generation8_Sk321RTP_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
                            }
                        }
                    }
                }
                // =============================================================================================================
                //  WRITE
                // =============================================================================================================
                if (cmdWriteArray.GetCount() != 0)
                {
                    int j = 0, wCount = 0;

                    // Обработка массива ожидающих обработки и произведение записи для каждого элемента
                    for (j = 0; j < cmdWriteArray.GetCount(); ++j)
                    {
                        ClientCommand cmd = cmdWriteArray.GetAt(j);
                        // The return codes are handled as follows. -1 finishes the command with
                        // result 0 and no device write. 0 finishes it with E_FAIL. 1 counts it
                        // toward the group write. Any other value neither finishes nor counts the
                        // command, and it is answered below only if another command in the same
                        // slot triggers a write.
                        int writeItemRes = PrepareAndControlWriteItem(attribWriteArray.GetAt(j), cmd._writing_value);
                        switch (writeItemRes)
                        {
                            case -1:
                                cmdWriteArray.GetAt(j)._result_code = 0;
                                cmdWriteArray.GetAt(j)._is_ready = true;
                                break;
                            case 0:
                                cmdWriteArray.GetAt(j)._result_code = (int)OPCError.E_FAIL;
                                cmdWriteArray.GetAt(j)._is_ready = true;
                                break;
                            case 1:
                                wCount++;
                                break;
                            default:
                                break;
                        }
                    }
                    // Если в массиве есть хоть один элемент требующий записи
                    if (wCount > 0)
                    {
                        int wResult = 0;

                        nRetVal = 1;
                        // Only MANUAL_MANAGE has a group write. Any other slot logs a message and
                        // returns 0, so its counted commands end with E_FAIL.
                        nRetVal = WriteDataGroupByType((TorriRo.BIG_SOURCE_NAME)i);
                        if (nRetVal > 0)
                        {
                            // After a successful write the group is re-read and copied through
                            // CopyStructsByType. nRetVal then holds the re-read result, so a good
                            // write followed by a failed re-read still reports E_FAIL. The copy's
                            // return value does not affect the result.
                            nRetVal = ReReadDataGroupByType((TorriRo.BIG_SOURCE_NAME)i);
                            CopyStructsByType((TorriRo.BIG_SOURCE_NAME)i);
                        }
                        // 0 is the success code given to OPC. E_FAIL is used when the write or the
                        // re-read returned 0 or less.
                        wResult = nRetVal > 0 ? 0 : (int)OPCError.E_FAIL;

                        for (j = 0; j < cmdWriteArray.GetCount(); ++j)
                        {
                            ClientCommand cmd = cmdWriteArray.GetAt(j);
                            // Commands that the first loop already finished keep their own codes.
                            // Only the counted (and any undecided) commands receive the group
                            // result.
                            if (cmd._is_ready) continue;

                            cmdWriteArray.GetAt(j)._result_code = wResult;
                            cmdWriteArray.GetAt(j)._is_ready = true;
                        }
                    }
                }
                // =============================================================================================================
                //  READ
                // =============================================================================================================
                if (cmdReadArray.GetCount() != 0)
                {
                    int j = 0, rResult = 0;

                    nRetVal = 1;
                    // A single re-read serves every pending read in the slot. Each command
                    // receives only the shared result code, and no value is stored in it here.
                    nRetVal = ReReadDataGroupByType((TorriRo.BIG_SOURCE_NAME)i);
                    rResult = nRetVal > 0 ? 0 : (int)OPCError.E_FAIL;
                    
                    // Обработка массива ожидающих обработки и произведение получения для каждого элемента
                    for (j = 0; j < cmdReadArray.GetCount(); ++j)
                    {
                        cmdReadArray.GetAt(j);
                        cmdReadArray.GetAt(j)._result_code = rResult;
                        cmdReadArray.GetAt(j)._is_ready = true;
                    }
                }
                // =============================================================================================================
            }
            //-----------------------------------------------------
            return 1;
        }

        /// <summary>
        /// Forwards the value together with the item's source, type, number and kind to CTorriRo.
        /// Execute_DA_ClientCommand interprets the -1, 0 and 1 return codes.
        /// </summary>
        public int PrepareAndControlWriteItem(ItemAttributesSk321RTP iAttr, Object write_value)
        {
            return _Sk321RTP.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        public int WriteDataGroupByType(TorriRo.BIG_SOURCE_NAME type)
        {
            // The write result is passed on unchanged. Execute_DA_ClientCommand treats a value
            // above 0 as a successful write.
            int writeIsNeed = 0;
            switch (type)
            {
                case TorriRo.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    writeIsNeed = WriteManualManage();
                    break;
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для записи!");
                    return 0;
            }
            return writeIsNeed;
        }

        public int CopyStructsByType(TorriRo.BIG_SOURCE_NAME type)
        {
            // Copies the freshly read data of one source group inside CTorriRo. It is called only
            // after a successful group write and re-read.
            return _Sk321RTP.CopyStructsByType(type);
        }

        // Разбор значений полученных для переменной
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            // Only ITEM kinds are parsed into attributes. A kind value of 0, GROUP or any other
            // kind throws a UserException that names the item's kind.
            if (item == null) throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);

            Common.KindOfItem tKind = GetKindOfItem(item._options);
            if ((int)tKind == 0)
                throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
            else if (tKind == Common.KindOfItem.GROUP)
                throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
            else if (tKind == Common.KindOfItem.ITEM)
                return ParseItemAttributes(item);
            else
                throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
        }

        // Разбор атрибутов для переменной
        public ItemAttributesSk321RTP ParseItemAttributes(DriverItem item)
        {
            // Connection items are recognised by four fixed kind names. Every other kind must
            // start with "DriverItem___" or "Group___", followed by an "AllVariables." section,
            // and each prefix is stripped in turn. For example,
            // "DriverItem___AllVariables.Record.Current.AnalogParams.3" becomes "AnalogParams.3".
            // ParseRecord then gives it ANALOG_VALUES, item number 2, Bounds type and the current
            // list.
            string kind = item._options.Kind;

            ItemAttributesSk321RTP iAttr = new ItemAttributesSk321RTP(item);
            // The period is cleared first, so an item is subscribed only if its parser finds an
            // "Interval" property. Connection items never are. The sort counts only nonzero
            // periods.
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

            if (item._options.Kind == "Connection")
            {
                // The device's net address is taken from the connection item's "NetAddress"
                // property. GetConnect copies it into _io on the next attempt.
                IProperty prop = item._options.Properties.Find("NetAddress");
                if(prop == null)
                    new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
                else _NetAddress = (int)prop.Value;

                // Connection items are typed Bounds, so they land in the current list where
                // CheckBeforeModemConnect looks for them.
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = TorriRo.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = (int)CONNECTION_PARAMS_TYPE.CONNECTION_STATE;
            }
            else if (item._options.Kind == "ModemConnected")
            {
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = TorriRo.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = (int)CONNECTION_PARAMS_TYPE.MODEM_CONNECTED;
            }
            else if (item._options.Kind == "Ready4Disconnect")
            {
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = TorriRo.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = (int)CONNECTION_PARAMS_TYPE.MODEM_CONNECTED;
            }
            else if (item._options.Kind == "CanDisconnect")
            {
                iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                iAttr._bigSourceName = TorriRo.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                iAttr._ItemType = (int)CONNECTION_PARAMS_TYPE.CAN_DISCONNECT;
            }
            else
            {
                if (kind.StartsWith("DriverItem___"))
                {
                    kind = kind.Replace("DriverItem___", "");
                }
                else if (kind.StartsWith("Group___"))
                {
                    kind = kind.Replace("Group___", "");
                }
                else throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);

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
                    // These defaults are overwritten by every branch below that does not throw.
                    SpeconDevice.ARCHIVE_TYPE as_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                    TorriRo.BIG_SOURCE_NAME bs_type = TorriRo.BIG_SOURCE_NAME.SIZE;

                    kind = kind.Replace("AllVariables.Record.", "");

                    if (kind.StartsWith("Current."))
                    {
                        as_type = SpeconDevice.ARCHIVE_TYPE.Bounds;
                        bs_type = TorriRo.BIG_SOURCE_NAME.CURRENT_RECORD;
                        kind = kind.Replace("Current.", "");
                    }
                    else if (kind.StartsWith("ArchiveCurrent."))
                    {
                        as_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        bs_type = TorriRo.BIG_SOURCE_NAME.ARCHIVE_RECORD;
                        kind = kind.Replace("ArchiveCurrent.", "");
                    }
                    else if (kind.StartsWith("ArchiveRegister."))
                    {
                        as_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        bs_type = TorriRo.BIG_SOURCE_NAME.REGISTER_RECORD;
                        kind = kind.Replace("ArchiveRegister.", "");
                    }
                    else if (kind.StartsWith("ArchiveChangeBD."))
                    {
                        as_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        bs_type = TorriRo.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
                        kind = kind.Replace("ArchiveChangeBD.", "");
                    }
                    else if (kind.StartsWith("ArchiveAdminEvent."))
                    {
                        as_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        bs_type = TorriRo.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
                        kind = kind.Replace("ArchiveAdminEvent.", "");
                    }
                    else if (kind.StartsWith("ArchiveNs."))
                    {
                        as_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        bs_type = TorriRo.BIG_SOURCE_NAME.NS_ARCH_RECORD;
                        kind = kind.Replace("ArchiveNs.", "");

                        // The NS archive kind carries a 1-based file number before the next dot,
                        // and it is stored 0-based. For example, "ArchiveNs.2.Chrono.1" gives file
                        // number 1 and passes "Chrono.1" on to ParseRecord. A missing dot throws a
                        // UserException. A non-numeric file number throws a FormatException from
                        // int.Parse.
                        int n_pos = kind.IndexOf(".");
                        if (n_pos == -1)
                            throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

                        String strNum = kind.Substring(0, n_pos);
                        kind = kind.Remove(0, n_pos + 1);

                        iAttr._ArchNsFileNum = int.Parse(strNum) - 1;
                    }
                    else
                        throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);

                    // The four record-like sources share ParseRecord. The change-database and
                    // admin-event archives each accept only a text field.
                    switch (bs_type)
                    {
                        case TorriRo.BIG_SOURCE_NAME.CURRENT_RECORD:
                        case TorriRo.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                        case TorriRo.BIG_SOURCE_NAME.REGISTER_RECORD:
                        case TorriRo.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                            ParseRecord(item, iAttr, kind, as_type, bs_type);
                            break;
                        //-------------------------------------------------------------------
                        case TorriRo.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                            ParseChangeBdRecord(item, iAttr, kind, as_type, bs_type);
                            break;
                        case TorriRo.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                            ParseAdminEventRecord(item, iAttr, kind, as_type, bs_type);
                            break;
                        //-------------------------------------------------------------------
                        default:
                            throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
                    }

                }
                else
                    throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
            }

            // Добавим в массив атрибутов
            if(iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
                _attributesArrayAll_Archive.Add(iAttr);
            else
                _attributesArrayAll_Current.Add(iAttr);
            // Chrono items go to the archive list and all other items go to the current list. The
            // total count is recomputed from both lists after each addition.
            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();
            return iAttr;
        }

        // Разбор значений прочитанных с устройства данных
        public override int Read(DriverItem item)
        {
            // Returns 0 for every item that is not Bounds, which means archive items, and 1
            // otherwise. It reads no device data itself.
            ItemAttributesSk321RTP iAttr = (ItemAttributesSk321RTP)item._iAttr;
            if (iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
            {
                return 0;
            }
            return 1;
        }

        // Разбор значений записываемых на устройство данных
        public int Write(DriverItem item, Object value)
        {
            // Returns 1 only when the item's attributes allow writing. No value is sent to the
            // device here.
            ItemAttributesSk321RTP iAttr = (ItemAttributesSk321RTP)item._iAttr;
            if (!iAttr._WriteEnable)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Device-info items are identified by field name and always use item number 0. An unknown
        /// name gets _ItemType 0 instead of an exception.
        /// </summary>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk321RTP iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = TorriRo.BIG_SOURCE_NAME.DEVICE_INFO;
            IProperty pPeriod = item._options.Properties.Find("Interval");
            // A present "Interval" property makes this a subscribed item. Its period then competes
            // for its slot's minimum interval in SortItemAttributesByCommand.
            if (pPeriod != null) iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)pPeriod.Value;
            iAttr._ItemNumber = 0;

            switch (kind)
            {
                case "DeviceType": iAttr._ItemType = (int)DEVICE_INFO_TYPE.STR_DEVICE_TYPE; break;
                case "SoftwareVersion": iAttr._ItemType = (int)DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION; break;
                case "HardwareVersion": iAttr._ItemType = (int)DEVICE_INFO_TYPE.STR_HARDWARE_VERSION; break;
                case "ByteOrder": iAttr._ItemType = (int)DEVICE_INFO_TYPE.STR_BYTE_ORDER; break;
                case "WordOrder": iAttr._ItemType = (int)DEVICE_INFO_TYPE.STR_WORD_ORDER; break;
                case "ReleaseDate": iAttr._ItemType = (int)DEVICE_INFO_TYPE.STR_RELEASE_DATE; break;
                default: iAttr._ItemType = 0; break;
            }
        }

        /// <summary>
        /// Clears all nine slots and redistributes the attributes by source. When
        /// CheckSubscribePeriod is above 0, it also resets and recounts _subscribed_da_cnt and
        /// keeps the smallest nonzero period per slot as _MinInterval. For example, two
        /// current-record items with periods of 10 s and 3 s give a count of 2 and a slot interval
        /// of 3 s.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk321RTPArray arrayAll,
             ItemAttributesSK321RTPCommand[] ItemAttributesSK321RTPCommand,
             int CheckSubscribePeriod)
        {
            int i = 0, count = 9;

            for (i = 0; i < count; i++)
            {
                ItemAttributesSK321RTPCommand[i].Clear();
            }
            if (CheckSubscribePeriod > 0)
            {
                _subscribed_da_cnt = 0;
            }

            for (i = 0; i < arrayAll.GetCount(); ++i)
            {
                ItemAttributesSk321RTP iAttr = arrayAll.GetAt(i);

                // SIZE is the value left when no source was assigned. Such attributes are kept out
                // of every slot, and indexing by SIZE is never attempted.
                if (iAttr._bigSourceName == TorriRo.BIG_SOURCE_NAME.SIZE)
                {
                    continue;
                }
                ItemAttributesSK321RTPCommand[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);

                if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                {
                    _subscribed_da_cnt++;

                    // A zero _MinInterval counts as not set yet, so the first subscribed item
                    // always sets it and later items only lower it.
                    if (ItemAttributesSK321RTPCommand[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero ||
                        iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK321RTPCommand[(int)iAttr._bigSourceName]._MinInterval)
                    {
                        ItemAttributesSK321RTPCommand[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
                    }
                }
            }
        }

        /// <summary>
        /// Requires at least one communication-settings entry and inspects only the first one. For
        /// the connection type "Модемное", each of the three named kinds must exist among the
        /// current attributes. The first one missing throws a UserException carrying its
        /// description.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            if (_DevCommSettings.Count < 1) throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
            DeviceCommSettings settings = (DeviceCommSettings)_DevCommSettings[0];

            if (settings._ConnectType == "Модемное")
            {
                string[] shouldBeCreatedVars = new string[3] { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] varDescriptions = new string[3] { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };
                int i = 0, j = 0;
                bool finded;

                for (i = 0; i < 3; i++)
                {
                    finded = false;
                    for (j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
                    {
                        // The kind is compared exactly. These three kinds are parsed as Bounds
                        // connection items, which is why only the current list is searched.
                        if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == shouldBeCreatedVars[i])
                        {
                            finded = true;
                            break;
                        }
                    }
                    if (!finded)
                    {
                        throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", varDescriptions[i]), _Services);
                    }
                }
            }
        }

        public int ReadCurrentRecordClassicModbus()
        {
            AddLogString(string.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            // Returns CTorriRo's result unchanged. ReadSubscribeValues treats 0 as a lost
            // connection, and the DA path treats 0 as E_FAIL.
            return _Sk321RTP.ReadCurrentRecordClassicModbus();
        }

        /// <summary>
        /// Sets the source and archive flag and then decodes the field path of a record item.
        /// Numbers in the kind are 1-based and are stored 0-based. Current records get
        /// _IsArchiveItem 0, and the archive, register and NS records get 1. An unknown section
        /// throws a UserException.
        /// </summary>
        public void ParseRecord(DriverItem item, ItemAttributesSk321RTP iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, TorriRo.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            switch (RecType)
            {
                case TorriRo.BIG_SOURCE_NAME.CURRENT_RECORD:
                    iAttr._IsArchiveItem = 0;
                    break;
                //-----------------------------------------------------------
                case TorriRo.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case TorriRo.BIG_SOURCE_NAME.REGISTER_RECORD:
                case TorriRo.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    iAttr._IsArchiveItem = 1;
                    break;
                //-----------------------------------------------------------
            }
            IProperty pPeriod = item._options.Properties.Find("Interval");
            // The "Interval" property applies to archive records as well. Those records are sorted
            // without the subscription count, so for them the period has no effect on
            // ReadSubscribeValues.
            if (pPeriod != null) iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)pPeriod.Value;

            if (kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");
                iAttr._ItemType = (int)RECORD.WORK_CHRONO;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else if (kind.StartsWith("AnalogParams."))
            {
                kind = kind.Replace("AnalogParams.", "");
                iAttr._ItemType = (int)RECORD.ANALOG_VALUES;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else if (kind.StartsWith("AvarPredSit."))
            {
                kind = kind.Replace("AvarPredSit.", "");
                iAttr._ItemType = (int)RECORD.AVAR_PRED_SIT;
                iAttr._ItemNumber = 0;

                // An optional "BitArray_" prefix is dropped, so "AvarPredSit.BitArray_5" and
                // "AvarPredSit.5" both give item number 4.
                if (kind.StartsWith("BitArray_"))
                {
                    kind = kind.Replace("BitArray_", "");
                }
                iAttr._ItemNumber += int.Parse(kind) - 1;
            }
            else if (kind.StartsWith("SysSost."))
            {
                kind = kind.Replace("SysSost.", "");
                iAttr._ItemType = (int)RECORD.SYS_SOST;

                // Unknown SysSost names leave _ItemNumber at whatever value the attributes already
                // held.
                switch (kind)
                {
                    case "String": iAttr._ItemNumber = 0; break;
                    case "Number": iAttr._ItemNumber = 1; break;
                    default: break;
                }
            }
            else if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
            {
                int n_pos = -1;
                int nn1 = 0, nn2 = 0;

                if (kind.StartsWith("SostInputs."))
                {
                    kind = kind.Replace("SostInputs.", "");
                    iAttr._ItemType = (int)RECORD.SOST_INPUTS;
                }
                else
                {
                    kind = kind.Replace("SostOutputs.", "");
                    iAttr._ItemType = (int)RECORD.SOST_OUTPUTS;
                }
                // The kind carries a block number and an element number. With M standing for
                // CTorriRo.m_MaxInOutItemsCnt, "SostInputs.2.BitArray_3" gives nn1 = 1 and nn2 =
                // 2, so the item number is 1 * M + 2. A kind with no dot throws a UserException.
                n_pos = kind.IndexOf(".");
                if (n_pos == -1)
                    throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

                String strN1 = kind.Substring(0, n_pos);
                String strN2 = kind.Substring(n_pos + 1);
                if (strN2.StartsWith("BitArray_"))
                {
                    strN2 = strN2.Replace("BitArray_", "");
                }
                nn1 = int.Parse(strN1) - 1;
                nn2 = int.Parse(strN2) - 1;
                iAttr._ItemNumber = nn1 * TorriRo.CTorriRo.m_MaxInOutItemsCnt + nn2;
            }
            else if (kind.StartsWith("Common."))
            {
                kind = kind.Replace("Common.", "");
                iAttr._ItemType = (int)RECORD.COMMON;

                switch (kind)
                {
                    case "CauseOfAvar": iAttr._ItemNumber = 0; break;
                    case "BlockedZno": iAttr._ItemNumber = 1; break;
                    case "CurrentOper": iAttr._ItemNumber = 2; break;
                    default: break;
                }
            }
            else if (kind.StartsWith("SostReg."))
            {
                kind = kind.Replace("SostReg.", "");
                iAttr._ItemType = (int)RECORD.SOST_REG;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else if (kind.StartsWith("Valve."))
            {
                kind = kind.Replace("Valve.", "");
                iAttr._ItemType = (int)RECORD.SOST_VALVE;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else if (kind.StartsWith("Fun."))
            {
                kind = kind.Replace("Fun.", "");
                iAttr._ItemType = (int)RECORD.SOST_FUN;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else if (kind.StartsWith("Clapper."))
            {
                kind = kind.Replace("Clapper.", "");
                iAttr._ItemType = (int)RECORD.SOST_CLAPPER;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else if (kind.StartsWith("NasosSost."))
            {
                kind = kind.Replace("NasosSost.", "");
                iAttr._ItemType = (int)RECORD.SOST_NASOS;

                // The kind has the form pump number, dot, field name, so "NasosSost.3.Purpose"
                // gives item number 2. The field name must be one of the five listed names and is
                // not stored in the attributes. CTorriRo receives it later through the full kind
                // string.
                int n_pos = kind.IndexOf(".");
                iAttr._ItemNumber = int.Parse(kind.Substring(0, n_pos)) - 1;
                kind = kind.Remove(0, n_pos + 1);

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
                iAttr._ItemType = (int)RECORD.SOST_NASOS_GR;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else
            {
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
            }
        }

        /// <summary>
        /// Only current records are read from CTorriRo. Archive-type records answer a fixed text
        /// with comm-failure quality, which directs DA clients to the HDA path. Any other source
        /// gives 0 with bad quality.
        /// </summary>
        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk321RTP iAttr)
        {
            OpcValue res = null;
            switch (iAttr._bigSourceName)
            {
                case TorriRo.BIG_SOURCE_NAME.CURRENT_RECORD:
                    {
                        res = _Sk321RTP.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                    }
                    break;
                case TorriRo.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case TorriRo.BIG_SOURCE_NAME.REGISTER_RECORD:
                case TorriRo.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    {
                        res = new OpcValue("Use OPC HDA server", OpcQuality.OPC_QUALITY_COMM_FAILURE, DateTime.Now);
                    }
                    break;
                default:
                    {
                        res = new OpcValue(0, OpcQuality.OPC_QUALITY_BAD, DateTime.Now);
                    }
                    break;
            }
            return res;
        }

        //======================================================

        public int ReadCheckSumms_RAM()
        {
            // Returns CTorriRo's result unchanged. GetConnect stops the connection on 0.
            AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk321RTP.ReadCheckSumms_RAM();
        }

        public int ReadExtDevices_FLASH()
        {
            // Returns CTorriRo's result unchanged. GetConnect stops the connection on 0.
            AddLogString(string.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk321RTP.ReadExtDevices_FLASH();
        }

        public int ReadPhysMeans_FLASH()
        {
            // Returns CTorriRo's result unchanged. GetConnect stops the connection on 0.
            AddLogString(string.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk321RTP.ReadPhysMeans_FLASH();
        }

        /// <summary>
        /// The archive catalog is re-read first. It is re-read at once when a command needs
        /// immediate service or the catalog was never read, and otherwise only once more than 30 s
        /// have passed since the last read. Without a re-read the pass returns 1 and the commands
        /// wait. For example, with no urgent commands and a read 20 s ago nothing happens. At 31 s
        /// the catalog is re-read and the commands are processed.
        /// </summary>
        public int Execute_HDA_ClientCommand()
        {
            if (_Status != Status.WORK) return 1;
            if (_hda_cmd_cnt == 0) return 1;

            int i = 0, k = 0;
            // hdaParams starts with no read requested. The first command that asks for a read
            // fixes the read parameters, so at most one archive record is read per pass and other
            // requests wait for later passes.
            SpeconDevice.THDAParams hdaParams = new SpeconDevice.THDAParams();
            hdaParams.m_IsMustRead = 0;
            hdaParams.m_IsMustUpdate = 0;
            hdaParams.m_ArchType = 0;
            hdaParams.m_FileNo = 0;
            hdaParams.m_RecNo = 0;

            if (_need_read_hda_cmd_immediatelly_cnt > 0 ||
                _LastReadArchInfoTime == new DateTime(0) ||
                (_need_read_hda_cmd_immediatelly_cnt == 0 && (DateTime.Now - _LastReadArchInfoTime) > new TimeSpan(0, 0, 30)))
            {
                // При повторном чтении данных об архиве из устройства не сохраняем CurrentInfo в PrevInfo,
                // чтобы а) исключить ситуацию, когда в CurrentInfo уже обновилась структура, а в PrevInfo - нет, и они трактуются как синхронные
                //       б) не повышать избыточность хранения данных об архиве
                if (ReadArchiveInfo_RAM(1) == 0)
                {
                    // A failed catalog read drops the device to SKIP, and no command is examined
                    // in this pass.
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
            }
            else
            {
                return 1;
            }

            for (i = 0; i < 9; ++i)
            {
                for (k = 0; k < _cmd_array_hda[i].GetCount(); ++k)
                {
                    ClientCommand cmd = _cmd_array_hda[i].GetAt(k);
                    // Every pending archive command is examined each pass, so its values and state
                    // advance even when no device read follows.
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (cmd)
                    {
                    SpeconDevice.THDAParams thdap = GetItemRequiredOperation(cmd);
                    if (thdap.m_IsMustUpdate != 0)
                    {
                        // Values that CTorriRo gathered for this command are moved into it before
                        // the read decision is taken, so commands already satisfied finish in this
                        // same pass.
                        UpdateHDAItemClientCmdValue(cmd, thdap);
                    }
                    if (thdap.m_IsMustRead != 0 && hdaParams.m_IsMustRead == 0)
                    {
                        hdaParams = thdap;
                    }
                    }
                }
            }
            if (hdaParams.m_IsMustRead != 0)
            {
                // A failed record read makes this method return 0. Unlike a catalog failure, it
                // leaves the status at WORK.
                if (ReadArchiveRecordClassicModbus(hdaParams) < 1)
                {
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Builds the HDA parameters from the command's time range and saved progress and from the
        /// item's source, type, number and kind. CTorriRo then decides whether values must be read
        /// or updated. The four progress fields are copied back to the command. Sources other than
        /// the archive, register, change-database, admin-event and NS records return at once with
        /// no read and no update.
        /// </summary>
        private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            byte OldIsAdvisingNow = 0;
            SpeconDevice.THDAParams hdap = new SpeconDevice.THDAParams();
            ItemAttributesSk321RTP iAttr = (ItemAttributesSk321RTP)cmd._iAttr;
            hdap.m_IsMustRead = 0;
            hdap.m_IsMustUpdate = 0;
            hdap.m_pOPCValues = new System.Collections.ArrayList();
            hdap.m_StartTime = cmd._startTime;
            hdap.m_EndTime = cmd._endTime;
            // The source value itself is carried as the archive type, so CTorriRo picks the
            // archive by the same enum that indexes the slots.
            hdap.m_ArchType = (ushort)iAttr._bigSourceName;
            hdap.m_FileNo = 0;
            hdap.m_RecNo = 0;
            hdap.m_iType = iAttr._ItemType;
            hdap.m_ItemNumber = iAttr._ItemNumber;
            hdap.m_pKind = iAttr._DriverItem._options.Kind;
            hdap.m_IsAdvise = (byte)(cmd._type == ClientCommand.TType.Advise ? 1 : 0);
            hdap.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
            hdap.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
            hdap.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            hdap.m_LastHDATime = cmd._LastHDATime;

            switch (iAttr._bigSourceName)
            {
                case TorriRo.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case TorriRo.BIG_SOURCE_NAME.REGISTER_RECORD:
                case TorriRo.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                case TorriRo.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    hdap.m_FileNo = 0;
                    break;
                case TorriRo.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    // Only the NS archive uses a file number. It is the 0-based value stored by
                    // ParseItemAttributes.
                    hdap.m_FileNo = (ushort)iAttr._ArchNsFileNum;
                    break;
                default:
                    hdap.m_IsMustRead = 0;
                    hdap.m_IsMustUpdate = 0;
                    return hdap;
            }

            // В рздела Архив. подразделы ВРАЗ, ИЗВ и СА есть записи с одним и тем же названием, поэтому определение подраздела для раздела "Архив" 
            // может произойти неверно, если значение isAdvisingNow установленное для предыдущего запроса затерлось и не установилось для нового (для подобных записей это не определяется)
            if (cmd._type == ClientCommand.TType.HistoryRead && (iAttr._bigSourceName == TorriRo.BIG_SOURCE_NAME.CHANGE_BD_RECORD ||
                iAttr._bigSourceName == TorriRo.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD))
            {
                // При воследующих запросах с такими же подразделом и разделом не востанавливаем характеристику IsAdvisingNow, 
                // а при запросе с раздела "Архив", где прошлый подраздел отличается от текущего, востанавливаем
                if (cmd._IsAdvisingNow == 1 && cmd._LastRequest != null &&
                    cmd._LastRequest._ArcType == cmd._arcType && cmd._LastRequest._Rec == cmd._rec && cmd._LastRequest._File == cmd._file)
                {
                    // The flag is set only for a HistoryRead on the change-database or admin-event
                    // archive, while the command is advising and its last request had the same
                    // archive type, record and file.
                    hdap.m_AnotherRecordWSameStructId = 1;
                }
                else
                {
                    hdap.m_AnotherRecordWSameStructId = 0;
                }
            }
            else
            {
                hdap.m_AnotherRecordWSameStructId = 0;
            }

            // The advising state is saved before the call. A change in it raises
            // _HDACommandChangeCnt, which makes WorkLoop regroup the HDA commands on its next
            // pass.
            OldIsAdvisingNow = hdap.m_IsAdvisingNow;
            _Sk321RTP.GetItemRequiredOperation(hdap);
            cmd._IsHDAMandatoryFinished = hdap.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hdap.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = hdap.m_LastHDAIdxOfRec;
            cmd._LastHDATime = hdap.m_LastHDATime;
            if (OldIsAdvisingNow != hdap.m_IsAdvisingNow)
            {
                _HDACommandChangeCnt++;
            }
            return hdap;
        }

        /// <summary>
        /// Appends a new OpcValue for each value that CTorriRo returned and then empties the
        /// returned list. The command becomes ready when this update brought values, or when it
        /// brought none and the previous count was -1. For example, an update with 5 values
        /// finishes the command and stores 5, and a later empty update after 5 leaves it
        /// unfinished.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
        {
            int LastUpdateValCnt = hda_params.m_pOPCValues.Count;

            for (int i = 0; i < hda_params.m_pOPCValues.Count; ++i)
            {
                OpcValue ov = (OpcValue)hda_params.m_pOPCValues[i];
                cmd._OPC_HDA_Values.Add(new OpcValue(ov.Value, ov.Quality, ov.Time));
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
            // The time is stamped after the call whether it succeeded or not, so a failed catalog
            // read also restarts the 30 s wait in Execute_HDA_ClientCommand.
            int blockLoadRetVal = _Sk321RTP.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
            _LastReadArchInfoTime = DateTime.Now;
            return blockLoadRetVal;
        }

        public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
        {
            AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
            // The log line shows the archive type, file and record taken from the parameters. The
            // result is returned unchanged, and a value below 1 is treated as failure.
            return _Sk321RTP.ReadArchiveRecordClassicModbus(hda_params);
        }

        /// <summary>
        /// Change-database items accept only the field "Text", with item number 0. Any other field
        /// throws a UserException.
        /// </summary>
        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk321RTP iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, TorriRo.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty pPeriod = item._options.Properties.Find("Interval");
            if (pPeriod != null) iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)pPeriod.Value;

            if (kind == "Text")
            {
                iAttr._ItemType = (int)TorriRo.CHANGE_BD_RECORD.TEXT;
                iAttr._ItemNumber = 0;
            }
            else
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk321RTP iAttr)
        {
            switch ((TorriRo.CHANGE_BD_RECORD)iAttr._ItemType)
            {
                case TorriRo.CHANGE_BD_RECORD.TEXT:
                    // This text entry is served only through HDA, so a DA read returns a fixed
                    // text with comm-failure quality.
                    return new OpcValue("Use OPC HDA server", OpcQuality.OPC_QUALITY_COMM_FAILURE, DateTime.Now);
                default:
                    return new OpcValue(0, OpcQuality.OPC_QUALITY_BAD, DateTime.Now);
            }
        }

        /// <summary>
        /// Admin-event items follow the same rule: only "Text" is accepted, with item number 0.
        /// </summary>
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk321RTP iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, TorriRo.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty pPeriod = item._options.Properties.Find("Interval");
            if (pPeriod != null) iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)pPeriod.Value;

            if (kind == "Text")
            {
                iAttr._ItemType = (int)TorriRo.ADMIN_RECORD.TEXT;
                iAttr._ItemNumber = 0;
            }
            else
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }

        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk321RTP iAttr)
        {
            switch ((TorriRo.ADMIN_RECORD)iAttr._ItemType)
            {
                case TorriRo.ADMIN_RECORD.TEXT:
                    // This text entry is served only through HDA, so a DA read returns a fixed
                    // text with comm-failure quality. Any other type gives 0 with bad quality.
                    return new OpcValue("Use OPC HDA server", OpcQuality.OPC_QUALITY_COMM_FAILURE, DateTime.Now);
                default:
                    break;
            }
            return new OpcValue(0, OpcQuality.OPC_QUALITY_BAD, DateTime.Now);
        }

        /// <summary>
        /// Rebuilds the nine HDA command lists from the archive slots and resets all three
        /// counters. It skips ready commands and leaves direct commands to the DA path. For
        /// example, take three pending HistoryReads: A is unfinished, B is finished and not
        /// advising, and C is finished and advising. They give _hda_cmd_cnt 3, an immediate count
        /// of 2 (A and C) and 1 command in use (A).
        /// </summary>
        public void SortHDAItems()
        {
            int i = 0, k = 0, n = 0;
            ulong TotalCommandsInUse = 0;

            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;
            for (i = 0; i < 9; i++)
            {
                _cmd_array_hda[i].Clear();
                for (k = 0; k < _ItemAttributesSK321RTPCommand_Archive[i]._AttributesArray.GetCount(); k++)
                {
                    ItemAttributesSk321RTP iAttr = _ItemAttributesSK321RTPCommand_Archive[i]._AttributesArray.GetAt(k);
                    // The item's command list is locked while it is read, the same way the DA path
                    // reads it.
                    lock (iAttr._DriverItem._clienCmd)
                    {
                        for (n = 0; n < iAttr._DriverItem._clienCmd.GetCount(); ++n)
                        {
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(n);

                            if (cmd._is_ready) continue; // Обрабатывается для выполненных ОРС-запросов только когда что-то произошло в сервере и его необходимо очистить

                            switch (cmd._type)
                            {
                                case ClientCommand.TType.DirectWrite:
                                case ClientCommand.TType.DirectRead:
                                    break;
                                case ClientCommand.TType.Advise:
                                case ClientCommand.TType.HistoryRead:
                                    if (cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1)
                                    {
                                        _need_read_hda_cmd_immediatelly_cnt++;
                                    }
                                    if (cmd._IsHDAMandatoryFinished == 0)
                                    {
                                        TotalCommandsInUse++;
                                    }
                                    _cmd_array_hda[i].Add(cmd);
                                    _hda_cmd_cnt++;
                                    break;
                                default:
                                    // Any command type other than the four known ones throws a
                                    // UserException naming the device's kind.
                                    throw new UserException(string.Format("Generation8_Sk321RTP_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
                            }
                        }
                    }
                }
            }
            // The total is stored only after every slot has been scanned, so CheckReady4Disconnect
            // never sees a partial count.
            _HDACommandsInUse = TotalCommandsInUse;
        }

        /// <summary>
        /// Refuses a disconnect while any HDA command counted by the last SortHDAItems still has
        /// its mandatory part unfinished.
        /// </summary>
        public override int CheckReady4Disconnect()
        {
            if (_HDACommandsInUse != 0)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Removes the first attribute of the element from the current list. On a match it sets i
        /// to -1 and breaks, so the archive list is searched only when the current list had no
        /// match. The slot arrays are not touched here, and WorkLoop rebuilds them only when it
        /// sees _ChildrenCnt change.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i = 0;
            for (i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk321RTP iAttr = _attributesArrayAll_Current.GetAt(i);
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
                    ItemAttributesSk321RTP iAttr = _attributesArrayAll_Archive.GetAt(i);
                    if (iAttr._DriverItem == element)
                    {
                        _attributesArrayAll_Archive.Remove(iAttr);
                        i = -1;
                        break;
                    }
                } 
            }
        }

        /// <summary>
        /// Manual-management items are identified by field name and always use item number 0. An
        /// unknown name gets _ItemType 0 instead of an exception.
        /// </summary>
        public void ParseManualManage(DriverItem item, ItemAttributesSk321RTP iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = TorriRo.BIG_SOURCE_NAME.MANUAL_MANAGE;
            IProperty pPeriod = item._options.Properties.Find("Interval");
            if (pPeriod != null) iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)pPeriod.Value;
            iAttr._ItemNumber = 0;

            switch (kind)
            {
                case "MechType": iAttr._ItemType = (int)MANUAL_MANAGE_TYPE.MECH_TYPE; break;
                case "MechNo": iAttr._ItemType = (int)MANUAL_MANAGE_TYPE.MECH_NO; break;
                case "Cmd": iAttr._ItemType = (int)MANUAL_MANAGE_TYPE.CMD; break;
                case "Tout": iAttr._ItemType = (int)MANUAL_MANAGE_TYPE.TOUT; break;
                case "Exe": iAttr._ItemType = (int)MANUAL_MANAGE_TYPE.EXE; break;
                case "Result": iAttr._ItemType = (int)MANUAL_MANAGE_TYPE.RESULT; break;
                default: iAttr._ItemType = 0; break;
            }
        }

        public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk321RTP iAttr)
        {
            // Forwards the item type, number and kind to CTorriRo for the value of one
            // manual-management field.
            return _Sk321RTP.GetOpcValueByItem4ManualManage(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// WriteDataGroupByType calls this only for MANUAL_MANAGE. The result is passed on
        /// unchanged, and a value above 0 counts as a successful write, after which the group is
        /// re-read.
        /// </summary>
        public int WriteManualManage()
        {
            return _Sk321RTP.WriteManualManage();
        }
    }
}
