/*
 * Drives one Modbus-connected device through an inner protocol object that performs every read,
 * copy and value lookup. GetConnect runs a fixed chain of reads and puts the device into WORK, or
 * into SKIP on the first failure. WorkLoop is then called repeatedly. When the change counters
 * have moved since the previous pass, it rebuilds per-source item buckets and the archive command
 * lists. It then runs pending direct reads and writes, archive (HDA) commands and periodic
 * subscription reads, in that order. Items are created from their Kind strings into attributes
 * holding source, item type and item number. They are stored in an archive list when their archive
 * type is Chrono, and in a current list otherwise. Status, connection status, change counters and
 * HDA command counts are shared between these paths.
 */
using System;
using System.Collections;
using InSAT.MasterOpc.Common;
using Torleria.OPC.Generation8.Common;
using InSAT.WinApi;


namespace Torleria.OPC.Generation8.Specon.Sk295
{
  /// <summary>
  /// Eight-slot arrays in this class are indexed by the source enum cast to int, so every source
  /// value used as an index must lie in 0..7.
  /// </summary>
  internal class Generation8_Sk295_Device : Generation8_Specon_Device
  {
    /// <summary>
    /// Created in InitSpeconDriver over the shared I/O parameter block; all device I/O in this
    /// class goes through it.
    /// </summary>
    public SpeconDeviceSk295.CSpeconDeviceSk295
                                      _Sk295;

    /// <summary> Кол-во успешных соединений с прибором.</summary>
    private int _SuccessConnectCnt;

    /// <summary>  Количество команд чтения архива, требующих немедленного чтения.
    /// Обнуляется в самом начале опроса групп данных;
    /// Корректируется алгоритмом обработки архива
    /// </summary>
    public UInt64 _need_read_hda_cmd_immediatelly_cnt;
    /// <summary>Количество групп команд чтения архива, имеющихся в опросе.</summary>
    public UInt64 _hda_cmd_cnt;
    /// <summary>Количество команд чтения архива, выполняемых в данный момент времени
    ///(используется для корректного завершения работы)</summary>
    public UInt64 _HDACommandsInUse;
    /// <summary>Количество переменных с подпиской.</summary>
    public UInt64 _subscribed_da_cnt;

    /// <summary>
    /// Holds every item whose archive type is not Chrono (device info, current record, connection
    /// items); sorted into _ItemAttributesSK295Command_Current.
    /// </summary>
    public ItemAttributesSk295Array _attributesArrayAll_Current = new ItemAttributesSk295Array();
    /// <summary>
    /// One bucket per source index, rebuilt by SortItemAttributesByCommand; the buckets also carry
    /// the smallest subscription interval and the last read time used by ReadSubscribeValues.
    /// </summary>
    public ItemAttributesSK295Command[] _ItemAttributesSK295Command_Current = new ItemAttributesSK295Command[8];
    /// <summary>
    /// Holds every item whose archive type is Chrono; sorted into
    /// _ItemAttributesSK295Command_Archive, which SortHDAItems then scans for archive commands.
    /// </summary>
    public ItemAttributesSk295Array _attributesArrayAll_Archive = new ItemAttributesSk295Array();
    /// <summary>
    /// Archive buckets are sorted without subscription intervals; they only feed SortHDAItems.
    /// </summary>
    public ItemAttributesSK295Command[] _ItemAttributesSK295Command_Archive = new ItemAttributesSK295Command[8];
    /// <summary>
    /// Per-source lists of not-ready Advise and HistoryRead commands; rebuilt by SortHDAItems and
    /// walked by Execute_HDA_ClientCommand.
    /// </summary>
    public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[8];

    /// <summary>
    /// WorkLoop runs a stage only while its flag is above zero; nothing in this class changes these
    /// values.
    /// </summary>
    private int _DaCommandsEnabled = 1;
    private int _HdaCommandsEnabled = 1;
    private int _SubscribeReadEnabled = 1;

    /// <summary>
    /// The slot arrays are filled before InitSpeconDriver so that no later loop over the eight
    /// slots meets a null entry.
    /// </summary>
    public Generation8_Sk295_Device(InSAT.MasterOpc.Common.IElementOptions options, MainDriver driver,
      InSAT.MasterOpc.Common.IItemCallback callback, InSAT.MasterOpc.Common.IServices Services, MainDriver.ProgTypes DriverType)
      : base(options, driver, callback, Services, DriverType)
    {
      _SuccessConnectCnt = 0;

      _StrDeviceTypeName = "СПЕКОН СК-295";

      for (int i = 0; i < _ItemAttributesSK295Command_Current.Length; i++)
      {
        _ItemAttributesSK295Command_Current[i] = new ItemAttributesSK295Command();
      }

      for (int i = 0; i < _ItemAttributesSK295Command_Archive.Length; i++)
      {
        _ItemAttributesSK295Command_Archive[i] = new ItemAttributesSK295Command();
      }

      for (int i = 0; i < _cmd_array_hda.Length; i++)
      {
        _cmd_array_hda[i] = new ClientCommandArray();
      }

      // Builds the I/O block and the protocol object; GetConnect and every read rely on _Sk295
      // existing.
      InitSpeconDriver();
    }

    ~Generation8_Sk295_Device()
    {
    }

    /// <summary>
    /// Returns 1 only when all five reads succeed; on the first read that returns 0 it sets
    /// NOTCONNECTED and SKIP and returns 0, leaving the later reads undone.
    /// </summary>
    public override int GetConnect()
    {
      // Refreshes the I/O block from the current fields, because ParseItemAttributes can change
      // _NetAddress after InitSpeconDriver, and InitSpeconDriver fixed the protocol to RTU.
      _io.m_NetNum = (Byte)_NetAddress;
      _io.m_ProtocolType = _ProtocolType;
      _io.m_ModbusType = _ModbusType;

      AddLogString("Попытка связи с прибором...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");

      // A zero time marks the archive catalog as never read, which makes the first
      // Execute_HDA_ClientCommand pass read it.
      _LastReadArchInfoTime = new DateTime(0);
      _need_read_hda_cmd_immediatelly_cnt = 0;
      _hda_cmd_cnt = 0;
      _HDACommandsInUse = 0;
      _OnChangeCnt = 0;
      // Each previous value is set to MaxValue, so it differs from its zeroed counter. For
      // example, _OnChangeCnt 0 against _PrevOnChangeCnt 4294967295 makes the first WorkLoop
      // rebuild all buckets and HDA lists.
      _PrevOnChangeCnt = UInt32.MaxValue;
      _HDACommandChangeCnt = 0;
      _PrevHDACommandChangeCnt = UInt32.MaxValue;
      _ChildrenCnt = 0;
      _PrevChildrenCnt = UInt32.MaxValue;

      _Sk295.ClearData((_SuccessConnectCnt == 0) ? 1 : 0);

      if (ReadVersionInfo() == 0)
      {
        _connectionStatus.m_Value = (byte)enumConnectionStatus.NOTCONNECTED;
        _Status = Status.SKIP;
        return 0;
      }

      if (ReadCheckSumms_RAM() == 0)
      {
        _connectionStatus.m_Value = (byte)enumConnectionStatus.NOTCONNECTED;
        _Status = Status.SKIP;
        return 0;
      }

      if (ReadExtDevices_FLASH() == 0)
      {
        _connectionStatus.m_Value = (byte)enumConnectionStatus.NOTCONNECTED;
        _Status = Status.SKIP;
        return 0;
      }

      if (ReadPhysMeans_FLASH() == 0)
      {
        _connectionStatus.m_Value = (byte)enumConnectionStatus.NOTCONNECTED;
        _Status = Status.SKIP;
        return 0;
      }

      // The argument 1 is forwarded as CopyCurrentInfoToPrevInfo.
      if (ReadArchiveInfo_RAM(1) == 0)
      {
        _connectionStatus.m_Value = (byte)enumConnectionStatus.NOTCONNECTED;
        _Status = Status.SKIP;
        return 0;
      }

      // Data is copied and the connected event is signalled only after every read has passed, so
      // WORK status always follows a complete read chain.
      _Sk295.CopyAllData();
      _connectionStatus.m_Value = (byte)enumConnectionStatus.CONNECTED;
      _Status = Status.WORK;
      _deviceConnected.Set();

      _ConnectedTime = DateTime.Now;
      _SuccessConnectCnt++;

      AddLogString("Переход в рабочий режим опроса...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");

      return 1;
    }

    /// <summary>
    /// Returns 1 on every path. Outside WORK status it does nothing, so a device left in SKIP waits
    /// for the next GetConnect.
    /// </summary>
    public override int WorkLoop()
    {
      if (_Status != Status.WORK)
        return 1;

      // The counters are snapshotted before sorting, and the previous values are set from these
      // snapshots rather than from the live fields. An increment made during this pass, such as
      // the one in GetItemRequiredOperation, therefore still counts as a change on the next pass.
      UInt64 prev_HDACommand_ChangeCnt = _HDACommandChangeCnt;
      UInt64 on_change_cnt = _OnChangeCnt;
      UInt64 children_cnt = _ChildrenCnt;

      // Current buckets are rebuilt on either counter change, with subscription intervals
      // recomputed (flag 1); the lock matches the list being read.
      if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
      {
        lock (_attributesArrayAll_Current)
        {
          SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesSK295Command_Current, 1);
        }
      }

      // Archive buckets depend only on the item set, so they are rebuilt only when the child count
      // changed.
      if (_ChildrenCnt != _PrevChildrenCnt)
      {
        lock (_attributesArrayAll_Archive)
        {
          SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesSK295Command_Archive, 0);
        }
      }

      // SortHDAItems reads the archive buckets, so it must run after they are rebuilt above.
      if (prev_HDACommand_ChangeCnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
        SortHDAItems();

      _PrevOnChangeCnt = on_change_cnt;
      _PrevChildrenCnt = children_cnt;
      _PrevHDACommandChangeCnt = prev_HDACommand_ChangeCnt;

      // Direct commands run first, then archive commands, then subscription reads.
      if (_DaCommandsEnabled > 0)
        Execute_DA_ClientCommand();

      if (_HdaCommandsEnabled > 0)
      {
        // The HDA stage is skipped when there are no archive items or when the last SortHDAItems
        // found no pending archive commands.
        if (_attributesArrayAll_Archive.GetCount() > 0)
          if (_hda_cmd_cnt > 0)
            Execute_HDA_ClientCommand();
      }

      if (_SubscribeReadEnabled > 0)
      {
        if (_subscribed_da_cnt > 0)
          ReadSubscribeValues();
      }

      return 1;
    }//WorkLoop

    /// <summary>
    /// Connection items are answered first by the connection lookup. Any other item is dispatched
    /// by its source. A CONNECTION item not answered there falls to the default and yields null.
    /// </summary>
    public override InSAT.OPC.OpcValue GetOpcValueByItem(DriverItem item)
    {
      if (item == null)
        throw new UserException("Недопустимое значение параметра!", _Services);

      ItemAttributesSk295 iAttr = null;

      InSAT.OPC.OpcValue value = GetOpcValueByItem4Connection(item);
      if (value != null)
        return value;

      // The cast relies on the attributes having been created by ParseItemAttributes for this
      // device.
      iAttr = (ItemAttributesSk295)item._iAttr;

      if (iAttr == null)
        throw new UserException("Не найдены атрибуты для элемента " + item._options.Kind, _Services);

      {
        switch (iAttr._bigSourceName)
        {
          // Current record and the three numeric archive sources share one method; only
          // CURRENT_RECORD returns a device value there.
          case SpeconDeviceSk295.BIG_SOURCE_NAME.DEVICE_INFO:
            {
              return GetOpcValueByItem4DeviceInfo(iAttr);
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.CURRENT_RECORD:
            {
              return GetOpcValueByItem4Record(iAttr);
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CURRENT:
            {
              return GetOpcValueByItem4Record(iAttr);
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_RECORD:
            {
              return GetOpcValueByItem4Record(iAttr);
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD:
            {
              return GetOpcValueByItem4ChangeBdRecord(iAttr);
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENT:
            {
              return GetOpcValueByItem4AdminEventRecord(iAttr);
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_NS:
            {
              return GetOpcValueByItem4Record(iAttr);
            }

          default:
            return null;
        }
      }
    }

    /// <summary>
    /// Binds the receive and transmit buffers, the connection status and the TransmitBuffer
    /// callback into one I/O block that the protocol object uses for every exchange.
    /// </summary>
    public void InitSpeconDriver()
    {
      _io = new Globals.CModbusManager.TIOParameters();

      _io.m_RxBinBuf = _inBuffer;
      _io.m_RxBinLen = _nBytesRead;
      _io.m_TxBinBuf = _outBuffer;
      _io.m_TxBinLen = _poketLength;
      _io.m_IsConnected = _connectionStatus;
      _io.m_NetNum = (byte)_NetAddress;
      // Starts with RTU; GetConnect overwrites the protocol type with _ProtocolType before any
      // read.
      _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
      _io.m_ModbusType = _ModbusType;
      _io.m_pService = _Services;
      _io.m_pSendQueryTo = new Globals.CModbusManager.SendQueryTo(TransmitBuffer);

      _Sk295 = new SpeconDeviceSk295.CSpeconDeviceSk295(_io);
    }

    /// <summary>
    /// Logs, then delegates; a return of 0 means the read failed, which GetConnect and
    /// ReReadDataGroupByType treat as a lost connection.
    /// </summary>
    public int ReadVersionInfo()
    {
      AddLogString("Чтение информации об устройстве...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");
      return _Sk295.ReadVersionInfo();
    }

    public InSAT.OPC.OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesSk295 iAttr)
    {
      return _Sk295.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
    }

    /// <summary>
    /// Maps a source to its re-read. CONNECTION returns 1 without I/O. Any source not listed logs a
    /// message and still returns 1, so callers do not treat it as a failed read.
    /// </summary>
    public int ReReadDataGroupByType(SpeconDeviceSk295.BIG_SOURCE_NAME type)
    {
      int result = 1;      
      {
        switch (type)
        {
          case SpeconDeviceSk295.BIG_SOURCE_NAME.CONNECTION:
            {
              result = 1;
              break;
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.DEVICE_INFO:
            {
              result = ReadVersionInfo();
              break;
            }

          case SpeconDeviceSk295.BIG_SOURCE_NAME.CURRENT_RECORD:
            {
              result = ReadCurrentRecordClassicModbus();
              break;
            }

          default:
            {
              _Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
              break;
            }
        }
      }

      return result;
    }

    /// <summary>
    /// For each current bucket that has items and a non-zero smallest interval, a read runs once
    /// that interval has elapsed since _LastTime. For example, with a 5 s interval and the last
    /// read 6 s ago, the group is read and _LastTime becomes now.
    /// </summary>
    public int ReadSubscribeValues()
    {
      int i = 0;

      if (_Status != Status.WORK)
        return 1;

      for (i = 0; i < 8; ++i)
      {
        if (_ItemAttributesSK295Command_Current[i]._MinInterval != TimeSpan.Zero)
          if (_ItemAttributesSK295Command_Current[i]._AttributesArray.GetCount() > 0)
          {
            TimeSpan span = DateTime.Now - _ItemAttributesSK295Command_Current[i]._LastTime;
            if (span >= _ItemAttributesSK295Command_Current[i]._MinInterval)
            {
              Int32 result = 1;
              // pre action
              switch ((SpeconDeviceSk295.BIG_SOURCE_NAME)i)
              {
                case SpeconDeviceSk295.BIG_SOURCE_NAME.CURRENT_RECORD:
                  {
                    result = ReReadDataGroupByType((SpeconDeviceSk295.BIG_SOURCE_NAME)i);
                    break;
                  }

                default:
                  break;
              }

              // A failed read puts the device into SKIP and stops the loop, so the remaining
              // buckets are left for after the next GetConnect.
              if (result == 0)
              {
                _connectionStatus.m_Value = (Byte)enumConnectionStatus.NOTCONNECTED;
                _Status = Status.SKIP;
                return 1; //прерываем, ибо если противоречие по порту, надо все заново почитать
              }
              else
                _ItemAttributesSK295Command_Current[i]._LastTime = DateTime.Now;
            }
          }
      }

      return 1;
    }

    /// <summary>
    /// For each source bucket, not-ready commands are collected under each item's command-list
    /// lock. DirectWrite commands go to the write list, DirectRead commands to the read list, and
    /// Advise and HistoryRead are left for the HDA path. Any other type throws.
    /// </summary>
    public int Execute_DA_ClientCommand()
    {
      int result = 1;
      int i, j, k;
      int write_call_cnt = 0;

      if (_Status != Status.WORK)
        return 1;

      for (i = 0; i < 8; ++i)
      {
        ClientCommandArray read_cmd_array = new ClientCommandArray();
        ClientCommandArray write_cmd_array = new ClientCommandArray();
        ItemAttributesSk295Array item_attrs_array = new ItemAttributesSk295Array();

        for (j = 0; j < _ItemAttributesSK295Command_Current[i]._AttributesArray.GetCount(); ++j)
        {
          ItemAttributesSk295 iAttr = _ItemAttributesSK295Command_Current[i]._AttributesArray.GetAt(j);
          lock (iAttr._DriverItem._clienCmd)
          {
            for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); ++k)
            {
              ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(k);
              if (!cmd._is_ready)
              {
                switch (cmd._type)
                {
                  case ClientCommand.TType.Advise:
                    {
                      break;
                    }

                  case ClientCommand.TType.HistoryRead:
                    {
                      break;
                    }

                  case ClientCommand.TType.DirectWrite:
                    {
                      write_cmd_array.Add(cmd);
                      // The write list and item_attrs_array are filled together, so index l in one
                      // matches index l in the other.
                      item_attrs_array.Add(iAttr);
                      break;
                    }

                  case ClientCommand.TType.DirectRead:
                    {
                      read_cmd_array.Add(cmd);
                      break;
                    }

                  default:
                    throw new UserException("Generation8_Sk295_Device: Execute_DA_ClientCommand (1): "+_options.Kind, _device._Services);
                }
              }
            }
          }
        }

        //вначале записываем, затем читаем
        if (write_cmd_array.GetCount() > 0)
        {
          int l, cond;
          write_call_cnt = 0;

          for (l = 0; l < write_cmd_array.GetCount(); ++l)
          {
            ClientCommand cmd = write_cmd_array.GetAt(l);
            // Handles each result of PrepareAndControlWriteItem. A result of -1 completes the
            // command with code 0 and 0 completes it with E_FAIL, both without device I/O. A
            // result of 1 is counted. Any other value leaves the command pending for the group
            // result below.
            cond = PrepareAndControlWriteItem(item_attrs_array.GetAt(l), cmd._writing_value);
            switch (cond)
            {
              case -1: //пропускаем выполнение данной команды записи
                {
                  write_cmd_array.GetAt(l)._result_code = 0;
                  write_cmd_array.GetAt(l)._is_ready = true;
                  continue;
                }

              case 0: //ошибка - нет подходящего значения
                {
                  write_cmd_array.GetAt(l)._result_code = (int)OPCError.E_FAIL;
                  write_cmd_array.GetAt(l)._is_ready = true;
                  continue;
                }

              case 1:
                {
                  ++write_call_cnt;
                  break;
                }

              default:
                continue;
            }
          }

          // The device is written only when at least one command was accepted; one group write
          // serves every accepted command of this source.
          if (write_call_cnt > 0)
          {
            int result_code = 0;
            result = 1;

            // WriteDataGroupByType returns 0 for every source, so on this path pending writes
            // finish with E_FAIL.
            result = WriteDataGroupByType((SpeconDeviceSk295.BIG_SOURCE_NAME)i);

            if (result > 0)
            {
              // After a successful group write the group is re-read and its structures copied. The
              // re-read result then decides the code, so a write of 1 followed by a re-read of 0
              // gives E_FAIL.
              result = ReReadDataGroupByType((SpeconDeviceSk295.BIG_SOURCE_NAME)i);
              CopyStructsByType((SpeconDeviceSk295.BIG_SOURCE_NAME)i);
            }

            result_code = ((result > 0) ? 0 : (int)OPCError.E_FAIL);

            // Commands already completed by the -1 or 0 cases are skipped by the _is_ready check
            // and keep their own codes.
            for (l = 0; l < write_cmd_array.GetCount(); ++l)
            {
              ClientCommand cmd = write_cmd_array.GetAt(l);
              if (!cmd._is_ready)
              {
                write_cmd_array.GetAt(l)._result_code = result_code;
                write_cmd_array.GetAt(l)._is_ready = true;
              }
            }
          }
        }

        //далее - читаем
        if (read_cmd_array.GetCount() > 0)
        {
          int l, result_code = 0;
          result = 1;

          result = ReReadDataGroupByType((SpeconDeviceSk295.BIG_SOURCE_NAME)i);

          result_code = ((result > 0) ? 0 : (int)OPCError.E_FAIL);

          for (l = 0; l < read_cmd_array.GetCount(); ++l)
          {
            ClientCommand cmd = read_cmd_array.GetAt(l);
            read_cmd_array.GetAt(l)._result_code = result_code;
            read_cmd_array.GetAt(l)._is_ready = true;
          }
        }
      }

      // Returns 1 even when reads fail; failures reach clients only through the result codes, and
      // _Status is not changed here.
      return 1;
    }

    /// <summary>
    /// Passes the item's source, type, number and Kind, so the protocol object can check the value
    /// against that exact item.
    /// </summary>
    public int PrepareAndControlWriteItem(ItemAttributesSk295 iAttr, object write_value)
    {
      return _Sk295.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType,
                              iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
    }

    /// <summary>
    /// Logs an invalid-group message and returns 0 whatever the type.
    /// </summary>
    public int WriteDataGroupByType(SpeconDeviceSk295.BIG_SOURCE_NAME type)
    {
      _Services.Logger.AddMessage("Недопустимый тип группы для записи!");
      return 0;
    }

    public int CopyStructsByType(SpeconDeviceSk295.BIG_SOURCE_NAME type)
    {
      return _Sk295.CopyStructsByType(type);
    }

    /// <summary>
    /// Only ITEM kinds get attributes; GROUP and UNKNOWN kinds throw, and any other kind reaches
    /// the final throw.
    /// </summary>
    public override ItemAttributes SetItemAttributese(DriverItem item)
    {
      if (item == null)
        throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);

      KindOfItem kindOfItem = GetKindOfItem(item._options);
      if (kindOfItem == KindOfItem.UNKNOWN)
        throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);

      if (kindOfItem == KindOfItem.GROUP)
      {
        throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
      }

      if (kindOfItem == KindOfItem.ITEM)
      {
        return ParseItemAttributes(item);
      }

      throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
    }

    /// <summary>
    /// Builds attributes from the Kind path. It accepts four fixed connection kinds, or a
    /// "DriverItem___" or "Group___" prefix followed by a DeviceInfo or Record branch. For example,
    /// "DriverItem___AllVariables.Record.ArchiveNs.3.Chrono.2" yields source ARCHIVE_NS, file 2,
    /// item type 0 and item number 1. Each call adds one entry to a list.
    /// </summary>
    public ItemAttributesSk295 ParseItemAttributes(DriverItem item)
    {
      String kind;
      kind = item._options.Kind;

      ItemAttributesSk295 iAttr = new ItemAttributesSk295(item);

      // Resets the period to zero; only the sub-parsers that find an "Interval" property make the
      // item subscribed.
      iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;

      switch (kind)
      {
        case "Connection":
          {
            // The "NetAddress" property sets _NetAddress, which GetConnect writes into the I/O
            // block.
            IProperty prop = item._options.Properties.Find("NetAddress");
            if (prop != null)
            {
              _NetAddress = (Int32)prop.Value;
            }
            else
            {
              new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
            }

            // Connection kinds are Bounds, so they land in the current list, where
            // CheckBeforeModemConnect looks for them.
            iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
            iAttr._bigSourceName = SpeconDeviceSk295.BIG_SOURCE_NAME.CONNECTION;
            iAttr._ItemType = 0;

            break;
          }

        case "ModemConnected":
          {
            iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
            iAttr._bigSourceName = SpeconDeviceSk295.BIG_SOURCE_NAME.CONNECTION;
            iAttr._ItemType = 1;
            break;
          }

        case "Ready4Disconnect":
          {
            iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
            iAttr._bigSourceName = SpeconDeviceSk295.BIG_SOURCE_NAME.CONNECTION;
            iAttr._ItemType = 1;
            break;
          }

        case "CanDisconnect":
          {
            iAttr._ArchType = SpeconDevice.ARCHIVE_TYPE.Bounds;
            iAttr._bigSourceName = SpeconDeviceSk295.BIG_SOURCE_NAME.CONNECTION;
            iAttr._ItemType = 3;
            break;
          }

        default:
          {
            // Kinds without one of the two prefixes throw before any further parsing.
            if (kind.StartsWith("DriverItem___"))
              kind = kind.Replace("DriverItem___", "");
            else if (kind.StartsWith("Group___"))
              kind = kind.Replace("Group___", "");
            else
              throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);

            if (kind.StartsWith("AllVariables.DeviceInfo."))
            {
              kind = kind.Replace("AllVariables.DeviceInfo.", "");
              ParseDeviceInfo(item, iAttr, kind, SpeconDevice.ARCHIVE_TYPE.Bounds);
            }
            else if (kind.StartsWith("AllVariables.Record."))
            {
              // тип архива
              SpeconDevice.ARCHIVE_TYPE arch_type = SpeconDevice.ARCHIVE_TYPE.Unknown;
              SpeconDeviceSk295.BIG_SOURCE_NAME rec_type = SpeconDeviceSk295.BIG_SOURCE_NAME.UNDEFINED;

              kind = kind.Replace("AllVariables.Record.", "");

              if (kind.StartsWith("Current."))
              {
                arch_type = SpeconDevice.ARCHIVE_TYPE.Bounds;
                rec_type = SpeconDeviceSk295.BIG_SOURCE_NAME.CURRENT_RECORD;
                kind = kind.Replace("Current.", "");
              }
              else if (kind.StartsWith("ArchiveCurrent."))
              {
                arch_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                rec_type = SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CURRENT;
                kind = kind.Replace("ArchiveCurrent.", "");
              }
              else if (kind.StartsWith("ArchiveRegister."))
              {
                arch_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                rec_type = SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_RECORD;
                kind = kind.Replace("ArchiveRegister.", "");
              }
              else if (kind.StartsWith("ArchiveChangeBD."))
              {
                arch_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                rec_type = SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD;
                kind = kind.Replace("ArchiveChangeBD.", "");
              }
              else if (kind.StartsWith("ArchiveAdminEvent."))
              {
                arch_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                rec_type = SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENT;
                kind = kind.Replace("ArchiveAdminEvent.", "");
              }
              else if (kind.StartsWith("ArchiveNs."))
              {
                arch_type = SpeconDevice.ARCHIVE_TYPE.Chrono;
                rec_type = SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_NS;
                kind = kind.Replace("ArchiveNs.", "");

                // The file number is the segment before the next dot and is one-based in Kind. For
                // example, "3.Chrono.2" stores _ArchNsFileNum 2 and leaves "Chrono.2". A missing
                // dot throws, and Int32.Parse throws on a non-numeric segment.
                int file_no_idx = kind.IndexOf(".");
                if (file_no_idx == -1)
                  throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
                String s_file_no = kind.Substring(0, file_no_idx);
                kind = kind.Remove(0, file_no_idx + 1);
                iAttr._ArchNsFileNum = Int32.Parse(s_file_no) - 1;
              }
              else
              {
                throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
              }

              // Four sources share ParseRecord; the change-database and admin-event archives have
              // their own parsers, which accept only "Text".
              switch (rec_type)
              {
                case SpeconDeviceSk295.BIG_SOURCE_NAME.CURRENT_RECORD:
                case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CURRENT:
                case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_RECORD:
                case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_NS:
                  {
                    ParseRecord(item, iAttr, kind, arch_type, rec_type);
                    break;
                  }

                case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD:
                  {
                    ParseChangeBdRecord(item, iAttr, kind, arch_type, rec_type);
                    break;
                  }

                case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENT:
                  {
                    ParseAdminEventRecord(item, iAttr, kind, arch_type, rec_type);
                    break;
                  }

                default:
                  {
                    throw new UserException(string.Format("Необрабатываемый тип для ({0})", item._options.Kind), _Services);
                  }
              }
            }
            else
            {
              throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
            }
          }
          break;
      }

      // Chrono items are served through the HDA path; all others are served by the current buckets
      // and subscriptions.
      if (iAttr._ArchType == SpeconDevice.ARCHIVE_TYPE.Chrono)
        _attributesArrayAll_Archive.Add(iAttr);
      else
        _attributesArrayAll_Current.Add(iAttr);

      // Total of both lists, recomputed after each add.
      _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount();

      return iAttr;
    }

    /// <summary>
    /// Performs no I/O: it returns 1 for Bounds items and 0 for archive items.
    /// </summary>
    public override Int32 Read(DriverItem item)
    {
      ItemAttributesSk295 iAttr = (ItemAttributesSk295)item._iAttr;

      if (iAttr._ArchType != SpeconDevice.ARCHIVE_TYPE.Bounds)
      {
        return 0;
      }

      return 1;
    }

    /// <summary>
    /// Performs no I/O; the result reflects only the item's _WriteEnable flag.
    /// </summary>
    public Int32 Write(DriverItem item, object value)
    {
      ItemAttributesSk295 iAttr = (ItemAttributesSk295)item._iAttr;

      if (!iAttr._WriteEnable)
      {
        return 0;
      }

      return 1;
    }

    /// <summary>
    /// Device info items always use item number 0. The six names map to item types 0 to 5, and an
    /// unknown name falls back to 0, the same as DeviceType.
    /// </summary>
    public void ParseDeviceInfo(DriverItem item,
      ItemAttributesSk295 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType)
    {
      // тип архива
      iAttr._ArchType = archType;
      iAttr._bigSourceName = SpeconDeviceSk295.BIG_SOURCE_NAME.DEVICE_INFO;
      IProperty prop = item._options.Properties.Find("Interval");
      // An "Interval" property marks the item as subscribed; SortItemAttributesByCommand then
      // counts it and uses its period.
      if (prop != null)
        iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

      iAttr._ItemNumber = 0;

      switch (kind)
      {
        case "DeviceType":
          {
            iAttr._ItemType = 0;
            break;
          }

        case "SoftwareVersion":
          {
            iAttr._ItemType = 1;
            break;
          }

        case "HardwareVersion":
          {
            iAttr._ItemType = 2;
            break;
          }

        case "ByteOrder":
          {
            iAttr._ItemType = 3;
            break;
          }

        case "WordOrder":
          {
            iAttr._ItemType = 4;
            break;
          }

        case "ReleaseDate":
          {
            iAttr._ItemType = 5;
            break;
          }

        default:
          iAttr._ItemType = 0;
          break;
      }
    }

    /// <summary>
    /// Clears all eight buckets, then appends each item with a defined source to the bucket at the
    /// source's index. Items with UNDEFINED source are dropped. Callers hold the lock on arrayAll
    /// while this runs.
    /// </summary>
    public void SortItemAttributesByCommand(ItemAttributesSk295Array arrayAll,
                                            ItemAttributesSK295Command[] ItemAttributesSK295Command, Int32 CheckSubscribePeriod)
    {
      int i = 0, nGroups = 8;

      for (i = 0; i < nGroups; ++i)
      {
        ItemAttributesSK295Command[i].Clear();
      }

      // With the flag set, the subscribed count is rebuilt from zero on every sort, so removed
      // items stop counting.
      if (CheckSubscribePeriod > 0)
        _subscribed_da_cnt = 0;

      for (i = 0; i < arrayAll.GetCount(); i++)
      {
        ItemAttributesSk295 iAttr = arrayAll.GetAt(i);
        if (iAttr._bigSourceName != SpeconDeviceSk295.BIG_SOURCE_NAME.UNDEFINED)
        {
          ItemAttributesSK295Command[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);

          if (CheckSubscribePeriod > 0)
          {
            // The bucket interval becomes the smallest non-zero item period. For example, periods
            // of 10 s, 0 and 3 s give a count of 2 and an interval of 3 s.
            if (iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
            {
              ++_subscribed_da_cnt;
              if (ItemAttributesSK295Command[(Int32)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero ||
              iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesSK295Command[(Int32)iAttr._bigSourceName]._MinInterval)
              {
                ItemAttributesSK295Command[(Int32)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Requires at least one communication settings entry and examines only the first. For a modem
    /// connection, all three connection kinds must exist among the current items by exact Kind
    /// match; the first one missing throws with its label.
    /// </summary>
    public override void CheckBeforeModemConnect()
    {
      if (_DevCommSettings.Count < 1)
        throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);

      DeviceCommSettings settings = (DeviceCommSettings)_DevCommSettings[0];
      if (settings._ConnectType == "Модемное")
      {
        String[] kinds = new String[] { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
        String[] err_messages = new String[]
        {
          "Соединение с объектом установлено",
          "Готовность разорвать соединение",
          "Команда разорвать соединение",
        };

        for (Int32 i = 0; i < 3; i++)
        {
          Boolean find = false;
          for (Int32 j = 0; j < _attributesArrayAll_Current.GetCount(); ++j)
          {
            if (_attributesArrayAll_Current.GetAt(j)._DriverItem._options.Kind == kinds[i])
            {
              find = true;
              break;
            }
          }

          if (find == false)
            throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", err_messages[i]), _Services);
        }
      }
    }

    /// <summary>
    /// Logs, then delegates the current record read; ReReadDataGroupByType uses it for
    /// CURRENT_RECORD.
    /// </summary>
    public int ReadCurrentRecordClassicModbus()
    {
      AddLogString("Чтение текущей рабочей записи (тип 1)...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");
      return _Sk295.ReadCurrentRecordClassicModbus();
    }

    /// <summary>
    /// Sets the source and archive flag, then splits the rest of Kind by category into item type 0
    /// to 11 and a zero-based item number. One-based numbers in Kind are reduced by one. An unknown
    /// category throws.
    /// </summary>
    public void ParseRecord(DriverItem item,
     ItemAttributesSk295 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType,
      SpeconDeviceSk295.BIG_SOURCE_NAME RecType)
    {
      // тип архива
      iAttr._ArchType = archType;
      iAttr._bigSourceName = RecType;
      switch (RecType)
      {
        case SpeconDeviceSk295.BIG_SOURCE_NAME.CURRENT_RECORD:
          {
            // 0-mirgnov arch, 1-history arch
            iAttr._IsArchiveItem = 0;
            break;
          }

        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CURRENT:
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_RECORD:
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_NS:
          {
            // 0-mirgnov arch, 1-history arch
            iAttr._IsArchiveItem = 1;
            break;
          }
      }

      IProperty prop = item._options.Properties.Find("Interval");
      if (prop != null)
        iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)prop.Value;

      if (kind.StartsWith("Chrono."))
      {
        kind = kind.Replace("Chrono.", "");

        iAttr._ItemType = 0;
        // For example, "Chrono.4" gives item type 0 and item number 3; Int32.Parse throws on a
        // non-numeric tail.
        iAttr._ItemNumber = Int32.Parse(kind) - 1;
        return;
      }
      if (kind.StartsWith("AnalogParams."))
      {
        kind = kind.Replace("AnalogParams.", "");

        iAttr._ItemType = 1;
        iAttr._ItemNumber = Int32.Parse(kind) - 1;
        return;
      }
      if (kind.StartsWith("AvarPredSit."))
      {
        kind = kind.Replace("AvarPredSit.", "");

        iAttr._ItemType = 2;
        iAttr._ItemNumber = 0;
        // The "BitArray_" marker is optional, so "5" and "BitArray_5" both give item number 4.
        if (kind.StartsWith("BitArray_"))
        {
          kind = kind.Replace("BitArray_", "");
        }
        iAttr._ItemNumber += Int32.Parse(kind) - 1;
        return;
      }
      if (kind.StartsWith("SysSost."))
      {
        kind = kind.Replace("SysSost.", "");

        iAttr._ItemType = 3;
        // Names other than "String" and "Number" leave _ItemNumber as it was.
        switch (kind)
        {
          case "String":
            {
              iAttr._ItemNumber = 0;
              break;
            }

          case "Number":
            {
              iAttr._ItemNumber = 1;
              break;
            }

          default:
            break;
        }
        return;
      }
      if (kind.StartsWith("SostInputs.") || kind.StartsWith("SostOutputs."))
      {
        int idx = -1;
        int number1, number2;
        string s_number1, s_number2;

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

        // Two one-based indices are separated by a dot, and the second may carry "BitArray_". For
        // example, "SostInputs.2.BitArray_3" gives number1 1 and number2 2, combined as M + 2
        // where M is m_MaxInOutItemsCnt.
        idx = kind.IndexOf(".");
        if (idx == -1)
          throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

        s_number1 = kind.Substring(0, idx);
        s_number2 = kind.Substring(idx + 1);
        if (s_number2.StartsWith("BitArray_"))
        {
          s_number2 = s_number2.Replace("BitArray_", "");
        }

        number1 = Int32.Parse(s_number1) - 1;
        number2 = Int32.Parse(s_number2) - 1;

        iAttr._ItemNumber = number1 * SpeconDeviceSk295.CSpeconDeviceSk295.m_MaxInOutItemsCnt + number2;
        return;
      }
      if (kind.StartsWith("Common."))
      {
        kind = kind.Replace("Common.", "");

        iAttr._ItemType = 6;
        // Names other than the three listed leave _ItemNumber as it was.
        switch (kind)
        {
          case "CauseOfAvar":
            {
              iAttr._ItemNumber = 0;
              break;
            }

          case "BlockedZno":
            {
              iAttr._ItemNumber = 1;
              break;
            }

          case "CurrentOper":
            {
              iAttr._ItemNumber = 2;
              break;
            }

          default:
            break;
        }
        return;
      }
      if (kind.StartsWith("SostK."))
      {
        kind = kind.Replace("SostK.", "");

        iAttr._ItemType = 7;
        iAttr._ItemNumber = Int32.Parse(kind) - 1;
        return;
      }
      if (kind.StartsWith("SostReg."))
      {
        kind = kind.Replace("SostReg.", "");

        iAttr._ItemType = 8;
        iAttr._ItemNumber = Int32.Parse(kind) - 1;
        return;
      }
      if (kind.StartsWith("SostMech."))
      {
        kind = kind.Replace("SostMech.", "");

        iAttr._ItemType = 9;
        iAttr._ItemNumber = Int32.Parse(kind) - 1;
        return;
      }
      if (kind.StartsWith("NasosSost."))
      {
        int idx;

        kind = kind.Replace("NasosSost.", "");

        iAttr._ItemType = 10;

        // The pump index comes before the dot. The field name after it must be one of the five
        // listed, but only item type 10 and the pump number are stored.
        idx = kind.IndexOf(".");
        iAttr._ItemNumber = Int32.Parse(kind.Substring(0, idx)) - 1;
        kind = kind.Remove(0, idx + 1);

        switch (kind)
        {
          case "ToutResurs":
          case "ToutAvarNasos":
          case "Purpose":
          case "SostZadw":
          case "SostZadwAfter":
            {
              break;
            }

          default:
            throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
        }
        return;
      }
      if (kind.StartsWith("NasosGrSost."))
      {
        kind = kind.Replace("NasosGrSost.", "");

        iAttr._ItemType = 11;
        iAttr._ItemNumber = Int32.Parse(kind) - 1;
        return;
      }

      throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
    }

    /// <summary>
    /// Current record values come from the protocol object. The three numeric archive sources
    /// return a string with CommFailure quality pointing to the HDA server. Any other source gives
    /// 0 with Bad quality.
    /// </summary>
    public InSAT.OPC.OpcValue GetOpcValueByItem4Record(ItemAttributesSk295 iAttr)
    {
      switch (iAttr._bigSourceName)
      {
        case SpeconDeviceSk295.BIG_SOURCE_NAME.CURRENT_RECORD:
          {
            return _Sk295.GetOpcValueByItem4CurrentRecord(iAttr._ItemType, iAttr._ItemNumber, 
                                                        iAttr._DriverItem._options.Kind);
          }

        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CURRENT:
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_RECORD:
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_NS:
          {
            return new InSAT.OPC.OpcValue("Use OPC HDA server", InSAT.OPC.OpcQuality.CommFailure, System.DateTime.Now);
          }

        default:
          break;
      }

      return new InSAT.OPC.OpcValue(0, InSAT.OPC.OpcQuality.Bad, System.DateTime.Now);
    }

    /// <summary>
    /// This and the next two reads are steps two to four of GetConnect; each logs, then returns the
    /// protocol object's result, where 0 is failure.
    /// </summary>
    public int ReadCheckSumms_RAM()
    {
      AddLogString("Чтение контрольных сумм...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");
      return _Sk295.ReadCheckSumms_RAM();
    }

    public int ReadExtDevices_FLASH()
    {
      AddLogString("Чтение списка подключенных внешних устройств...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");
      return _Sk295.ReadExtDevices_FLASH();
    }


    public int ReadPhysMeans_FLASH()
    {
      AddLogString("Чтение физ. каналов внешних устройств...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");
      return _Sk295.ReadPhysMeans_FLASH();
    }

    /// <summary>
    /// Rereads the archive catalog when commands need immediate reading, when it was never read, or
    /// when more than 30 s have passed. Otherwise it returns 1 without touching commands. Each
    /// command then asks the protocol object what to do, and at most one archive record is read per
    /// pass.
    /// </summary>
    public int Execute_HDA_ClientCommand()
    {
      if (_Status != Status.WORK)
        return 1;

      if (_hda_cmd_cnt == 0)
        return 1;

      int i=0;
      int j=0;

      // For example, with no immediate commands and a catalog read 20 s ago, the method returns 1
      // at once; after 31 s the catalog is read again.
      if (_need_read_hda_cmd_immediatelly_cnt > 0 ||
          (_LastReadArchInfoTime == new DateTime(0)) ||
          ((_need_read_hda_cmd_immediatelly_cnt==0) &&
              (DateTime.Now - _LastReadArchInfoTime > new TimeSpan(0, 0, 30))))
      {
        // A failed catalog read puts the device into SKIP and returns 0, matching GetConnect's
        // failure handling.
        if (ReadArchiveInfo_RAM(1) == 0)
        {
          _connectionStatus.m_Value = (byte)enumConnectionStatus.NOTCONNECTED;
          _Status = Status.SKIP;
          return 0;
        }
      }
      else
      {
        return 1;
      }

      // Starts with no read requested; the first command whose parameters request a read is kept,
      // and later requests wait for a following pass.
      SpeconDevice.THDAParams result_params = new SpeconDevice.THDAParams();
      result_params.m_IsMustRead = 0;
      result_params.m_IsMustUpdate = 0;
      result_params.m_ArchType = 0;
      result_params.m_FileNo = 0;
      result_params.m_RecNo = 0;
      for (i = 0; i < 8; ++i)
        for (j = 0; j < _cmd_array_hda[i].GetCount(); ++j)
        {
          ClientCommand cmd = _cmd_array_hda[i].GetAt(j);
          // The step runs under the command's lock, which the timer thread holds while it answers it.
          lock (cmd)
          {
          SpeconDevice.THDAParams cmd_params = GetItemRequiredOperation(cmd);

          if (cmd_params.m_IsMustUpdate != 0)
            UpdateHDAItemClientCmdValue(cmd, cmd_params);

          if (cmd_params.m_IsMustRead != 0)
            if (result_params.m_IsMustRead == 0)
              result_params = cmd_params;
          }
        }

      // A failed record read returns 0 but, unlike a catalog failure, leaves _Status unchanged.
      if (result_params.m_IsMustRead != 0)
        if (ReadArchiveRecordClassicModbus(result_params) < 1)
        {
          return 0;
        }

      return 1;
    }


    /// <summary>
    /// Fills the parameters from the command's time range and saved progress, lets the protocol
    /// object decide what to read or update, then copies the progress back. Sources other than the
    /// five archive sources return with nothing requested and skip the protocol call.
    /// </summary>
    private SpeconDevice.THDAParams GetItemRequiredOperation(ClientCommand cmd)
    {
      byte _IsAdvisingNow = 0;
      SpeconDevice.THDAParams result = new SpeconDevice.THDAParams();
      ItemAttributesSk295 iAttr = (ItemAttributesSk295)cmd._iAttr;

      result.m_IsMustRead = 0;
      result.m_IsMustUpdate = 0;
      result.m_pOPCValues = new ArrayList();

      result.m_StartTime = cmd._startTime;
      result.m_EndTime = cmd._endTime;
      // The source enum value serves as the archive type number, which is also what
      // ReadArchiveRecordClassicModbus logs.
      result.m_ArchType = (UInt16)iAttr._bigSourceName;
      result.m_FileNo = 0;
      result.m_RecNo = 0;
      result.m_iType = iAttr._ItemType;
      result.m_ItemNumber = iAttr._ItemNumber;
      result.m_pKind = iAttr._DriverItem._options.Kind;

      result.m_IsAdvise = (cmd._type == ClientCommand.TType.Advise ? (byte)1 : (byte)0);

      result.m_IsHDAMandatoryFinished = (byte)cmd._IsHDAMandatoryFinished;
      result.m_IsAdvisingNow = (byte)cmd._IsAdvisingNow; //подписка уже действует
      result.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
      result.m_LastHDATime = cmd._LastHDATime;

      switch (iAttr._bigSourceName)
      {
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CURRENT:
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_RECORD:
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD:
        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENT:
          {
            result.m_FileNo = 0;
            break;
          }

        case SpeconDeviceSk295.BIG_SOURCE_NAME.ARCHIVE_NS:
          {
            // Only the multi-file archive uses a file number, taken from the zero-based
            // _ArchNsFileNum set during parsing.
            result.m_FileNo = (UInt16)iAttr._ArchNsFileNum;
            break;
          }

        default:
          {
            result.m_IsMustRead = 0;
            result.m_IsMustUpdate = 0;
            return result;
          }
      }

      // Kept so that a change of the advising flag by the protocol call can be detected below.
      _IsAdvisingNow = result.m_IsAdvisingNow;

      _Sk295.GetItemRequiredOperation(result);

      cmd._IsHDAMandatoryFinished = result.m_IsHDAMandatoryFinished;
      cmd._IsAdvisingNow = result.m_IsAdvisingNow;
      cmd._LastHDAIdxOfRec = result.m_LastHDAIdxOfRec;
      cmd._LastHDATime = result.m_LastHDATime;

      // A changed advising flag bumps _HDACommandChangeCnt, which makes the next WorkLoop pass
      // rebuild the HDA lists.
      if (_IsAdvisingNow != result.m_IsAdvisingNow)
        ++_HDACommandChangeCnt;

      return result;
    }

    /// <summary>
    /// Appends a new value object for each returned value to the command, then empties the
    /// parameter list. The command becomes ready when values arrived, or when none arrived and
    /// _LastUpdateValCnt was -1. For example, n = 3 makes it ready; n = 0 with a previous count of
    /// 5 does not.
    /// </summary>
    private void UpdateHDAItemClientCmdValue(ClientCommand cmd,
                            SpeconDevice.THDAParams hda_params)
    {
      int n = hda_params.m_pOPCValues.Count;
      for (int i = 0; i < hda_params.m_pOPCValues.Count; ++i)
      {
        InSAT.OPC.OpcValue opc_val = (InSAT.OPC.OpcValue)hda_params.m_pOPCValues[i];
        cmd._OPC_HDA_Values.Add(new InSAT.OPC.OpcValue(opc_val.Value, opc_val.Quality, opc_val.Time));
      }
      hda_params.m_pOPCValues.Clear();

      if ((n > 0) || ((n == 0) && (cmd._LastUpdateValCnt == -1)))
        cmd._is_ready=true;

      // Stores this pass's count, which the next call checks against -1.
      cmd._LastUpdateValCnt = n;
    }

    public int ReadArchiveInfo_RAM(Int32 CopyCurrentInfoToPrevInfo)
    {
      AddLogString("Чтение каталога архива...(" + _StrDeviceTypeName + " №" + _NetAddress.ToString() + ")");
      int res = _Sk295.ReadArchiveInfo_RAM(CopyCurrentInfoToPrevInfo);
      // The timestamp is set even when the read fails, so the 30 s rule counts from the last
      // attempt.
      _LastReadArchInfoTime = DateTime.Now;
      return res;
    }

    /// <summary>
    /// Logs the archive type, file and record numbers, then delegates the read with the same
    /// parameter object.
    /// </summary>
    public int ReadArchiveRecordClassicModbus(SpeconDevice.THDAParams hda_params)
    {
     
      AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", 
        hda_params.m_ArchType,hda_params.m_FileNo,hda_params.m_RecNo, 
        _StrDeviceTypeName, _NetAddress) );
      return _Sk295.ReadArchiveRecordClassicModbus(hda_params);
    }

    /// <summary>
    /// Accepts only "Text", giving item type 0 and number 0; any other name throws. The archive
    /// flag is always 1.
    /// </summary>
    public void ParseChangeBdRecord(DriverItem item,
    ItemAttributesSk295 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType,
     SpeconDeviceSk295.BIG_SOURCE_NAME RecType)
    {
      // тип архива
      iAttr._ArchType = archType;
      iAttr._bigSourceName = RecType;

      // 0-mirgnov arch, 1-history arch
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
        throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
    }

    /// <summary>
    /// The text field returns the HDA placeholder with CommFailure quality; any other type gives 0
    /// with Bad quality.
    /// </summary>
    public InSAT.OPC.OpcValue GetOpcValueByItem4ChangeBdRecord(ItemAttributesSk295 iAttr)
    {
      SpeconDeviceSk295.CHANGE_BD_RECORD type = (SpeconDeviceSk295.CHANGE_BD_RECORD)iAttr._ItemType;
      switch (type)
      {
        case SpeconDeviceSk295.CHANGE_BD_RECORD.CH_BD_TEXT:
          {
            return new InSAT.OPC.OpcValue("Use OPC HDA server", InSAT.OPC.OpcQuality.CommFailure, System.DateTime.Now);
          }
      }

      return new InSAT.OPC.OpcValue(0, InSAT.OPC.OpcQuality.Bad, System.DateTime.Now);
    }

    /// <summary>
    /// Same rule as ParseChangeBdRecord: only "Text" is accepted, giving type 0 and number 0.
    /// </summary>
    public void ParseAdminEventRecord(DriverItem item,
    ItemAttributesSk295 iAttr, String kind, SpeconDevice.ARCHIVE_TYPE archType,
     SpeconDeviceSk295.BIG_SOURCE_NAME RecType)
    {
      // тип архива
      iAttr._ArchType = archType;
      iAttr._bigSourceName = RecType;

      // 0-mirgnov arch, 1-history arch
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
        throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
    }

    /// <summary>
    /// The text field returns the HDA placeholder; any other type gives 0 with Bad quality.
    /// </summary>
    public InSAT.OPC.OpcValue GetOpcValueByItem4AdminEventRecord(ItemAttributesSk295 iAttr)
    {
      SpeconDeviceSk295.ADMIN_RECORD type = (SpeconDeviceSk295.ADMIN_RECORD)iAttr._ItemType;
      switch (type)
      {
        case SpeconDeviceSk295.ADMIN_RECORD.ADMIN_TEXT:
          {
            return new InSAT.OPC.OpcValue("Use OPC HDA server", InSAT.OPC.OpcQuality.CommFailure, System.DateTime.Now);
          }
      }

      return new InSAT.OPC.OpcValue(0, InSAT.OPC.OpcQuality.Bad, System.DateTime.Now);
    }

    /// <summary>
    /// Rebuilds the per-source HDA command lists from the archive buckets and recounts three
    /// totals. _hda_cmd_cnt counts all pending archive commands. The immediate count covers
    /// commands whose mandatory part is unfinished or that are advising now. _HDACommandsInUse
    /// counts those with an unfinished mandatory part.
    /// </summary>
    public void SortHDAItems()
    {
      int i = 0;
      int j = 0;
      int k = 0;

      UInt64 need_update_hda_cmd_cnt = 0;

      _need_read_hda_cmd_immediatelly_cnt = 0;
      _hda_cmd_cnt = 0;

      for (i = 0; i < 8; ++i)
      {
        _cmd_array_hda[i].Clear();
        for (j = 0; j < _ItemAttributesSK295Command_Archive[i]._AttributesArray.GetCount(); ++j)
        {
          ItemAttributesSk295 iAttr = _ItemAttributesSK295Command_Archive[i]._AttributesArray.GetAt(j);

          lock (iAttr._DriverItem._clienCmd)
          {
            for (k = 0; k < iAttr._DriverItem._clienCmd.GetCount(); k++)
            {
              ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(k);
              if (!cmd._is_ready)
              {
                switch (cmd._type)
                {
                  case ClientCommand.TType.DirectWrite:
                  case ClientCommand.TType.DirectRead:
                    {
                      break;
                    }

                  case ClientCommand.TType.Advise:
                  case ClientCommand.TType.HistoryRead:
                    {
                      // For example, a command with mandatory part finished and advising now
                      // counts as immediate but not as in use.
                      if (cmd._IsHDAMandatoryFinished == 0 || (cmd._IsAdvisingNow == 1))
                        ++_need_read_hda_cmd_immediatelly_cnt;

                      if (cmd._IsHDAMandatoryFinished == 0)
                        ++need_update_hda_cmd_cnt;

                      _cmd_array_hda[i].Add(cmd);
                      ++_hda_cmd_cnt;
                      break;
                    }


                  default:
                    // Any command type other than the four handled throws.
                    throw new UserException("Generation8_Sk295_Device: SortHDAItems (1): " + _options.Kind, _device._Services);
                }
              }
            }
          }
        }
      }

      _HDACommandsInUse = need_update_hda_cmd_cnt;
    }

    /// <summary>
    /// Returns 0 while any archive command counted at the last SortHDAItems still has its mandatory
    /// part unfinished.
    /// </summary>
    public override int CheckReady4Disconnect()
    {
      if (_HDACommandsInUse != 0)
        return 0;

      return 1;
    }

    /// <summary>
    /// Removes only the first attribute bound to the element, searching the current list first.
    /// Setting i to -1 marks it as found, so the archive list is then skipped. The bucket arrays
    /// are not touched here.
    /// </summary>
    public override void RemoveChildByDevice(IDriverElement element)
    {
      int i = 0;
      for (i = 0; i < _attributesArrayAll_Current.GetCount(); ++i)
      {
        ItemAttributesSk295 iAttr = _attributesArrayAll_Current.GetAt(i);
        if (iAttr._DriverItem == element)
        {
          _attributesArrayAll_Current.Remove(iAttr);
          i = -1;
          break;
        }
      }

      if (i >= 0)
      {
        for (i = 0; i < _attributesArrayAll_Archive.GetCount(); ++i)
        {
          ItemAttributesSk295 iAttr = _attributesArrayAll_Archive.GetAt(i);
          if (iAttr._DriverItem == element)
          {
            _attributesArrayAll_Archive.Remove(iAttr);
            i = -1;
            break;
          }
        }
      }
    }

  }//Generation8_Sk295_Device
}//Torleria.OPC.Generation8.Specon.Sk295
