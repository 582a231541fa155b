/*
 * Implements the device-level driver contract for a periphery module polled over Modbus: creating
 * child items and groups, turning each item's kind into an attribute record, connecting, the work
 * loop, and the read/write queues. GetConnect reads every data group once in a fixed order and
 * only then switches the device to WORK. WorkLoop then rebuilds per-group buckets from
 * _attributesArrayAll, runs pending client commands and finally polls subscribed groups. Items
 * enter through SetItemAttributese, which calls ParseItemAttributes to register them in
 * _attributesArrayAll. GetOpcValueByItem serves values by dispatching on the group stored in each
 * record.
 */
using System;
using System.Threading;

using Torleria.OPC.Generation8.Common;
using InSAT.OPC;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.IM
{
    /*=================================================================================================================================================*/
    //Интерфейсные и DLL методы класса Generation8_IM_Device
    /*=================================================================================================================================================*/
    internal partial class Generation8_IM_Device : Generation8CommonDevice
    {
        /// <summary>
        /// Holds the decoded device data and the Modbus exchange logic. InitPeripheryModule creates
        /// it from _io, and every read, write and value getter in this class goes through it.
        /// </summary>
        public PeripheryModule.CPeripheryModule _PeripheryModule;
        /// <summary>
        /// Exchange parameters shared with _PeripheryModule. GetConnect refreshes the address,
        /// protocol and Modbus type before each connection attempt.
        /// </summary>
        public Globals.CModbusManager.TIOParameters _io;
        private DateTime _RegTime = DateTime.Now;
        /// <summary>
        /// Starts unsignaled. GetConnect sets it once every initial read succeeds, and Clear resets
        /// it.
        /// </summary>
        public ManualResetEvent _deviceConnected = new ManualResetEvent(false);
        /// <summary>
        /// Holds the zero tick value until the first successful connection, then the moment the
        /// device last entered WORK.
        /// </summary>
        private DateTime _ConnectedTime = new DateTime(0L);
        /// <summary>
        /// Holds every registered attribute record, including connection-channel items.
        /// ParseItemAttributes appends to it, RemoveChildByDevice removes from it, and WorkLoop
        /// locks it while sorting records into buckets.
        /// </summary>
        public ItemAttributesIMArray _attributesArrayAll = new ItemAttributesIMArray();
        /// <summary>
        /// Read appends to this queue while holding this list's lock.
        /// </summary>
        public ItemAttributesIMArray _attributesArrayDirectRead = new ItemAttributesIMArray();
        /// <summary>
        /// Write stores the value on the record and appends the record here under this list's lock.
        /// </summary>
        public ItemAttributesIMArray _attributesArrayWrite = new ItemAttributesIMArray();
        /// <summary>
        /// One bucket per data group, indexed by the integer value of BIG_SOURCE_NAME.
        /// SortItemAttributesByCommand writes at that index, and ReadSubscribeValues and
        /// ExecuteClientCommand cast the index back to a group. Every group value below SIZE must
        /// therefore be less than 15.
        /// </summary>
        public ItemAttributesCommand[] _ItemAttributesCommand = new ItemAttributesCommand[15];
        private static DateTime _CheckTime = DateTime.Now;

        public delegate int PtrSendQueryTo();

        /*=================================================================================================================================================*/
        public Generation8_IM_Device(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            // This name appears in every log line written by the wrappers.
            _StrDeviceTypeName = "Периферийный модуль";
            // InitPeripheryModule is virtual, so a derived override runs before any derived
            // constructor body. It reads buffers and settings that the base constructor has
            // already set.
            InitPeripheryModule();
            // Fills every bucket up front, so Clear and Add in SortItemAttributesByCommand never
            // meet a null entry.
            for (int i = 0; i < _ItemAttributesCommand.Length; i++)
            {
                _ItemAttributesCommand[i] = new ItemAttributesCommand();
            }
        }
        /*=================================================================================================================================================*/
        ~Generation8_IM_Device()
        {
        }
        /*=================================================================================================================================================*/
        /// Создание COPC объекта для чтения/записи данных
        public override IDriverElement  CreateVariableItem(IElementOptions options, IItemCallback callback)
        {
            IDriverElement ret = null;
            // GetKindOfItem sorts the options into ITEM, GROUP or UNKNOWN. Only ITEM and GROUP
            // create an element.
            KindOfItem kind = GetKindOfItem(options);
            switch (kind)
            {
                case KindOfItem.UNKNOWN:
                    throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", options.Kind), _Services);
                case KindOfItem.ITEM:
                    // An item of kind "IM_Device" is refused here because the device item may
                    // exist only at the top level.
                    if (options.Kind == "IM_Device")
                    {
                        throw new UserException(string.Format("Несоответствие категорий! Недопустимо создание переменной " +
                                        "'Устройство' не на верхнем уровне!"), _Services);
                    }
                    else
                    {
                        // Every other item becomes a DriverItem_Common. Its attribute record is
                        // built later through SetItemAttributese.
                        ret = new DriverItem_Common(options, _driver, callback, _device, _Services);
                    }
                    break;
                case KindOfItem.GROUP:
                    ret = new Group(options, _driver, callback, _device, _Services);
                    break;
                default:
                    throw new UserException(string.Format("Неизвестное kind=={0}", options.Kind), _Services);
            }
            return ret;
        }
        /*=================================================================================================================================================*/
        /// Установка атрибутов переменной item. OnCreate() уже вызван
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            // Only ITEM kinds get attributes. A null item, a group or an unknown kind throws
            // instead of returning null.
            if (item == null) throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);

            KindOfItem kind = GetKindOfItem(item._options);
            if (kind == KindOfItem.UNKNOWN)
                throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);

            if (kind == KindOfItem.GROUP)
                throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);

            if (kind == KindOfItem.ITEM)
            {
                return ParseItemAttributes(item);
            }
            else
                throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services);
        }
        /*=================================================================================================================================================*/
        /// Установка связи с прибором. DriverDevice._Status = WORK
        public override int GetConnect()
        {
            // The network address is narrowed to a byte. In the default unchecked context values
            // above 255 keep only the low 8 bits, so 257 would become 1.
            _io.m_NetNum = ( byte)_NetAddress;
            _io.m_ProtocolType = _ProtocolType;
            _io.m_ModbusType = _ModbusType;

            AddLogString(string.Format("Попытка связи с прибором...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));

			{
				// Clears the periphery model so data from a previous session is not served while
				// the fresh reads run.
				_PeripheryModule.Clear();

                // Чтение информации об устройстве
			    if (ReadVersionInfo() == 0)       
			    {
				    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение настроек СОМ-порта модуля
                if (ReadSerialTune_IM() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
				// Чтение конфигурации аналоговых каналов
			    if (ReadPhysMeans_IM_RAM() == 0)	
			    {
				    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
				}
                // Чтение регистра состояния модуля
                if (ReadDeviceStatus_IM() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение регистра состояния модуля
                if (ReadWatchDogCtrl_IM() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение идентификации
                if (ReadIdentification_IM() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение конфигурации дискретной части
                if (ReadConfig_IM_Extention() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение множителей тайм-аутов дискретной части
                if (ReadTimeouts_IM_Extention() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение состояния дискретной части
                if (ReadReadInfo_IM_Extention() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение структуры управления дискретной частью
                if (ReadWriteInfo_IM_Extention() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Чтение токов на ШИМ
                if (ReadShim_IM_Extention() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }

                // Чтение конфигурации вторичных величин
                if (ReadLogicConfig_IM() == 0)
                {
                    _connectionStatus.m_Value = 0;
                    _Status = Status.SKIP;
                    return 0;
                }
                // Для уменьшения времени опроса:Копирование структурной карты настроек измерительных  модулей на экземпляр eepromImage
                //  из ram_modbusPhysMeans
                _PeripheryModule.CopyModbusMeasModule();

                // Reached only when all eleven reads have succeeded. WorkLoop, ReadSubscribeValues
                // and ExecuteClientCommand all do nothing until _Status is WORK.
                _connectionStatus.m_Value = 1;
                _Status = Status.WORK;
                _deviceConnected.Set();
                _ConnectedTime = DateTime.Now;
                AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
                return 1;
            }
        }
        /*=================================================================================================================================================*/
        ///Цикл идет если прибор доступен. DriverDevice._Status = WORK
        public override int WorkLoop()
        {
            int ret = 1;
            // Outside WORK the loop reports 1 without touching the device, so GetConnect must
            // succeed first.
            if (_Status != Status.WORK)
                return ret;

			{
                // Buckets are rebuilt on every pass, so items added or removed since the last pass
                // take effect immediately. The lock guards only this list; Read and Write lock
                // their own queues.
                lock (_attributesArrayAll)
                {
                    SortItemAttributesByCommand(_attributesArrayAll, _ItemAttributesCommand);
                }
				// Выполнение поступивших команд
                ExecuteClientCommand();

                // 18.05.16: Перенесено выполнение подписки ниже, чтобы выполнялись команды типа "записать"
				// Выполнение подписки
                ReadSubscribeValues();
			}
            return ret;
        }
        /*=================================================================================================================================================*/
        /// Разбор атрибутов итемов: событие инициализации переменных OnAdviceStart()
        public ItemAttributesIM ParseItemAttributes(DriverItem item)
        {
            string kind = item._options.Kind;
            ItemAttributesIM iAttr = new ItemAttributesIM(item);
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero; //сброс интервала опроса переменных устройства

            // Переменные канала связи не относятся к узлу 'Все переменные'.
            // Для переменной 'Канал связи' сетевой адрес устройства _NetAddress
            // берется из ее свойства NetAddress
            bool isConnectionItem = true;
            // Connection-channel items are recognised by exact kind. They get no group parse but
            // are still added to _attributesArrayAll, which is where CheckBeforeModemConnect looks
            // for the three modem kinds.
            switch (kind)
            {
                case "ModemConnected":
                case "Ready4Disconnect":
                case "CanDisconnect":
                    break;
                case "Connection":
                    // For a "Connection" item the NetAddress property, which must hold a boxed
                    // int, overrides _NetAddress. GetConnect uses this value for later
                    // connections.
                    IProperty p = item._options.Properties.Find("NetAddress");
                    if (p == null)
                        new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной " +
                                "'Канал связи'!"), _Services);
                    else
                        _NetAddress = (int)p.Value;
                    break;
                default:
                    isConnectionItem = false;
                    break;
            }

            if (!isConnectionItem)
            {
                //Локализуем эквивалентность ОРС переменной и _ItemAttributePeriPheryModul
                if (kind.StartsWith("DriverItem___"))
                {
                    kind = kind.Replace("DriverItem___", "");
                }
                else if (kind.StartsWith("Group___"))
                {
                    kind = kind.Replace("Group___", "");
                }
                else 
                {
                    throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);
                }

                // The prefixes are tested in order and the first match wins. Every branch passes
                // ARCHIVE_TYPE.CURRENT, so Read accepts all of these items.
                if (kind.StartsWith("AllVariables.DeviceInfo."))
                {
                    kind = kind.Replace("AllVariables.DeviceInfo.", "");
                    ParseDeviceInfo(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.WatchDog."))
                {
                    kind = kind.Replace("AllVariables.WatchDog.", "");
                    ParseWatchDog(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.Identification."))
                {
                    kind = kind.Replace("AllVariables.Identification.", "");
                    ParseIdentification(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.CommPort."))
                {
                    kind = kind.Replace("AllVariables.CommPort.", "");
                    ParseCommPort(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.AnalogPart.Tunes."))
                {
                    kind = kind.Replace("AllVariables.AnalogPart.Tunes.", "");
                    ParseAnalogPartTunes(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.AnalogPart.TechValues."))
                {
                    kind = kind.Replace("AllVariables.AnalogPart.TechValues.", "");
                    ParseAnalogPartTechValues(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.AnalogPart.FirstValues."))
                {
                    kind = kind.Replace("AllVariables.AnalogPart.FirstValues.", "");
                    ParseAnalogPartFirstValues(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.AnalogPart.Ns."))
                {
                    kind = kind.Replace("AllVariables.AnalogPart.Ns.", "");
                    ParseAnalogPartNs(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.AnalogPart.SecondValues."))
                {
                    kind = kind.Replace("AllVariables.AnalogPart.SecondValues.", "");
                    ParseAnalogPartSecondValues(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.DiscretePart.Tunes."))
                {
                    kind = kind.Replace("AllVariables.DiscretePart.Tunes.", "");
                    ParseDiscretePartTunes(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.DiscretePart.TimeOuts."))
                {
                    kind = kind.Replace("AllVariables.DiscretePart.TimeOuts.", "");
                    ParseDiscretePartTimeOuts(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.DiscretePart.Values.Inputs."))
                {
                    kind = kind.Replace("AllVariables.DiscretePart.Values.Inputs.", "");
                    ParseDiscretePartInputs(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.DiscretePart.Values.Outputs."))
                {
                    kind = kind.Replace("AllVariables.DiscretePart.Values.Outputs.", "");
                    ParseDiscretePartOutputs(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else if (kind.StartsWith("AllVariables.DiscretePart.Values.Shim."))
                {
                    kind = kind.Replace("AllVariables.DiscretePart.Values.Shim.", "");
                    ParseDiscretePartShim(item, iAttr, kind, PeripheryModule.ARCHIVE_TYPE.CURRENT);
                }
                else 
                { 
                    // A kind under neither "Все переменные" node nor the connection kinds is
                    // refused. No record is added in that case.
                    throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
                }
            }

            //Добавление переменной в _attributesArrayAll
            _attributesArrayAll.Add(iAttr);
            _all_items_cnt = _attributesArrayAll.GetCount();

            return iAttr;
        }
        /*=================================================================================================================================================*/
        /// Получение OPC параметров переменной item. Подписка на переменную, если переменной присвоен архивный атрибут
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            if (item == null) throw new UserException("Недопустимое значение параметра!", _Services);

            ItemAttributesIM   iAttr = null;
            // Connection-channel values are resolved first. A non-null result is returned without
            // looking at the item's attribute record.
            OpcValue ret = GetOpcValueByItem4Connection(item);
            if (ret != null)
                return ret;
            
            // The record is read from the item's _iAttr field, not from _attributesArrayAll. If
            // nothing has been assigned, the item is reported as having no attributes.
            iAttr    = (ItemAttributesIM)item._iAttr;

            if (iAttr == null)
                throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);

            // Each group has its own getter in the periphery module, which receives the parsed
            // type, number and kind.
            switch (iAttr._bigSourceName)
            {
                case PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO://инфо об устройстве
                    return GetOpcValueByItem4DeviceInfo(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.COMM_PORT://регистр состояния СОМ-порта
                    return GetOpcValueByItem4CommPort(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS://регистры состояния модуля
                    return GetOpcValueByItem4DeviceStatus(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.WATCH_DOG://регистры состояния модуля
                    return GetOpcValueByItem4WatchDog(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.IDENTIFICATION://идентификация
                    return GetOpcValueByItem4Identification(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TUNES://конфигурация аналовых
                    return GetOpcValueByItem4AnalogPartTunes(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TECH_VALUES:
                    return GetOpcValueByItem4AnalogPartTechValues(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_FIRST_VALUES:
                    return GetOpcValueByItem4AnalogPartFirstValues(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_NS:
                    return GetOpcValueByItem4AnalogPartNs(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_SECOND_VALUES:
                    return GetOpcValueByItem4AnalogPartSecondValues(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_TUNES://конфигурация конечных команд
                    return GetOpcValueByItem4DiscretePartTune(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_TIMEOUTS://множители тайм-аутов
                    return GetOpcValueByItem4DiscretePartTimeouts(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT://состояние конечных команд
                    return GetOpcValueByItem4DiscretePartReadStruct(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT://управление конечными командами
                    return GetOpcValueByItem4DiscretePartWriteStruct(iAttr);
                case PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_SHIM://значения ШИМ конечных команд
                    return GetOpcValueByItem4DiscretePartShim(iAttr);
                default:
                    // A group with no getter yields value 0, the default quality and the current
                    // time.
                    return new OpcValue(0, default(OpcQuality), DateTime.Now);
            }
        }
        /*=================================================================================================================================================*/
        /// Устарело: Изменение интервала подписки
        public override void ChangeSubscribeInterval(DriverItem item, TimeSpan interval)
        {
        }
        /*=================================================================================================================================================*/
        /// Чтение переменной item
        public override int Read(DriverItem item)
        {
            // Only CURRENT items are queued; archive items return 0. The record is queued without
            // checking whether it is already there, and the method returns 1.
            ItemAttributesIM iAttr = (ItemAttributesIM)item._iAttr;
            if (iAttr._ArchType != PeripheryModule.ARCHIVE_TYPE.CURRENT)
            {//если переменная является архивной -> чтение => нет
                return 0;
            }

            lock (_attributesArrayDirectRead)
            {
                _attributesArrayDirectRead.Add(iAttr);
            }

            return 1;
        }
        /*=================================================================================================================================================*/
        /// Запись переменной item
        public int Write(DriverItem item, object value)
        {
            // Only records marked writable by their parser are accepted, for example
            // StartupTimeout in ParseWatchDog or Name in ParseIdentification. Other records return
            // 0 and nothing is queued. The value is stored on the record inside the same lock that
            // guards the queue.
            ItemAttributesIM iAttr = (ItemAttributesIM)item._iAttr;
            if (iAttr._WriteEnable == false)
            {//запись невозможна
                return 0;
            }
            lock (_attributesArrayWrite)
            {
                iAttr._value = value;
                _attributesArrayWrite.Add(item._iAttr);
            }
            return 1;
        }
        /*=================================================================================================================================================*/
        /// Проверка наличия переменной модемное соединение перед инициацией коммутируемого соединения
        public override void CheckBeforeModemConnect()
        {
            // At least one "Канал связи" setting must exist. Only the first one decides whether
            // the connection is by modem.
            if (_DevCommSettings.Count < 1)
                throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной" +
                    " 'Устройство'!"), _Services);

            DeviceCommSettings commSttings = (DeviceCommSettings)_DevCommSettings[0];
            if (commSttings._ConnectType == "Модемное")
            {
                // kind and name are parallel arrays: index i pairs a required item kind with the
                // display name used in the error. The loop count of 3 matches both lengths.
                string[] kind = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] name = { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };
                for (int i = 0; i < 3; i++)
                {
                    bool found = false;
                    // The search is a linear scan of _attributesArrayAll by exact kind. It
                    // succeeds only if ParseItemAttributes has already run for the modem items.
                    for (int j = 0; j < _attributesArrayAll.GetCount(); j++)
                    {
                        if (_attributesArrayAll.GetAt(j)._DriverItem._options.Kind == kind[i])
                        { found = true; break; }
                    }
                    if (found == false)
                        throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", name[i]), _Services);
                }
            }
        }
        /*=================================================================================================================================================*/
        public override void Clear()
        {
            // Only the connection event is reset. Status and the periphery model are left as they
            // are until the next GetConnect.
            _deviceConnected.Reset();
        }
        /*=================================================================================================================================================*/
        public override int CheckReady4Disconnect()
        {
            // Always reports readiness, so nothing delays a disconnect.
            return 1;
        }
    }
}
