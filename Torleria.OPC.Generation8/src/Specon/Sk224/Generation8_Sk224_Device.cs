/*
 * Drives one СК-224 device over Modbus for an OPC server: it connects through a fixed sequence of
 * reads, then repeatedly serves live (DA) and archive (HDA) requests from a polling loop. Item
 * names are parsed once into attribute objects, which go into a current list or an archive list.
 * WorkLoop sorts them into eight buckets indexed by BIG_SOURCE_NAME whenever the change counters
 * move. Pending client commands are answered from those buckets. The device object _Sk224 does the
 * actual I/O and value decoding over the shared TIOParameters built in InitSpeconDriver, and every
 * method here delegates to it.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

using InSAT.MasterOpc.Common;
using InSAT.OPC;

using Torleria.OPC.Generation8.Common;
using Globals;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Specon.Sk224
{
    /// <summary>
    /// Device wrapper for the СК-224. It keeps the item bookkeeping and command scheduling, while
    /// _Sk224 holds the protocol and data buffers. It must be constructed before GetConnect or
    /// WorkLoop runs, because the constructor fills every bucket array and creates _Sk224.
    /// </summary>
    internal class Generation8_Sk224_Device : Generation8_Specon_Device
    {
        /// <summary>
        /// Protocol object created by InitSpeconDriver. Every read, write-prepare, value lookup and
        /// archive operation in this class is forwarded to it.
        /// </summary>
        public SpeconDeviceSk224.CSpeconDeviceSk224 _Sk224;

        /// <summary>
        /// Number of completed connects. GetConnect uses it to tell the first connect (value 0)
        /// from a reconnect when it clears device data.
        /// </summary>
        private int _SuccessConnectCnt;

        /// <summary>
        /// Set by SortHDAItems to the number of pending HDA commands that have not finished their
        /// mandatory read or are advising now. While it is above zero, Execute_HDA_ClientCommand
        /// re-reads the archive catalog on every pass instead of every 30 seconds.
        /// </summary>
        public ulong _need_read_hda_cmd_immediatelly_cnt;

        /// <summary>
        /// Total of pending Advise and HistoryRead commands gathered by SortHDAItems. WorkLoop and
        /// Execute_HDA_ClientCommand skip all archive work while it is zero.
        /// </summary>
        public ulong _hda_cmd_cnt;

        /// <summary>
        /// Pending HDA commands whose mandatory part is not finished. CheckReady4Disconnect refuses
        /// to disconnect while this is non-zero.
        /// </summary>
        public ulong _HDACommandsInUse;

        /// <summary>
        /// Count of current items with a non-zero subscription period, recomputed when the current
        /// list is sorted. When it is zero, WorkLoop does no periodic reads.
        /// </summary>
        public ulong _subscribed_da_cnt;

        /// <summary>
        /// Every parsed item whose archive type is not Chrono (device info, current record,
        /// connection items). It is locked while WorkLoop sorts it.
        /// </summary>
        public ItemAttributesSk224Array _attributesArrayAll_Current = new ItemAttributesSk224Array();

        /// <summary>
        /// Eight buckets indexed by the integer value of BIG_SOURCE_NAME, rebuilt from
        /// _attributesArrayAll_Current. The size 8 matches the loop bounds used throughout the
        /// class, and each bucket also carries the minimum subscription interval and last read
        /// time.
        /// </summary>
        public ItemAttributesSK224Command[] _ItemAttributesSK224Command_Current = new ItemAttributesSK224Command[8];

        /// <summary>
        /// Every parsed item with archive type Chrono, meaning archive-record, change-database and
        /// admin-event items.
        /// </summary>
        public ItemAttributesSk224Array _attributesArrayAll_Archive = new ItemAttributesSk224Array();

        /// <summary>
        /// Archive counterpart of the current buckets, with the same indexing by BIG_SOURCE_NAME
        /// value. SortHDAItems reads it to collect pending history commands.
        /// </summary>
        public ItemAttributesSK224Command[] _ItemAttributesSK224Command_Archive = new ItemAttributesSK224Command[8];

        /// <summary>
        /// Per-group lists of pending Advise and HistoryRead commands, rebuilt by SortHDAItems and
        /// walked by Execute_HDA_ClientCommand.
        /// </summary>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[8];

        /// <summary>
        /// These three switches gate the DA command, HDA command and subscription steps of
        /// WorkLoop. They start at 1, and no method here changes them.
        /// </summary>
        private int _executeDaCommands = 1;

        private int _executeHdaCommands = 1;

        private int _readSubscribedValues = 1;

        /// <summary>
        /// Fills all three eight-slot arrays before InitSpeconDriver runs, so no bucket or command
        /// list is null when WorkLoop first indexes them.
        /// </summary>
        public Generation8_Sk224_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType) : base(options, driver, callback, Services, DriverType)
        {
            // Zero marks that no connect has succeeded yet, so the first GetConnect asks ClearData
            // for a full clear.
            _SuccessConnectCnt = 0;
            // Device label inserted into every log line this class writes.
            _StrDeviceTypeName = "СПЕКОН СК-224";
            for (int i = 0; i < _ItemAttributesSK224Command_Current.Length; i++)
            {
                _ItemAttributesSK224Command_Current[i] = new ItemAttributesSK224Command();
            }
            for (int j = 0; j < _ItemAttributesSK224Command_Archive.Length; j++)
            {
                _ItemAttributesSK224Command_Archive[j] = new ItemAttributesSK224Command();
            }
            for (int k = 0; k < _cmd_array_hda.Length; k++)
            {
                _cmd_array_hda[k] = new ClientCommandArray();
            }
            InitSpeconDriver();
        }

        ~Generation8_Sk224_Device()
        {
        }

        /// <summary>
        /// Runs the connect sequence: version, RAM checksums, external device list, physical
        /// channels, then the archive catalog. The first step that returns 0 stops the sequence,
        /// marks the link down and puts the device in SKIP. On full success it copies the read data
        /// into working structures, enters WORK, signals _deviceConnected, and returns 1.
        /// </summary>
        public override int GetConnect()
        {
            // Network address, protocol and Modbus type are copied again on every connect.
            // _NetAddress can be set after construction when the Connection item is parsed, so the
            // value captured in InitSpeconDriver may be stale.
            _io.m_NetNum = (byte)_NetAddress;
            _io.m_ProtocolType = _ProtocolType;
            _io.m_ModbusType = _ModbusType;
            AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            // A zero timestamp means no archive catalog has been read. Execute_HDA_ClientCommand
            // treats it as a reason to read one at once.
            _LastReadArchInfoTime = new DateTime(0L);
            _need_read_hda_cmd_immediatelly_cnt = 0uL;
            _hda_cmd_cnt = 0uL;
            _HDACommandsInUse = 0uL;
            _OnChangeCnt = 0uL;
            // Setting each previous counter to uint.MaxValue while its current counter is 0 makes
            // them differ. The first WorkLoop after a connect therefore re-sorts the current
            // buckets, the archive buckets and the HDA command lists.
            _PrevOnChangeCnt = uint.MaxValue;
            _HDACommandChangeCnt = 0uL;
            _PrevHDACommandChangeCnt = uint.MaxValue;
            _ChildrenCnt = 0uL;
            _PrevChildrenCnt = uint.MaxValue;
            // Passes 1 when this is the first connect (_SuccessConnectCnt is 0) and 0 on
            // reconnects, so what ClearData keeps depends on whether data was loaded before.
            _Sk224.ClearData(_SuccessConnectCnt == 0 ? 1 : 0);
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
            if (ReadArchiveInfo_RAM(1) == 0)
            {
                _connectionStatus.m_Value = 0;
                _Status = Status.SKIP;
                return 0;
            }
            // Reached only when all five reads returned non-zero. The data just read is copied
            // over in one step before the device is marked connected.
            _Sk224.CopyAllData();
            _connectionStatus.m_Value = 1;
            _Status = Status.WORK;
            _deviceConnected.Set();
            _ConnectedTime = DateTime.Now;
            _SuccessConnectCnt++;
            AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return 1;
        }

        /// <summary>
        /// One polling pass, doing nothing unless the device is in WORK. It first rebuilds whatever
        /// bucket sets the change counters mark as stale. Then it answers DA commands, then HDA
        /// commands when archive items and pending HDA commands exist, then periodic subscription
        /// reads. It always returns 1; failures show up only as the SKIP status.
        /// </summary>
        public override int WorkLoop()
        {
            if (_Status != Status.WORK)
            {
                return 1;
            }
            // The counters are captured before sorting and those snapshots are stored as the
            // previous values. An increment made by another thread during the sort therefore stays
            // different from the stored value and triggers another sort next pass.
            ulong hDACommandChangeCnt = _HDACommandChangeCnt;
            ulong on_change_cnt = _OnChangeCnt;
            ulong children_cnt = _ChildrenCnt;
            // Current buckets depend on both item changes and subscription changes. Archive
            // buckets are rebuilt only when the child count changes.
            if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
            {
                lock (_attributesArrayAll_Current)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK224Command_Current, 1);
                }
            }
            if (_ChildrenCnt != _PrevChildrenCnt)
            {
                lock (_attributesArrayAll_Archive)
                {
                    SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK224Command_Archive, 0);
                }
            }
            // SortHDAItems reads the archive buckets, so it must follow the archive sort above in
            // the same pass. GetItemRequiredOperation bumps _HDACommandChangeCnt when a command's
            // advising state flips, which leads here.
            if (hDACommandChangeCnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
            {
                SortHDAItems();
            }
            _PrevOnChangeCnt = on_change_cnt;
            _PrevChildrenCnt = children_cnt;
            _PrevHDACommandChangeCnt = hDACommandChangeCnt;
            if (_executeDaCommands > 0)
            {
                Execute_DA_ClientCommand();
            }
            if (_executeHdaCommands > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
            {
                Execute_HDA_ClientCommand();
            }
            if (_readSubscribedValues > 0 && _subscribed_da_cnt > 0)
            {
                ReadSubscribeValues();
            }
            return 1;
        }

        /// <summary>
        /// Returns the current OPC value for an item. Connection-type items are answered first by
        /// the base helper. Otherwise the item's BIG_SOURCE_NAME picks the lookup, and source names
        /// not listed return null. A null item or an item without attributes raises a
        /// UserException.
        /// </summary>
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            if (item == null)
            {
                throw new UserException("Недопустимое значение параметра!", _Services);
            }
            ItemAttributesSk224 itemAttributesSk = null;
            OpcValue opcValueByItem4Connection = GetOpcValueByItem4Connection(item);
            if (opcValueByItem4Connection != null)
            {
                return opcValueByItem4Connection;
            }
            itemAttributesSk = (ItemAttributesSk224)item._iAttr;
            if (itemAttributesSk == null)
            {
                throw new UserException($"Не найдены атрибуты для элемента {item._options.Kind}", _Services);
            }
            return itemAttributesSk._bigSourceName switch
            {
                SpeconDeviceSk224.BIG_SOURCE_NAME.DeviceInfo => GetOpcValueByItem4DeviceInfo(itemAttributesSk),
                SpeconDeviceSk224.BIG_SOURCE_NAME.Current or SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveCurrent or SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveRegister or SpeconDeviceSk224.BIG_SOURCE_NAME.Ns => GetOpcValueByItem4Record(itemAttributesSk),
                SpeconDeviceSk224.BIG_SOURCE_NAME.ChangeBD => GetOpcValueByItem4ChangeBdRecord(itemAttributesSk),
                SpeconDeviceSk224.BIG_SOURCE_NAME.AdminEvent => GetOpcValueByItem4AdminEventRecord(itemAttributesSk),
                _ => null,
            };
        }

        /// <summary>
        /// Builds the shared I/O parameter block that _Sk224 uses for every exchange. It points at
        /// the base class receive and transmit buffers, the connection status object and
        /// TransmitBuffer as the send routine. The protocol is MODBUS_RTU here, and GetConnect
        /// later overwrites it with _ProtocolType.
        /// </summary>
        public void InitSpeconDriver()
        {
            _io = new CModbusManager.TIOParameters();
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
            _Sk224 = new SpeconDeviceSk224.CSpeconDeviceSk224(_io);
        }

        public int ReadVersionInfo()
        {
            AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk224.ReadVersionInfo();
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk224 iAttr)
        {
            return _Sk224.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Re-reads one data group from the device and returns the read's result. BigNone returns 1
        /// with no I/O. DeviceInfo repeats the version read, and Current reads the current record.
        /// Any other type logs a message and still returns 1, because result starts at 1.
        /// </summary>
        public int ReReadDataGroupByType(SpeconDeviceSk224.BIG_SOURCE_NAME type)
        {
            int result = 1;
            switch (type)
            {
                case SpeconDeviceSk224.BIG_SOURCE_NAME.BigNone:
                    result = 1;
                    break;
                case SpeconDeviceSk224.BIG_SOURCE_NAME.DeviceInfo:
                    result = ReadVersionInfo();
                    break;
                case SpeconDeviceSk224.BIG_SOURCE_NAME.Current:
                    result = ReadCurrentRecordClassicModbus();
                    break;
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Periodic reader for subscribed current items, running only in WORK. A bucket is due when
        /// its minimum interval is non-zero, it holds items, and that interval has passed since its
        /// last read. For example, items subscribed at 5 s and 2 s give a 2 s interval, so the
        /// group is read on the first pass at least 2 s after the previous one. A failed read puts
        /// the device in SKIP and stops the loop, yet the method still returns 1.
        /// </summary>
        public int ReadSubscribeValues()
        {
            if (_Status != Status.WORK)
            {
                return 1;
            }
            for (int i = 0; i < 8; i++)
            {
                // The loop index doubles as the BIG_SOURCE_NAME value, because
                // SortItemAttributesByCommand puts each item in the slot numbered by its source
                // name.
                if (_ItemAttributesSK224Command_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesSK224Command_Current[i]._AttributesArray.GetCount() > 0 && DateTime.Now - _ItemAttributesSK224Command_Current[i]._LastTime >= _ItemAttributesSK224Command_Current[i]._MinInterval)
                {
                    int result = 1;
                    // Only the Current group is read here. Other groups keep result == 1 and just get
                    // their timestamp refreshed.
                    switch ((SpeconDeviceSk224.BIG_SOURCE_NAME)i)
                    {
                        case SpeconDeviceSk224.BIG_SOURCE_NAME.Current:
                            result = ReReadDataGroupByType((SpeconDeviceSk224.BIG_SOURCE_NAME)i);
                            break;
                    }
                    if (result == 0)
                    {
                        _connectionStatus.m_Value = 0;
                        _Status = Status.SKIP;
                        return 1;
                    }
                    _ItemAttributesSK224Command_Current[i]._LastTime = DateTime.Now;
                }
            }
            return 1;
        }

        /// <summary>
        /// Answers pending direct reads and writes group by group. It gathers not-ready DirectWrite
        /// and DirectRead commands from every item in the group's current bucket, ignores Advise
        /// and HistoryRead, and throws on any other type. Writes go first. One group re-read then
        /// serves every pending read in that group, and each handled command gets a result code and
        /// is marked ready.
        /// </summary>
        public int Execute_DA_ClientCommand()
        {
            int result = 1;
            int group = 0;
            int item = 0;
            int k = 0;
            if (_Status != Status.WORK)
            {
                return 1;
            }
            // The group index is cast to BIG_SOURCE_NAME below, relying on the same slot numbering
            // as SortItemAttributesByCommand.
            for (group = 0; group < 8; group++)
            {
                ClientCommandArray read_cmds = new ClientCommandArray();
                // write_cmds and write_attrs are filled in step, so index n
                // of one matches index n of the other.
                ClientCommandArray write_cmds = new ClientCommandArray();
                ItemAttributesSk224Array write_attrs = new ItemAttributesSk224Array();
                for (item = 0; item < _ItemAttributesSK224Command_Current[group]._AttributesArray.GetCount(); item++)
                {
                    ItemAttributesSk224 attr = _ItemAttributesSK224Command_Current[group]._AttributesArray.GetAt(item);
                    // Each item's command list is locked only while it is scanned. Results are
                    // written to the collected commands after the lock is released.
                    lock (attr._DriverItem._clienCmd)
                    {
                        for (k = 0; k < attr._DriverItem._clienCmd.GetCount(); k++)
                        {
                            ClientCommand cmd = attr._DriverItem._clienCmd.GetAt(k);
                            if (cmd._is_ready)
                            {
                                continue;
                            }
                            switch (cmd._type)
                            {
                                case ClientCommand.TType.DirectWrite:
                                    write_cmds.Add(cmd);
                                    write_attrs.Add(attr);
                                    break;
                                case ClientCommand.TType.DirectRead:
                                    read_cmds.Add(cmd);
                                    break;
                                case ClientCommand.TType.Advise:
                                case ClientCommand.TType.HistoryRead:
                                    break;
                                default:
                                    throw new UserException("Generation8_Sk224_Device: Execute_DA_ClientCommand (1): " + base._options.Kind, _device._Services);
                            }
                        }
                    }
                }
                if (write_cmds.GetCount() != 0)
                {
                    uint j = 0u;
                    uint write_cnt = 0u;
                    for (j = 0u; j < write_cmds.GetCount(); j++)
                    {
                        // Each write is first checked and staged against the item's type and
                        // number. A return of 0 fails the command, 1 leaves it pending for the
                        // group write, and -1 finishes it with code 0 without a device write.
                        int prepare_result = PrepareAndControlWriteItem(write_attrs.GetAt((int)j), write_cmds.GetAt((int)j)._writing_value);
                        switch (prepare_result)
                        {
                            case 0:
                                // E_FAIL is also used below for failed group writes and reads.
                                write_cmds.GetAt((int)j)._result_code = (int)OPCError.E_FAIL;
                                write_cmds.GetAt((int)j)._is_ready = true;
                                break;
                            case 1:
                                write_cnt++;
                                break;
                            case -1:
                                write_cmds.GetAt((int)j)._result_code = 0;
                                write_cmds.GetAt((int)j)._is_ready = true;
                                break;
                        }
                    }
                    // The group write runs only if at least one write was staged. In this class
                    // WriteDataGroupByType returns 0, so the re-read and copy are skipped and
                    // every still-pending write gets E_FAIL.
                    if (write_cnt > 0)
                    {
                        int write_result = 0;
                        result = 1;
                        result = WriteDataGroupByType((SpeconDeviceSk224.BIG_SOURCE_NAME)group);
                        if (result > 0)
                        {
                            // After a successful group write the group is read back. The device
                            // copy is then refreshed, so DA values reflect what the device stored.
                            result = ReReadDataGroupByType((SpeconDeviceSk224.BIG_SOURCE_NAME)group);
                            CopyStructsByType((SpeconDeviceSk224.BIG_SOURCE_NAME)group);
                        }
                        write_result = ((result <= 0) ? (int)OPCError.E_FAIL : 0);
                        j = 0u;
                        // Commands already finished during staging keep their own codes. Only the
                        // still-pending ones get the shared group result.
                        while (j < write_cmds.GetCount())
                        {
                            ClientCommand cmd = write_cmds.GetAt((int)j);
                            if (!cmd._is_ready)
                            {
                                write_cmds.GetAt((int)j)._result_code = write_result;
                                write_cmds.GetAt((int)j)._is_ready = true;
                            }
                            j++;
                        }
                    }
                }
                if (read_cmds.GetCount() == 0)
                {
                    continue;
                }
                int read_result = 0;
                result = 1;
                // A single re-read answers all collected reads for this group. For example, three
                // pending DirectRead commands on Current trigger one
                // ReadCurrentRecordClassicModbus call, and all three get code 0, or E_FAIL if it
                // returned 0.
                result = ReReadDataGroupByType((SpeconDeviceSk224.BIG_SOURCE_NAME)group);
                read_result = ((result <= 0) ? (int)OPCError.E_FAIL : 0);
                for (int i = 0; i < read_cmds.GetCount(); i++)
                {
                    read_cmds.GetAt(i)._result_code = read_result;
                    read_cmds.GetAt(i)._is_ready = true;
                }
            }
            return 1;
        }

        /// <summary>
        /// Forwards the value with the item's source, type and number to _Sk224. The return codes
        /// are interpreted in Execute_DA_ClientCommand.
        /// </summary>
        public int PrepareAndControlWriteItem(ItemAttributesSk224 iAttr, object write_value)
        {
            return _Sk224.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Logs the invalid-group message and returns 0 for every type, so no group write is ever
        /// sent from here.
        /// </summary>
        public int WriteDataGroupByType(SpeconDeviceSk224.BIG_SOURCE_NAME type)
        {
            _Services.Logger.AddMessage("Недопустимый тип группы для записи!");
            return 0;
        }

        public int CopyStructsByType(SpeconDeviceSk224.BIG_SOURCE_NAME type)
        {
            return _Sk224.CopyStructsByType(type);
        }

        /// <summary>
        /// Entry point for creating an item's attributes. Only kinds classified as ITEM are parsed.
        /// UNKNOWN, GROUP and anything else raise a UserException naming the item kind.
        /// </summary>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            if (item == null)
            {
                throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);
            }
            KindOfItem kindOfItem = GetKindOfItem(item._options);
            if (kindOfItem == KindOfItem.UNKNOWN)
            {
                throw new UserException($"Несоответствие категорий! Неизвестное kind=={item._options.Kind}", _Services);
            }
            if (kindOfItem == KindOfItem.GROUP)
            {
                throw new UserException($"Недопустимый kind элемента {item._options.Kind}", _Services);
            }
            if (kindOfItem == KindOfItem.ITEM)
            {
                return ParseItemAttributes(item);
            }
            throw new UserException($"Неизвестное kind=={item._options.Kind}", _Services);
        }

        /// <summary>
        /// Turns an item's Kind path into an attribute record and files it in the current or
        /// archive list. The four fixed kinds become BigNone items. Other kinds must start with
        /// "DriverItem___" or "Group___" followed by "AllVariables.DeviceInfo." or
        /// "AllVariables.Record.". A record path then names one of six sections whose suffix the
        /// section parsers decode. For example,
        /// "DriverItem___AllVariables.Record.ArchiveNs.3.Chrono.2" gives source Ns, Chrono archive
        /// type, _ArchNsFileNum 2, and then ParseRecord sets item type 0 and number 1.
        /// </summary>
        public ItemAttributesSk224 ParseItemAttributes(DriverItem item)
        {
            string kind = item._options.Kind;
            ItemAttributesSk224 itemAttributesSk = new ItemAttributesSk224(item);
            // Starting with a zero period means an item with no Interval property is never counted
            // as subscribed when the buckets are sorted.
            itemAttributesSk._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;
            switch (kind)
            {
                case "Connection":
                    {
                        IProperty property = item._options.Properties.Find("NetAddress");
                        if (property == null)
                        {
                            new UserException("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!", _Services);
                        }
                        else
                        {
                            // The Connection item carries the device's network address. GetConnect
                            // copies it into the I/O block on each connect.
                            _NetAddress = (int)property.Value;
                        }
                        itemAttributesSk._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                        itemAttributesSk._bigSourceName = SpeconDeviceSk224.BIG_SOURCE_NAME.BigNone;
                        itemAttributesSk._ItemType = 0;
                        break;
                    }
                case "ModemConnected":
                    itemAttributesSk._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    itemAttributesSk._bigSourceName = SpeconDeviceSk224.BIG_SOURCE_NAME.BigNone;
                    itemAttributesSk._ItemType = 1;
                    break;
                case "Ready4Disconnect":
                    itemAttributesSk._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    itemAttributesSk._bigSourceName = SpeconDeviceSk224.BIG_SOURCE_NAME.BigNone;
                    itemAttributesSk._ItemType = 1;
                    break;
                case "CanDisconnect":
                    itemAttributesSk._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                    itemAttributesSk._bigSourceName = SpeconDeviceSk224.BIG_SOURCE_NAME.BigNone;
                    itemAttributesSk._ItemType = 3;
                    break;
                default:
                    {
                        if (kind.StartsWith("DriverItem___"))
                        {
                            kind = kind.Replace("DriverItem___", "");
                        }
                        else
                        {
                            if (!kind.StartsWith("Group___"))
                            {
                                throw new UserException($"Ошибка выполнения ParseItemAttributes для переменной ({item._options.Kind})", _Services);
                            }
                            kind = kind.Replace("Group___", "");
                        }
                        if (kind.StartsWith("AllVariables.DeviceInfo."))
                        {
                            kind = kind.Replace("AllVariables.DeviceInfo.", "");
                            ParseDeviceInfo(item, itemAttributesSk, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
                        }
                        else
                        {
                            if (!kind.StartsWith("AllVariables.Record."))
                            {
                                throw new UserException($"Создание типа, не относящегося к узлу 'Все переменные' ({item._options.Kind})", _Services);
                            }
                            // BigLast stays as the source only if no section matched, but each
                            // unmatched path already throws. The switch below then routes to the
                            // parser for the chosen source.
                            SpeconDevice.ARCHIVE_TYPE archType = SpeconDevice.ARCHIVE_TYPE.Unknown;
                            SpeconDeviceSk224.BIG_SOURCE_NAME rType = SpeconDeviceSk224.BIG_SOURCE_NAME.BigLast;
                            kind = kind.Replace("AllVariables.Record.", "");
                            if (kind.StartsWith("Current."))
                            {
                                archType = SpeconDevice.ARCHIVE_TYPE.Bounds;
                                rType = SpeconDeviceSk224.BIG_SOURCE_NAME.Current;
                                kind = kind.Replace("Current.", "");
                            }
                            else
                            {
                                if (kind.StartsWith("ArchiveCurrent."))
                                {
                                    archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                    rType = SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveCurrent;
                                    kind = kind.Replace("ArchiveCurrent.", "");
                                }
                                else
                                {
                                    if (kind.StartsWith("ArchiveRegister."))
                                    {
                                        archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                        rType = SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveRegister;
                                        kind = kind.Replace("ArchiveRegister.", "");
                                    }
                                    else
                                    {
                                        if (kind.StartsWith("ArchiveChangeBD."))
                                        {
                                            archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                            rType = SpeconDeviceSk224.BIG_SOURCE_NAME.ChangeBD;
                                            kind = kind.Replace("ArchiveChangeBD.", "");
                                        }
                                        else
                                        {
                                            if (kind.StartsWith("ArchiveAdminEvent."))
                                            {
                                                archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                                rType = SpeconDeviceSk224.BIG_SOURCE_NAME.AdminEvent;
                                                kind = kind.Replace("ArchiveAdminEvent.", "");
                                            }
                                            else
                                            {
                                                if (!kind.StartsWith("ArchiveNs."))
                                                {
                                                    throw new UserException($"Необрабатываемый тип для ({item._options.Kind})", _Services);
                                                }
                                                archType = SpeconDevice.ARCHIVE_TYPE.Chrono;
                                                rType = SpeconDeviceSk224.BIG_SOURCE_NAME.Ns;
                                                kind = kind.Replace("ArchiveNs.", "");
                                                // An ArchiveNs path carries a one-based file number
                                                // before the next dot, stored zero-based. For
                                                // example, "ArchiveNs.1.AnalogParams.4" gives file 0
                                                // and leaves "AnalogParams.4" for ParseRecord. A
                                                // missing dot throws a UserException, and a
                                                // non-numeric file number makes int.Parse throw a
                                                // FormatException.
                                                int num = kind.IndexOf(".");
                                                if (num == -1)
                                                {
                                                    throw new UserException($"Недопустимый тип данных для элемента {item._options.Kind}", _Services);
                                                }
                                                string s = kind.Substring(0, num);
                                                kind = kind.Remove(0, num + 1);
                                                itemAttributesSk._ArchNsFileNum = int.Parse(s) - 1;
                                            }
                                        }
                                    }
                                }
                            }
                            switch (rType)
                            {
                                default:
                                    throw new UserException($"Необрабатываемый тип для ({item._options.Kind})", _Services);
                                case SpeconDeviceSk224.BIG_SOURCE_NAME.Current:
                                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveCurrent:
                                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveRegister:
                                case SpeconDeviceSk224.BIG_SOURCE_NAME.Ns:
                                    ParseRecord(item, itemAttributesSk, kind, archType, rType);
                                    break;
                                case SpeconDeviceSk224.BIG_SOURCE_NAME.ChangeBD:
                                    ParseChangeBdRecord(item, itemAttributesSk, kind, archType, rType);
                                    break;
                                case SpeconDeviceSk224.BIG_SOURCE_NAME.AdminEvent:
                                    ParseAdminEventRecord(item, itemAttributesSk, kind, archType, rType);
                                    break;
                            }
                        }
                        break;
                    }
            }
            // Chrono items go to the archive list and every other item to the current list. The
            // total count is recomputed from both lists after each add.
            if (itemAttributesSk._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
            {
                _attributesArrayAll_Archive.Add(itemAttributesSk);
            }
            else
            {
                _attributesArrayAll_Current.Add(itemAttributesSk);
            }
            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();
            return itemAttributesSk;
        }

        /// <summary>
        /// Returns 0 for items whose archive type is not Bounds, so archive items are not read
        /// through this path, and 1 for all others.
        /// </summary>
        public override int Read(DriverItem item)
        {
            ItemAttributesSk224 itemAttributesSk = (ItemAttributesSk224)item._iAttr;
            if (itemAttributesSk._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns 0 when the item is not write-enabled, 1 otherwise. It only checks permission and
        /// sends nothing.
        /// </summary>
        public int Write(DriverItem item, object value)
        {
            ItemAttributesSk224 itemAttributesSk = (ItemAttributesSk224)item._iAttr;
            if (!itemAttributesSk._WriteEnable)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Marks an item as a device-info field and maps the field name to a type code from 0 to 5
        /// with number 0. An unrecognised name falls back to code 0, the same as DeviceType. An
        /// Interval property, when present, becomes the subscription period.
        /// </summary>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesSk224 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = SpeconDeviceSk224.BIG_SOURCE_NAME.DeviceInfo;
            IProperty property = item._options.Properties.Find("Interval");
            if (property != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)property.Value;
            }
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
        /// Rebuilds the eight buckets from a flat attribute list. It empties every bucket, then
        /// puts each item in the slot numbered by its source name and skips BigLast. When
        /// CheckSubscribePeriod is positive, it recounts _subscribed_da_cnt and keeps the smallest
        /// non-zero period per bucket. For example, Current items with periods 10 s, 0 and 3 s give
        /// a count of 2 and a bucket interval of 3 s.
        /// </summary>
        public void SortItemAttributesByCommand(ItemAttributesSk224Array arrayAll, ItemAttributesSK224Command[] ItemAttributesSK224Command, int CheckSubscribePeriod)
        {
            for (int i = 0; i < 8; i++)
            {
                ItemAttributesSK224Command[i].Clear();
            }
            if (CheckSubscribePeriod > 0)
            {
                _subscribed_da_cnt = 0uL;
            }
            for (int j = 0; j < arrayAll.GetCount(); j++)
            {
                ItemAttributesSk224 at = arrayAll.GetAt(j);
                if (at._bigSourceName != SpeconDeviceSk224.BIG_SOURCE_NAME.BigLast)
                {
                    ItemAttributesSK224Command[(int)at._bigSourceName]._AttributesArray.Add(at);
                    if (CheckSubscribePeriod > 0 && at._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                    {
                        _subscribed_da_cnt++;
                        // A zero bucket interval means none has been set yet, so the first
                        // non-zero period is taken, and later ones replace it only when shorter.
                        if (ItemAttributesSK224Command[(int)at._bigSourceName]._MinInterval == TimeSpan.Zero || at._DriverItem._ParentSubscribePeriod < ItemAttributesSK224Command[(int)at._bigSourceName]._MinInterval)
                        {
                            ItemAttributesSK224Command[(int)at._bigSourceName]._MinInterval = at._DriverItem._ParentSubscribePeriod;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks setup before a modem connection. At least one communication-channel settings
        /// entry must exist, otherwise it throws. When the first entry's connect type is
        /// "Модемное", it also requires the three modem items among the current attributes, matched
        /// by their exact Kind, and throws on the first one missing.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            if (_DevCommSettings.Count < 1)
            {
                throw new UserException("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!", _Services);
            }
            if (((DeviceCommSettings)_DevCommSettings[0])._ConnectType == "Модемное")
            {
                // The two arrays are parallel: index i pairs an item Kind with the label used in
                // the error message.
                string[] array = new string[3] { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] array2 = new string[3] { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };
                for (int i = 0; i < 3; i++)
                {
                    bool flag = false;
                    for (int j = 0; j < _attributesArrayAll_Current.GetCount(); j++)
                    {
                        if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == array[i])
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        throw new UserException($"При коммутируемом соединении должна быть создана ОРС переменная {array2[i]}", _Services);
                    }
                }
            }
        }

        /// <summary>
        /// Logs, then reads the current record from the device. The result is 0 on failure, which
        /// ReadSubscribeValues and Execute_DA_ClientCommand treat as a failed read.
        /// </summary>
        public int ReadCurrentRecordClassicModbus()
        {
            AddLogString(string.Format("Чтение текущей рабочей записи (тип 1)...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk224.ReadCurrentRecordClassicModbus();
        }

        /// <summary>
        /// Sets the source and archive flag for a record item, then decodes the section path into
        /// an item type code from 0 to 11 and an item number. Most numbers in the path are
        /// one-based and stored minus 1. A section that does not match throws a UserException, and
        /// a non-numeric number makes int.Parse throw a FormatException.
        /// </summary>
        public void ParseRecord(DriverItem item, ItemAttributesSk224 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, SpeconDeviceSk224.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            switch (RecType)
            {
                case SpeconDeviceSk224.BIG_SOURCE_NAME.Current:
                    iAttr._IsArchiveItem = 0;
                    break;
                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveCurrent:
                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveRegister:
                case SpeconDeviceSk224.BIG_SOURCE_NAME.Ns:
                    iAttr._IsArchiveItem = 1;
                    break;
            }
            IProperty property = item._options.Properties.Find("Interval");
            if (property != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)property.Value;
            }
            // The Chrono branch does not return but reaches the end of the method, so no later
            // prefix test applies to it.
            if (kind.StartsWith("Chrono."))
            {
                kind = kind.Replace("Chrono.", "");
                iAttr._ItemType = 0;
                iAttr._ItemNumber = int.Parse(kind) - 1;
            }
            else
            {
                if (kind.StartsWith("AnalogParams."))
                {
                    kind = kind.Replace("AnalogParams.", "");
                    iAttr._ItemType = 1;
                    iAttr._ItemNumber = int.Parse(kind) - 1;
                    return;
                }
                if (kind.StartsWith("AvarPredSit."))
                {
                    kind = kind.Replace("AvarPredSit.", "");
                    iAttr._ItemType = 2;
                    iAttr._ItemNumber = 0;
                    // The "BitArray_" prefix is optional, so "AvarPredSit.5" and
                    // "AvarPredSit.BitArray_5" both give item number 4.
                    if (kind.StartsWith("BitArray_"))
                    {
                        kind = kind.Replace("BitArray_", "");
                    }
                    iAttr._ItemNumber += int.Parse(kind) - 1;
                    return;
                }
                if (kind.StartsWith("SysSost."))
                {
                    kind = kind.Replace("SysSost.", "");
                    iAttr._ItemType = 3;
                    string text;
                    // Only "String" (0) and "Number" (1) set a number. Any other name leaves
                    // _ItemNumber as the attribute object already had it.
                    if ((text = kind) != null)
                    {
                        if (!(text == "String"))
                        {
                            if (text == "Number")
                            {
                                iAttr._ItemNumber = 1;
                            }
                        }
                        else
                        {
                            iAttr._ItemNumber = 0;
                        }
                    }
                    return;
                }
                // Inputs and outputs use "block.index", where the index may carry the "BitArray_"
                // prefix. Both parts are one-based and are flattened with the per-block size
                // m_MaxInOutItemsCnt. For example, "SostInputs.2.BitArray_3" gives type 4 and
                // number 1 * m_MaxInOutItemsCnt + 2.
                if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
                {
                    int num = -1;
                    int num2 = 0;
                    int num3 = 0;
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
                    num = kind.IndexOf(".");
                    if (num == -1)
                    {
                        throw new UserException($"Недопустимый тип данных для элемента {item._options.Kind}", _Services);
                    }
                    string s = kind.Substring(0, num);
                    string text2 = kind.Substring(num + 1);
                    if (text2.StartsWith("BitArray_"))
                    {
                        text2 = text2.Replace("BitArray_", "");
                    }
                    num2 = int.Parse(s) - 1;
                    num3 = int.Parse(text2) - 1;
                    iAttr._ItemNumber = num2 * SpeconDeviceSk224.CSpeconDeviceSk224.m_MaxInOutItemsCnt + num3;
                }
                else
                {
                    if (kind.StartsWith("Common."))
                    {
                        kind = kind.Replace("Common.", "");
                        iAttr._ItemType = 6;
                        string text3;
                        // Maps the three named common fields to numbers 0, 1 and 2. Any other name
                        // leaves the number unchanged, as with SysSost.
                        if ((text3 = kind) != null)
                        {
                            if (!(text3 == "CauseOfAvar"))
                            {
                                if (!(text3 == "BlockedZno"))
                                {
                                    if (text3 == "CurrentOper")
                                    {
                                        iAttr._ItemNumber = 2;
                                    }
                                }
                                else
                                {
                                    iAttr._ItemNumber = 1;
                                }
                            }
                            else
                            {
                                iAttr._ItemNumber = 0;
                            }
                        }
                        return;
                    }
                    if (kind.StartsWith("SostK."))
                    {
                        kind = kind.Replace("SostK.", "");
                        iAttr._ItemType = 7;
                        iAttr._ItemNumber = int.Parse(kind) - 1;
                    }
                    else
                    {
                        if (kind.StartsWith("SostReg."))
                        {
                            kind = kind.Replace("SostReg.", "");
                            iAttr._ItemType = 8;
                            iAttr._ItemNumber = int.Parse(kind) - 1;
                            return;
                        }
                        if (kind.StartsWith("SostMech."))
                        {
                            kind = kind.Replace("SostMech.", "");
                            iAttr._ItemType = 9;
                            iAttr._ItemNumber = int.Parse(kind) - 1;
                            return;
                        }
                        // A pump path is "pump.field". The one-based pump number becomes the item
                        // number, and the field must be one of five names or the path is rejected.
                        // The field name is checked but not stored in the attributes.
                        if (kind.StartsWith("NasosSost."))
                        {
                            kind = kind.Replace("NasosSost.", "");
                            iAttr._ItemType = 10;
                            int startIndex = kind.IndexOf(".");
                            iAttr._ItemNumber = int.Parse(kind.Substring(0, startIndex)) - 1;
                            kind = kind.Remove(0, startIndex + 1);
                            string text4 = kind;
                            string text5 = text4;
                            if (text4 == null || (!(text5 == "ToutResurs") && !(text5 == "ToutAvarNasos") && !(text5 == "Purpose") && !(text5 == "SostZadw") && !(text5 == "SostZadwAfter")))
                            {
                                throw new UserException($"Недопустимый тип данных для элемента {item._options.Kind}", _Services);
                            }
                        }
                        else
                        {
                            if (!kind.StartsWith("NasosGrSost."))
                            {
                                throw new UserException($"Недопустимый тип данных для элемента {item._options.Kind}", _Services);
                            }
                            kind = kind.Replace("NasosGrSost.", "");
                            iAttr._ItemType = 11;
                            iAttr._ItemNumber = int.Parse(kind) - 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Live value for a record item. Only Current is read from device memory. Archive sources
        /// return a text marker with COMM_FAILURE quality, which tells DA clients to use the HDA
        /// server, and anything else returns BAD quality with value 0.
        /// </summary>
        public OpcValue GetOpcValueByItem4Record(ItemAttributesSk224 iAttr)
        {
            switch (iAttr._bigSourceName)
            {
                case SpeconDeviceSk224.BIG_SOURCE_NAME.Current:
                    return _Sk224.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveCurrent:
                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveRegister:
                case SpeconDeviceSk224.BIG_SOURCE_NAME.Ns:
                    return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
                default:
                    return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
            }
        }

        /// <summary>
        /// These three logged reads run only in GetConnect, in this order: checksums, external
        /// devices, then their physical channels. Each passes the device's 0-or-non-zero result
        /// straight back.
        /// </summary>
        public int ReadCheckSumms_RAM()
        {
            AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk224.ReadCheckSumms_RAM();
        }

        public int ReadExtDevices_FLASH()
        {
            AddLogString(string.Format("Чтение списка подключенных внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk224.ReadExtDevices_FLASH();
        }

        public int ReadPhysMeans_FLASH()
        {
            AddLogString(string.Format("Чтение физ. каналов внешних устройств...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            return _Sk224.ReadPhysMeans_FLASH();
        }

        /// <summary>
        /// One HDA pass, which needs the WORK status and at least one pending HDA command. It
        /// re-reads the archive catalog when a command needs immediate data, when no catalog has
        /// been read, or when 30 seconds have passed; otherwise it returns 1 without work. It then
        /// updates every pending command from data already held. It also picks the first command
        /// that needs a device read and issues that single archive read, returning 0 if the catalog
        /// or archive read fails.
        /// </summary>
        public int Execute_HDA_ClientCommand()
        {
            if (_Status != Status.WORK)
            {
                return 1;
            }
            if (_hda_cmd_cnt == 0)
            {
                return 1;
            }
            int num = 0;
            int num2 = 0;
            // The third clause adds the 30-second refresh. It is checked only when nothing is
            // urgent, because any urgent command already satisfied the first clause.
            if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime(0L) || (_need_read_hda_cmd_immediatelly_cnt == 0L && DateTime.Now - _LastReadArchInfoTime > new TimeSpan(0, 0, 30)))
            {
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
            // Starts as "nothing to read". The first command that reports m_IsMustRead replaces
            // it, so at most one archive read happens per pass. For example, with readers in
            // groups 2 and 5, only group 2's first reader is served now, and group 5 waits for a
            // later pass.
            SpeconDevice.THDAParams thdaParams = new SpeconDevice.THDAParams();
            thdaParams.m_IsMustRead = 0;
            thdaParams.m_IsMustUpdate = 0;
            thdaParams.m_ArchType = 0;
            thdaParams.m_FileNo = 0;
            thdaParams.m_RecNo = 0;
            for (num = 0; num < 8; num++)
            {
                for (num2 = 0; num2 < _cmd_array_hda[num].GetCount(); num2++)
                {
                    ClientCommand at = _cmd_array_hda[num].GetAt(num2);
                    // The step runs under the command's lock, which the timer thread holds while it answers it.
                    lock (at)
                    {
                    SpeconDevice.THDAParams tHDAParams = GetItemRequiredOperation(at);
                    if (tHDAParams.m_IsMustUpdate != 0)
                    {
                        UpdateHDAItemClientCmdValue(at, tHDAParams);
                    }
                    if (tHDAParams.m_IsMustRead != 0 && thdaParams.m_IsMustRead == 0)
                    {
                        thdaParams = tHDAParams;
                    }
                    }
                }
            }
            // A failed archive read returns 0, but unlike the catalog read it does not change the
            // connection status.
            if (thdaParams.m_IsMustRead != 0 && ReadArchiveRecordClassicModbus(thdaParams) < 1)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Builds the request for one HDA command from its time range, item identity and saved
        /// progress, and asks _Sk224 what to do. The progress fields are written back to the
        /// command afterwards. Sources outside the five archive kinds return a request with both
        /// flags cleared and never reach the device object.
        /// </summary>
        private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
        {
            byte isAdvisingNow = 0;
            SpeconDevice.THDAParams tHDAParams = new SpeconDevice.THDAParams();
            ItemAttributesSk224 itemAttributesSk = (ItemAttributesSk224)cmd._iAttr;
            tHDAParams.m_IsMustRead = 0;
            tHDAParams.m_IsMustUpdate = 0;
            tHDAParams.m_pOPCValues = new ArrayList();
            tHDAParams.m_StartTime = cmd._startTime;
            tHDAParams.m_EndTime = cmd._endTime;
            tHDAParams.m_ArchType = (ushort)itemAttributesSk._bigSourceName;
            tHDAParams.m_FileNo = 0;
            tHDAParams.m_RecNo = 0;
            tHDAParams.m_iType = itemAttributesSk._ItemType;
            tHDAParams.m_ItemNumber = itemAttributesSk._ItemNumber;
            tHDAParams.m_pKind = itemAttributesSk._DriverItem._options.Kind;
            tHDAParams.m_IsAdvise = (byte)((cmd._type == ClientCommand.TType.Advise) ? 1u : 0u);
            tHDAParams.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
            tHDAParams.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow;
            tHDAParams.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            tHDAParams.m_LastHDATime = cmd._LastHDATime;
            switch (itemAttributesSk._bigSourceName)
            {
                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveCurrent:
                case SpeconDeviceSk224.BIG_SOURCE_NAME.ArchiveRegister:
                case SpeconDeviceSk224.BIG_SOURCE_NAME.ChangeBD:
                case SpeconDeviceSk224.BIG_SOURCE_NAME.AdminEvent:
                    tHDAParams.m_FileNo = 0;
                    break;
                // Only the Ns archive uses several files. Its zero-based file number comes from
                // the item path, and every other archive kind uses file 0.
                case SpeconDeviceSk224.BIG_SOURCE_NAME.Ns:
                    tHDAParams.m_FileNo = (ushort)itemAttributesSk._ArchNsFileNum;
                    break;
                default:
                    tHDAParams.m_IsMustRead = 0;
                    tHDAParams.m_IsMustUpdate = 0;
                    return tHDAParams;
            }
            // The advising state is saved before the call so a change can be detected. A flip
            // bumps _HDACommandChangeCnt, and the next WorkLoop then runs SortHDAItems, which
            // recounts the commands needing immediate reads.
            isAdvisingNow = tHDAParams.m_IsAdvisingNow;
            _Sk224.GetItemRequiredOperation(tHDAParams);
            cmd._IsHDAMandatoryFinished = tHDAParams.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = tHDAParams.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = tHDAParams.m_LastHDAIdxOfRec;
            cmd._LastHDATime = tHDAParams.m_LastHDATime;
            if (isAdvisingNow != tHDAParams.m_IsAdvisingNow)
            {
                _HDACommandChangeCnt++;
            }
            return tHDAParams;
        }

        /// <summary>
        /// Appends the values _Sk224 produced to the command as new OpcValue objects and empties
        /// the list for reuse. Any delivered value marks the command ready. An empty delivery does
        /// so only if _LastUpdateValCnt was -1. Since the count is then stored, for example 3 after
        /// three values or 0 after none, later empty deliveries do not finish the command unless
        /// the field is set to -1 again.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, SpeconDevice.THDAParams hda_params)
        {
            int count = hda_params.m_pOPCValues.Count;
            for (int i = 0; i < hda_params.m_pOPCValues.Count; i++)
            {
                OpcValue opcValue = (OpcValue)hda_params.m_pOPCValues[i];
                cmd._OPC_HDA_Values.Add(new OpcValue(opcValue.Value, opcValue.Quality, opcValue.Time));
            }
            hda_params.m_pOPCValues.Clear();
            if (count > 0 || (count == 0 && cmd._LastUpdateValCnt == -1))
            {
                cmd._is_ready = true;
            }
            cmd._LastUpdateValCnt = count;
        }

        /// <summary>
        /// The timestamp is taken whether or not the read succeeded, so the 30-second refresh in
        /// Execute_HDA_ClientCommand counts from the last attempt.
        /// </summary>
        public int ReadArchiveInfo_RAM(int CopyCurrentInfoToPrevInfo)
        {
            AddLogString(string.Format("Чтение каталога архива...({0} №{1})", _StrDeviceTypeName, _NetAddress));
            int result = _Sk224.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
            _LastReadArchInfoTime = DateTime.Now;
            return result;
        }

        /// <summary>
        /// Logs the archive type, file and record being fetched. _Sk224 fills hda_params, and the
        /// caller treats a result below 1 as failure.
        /// </summary>
        public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
        {
            AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
            return _Sk224.ReadArchiveRecordClassicModbus(hda_params);
        }

        /// <summary>
        /// Change-database archive items have only one field, "Text", which becomes type 0, number
        /// 0. Any other field throws a UserException.
        /// </summary>
        public void ParseChangeBdRecord(DriverItem item, ItemAttributesSk224 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, SpeconDeviceSk224.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;
            IProperty property = item._options.Properties.Find("Interval");
            if (property != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)property.Value;
            }
            if (kind == "Text")
            {
                iAttr._ItemType = 0;
                iAttr._ItemNumber = 0;
                return;
            }
            throw new UserException($"Недопустимый тип данных для элемента {item._options.Kind}", _Services);
        }

        /// <summary>
        /// Change-database entries exist only as history. The Text field gives DA clients the
        /// HDA-server marker, and any other type code gives BAD quality.
        /// </summary>
        public OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk224 iAttr)
        {
            SpeconDeviceSk224.CHANGE_BD_RECORD iType = (SpeconDeviceSk224.CHANGE_BD_RECORD)iAttr._ItemType;
            if (iType == SpeconDeviceSk224.CHANGE_BD_RECORD.Text)
            {
                return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
            }
            return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
        }

        /// <summary>
        /// Admin-event items follow the same rule as change-database items: only "Text" is
        /// accepted, and it maps to type 0, number 0.
        /// </summary>
        public void ParseAdminEventRecord(DriverItem item, ItemAttributesSk224 iAttr, string kind, SpeconDevice.ARCHIVE_TYPE archType, SpeconDeviceSk224.BIG_SOURCE_NAME RecType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = RecType;
            iAttr._IsArchiveItem = 1;
            IProperty property = item._options.Properties.Find("Interval");
            if (property != null)
            {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)property.Value;
            }
            if (kind == "Text")
            {
                iAttr._ItemType = 0;
                iAttr._ItemNumber = 0;
                return;
            }
            throw new UserException($"Недопустимый тип данных для элемента {item._options.Kind}", _Services);
        }

        /// <summary>
        /// Admin-event text is served only through HDA. DA reads get the marker with COMM_FAILURE
        /// quality, and other type codes get BAD quality.
        /// </summary>
        public OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk224 iAttr)
        {
            SpeconDeviceSk224.ADMIN_RECORD iType = (SpeconDeviceSk224.ADMIN_RECORD)iAttr._ItemType;
            if (iType == SpeconDeviceSk224.ADMIN_RECORD.Text)
            {
                return new OpcValue("Use OPC HDA server", OpcQuality.COMM_FAILURE, DateTime.Now);
            }
            return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
        }

        /// <summary>
        /// Rebuilds the per-group HDA command lists from the archive buckets and recomputes the
        /// three HDA counters from scratch. Only not-ready Advise and HistoryRead commands are
        /// kept. DirectRead and DirectWrite are skipped, and any other type throws. A command
        /// counts as urgent if its mandatory read is unfinished or it is advising now, and as in
        /// use only if the mandatory read is unfinished.
        /// </summary>
        public void SortHDAItems()
        {
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            ulong num4 = 0uL;
            _need_read_hda_cmd_immediatelly_cnt = 0uL;
            _hda_cmd_cnt = 0uL;
            for (num = 0; num < 8; num++)
            {
                _cmd_array_hda[num].Clear();
                for (num2 = 0; num2 < _ItemAttributesSK224Command_Archive[num]._AttributesArray.GetCount(); num2++)
                {
                    ItemAttributesSk224 at = _ItemAttributesSK224Command_Archive[num]._AttributesArray.GetAt(num2);
                    // Each item's command list is locked while scanned, the same lock
                    // Execute_DA_ClientCommand takes. The command objects themselves are then
                    // shared with the HDA pass through _cmd_array_hda.
                    lock (at._DriverItem._clienCmd)
                    {
                        for (num3 = 0; num3 < at._DriverItem._clienCmd.GetCount(); num3++)
                        {
                            ClientCommand at2 = at._DriverItem._clienCmd.GetAt(num3);
                            if (at2._is_ready)
                            {
                                continue;
                            }
                            switch (at2._type)
                            {
                                case ClientCommand.TType.Advise:
                                case ClientCommand.TType.HistoryRead:
                                    if (at2._IsHDAMandatoryFinished == 0 || at2._IsAdvisingNow == 1)
                                    {
                                        _need_read_hda_cmd_immediatelly_cnt++;
                                    }
                                    if (at2._IsHDAMandatoryFinished == 0)
                                    {
                                        num4++;
                                    }
                                    _cmd_array_hda[num].Add(at2);
                                    _hda_cmd_cnt++;
                                    break;
                                default:
                                    if (at2._type != ClientCommand.TType.DirectWrite && at2._type != ClientCommand.TType.DirectRead)
                                    {
                                        throw new UserException("Generation8_Sk224_Device: SortHDAItems (1): " + base._options.Kind, _device._Services);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            _HDACommandsInUse = num4;
        }

        /// <summary>
        /// Returns 0 while any HDA command still has an unfinished mandatory read, otherwise 1. The
        /// count is as of the last SortHDAItems run.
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
        /// Drops a removed element's attributes. It searches the current list first, and a match
        /// there ends the method. Only if nothing matched is the archive list searched. In each
        /// list only the first match is removed, and the loop stops right after, so removal does
        /// not disturb the indexing.
        /// </summary>
        public override void RemoveChildByDevice(IDriverElement element)
        {
            int i = 0;
            for (i = 0; i < _attributesArrayAll_Current.GetCount(); i++)
            {
                ItemAttributesSk224 at = _attributesArrayAll_Current.GetAt(i);
                if (at._DriverItem == element)
                {
                    _attributesArrayAll_Current.Remove(at);
                    // Setting i to -1 marks that a match was found in the current list, so the
                    // archive search below is skipped.
                    i = -1;
                    break;
                }
            }
            if (i < 0)
            {
                return;
            }
            for (i = 0; i < _attributesArrayAll_Archive.GetCount(); i++)
            {
                ItemAttributesSk224 at2 = _attributesArrayAll_Archive.GetAt(i);
                if (at2._DriverItem == element)
                {
                    _attributesArrayAll_Archive.Remove(at2);
                    break;
                }
            }
        }
    }
}
