/*
 * Drives one field device over Modbus through the _Sk264 protocol object. It maps OPC item names
 * to source, type and number attributes, connects by reading a fixed series of device tables, and
 * then serves current values, client writes and reads, timed subscriptions and historical (HDA)
 * requests. Parsed attributes are kept in two lists, current and archive. WorkLoop regroups them
 * into eight per-source buckets whenever the change counters moved, and only then runs the DA
 * command, HDA command and subscription steps. Each polling step returns at once unless _Status is
 * WORK, and a failed device read drops the status to SKIP. HDA commands keep their progress in
 * fields that are copied to and from the protocol object on each pass.
 */
using System;
using InSAT.MasterOpc.Common;
using InSAT.OPC;

using Globals;
using GarbeRio;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk264
{
    /// <summary>
    /// Device wrapper that keeps per-item attributes, groups them by data source and turns pending
    /// client commands into protocol calls on _Sk264. The eight-slot arrays below are indexed by
    /// casting a GarbeRio.BIG_SOURCE_NAME value to int.
    /// </summary>
    internal class Generation8_Sk264_Device : Generation8_Specon_Device
    {
        /// <summary>
        /// Protocol object created in InitSpeconDriver around the shared I/O parameters. Every
        /// device read, every decode into an OpcValue and every HDA bookkeeping call goes through
        /// it.
        /// </summary>
        public CGarbeRio _Sk264;

        /// <summary>
        /// Counts successful connects. GetConnect uses it to pass 1 to ClearData only before the
        /// first success and 0 on every reconnect.
        /// </summary>
        private int _SuccessConnectCnt;

        /// <summary>
        /// Recomputed by SortHDAItems: the number of pending HDA commands whose mandatory part is
        /// unfinished or that are advising now. While it is non-zero, Execute_HDA_ClientCommand
        /// rereads the archive catalog on every pass instead of at most once every 30 seconds.
        /// </summary>
        public ulong _need_read_hda_cmd_immediatelly_cnt = 0;
        /// <summary>
        /// Number of pending Advise or HistoryRead commands collected by SortHDAItems.
        /// Execute_HDA_ClientCommand does nothing while it is zero.
        /// </summary>
        public ulong _hda_cmd_cnt = 0;
        /// <summary>
        /// Pending HDA commands whose mandatory history part is not finished. CheckReady4Disconnect
        /// refuses to disconnect while this is non-zero.
        /// </summary>
        public ulong _HDACommandsInUse = 0;
        /// <summary>
        /// Number of current-list items with a non-zero subscribe period, counted during the
        /// current-list sort. ReadSubscribeValues runs only when it is above zero.
        /// </summary>
        public ulong _subscribed_da_cnt = 0;

        /// <summary>
        /// Every parsed attribute that is not of the Chrono archive type. WorkLoop locks this list
        /// while it sorts the list into _ItemAttributesSK264Command_Current.
        /// </summary>
        public ItemAttributesSk264Array _attributesArrayAll_Current = new ItemAttributesSk264Array();
        /// <summary>
        /// Per-source buckets of current items. Slot i holds items whose _bigSourceName casts to i,
        /// along with the smallest subscribe period of those items and the time the slot was last
        /// polled.
        /// </summary>
        public ItemAttributesSK264Command[] _ItemAttributesSK264Command_Current = new ItemAttributesSK264Command[8];
        /// <summary>
        /// Attributes of the Chrono archive type. These items are served through HDA commands
        /// rather than direct reads.
        /// </summary>
        public ItemAttributesSk264Array _attributesArrayAll_Archive = new ItemAttributesSk264Array();
        /// <summary>
        /// Per-source buckets of archive items. SortHDAItems walks these buckets to find pending
        /// Advise and HistoryRead commands.
        /// </summary>
        public ItemAttributesSK264Command[] _ItemAttributesSK264Command_Archive = new ItemAttributesSK264Command[8];
        /// <summary>
        /// Pending HDA commands per source slot, rebuilt by SortHDAItems. Execute_HDA_ClientCommand
        /// walks these lists.
        /// </summary>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[8];

        /// <summary>
        /// Gates for the three WorkLoop steps. A step runs only while its flag is above zero, and
        /// each flag starts at 1.
        /// </summary>
        private int _DA_Writing_Enable = 1;
        private int _HDA_Reading_Enable = 1;
        private int _DA_Subscribe_Reading_Enable = 1;

        /// <summary>
        /// Fills every bucket slot with an empty object so that the sort and execute loops never
        /// meet a null slot. InitSpeconDriver runs last, after the base constructor has supplied
        /// the buffers and services it wires in.
        /// </summary>
        public Generation8_Sk264_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            _SuccessConnectCnt = 0;

            this._StrDeviceTypeName = "СПЕКОН СК-264";
            for (int i = 0; i < this._ItemAttributesSK264Command_Current.Length; i++)
            {
                this._ItemAttributesSK264Command_Current[i] = new ItemAttributesSK264Command();
            }
            for (int i = 0; i < this._ItemAttributesSK264Command_Archive.Length; i++)
            {
                this._ItemAttributesSK264Command_Archive[i] = new ItemAttributesSK264Command();
            }
            for (int i = 0; i < this._cmd_array_hda.Length; i++)
            {
                this._cmd_array_hda[i] = new ClientCommandArray();
            }

            InitSpeconDriver();
        }

        ~Generation8_Sk264_Device()
        {
        }

        /* (non-Metadoc)
         * Функция для связи с устройством. Это нельзя делать в конструкторе, так как при этом все устройства получатюся отключены - 
         * так как будет поочереди создаваться слишком много драйвер-устройств и их потоков, каждый из которых повиснет на неответившем устройстве на 
         * несколько секунд (время задержки таймаута). При создании драйвер-устройств в конструкторе они все получаются "отключены" (из-за висящих потоков).
         */
        public override int GetConnect()
        {
            // The address, protocol and Modbus type are copied again here because InitSpeconDriver
            // ran in the constructor. Parsing a "Connection" item can change _NetAddress
            // afterwards, and InitSpeconDriver always sets MODBUS_RTU.
            this._io.m_NetNum = (byte)this._NetAddress;
            this._io.m_ProtocolType = this._ProtocolType;
            this._io.m_ModbusType = this._ModbusType;
            this.AddLogString(String.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            // DateTime(0) marks the archive catalog as never read. Execute_HDA_ClientCommand
            // treats that value as a reason to read the catalog on its next pass.
            this._LastReadArchInfoTime = new System.DateTime(0);

            // The HDA counters start from zero until SortHDAItems fills them again from the
            // pending commands.
            this._need_read_hda_cmd_immediatelly_cnt = 0;
            this._hda_cmd_cnt = 0;
            this._HDACommandsInUse = 0;

            // Each counter is set to 0 and its previous value to UInt32.MaxValue, so the two
            // always differ. The first WorkLoop pass after a connect therefore resorts the current
            // list, the archive list and the HDA commands.
            this._OnChangeCnt = 0;
            this._PrevOnChangeCnt = UInt32.MaxValue;
            this._HDACommandChangeCnt = 0;
            this._PrevHDACommandChangeCnt = UInt32.MaxValue;
            this._ChildrenCnt = 0;
            this._PrevChildrenCnt = UInt32.MaxValue;

            // ClearData receives 1 only while no connect has yet succeeded, and 0 on later
            // reconnects.
            this._Sk264.ClearData((0 == this._SuccessConnectCnt) ? 1 : 0);

            // The device tables are read in a fixed order: version, RAM checksums, external
            // devices, physical channels and finally the archive catalog. The first read that
            // returns 0 stops the sequence and leaves the device in SKIP. The remaining reads are
            // not attempted on that call.
            if (0 == this.ReadVersionInfo())
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Status.SKIP;
                return 0; //No need to restart connect - причиной невыполнения чтения может быть временная неисправность сети (перерыв), 
                          //требующий полного перезапуска коннекта, что достигается внешней логикой драйвера + полезно сбросить счетчик ошибок попыток связи
            }
            if (0 == this.ReadCheckSumms_RAM())
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Status.SKIP;
                return 0; //No need to restart connect - причиной невыполнения чтения может быть временная неисправность сети (перерыв), 
                          //требующий полного перезапуска коннекта, что достигается внешней логикой драйвера + полезно сбросить счетчик ошибок попыток связи
            }
            if (0 == this.ReadExtDevices_FLASH())
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Status.SKIP;
                return 0; //No need to restart connect - причиной невыполнения чтения может быть временная неисправность сети (перерыв), 
                          //требующий полного перезапуска коннекта, что достигается внешней логикой драйвера + полезно сбросить счетчик ошибок попыток связи
            }
            if (0 == this.ReadPhysMeans_FLASH())
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Status.SKIP;
                return 0; //No need to restart connect - причиной невыполнения чтения может быть временная неисправность сети (перерыв), 
                          //требующий полного перезапуска коннекта, что достигается внешней логикой драйвера + полезно сбросить счетчик ошибок попыток связи
            }
            if (0 == this.ReadArchiveInfo_RAM(1))
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Status.SKIP;
                return 0; //No need to restart connect - причиной невыполнения чтения может быть временная неисправность сети (перерыв), 
                          //требующий полного перезапуска коннекта, что достигается внешней логикой драйвера + полезно сбросить счетчик ошибок попыток связи
            }

            //copy data to output structure
            this._Sk264.CopyAllData();

            // Setting WORK here is what allows WorkLoop and the command methods to do anything.
            // _deviceConnected is signalled only on this success path.
            _connectionStatus.m_Value = 1;
            this._Status = Status.WORK;
            this._deviceConnected.Set();

            this._ConnectedTime = System.DateTime.Now;

            _SuccessConnectCnt++;

            this.AddLogString(String.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return 1;
        }

        public override int WorkLoop()
        {
            // The loop is a no-op outside WORK and still returns 1 in that case. Connecting is
            // left to GetConnect.
            if (this._Status != Status.WORK)
                return 1;

            // The counters are snapshotted before the checks and the snapshots are stored as the
            // previous values at the end. An increment made by another thread during this pass
            // therefore still shows up as a difference on the next pass.
            ulong hda_command_change_cnt = this._HDACommandChangeCnt;
            ulong on_change_cnt = this._OnChangeCnt;
            ulong children_cnt = this._ChildrenCnt;
            // The current list is resorted when item change notifications or the child count
            // moved, because subscribe periods feed into each bucket's minimum interval. Passing 1
            // makes the sort recompute _subscribed_da_cnt.
            if ((this._OnChangeCnt != this._PrevOnChangeCnt) || (this._ChildrenCnt != this._PrevChildrenCnt))
            {
                lock (this._attributesArrayAll_Current)
                {
                    this.SortItemAttributesByCommand(this._attributesArrayAll_Current, this._ItemAttributesSK264Command_Current, 1);
                }
            }
            // The archive list is resorted only when children were added or removed. The flag 0
            // leaves the subscription count alone.
            if (this._ChildrenCnt != this._PrevChildrenCnt)
            {
                lock (this._attributesArrayAll_Archive)
                {
                    this.SortItemAttributesByCommand(this._attributesArrayAll_Archive, this._ItemAttributesSK264Command_Archive, 0);
                }
            }
            // This runs after the archive sort, because SortHDAItems reads the freshly rebuilt
            // archive buckets. _HDACommandChangeCnt is raised by GetItemRequiredOperation whenever
            // a command's advising state flips.
            if ((hda_command_change_cnt != this._PrevHDACommandChangeCnt) || (this._ChildrenCnt != this._PrevChildrenCnt))
                this.SortHDAItems();
            this._PrevOnChangeCnt = on_change_cnt;
            this._PrevChildrenCnt = children_cnt;
            this._PrevHDACommandChangeCnt = hda_command_change_cnt;

            // The DA writes and reads run first, then the HDA commands, then the timed
            // subscriptions. The HDA step needs both archive items and at least one pending HDA
            // command.
            if (_DA_Writing_Enable > 0)
                this.Execute_DA_ClientCommand();

            if ((_HDA_Reading_Enable > 0) && (this._attributesArrayAll_Archive.GetCount() > 0) && (this._hda_cmd_cnt > 0))
                this.Execute_HDA_ClientCommand();

            if ((_DA_Subscribe_Reading_Enable > 0) && (this._subscribed_da_cnt > 0))
                this.ReadSubscribeValues();

            return 1;

        }

        /* (non-Metadoc)
        * Получить актуальное значение переменной
        */
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            // A null item is rejected with a UserException. A null attribute object is rejected
            // further down.
            if (item == null)
                throw new UserException("Недопустимое значение параметра!", this._Services);

            ItemAttributesSk264 iAttr = null;

            // Connection items are answered by the base class. Any non-null value it returns is
            // used as is, before the cast to ItemAttributesSk264.
            OpcValue opcValue = this.GetOpcValueByItem4Connection(item);
            if (opcValue != null)
                return opcValue;

            iAttr = (ItemAttributesSk264)item._iAttr;

            if (iAttr == null)
                throw new UserException(String.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), this._Services);

            // The value is chosen by data source. Sources not listed here, including
            // CONNECTION_PARAMS items the base class did not answer, give null.
            switch (iAttr._bigSourceName)
            {
                case GarbeRio.BIG_SOURCE_NAME.DEVICE_INFO:
                    return this.GetOpcValueByItem4DeviceInfo(iAttr);
                case GarbeRio.BIG_SOURCE_NAME.CURRENT_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.REGISTER_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    return this.GetOpcValueByItem4Record(iAttr);
                case GarbeRio.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                    return this.GetOpcValueByItem4ChangeBdRecord(iAttr);
                case GarbeRio.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    return this.GetOpcValueByItem4AdminEventRecord(iAttr);
            }

            return null;
        }


        /// <summary>
        /// Wires the shared buffers and the connection flag into the I/O parameters. TransmitBuffer
        /// becomes the send callback that CGarbeRio uses for every query.
        /// </summary>
        public void InitSpeconDriver()
        {
            // The receive and transmit buffers, the byte counters and the connection flag are the
            // fields of this object. The protocol object therefore shares state with the transport
            // rather than owning its own copy.
            this._io = new CModbusManager.TIOParameters();
            this._io.m_RxBinBuf = this._inBuffer;
            this._io.m_RxBinLen = this._nBytesRead;
            this._io.m_TxBinBuf = this._outBuffer;
            this._io.m_TxBinLen = this._poketLength;
            this._io.m_IsConnected = this._connectionStatus;
            this._io.m_NetNum = (byte)this._NetAddress;
            // The protocol type is fixed to MODBUS_RTU at construction. GetConnect later replaces
            // it with _ProtocolType.
            this._io.m_ProtocolType = CModbusManager.TProtocolType.MODBUS_RTU;
            this._io.m_ModbusType = this._ModbusType;
            this._io.m_pService = this._Services;
            this._io.m_pSendQueryTo = new CModbusManager.SendQueryTo(this.TransmitBuffer);
            this._Sk264 = new CGarbeRio(this._io);
        }


        #region Commands

        /// <summary>
        /// Logs the attempt and returns the protocol object's result. In this code 0 means the
        /// device did not answer properly and other values mean success.
        /// </summary>
        public int ReadVersionInfo()
        {
            this.AddLogString(String.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            int res;

            res = this._Sk264.ReadVersionInfo();
            return res;
        }

        /* (non-Metadoc)
         * Получить актуальное значение переменной типа "Информация об устройстве" 
         */
        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk264 iAttr)
        {
            // The attribute's type and number select the field, and the item kind string is passed
            // along to the protocol object.
            return this._Sk264.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }


        /// <summary>
        /// Rereads from the device the data block behind one source. CONNECTION_PARAMS needs no
        /// read and reports 1. The default branch logs a message but leaves res at 1, so callers
        /// see success for sources that have no read here.
        /// </summary>
        public int ReReadDataGroupByType(GarbeRio.BIG_SOURCE_NAME type)
        {
            int res = 1;
            
            switch (type)
            {
                case GarbeRio.BIG_SOURCE_NAME.CONNECTION_PARAMS: //над простыми параметрами не нужно запрашивать информацию - это атрибуты сами по себе
                    res = 1; //no error
                    break;
                case GarbeRio.BIG_SOURCE_NAME.DEVICE_INFO:
                    res = this.ReadVersionInfo();
                    break;
                case GarbeRio.BIG_SOURCE_NAME.CURRENT_RECORD:
                    res = this.ReadCurrentRecordClassicModbus();
                    break;
                default:
                    this._Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;
            }
            
            return res;
        }


        public int ReadSubscribeValues()
        {
            int i;

            // ReadSubscribeValues checks WORK itself as well as through WorkLoop, so it can be
            // called directly.
            if (this._Status != Status.WORK)
                return 1;

            // Each current bucket that has items and a non-zero smallest subscribe period is due
            // once that period has elapsed. For example, with a 2 s minimum and the last poll 1.5
            // s ago, the bucket is skipped until a later pass.
            for (i = 0; i < this._ItemAttributesSK264Command_Current.Length; i++)
            {
                if ((this._ItemAttributesSK264Command_Current[i]._MinInterval != System.TimeSpan.Zero) && (this._ItemAttributesSK264Command_Current[i]._AttributesArray.GetCount() > 0))
                {
                    TimeSpan ts = DateTime.Now - this._ItemAttributesSK264Command_Current[i]._LastTime;
                    if (ts >= this._ItemAttributesSK264Command_Current[i]._MinInterval)
                    {
                        int res = 1;
                        // Only the CURRENT_RECORD slot triggers a device read. Other due slots
                        // just get their timestamp renewed with res left at 1.
                        if (i == (int)GarbeRio.BIG_SOURCE_NAME.CURRENT_RECORD) //над простыми параметрами не нужно запрашивать информацию - это атрибуты сами по себе
                        {
                            res = this.ReReadDataGroupByType((GarbeRio.BIG_SOURCE_NAME)i); //Внутри данное событие может быть обработано немедленно, после выполнения реальной работы
                        }
                        // A successful read restarts the slot's interval. A failure drops the
                        // device to SKIP and ends the scan at once, so later slots wait for the
                        // next connect.
                        if (res != 0)
                        {
                            this._ItemAttributesSK264Command_Current[i]._LastTime = DateTime.Now;
                        }
                        else
                        {
                            _connectionStatus.m_Value = 0;
                            this._Status = Status.SKIP;
                            return 1;
                        }
                    }
                }
            }

            return 1;
        }


        //Выполняется в каждом цикле bTimersAreElapsed
        public int Execute_DA_ClientCommand()
        {
            int res = 1;
            int i;
            int j;
            int k;

            if (this._Status != Status.WORK)
                return 1;


            for (i = 0; i < this._ItemAttributesSK264Command_Current.Length; i++)
            {
                // These collections are rebuilt for each slot. cmd_array_direct_write and
                // attrs_array_direct_write are filled in step, so index j in one matches index j
                // in the other.
                ClientCommandArray cmd_array_direct_read = new ClientCommandArray();
                ClientCommandArray cmd_array_direct_write = new ClientCommandArray();
                ItemAttributesSk264Array attrs_array_direct_write = new ItemAttributesSk264Array();


                for (j = 0; j < this._ItemAttributesSK264Command_Current[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk264 itemAttr = this._ItemAttributesSK264Command_Current[i]._AttributesArray.GetAt(j);
                    // Each item's command list is locked while it is scanned, because clients add
                    // commands to it from other threads.
                    lock (itemAttr._DriverItem._clienCmd)
                    {
                        for (k = 0; k < itemAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cmd = itemAttr._DriverItem._clienCmd.GetAt(k);
                            if (false == cmd._is_ready)
                            {
                                switch (cmd._type)
                                {
                                    // Advise and HistoryRead commands are left for the HDA path.
                                    // Any command type not listed throws a UserException and
                                    // aborts the whole pass.
                                    case ClientCommand.TType.Advise:
                                    case ClientCommand.TType.HistoryRead:
                                        break;
                                    case ClientCommand.TType.DirectWrite:
                                        cmd_array_direct_write.Add(cmd);
                                        attrs_array_direct_write.Add(itemAttr);
                                        break;
                                    case ClientCommand.TType.DirectRead:
                                        cmd_array_direct_read.Add(cmd);
                                        break;
                                    default:
                                        throw new UserException(String.Format("Generation8_Sk264_Device: Execute_DA_ClientCommand (1): {0}", this._options.Kind), this._device._Services);
                                }
                            }
                        }
                    }
                }

                if (cmd_array_direct_write.GetCount() != 0)
                {
                    int need_write = 0;
                    int prepare_result_code = 0;
                    
                    for (j = 0; j < cmd_array_direct_write.GetCount(); j++)
                    {
                        ClientCommand cmd = cmd_array_direct_write.GetAt(j);
                        // The protocol object checks and stages each value. A result of -1
                        // finishes the command with code 0, 0 finishes it with E_FAIL, and 1
                        // counts it toward the group write. Any other result leaves the command
                        // pending for the group outcome.
                        prepare_result_code = this.PrepareAndControlWriteItem(attrs_array_direct_write.GetAt(j), cmd._writing_value);
                        switch (prepare_result_code)
                        {
                            case -1: // write skip cause error=
                                cmd_array_direct_write.GetAt(j)._result_code = 0;
                                cmd_array_direct_write.GetAt(j)._is_ready = true;
                                break;
                            case 0: // write controling cause error 
                                // E_FAIL is also used below for failed group operations.
                                cmd_array_direct_write.GetAt(j)._result_code = (int)OPCError.E_FAIL;
                                cmd_array_direct_write.GetAt(j)._is_ready = true;
                                break;
                            case 1: // write
                                need_write++;
                                break;
                        }
                    }

                    // The group write happens only if at least one value was staged. As
                    // WriteDataGroupByType is shown here it always returns 0, so the staged writes
                    // finish with E_FAIL and the reread is skipped.
                    if (need_write > 0)
                    {
                        int cmode_result_code_1 = 0;
                        res = 1;
                        res = this.WriteDataGroupByType((GarbeRio.BIG_SOURCE_NAME)i); //Внутри данное событие может быть обработано немедленно, после выполнения реальной работы

                        // After a successful write the same block is read back and copied to the
                        // output structures, so clients see the stored values. The copy's result
                        // is not checked.
                        if (res > 0)
                        {
                            //Сразу после записи считываем измененный массив переменных
                            res = this.ReReadDataGroupByType((GarbeRio.BIG_SOURCE_NAME)i); //Внутри данное событие может быть обработано немедленно, после выполнения реальной работы
                            this.CopyStructsByType((GarbeRio.BIG_SOURCE_NAME)i);
                        }

                        if (res > 0) 
                            cmode_result_code_1 = 0;
                        else
                            cmode_result_code_1 = (int)OPCError.E_FAIL;

                        // Only commands still pending get the group result. Commands already
                        // finished by the check keep their own codes.
                        for (j = 0; j < cmd_array_direct_write.GetCount(); j++)
                        {
                            ClientCommand cmd = cmd_array_direct_write.GetAt(j);
                            if (!cmd._is_ready)
                            {
                                cmd_array_direct_write.GetAt(j)._result_code = cmode_result_code_1;
                                cmd_array_direct_write.GetAt(j)._is_ready = true;
                            }
                        }
                    }
                }

                // All direct reads of this slot share a single reread, and each of them receives
                // the result code of that one read.
                if (0 != cmd_array_direct_read.GetCount())
                {
                    int cmode_result_code_1 = 0;
                    res = 1;
                    res = this.ReReadDataGroupByType((GarbeRio.BIG_SOURCE_NAME)i); //Внутри данное событие может быть обработано немедленно, после выполнения реальной работы
                    if (res > 0) 
                        cmode_result_code_1 = 0;
                    else
                        cmode_result_code_1 = (int)OPCError.E_FAIL;
                    for (j = 0; j < cmd_array_direct_read.GetCount(); j++)
                    {
                        cmd_array_direct_read.GetAt(j);
                        cmd_array_direct_read.GetAt(j)._result_code = cmode_result_code_1;
                        cmd_array_direct_read.GetAt(j)._is_ready = true;
                    }
                }
            }

            return 1;
        }

        /*
        * Проверка цикла записи записываемых переменных КОПА 
        */
        public int PrepareAndControlWriteItem(ItemAttributesSk264 iAttr, Object write_value)
        {
            // Forwards the value together with the item's source, type, number and kind to the
            // protocol object. The return codes -1, 0 and 1 are interpreted in
            // Execute_DA_ClientCommand.
            return this._Sk264.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }


        /// <summary>
        /// Logs "invalid group type for writing" and returns 0 for every source, so no group write
        /// succeeds through this method.
        /// </summary>
        public int WriteDataGroupByType(GarbeRio.BIG_SOURCE_NAME type)
        {
            this._Services.Logger.AddMessage("Недопустимый тип группы для записи!");
            return 0;
        }

        public int CopyStructsByType(GarbeRio.BIG_SOURCE_NAME type)
        {
            // Copies the freshly read block of one source into the output structures.
            // Execute_DA_ClientCommand calls it after a write and reread.
            return this._Sk264.CopyStructsByType(type);
        }
        #endregion // Commands



        /// <summary>
        /// Only kinds that GetKindOfItem classifies as ITEM get attributes. UNKNOWN, GROUP and any
        /// other category throw a UserException.
        /// </summary>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            if (item == null)
                throw new UserException("Недопустимый аргумент в SetItemAttributese", this._Services);

            Torleria.OPC.Generation8.Common.KindOfItem knd;
            knd = this.GetKindOfItem(item._options);
            if (knd == Torleria.OPC.Generation8.Common.KindOfItem.UNKNOWN)
                throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), this._Services);

            if (knd == Torleria.OPC.Generation8.Common.KindOfItem.GROUP)
                throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), this._Services);

            if (knd == Torleria.OPC.Generation8.Common.KindOfItem.ITEM)
                return this.ParseItemAttributes(item);
            
            throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), this._Services);
        }


        /// <summary>
        /// Builds the attributes from the item's kind string and files them in the current or
        /// archive list. The subscribe period starts at zero and is set only if the matching parser
        /// finds an "Interval" property.
        /// </summary>
        public ItemAttributesSk264 ParseItemAttributes(DriverItem item)
        {
            ItemAttributesSk264 iAttr;
            String kind;

            kind = item._options.Kind;
            iAttr = new ItemAttributesSk264(item);
            iAttr._DriverItem._ParentSubscribePeriod = System.TimeSpan.Zero;

            switch (kind)
            {
                // Reads the network address from the "NetAddress" property. GetConnect copies it
                // into the I/O parameters when it next runs.
                case "Connection":
                    IProperty propF0_01 = item._options.Properties.Find("NetAddress");
                    if (propF0_01 == null)
                        new UserException(String.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!", new object[0]), this._Services);
                    else
                        this._NetAddress = (Int32)propF0_01.Value;
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = GarbeRio.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 0;
                    break;
                case "ModemConnected":
                    // The modem helper items are all CONNECTION_PARAMS sources with the Bounds
                    // archive type, so they end up in the current list. CheckBeforeModemConnect
                    // searches for them there.
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = GarbeRio.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 1;
                    break;
                case "Ready4Disconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = GarbeRio.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 1;
                    break;
                case "CanDisconnect":
                    iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    iAttr._bigSourceName = GarbeRio.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                    iAttr._ItemType = 3;
                    break;
                default:
                    // String.Replace removes every occurrence of the marker, not just a leading
                    // one. A kind with neither prefix throws a UserException.
                    if (kind.StartsWith("DriverItem___"))
                        kind = kind.Replace("DriverItem___", "");
                    else if (kind.StartsWith("Group___"))
                        kind = kind.Replace("Group___", "");
                    else
                        throw new UserException(String.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), this._Services);

                    // For example, "DriverItem___AllVariables.DeviceInfo.SoftwareVersion" is
                    // reduced to "SoftwareVersion" before ParseDeviceInfo runs.
                    if (kind.StartsWith("AllVariables.DeviceInfo."))
                    {
                        kind = kind.Replace("AllVariables.DeviceInfo.", "");
                        this.ParseDeviceInfo(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
                    }
                    else 
                        if (kind.StartsWith("AllVariables.Record."))
                        {
                            SpeconDevice.ARCHIVE_TYPE ArchType;
                            GarbeRio.BIG_SOURCE_NAME SourceType;

                            // These start as Unknown and SIZE. Every accepted prefix below
                            // overwrites both, and an unmatched prefix throws before they are
                            // used.
                            ArchType = SpeconDevice.ARCHIVE_TYPE.Unknown;
                            SourceType = GarbeRio.BIG_SOURCE_NAME.SIZE;

                            kind = kind.Replace("AllVariables.Record.", "");
                            // Only the "Current." prefix gives the Bounds type. Every other record
                            // prefix gives Chrono, which sends the item to the archive list and
                            // the HDA path.
                            if (kind.StartsWith("Current."))
                            {
                                ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                                SourceType = GarbeRio.BIG_SOURCE_NAME.CURRENT_RECORD;
                                kind = kind.Replace("Current.", "");
                            }
                            else
                                if (kind.StartsWith("ArchiveCurrent."))
                                {
                                    ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                    SourceType = GarbeRio.BIG_SOURCE_NAME.ARCHIVE_RECORD;
                                    kind = kind.Replace("ArchiveCurrent.", "");
                                }
                                else
                                    if (kind.StartsWith("ArchiveRegister."))
                                    {
                                        ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                        SourceType = GarbeRio.BIG_SOURCE_NAME.REGISTER_RECORD;
                                        kind = kind.Replace("ArchiveRegister.", "");
                                    }
                                    else
                                        if (kind.StartsWith("ArchiveChangeBD."))
                                        {
                                            ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                            SourceType = GarbeRio.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
                                            kind = kind.Replace("ArchiveChangeBD.", "");
                                        }
                                        else
                                            if (kind.StartsWith("ArchiveAdminEvent."))
                                            {
                                                ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                                SourceType = GarbeRio.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
                                                kind = kind.Replace("ArchiveAdminEvent.", "");
                                            }
                                            else
                                                if (kind.StartsWith("ArchiveNs."))
                                                {
                                                    ArchType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                                    SourceType = GarbeRio.BIG_SOURCE_NAME.NS_ARCH_RECORD;
                                                    kind = kind.Replace("ArchiveNs.", "");
                                                    // The NS archive name carries a one-based file
                                                    // number before its first dot. For example,
                                                    // "ArchiveNs.3.Chrono.2" stores file index 2 and
                                                    // leaves "Chrono.2" for ParseRecord. A name without
                                                    // a dot throws a UserException.
                                                    int file_dot = kind.IndexOf(".");
                                                    if (file_dot == -1)
                                                        throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);
                                                    String file_s = kind.Substring(0, file_dot);
                                                    kind = kind.Remove(0, file_dot + 1);
                                                    iAttr._ArchNsFileNum = Convert.ToInt32(file_s) - 1;
                                                }
                                                else
                                                    throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), this._Services);
                            // The record is handed to its parser by source. Current, plain
                            // archive, register and NS records share ParseRecord, while the change
                            // and admin logs have their own parsers.
                            switch (SourceType)
                            {
                                case GarbeRio.BIG_SOURCE_NAME.CURRENT_RECORD:
                                case GarbeRio.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                                case GarbeRio.BIG_SOURCE_NAME.REGISTER_RECORD:
                                case GarbeRio.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                                    this.ParseRecord(item, iAttr, kind, ArchType, SourceType);
                                    break;
                                case GarbeRio.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                                    this.ParseChangeBdRecord(item, iAttr, kind, ArchType, SourceType);
                                    break;
                                case GarbeRio.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                                    this.ParseAdminEventRecord(item, iAttr, kind, ArchType, SourceType);
                                    break;
                                default:
                                    throw new UserException(String.Format("Необрабатываемый тип для ({0})", item._options.Kind), this._Services);
                            }
                        }
                        else
                            throw new UserException(String.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), this._Services);
                    break;
            }

            // Chrono items go to the archive list and everything else goes to the current list.
            // The combined count is refreshed after every add.
            if (iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
                this._attributesArrayAll_Archive.Add(iAttr);
            else
                this._attributesArrayAll_Current.Add(iAttr);
            this._all_items_cnt = this._attributesArrayAll_Current.GetCount() + this._attributesArrayAll_Archive.GetCount();
            return iAttr;
        }


        public override int Read(DriverItem item)
        {
            // No device I/O happens here. The method returns 0 when the archive type is not the
            // enum's zero value, and 1 otherwise.
            ItemAttributesSk264 iAttr = (ItemAttributesSk264)item._iAttr;
            if (iAttr._ArchType != 0)
                return 0;
            return 1;
        }


        /// <summary>
        /// Also does no I/O: it returns 0 unless the attributes allow writing. Real writes go
        /// through client commands handled by Execute_DA_ClientCommand.
        /// </summary>
        public int Write(DriverItem item, Object value)
        {
            ItemAttributesSk264 iAttr = (ItemAttributesSk264)item._iAttr;
            if (false == iAttr._WriteEnable)
                return 0;
            return 1;
        }


        /// <summary>
        /// Device info items always use item number 0 and a type code from 0 to 5. An unknown name
        /// falls back to code 0, the same as "DeviceType".
        /// </summary>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk264 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = GarbeRio.BIG_SOURCE_NAME.DEVICE_INFO;

            IProperty prop1;
            // A non-zero "Interval" makes the item count as subscribed when the current list is
            // sorted.
            prop1 = item._options.Properties.Find("Interval");
            if (prop1 != null)
                iAttr._DriverItem._ParentSubscribePeriod = (System.TimeSpan)prop1.Value;

            iAttr._ItemNumber = 0;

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
        /// Empties every bucket and refills it from the flat list, using the item's source as the
        /// slot index. This relies on every source other than SIZE casting to a value below the
        /// bucket count. Items with the SIZE source are skipped.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk264Array arrayAll, ItemAttributesSK264Command[] ItemAttributesSK264Command, int CheckSubscribePeriod)
        {
            int i;
            int j;

            for (i = 0, j = (int)ItemAttributesSK264Command.Length; i < j; i++)
            {
                ItemAttributesSK264Command[i].Clear();
            }
            // Only the current-list sort, which passes 1, resets and recounts the subscribed
            // items.
            if (CheckSubscribePeriod > 0)
                this._subscribed_da_cnt = 0;

            for (i = 0, j = arrayAll.GetCount(); i < j; i++)
            {
                ItemAttributesSk264 iAttr = arrayAll.GetAt(i);
                if (iAttr._bigSourceName != GarbeRio.BIG_SOURCE_NAME.SIZE)
                {
                    ItemAttributesSK264Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);

                    // The smallest non-zero period wins for each bucket. Starting from a zero
                    // minimum, items with periods of 5 s, 0 and 2 s give a bucket minimum of 2 s
                    // and a count of 2.
                    if ((CheckSubscribePeriod > 0) && (iAttr._DriverItem._ParentSubscribePeriod != System.TimeSpan.Zero))
                    {
                        this._subscribed_da_cnt++;

                        if ((ItemAttributesSK264Command[(int)iAttr._bigSourceName]._MinInterval == System.TimeSpan.Zero) || (iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK264Command[(int)iAttr._bigSourceName]._MinInterval))
                        {
                            ItemAttributesSK264Command[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
                        }
                    }
                }
            }
        }

        /* (Metadoc)
         * проверка переменных на чтение и запись для подключения модема перед коннектом
         */
        override public void CheckBeforeModemConnect()
        {
            int i;
            bool b_find;

            // The check needs at least one connection-settings entry and looks only at the first
            // one.
            if (this._DevCommSettings.Count < 1)
                throw new UserException(String.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!", new object[0]), this._Services);

            DeviceCommSettings connSet = (DeviceCommSettings)this._DevCommSettings[0]; //assume that connSet == this_device._DevCommSettings[0]

            // For a connection type equal to the modem literal, all three modem helper kinds must
            // exist as items. The first one missing throws a UserException that names it.
            if (connSet._ConnectType == "Модемное")
            {
                String[] iteMmKinds = new string[] { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                String[] iteMmNames = new string[] { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };
                for (i = 0; i < 3; i++)
                {
                    b_find = false;
                    // Only the current list is searched, since the helper kinds are always parsed
                    // as Bounds items.
                    for (int j = 0; j < this._attributesArrayAll_Current.GetCount(); j++)
                    {
                        if (this._attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == iteMmKinds[i])
                        {
                            b_find = true;
                            break;
                        }
                    }
                    if (false == b_find)
                        throw new UserException(String.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", iteMmNames[i]), this._Services);
                }
            }
        }


        /// <summary>
        /// Logs the attempt and returns the protocol object's result. ReReadDataGroupByType uses it
        /// as the read for the CURRENT_RECORD source.
        /// </summary>
        public int ReadCurrentRecordClassicModbus()
        {
            this.AddLogString(String.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            int res;

            res = this._Sk264.ReadCurrentRecordClassicModbus();
            return res;
        }


        /// <summary>
        /// Parses the part of the name after the record prefix into a type code from 0 to 11 and a
        /// zero-based item number. Names carry one-based numbers, so "Chrono.1" becomes type 0 with
        /// number 0. Convert.ToInt32 throws a FormatException on text that is not a number.
        /// </summary>
        public void ParseRecord(DriverItem item, ItemAttributesSk264 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType, GarbeRio.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            switch (RecType)
            {
                case GarbeRio.BIG_SOURCE_NAME.CURRENT_RECORD:
                    iAttr._IsArchiveItem = 0;
                    break;
                case GarbeRio.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.REGISTER_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    iAttr._IsArchiveItem = 1;
                    break;
            }

            IProperty prop1;
            prop1 = item._options.Properties.Find("Interval");
            if (prop1 != null)
                iAttr._DriverItem._ParentSubscribePeriod = (System.TimeSpan)prop1.Value;

            // The _IsArchiveItem flag is set from the source. Current records get 0, and the
            // archive, register and NS records get 1.
            if (kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");
                iAttr._ItemType = 0;

                iAttr._ItemNumber = Convert.ToInt32(kind) - 1;
            }
            else
                if (kind.StartsWith("AnalogParams."))
                {
                    kind = kind.Replace("AnalogParams.", "");
                    iAttr._ItemType = 1;

                    iAttr._ItemNumber = Convert.ToInt32(kind) - 1;
                }
                else
                    if (kind.StartsWith("AvarPredSit."))
                    {
                        kind = kind.Replace("AvarPredSit.", "");
                        iAttr._ItemType = 2;

                        iAttr._ItemNumber = 0;
                        // The "BitArray_" marker is optional. "AvarPredSit.BitArray_3" and
                        // "AvarPredSit.3" both give item number 2.
                        if (kind.StartsWith("BitArray_"))
                        {
                            kind = kind.Replace("BitArray_", "");
                        }
                        iAttr._ItemNumber += Convert.ToInt32(kind) - 1;
                    }
                    else
                        if (kind.StartsWith("SysSost."))
                        {
                            kind = kind.Replace("SysSost.", "");
                            iAttr._ItemType = 3;

                            // Names other than "String" and "Number" fall through without setting
                            // _ItemNumber.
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
                                int n_dot = -1;
                                int n_sostChL = 0;
                                int n_sostChC = 0;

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
                                // Input and output states are addressed by a channel and an
                                // element, split at the first dot.
                                n_dot = kind.IndexOf(".");
                                if (-1 == n_dot)
                                    throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);

                                String t1 = kind.Substring(0, n_dot);
                                String t2 = kind.Substring(n_dot + 1);
                                if (t2.StartsWith("BitArray_"))
                                {
                                    t2 = t2.Replace("BitArray_", "");
                                }
                                n_sostChL = Convert.ToInt32(t1) - 1;
                                n_sostChC = Convert.ToInt32(t2) - 1;
                                // The pair is flattened row by row, with m_MaxInOutItemsCnt as the
                                // row width. "SostInputs.2.BitArray_5" gives channel 1 and element
                                // 4, so the number is m_MaxInOutItemsCnt + 4.
                                iAttr._ItemNumber = n_sostChL * CGarbeRio.m_MaxInOutItemsCnt + n_sostChC;
                            }
                            else
                                if (kind.StartsWith("Common."))
                                {
                                    kind = kind.Replace("Common.", "");
                                    iAttr._ItemType = 6;
                                    // As with SysSost, unknown names leave _ItemNumber unset.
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

                                        iAttr._ItemNumber = Convert.ToInt32(kind) - 1;
                                    }
                                    else
                                        if (kind.StartsWith("SostReg."))
                                        {
                                            kind = kind.Replace("SostReg.", "");
                                            iAttr._ItemType = 8;

                                            iAttr._ItemNumber = Convert.ToInt32(kind) - 1;
                                        }
                                        else
                                            if (kind.StartsWith("SostMech."))
                                            {
                                                kind = kind.Replace("SostMech.", "");
                                                iAttr._ItemType = 9;

                                                iAttr._ItemNumber = Convert.ToInt32(kind) - 1;
                                            }
                                            else
                                                if (kind.StartsWith("NasosSost."))
                                                {
                                                    kind = kind.Replace("NasosSost.", "");
                                                    iAttr._ItemType = 10;

                                                    // The pump number comes before the first dot and the
                                                    // field name after it. The field name is only
                                                    // checked against the five allowed names and does
                                                    // not change the type or the number.
                                                    int n0 = kind.IndexOf(".");
                                                    iAttr._ItemNumber = Convert.ToInt32(kind.Substring(0, n0)) - 1;
                                                    kind = kind.Remove(0, n0 + 1);

                                                    switch (kind)
                                                    {
                                                        case "ToutResurs":
                                                        case "ToutAvarNasos":
                                                        case "Purpose":
                                                        case "SostZadw":
                                                        case "SostZadwAfter":
                                                            break;
                                                        default:
                                                            throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);
                                                    }
                                                }
                                                else
                                                    if (kind.StartsWith("NasosGrSost."))
                                                    {
                                                        kind = kind.Replace("NasosGrSost.", "");
                                                        iAttr._ItemType = 11;

                                                        iAttr._ItemNumber = Convert.ToInt32(kind) - 1;
                                                    }
                                                    else
                                                        throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);
        }


        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk264 iAttr)
        {
            // Only current records are decoded from memory. Archive, register and NS items return
            // a text value with BadOutOfService quality, because their data is served through HDA.
            // Any other source returns 0 with Bad quality.
            switch (iAttr._bigSourceName)
            {
                case GarbeRio.BIG_SOURCE_NAME.CURRENT_RECORD:
                    return this._Sk264.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                case GarbeRio.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.REGISTER_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    return new OpcValue((object)"Use OPC HDA server", OpcQuality.BadOutOfService, DateTime.Now);
            }

            return new OpcValue((object)0, OpcQuality.Bad, DateTime.Now);
        }


        /// <summary>
        /// Logs the attempt and forwards to the protocol object. This is the second step of the
        /// connect sequence.
        /// </summary>
        public int ReadCheckSumms_RAM()
        {
            this.AddLogString(String.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return this._Sk264.ReadCheckSumms_RAM();
        }


        /// <summary>
        /// Logs the attempt and forwards to the protocol object. This is the third step of the
        /// connect sequence.
        /// </summary>
        public int ReadExtDevices_FLASH()
        {
            this.AddLogString(String.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return this._Sk264.ReadExtDevices_FLASH();
        }
        

        /// <summary>
        /// Logs the attempt and forwards to the protocol object. This is the fourth step of the
        /// connect sequence, before the archive catalog.
        /// </summary>
        public int ReadPhysMeans_FLASH()
        {
            this.AddLogString(String.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            return this._Sk264.ReadPhysMeans_FLASH();
        }

        //Выполняется в каждом цикле bTimersAreElapsed
        public int Execute_HDA_ClientCommand()
        {
            if (this._Status != Status.WORK)
                return 1;

            if (this._hda_cmd_cnt == 0)
                return 1;


            int i;
            int j;

            // The catalog is read when a command needs prompt service, when it was never read
            // since the connect, or when more than 30 s have passed. Otherwise the pass ends with
            // no device traffic, so idle HDA commands are served at most about every 30 s.
            if ((this._need_read_hda_cmd_immediatelly_cnt > 0) || (this._LastReadArchInfoTime == new DateTime(0)) || ((this._need_read_hda_cmd_immediatelly_cnt == 0) && ((DateTime.Now - this._LastReadArchInfoTime) > new TimeSpan(0, 0, 30))))
            {
                // A failed catalog read drops the device to SKIP and returns 0 before any command
                // is touched.
                if (0 == this.ReadArchiveInfo_RAM(1))
                {
                    this._connectionStatus.m_Value = 0;
                    this._Status = Status.SKIP;
                    return 0;
                }
            }
            else
                return 1;


            // Only the first command that asks for a read decides which archive record is fetched
            // in this pass. For example, if the second and third commands both need data, only the
            // second one's parameters are used and the third waits for a later pass.
            SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_ArchType = (ushort)SpeconDevice.ARCHIVE_TYPE.Bounds;
            hda_params.m_FileNo = 0;
            hda_params.m_RecNo = 0;
            for (i = 0; i < 8; i++)
            {
                for (j = 0; j < this._cmd_array_hda[i].GetCount(); j++)
                {
                    ClientCommand cmd = this._cmd_array_hda[i].GetAt(j);
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (cmd)
                    {
                    SpeconDevice.THDAParams iteh_hda_params = this.GetItemRequiredOperation(cmd);
                    if (iteh_hda_params.m_IsMustUpdate != 0)
                        this.UpdateHDAItemClientCmdValue(cmd, iteh_hda_params);

                    if ((iteh_hda_params.m_IsMustRead != 0) && (0 == hda_params.m_IsMustRead))
                        hda_params = iteh_hda_params;
                    }
                }
            }

            // The record read fills the protocol object's buffers. A failure returns 0 but leaves
            // _Status unchanged.
            if ((hda_params.m_IsMustRead != 0) && (this.ReadArchiveRecordClassicModbus(hda_params) < 1))
                return 0;

            return 1;
        }


        
        /// <summary>
        /// Builds the HDA request for one command from the command's time range and saved progress
        /// and from the item's attributes. The protocol object decides whether to read or to
        /// deliver values, and the updated progress is written back to the command so the next pass
        /// resumes from it.
        /// </summary>
        private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            byte sub_state_before_parse_rec = 0;
            SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
            ItemAttributesSk264 iAttr = (ItemAttributesSk264)cmd._iAttr;

            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_pOPCValues = new System.Collections.ArrayList();

            hda_params.m_StartTime = cmd._startTime;
            hda_params.m_EndTime = cmd._endTime;
            hda_params.m_ArchType = (ushort)iAttr._bigSourceName;
            hda_params.m_FileNo = 0;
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
                case GarbeRio.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.REGISTER_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                case GarbeRio.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    // Plain archive, register, change and admin logs use file 0, and the NS
                    // archive uses the file index parsed from the item name. Any other source
                    // returns with no read and no update requested.
                    hda_params.m_FileNo = 0;
                    break;
                case GarbeRio.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    hda_params.m_FileNo = (ushort)iAttr._ArchNsFileNum;
                    break;
                default:
                    hda_params.m_IsMustRead = 0;
                    hda_params.m_IsMustUpdate = 0;
                    return hda_params;
            }

            // The advising state is remembered before the call so a change made by the protocol
            // object can be detected.
            sub_state_before_parse_rec = hda_params.m_IsAdvisingNow;

            this._Sk264.GetItemRequiredOperation(hda_params);

            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
            cmd._LastHDATime = hda_params.m_LastHDATime;
            // A flip in the advising state raises _HDACommandChangeCnt. WorkLoop then reruns
            // SortHDAItems, which recounts the commands needing immediate service.
            if (sub_state_before_parse_rec != hda_params.m_IsAdvisingNow)
                this._HDACommandChangeCnt++;
            return hda_params;
        }


        /// <summary>
        /// Appends the values the protocol object produced to the command as new OpcValue objects,
        /// then empties the source list so the same values are not delivered twice.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
        {
            int updated_values_length = hda_params.m_pOPCValues.Count;

            for (int i = 0; i < hda_params.m_pOPCValues.Count; i++)
            {
                OpcValue v1 = (OpcValue)hda_params.m_pOPCValues[i];
                cmd._OPC_HDA_Values.Add(new OpcValue((object)v1.Value, v1.Quality, v1.Time));
            }

            hda_params.m_pOPCValues.Clear();

            // The command is marked ready when values arrived, or when none arrived and the
            // previous count was -1. For example, an empty update following one that delivered 3
            // values leaves the command pending and stores 0.
            if ((updated_values_length > 0) || ((updated_values_length == 0) && (cmd._LastUpdateValCnt == -1)))
                cmd._is_ready = true;
            cmd._LastUpdateValCnt = updated_values_length;

        }


        /// <summary>
        /// The timestamp is renewed even when the read fails. The 30 s catalog timer in
        /// Execute_HDA_ClientCommand therefore restarts after a failed attempt as well.
        /// </summary>
        public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
        {
            this.AddLogString(String.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));

            int res;

            res = this._Sk264.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
            this._LastReadArchInfoTime = DateTime.Now;
            return res;
        }


        /// <summary>
        /// Logs the archive type, file and record number before forwarding the request to the
        /// protocol object.
        /// </summary>
        public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
        {
            this.AddLogString(String.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));

            return this._Sk264.ReadArchiveRecordClassicModbus(hda_params);
        }


        /// <summary>
        /// Change log items are always archive items. Only the "Text" field is accepted, and any
        /// other name throws a UserException.
        /// </summary>
        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk264 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType, GarbeRio.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty prop1;
            prop1 = item._options.Properties.Find("Interval");
            if (prop1 != null)
                iAttr._DriverItem._ParentSubscribePeriod = (System.TimeSpan)prop1.Value;

            if (kind == "Text")
            {
                iAttr._ItemType = (int)GarbeRio.CHANGE_BD_RECORD.TEXT;
                iAttr._ItemNumber = 0;
            }
            else
                throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);
        }


        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk264 iAttr)
        {
            // Only the TEXT field is known here. It returns a text value with BadOutOfService
            // quality that points to the HDA server, and any other type returns 0 with Bad
            // quality.
            GarbeRio.CHANGE_BD_RECORD chngRecVal = (GarbeRio.CHANGE_BD_RECORD)iAttr._ItemType;
            switch (chngRecVal)
            {
                case GarbeRio.CHANGE_BD_RECORD.TEXT:
                    return new OpcValue((object)"Use OPC HDA server", OpcQuality.BadOutOfService, DateTime.Now);
            }

            return new OpcValue((object)0, OpcQuality.Bad, DateTime.Now);
        }


        /// <summary>
        /// Admin event items mirror the change log. Only "Text" is accepted and it is stored as an
        /// archive item.
        /// </summary>
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk264 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType, GarbeRio.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty prop1;
            prop1 = item._options.Properties.Find("Interval");
            if (prop1 != null)
                iAttr._DriverItem._ParentSubscribePeriod = (System.TimeSpan)prop1.Value;

            if (kind == "Text")
            {
                iAttr._ItemType = (int)GarbeRio.ADMIN_RECORD.TEXT;
                iAttr._ItemNumber = 0;
            }
            else
                throw new UserException(String.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), this._Services);
        }


        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk264 iAttr)
        {
            // As with the change log, TEXT points clients to the HDA server and any other type
            // returns 0 with Bad quality.
            GarbeRio.ADMIN_RECORD admRecVal = (GarbeRio.ADMIN_RECORD)iAttr._ItemType;
            switch (admRecVal)
            {
                case GarbeRio.ADMIN_RECORD.TEXT:
                    return new OpcValue((object)"Use OPC HDA server", OpcQuality.BadOutOfService, DateTime.Now);
            }

            return new OpcValue((object)0, OpcQuality.Bad, DateTime.Now);
        }



        /// <summary>
        /// Rebuilds the per-source HDA command lists from the archive buckets and recomputes the
        /// three HDA counters. It must run after the archive buckets have been sorted.
        /// </summary>
        public void SortHDAItems()
        {
            int i, j, k;
            ulong hda_commands_in_use = 0;

            this._need_read_hda_cmd_immediatelly_cnt = 0;
            this._hda_cmd_cnt = 0;

            for (i = 0; i < 8; i++)
            {
                // The list of each slot is emptied before it is refilled. Commands already ready
                // are left out, so finished requests drop out of the lists on the next sort.
                this._cmd_array_hda[i].Clear();

                for (j = 0; j < this._ItemAttributesSK264Command_Archive[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk264 itemAttr = this._ItemAttributesSK264Command_Archive[i]._AttributesArray.GetAt(j);
                    lock (itemAttr._DriverItem._clienCmd)
                    {
                        for (k = 0; k < itemAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cmd = itemAttr._DriverItem._clienCmd.GetAt(k);
                            if (false == cmd._is_ready)
                            {
                                switch (cmd._type)
                                {
                                    case ClientCommand.TType.Advise:
                                    case ClientCommand.TType.HistoryRead:
                                        // A command needs immediate service while its mandatory
                                        // history part is unfinished or while it is advising. It
                                        // counts as in use only while the mandatory part is
                                        // unfinished.
                                        if ((cmd._IsHDAMandatoryFinished == 0) || (cmd._IsAdvisingNow == 1))
                                            this._need_read_hda_cmd_immediatelly_cnt++;
                                        if (cmd._IsHDAMandatoryFinished == 0)
                                            hda_commands_in_use++;
                                        this._cmd_array_hda[i].Add(cmd);
                                        this._hda_cmd_cnt++;
                                        break;
                                    case ClientCommand.TType.DirectWrite:
                                        break;
                                    case ClientCommand.TType.DirectRead:
                                        break;
                                    // DirectWrite and DirectRead commands belong to
                                    // Execute_DA_ClientCommand. Any other command type throws a
                                    // UserException.
                                    default:
                                        throw new UserException(String.Format("Generation8_Sk264_Device: SortHDAItems (1): {0}", this._options.Kind), this._device._Services);
                                }
                            }
                        }
                    }
                }
            }

            // The in-use count is accumulated locally and assigned once, so CheckReady4Disconnect
            // never sees a count that is only partly built.
            this._HDACommandsInUse = hda_commands_in_use;
        }


        /// <summary>
        /// Returns 0 while any HDA command still has an unfinished mandatory part, as counted by
        /// the last SortHDAItems, and 1 otherwise.
        /// </summary>
        public override int CheckReady4Disconnect()
        {
            if (0 != this._HDACommandsInUse)
                return 0;
            return 1;
        }

        /// <summary>
        /// Removes the first attribute that belongs to the element, searching the current list
        /// first. Setting i to -1 marks a hit so the archive list is not searched.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i;

            for (i = 0; i < this._attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk264 iAttr = this._attributesArrayAll_Current.GetAt(i);
                if ((object)iAttr._DriverItem == (object)element)
                {
                    _attributesArrayAll_Current.Remove(iAttr);
                    i = -1;
                    break;
                }
            }
            if (i >= 0)
            {
                for (i = 0; i < this._attributesArrayAll_Archive.GetCount(); i++)
                {
                    ItemAttributesSk264 iAttr = this._attributesArrayAll_Archive.GetAt(i);
                    if ((object)iAttr._DriverItem == (object)element)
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
