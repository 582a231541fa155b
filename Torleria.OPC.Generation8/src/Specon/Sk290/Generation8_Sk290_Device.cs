/*
 * Polls one Modbus device through a CSylaNo object, which holds the device data, and serves that
 * data as OPC items. ParseItemAttributes turns item kind strings into attribute records and files
 * each one under current data (Bounds) or archive data (Chrono). Those records are then sorted
 * into eight command groups indexed by source type. GetConnect runs a fixed chain of device reads
 * and switches the status to WORK. WorkLoop re-sorts groups when the change counters differ from
 * their Prev copies, then runs direct reads and writes, history commands and subscription
 * refreshes. Any failed device read sets the status to SKIP, so the later steps of that cycle
 * return early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InSAT.OPC;
using InSAT.MasterOpc.Common;


using Torleria.OPC.Generation8.Common;

using SylaNo;
using InSAT.WinApi;
     
namespace Torleria.OPC.Generation8.Specon.Sk290
{
    /// <summary>
    /// Device object for one instrument. All protocol traffic and data decoding go through _Sk290,
    /// while this class keeps the item bookkeeping and the poll order.
    /// </summary>
    class Generation8_Sk290_Device : Generation8_Specon_Device
    {        
        /// <summary>
        /// Created in InitSpeconDriver over _io, so every read and write it makes uses this
        /// device's buffers and TransmitBuffer.
        /// </summary>
        public CSylaNo _Sk290;
        /// <summary>
        /// Counts completed connections. While it is zero, GetConnect passes 1 to ClearData; on
        /// every reconnect it passes 0.
        /// </summary>
        private int _SuccessConnectCnt;

        /// <summary>
        /// Holds every parsed item whose archive type is not Chrono. Items are added here by
        /// ParseItemAttributes and read under a lock while WorkLoop sorts them.
        /// </summary>
        public ItemAttributesSk290Array _attributesArrayAll_Current = new ItemAttributesSk290Array();
        /// <summary>
        /// Eight groups indexed by (int)_bigSourceName, matching the fixed "i &lt; 8" loops
        /// elsewhere. Source values used as indexes must therefore lie in 0..7.
        /// </summary>
        public ItemAttributesSK290Command[] _ItemAttributesSK290Command_Current = new ItemAttributesSK290Command[8];
        /// <summary>
        /// Holds every parsed item with archive type Chrono. It feeds the archive groups and,
        /// through them, the history command lists.
        /// </summary>
        public ItemAttributesSk290Array _attributesArrayAll_Archive = new ItemAttributesSk290Array();
        /// <summary>
        /// Archive counterpart of the current groups, with the same indexing by source type.
        /// SortHDAItems reads it after WorkLoop has sorted it.
        /// </summary>
        public ItemAttributesSK290Command[] _ItemAttributesSK290Command_Archive = new ItemAttributesSK290Command[8];

        /// <summary>
        /// Number of pending history commands that have not finished their mandatory part or are
        /// advising now. While it is above zero, Execute_HDA_ClientCommand reads the archive
        /// catalog on every call.
        /// </summary>
        public ulong _need_read_hda_cmd_immediatelly_cnt;
        /// <summary>
        /// Total pending Advise and HistoryRead commands collected by SortHDAItems. Zero makes
        /// WorkLoop and Execute_HDA_ClientCommand skip history work.
        /// </summary>
        public ulong _hda_cmd_cnt;
        /// <summary>
        /// Pending history commands whose mandatory part is unfinished. CheckReady4Disconnect
        /// reports not ready while this is nonzero.
        /// </summary>
        public ulong _HDACommandsInUse;
        /// <summary>
        /// Count of current items with a nonzero subscribe period, recounted only when the current
        /// groups are sorted with CheckSubscribePeriod above zero.
        /// </summary>
        public ulong _subscribed_da_cnt;
        /// <summary>
        /// One list per source group holding the history commands that SortHDAItems picked out of
        /// the archive groups. It is rebuilt from scratch on every sort.
        /// </summary>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[8];


        // Options
        int _execute_DA = 1;
        /// <summary>
        /// Like _execute_DA, any value above zero enables the matching step in WorkLoop. All three
        /// switches start at 1 and nothing in this class changes them.
        /// </summary>
        int _execute_HDA = 1;
        int _listen_subscribed_values = 1;


        /// <summary>
        /// Fills every group and command array slot so later loops never meet a null entry, then
        /// builds the protocol object. The base constructor must run first, because
        /// InitSpeconDriver uses the base buffers and status object.
        /// </summary>
        public Generation8_Sk290_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            _SuccessConnectCnt = 0;
            // Name shown in every log line this class writes.
            _StrDeviceTypeName = "СПЕКОН СК-290";

            for (int i = 0; i < _ItemAttributesSK290Command_Current.Length; i++)
            {
                _ItemAttributesSK290Command_Current[i] = new ItemAttributesSK290Command();
            }
            for (int i = 0; i < _ItemAttributesSK290Command_Archive.Length; i++)
            {
                _ItemAttributesSK290Command_Archive[i] = new ItemAttributesSK290Command();
            }
            for (int i = 0; i < _cmd_array_hda.Length; i++)
            {
                _cmd_array_hda[i] = new ClientCommandArray();
            }
            // Reads _NetAddress and _ModbusType as they are at construction. GetConnect copies the
            // net address, protocol and Modbus type into _io again before each connection attempt.
            InitSpeconDriver();           
        }

        ~Generation8_Sk290_Device()
        {
        }
        

        // общее соединение с устройством
        public override int GetConnect()
        {
            // Refreshes the transport settings from the current fields so that an address set
            // later by a Connection item takes effect on this attempt.
            _io.m_NetNum = (byte)_NetAddress;
            _io.m_ProtocolType = _ProtocolType;
            _io.m_ModbusType = _ModbusType;

            AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            // A zero time marks the archive catalog as never read, which makes the first
            // Execute_HDA_ClientCommand call read it.
            _LastReadArchInfoTime = new DateTime(0);

            // Clearing these counters stops history work until SortHDAItems counts the commands
            // again.
            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;
            _HDACommandsInUse = 0;

            _OnChangeCnt = 0;
            // The Prev values differ from the zeroed counters, so the first WorkLoop after
            // connecting re-sorts every group and rebuilds the history lists.
            _PrevOnChangeCnt = 0xFFFFFFFF;

            _HDACommandChangeCnt = 0;
            _PrevHDACommandChangeCnt = 0xFFFFFFFF;

            _ChildrenCnt = 0;
            _PrevChildrenCnt = 0xFFFFFFFF;
            

            // Passes 1 only before the first successful connection and 0 on every later attempt.
            _Sk290.ClearData( (_SuccessConnectCnt == 0) ? 1 : 0 );           
            
            //  Проверим бинарность связи с устройством и прочитаем инфо
            if (ReadVersionInfo() == 0)
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }

            // Проверяем соответствие контрольных сумм памяти в устройстве сохраненным в БД
            if (ReadCheckSumms_RAM() == 0)
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }


            // Each device read below runs only if the one before it succeeded. A result of 0 sets
            // the connection value to 0 and the status to SKIP, and returns 0 before the remaining
            // reads.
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

            // каталог архивов                       

            if ((ReadArchiveInfo_RAM(1) == 0))
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }



            // сохраним текущие данные во вторые массивы для ВИ
            _Sk290.CopyAllData();


            // Подтверждаем связь с устройством            
            _connectionStatus.m_Value = 1;
            // WORK is set only after every read has succeeded. It is the state WorkLoop and the
            // Execute methods wait for, and _deviceConnected is signalled at the same point.
            _Status = Status.WORK;
            _deviceConnected.Set();
            _ConnectedTime = DateTime.Now;
            // After this increment, ClearData on later connects receives 0.
            _SuccessConnectCnt++;

            AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return 1;
        }




        // основной рабочий цикл опроса прибора
        public override int WorkLoop()
        {
            // Always returns 1. Outside WORK it does nothing, and GetConnect must succeed again
            // before polling resumes.
            if (_Status != Status.WORK)
            {
                return 1;
            }

            // The counters are snapshotted before sorting and stored as the Prev values
            // afterwards. Any increment made after this point, for example by
            // GetItemRequiredOperation during this cycle, stays different from Prev and triggers a
            // re-sort on the next cycle.
            ulong HDACommandChangeCnt_local = _HDACommandChangeCnt;
            ulong on_change_cnt = _OnChangeCnt;
            ulong children_cnt = _ChildrenCnt;

            // сортировка переменных по ModbusCommand группам для текущих данных
            // сортировка переменных по ModbusCommand группам для архивных данных
            // сортировка HDA переменных для текущих данных
            if ( (_OnChangeCnt != _PrevOnChangeCnt) || (_ChildrenCnt != _PrevChildrenCnt) )
            {                
                // Current groups are re-sorted when items were added or removed or when
                // _OnChangeCnt moved. The flag 1 also recomputes the subscription intervals and
                // _subscribed_da_cnt.
                lock (_attributesArrayAll_Current)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK290Command_Current, 1);
                }
            }

            // Archive groups depend only on the item set, so only a children change re-sorts them,
            // and no subscription counting is done for them.
            if (_ChildrenCnt != _PrevChildrenCnt)
            {
                lock (_attributesArrayAll_Archive)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK290Command_Archive, 0);
                }
            }

            // Runs after the archive sort above, because SortHDAItems reads the archive groups. It
            // also runs when an advise state flip raised the history change counter.
            if ((HDACommandChangeCnt_local != _PrevHDACommandChangeCnt) || (_ChildrenCnt != _PrevChildrenCnt) )
            {
                SortHDAItems();
            }


            // The snapshots, not the live counters, become the Prev values, so changes that
            // arrived during the sort are not lost.
            _PrevOnChangeCnt = on_change_cnt;
            _PrevChildrenCnt = children_cnt;
            _PrevHDACommandChangeCnt = HDACommandChangeCnt_local;

            

            // The order is direct commands, then history, then subscriptions. Each step checks the
            // status itself, so a failed device read in one step makes the later ones return at
            // once.
            if (_execute_DA > 0)
            {
                Execute_DA_ClientCommand();
            }
            

            // History work needs archive items to exist and at least one pending history command
            // counted by SortHDAItems.
            if ((_execute_HDA > 0) && (_attributesArrayAll_Archive.GetCount() > 0) && (_hda_cmd_cnt > 0))
            {                
                Execute_HDA_ClientCommand();
            }


            // Periodic refresh runs only when some current item has a subscribe period.
            if ((_listen_subscribed_values > 0) && (_subscribed_da_cnt > 0))
            {
                ReadSubscribeValues();
            }

            return 1;
        }




        /// <summary>
        /// A null item throws. Connection items are answered by the base helper; when it returns
        /// null, the value is taken from the item's attributes according to its source. An unknown
        /// source yields null.
        /// </summary>
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            if (item == null)
            {
                throw new UserException("Недопустимое значение параметра!", _Services);
            }

            ItemAttributesSk290 iAttr = null;
            // A non-null result here means the item is a connection item, and the source dispatch
            // below is skipped.
            OpcValue opcval = GetOpcValueByItem4Connection(item);
            if (opcval != null)
            {
                return opcval;
            }

            iAttr = (ItemAttributesSk290)item._iAttr;
            if (iAttr == null)
            {
                throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);
            }

            // Archive sources are routed to the record helpers, which report them as served by the
            // history server and not as live values.
            switch (iAttr._bigSourceName)
            {
                case BIG_SOURCE_NAME.DeviceInfo:     // любая инфо переменная
                    return GetOpcValueByItem4DeviceInfo(iAttr);
                
                case BIG_SOURCE_NAME.CurrentRecord:
                case BIG_SOURCE_NAME.ArchiveCurrent:
                case BIG_SOURCE_NAME.ArchiveRegister:
                case BIG_SOURCE_NAME.ArchiveNS:
                    return GetOpcValueByItem4Record(iAttr);                

                case BIG_SOURCE_NAME.ArchiveChangeBD:
                    return GetOpcValueByItem4ChangeBdRecord(iAttr);

                case BIG_SOURCE_NAME.ArchiveAdminEvent:
                    return GetOpcValueByItem4AdminEventRecord(iAttr);

                default:
                    return null;
            }            
        }

        /// <summary>
        /// Wires the transport parameters to the base buffers, status object, services and send
        /// delegate, then creates the protocol object over them. It is called once, from the
        /// constructor.
        /// </summary>
        public void InitSpeconDriver()
        {
            _io = new Globals.CModbusManager.TIOParameters();
            // The IO parameters hold the device's shared buffers and status object, so the
            // CSylaNo created below reads and writes through this object's transport.
            _io.m_RxBinBuf = _inBuffer;
            _io.m_RxBinLen = _nBytesRead;
            _io.m_TxBinBuf = _outBuffer;
            _io.m_TxBinLen = _poketLength;
            _io.m_IsConnected = _connectionStatus;
            _io.m_NetNum = (byte)_NetAddress;
            // RTU is only the initial setting. GetConnect overwrites it with _ProtocolType before
            // each connection.
            _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
            _io.m_ModbusType = _ModbusType;
            _io.m_pService = this._Services;
            // Every request the protocol object sends goes out through this object's
            // TransmitBuffer.
            _io.m_pSendQueryTo = new Globals.CModbusManager.SendQueryTo(TransmitBuffer);

            // Replaces any previous protocol object, together with the data it held.
            _Sk290 = new CSylaNo(_io);
        }


        //  Читает информацию об устройстве
        //    
        public int ReadVersionInfo()
        {
            // Logs the attempt and returns the protocol object's result. GetConnect and the
            // re-read path treat 0 as failure.
            AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk290.ReadVersionInfo();
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk290 iAttr)
        {
            // The attribute's type and number choose the value. The kind string is passed along
            // with them.
            return _Sk290.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Re-reads one group from the device. Connection info needs no device access and returns
        /// 1, and device info and the current record call their readers. Any other source only logs
        /// a message and also returns 1, so callers count it as success.
        /// </summary>
        public int ReReadDataGroupByType(BIG_SOURCE_NAME type)
        {
            int res = 1;
            BIG_SOURCE_NAME itct = type;
            
            switch (itct)
            {
                case BIG_SOURCE_NAME.ConnectionInfo:
                    res = 1;
                    break;

                case BIG_SOURCE_NAME.DeviceInfo:
                    res = ReadVersionInfo();
                    break;

                case BIG_SOURCE_NAME.CurrentRecord:
                    res = ReadCurrentRecordClassicModbus();
                    break;

                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;                
            }

            return res;
        }



        /// <summary>
        /// Refreshes subscribed groups whose shortest interval has elapsed. For example, with a 5 s
        /// interval and the last refresh at t=0, a call at t=4 s does nothing and a call at t=5 s
        /// refreshes. It returns 1 in every case; a failure shows only in _Status.
        /// </summary>
        public int ReadSubscribeValues()
        {
            int i = 0;            

            if (_Status != Status.WORK)
            {
                return 1;
            }

            // A group is considered only if it has items and a nonzero shortest interval computed
            // by SortItemAttributesByCommand.
            for (i = 0; i < 8; i++)
            {
                if (_ItemAttributesSK290Command_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesSK290Command_Current[i]._AttributesArray.GetCount() > 0)
                {
                    TimeSpan dt = (DateTime.Now - _ItemAttributesSK290Command_Current[i]._LastTime);

                    if (dt >= _ItemAttributesSK290Command_Current[i]._MinInterval)
                    {
                        int res = 1;
                        // The group index is cast back to its source type, which relies on groups
                        // being indexed by source value. Only the current record is actually read;
                        // other due groups just get their time stamp advanced.
                        BIG_SOURCE_NAME itct = (BIG_SOURCE_NAME)i;
                        if (itct == BIG_SOURCE_NAME.CurrentRecord)
                        {
                            res = ReReadDataGroupByType((BIG_SOURCE_NAME)i);
                        }

                        // The time stamp moves only on success. After a failure the status becomes
                        // SKIP and the remaining groups wait for a reconnect.
                        if (res != 0)
                        {
                            _ItemAttributesSK290Command_Current[i]._LastTime = DateTime.Now;
                        }
                        else
                        {
                            // A failed refresh drops the connection state the same way GetConnect
                            // does and stops the loop.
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
        /// For each of the eight current groups, collects the item commands that are not yet ready,
        /// carries out the writes, then the reads, and marks every handled command ready with a
        /// result code. Advise and HistoryRead commands are left to the history path. It always
        /// returns 1.
        /// </summary>
        public int Execute_DA_ClientCommand()
        {
            int i = 0;
            int j = 0;
            int k = 0;

            if (_Status != Status.WORK)
            {
                return 1;
            }


            for (i = 0; i < 8; i++)
            {
                // вычленяем команды в зависимости от рабочего режима
                ClientCommandArray ReadClientCmds = new ClientCommandArray();
                ClientCommandArray WriteClientCmds = new ClientCommandArray();
                ItemAttributesSk290Array WriteItemAttrs = new ItemAttributesSk290Array();

                // WriteItemAttrs is filled in step with WriteClientCmds, so entry j of one belongs
                // to entry j of the other. An item with several pending writes appears once per
                // write.
                j = 0;
                for (; j < _ItemAttributesSK290Command_Current[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk290 item_attr = _ItemAttributesSK290Command_Current[i]._AttributesArray.GetAt(j);
                    // The item's command list is scanned under its own lock, so other holders of
                    // that lock cannot change the list mid-scan.
                    lock(item_attr._DriverItem._clienCmd)
                    {
                        k = 0;
                        for (; k < item_attr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand clientCmd = item_attr._DriverItem._clienCmd.GetAt(k);

                            // Commands already marked ready were answered earlier and are skipped.
                            if (clientCmd._is_ready == false)
                            {
                                switch (clientCmd._type)
                                {
                                    case ClientCommand.TType.Advise:
                                        break;
                                    case ClientCommand.TType.HistoryRead:
                                        break;
                                    case ClientCommand.TType.DirectWrite:
                                        WriteClientCmds.Add(clientCmd);
                                        WriteItemAttrs.Add(item_attr);
                                        break;
                                    case ClientCommand.TType.DirectRead:
                                        ReadClientCmds.Add(clientCmd);
                                        break;
                                    default:
                                        throw new UserException(string.Format("Generation8_Sk290_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
                                }
                            }
                        }// цикл по item_attr.GetClientCommands()
                    }
                }// цикл по _attributesArrayAll



                // серии записей
                if (WriteClientCmds.GetCount() != 0)
                {
                    // Each write is first checked and staged through PrepareAndControlWriteItem;
                    // only the ones it accepts count toward the group write.
                    int valid_write_cnt = 0;
                    int ret = 0;
                    int ret_code = 0;

                    j = 0;
                    for (; j < WriteClientCmds.GetCount(); j++)
                    {
                        ClientCommand clientCmd = WriteClientCmds.GetAt(j);

                        // A result of -1 completes the command with code 0 and no device write, 0
                        // completes it with E_FAIL, and 1 counts it as valid. Any other value
                        // leaves the command open, so it receives the group result below.
                        ret = PrepareAndControlWriteItem(WriteItemAttrs.GetAt(j), clientCmd._writing_value);
                        switch (ret)
                        {
                            case -1:
                                WriteClientCmds.GetAt(j)._result_code = 0;
                                WriteClientCmds.GetAt(j)._is_ready = true;
                                continue;
                                
                            case 0:
                                WriteClientCmds.GetAt(j)._result_code = (int)OPCError.E_FAIL;
                                WriteClientCmds.GetAt(j)._is_ready = true;
                                continue;

                            case 1:
                                break;

                            default:
                                continue;
                        }

                        valid_write_cnt++;
                    }

                    // WriteDataGroupByType returns 0 for every type. As a result, ret stays 0, the
                    // re-read and copy are skipped, and every open write in the group ends with
                    // E_FAIL.
                    if (valid_write_cnt > 0)
                    {
                        k = 0;
                        ret = 1;

                        ret = WriteDataGroupByType((BIG_SOURCE_NAME)i);
                        if (ret > 0)
                        {
                            ret = ReReadDataGroupByType((BIG_SOURCE_NAME)i);
                            CopyStructsByType((BIG_SOURCE_NAME)i);
                        }
                        // A positive device result maps to code 0 and anything else to E_FAIL. For
                        // example, ret=1 gives 0 and ret=0 gives E_FAIL.
                        ret_code = ( (ret > 0) ? 0 : (int)OPCError.E_FAIL );
                        

                        // Only commands still open get the group code. Those already settled by
                        // PrepareAndControlWriteItem keep their own codes.
                        j = 0;
                        for (; j < WriteClientCmds.GetCount(); j++)
                        {
                            ClientCommand clientCmd = WriteClientCmds.GetAt(j);
                            if (!clientCmd._is_ready)
                            {
                                WriteClientCmds.GetAt(j)._result_code = ret_code;
                                WriteClientCmds.GetAt(j)._is_ready = true;
                            }
                        }
                    }
                }


                // серии чтений
                if (ReadClientCmds.GetCount() != 0)
                {
                    // One re-read of the group answers all of its read commands, and each one
                    // receives the same result code.
                    int ret_code = 0;
                    int ret = 0;

                    ret = 1;
                    // For sources that ReReadDataGroupByType does not handle, it returns 1 without
                    // touching the device, so those reads complete with code 0.
                    ret = ReReadDataGroupByType((BIG_SOURCE_NAME)i);
                    ret_code = ((ret > 0) ? 0 : (int)OPCError.E_FAIL);

                    for (int m = 0; m < ReadClientCmds.GetCount(); m++)
                    {
                        ClientCommand clientCmd = ReadClientCmds.GetAt(m);
                        ReadClientCmds.GetAt(m)._result_code = ret_code;
                        ReadClientCmds.GetAt(m)._is_ready = true;
                    }
                }
            }// for (i = 0; i < 8; i++)


            return 1;
        }

        /// <summary>
        /// Passes the value together with the item's source, type, number and kind to the protocol
        /// object, which decides the -1, 0 or 1 outcome used by Execute_DA_ClientCommand.
        /// </summary>
        public int PrepareAndControlWriteItem(ItemAttributesSk290 iAttr, object write_value)
        {
            return _Sk290.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// For every type this logs the invalid-group message and returns 0.
        /// </summary>
        public int WriteDataGroupByType(BIG_SOURCE_NAME type)
        {
            _Services.Logger.AddMessage("Недопустимый тип группы для записи!");
            return 0;            
        }
        
        /// <summary>
        /// Returns the protocol object's result for the given source type. It is called only after
        /// a successful group write and re-read.
        /// </summary>
        public int CopyStructsByType(BIG_SOURCE_NAME type)
        {
            return _Sk290.CopyStructsByType(type);
        }
        



        /// <summary>
        /// Only plain items are accepted. A kind that classifies as 0, as a group, or as anything
        /// other than ITEM throws a UserException instead of returning.
        /// </summary>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            if (item == null)
            {
                throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);
            }


            KindOfItem kind = GetKindOfItem(item._options);

            if (kind == 0)
            {
                throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
            }

            if (kind == KindOfItem.GROUP)
            {
                throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
            }

            if (kind == KindOfItem.ITEM)
            {
                return ParseItemAttributes(item);
            }

            throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
        }


        /// <summary>
        /// Maps an item kind string to its source, archive type, item type and number, then files
        /// the result in the current or archive array. For example,
        /// "DriverItem___AllVariables.Record.ArchiveNs.3.Chrono.2" loses its prefixes to give
        /// "3.Chrono.2"; file 3 becomes _ArchNsFileNum 2, and ParseRecord turns "Chrono.2" into
        /// type 0, number 1.
        /// </summary>
        public ItemAttributesSk290 ParseItemAttributes(DriverItem item)
        {
            string str;
            IProperty prop;
            ItemAttributesSk290 iAttr;
            SpeconDevice.ARCHIVE_TYPE archType;
            BIG_SOURCE_NAME RecType;

            str = item._options.Kind;
            iAttr = new ItemAttributesSk290(item);
            // Starts every item unsubscribed. Only a parser that finds an Interval property sets a
            // period.
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;


            switch (str)
            {
                case "Connection":
                    
                    // A Connection item sets the device's net address from its property. The value
                    // reaches the device through _io on the next GetConnect.
                    prop = item._options.Properties.Find("NetAddress");
                    if (prop == null)
                    {
                        new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
                    }
                    else
                    {
                        _NetAddress = (int)prop.Value;
                    }


                    // Connection service items are Bounds, so they land in the current array,
                    // where CheckBeforeModemConnect looks for them by kind.
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = BIG_SOURCE_NAME.ConnectionInfo;
                    iAttr._ItemType = (int)CONNECTION_INFO.C_STR;
                    break;

                case "ModemConnected":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = BIG_SOURCE_NAME.ConnectionInfo;
                    iAttr._ItemType = (int)CONNECTION_INFO.C_MODEM_CONNECTED;            
                    break;

                case "Ready4Disconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = BIG_SOURCE_NAME.ConnectionInfo;
                    iAttr._ItemType = (int)CONNECTION_INFO.C_MODEM_CONNECTED;            
                    break;

                case "CanDisconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = BIG_SOURCE_NAME.ConnectionInfo;
                    iAttr._ItemType = (int)CONNECTION_INFO.C_CAN_DISCONNECT;            
                    break;


                default:
                    // Replace removes every occurrence of the prefix, not just the leading one. A
                    // kind with neither prefix throws.
                    if (str.StartsWith("DriverItem___"))
                    {
                        str = str.Replace("DriverItem___", "");
                    }
                    else
                        if (str.StartsWith("Group___"))
                        {
                            str = str.Replace("Group___", "");
                        }
                        else
                        {
                            throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), this._Services);
                        }


                    // Device info items are always Bounds, which makes them current items.
                    if (str.StartsWith("AllVariables.DeviceInfo."))
                    {
                        str = str.Replace("AllVariables.DeviceInfo.", "");
                        ParseDeviceInfo(item, iAttr, str, SpeconDevice.ARCHIVE_TYPE.Bounds);
                    }
                    else
                        if (str.StartsWith("AllVariables.Record."))
                        {
                            // These defaults are overridden by each branch below; a record name
                            // matching no branch throws, so the Undefined source is never stored.
                            archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                            RecType = BIG_SOURCE_NAME.UndefinedSource;

                            
                            str = str.Replace("AllVariables.Record.", "");
                            if (str.StartsWith("Current."))
                            {
                                archType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                                RecType = BIG_SOURCE_NAME.CurrentRecord;
                                str = str.Replace("Current.", "");
                            }
                            else
                                if (str.StartsWith("ArchiveCurrent."))
                                {
                                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                    RecType = BIG_SOURCE_NAME.ArchiveCurrent;
                                    str = str.Replace("ArchiveCurrent.", "");
                                }
                                else
                                    if (str.StartsWith("ArchiveRegister."))
                                    {
                                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                        RecType = BIG_SOURCE_NAME.ArchiveRegister;
                                        str = str.Replace("ArchiveRegister.", "");
                                    }                                    
                                    else
                                        if (str.StartsWith("ArchiveChangeBD."))
                                        {
                                            archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                            RecType = BIG_SOURCE_NAME.ArchiveChangeBD;
                                            str = str.Replace("ArchiveChangeBD.", "");
                                        }
                                        else
                                            if (str.StartsWith("ArchiveAdminEvent."))
                                            {
                                                archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                                RecType = BIG_SOURCE_NAME.ArchiveAdminEvent;
                                                str = str.Replace("ArchiveAdminEvent.", "");
                                            }
                                            else
                                                if (str.StartsWith("ArchiveNs."))
                                                {
                                                    int dot_indx = -1;
                                                    string file_num;

                                                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                                    RecType = BIG_SOURCE_NAME.ArchiveNS;
                                                    str = str.Replace("ArchiveNs.", "");
                                                    

                                                    // An ArchiveNs name must carry a file number
                                                    // followed by a dot before the record part; without
                                                    // the dot it throws.
                                                    dot_indx = str.IndexOf(".");
                                                    if (dot_indx == -1)
                                                    {
                                                        throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
                                                    }
                                                    
                                                    file_num = str.Substring(0, dot_indx);                                                    
                                                    str = str.Remove(0, dot_indx + 1);

                                                    // File numbers in names count from 1 and are stored
                                                    // from 0, so "1" becomes 0. Int32.Parse throws on
                                                    // text that is not a number.
                                                    iAttr._ArchNsFileNum = Int32.Parse(file_num) - 1;
                                                }
                                                else
                                                {
                                                    throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
                                                }



                            // The record part is parsed according to the source; change-log and
                            // admin-event archives accept only the Text field.
                            switch (RecType)
                            {
                                case BIG_SOURCE_NAME.CurrentRecord:
                                case BIG_SOURCE_NAME.ArchiveCurrent:
                                case BIG_SOURCE_NAME.ArchiveRegister:
                                case BIG_SOURCE_NAME.ArchiveNS:                                
                                    ParseRecord(item, iAttr, str, archType, RecType);
                                    break;

                                case BIG_SOURCE_NAME.ArchiveChangeBD:
                                    ParseChangeBdRecord(item, iAttr, str, archType, RecType);
                                    break;

                                case BIG_SOURCE_NAME.ArchiveAdminEvent:
                                    ParseAdminEventRecord(item, iAttr, str, archType, RecType);
                                    break;

                                default:
                                    throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), this._Services);
                            }
                        }
                        else
                        {
                            throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
                        }                                       

                    break;
            }


            // Chrono items go to the archive array and everything else to the current array; the
            // next sort uses this split.
            if (iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
            {
                _attributesArrayAll_Archive.Add(iAttr);
            }
            else
            {
                _attributesArrayAll_Current.Add(iAttr);
            }

            // The total covers both arrays and is recomputed after each added item.
            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();
            return iAttr;
        }




        /// <summary>
        /// Returns 1 only for Bounds items and 0 for archive items. It casts the attributes without
        /// a null check.
        /// </summary>
        public override int Read(DriverItem item)
        {
            ItemAttributesSk290 iAttr = (ItemAttributesSk290)item._iAttr;

            if (iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
            {
                return 0;
            }

            return 1;
        }




        /// <summary>
        /// Returns 0 for items not marked write-enabled and 1 otherwise. It casts the attributes
        /// without a null check.
        /// </summary>
        public int Write(DriverItem item, Object value)
        {
            ItemAttributesSk290 iAttr = (ItemAttributesSk290)item._iAttr;
                        
            if (!iAttr._WriteEnable)
            {
                return 0;
            }

            return 1;
        }



        /// <summary>
        /// Device info items always use item number 0, and their type comes from the field name.
        /// </summary>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk290 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = BIG_SOURCE_NAME.DeviceInfo;
            

            // An Interval property subscribes the item; its TimeSpan becomes the group interval
            // candidate in SortItemAttributesByCommand.
            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
            }


            iAttr._ItemNumber = (int)0;

            switch (kind)
            {
                case "DeviceType":
                    iAttr._ItemType = (int)DEVICE_INFO.DT_TYPE;                    
                    break;
                case "SoftwareVersion":
                    iAttr._ItemType = (int)DEVICE_INFO.DT_VERS;
                    break;
                case "HardwareVersion":
                    iAttr._ItemType = (int)DEVICE_INFO.DT_VERS_DET;
                    break;
                case "ByteOrder":
                    iAttr._ItemType = (int)DEVICE_INFO.DT_BYTE_SWAP;
                    break;
                case "WordOrder":
                    iAttr._ItemType = (int)DEVICE_INFO.DT_WORD_SWAP;
                    break;
                case "ReleaseDate":
                    iAttr._ItemType = (int)DEVICE_INFO.DT_RELEASE_DATA;                        
                    break;
                // Any unlisted field name falls back to the device type value instead of throwing.
                default:
                    iAttr._ItemType = (int)DEVICE_INFO.DT_TYPE;
                    break;
            }
        }


        /// <summary>
        /// Clears the eight groups, then files each item under its source index. With
        /// CheckSubscribePeriod above zero, it also counts subscribed items and keeps the smallest
        /// period per group. For example, periods of 10 s and 2 s in the current record group give
        /// a count of 2 and a _MinInterval of 2 s.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk290Array arrayAll, ItemAttributesSK290Command[] ItemAttributesSk290Command, int CheckSubscribePeriod)
        {            
            int i = 0;

            for (i = 0; i < 8; i++)
            {
                ItemAttributesSk290Command[i].Clear();
            }


            // Archive sorting passes 0, so it does not reset the subscription count set by the
            // current sort.
            if (CheckSubscribePeriod > 0)
            {
                _subscribed_da_cnt = 0;
            }

            
            // Items with an Undefined source are kept out of all groups.
            for (i = 0; i < arrayAll.GetCount(); i++)
            {
                ItemAttributesSk290 iAttr = arrayAll.GetAt(i);

                if (iAttr._bigSourceName != BIG_SOURCE_NAME.UndefinedSource)
                {
                    ItemAttributesSk290Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);
                    if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                    {
                        _subscribed_da_cnt++;

                        // A zero interval means none has been recorded yet, so the first
                        // subscribed item sets it and later ones only lower it.
                        if (ItemAttributesSk290Command[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero
                            || iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSk290Command[(int)iAttr._bigSourceName]._MinInterval)
                        {
                            ItemAttributesSk290Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
                        }
                    }
                }
            }
        }

        



        /// <summary>
        /// Needs at least one communication setting, otherwise it throws. If the first setting's
        /// connect type equals the dial-up text, each of three service items must exist among the
        /// current items, otherwise it throws.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            if (_DevCommSettings.Count < 1)
            {
                throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
            }

            // Only the first entry of _DevCommSettings is checked.
            DeviceCommSettings commSettings = (DeviceCommSettings)_DevCommSettings[0];
            if (commSettings._ConnectType == "Модемное")
            {
                // The two arrays are parallel: expressions[i] is the text reported when
                // service_items[i] is absent.
                string[] service_items = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] expressions = { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };

                int i = 0, j = 0;
                bool check = false;


                for (i = 0; i < service_items.Length; i++)
                {
                    check = false;
                    for (j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
                    {
                        if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == service_items[i])
                        {
                            check = true;
                            break;
                        }
                    }
                    if (!check)
                    {
                        throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", expressions[i]), this._Services);
                    }
                }                
            }            
        }






        /// <summary>
        /// Logs and returns the protocol object's result for the current record. 0 is treated as
        /// failure by both the subscription and the direct read paths.
        /// </summary>
        public int ReadCurrentRecordClassicModbus()
        {
            AddLogString(string.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk290.ReadCurrentRecordClassicModbus();
        }



        /// <summary>
        /// Sets the source and archive flag, then maps the record field name to an item type from 0
        /// to 11 and an item number. Numbers in names count from 1 and are stored from 0; a prefix
        /// matching no branch throws.
        /// </summary>
        public void ParseRecord(DriverItem item, ItemAttributesSk290 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;

            // Only the current record is a non-archive item. The three archive record sources are
            // flagged as archive items.
            switch (RecType)
            {
                case BIG_SOURCE_NAME.CurrentRecord:
                    iAttr._IsArchiveItem = 0;
                    break;
                case BIG_SOURCE_NAME.ArchiveCurrent:
                case BIG_SOURCE_NAME.ArchiveRegister:
                case BIG_SOURCE_NAME.ArchiveNS:
                    iAttr._IsArchiveItem = 1; 
                    break;
            }


            // Archive record items may also carry an Interval, but only the current sort counts
            // periods.
            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
            }



            // For example, "Chrono.4" gives type 0, number 3.
            if (kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");

                iAttr._ItemType = 0;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else
            if (kind.StartsWith("AnalogParams."))
            {
                kind = kind.Replace("AnalogParams.", "");

                iAttr._ItemType = 1;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else
            if (kind.StartsWith("AvarPredSit."))
            {
                kind = kind.Replace("AvarPredSit.", "");

                iAttr._ItemType = 2;

                // The BitArray_ marker is optional. Both "7" and "BitArray_7" give number 6.
                iAttr._ItemNumber = 0;
                if (kind.StartsWith("BitArray_"))
                {
                    kind = kind.Replace("BitArray_", "");
                }
                iAttr._ItemNumber += Int32.Parse(kind) - 1;
            }
            else
            if (kind.StartsWith("SysSost."))
            {
                kind = kind.Replace("SysSost.", "");

                iAttr._ItemType = 3;

                // Only String and Number set a number; any other name leaves _ItemNumber as it
                // was.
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
            else
            if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
            {
                int dot_indx = -1;
                string group_indx;
                string item_indx;

                int grp_num;
                int item_num;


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

                

                // Inputs and outputs are addressed as group.item. For example, "2.BitArray_5"
                // gives group 1 and item 4, and the stored number is CSylaNo.m_MaxInOutItemsCnt ×
                // 1 + 4, a flat index across groups.
                dot_indx = kind.IndexOf(".");
                if (dot_indx == -1)
                {
                    throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
                }

                group_indx = kind.Substring(0, dot_indx);
                item_indx = kind.Substring(dot_indx + 1);

                // As with other bit fields, the BitArray_ marker before the item number is
                // optional.
                if (item_indx.StartsWith("BitArray_"))
                {
                    item_indx = item_indx.Replace("BitArray_", "");
                }

                grp_num = Int32.Parse(group_indx) - 1;
                item_num = Int32.Parse(item_indx) - 1;
                
                // The result assumes item numbers stay below m_MaxInOutItemsCnt, so groups do not
                // overlap in the flat index.
                iAttr._ItemNumber =  grp_num * CSylaNo.m_MaxInOutItemsCnt + item_num;
            }
            else
            if (kind.StartsWith("Common."))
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
                    default:
                        break;
                }
                
            }
            else
            if (kind.StartsWith("SostK."))
            {
                kind = kind.Replace("SostK.", "");

                iAttr._ItemType = 7;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else
            if (kind.StartsWith("SostReg."))
            {
                kind = kind.Replace("SostReg.", "");

                iAttr._ItemType = 8;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else
            if (kind.StartsWith("SostMech."))
            {
                kind = kind.Replace("SostMech.", "");

                iAttr._ItemType = 9;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else
            if (kind.StartsWith("NasosSost."))
            {
                int dot_indx = -1;
                string group_indx;
                string property;

                kind = kind.Replace("NasosSost.", "");

                iAttr._ItemType = 10;



                // The pump index comes before the first dot. If there is no dot, IndexOf gives -1
                // and Substring throws ArgumentOutOfRangeException.
                dot_indx = kind.IndexOf(".");

                group_indx = kind.Substring(0, dot_indx);
                property = kind.Substring(dot_indx + 1);

                iAttr._ItemNumber = Int32.Parse(group_indx) - 1;
               

                // The property name is only validated. All five properties of one pump share the
                // same type and number.
                switch (property)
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
                        throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);                                               
                }
            }
            else
            if (kind.StartsWith("NasosGrSost."))
            {
                kind = kind.Replace("NasosGrSost.", "");

                iAttr._ItemType = 11;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else
            {
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
            }
        }




        /// <summary>
        /// Current record items are read from the protocol object. Archive record items return a
        /// text marker with BAD_OUT_OF_SERVICE quality, and any other source returns 0 with GOOD
        /// quality.
        /// </summary>
        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk290 iAttr)
        {
            switch (iAttr._bigSourceName)
            {
                case BIG_SOURCE_NAME.CurrentRecord:
                    return _Sk290.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);

                case BIG_SOURCE_NAME.ArchiveCurrent:
                case BIG_SOURCE_NAME.ArchiveRegister:
                case BIG_SOURCE_NAME.ArchiveNS:
                    // Archive values are available only through history commands, so this live
                    // read reports the item as out of service.
                    return new OpcValue("Use OPC HDA server", OpcQuality.BAD_OUT_OF_SERVICE, DateTime.Now);                    

                default:
                    return new OpcValue(0, OpcQuality.GOOD, DateTime.Now);
            }            
        }


        // Проверяем соответствие контрольных сумм памяти в устройстве сохраненным в БД
        public int ReadCheckSumms_RAM()
        {
            // Logs and returns the protocol object's checksum result; GetConnect aborts the
            // connection on 0.
            AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk290.ReadCheckSumms_RAM();
        }


        /// <summary>
        /// Logs and returns the protocol object's result; GetConnect runs it after the checksum
        /// check and aborts on 0.
        /// </summary>
        public int ReadExtDevices_FLASH()
        {
            AddLogString(string.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk290.ReadExtDevices_FLASH();
        }

        /// <summary>
        /// Logs and returns the protocol object's result; it runs after the external device list in
        /// GetConnect.
        /// </summary>
        public int ReadPhysMeans_FLASH()
        {
            AddLogString(string.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk290.ReadPhysMeans_FLASH();
        }






        /// <summary>
        /// Reads the archive catalog when due, then lets each pending history command take its
        /// values or request a record. At most one archive record is read per call. Returns 0 on a
        /// failed catalog or record read and 1 otherwise, including when the catalog is not yet
        /// due.
        /// </summary>
        public int Execute_HDA_ClientCommand()
        {
            int i = 0, j = 0;


            if (_Status != Status.WORK)
            {
                return 1;
            }


            if (_hda_cmd_cnt <= 0)
            {
                return 1;
            }


            // Каталог архива читаем каждый цикл опроса + когда идет быстрый опрос хда значений, чтоб не пропускать записи
            // + когда опрос идет полный (нет срочных хда переменных), чтоб быстрее находить новый конец архива (за 30 с)

            if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime(0) || (_need_read_hda_cmd_immediatelly_cnt == 0 && DateTime.Now - _LastReadArchInfoTime > new TimeSpan(0, 0, 30)))
            {
                // The catalog is due when urgent commands exist, when it was never read, or after
                // 30 s. For example, with no urgent commands and the last read 20 s ago, the
                // method returns 1 at once; at 31 s it reads the catalog and continues.
                if (ReadArchiveInfo_RAM(1) == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
            }
            else
            {
                return 1;
            }


            SpeconDevice.THDAParams hda_params;
            SpeconDevice.THDAParams do_read;



            // do_read starts with its must-read flag at 0. The first command that needs a record
            // replaces it, and later ones wait for a following cycle.
            do_read = new SpeconDevice.THDAParams();
            do_read.m_IsMustRead = 0;
            do_read.m_IsMustUpdate = 0;


            do_read.m_ArchType = 0;
            do_read.m_FileNo = 0;
            do_read.m_RecNo = 0;



            i = 0;
            // Groups and commands are walked in index order, so lower source groups get first
            // claim on the single record read.
            for (; i < 8; i++)
            {
                j = 0;
                for (; j < _cmd_array_hda[i].GetCount(); j++)
                {
                    ClientCommand ioc = _cmd_array_hda[i].GetAt(j);
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (ioc)
                    {
                    hda_params = GetItemRequiredOperation(ioc);


                    if (hda_params.m_IsMustUpdate != 0)
                    {
                        UpdateHDAItemClientCmdValue(ioc, hda_params);
                    }

                    // Values are delivered to each command whether or not a read was already
                    // chosen; only the record request is limited to one.
                    if (hda_params.m_IsMustRead != 0 && do_read.m_IsMustRead == 0)
                    {
                        do_read = hda_params;                                                
                    }
                    }
                }
            }


            if (do_read.m_IsMustRead != 0)
            {
                // A failed record read returns 0 but leaves the status unchanged, unlike a failed
                // catalog read, which sets SKIP.
                if (ReadArchiveRecordClassicModbus(do_read) < 1)
                {
                    return 0;
                }
            }


            return 1;
        }


        /// <summary>
        /// Copies the command's progress state and time range into a parameter block, lets the
        /// protocol object decide whether values are due or a record must be read, and writes the
        /// updated state back into the command. Non-archive sources come back with both flags
        /// cleared.
        /// </summary>
        private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            byte old_is_advising = 0;
            SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
            

            ItemAttributesSk290 iAttr = (ItemAttributesSk290)cmd._iAttr;


            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;


            hda_params.m_pOPCValues = new ArrayList();

            hda_params.m_StartTime = cmd._startTime;
            hda_params.m_EndTime = cmd._endTime;

            // The archive type passed to the protocol object is the numeric source value. The file
            // number is 0 except for ArchiveNs.
            hda_params.m_ArchType = (ushort)iAttr._bigSourceName;
            hda_params.m_FileNo = 0;
            hda_params.m_RecNo = 0;

            hda_params.m_iType = iAttr._ItemType;
            hda_params.m_ItemNumber = iAttr._ItemNumber;
            hda_params.m_pKind = iAttr._DriverItem._options.Kind;

            // Advise commands are flagged so the protocol object can keep following new records
            // after the requested range.
            hda_params.m_IsAdvise = (byte)((cmd._type == ClientCommand.TType.Advise) ? 1 : 0);
            hda_params.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
            hda_params.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            hda_params.m_LastHDATime = cmd._LastHDATime;

            switch (iAttr._bigSourceName)
            {
                case BIG_SOURCE_NAME.ArchiveCurrent:
                case BIG_SOURCE_NAME.ArchiveRegister:
                case BIG_SOURCE_NAME.ArchiveChangeBD:
                case BIG_SOURCE_NAME.ArchiveAdminEvent:
                    hda_params.m_FileNo = 0;
                    break;

                case BIG_SOURCE_NAME.ArchiveNS:
                    hda_params.m_FileNo = (ushort)iAttr._ArchNsFileNum;
                    break;

                // Current and device sources have no archive, so nothing is read or delivered for
                // them.
                default:
                    hda_params.m_IsMustRead = 0;
                    hda_params.m_IsMustUpdate = 0;
                    return hda_params;
            }



            // The advising state is kept before the call, so a change made by the protocol object
            // can be detected below.
            old_is_advising = hda_params.m_IsAdvisingNow;            

            _Sk290.GetItemRequiredOperation(hda_params);

            
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
            cmd._LastHDATime = hda_params.m_LastHDATime;

            // A flip of the advising state raises the history change counter, so the next WorkLoop
            // rebuilds the history lists and recounts urgent commands.
            if (old_is_advising != hda_params.m_IsAdvisingNow)
            {
                _HDACommandChangeCnt++;
            }
            


            return hda_params;
        }

        /// <summary>
        /// Appends the values collected for the command, empties the collected list, and decides
        /// whether the command is answered. It then stores the batch size for the next call.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
        {
            int cnt = hda_params.m_pOPCValues.Count;
            

            for (int i = 0; i < hda_params.m_pOPCValues.Count; i++)
            {
                OpcValue ov = (OpcValue)hda_params.m_pOPCValues[i];
                // A new OpcValue is built from each collected value before the list is cleared, so
                // clearing it does not affect the command's values.
                cmd._OPC_HDA_Values.Add(new OpcValue(ov.Value, ov.Quality, ov.Time));
            }
            hda_params.m_pOPCValues.Clear();
            
          
            // Any values mark the command ready. An empty batch marks it ready only when the
            // stored count is -1. For example, -1 then 0 values gives ready; after any update the
            // stored count is 0 or more, so a later empty batch does not.
            if ((cnt > 0) || (cnt == 0 && cmd._LastUpdateValCnt == -1))
            {
                cmd._is_ready = true;
            }
          
            cmd._LastUpdateValCnt = cnt;
        }







        /// <summary>
        /// Logs, reads the catalog through the protocol object and returns its result. GetConnect
        /// passes 1 here, as does the history path.
        /// </summary>
        public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
        {
            AddLogString(string.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            int res = _Sk290.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);

            // The time is stamped even when the read failed, so a failure also restarts the 30 s
            // catalog interval.
            _LastReadArchInfoTime = DateTime.Now;

            return res;
        }



        /// <summary>
        /// Logs the archive type, file and record taken from the parameter block. The caller treats
        /// a result below 1 as failure.
        /// </summary>
        public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
        {
            AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
            return _Sk290.ReadArchiveRecordClassicModbus(hda_params);
        }






        /// <summary>
        /// Change-log archive items accept only the Text field, stored as type 0, number 0; any
        /// other field throws.
        /// </summary>
        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk290 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;
            

            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
            }


            // Text is the single field, so type and number are both fixed at 0.
            if (kind == "Text")
            {
                iAttr._ItemType = (int)0;
                iAttr._ItemNumber = (int)0;
            }
            else
            {
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);
            }

        }


        /// <summary>
        /// The text record returns the history-server marker with BAD_OUT_OF_SERVICE quality, and
        /// any other type returns 0 with GOOD quality.
        /// </summary>
        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk290 iAttr)
        {
            SylaNo.CHANGE_BD_RECORD rec_type = (SylaNo.CHANGE_BD_RECORD)iAttr._ItemType;

            switch(rec_type)
            {
                case SylaNo.CHANGE_BD_RECORD.mt_CHANGE_BD_TEXT:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BAD_OUT_OF_SERVICE, DateTime.Now);

                default:
                    return new OpcValue(0, OpcQuality.GOOD, DateTime.Now);
            }
        }


        /// <summary>
        /// Admin-event archive items follow the same rules as change-log items: only Text is
        /// accepted, as type 0, number 0.
        /// </summary>
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk290 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;


            IProperty prop = item._options.Properties.Find("Interval");
            if (prop != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;
            }


            if (kind == "Text")
            {
                iAttr._ItemType = (int)0;
                iAttr._ItemNumber = (int)0;
            }
            else
            {
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);
            }
        }




        /// <summary>
        /// Same mapping as the change-log reader, based on the admin record type.
        /// </summary>
        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk290 iAttr)
        {
            SylaNo.ADMIN_RECORD rec_type = (SylaNo.ADMIN_RECORD)iAttr._ItemType;

            switch (rec_type)
            {
                case SylaNo.ADMIN_RECORD.mt_ADMIN_EVENT_TEXT:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BAD_OUT_OF_SERVICE, DateTime.Now);

                default:
                    return new OpcValue(0, OpcQuality.GOOD, DateTime.Now);
            }
        }



        


        /// <summary>
        /// Rebuilds the per-group history command lists from the archive groups and recounts total,
        /// urgent and in-use commands. It must run after the archive groups are sorted.
        /// </summary>
        public void SortHDAItems()
        {
            int i = 0;
            int j = 0;
            int k = 0;


            ulong HDACommandsInUse_local = 0;

            // The shared counters are zeroed before counting. The in-use count is built in a local
            // and stored once at the end, so CheckReady4Disconnect never sees a partial value.
            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;


            // многомерный массив по группам HDA сразу                         
            i = 0;
            for (; i < 8; i++)
            {
                _cmd_array_hda[i].Clear();

                j = 0;
                for (; j < _ItemAttributesSK290Command_Archive[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk290 iAttr = _ItemAttributesSK290Command_Archive[i]._AttributesArray.GetAt(j);
                    lock (iAttr._DriverItem._clienCmd)
                    {
                        k = 0;
                        for (; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand clientCmd = iAttr._DriverItem._clienCmd.GetAt(k);

                            if (clientCmd._is_ready == false)
                            {
                                switch (clientCmd._type)
                                {
                                    case ClientCommand.TType.Advise:
                                    case ClientCommand.TType.HistoryRead:

                                        // A command is urgent while its mandatory part is
                                        // unfinished or while it advises. For example, a finished
                                        // command that is still advising counts as urgent but not
                                        // as in use.
                                        if (clientCmd._IsHDAMandatoryFinished == 0 || clientCmd._IsAdvisingNow == 1)
                                        {
                                            _need_read_hda_cmd_immediatelly_cnt++;
                                        }

                                        // Only an unfinished mandatory part keeps the device busy
                                        // for disconnect checks.
                                        if (clientCmd._IsHDAMandatoryFinished == 0)
                                        {
                                            HDACommandsInUse_local++;
                                        }
                                        
                                        _cmd_array_hda[i].Add(clientCmd);
                                        _hda_cmd_cnt++;


                                        break;
                                    case ClientCommand.TType.DirectWrite:
                                    case ClientCommand.TType.DirectRead:
                                        break;
                                    default:
                                        throw new UserException(string.Format("Generation8_Sk290_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
                                }
                            }
                        }// цикл по item_attr.GetClientCommands()
                    }
                }// цикл по _IAttributesMngCmd.GetAt(i)
            }// цикл по i (группе)

            // CheckReady4Disconnect reads this value.
            _HDACommandsInUse = HDACommandsInUse_local;
        }


        /// <summary>
        /// Returns 1 only when no history command still has an unfinished mandatory part; otherwise
        /// returns 0.
        /// </summary>
        public override int CheckReady4Disconnect()
        {
            if(_HDACommandsInUse != 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }


        /// <summary>
        /// Removes the first attributes record whose driver item is the given element, searching
        /// the current array first. The archive array is searched only when no current record
        /// matched. The groups are left as they are.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i = 0;


            for (i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk290 iAttr = _attributesArrayAll_Current.GetAt(i);
                if (iAttr._DriverItem == element)
                {
                    _attributesArrayAll_Current.Remove(iAttr);
                    // Setting i to -1 records a match, which skips the archive search below.
                    i = -1;
                    break;
                }
            }

            // When the current search finds nothing, the loop ends with i equal to the count,
            // which is zero or more, so the archive array is searched.
            if (i >= 0)
            {
                for (i = 0; i < _attributesArrayAll_Archive.GetCount(); i++)
                {
                    ItemAttributesSk290 iAttr = _attributesArrayAll_Archive.GetAt(i);
                    if (iAttr._DriverItem == element)
                    {
                        _attributesArrayAll_Archive.Remove(iAttr);
                        i = -1;
                        break;
                    }
                }
            }
        }

    }
}
