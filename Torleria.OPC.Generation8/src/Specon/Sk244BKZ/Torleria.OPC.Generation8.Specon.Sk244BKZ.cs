/*
 * Drives one device over Modbus through a CDalsaTor object. To connect, it reads a fixed series of
 * data blocks; on each later work cycle it serves OPC client commands and timed subscriptions.
 * Items are parsed from their Kind path into attributes, stored in a current list or an archive
 * list, and regrouped by BIG_SOURCE_NAME whenever the change counters move. Live values come from
 * CDalsaTor group by group, while archive, register and event records are delivered only through
 * HDA commands, with at most one archive record read per cycle. GetConnect must succeed and set
 * WORK before WorkLoop does anything, and any failed device read drops the status to SKIP.
 */
using System;
using System.IO.Ports;
using System.Collections;
using System.Windows.Forms;
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using InSAT.WinApi;
using Torleria.OPC.Generation8.Common;
using Globals;
using SpeconDevice;
using DalsaTor;

namespace Torleria.OPC.Generation8.Specon.Sk244BKZ
{
	class Generation8_Sk244BKZ_Device : Generation8.Specon.Generation8_Specon_Device
    {
        /// <summary>
        /// Protocol object built in InitSpeconDriver around _io; every device read, write and value
        /// lookup in this class goes through it.
        /// </summary>
        public CDalsaTor _Sk244BKZ = null;

        /// <summary>
        /// Items whose _ArchType is not Chrono, filled by ParseItemAttributes and regrouped into
        /// _ItemAttributesSK244BKZCommand_Current under this object's lock in WorkLoop.
        /// </summary>
        public ItemAttributesSk244BKZArray _attributesArrayAll_Current = new ItemAttributesSk244BKZArray();
        /// <summary>
        /// One slot per BIG_SOURCE_NAME value, indexed by casting the enum to int; the constructor
        /// fills every slot, so a lookup never finds null.
        /// </summary>
        public ItemAttributesSK244BKZCommand[] _ItemAttributesSK244BKZCommand_Current = new ItemAttributesSK244BKZCommand[(int)DalsaTor.BIG_SOURCE_NAME.SIZE];

        /// <summary>
        /// Chrono items; they are regrouped only when the child count changes, and their groups are
        /// the source for SortHDAItems.
        /// </summary>
        public ItemAttributesSk244BKZArray _attributesArrayAll_Archive = new ItemAttributesSk244BKZArray();
        public ItemAttributesSK244BKZCommand[] _ItemAttributesSK244BKZCommand_Archive = new ItemAttributesSK244BKZCommand[(int)DalsaTor.BIG_SOURCE_NAME.SIZE];

        /// <summary>
        /// Count of successful GetConnect calls; while it is zero, ClearData receives 1, so only
        /// the first connection passes that flag.
        /// </summary>
        private int _SuccessConnectCnt;

        /// <summary>
        /// Set by SortHDAItems to the number of commands whose mandatory HDA part is unfinished or
        /// that are advising now; above zero, it makes Execute_HDA_ClientCommand reread archive
        /// info on every call instead of every 30 seconds.
        /// </summary>
        public ulong _need_read_hda_cmd_immediatelly_cnt;
        /// <summary>
        /// Number of pending Advise and HistoryRead commands placed in _cmd_array_hda; at zero,
        /// WorkLoop and Execute_HDA_ClientCommand skip the HDA step.
        /// </summary>
        public ulong _hda_cmd_cnt;
        /// <summary>
        /// Number of HDA commands whose mandatory part is still unfinished; CheckReady4Disconnect
        /// refuses while it is above zero.
        /// </summary>
        public ulong _HDACommandsInUse;
        /// <summary>
        /// Number of current items with a nonzero subscribe period, recounted by the current-item
        /// sort; at zero, WorkLoop does not call ReadSubscribeValues.
        /// </summary>
        public ulong _subscribed_da_cnt;
        /// <summary>
        /// Pending HDA commands grouped by the BIG_SOURCE_NAME of their item, rebuilt from scratch
        /// by SortHDAItems.
        /// </summary>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[(int)DalsaTor.BIG_SOURCE_NAME.SIZE];

        public Generation8_Sk244BKZ_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            this._SuccessConnectCnt = 0;
            this._StrDeviceTypeName = "СПЕКОН СК-244 БКЗ";
            // All three per-group arrays are filled here before any method indexes them.
            for (int i = 0; i < this._ItemAttributesSK244BKZCommand_Current.Length; i++)
            {
                this._ItemAttributesSK244BKZCommand_Current[i] = new ItemAttributesSK244BKZCommand();
            }
            for (int i = 0; i < this._ItemAttributesSK244BKZCommand_Archive.Length; i++)
            {
                this._ItemAttributesSK244BKZCommand_Archive[i] = new ItemAttributesSK244BKZCommand();
            }
            for (int i = 0; i < this._cmd_array_hda.Length; i++)
            {
                this._cmd_array_hda[i] = new ClientCommandArray();
            }
            // Runs last, and copies the buffers, length fields and connection status object into
            // _io.
            this.InitSpeconDriver();
        }

        ~Generation8_Sk244BKZ_Device()
        {
        }

        public override int GetConnect()
        {
            // NetNum is assigned again here because ParseItemAttributes can change _NetAddress
            // from the Connection item after InitSpeconDriver copied it; protocol and Modbus type
            // are refreshed from their fields the same way.
            this._io.m_NetNum = (byte)this._NetAddress;
            this._io.m_ProtocolType = this._ProtocolType;
            this._io.m_ModbusType = this._ModbusType;

            AddLogString("Попытка связи с прибором...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");

            // Resets the HDA timer and counters. The Prev counters are set to UInt32.MaxValue so
            // that the first WorkLoop after connecting sees a difference and rebuilds every
            // grouping.
            this._LastReadArchInfoTime = new DateTime(0);
            this._need_read_hda_cmd_immediatelly_cnt = 0;
            this._hda_cmd_cnt = 0;
            this._HDACommandsInUse = 0;
            this._OnChangeCnt = 0;
            this._PrevOnChangeCnt = UInt32.MaxValue;
            this._HDACommandChangeCnt = 0;
            this._PrevHDACommandChangeCnt = UInt32.MaxValue;

            this._ChildrenCnt = 0;
            this._PrevChildrenCnt = UInt32.MaxValue;

            // Passes 1 only before the first successful connect and 0 on every reconnect.
            this._Sk244BKZ.ClearData((this._SuccessConnectCnt == 0) ? 1 : 0);

            // Five reads run in fixed order. The first one that returns 0 sets connection status 0
            // and status SKIP, and GetConnect returns 0 without reading the later blocks.
            if (this.ReadVersionInfo() == 0)
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Generation8_Specon_Device.Status.SKIP;
                return 0;
            }
            if (this.ReadCheckSumms_RAM() == 0)
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Generation8_Specon_Device.Status.SKIP;
                return 0;
            }
            if (this.ReadExtDevices_FLASH() == 0)
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Generation8_Specon_Device.Status.SKIP;
                return 0;
            }

            if (this.ReadPhysMeans_FLASH() == 0)
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Generation8_Specon_Device.Status.SKIP;
                return 0;
            }

            // Besides reading, the wrapper stamps _LastReadArchInfoTime, so the HDA step's
            // 30-second timer starts at connection time.
            if (this.ReadArchiveInfo_RAM(1) == 0)
            {
                this._connectionStatus.m_Value = 0;
                this._Status = Generation8_Specon_Device.Status.SKIP;
                return 0;
            }

            // Reached only after all five reads succeeded.
            this._Sk244BKZ.CopyAllData();

            this._connectionStatus.m_Value = 1;
            this._Status = Generation8_Specon_Device.Status.WORK;
            // Signals the connected event; incrementing the success counter makes later connects
            // pass 0 to ClearData.
            this._deviceConnected.Set();
            this._ConnectedTime = DateTime.Now;
            this._SuccessConnectCnt++;
            AddLogString("Переход в рабочий режим опроса...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            return 1;
        }

        /// <summary>
        /// Does nothing until the status is WORK. The counters are copied to locals first, and
        /// those copies become the Prev values at the end. An increment made during this cycle,
        /// such as GetItemRequiredOperation bumping _HDACommandChangeCnt inside
        /// Execute_HDA_ClientCommand, therefore still differs on the next cycle and triggers a new
        /// sort.
        /// </summary>
        public override int WorkLoop()//Действия на каждом цикле обмена с ОРС сервером или локальной logic
        {
            UInt64 currHDACommandChangeCnt = 0;

            if(_Status != Generation8_Specon_Device.Status.WORK) return 1;

            currHDACommandChangeCnt = _HDACommandChangeCnt;
            UInt64 on_change_cnt = _OnChangeCnt;
            UInt64 children_cnt = _ChildrenCnt;

            // Current items are regrouped on a value change or a child-count change; passing 1
            // also recomputes the subscribed count and the minimum intervals.
            if(_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
            {
                lock(_attributesArrayAll_Current)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK244BKZCommand_Current, 1);
                }
            }

            // Archive items are regrouped only when children were added or removed. Passing 0
            // keeps the subscribed count from the current-item sort.
            if(_ChildrenCnt != _PrevChildrenCnt)
            {
                lock(_attributesArrayAll_Archive)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK244BKZCommand_Archive, 0);
                }
            }

            // The HDA command lists are built from the archive grouping and the command states, so
            // they are rebuilt after that grouping is.
            if(currHDACommandChangeCnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
                SortHDAItems();

            _PrevOnChangeCnt = on_change_cnt;
            _PrevChildrenCnt = children_cnt;
            _PrevHDACommandChangeCnt = currHDACommandChangeCnt;

            // Direct commands run first, then HDA commands (only when archive items and pending
            // HDA commands exist), then the timed subscription reads.
            if(_DA_CommandsEnabled > 0)
                Execute_DA_ClientCommand();

            if(_HDA_CommandsEnabled > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
                Execute_HDA_ClientCommand();

            if(_Subscribe_CommandsEnabled > 0 && _subscribed_da_cnt > 0)
                ReadSubscribeValues();

            return 1;
        }


        //OPC function
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            // A null item throws.
            ItemAttributesSk244BKZ iAttr = null;
            OpcValue val = null;

            if(item == null)
                throw new UserException("Недопустимое значение параметра!", this._Services);

            // Connection items are answered by GetOpcValueByItem4Connection, and a non-null result
            // ends the lookup. Otherwise the item's group chooses the reader; CONNECTION_PARAMS
            // and groups not listed fall out of the switch and return null.
            val = this.GetOpcValueByItem4Connection(item);

            if(val != null) return val;

            iAttr = (ItemAttributesSk244BKZ)item._iAttr;
            if(iAttr == null)
                throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", ((IOptions)item._options).Kind), this._Services);

            // The four record groups share one reader, which gives live values only for
            // CURRENT_RECORD.
            switch(iAttr._bigSourceName)
            {
                case DalsaTor.BIG_SOURCE_NAME.DEVICE_INFO:
                    return this.GetOpcValueByItem4DeviceInfo(iAttr);
                case DalsaTor.BIG_SOURCE_NAME.MANUAL_MANAGE:
                    return this.GetOpcValueByItem4ManualManage(iAttr);
                case DalsaTor.BIG_SOURCE_NAME.CURRENT_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.REGISTER_RECORD:
                    return this.GetOpcValueByItem4Record(iAttr);
                case DalsaTor.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                    return this.GetOpcValueByItem4ChangeBdRecord(iAttr);
                case DalsaTor.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                    return this.GetOpcValueByItem4AdminEventRecord(iAttr);
            }

            return null;
        }


        //Device internal functions
        public void InitSpeconDriver()
        {
            // _io links the byte buffers, the length fields and the connection status object to
            // the Modbus layer, and routes outgoing frames to TransmitBuffer. CDalsaTor is built
            // on it. The protocol and address set here are only starting values, which GetConnect
            // overwrites.
            this._io = new CModbusManager.TIOParameters();
            this._io.m_RxBinBuf = this._inBuffer;
            this._io.m_RxBinLen = this._nBytesRead;
            this._io.m_TxBinBuf = this._outBuffer;
            this._io.m_TxBinLen = this._poketLength;
            this._io.m_IsConnected = this._connectionStatus;
            this._io.m_NetNum = (byte)this._NetAddress;
            this._io.m_ProtocolType = CModbusManager.TProtocolType.MODBUS_RTU;
            this._io.m_ModbusType = this._ModbusType;
            this._io.m_pService = this._Services;
            this._io.m_pSendQueryTo = new CModbusManager.SendQueryTo(this.TransmitBuffer);
            this._Sk244BKZ = new CDalsaTor(this._io);
        }

        /// <summary>
        /// Returns CDalsaTor's result; GetConnect and ReReadDataGroupByType treat 0 as failure.
        /// </summary>
        public int ReadVersionInfo()
        {
            AddLogString("Чтение информации об устройстве...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            return this._Sk244BKZ.ReadVersionInfo();
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk244BKZ iAttr)
        {
            return this._Sk244BKZ.GetOpcValueByItem4DeviceInfo(iAttr._ItemType,
                                                                   iAttr._ItemNumber, ((IOptions)iAttr._DriverItem._options).Kind);
        }

        /// <summary>
        /// Rereads one group from the device. CONNECTION_PARAMS needs no exchange and reports 1.
        /// Any group not listed logs a message and also returns 1, so callers count it as success
        /// even though nothing was read.
        /// </summary>
        public int ReReadDataGroupByType(DalsaTor.BIG_SOURCE_NAME type)
        {
            int retVal = 1;

            switch(type)
            {
                case DalsaTor.BIG_SOURCE_NAME.CONNECTION_PARAMS:
                    {
                        retVal = 1;
                        break;
                    }
                case DalsaTor.BIG_SOURCE_NAME.DEVICE_INFO:
                    {
                        retVal = this.ReadVersionInfo();
                        break;
                    }
                case DalsaTor.BIG_SOURCE_NAME.CURRENT_RECORD:
                    {
                        retVal = this.ReadCurrentRecordClassicModbus();
                        break;
                    }
                default:
                    this._Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Polls CURRENT_RECORD at the smallest subscribe period that SortItemAttributesByCommand
        /// found. For example, items with periods of 5 s and 2 s give a 2 s minimum, so the record
        /// is reread once at least 2 s have passed since _LastTime. For other groups with a period,
        /// only the timestamp is refreshed.
        /// </summary>
        public int ReadSubscribeValues()
        {
            int i = 0;

            if(_Status != Generation8_Specon_Device.Status.WORK) return 1;

            for(i = 0; i < (Int32)DalsaTor.BIG_SOURCE_NAME.SIZE; i++)
            {
                // A zero minimum means no item in the group is subscribed; a group with no items
                // is also skipped.
                if(this._ItemAttributesSK244BKZCommand_Current[i]._MinInterval == new TimeSpan(0) ||
                   this._ItemAttributesSK244BKZCommand_Current[i]._AttributesArray.GetCount() < 1)
                {
                    continue;
                }

                {
                    TimeSpan CurrentTimeInterval = DateTime.Now - this._ItemAttributesSK244BKZCommand_Current[i]._LastTime;

                    if(CurrentTimeInterval >= this._ItemAttributesSK244BKZCommand_Current[i]._MinInterval)
                    {
                        int retVal = 1;

                        switch((DalsaTor.BIG_SOURCE_NAME)i)
                        {
                            case DalsaTor.BIG_SOURCE_NAME.CURRENT_RECORD:
                                {
                                    retVal = this.ReReadDataGroupByType((DalsaTor.BIG_SOURCE_NAME)i);
                                    break;
                                }
                        }

                        // On failure the device drops to SKIP and the loop stops. The method still
                        // returns 1, and _LastTime keeps its old value.
                        if(retVal != 0) this._ItemAttributesSK244BKZCommand_Current[i]._LastTime = System.DateTime.Now;
                        else
                        {
                            this._connectionStatus.m_Value = 0;
                            this._Status = Generation8_Specon_Device.Status.SKIP;
                            return 1;
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// For each group, gathers the DirectWrite and DirectRead commands of its current items
        /// that are not yet ready. Staged write values go to the device in one group write, and one
        /// reread answers all the reads. Every command handled here ends with _is_ready true and a
        /// result code. Advise and HistoryRead are left to the HDA path, and any other type throws.
        /// The method always returns 1.
        /// </summary>
        public int Execute_DA_ClientCommand()
        {
            int retVal = 1;
            int i = 0;
            int j = 0;
            int k = 0;

            if(_Status != Generation8_Specon_Device.Status.WORK) return 1;

            for(i = 0; i < (Int32)DalsaTor.BIG_SOURCE_NAME.SIZE; i++)
            {
                ClientCommandArray read_cmd_array = new ClientCommandArray();
                ClientCommandArray write_cmd_array = new ClientCommandArray();
                // Kept parallel to write_cmd_array: both get one entry per write command in the
                // same order, so index m in one matches index m in the other.
                ItemAttributesSk244BKZArray resetKZCmdAtr = new ItemAttributesSk244BKZArray();

                for(j = 0; j < this._ItemAttributesSK244BKZCommand_Current[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesSk244BKZ iAttr = this._ItemAttributesSK244BKZCommand_Current[i]._AttributesArray.GetAt(j);

                    lock(iAttr._DriverItem._clienCmd)
                    {
                        for(k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(k);

                            if(cmd._is_ready == true)
                                continue;

                            switch(cmd._type)
                            {
                                case ClientCommand.TType.Advise:
                                    break;
                                case ClientCommand.TType.HistoryRead:
                                    break;
                                case ClientCommand.TType.DirectWrite:
                                    write_cmd_array.Add(cmd);
                                    resetKZCmdAtr.Add(iAttr);
                                    break;
                                case ClientCommand.TType.DirectRead:
                                    read_cmd_array.Add(cmd);
                                    break;
                                default:
                                    throw new UserException(string.Format("Generation8_Sk244BKZ_Device: Execute_DA_ClientCommand (1): {0}", ((IOptions)this._options).Kind),
                                                            this._device._Services);
                            }
                        }
                    }
                }

                if(write_cmd_array.GetCount() != 0)
                {
                    int m = 0;
                    int already_prepared_commands = 0;

                    for(m = 0; m < write_cmd_array.GetCount(); m++)
                    {
                        ClientCommand cmd = write_cmd_array.GetAt(m);
                        // A result of -1 answers the write at once with S_OK and 0 rejects it with
                        // E_FAIL. A result of 1 stages the value for the group write, and only
                        // that case leaves the command pending.
                        int irv_prep = this.PrepareAndControlWriteItem(resetKZCmdAtr.GetAt(m), cmd._writing_value);
                        switch(irv_prep)
                        {
                            case -1:
                                write_cmd_array.GetAt(m)._result_code = (int)OPCError.S_OK;
                                write_cmd_array.GetAt(m)._is_ready = true;
                                break;
                            case 0:
                                write_cmd_array.GetAt(m)._result_code = (int)OPCError.E_FAIL;
                                write_cmd_array.GetAt(m)._is_ready = true;
                                break;
                            case 1:
                                {
                                    already_prepared_commands++;
                                    break;
                                }
                        }
                    }

                    // One device write covers every staged value of the group. After a successful
                    // write, the group is reread, its structures are copied and the reread result
                    // decides the code. For MANUAL_MANAGE the reread takes the default branch and
                    // returns 1, so the send result decides. Example: prepare results -1, 1, 1
                    // give the first command S_OK at once, and the other two share the group
                    // result.
                    if(already_prepared_commands > 0)
                    {
                        int result_code = 0;

                        retVal = 1;

                        retVal = this.WriteDataGroupByType((DalsaTor.BIG_SOURCE_NAME)i);
                        if(retVal > 0)
                        {
                            retVal = this.ReReadDataGroupByType((DalsaTor.BIG_SOURCE_NAME)i);
                            this.CopyStructsByType((DalsaTor.BIG_SOURCE_NAME)i);
                        }

                        result_code = retVal > 0 ? (Int32)OPCError.S_OK : (Int32)OPCError.E_FAIL;

                        // Skips commands already answered in the prepare loop.
                        for(m = 0; m < write_cmd_array.GetCount(); m++)
                        {
                            ClientCommand cmd = write_cmd_array.GetAt(m);
                            if(cmd._is_ready == true)
                                continue;

                            write_cmd_array.GetAt(m)._result_code = result_code;
                            write_cmd_array.GetAt(m)._is_ready = true;
                        }
                    }
                }

                // One reread answers every direct read of the group with the same code; for a
                // group ReReadDataGroupByType does not list, that code is S_OK.
                if(read_cmd_array.GetCount() != 0)
                {
                    int result_code = 0;
                    int m = 0;

                    retVal = 1;
                    retVal = this.ReReadDataGroupByType((DalsaTor.BIG_SOURCE_NAME)i);
                    result_code = (retVal > 0) ? (Int32)OPCError.S_OK : (Int32)OPCError.E_FAIL;

                    for(m = 0; m < read_cmd_array.GetCount(); m++)
                    {
                        ClientCommand cmd = read_cmd_array.GetAt(m);

                        read_cmd_array.GetAt(m)._result_code = result_code;
                        read_cmd_array.GetAt(m)._is_ready = true;
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Forwards the value with the item's group, type, number and Kind;
        /// Execute_DA_ClientCommand interprets the -1, 0 and 1 results.
        /// </summary>
        public int PrepareAndControlWriteItem(ItemAttributesSk244BKZ iAttr, object write_value)
        {
            return this._Sk244BKZ.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName,
                                                             iAttr._ItemType, iAttr._ItemNumber, ((IOptions)iAttr._DriverItem._options).Kind);
        }

        /// <summary>
        /// Sends the staged manual-manage command; any other group is logged and returns 0, so its
        /// staged writes end with E_FAIL.
        /// </summary>
        public int WriteDataGroupByType(DalsaTor.BIG_SOURCE_NAME type)
        {
            if(type == DalsaTor.BIG_SOURCE_NAME.MANUAL_MANAGE)
                return this.WriteManualManage();
            this._Services.Logger.AddMessage("Недопустимый тип группы для записи!");
            return 0;
        }

        /// <summary>
        /// Called after a successful group write and reread, so the freshly read data is copied.
        /// </summary>
        public int CopyStructsByType(DalsaTor.BIG_SOURCE_NAME type)
        {
            return this._Sk244BKZ.CopyStructsByType(type);
        }



        /// <summary>
        /// Only ITEM kinds get attributes; UNKNOWN and GROUP throw, as does any other kind value.
        /// </summary>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            if(item == null)
                throw new UserException("Недопустимый аргумент в SetItemAttributese", this._Services);

            KindOfItem retVal = this.GetKindOfItem(item._options);

            if(retVal == KindOfItem.UNKNOWN)
                throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", ((IOptions)item._options).Kind), this._Services);

            if(retVal == Torleria.OPC.Generation8.Common.KindOfItem.GROUP)
                throw new UserException(string.Format("Недопустимый kind элемента {0}", ((IOptions)item._options).Kind), this._Services);

            if(retVal == Torleria.OPC.Generation8.Common.KindOfItem.ITEM)
                return this.ParseItemAttributes(item);

            throw new UserException(string.Format("Неизвестное kind=={0}", ((IOptions)item._options).Kind), this._Services);
        }

        /// <summary>
        /// Turns the item's Kind path into attributes. Example:
        /// "DriverItem___AllVariables.Record.ArchiveNs.2.X" loses its prefixes and becomes group
        /// NS_ARCH_RECORD with type Chrono and file 1 (1-based in the Kind, stored 0-based), and
        /// "X" is passed on to ParseRecord. New attributes start with a zero subscribe period,
        /// which the parsers replace when the item has an Interval property.
        /// </summary>
        public ItemAttributesSk244BKZ ParseItemAttributes(DriverItem item)
        {
            string strkind = ((IOptions)item._options).Kind;
            ItemAttributesSk244BKZ newIAttr = new ItemAttributesSk244BKZ(item);
            newIAttr._DriverItem._ParentSubscribePeriod = System.TimeSpan.Zero;

            // The three connection Kinds are matched as whole strings with no prefix. The
            // Connection item also supplies _NetAddress, which GetConnect later copies into _io.
            if(strkind == "Connection")
            {
                IProperty netProp = ((IOptions)item._options).Properties.Find("NetAddress");
                if(netProp != null)
                {
                    this._NetAddress = (Int32)netProp.Value;
                }
                else
                {
                    new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), this._Services);
                }

                // Within CONNECTION_PARAMS, _ItemType 0, 1 and 3 separate the Connection item, the
                // ModemConnected/Ready4Disconnect pair and CanDisconnect.
                newIAttr._ArchType = 0;
                newIAttr._bigSourceName = DalsaTor.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                newIAttr._ItemType = 0;
            }
            else if(strkind == "ModemConnected" || strkind == "Ready4Disconnect")
            {
                newIAttr._ArchType = 0;
                newIAttr._bigSourceName = DalsaTor.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                newIAttr._ItemType = 1;
            }
            else if(strkind == "CanDisconnect")
            {
                newIAttr._ArchType = 0;
                newIAttr._bigSourceName = DalsaTor.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                newIAttr._ItemType = 3;
            }
            else
            {
                // Every other Kind must carry one of these two prefixes; anything else throws.
                if(strkind.StartsWith("DriverItem___")) strkind = strkind.Replace("DriverItem___", "");
                else if(strkind.StartsWith("Group___")) strkind = strkind.Replace("Group___", "");
                else
                {
                    throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})",
                                                          ((IOptions)item._options).Kind), this._Services);
                }

                if(strkind.StartsWith("AllVariables.DeviceInfo."))
                {
                    strkind = strkind.Replace("AllVariables.DeviceInfo.", "");
                    this.ParseDeviceInfo(item, newIAttr, strkind, SpeconDevice.ARCHIVE_TYPE.Bounds);
                }
                else if(strkind.StartsWith("AllVariables.ManualManage."))
                {
                    strkind = strkind.Replace("AllVariables.ManualManage.", "");
                    this.ParseManualManage(item, newIAttr, strkind, SpeconDevice.ARCHIVE_TYPE.Bounds);
                }
                else if(strkind.StartsWith("AllVariables.Record."))
                {
                    // recordType starts at SIZE, the marker for an unassigned group; every branch
                    // below either sets it or throws.
                    SpeconDevice.ARCHIVE_TYPE archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                    DalsaTor.BIG_SOURCE_NAME recordType = DalsaTor.BIG_SOURCE_NAME.SIZE;

                    strkind = strkind.Replace("AllVariables.Record.", "");

                    if(strkind.StartsWith("Current."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                        recordType = DalsaTor.BIG_SOURCE_NAME.CURRENT_RECORD;
                        strkind = strkind.Replace("Current.", "");
                    }
                    else if(strkind.StartsWith("ArchiveCurrent."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        recordType = DalsaTor.BIG_SOURCE_NAME.ARCHIVE_RECORD;
                        strkind = strkind.Replace("ArchiveCurrent.", "");
                    }
                    else if(strkind.StartsWith("ArchiveRegister."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        recordType = DalsaTor.BIG_SOURCE_NAME.REGISTER_RECORD;
                        strkind = strkind.Replace("ArchiveRegister.", "");
                    }
                    else if(strkind.StartsWith("ArchiveChangeBD."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        recordType = DalsaTor.BIG_SOURCE_NAME.CHANGE_BD_RECORD;
                        strkind = strkind.Replace("ArchiveChangeBD.", "");
                    }
                    else if(strkind.StartsWith("ArchiveAdminEvent."))
                    {
                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        recordType = DalsaTor.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD;
                        strkind = strkind.Replace("ArchiveAdminEvent.", "");
                    }
                    else if(strkind.StartsWith("ArchiveNs."))
                    {
                        // ArchiveNs needs a file number before the first dot. It is 1-based in the
                        // Kind and stored 0-based, and Int32.Parse throws FormatException if it is
                        // not numeric.
                        int subStringIndex = -1;
                        string subStringStrFileNum;

                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                        recordType = DalsaTor.BIG_SOURCE_NAME.NS_ARCH_RECORD;
                        strkind = strkind.Replace("ArchiveNs.", "");

                        subStringIndex = strkind.IndexOf(".");
                        if(subStringIndex == -1)
                        {
                            throw new UserException(string.Format("Недопустимый тип данных для элемента {0}",
                                                                  ((IOptions)item._options).Kind),
                                                    this._Services);
                        }

                        subStringStrFileNum = strkind.Substring(0, subStringIndex);
                        strkind = strkind.Remove(0, subStringIndex + 1);
                        newIAttr._ArchNsFileNum = Int32.Parse(subStringStrFileNum);
                        newIAttr._ArchNsFileNum--;
                    }
                    else
                    {
                        throw new UserException(string.Format("Необрабатываемый тип для ({0})",
                                                              ((IOptions)item._options).Kind),
                                                this._Services);
                    }

                    switch(recordType)
                    {
                        case DalsaTor.BIG_SOURCE_NAME.CURRENT_RECORD:
                        case DalsaTor.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                        case DalsaTor.BIG_SOURCE_NAME.REGISTER_RECORD:
                        case DalsaTor.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                            this.ParseRecord(item, newIAttr, strkind, archType, recordType);
                            break;
                        case DalsaTor.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                            this.ParseChangeBdRecord(item, newIAttr, strkind, archType, recordType);
                            break;
                        case DalsaTor.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD:
                            this.ParseAdminEventRecord(item, newIAttr, strkind, archType, recordType);
                            break;

                        default: throw new UserException(string.Format("Необрабатываемый тип для ({0})",
                                                                        ((IOptions)item._options).Kind),
                                                          this._Services);
                    }
                }
                else
                    throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})",
                                                          ((IOptions)item._options).Kind), this._Services);
            }


            // Chrono items go to the archive list and all others to the current list;
            // _all_items_cnt counts both lists.
            if(newIAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono) this._attributesArrayAll_Archive.Add(newIAttr);
            else this._attributesArrayAll_Current.Add(newIAttr);
            this._all_items_cnt = this._attributesArrayAll_Current.GetCount() + this._attributesArrayAll_Archive.GetCount();

            return newIAttr;
        }

        /// <summary>
        /// Reports 1 only for Bounds items; archive items return 0.
        /// </summary>
        public override int Read(DriverItem item)
        {
            ItemAttributesSk244BKZ iAttr = (ItemAttributesSk244BKZ)item._iAttr;

            if(iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds) return 0;

            return 1;
        }

        /// <summary>
        /// Returns 0 when the item is not writable, otherwise 1; there is no device exchange here.
        /// </summary>
        public int Write(DriverItem item, object value)
        {
            ItemAttributesSk244BKZ iAttr = (ItemAttributesSk244BKZ)item._iAttr;

            if(!iAttr._WriteEnable) return 0;

            return 1;
        }

        /// <summary>
        /// DEVICE_INFO items always use item number 0, and an unrecognised name falls back to
        /// STR_DEVICE_TYPE.
        /// </summary>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk244BKZ iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = DalsaTor.BIG_SOURCE_NAME.DEVICE_INFO;

            IProperty intervalProp = ((IOptions)item._options).Properties.Find("Interval");
            if(intervalProp != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intervalProp.Value;

            iAttr._ItemNumber = 0;

            switch(kind)
            {
                case "DeviceType": iAttr._ItemType = (sbyte)DalsaTor.DEVICE_INFO_TYPE.STR_DEVICE_TYPE; break;
                case "SoftwareVersion": iAttr._ItemType = (sbyte)DalsaTor.DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION; break;
                case "HardwareVersion": iAttr._ItemType = (sbyte)DalsaTor.DEVICE_INFO_TYPE.STR_HARDWARE_VERSION; break;
                case "ByteOrder": iAttr._ItemType = (sbyte)DalsaTor.DEVICE_INFO_TYPE.STR_BYTE_ORDER; break;
                case "WordOrder": iAttr._ItemType = (sbyte)DalsaTor.DEVICE_INFO_TYPE.STR_WORD_ORDER; break;
                case "ReleaseDate": iAttr._ItemType = (sbyte)DalsaTor.DEVICE_INFO_TYPE.STR_RELEASE_DATE; break;
                default: iAttr._ItemType = (sbyte)DalsaTor.DEVICE_INFO_TYPE.STR_DEVICE_TYPE; break;
            }
        }

        /// <summary>
        /// Clears every group, then adds each attribute to the slot of its BIG_SOURCE_NAME,
        /// skipping SIZE. When CheckSubscribePeriod is above 0, it also counts subscribed items
        /// into _subscribed_da_cnt and keeps the smallest nonzero period per group, treating a zero
        /// _MinInterval as unset. For example, periods of 10 s, 0 and 3 s give 3 s. WorkLoop holds
        /// the lock of arrayAll while calling this.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk244BKZArray arrayAll, ItemAttributesSK244BKZCommand[] ItemAttributesSK244BKZCommand, int CheckSubscribePeriod)
        {
            int i = 0;
            int j = (int)DalsaTor.BIG_SOURCE_NAME.SIZE;

            for(i = 0; i < j; i++)
            {
                ItemAttributesSK244BKZCommand[i].Clear();
            }

            if(CheckSubscribePeriod > 0) this._subscribed_da_cnt = 0;
            for(i = 0; i < arrayAll.GetCount(); i++)
            {
                ItemAttributesSk244BKZ iAttr = arrayAll.GetAt(i);

                if(iAttr._bigSourceName != DalsaTor.BIG_SOURCE_NAME.SIZE)
                {
                    ItemAttributesSK244BKZCommand[(Int32)iAttr._bigSourceName]._AttributesArray.Add(iAttr);

                    if(CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != System.TimeSpan.Zero)
                    {
                        this._subscribed_da_cnt++;

                        if(ItemAttributesSK244BKZCommand[(Int32)iAttr._bigSourceName]._MinInterval == System.TimeSpan.Zero ||
                           iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK244BKZCommand[(Int32)iAttr._bigSourceName]._MinInterval)
                        {
                            ItemAttributesSK244BKZCommand[(Int32)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs at least one comm settings entry and checks only the first. If its connection type
        /// equals the modem literal, each of ModemConnected, Ready4Disconnect and CanDisconnect
        /// must exist among the current items; otherwise it throws, naming the first one missing.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            if(this._DevCommSettings.Count < 1)
            {
                throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), this._Services);
            }

            DeviceCommSettings devCommSettings = (DeviceCommSettings)this._DevCommSettings[0];

            if(devCommSettings._ConnectType == "Модемное")
            {
                string[] str = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] str2 = { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };

                for(int i = 0; i < 3; i++)
                {
                    bool isFound = false;
                    for(int j = 0; j < this._attributesArrayAll_Current.GetCount(); j++)
                    {
                        if(((IOptions)this._attributesArrayAll_Current.GetAt(j)._DriverItem._options).Kind == str[i])
                        {
                            isFound = true;
                            break;
                        }
                    }
                    if(!isFound) throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", str2[i]), this._Services);
                }
            }
        }

        /// <summary>
        /// A result of 0 counts as failure in ReadSubscribeValues and gives E_FAIL to direct reads
        /// of CURRENT_RECORD.
        /// </summary>
        public int ReadCurrentRecordClassicModbus()
        {
            AddLogString("Чтение текущей рабочей записи (тип 1)...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            return this._Sk244BKZ.ReadCurrentRecordClassicModbus();
        }

        /// <summary>
        /// Fills attributes for a record item from the rest of its Kind. Numbered parts are 1-based
        /// in the Kind and stored 0-based, so "AnalogParams.4" gives item number 3. Int32.Parse
        /// throws FormatException on non-numeric text, and an unknown section throws a
        /// UserException.
        /// </summary>
        public void ParseRecord(DriverItem item, ItemAttributesSk244BKZ iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, DalsaTor.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            switch(RecType)
            {
                // Only the three archive-style groups are marked as archive items; CURRENT_RECORD
                // is not.
                case DalsaTor.BIG_SOURCE_NAME.CURRENT_RECORD: iAttr._IsArchiveItem = 0; break;
                case DalsaTor.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.REGISTER_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.NS_ARCH_RECORD: iAttr._IsArchiveItem = 1; break;
            }

            IProperty intervalProp = ((IOptions)item._options).Properties.Find("Interval");
            if(intervalProp != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intervalProp.Value;

            if(kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.WORK_CHRONO;
                iAttr._ItemNumber = Int32.Parse(kind); iAttr._ItemNumber--;
            }
            else if(kind.StartsWith("AnalogParams."))
            {
                kind = kind.Replace("AnalogParams.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.ANALOG_VALUES;
                iAttr._ItemNumber = Int32.Parse(kind); iAttr._ItemNumber--;
            }

            else if(kind.StartsWith("AvarPredSit."))
            {
                kind = kind.Replace("AvarPredSit.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.AVAR_PRED_SIT;
                iAttr._ItemNumber = 0;
                // The "BitArray_" marker is optional, so "AvarPredSit.BitArray_5" and
                // "AvarPredSit.5" both give item number 4.
                if(kind.StartsWith("BitArray_")) kind = kind.Replace("BitArray_", "");
                iAttr._ItemNumber += Int32.Parse(kind); iAttr._ItemNumber--;
            }

            else if(kind.StartsWith("SysSost."))
            {
                kind = kind.Replace("SysSost.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.SYS_SOST;

                // Names other than String and Number leave _ItemNumber unchanged.
                switch(kind)
                {
                    case "String": iAttr._ItemNumber = (sbyte)DalsaTor.RECORD_SYS_SOST.STRING; break;
                    case "Number": iAttr._ItemNumber = (sbyte)DalsaTor.RECORD_SYS_SOST.NUMBER; break;
                }
            }
            else if(kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
            {
                int subStringIndex = -1;
                int groupNo = 0;
                int itemNo = 0;

                if(kind.StartsWith("SostInputs."))
                {
                    kind = kind.Replace("SostInputs.", "");
                    iAttr._ItemType = (sbyte)DalsaTor.RECORD.SOST_INPUTS;
                }
                else
                {
                    kind = kind.Replace("SostOutputs.", "");
                    iAttr._ItemType = (sbyte)DalsaTor.RECORD.SOST_OUTPUTS;
                }

                // The Kind must be group.item. For example, "SostInputs.2.BitArray_3" gives group
                // 1 and item 2, stored as m_MaxInOutItemsCnt + 2, since each group takes
                // m_MaxInOutItemsCnt slots.
                subStringIndex = kind.IndexOf(".");

                if(subStringIndex == -1)
                {
                    throw new UserException(string.Format("Недопустимый тип данных для элемента {0}",
                                                          ((IOptions)item._options).Kind), this._Services);
                }

                string str1 = kind.Substring(0, subStringIndex);
                string str2 = kind.Substring(subStringIndex + 1);

                if(str2.StartsWith("BitArray_")) str2 = str2.Replace("BitArray_", "");
                groupNo = Int32.Parse(str1); groupNo--;
                itemNo = Int32.Parse(str2); itemNo--;
                iAttr._ItemNumber = groupNo * CDalsaTor.m_MaxInOutItemsCnt + itemNo;
            }
            else if(kind.StartsWith("Common."))
            {
                kind = kind.Replace("Common.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.COMMON;

                // Names other than the three listed leave _ItemNumber unchanged.
                switch(kind)
                {
                    case "CauseOfAvar": iAttr._ItemNumber = (sbyte)DalsaTor.COMMON_TYPE.CAUSE_OF_AVAR; break;
                    case "BlockedZno": iAttr._ItemNumber = (sbyte)DalsaTor.COMMON_TYPE.BLOCKED_Z_NO; break;
                    case "CurrentOper": iAttr._ItemNumber = (sbyte)DalsaTor.COMMON_TYPE.CURRENT_OPER; break;
                }
            }

            else if(kind.StartsWith("SostK."))
            {
                kind = kind.Replace("SostK.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.SOST_K;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else if(kind.StartsWith("SostReg."))
            {
                kind = kind.Replace("SostReg.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.SOST_REG;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }
            else if(kind.StartsWith("SostMech."))
            {
                kind = kind.Replace("SostMech.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.SOST_MECH;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }

            else if(kind.StartsWith("NasosSost."))
            {
                // The pump number before the first dot is stored 0-based. The field name after it
                // is only checked against the five allowed names and is not stored, so
                // "NasosSost.3.Purpose" gives item number 2.
                int subStringIndex = -1;

                kind = kind.Replace("NasosSost.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.SOST_NASOS;
                subStringIndex = kind.IndexOf(".");
                iAttr._ItemNumber = Int32.Parse(kind.Substring(0, subStringIndex)) - 1;
                kind = kind.Remove(0, subStringIndex + 1);

                switch(kind)
                {
                    case "ToutResurs": break;
                    case "ToutAvarNasos": break;
                    case "Purpose": break;
                    case "SostZadw": break;
                    case "SostZadwAfter": break;

                    default:
                        throw new UserException(string.Format("Недопустимый тип данных для элемента {0}",
                                                              ((IOptions)item._options).Kind), this._Services);
                }
            }
            else if(kind.StartsWith("NasosGrSost."))
            {
                kind = kind.Replace("NasosGrSost.", "");
                iAttr._ItemType = (sbyte)DalsaTor.RECORD.SOST_NASOS_GR;
                iAttr._ItemNumber = Int32.Parse(kind) - 1;
            }

            else
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}",
                                                      ((IOptions)item._options).Kind), this._Services);
        }

        /// <summary>
        /// Live values exist only for CURRENT_RECORD. The archive groups return a fixed text with
        /// BAD_COMM_FAILURE quality that points the client to HDA, and any other group returns a
        /// BAD zero.
        /// </summary>
        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk244BKZ iAttr)
        {
            switch(iAttr._bigSourceName)
            {
                case DalsaTor.BIG_SOURCE_NAME.CURRENT_RECORD:
                    return this._Sk244BKZ.GetOpcValueByItem4CurrentRecord(iAttr._ItemType,
                                                                              iAttr._ItemNumber, ((IOptions)iAttr._DriverItem._options).Kind);
                case DalsaTor.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.REGISTER_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.NS_ARCH_RECORD:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BAD_COMM_FAILURE, System.DateTime.Now);
            }

            return new OpcValue(0, OpcQuality.BAD, System.DateTime.Now);
        }

        /// <summary>
        /// In this class it is called only from GetConnect, as the second of its reads.
        /// </summary>
        public int ReadCheckSumms_RAM()
        {
            AddLogString("Чтение контрольных сумм...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            return this._Sk244BKZ.ReadCheckSumms_RAM();
        }

        /// <summary>
        /// In this class it is called only from GetConnect, before ReadPhysMeans_FLASH.
        /// </summary>
        public int ReadExtDevices_FLASH()
        {
            AddLogString("Чтение списка подключенных внешних устройств...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            return this._Sk244BKZ.ReadExtDevices_FLASH();
        }


        public int ReadPhysMeans_FLASH()
        {
            AddLogString("Чтение физ. каналов внешних устройств...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            return this._Sk244BKZ.ReadPhysMeans_FLASH();
        }

        /// <summary>
        /// Runs at most one archive record read per call. Archive info is reread first in three
        /// cases: a command needs immediate service, archive info was never read, or more than 30 s
        /// have passed since the last read. Otherwise the call returns 1 at once, so settled
        /// commands are only reprocessed every 30 s. After that, every HDA command is evaluated and
        /// updated, and the first one that needs a read supplies the read parameters.
        /// </summary>
        public int Execute_HDA_ClientCommand()
        {
            if(_Status != Generation8_Specon_Device.Status.WORK) return 1;
            if(this._hda_cmd_cnt == 0) return 1;

            int i = 0;
            int j = 0;

            if(this._need_read_hda_cmd_immediatelly_cnt > 0 || this._LastReadArchInfoTime == new DateTime(0) ||
               (this._need_read_hda_cmd_immediatelly_cnt == 0 && ((TimeSpan)(DateTime.Now - this._LastReadArchInfoTime) > new TimeSpan(0, 0, 30)))
            )
            {
                // A failed archive info read sets SKIP and returns 0.
                if(this.ReadArchiveInfo_RAM(1) == 0)
                {
                    this._connectionStatus.m_Value = 0;
                    this._Status = Generation8_Specon_Device.Status.SKIP;
                    return 0;
                }
            }
            else return 1;

            // A zero m_IsMustRead means no command has claimed the read yet.
            SpeconDevice.THDAParams currentHDAParams = new SpeconDevice.THDAParams();
            currentHDAParams.m_IsMustRead = 0;
            currentHDAParams.m_IsMustUpdate = 0;
            currentHDAParams.m_ArchType = 0;
            currentHDAParams.m_FileNo = 0;
            currentHDAParams.m_RecNo = 0;

            for(i = 0; i < (Int32)DalsaTor.BIG_SOURCE_NAME.SIZE; i++)
            {
                for(j = 0; j < this._cmd_array_hda[i].GetCount(); j++)
                {
                    ClientCommand cmd = this._cmd_array_hda[i].GetAt(j);
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (cmd)
                    {
                    SpeconDevice.THDAParams newHDAParams = this.GetItemRequiredOperation(cmd);
                    if(newHDAParams.m_IsMustUpdate != 0) this.UpdateHDAItemClientCmdValue(cmd, newHDAParams);

                    // Only the first command that needs a read is kept; the others are evaluated
                    // again on later calls.
                    if(newHDAParams.m_IsMustRead != 0 && currentHDAParams.m_IsMustRead == 0) currentHDAParams = newHDAParams;
                    }
                }
            }

            if(currentHDAParams.m_IsMustRead != 0)
            {
                // Returns 0 when the record read returns less than 1; the status is not changed
                // here.
                if(this.ReadArchiveRecordClassicModbus(currentHDAParams) < 1) return 0;
            }

            return 1;
        }

        /// <summary>
        /// Builds the request from the command's time range, the item's identity and the command's
        /// stored HDA state. Only the archive, register, change-BD, admin-event and NS groups go to
        /// CDalsaTor; any other group returns with both flags 0. After the call, the state fields
        /// are copied back into the command, so the next cycle continues from where this one
        /// stopped.
        /// </summary>
        private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            byte hdaCmdPrevAdvisingState = 0;
            SpeconDevice.THDAParams hda_params = new SpeconDevice.THDAParams();
            ItemAttributesSk244BKZ iAttr = (ItemAttributesSk244BKZ)cmd._iAttr;

            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_pOPCValues = new ArrayList();
            hda_params.m_StartTime = cmd._startTime;
            hda_params.m_EndTime = cmd._endTime;

            hda_params.m_ArchType = (UInt16)iAttr._bigSourceName;
            hda_params.m_FileNo = 0;
            hda_params.m_RecNo = 0;

            hda_params.m_iType = iAttr._ItemType;
            hda_params.m_ItemNumber = iAttr._ItemNumber;
            hda_params.m_pKind = ((IOptions)iAttr._DriverItem._options).Kind;
            hda_params.m_IsAdvise = (byte)((cmd._type == ClientCommand.TType.Advise) ? 1 : 0);

            hda_params.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
            hda_params.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            hda_params.m_LastHDATime = cmd._LastHDATime;

            switch(iAttr._bigSourceName)
            {
                case DalsaTor.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.REGISTER_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.CHANGE_BD_RECORD:
                case DalsaTor.BIG_SOURCE_NAME.ADMIN_EVENTS_RECORD: hda_params.m_FileNo = 0; break;
                // NS archive items address their own file number (parsed 0-based); the other
                // groups use file 0.
                case DalsaTor.BIG_SOURCE_NAME.NS_ARCH_RECORD: hda_params.m_FileNo = (UInt16)iAttr._ArchNsFileNum; break;
                default: hda_params.m_IsMustRead = 0; hda_params.m_IsMustUpdate = 0; return hda_params;
            }

            hdaCmdPrevAdvisingState = hda_params.m_IsAdvisingNow;
            this._Sk244BKZ.GetItemRequiredOperation(hda_params);
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
            cmd._LastHDATime = hda_params.m_LastHDATime;

            // A change in advising state bumps _HDACommandChangeCnt, which makes the next WorkLoop
            // rebuild the HDA lists.
            if(hdaCmdPrevAdvisingState != hda_params.m_IsAdvisingNow)
                this._HDACommandChangeCnt++;

            return hda_params;
        }

        /// <summary>
        /// Appends a new OpcValue to the command for each returned value, then empties the returned
        /// list. The command becomes ready when values arrived, or when none arrived and
        /// _LastUpdateValCnt was -1. For example, 0 values after -1 make it ready, but 0 values
        /// after 0 do not. The count is stored for the next call.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
        {
            int subscr_value_cnt = hda_params.m_pOPCValues.Count;
            for(int k = 0; k < hda_params.m_pOPCValues.Count; k++)
            {
                OpcValue opc_value = (OpcValue)hda_params.m_pOPCValues[k];
                cmd._OPC_HDA_Values.Add(new OpcValue(opc_value.Value, opc_value.Quality, opc_value.Time));
            }
            hda_params.m_pOPCValues.Clear();

            if(subscr_value_cnt > 0 || (subscr_value_cnt == 0 && cmd._LastUpdateValCnt == -1))
                cmd._is_ready = true;

            cmd._LastUpdateValCnt = subscr_value_cnt;
        }

        /// <summary>
        /// Stamps the read time even when the read fails, which restarts the 30-second timer in
        /// Execute_HDA_ClientCommand.
        /// </summary>
        public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
        {
            AddLogString("Чтение каталога архива...(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            int retRes = this._Sk244BKZ.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
            this._LastReadArchInfoTime = System.DateTime.Now;
            return retRes;
        }

        /// <summary>
        /// Logs the archive type, file number and record number before the read.
        /// </summary>
        public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
        {
            AddLogString((String.Format("Чтение архива (тип {0}, файл {1}, запись {2})...", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo)) +
                                          "(" + this._StrDeviceTypeName + " №" + this._NetAddress + ")");
            return this._Sk244BKZ.ReadArchiveRecordClassicModbus(hda_params);
        }

        /// <summary>
        /// Change-BD items accept only the name Text, with item number 0, and are always marked as
        /// archive items.
        /// </summary>
        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk244BKZ iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, DalsaTor.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty intervalProp = ((IOptions)item._options).Properties.Find("Interval");
            if(intervalProp != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intervalProp.Value;

            if (kind== "Text")
            {
                iAttr._ItemType = (sbyte)DalsaTor.CHANGE_BD_RECORD.TEXT;
                iAttr._ItemNumber = 0;
            }
            else
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", ((IOptions)item._options).Kind), this._Services);
        }

        /// <summary>
        /// Text items return the fixed HDA text with BAD_COMM_FAILURE; anything else returns a BAD
        /// zero.
        /// </summary>
        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk244BKZ iAttr)
        {
            switch ((DalsaTor.CHANGE_BD_RECORD)iAttr._ItemType)
            {
                case DalsaTor.CHANGE_BD_RECORD.TEXT:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BAD_COMM_FAILURE, System.DateTime.Now);
            }

            return new OpcValue(0, OpcQuality.BAD, System.DateTime.Now);
        }

        /// <summary>
        /// Admin-event items accept only the name Text, with item number 0, and are always marked
        /// as archive items.
        /// </summary>
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk244BKZ iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, DalsaTor.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;

            IProperty intervalProp = ((IOptions)item._options).Properties.Find("Interval");
            if(intervalProp != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intervalProp.Value;

            if (kind== "Text")
            {
                iAttr._ItemType = (sbyte)DalsaTor.ADMIN_RECORD.TEXT;
                iAttr._ItemNumber = 0;
            }
            else
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", ((IOptions)item._options).Kind), this._Services);
        }

        /// <summary>
        /// Text items return the fixed HDA text with BAD_COMM_FAILURE; anything else returns a BAD
        /// zero.
        /// </summary>
        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk244BKZ iAttr)
        {
            switch ((DalsaTor.ADMIN_RECORD)iAttr._ItemType)
            {
                case DalsaTor.ADMIN_RECORD.TEXT:
                    return new OpcValue("Use OPC HDA server", OpcQuality.BAD_COMM_FAILURE, System.DateTime.Now);
            }

            return new OpcValue(0, OpcQuality.BAD, System.DateTime.Now);
        }

        /// <summary>
        /// Rebuilds _cmd_array_hda from the archive groups. Only pending Advise and HistoryRead
        /// commands are kept; DirectWrite and DirectRead are skipped, and any other type throws. It
        /// also recounts _hda_cmd_cnt, the commands needing immediate reads, and the unfinished
        /// ones, which become _HDACommandsInUse. Example: three pending commands, one unfinished
        /// and one advising, give _hda_cmd_cnt 3, immediate count 2 and in-use count 1.
        /// </summary>
        public void SortHDAItems()
        {
            int i = 0;
            int j = (int)DalsaTor.BIG_SOURCE_NAME.SIZE;
            int k = 0;
            UInt64 cnt_hda_cmds_in_proc = 0;

            this._need_read_hda_cmd_immediatelly_cnt = 0;
            this._hda_cmd_cnt = 0;

            for(i = 0; i < j; i++)
            {
                this._cmd_array_hda[i].Clear();

                for(k = 0; k < this._ItemAttributesSK244BKZCommand_Archive[i]._AttributesArray.GetCount(); k++)
                {
                    ItemAttributesSk244BKZ iAttr = this._ItemAttributesSK244BKZCommand_Archive[i]._AttributesArray.GetAt(k);

                    lock(iAttr._DriverItem._clienCmd)
                    {
                        int m = 0;
                        for(m = 0; m < iAttr._DriverItem._clienCmd.GetCount(); m++)
                        {
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(m);

                            if(cmd._is_ready == true)
                                continue;

                            switch(cmd._type)
                            {
                                case ClientCommand.TType.DirectWrite:
                                case ClientCommand.TType.DirectRead: break;
                                case ClientCommand.TType.Advise:
                                case ClientCommand.TType.HistoryRead:
                                    {
                                        // A command can count toward both totals; an unfinished
                                        // command that is also advising adds one to each.
                                        if(cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1)
                                            this._need_read_hda_cmd_immediatelly_cnt++;
                                        if(cmd._IsHDAMandatoryFinished == 0)
                                            cnt_hda_cmds_in_proc++;

                                        this._cmd_array_hda[i].Add(cmd);
                                        this._hda_cmd_cnt++;

                                        break;
                                    }

                                default:
                                    throw new UserException(string.Format("Generation8_Sk244BKZ_Device: SortHDAItems (1): {0}", ((IOptions)this._options).Kind),
                                                            this._device._Services);
                            }
                        }
                    }
                }
            }

            this._HDACommandsInUse = cnt_hda_cmds_in_proc;
        }


        //Override methods
        public override int CheckReady4Disconnect()
        {
            // Disconnecting is allowed only when the last SortHDAItems found no unfinished HDA
            // command.
            if(this._HDACommandsInUse > 0) return 0;
            return 1;
        }

        /// <summary>
        /// Removes the first attribute whose driver item is element, searching the current list
        /// first. Finding it sets i to -1, which skips the archive search. If the current loop ends
        /// without a match, i equals that list's count, which is at least 0, so the archive list is
        /// searched.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i = 0;

            for(i = 0; i < this._attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk244BKZ iAttr = this._attributesArrayAll_Current.GetAt(i);

                if(iAttr._DriverItem == element)
                {
                    this._attributesArrayAll_Current.Remove(iAttr);
                    i = -1;
                    break;
                }
            }

            if(i >= 0)
            {
                for(i = 0; i < this._attributesArrayAll_Archive.GetCount(); i++)
                {
                    ItemAttributesSk244BKZ iAttr = this._attributesArrayAll_Archive.GetAt(i);

                    if(iAttr._DriverItem == element)
                    {
                        this._attributesArrayAll_Archive.Remove(iAttr);
                        i = -1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// MANUAL_MANAGE items use item number 0, and an unknown name falls back to MECH_TYPE. This
        /// is the only group that WriteDataGroupByType sends to the device.
        /// </summary>
        public void ParseManualManage(DriverItem item, ItemAttributesSk244BKZ iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = DalsaTor.BIG_SOURCE_NAME.MANUAL_MANAGE;

            IProperty intervalProp = ((IOptions)item._options).Properties.Find("Interval");
            if(intervalProp != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)intervalProp.Value;

            iAttr._ItemNumber = 0;

            switch(kind)
            {
                case "MechType": iAttr._ItemType = (sbyte)DalsaTor.MANUAL_MANAGE_TYPE.MECH_TYPE; break;
                case "MechNo": iAttr._ItemType = (sbyte)DalsaTor.MANUAL_MANAGE_TYPE.MECH_NO; break;
                case "Cmd": iAttr._ItemType = (sbyte)DalsaTor.MANUAL_MANAGE_TYPE.CMD; break;
                case "Tout": iAttr._ItemType = (sbyte)DalsaTor.MANUAL_MANAGE_TYPE.TOUT; break;
                case "Exe": iAttr._ItemType = (sbyte)DalsaTor.MANUAL_MANAGE_TYPE.EXE; break;
                case "Result": iAttr._ItemType = (sbyte)DalsaTor.MANUAL_MANAGE_TYPE.RESULT; break;
                default: iAttr._ItemType = (sbyte)DalsaTor.MANUAL_MANAGE_TYPE.MECH_TYPE; break;
            }
        }

        public OpcValue GetOpcValueByItem4ManualManage(ItemAttributesSk244BKZ iAttr)
        {

            return this._Sk244BKZ.GetOpcValueByItem4ManualManage(iAttr._ItemType,
                                                                     iAttr._ItemNumber, ((IOptions)iAttr._DriverItem._options).Kind);
        }


        /// <summary>
        /// Sends the values staged by PrepareAndControlWriteItem; in this class it is reached only
        /// through WriteDataGroupByType.
        /// </summary>
        public int WriteManualManage()
        {
            return this._Sk244BKZ.WriteManualManage();
        }




        //Internal variables
        private int _DA_CommandsEnabled = 1, _HDA_CommandsEnabled = 1, _Subscribe_CommandsEnabled = 1;
    }
}
