/*
 * Wraps the periphery module: it builds the exchange parameters, forwards reads and writes of each
 * data group with a log line, and holds the polling machinery. SortItemAttributesByCommand buckets
 * registered records by group and takes the smallest nonzero Interval as the group period.
 * ReadSubscribeValues re-reads a group when that period has elapsed. ExecuteClientCommand gathers
 * pending client reads and writes per group, stages writes with PrepareAndControlWriteItem and
 * sends them with WriteDataGroupByType. It then re-reads the group with ReReadDataGroupByType and
 * copies structures with CopyStructsByType. Read wrappers return the periphery module's integer
 * result, and callers treat 0 as failure.
 */
using System;

using Torleria.OPC.Generation8.Common;
using InSAT.OPC;
using InSAT.MasterOpc.Common;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8.IM
{
    /// <summary>
    /// Обертка методов класса PeripheryModule
    /// </summary>
    partial class Generation8_IM_Device
    {
        /*=================================================================================================================================================*/
        public virtual void InitPeripheryModule()
        {
            //Словарь обмена
            _io = new Globals.CModbusManager.TIOParameters();
            // The parameter block shares the device's receive and transmit buffers, lengths and
            // connection status with the periphery module. It sends through the TransmitBuffer
            // delegate set below.
            _io.m_RxBinBuf = _inBuffer;
            _io.m_RxBinLen = _nBytesRead;
            _io.m_TxBinBuf = _outBuffer;
            _io.m_TxBinLen = _poketLength;
            _io.m_IsConnected = _connectionStatus;
            _io.m_NetNum = (byte)_NetAddress;

            // The protocol starts as RTU here, but GetConnect overwrites m_ProtocolType with
            // _ProtocolType, and the address with _NetAddress, before each connection attempt.
            _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
            _io.m_ModbusType        = _ModbusType;
            _io.m_pService = _Services;
            _io.m_pSendQueryTo = new Globals.CModbusManager.SendQueryTo(TransmitBuffer);
            // The module is built only after _io is complete, because it receives the block in its
            // constructor.
            _PeripheryModule = new PeripheryModule.CPeripheryModule(_io);
    
        }
        /*=================================================================================================================================================*/
        public virtual int ReadVersionInfo()
        {
            AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // GetConnect runs this first, and ReReadDataGroupByType runs it for the DEVICE_INFO
            // group.
            return _PeripheryModule.ReadVersionInfo();
        }
        /*=================================================================================================================================================*/
        public virtual int ReadPhysMeans_IM_RAM()
        {
            AddLogString(string.Format("Чтение конфигурации аналоговых каналов...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // Used by GetConnect and by ReReadDataGroupByType for ANALOG_PART_TUNES. Afterwards
            // GetConnect copies the result with CopyModbusMeasModule.
            return _PeripheryModule.ReadPhysMeans_IM_RAM();
        }
        /*=================================================================================================================================================*/
        public virtual int ReadDeviceStatus_IM()
        {
            AddLogString(string.Format("Чтение регистра состояния модуля...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadDeviceStatus_IM();
        }
        /*=================================================================================================================================================*/
        public virtual int ReadWatchDogCtrl_IM()
        {
            AddLogString(string.Format("Чтение регистра состояния модуля...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadWatchDogCtrl_IM();
        }
        /*=================================================================================================================================================*/
        public virtual int ReadLogicConfig_IM()
        {
            AddLogString(string.Format("Чтение конфигурации вторичных величин...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadLogicConfig_IM();
        }
        /*=================================================================================================================================================*/
        public virtual int ReadSecondVals_IM(int enable_update)
        {
            // enable_update is passed through unchanged. ReReadDataGroupByType passes 0 for
            // subscription polls and 1 for client reads.
            AddLogString(string.Format("Чтение вторичных величин...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadSecondVals_IM(enable_update);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4AnalogPartTunes(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4AnalogPartTunes(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4DeviceInfo(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4AnalogPartTechValues(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4AnalogPartTechValues(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public void SortItemAttributesByCommand(ItemAttributesIMArray arrayAll, ItemAttributesCommand[] ItemAttributesCommand)
        {
            int j;
            int iMax;
            // Every bucket is emptied first so that each pass reflects only records currently in
            // arrayAll.
            for (j = 0, iMax = ItemAttributesCommand.Length; j < iMax; j++)
            {
                ItemAttributesCommand[j].Clear();
            }

            for (j = 0, iMax = arrayAll.GetCount(); j < iMax; j++)
            {
                ItemAttributesIM iAttr = arrayAll.GetAt(j);

                // Records whose group is the SIZE sentinel are skipped and never polled.
                if (iAttr._bigSourceName != PeripheryModule.BIG_SOURCE_NAME.SIZE)
                {
                    // The group's integer value is the bucket index. The bucket collects every
                    // record of the group, subscribed or not, so client commands on unsubscribed
                    // items are still found.
                    ItemAttributesCommand[(int)iAttr._bigSourceName]._AttributesArray.Add(iAttr);
                    // A zero period means not subscribed. The bucket keeps the smallest nonzero
                    // period. For example, periods of 0, 5 s and 2 s give a bucket interval of 2
                    // s, while all-zero periods leave the interval at zero and ReadSubscribeValues
                    // skips that group.
                    if (iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                    {
                        if (ItemAttributesCommand[(int)iAttr._bigSourceName]._MinInterval == TimeSpan.Zero ||
                            iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesCommand[(int)iAttr._bigSourceName]._MinInterval)
                        {
                            ItemAttributesCommand[(int)iAttr._bigSourceName]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
                        }
                    }
                }
            }
        }
        /*=================================================================================================================================================*/
        public virtual int ReadTechValues()
        {
            AddLogString(string.Format("Чтение технолог. параметров...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // Serves the ANALOG_PART_TECH_VALUES group for both subscription and client reads.
            return _PeripheryModule.ReadTechParams_IM();
        }

        //IM_Device/AllVariables/AnalogPart/FirstValues/2/ValueI
        /*=================================================================================================================================================*/
        public void ParseAnalogPartFirstValues(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_FIRST_VALUES;

            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;
 

            // The remainder is "<number>.<field>". For example "2.ValueI" gives item number 1 and
            // type 0. A missing dot throws UserException, and a non-numeric number throws
            // FormatException.
            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);
            
            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            // Five known fields map to 0..4, and anything else maps to 5.
            switch (IntervalStr)
            {
                case "ValueI": iAttr._ItemType = 0; break;
                case "ValueF": iAttr._ItemType = 1; break;
                case "ValueFmoment": iAttr._ItemType = 2; break;
                case "ValueFvirt": iAttr._ItemType = 3; break;
                case "ValueN": iAttr._ItemType = 4; break;
                default: iAttr._ItemType = 5; break;
            }
        }
        /*=================================================================================================================================================*/
        public virtual int ReadFirstValues()
        {
            AddLogString(string.Format("Чтение первичных величин...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // Serves the ANALOG_PART_FIRST_VALUES group when ReReadDataGroupByType selects it.
            return _PeripheryModule.ReadFirstVals_IM();
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4AnalogPartFirstValues(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4AnalogPartFirstValues(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4AnalogPartSecondValues(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4AnalogPartSecondValues(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4DeviceStatus(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4DeviceStatus(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4WatchDog(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4WatchDog(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        //IM_Device/AllVariables/CommPort/NetAddress
        /*=================================================================================================================================================*/
        public void ParseCommPort(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.COMM_PORT;

            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            iAttr._ItemNumber = 0;      //На языке PeripheryModule "Настройки СОМ-порта" ввиду отсутствия нумеркции - ItemNumber=0;
            // Four port settings map to 0..3, and any other name maps to 4. No item here is marked
            // writable, so Write refuses all of them even though the group has a write routine.
            switch (kind)
            {
                case "NetAddress":
                    iAttr._ItemType = 0;
                    break;
                case "BaudRate":
                    iAttr._ItemType = 1;
                    break;
                case "RxTimeout":
                    iAttr._ItemType = 2;
                    break;
                case "ProtocolType":
                    iAttr._ItemType = 3;
                    break;
                default:
                    iAttr._ItemType = 4;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4CommPort(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4CommPort(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public virtual int ReadSerialTune_IM()
        {
            AddLogString(string.Format("Чтение настроек СОМ-порта модуля...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // Runs second in GetConnect, and again whenever ReReadDataGroupByType is asked for
            // COMM_PORT.
            return _PeripheryModule.ReadSerialTune_IM();
        }
        /*=================================================================================================================================================*/
        public int ReReadDataGroupByType(PeripheryModule.BIG_SOURCE_NAME type, bool isSubscribe)
        {
            // Maps a group to its read routine. ret starts at 1, so an unknown group is only
            // logged and still reported as success. isSubscribe matters only for secondary values.
            int ret = 1;
            switch (type)
            {
                //IM_Device/AllVariables/DeviceInfo			
                case PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO:
                    ret = ReadVersionInfo();                    //информация об устройстве
                    break;
                //IM_Device/AllVariables/CommPort
                case PeripheryModule.BIG_SOURCE_NAME.COMM_PORT:
                    ret = ReadSerialTune_IM();              //регистр состояния СОМ-порта
                    break;
                //IM_Device/AllVariables/WatchDog
                case PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS:
                    ret = ReadDeviceStatus_IM();              //регистр состояния модуля
                    break;
                case PeripheryModule.BIG_SOURCE_NAME.WATCH_DOG:
                    ret = ReadWatchDogCtrl_IM();              //регистр состояния модуля
                    break;
                //IM_Device/AllVariables/Identification
                case PeripheryModule.BIG_SOURCE_NAME.IDENTIFICATION:
                    ret = ReadIdentification_IM();          //идентификация
                    break;
                //IM_Device/AllVariables/AnalogPart/TunePhysMeans
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TUNES:
                    ret = ReadPhysMeans_IM_RAM();           //конфигурация аналовых
                    break;
                //IM_Device/AllVariables/TechValues
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TECH_VALUES:
                    ret = ReadTechValues();                 //технологические параметры
                    break;
                //IM_Device/AllVariables/AnalogPart/FirstValues
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_FIRST_VALUES:
                    ret = ReadFirstValues();                //первичные величины
                    break;
                //IM_Device/AllVariables/AnalogPart/NsState/...
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_NS:
                    ret = ReadNs_IM();  
                    break;
                //IM_Device/AllVariables/DiscretePart/Tunes
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_TUNES:
                    ret = ReadConfig_IM_Extention();        //конфигурация конечных команд
                    break;
                //IM_Device/AllVariables/DiscretePart/TimeOuts
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_TIMEOUTS:
                    ret = ReadTimeouts_IM_Extention();      //множители тайм-аутов
                    break;
                //IM_Device/AllVariables/DiscretePart/Values/Inputs
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT://состояние конечных команд
                    ret = ReadReadInfo_IM_Extention();      
                    break;
                //IM_Device/AllVariables/DiscretePart/Values/Outputs
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT://управление конечными командами
                    ret = ReadWriteInfo_IM_Extention();     
                    break;
                //IM_Device/AllVariables/DiscretePart/Values/Shim
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_SHIM://значения ШИМ конечных команд
                    ret = ReadShim_IM_Extention();
                    break;
                //IM_Device/AllVariables/AnalogPart/SecondValues
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_SECOND_VALUES://вторичные величины
                    // Subscription reads pass 0 and client reads pass 1 as the update flag.
                    ret = ReadSecondVals_IM(isSubscribe ? 0 : 1);
                    break;
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для чтения!");
                    break;
            }

            // A result of -1 is turned into 1, so callers see failure only when the routine
            // returns 0.
            if (ret == -1) ret = 1;
            return ret;
        }
        /*=================================================================================================================================================*/
        //Если секция пришла в ответ на подписку, то надо время обновления перепланировать на момент обновления секции
        public int ReadSubscribeValues()
        {
            int i;
            if (_Status != Status.WORK)
                return 1;

            // Only buckets with both a nonzero period and at least one record are polled. The
            // elapsed time is measured from the bucket's _LastTime.
            for (i = 0; i < _ItemAttributesCommand.Length; i++)
            {
                if (_ItemAttributesCommand[i]._MinInterval != TimeSpan.Zero && _ItemAttributesCommand[i]._AttributesArray.GetCount() > 0)
                {//подписка
                    TimeSpan period = DateTime.Now - _ItemAttributesCommand[i]._LastTime;

                    // For example, with a 2 s period a bucket read 1.5 s ago waits, while one read
                    // 2.3 s ago is re-read now and gets a new _LastTime on success.
                    if (period >= _ItemAttributesCommand[i]._MinInterval)
                    {
                        int iRet = 1;
                        // Groups not listed in this switch, such as DEVICE_INFO, ANALOG_PART_TUNES
                        // and DISCRETE_PART_TIMEOUTS, keep iRet at 1. Their _LastTime advances
                        // without any read.
                        switch ((PeripheryModule.BIG_SOURCE_NAME)i)
                        {
                            //IM_Device/AllVariables/CommPort
                            case PeripheryModule.BIG_SOURCE_NAME.COMM_PORT:
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);
                                break; 
   

                            //IM_Device/AllVariables/WatchDog
                            case PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS:
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);              //регистр состояния модуля
                                break;
                            case PeripheryModule.BIG_SOURCE_NAME.WATCH_DOG:
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);              //регистр состояния модуля
                                break;
                            //IM_Device/AllVariables/Identification
                            case PeripheryModule.BIG_SOURCE_NAME.IDENTIFICATION:
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);
                                break;
                            //IM_Device/AllVariables/TechValues
                            case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TECH_VALUES:
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);                //технологические параметры
                                break;
                            //IM_Device/AllVariables/AnalogPart/FirstValues
                            case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_FIRST_VALUES:
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);                //первичные величины
                                break;
                            //IM_Device/AllVariables/AnalogPart/NsState/...
                            case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_NS:
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);
                                break;

                            //IM_Device/AllVariables/AnalogPart/SecondValues
                            case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_SECOND_VALUES://вторичные величины
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);
                                break;
                            //IM_Device/AllVariables/DiscretePart/Values/Inputs
                            case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT://состояние конечных команд
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);      
                                break;
                            //IM_Device/AllVariables/DiscretePart/Values/Shim
                            case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_SHIM://значения ШИМ конечных команд
                                iRet = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, true);
                                break;
                        }
                        // A read that returns 0 sets connection status 0 and Status.SKIP and ends
                        // the pass. Later buckets are not polled, and WorkLoop does nothing more
                        // until the status is WORK again.
                        if (iRet != 0)
                        {
                            _ItemAttributesCommand[i]._LastTime = DateTime.Now;
                        }
                        else
                        {//Ошибка чтения => выход из цикла связи
                            _connectionStatus.m_Value = 0;
                            _Status = Status.SKIP;
                            return 1;
                        }
                    }
                }
            }
            return 1;
        }

        /*=================================================================================================================================================*/
        // Выполнение команд клиента на чтение и запись по группам
        public int ExecuteClientCommand()
        {
            int ret = 1;
            int i;
            int j;
            int nMaxCommand;

            if (_Status != Status.WORK)
                return 1;

            // Each bucket is handled independently, and the bucket index is cast back to the group
            // for every write and read call.
            for (i = 0; i < _ItemAttributesCommand.Length; i++)
            {
                ClientCommandArray clientCmdRead = new ClientCommandArray();
                ClientCommandArray clientCmdWrite = new ClientCommandArray();
                ItemAttributesIMArray itemAttrArr = new ItemAttributesIMArray();
                //Сбор невыполненных команд клиента
                for (j = 0; j < _ItemAttributesCommand[i]._AttributesArray.GetCount(); j++)
                {
                    ItemAttributesIM iAttr = _ItemAttributesCommand[i]._AttributesArray.GetAt(j);
                    // Each item's command list is locked only while it is scanned. Commands
                    // already marked ready are ignored.
                    lock (iAttr._DriverItem._clienCmd)
                    {
                       for (nMaxCommand = 0; nMaxCommand < iAttr._DriverItem._clienCmd.GetCount(); nMaxCommand++)
                        {
                            ClientCommand oneCommand = iAttr._DriverItem._clienCmd.GetAt(nMaxCommand);
                            if (oneCommand._is_ready == false)
                            {
                                switch (oneCommand._type)
                                {
                                    case ClientCommand.TType.DirectWrite:
                                        // Write commands and their records are appended together,
                                        // so index j refers to matching entries in clientCmdWrite
                                        // and itemAttrArr.
                                        clientCmdWrite.Add(oneCommand);
                                        itemAttrArr.Add(iAttr);
                                        break;
                                    case ClientCommand.TType.DirectRead:
                                        clientCmdRead.Add(oneCommand);
                                        break;
                                    default:
                                        // Only direct reads and direct writes are accepted; any
                                        // other command type aborts the pass with an exception.
                                        throw new UserException(string.Format("DriverItem_Common: ControlClientCommand (1): {0}", _options.Kind), _device._Services);
                                }
                            }
                        }
                    }
                }
                
                // Выполняется блок записи данных
                if (clientCmdWrite.GetCount() != 0)
                {
                    int count = 0;
                    for (j = 0; j < clientCmdWrite.GetCount(); j++)
                    {
                        ClientCommand oneCommand = clientCmdWrite.GetAt(j);
                        int code_prepare_write_item;
                        // Each write value is staged separately. The whole group is then sent
                        // once, so several writes to one group share one device transaction.
                        code_prepare_write_item = PrepareAndControlWriteItem(itemAttrArr.GetAt(j), oneCommand._writing_value);
                        switch (code_prepare_write_item)
                        {//Ошибка выполнения записи
                            case -1: //в функции проверки enough_count, enough_rights
                                clientCmdWrite.GetAt(j)._result_code = 0;
                                clientCmdWrite.GetAt(j)._is_ready = true;
                                break;
                            case 0: //в функции проверки can_write (PrepareAndControlWriteItem)
                                clientCmdWrite.GetAt(j)._result_code = (int)OPCError.E_FAIL;
                                clientCmdWrite.GetAt(j)._is_ready = true;
                                break;
                            case 1: //запись
                                count++;
                                break;
                        }
                    }
                    // If nothing was staged, nothing is sent; the commands that were refused are
                    // already marked ready.
                    if (count > 0)
                    {
                        int code_write_ret;
                        int code_reread_ret;
                        int code_return = 0;
                        //Если запись выполнена -> перечитывание группы и обновление структур
                        code_write_ret = 1;
                        // The assignment above is overwritten here. WriteDataGroupByType returns 0
                        // for groups without a write routine, so such commands end with E_FAIL.
                        code_write_ret = WriteDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i);
                        code_reread_ret = code_write_ret;
                        // The group is re-read and structures are copied only after a successful
                        // write. If the write fails, the re-read is skipped and the write result
                        // stands in for it.
                        if (code_write_ret > 0)
                        {
                            code_reread_ret = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, false);
                            CopyStructsByType((PeripheryModule.BIG_SOURCE_NAME)i);
                        }
                        // The result depends on the re-read. For example, write 1 then re-read 0
                        // gives E_FAIL, while write 1 then re-read 1 gives 0.
                        code_return = code_reread_ret > 0 ? 0 : (int)OPCError.E_FAIL;
                        //Установка результата выполнения записи всей временной группы команды (группы, полученной в процессе job заданий записи) равной результату чтения

                        for (j = 0; j < clientCmdWrite.GetCount(); j++)
                        {
                            ClientCommand oneCommand = clientCmdWrite.GetAt(j);
                            if (oneCommand._is_ready == false)
                            {
                                // Only commands still pending get the group result. Those already
                                // rejected during staging keep their own codes.
                                clientCmdWrite.GetAt(j)._result_code = code_return;
                                clientCmdWrite.GetAt(j)._is_ready = true;
                            }
                        }
                    }
                }
                // Выполняется блок чтения данных
                if (clientCmdRead.GetCount() != 0)
                {
                    int tmpi3;
                    int code_reread; 
                    int code_return;
                    code_return = 0;
                    code_reread = 1;
                    // One re-read serves every pending read command in the group, and each command
                    // receives the same result.
                    code_reread = ReReadDataGroupByType((PeripheryModule.BIG_SOURCE_NAME)i, false);
                    code_return = code_reread > 0 ? 0 : (int)OPCError.E_FAIL;

                    for (tmpi3 = 0; tmpi3 < clientCmdRead.GetCount(); tmpi3++)
                    {
					    clientCmdRead.GetAt(tmpi3)._result_code = code_return;
                        clientCmdRead.GetAt(tmpi3)._is_ready = true;
                    }
                }
            }
            return ret;
        }

        /*=================================================================================================================================================*/
        public int PrepareAndControlWriteItem(ItemAttributesIM iAttr, object write_value)
        {
           // The group, type, number and kind identify the field for the periphery module, which
           // checks and stages the value and returns -1, 0 or 1.
           return _PeripheryModule.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public int WriteDataGroupByType(PeripheryModule.BIG_SOURCE_NAME type)
        {
            // ret starts at 0, so read-only groups and unknown groups return 0.
            // ExecuteClientCommand treats that as a failed write.
            int ret = 0;
            switch (type)
            {
                //IM_Device/AllVariables/CommPort
                case PeripheryModule.BIG_SOURCE_NAME.COMM_PORT:
                    ret = WriteSerialTune_IM();              //конфигурация СОМ-порта
                    break;
                case PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS:
                    ret = WriteModbusCommandStartup_IM();              //запись служебной команды
                    break;
                case PeripheryModule.BIG_SOURCE_NAME.WATCH_DOG:
                    ret = WriteWatchdogTout_IM();              //запись тайм-аута перезапуска
                    break;
                //IM_Device/AllVariables/Identification
                case PeripheryModule.BIG_SOURCE_NAME.IDENTIFICATION:
                    ret = WriteIdentification_IM();          //идентификация
                    break;
                //IM_Device/AllVariables/DiscretePart/TimeOuts
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_TIMEOUTS:
                    ret = WriteTimeouts_IM_Extention();      //множители тайм-аутов
                    break;
                //IM_Device/AllVariables/DiscretePart/Values/Outputs
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT://управление конечными командами
                    ret = WriteControl_IM_Extention();      
                    break;
                //IM_Device/AllVariables/DiscretePart/Values/Shim
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_SHIM://значения ШИМ конечных команд
                    ret = WriteShim_IM_Extention();
                    break;
                //IM_Device/AllVariables/DeviceInfo			
                case PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO:
                    break;                    //регистры
                //IM_Device/AllVariables/AnalogPart/TunePhysMeans
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TUNES:
                    break;                 //конфигурация аналовых
                //IM_Device/AllVariables/TechValues
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TECH_VALUES:
                    break;                 //технологические параметры
                //IM_Device/AllVariables/AnalogPart/FirstValues
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_FIRST_VALUES:
                    break;                //первичные величины
                //IM_Device/AllVariables/AnalogPart/SecondValues
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_SECOND_VALUES:
                    break;
                
                default:
                    _Services.Logger.AddMessage("Недопустимый тип группы для записи!");
                    break;
            }
            return ret;
        }
        /*=================================================================================================================================================*/
        public virtual int WriteSerialTune_IM()
        {
            AddLogString(string.Format("Запись настроек СОМ-порта модуля...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // WriteDataGroupByType calls this for the COMM_PORT group. ExecuteClientCommand then
            // re-reads the port settings.
            return _PeripheryModule.WriteSerialTune_IM();
        }
    }
}
