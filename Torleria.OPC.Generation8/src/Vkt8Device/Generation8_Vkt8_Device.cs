using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using InSAT.OPC;
using InSAT.MasterOpc.Common;
using InSAT.WinApi;
using Torleria.OPC.Generation8.Common;
using Vkt8;

namespace Torleria.OPC.Generation8.Vkt8Device
{
	/// <summary>
	/// Summary description for Generation8_Vkt8_Device.
	/// </summary>
    class Generation8_Vkt8_Device : Generation8CommonDevice
	{
        /// <summary>
        /// Параметры ввода-вывода для обмена с прибором
        /// </summary>
        public Globals.CModbusManager.TIOParameters _io; //{0.0.0.1}
        /// <summary>
        /// Компонента драйвера, общающаяся с прибором
        /// </summary>
        public Vkt8.CVkt8Device _Vkt8; //{0.0.0.3}
        /// <summary>
        /// Таймстамп регистрации
        /// </summary>
        private DateTime _RegTime = DateTime.Now; //{0.0.0.4}
        /// <summary>
        /// Счетчик числа успешных подключений к УСПГ
        /// </summary>
        private int _SuccessConnectCnt; //{0.0.0.5}

        /// <summary/>
        private int _CurrentRecordWasRead_W; //{0.0.0.6}

        /// <summary/>
        private int _CurrentRecordWasRead_G; //{0.0.0.7}

        /// <summary>
        /// СОбытие, сигнализирующее подключения к УСПГ
        /// </summary>
        public ManualResetEvent _deviceConnected = new ManualResetEvent(false); //{0.0.0.8}

        /// <summary/>
        public DateTime _ConnectedTime = new DateTime(); //{0.0.0.9}

        /// <summary/>
        public DateTime _LastReadArchInfoTime = new DateTime(); //{0.0.1.0}

        /// <summary/>
        public ulong _need_read_hda_cmd_immediatelly_cnt; //{0.0.1.1}

        /// <summary/>
        public ulong _hda_cmd_cnt; //{0.0.1.2}

        /// <summary/>
        public ulong _HDACommandsInUse; //{0.0.1.3}

        /// <summary/>
        public ulong _subscribed_da_cnt; //{0.0.1.4}

        /// <summary/>
        public ItemAttributesVkt8Array _attributesArrayAll_Current = new ItemAttributesVkt8Array(); //{0.0.1.5}

        /// <summary/>
        public ItemAttributesVkt8Command[] _ItemAttributesVkt8Command_Current = new ItemAttributesVkt8Command[(int)Vkt8.BIG_SOURCE_NAME.SIZE]; //{0.0.1.6}

        /// <summary/>
        public ItemAttributesVkt8Array _attributesArrayAll_Archive = new ItemAttributesVkt8Array(); //{0.0.1.7}

        /// <summary/>
        public ItemAttributesVkt8Command[] _ItemAttributesVkt8Command_Archive = new ItemAttributesVkt8Command[(int)Vkt8.BIG_SOURCE_NAME.SIZE]; //{0.0.1.8}

        /// <summary/>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[(int)Vkt8.BIG_SOURCE_NAME.SIZE]; //{0.0.1.9}

        /// <summary>
        /// Разрешение выполнения DA-команд клиентов
        /// </summary>
        private int WriteMode4dataValues = 1;

        /// <summary>
        /// Разрешение выполнения HDA-команд клиентов
        /// </summary>
        private int WriteMode4HDAvalues = 1;

        /// <summary>
        /// Разрешение чтения подписанных параметров
        /// </summary>
        private int WriteMode4SubscribeValues = 1;

        /// <summary/>
        private static DateTime _CheckTime = DateTime.Now;

        /// <summary/>
        public delegate int PtrSendQueryTo();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="options">Параметры элемента(из описания) </param>
        /// <param name="driver">Драйвер</param>
        /// <param name="callback">Функции обратного вызова</param>
        /// <param name="Services">Сервисные функции</param>
        /// <param name="DriverType">Тип драйвера</param>
        public Generation8_Vkt8_Device(IElementOptions options, 
            MainDriver driver,
            IItemCallback callback, 
            IServices Services,
            MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services, DriverType)
        {
            _StrDeviceTypeName = "ВКТ-8"; //{1.0.2.0}
            _SuccessConnectCnt = 0;
            int i2 = 0; //{14.0.4.1}
            // Every slot of the three per-source arrays gets an object, so the regrouping and
            // command loops can Clear and Add by source index without null checks. The arrays are
            // sized by SIZE, which is also the bound of every loop over sources here.
            for(int i3 = _ItemAttributesVkt8Command_Current.Length; i2 < i3; i2 = i2 + 1) //{14.0.4.2}
                {
                    _ItemAttributesVkt8Command_Current[i2] = new ItemAttributesVkt8Command(); //{14.0.4.3}
                }
            int i4 = 0; //{15.0.5.1}
            for(int i5 = _ItemAttributesVkt8Command_Archive.Length; i4 < i5; i4 = i4 + 1) //{15.0.5.2}
                {
                    _ItemAttributesVkt8Command_Archive[i4] = new ItemAttributesVkt8Command(); //{15.0.5.3}
                }
            int i6 = 0; //{16.0.6.1}
            for(int i7 = _cmd_array_hda.Length; i6 < i7; i6 = i6 + 1) //{16.0.6.2}
                {
                    _cmd_array_hda[i6] = new ClientCommandArray(); //{16.0.6.3}
                }
            // InitVkt8Driver reads base class fields, so it runs here in the body, after the base
            // constructor.
            InitVkt8Driver(); //{17.0.7.0}
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~Generation8_Vkt8_Device()
        {
        }

        /// <summary>
        /// Инициализация драйвера
        /// </summary>
        public void InitVkt8Driver()
        {
            // Binds the base class buffers, connection status and services to the I/O parameters
            // and creates the device component on them. The protocol set here is MODBUS_RTU;
            // GetConnect replaces it with _ProtocolType and refreshes the net number before every
            // connection attempt.
            _io = new Globals.CModbusManager.TIOParameters(); //{1.0.1.0}
            _io.m_RxBinBuf = _inBuffer; //{2.0.1.1}
            _io.m_RxBinLen = _nBytesRead; //{3.0.1.2}
            _io.m_TxBinBuf = _outBuffer; //{4.0.1.3}
            _io.m_TxBinLen = _poketLength; //{5.0.1.4}
            _io.m_IsConnected = _connectionStatus; //{6.0.1.5}
            _io.m_NetNum = (byte)_NetAddress; //{7.0.1.6}
            _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU; //{11.0.1.7}
            _io.m_ModbusType = _ModbusType; //{12.0.1.8}
            _io.m_pService = _Services; //{13.0.1.9}
            // TransmitBuffer is the send routine handed to the device component.
            _io.m_pSendQueryTo = TransmitBuffer; //{14.0.1.10}
            _Vkt8 = new Vkt8.CVkt8Device(_io); //{17.0.1.11}
        }

        /// <summary>
        /// Создание элемента конфигурации для прибора
        /// </summary>
        /// <param name="options">Параметры элемента(из описания) </param>
        /// <param name="callback">Функции обратного вызова</param>
        /// <returns>Созданный элемент</returns>
        public override IDriverElement CreateVariableItem (IElementOptions options, IItemCallback callback)
            {
            IDriverElement element = null; //{1.0.1.0}
            KindOfItem kindOfElm = GetKindOfItem(options); //{4.0.1.1}
            // Only ITEM and GROUP produce elements; UNKNOWN and any other value throw, so null is
            // never returned.
            switch (kindOfElm) //{5.0.1.2}
                    {
                        case KindOfItem.UNKNOWN: //{6.0.1.3}
                            throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", options.Kind), _Services); //{7.0.1.4}
                        case KindOfItem.ITEM: //{8.0.1.5}
                            element = new DriverItem_Common(options, _driver, callback, _device, _Services); //{9.0.1.6}
                            break; //{10.0.1.7}
                        case KindOfItem.GROUP: //{11.0.1.8}
                            element = new Group(options, _driver, callback, _device, _Services); //{12.0.1.9}
                            break; //{13.0.1.10}
                        default: //{14.0.1.11}
                            throw new UserException(string.Format("Неизвестное kind=={0}", options.Kind), _Services); //{15.0.1.12}
                    }//switch
            return element; //{16.0.1.13}
            }

        /// <summary>
        /// Смена периода опроса переменной ОРС
        /// </summary>
        /// <param name="item">Переменная ОРС</param>
        /// <param name="interval">Новый интервал опроса</param>
        public override void ChangeSubscribeInterval(DriverItem item, TimeSpan interval)
        {
            // Subscription periods are taken from the 'Interval' property when attributes are
            // parsed, so a change requested here has no effect.
            return;
        }

        /// <summary>
        /// Сброс признака подключения к устройству
        /// </summary>
        public override void Clear()
        {
            // After the reset, waiters on _deviceConnected block until GetConnect succeeds again.
            _deviceConnected.Reset();
        }
            
        /// <summary>
        /// Проверяет, можно ли разрывать связь с устройством
        /// </summary>
        /// <returns>1, если связь можно разорвать, иначе - 0</returns>
        public override int CheckReady4Disconnect()
        {
            // Disconnecting is refused while any HDA command has not finished its mandatory part.
            // The count changes only when SortHDAItems runs, which WorkLoop triggers on an HDA
            // change or a child count change.
            if(_HDACommandsInUse != 0)
                    {
                return (int)0;
            }
            return (int)1;
        }

        /// <summary>
        /// Установка атрибутов переменной
        /// </summary>
        /// <param name="item">Переменная, атрибуты которой устанавливаются</param>
        /// <returns>Установленные атрибуты переменной</returns>
        public override ItemAttributes SetItemAttributese(DriverItem item)
        {
            if (item == null)
            {
                throw new UserException("Недопустимый аргумент в SetItemAttributese", _Services);
            }//if
            // Attributes exist only for ITEM elements; groups and unknown kinds throw.
            KindOfItem kindOfElm = GetKindOfItem(item._options);
            if (kindOfElm == KindOfItem.UNKNOWN) throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
            else if (kindOfElm == KindOfItem.GROUP) throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
            else if (kindOfElm == KindOfItem.ITEM)
            {
                return ParseItemAttributes(item);
            }
            throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services); 
        }

        /// <summary>
        /// Распознавание параметров переменной и заполнение ее атрибутов
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <returns>Сформированные атрибуты</returns>
        public ItemAttributesVkt8 ParseItemAttributes(DriverItem item)
        {
            string iKind = item._options.Kind; //{3.0.1.0}
            // A new attribute object is built on every call and appended to an array, so parsing
            // the same item twice registers it twice.
            ItemAttributesVkt8 iAttr = new ItemAttributesVkt8(item); //{7.0.1.1}
            // Zero means not subscribed. Only an 'Interval' property raises it, so the four fixed
            // net-state kinds always stay unsubscribed.
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero; //{9.0.1.2}
            switch (iKind) //{10.0.1.3}
                {
                    // 'Connection' also sets the device-wide _NetAddress from its 'NetAddress'
                    // property. GetConnect copies it into the I/O parameters on its next attempt.
                    case "Connection": //{13.0.1.4}
                        {
                            IProperty prop_net_addr = item._options.Properties.Find("NetAddress"); //{16.0.1.5}
                            if (prop_net_addr != null) //{17.0.1.6}
                                {
                                    _NetAddress = (int)prop_net_addr.Value; //{19.0.1.7}
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT; //{22.0.1.8}
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS; //{25.0.1.9}
                                    iAttr._ItemType = 0; //28.0.1.10
                                }//if
                            else //{29.0.1.11}
                                {
                                    new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services); //{32.0.1.12}
                                    // Without that property the item is still registered as a
                                    // net-state item, and _NetAddress keeps its earlier value.
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT; //{37.0.1.13}
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS; //{40.0.1.14}
                                    iAttr._ItemType = 0; //43.0.1.15
                                }//else
                            break; //{44.0.1.16}
                        }//StatusNetAddr
                    // The modem kinds are net-state items with CURRENT. They therefore land
                    // in _attributesArrayAll_Current, which is the only array
                    // CheckBeforeModemConnect searches.
                    case "ModemConnected": //{45.0.1.17}
                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT; //{48.0.1.18}
                            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS; //{51.0.1.19}
                            iAttr._ItemType = 1; //54.0.1.20
                            break; //{55.0.1.21}
                    case "Ready4Disconnect": //{56.0.1.22}
                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT; //{59.0.1.23}
                            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS; //{62.0.1.24}
                            iAttr._ItemType = 1; //65.0.1.25
                            break; //{66.0.1.26}
                    case "CanDisconnect": //{67.0.1.27}
                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT; //{70.0.1.28}
                            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS; //{73.0.1.29}
                            iAttr._ItemType = 3; //76.0.1.30
                            break; //{77.0.1.31}
                    default: //{78.0.1.32}
                        {
                            // переменные DriverItem или группа созданные пользователем
                            if (iKind.StartsWith("DriverItem___")) iKind = iKind.Replace("DriverItem___", "");
                            else if (iKind.StartsWith("Group___")) iKind = iKind.Replace("Group___", "");
                            else throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);

                            // After the 'DriverItem___' or 'Group___' marker is stripped, the kind
                            // must begin with one of the 'AllVariables.' sections below, or it
                            // throws. Each branch strips its section prefix before handing the
                            // rest on.
                            if (iKind.StartsWith("AllVariables.DeviceInfo."))
                                {
                                    iKind = iKind.Replace("AllVariables.DeviceInfo.", ""); //{120.0.1.33}
                                    ParseDeviceInfo(item, iAttr, iKind, Vkt8.ARCHIVE_TYPE.CURRENT); //{123.0.1.34}
                                }//if
                            else if (iKind.StartsWith("AllVariables.Common."))
                                    {
                                    iKind = iKind.Replace("AllVariables.Common.", ""); //{127.0.1.35}
                                    ParseCommon(item, iAttr, iKind, Vkt8.ARCHIVE_TYPE.CURRENT); //{130.0.1.36}
                                }//if
                            else if (iKind.StartsWith("AllVariables.Warm.") || iKind.StartsWith("AllVariables.Gas."))
                                    {
                                    // Warm and gas items share one layout:
                                    // 'AllVariables.Warm|Gas.<archive>.<rest>'. Example:
                                    // 'DriverItem___AllVariables.Warm.ArchDaily.Pipe_2.T' gives
                                    // _IsWarm 1 and ARCHIVE_DAILY. ParseWarm then receives
                                    // 'Pipe_2.T', which ends as source PIPE_W, item number
                                    // 1 and item type 2.
                                    if (iKind.StartsWith("AllVariables.Warm."))
                                            {
                                            iKind = iKind.Replace("AllVariables.Warm.", ""); //{149.0.1.37}
                                            iAttr._IsWarm = 1; //{152.0.1.38}
                                        }//if
                                    else
                                            {
                                            iKind = iKind.Replace("AllVariables.Gas.", ""); //{156.0.1.39}
                                            iAttr._IsWarm = 0; //{159.0.1.40}
                                        }//else
                                    // The archive segment picks CURRENT for 'Current.' or one
                                    // of the archive types. Archive items also get _IsArchiveItem
                                    // 1. An unknown segment throws before any source is set.
                                    if (iKind.StartsWith("Current."))
                                            {
                                            iKind = iKind.Replace("Current.", ""); //{164.0.1.41}
                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT; //{167.0.1.42}
                                        }//if
                                    else if (iKind.StartsWith("ArchHour."))
                                            {
                                                    {//{171.0.1.43}
                                                        iKind = iKind.Replace("ArchHour.", ""); //{174.0.1.44}
                                                        iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR; //{177.0.1.45}
                                                        iAttr._IsArchiveItem = 1; //{180.0.1.46}
                                                    }
                                                    }//if
                                            else if (iKind.StartsWith("ArchDaily.")) {//{182.0.1.47}
                                                        {//{185.0.1.48}
                                                            iKind = iKind.Replace("ArchDaily.", ""); //{188.0.1.49}
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY; //{191.0.1.50}
                                                            iAttr._IsArchiveItem = 1; //{194.0.1.51}
                                                        }
                                                        }//if
                                            else if (iKind.StartsWith("ArchMonth.")) {//{196.0.1.52}
                                                        {//{199.0.1.53}
                                                            iKind = iKind.Replace("ArchMonth.", ""); //{202.0.1.54}
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH; //{205.0.1.55}
                                                            iAttr._IsArchiveItem = 1; //{208.0.1.56}
                                                        }
                                                        }//if
                                            else if (iKind.StartsWith("ArchDec.")) {//{210.0.1.57}
                                                        {//{213.0.1.58}
                                                            iKind = iKind.Replace("ArchDec.", ""); //{216.0.1.59}
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC; //{219.0.1.60}
                                                            iAttr._IsArchiveItem = 1; //{222.0.1.61}
                                                        }
                                                        }//if
                                            else if (iKind.StartsWith("ArchRegister.")) {//{224.0.1.62}
                                                        {//{227.0.1.63}
                                                            iKind = iKind.Replace("ArchRegister.", ""); //{230.0.1.64}
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER; //{233.0.1.65}
                                                            iAttr._IsArchiveItem = 1; //{236.0.1.66}
                                                        }
                                                        }//if
                                            else throw new UserException(string.Format("Неустановленный тип архива для ({0})", item._options.Kind), _Services); //{238.0.1.67}
                                    // The source, unit and item codes are set by the warm or gas
                                    // parser from the remaining text.
                                    if (iAttr._IsWarm > 0) //{239.0.1.68}
                                                {//{240.0.1.69}
                                                    ParseWarm(item, iAttr, iKind); //{243.0.1.70}
                                                }
                                                else //{244.0.1.71}
                                                {//{245.0.1.72}
                                                    ParseGas(item, iAttr, iKind); //{248.0.1.73}
                                                }//else
                                    // Archive items take the 'Interval' as well. They are grouped
                                    // with CheckSubscribePeriod 0, though, so it never makes them
                                    // polled.
                                    IProperty prop_period = item._options.Properties.Find("Interval"); //{250.0.1.74}
                                    if (prop_period != null) //{251.0.1.75}
                                    {
                                        iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value); //{253.0.1.76}
                                    }//if
                                }//if
                            else if (iKind.StartsWith("AllVariables.ArchiveChangeBD."))
                                    {
                                    // Change-log and admin-event items are archive items with a
                                    // source of their own. The rest of the kind is not parsed, and
                                    // _ItemType is always 0.
                                    iKind = iKind.Replace("AllVariables.ArchiveChangeBD.", ""); //{261.0.1.77}
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD; //{264.0.1.78}
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD; //{267.0.1.79}
                                    iAttr._IsArchiveItem = 1; //{270.0.1.80}
                                    iAttr._ItemType = 0; //273.0.1.81
                                    IProperty prop_period = item._options.Properties.Find("Interval"); //{274.0.1.82}
                                    if (prop_period != null) //{275.0.1.83}
                                        {
                                            iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value); //{277.0.1.84}
                                        }//if
                                }//if
                            else if (iKind.StartsWith("AllVariables.ArchiveAdminEvents."))
                                    {
                                    iKind = iKind.Replace("AllVariables.ArchiveAdminEvents.", ""); //{285.0.1.85}
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS; //{288.0.1.86}
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENTS; //{291.0.1.87}
                                    iAttr._IsArchiveItem = 1; //{294.0.1.88}
                                    iAttr._ItemType = 0; //297.0.1.89
                                    IProperty prop_period = item._options.Properties.Find("Interval"); //{298.0.1.90}
                                    if (prop_period != null) //{299.0.1.91}
                                        {
                                            iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value); //{301.0.1.92}
                                        }//if
                                }//if
                            else
                                    {
                                    throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services); //{305.0.1.93}
                                }//else
                            break; //{308.0.1.94}
                        }//DriverItem
                }//switch
            // The archive type chooses the path. CURRENT items go to
            // _attributesArrayAll_Current and are served by DA reads, writes and subscriptions.
            // All archive and log types go to _attributesArrayAll_Archive and are served only
            // through HDA commands. Each call adds the item to exactly one array, which
            // RemoveChildByDevice relies on.
            switch (iAttr._ArchType) //{312.0.1.95}
                {
                    case Vkt8.ARCHIVE_TYPE.CURRENT: //{314.0.1.96}
                            _attributesArrayAll_Current.Add(iAttr); //{316.0.1.97}
                            break; //{317.0.1.98}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR: //{318.0.1.99}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY: //{320.0.1.100}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH: //{322.0.1.101}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC: //{324.0.1.102}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER: //{326.0.1.103}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD: //{328.0.1.104}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS: //{330.0.1.105}
                            _attributesArrayAll_Archive.Add(iAttr); //{332.0.1.106}
                            break; //{333.0.1.107}
                    default: //{334.0.1.108}
                        throw new UserException(string.Format("Не установлен допустимый тип данных ({0})", item._options.Kind), _Services); //{335.0.1.109}
                }//switch
            // The count is recomputed after every add. Example: 12 current and 5 archive
            // attributes give 17.
            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount(); //337.0.1.110
            return iAttr; //{338.0.1.111}
        }

        /// <summary>
        /// Продолжение разбора информационных переменных об устройстве после того, как узнали, что это именно они
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Атрибуты</param>
        /// <param name="kind">Данные разбора</param>
        /// <param name="archType">Тип архива</param>
        public void ParseDeviceInfo(DriverItem item, ItemAttributesVkt8 iAttr, string kind, Vkt8.ARCHIVE_TYPE archType)
        {
            // Device info items are always current values of the DEVICE_INFO source with item
            // number 0. The name only selects the item type.
            iAttr._ArchType = archType; //{0.0.1.0}
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.DEVICE_INFO; //{3.0.1.1}
            IProperty prop_period = item._options.Properties.Find("Interval"); //{5.0.1.2}
            if (prop_period != null) //{6.0.1.3}
                {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value); //{8.0.1.4}
                }//if
            iAttr._ItemNumber = 0; //11.0.1.5
            switch (kind) //{12.0.1.6}
                {
                    case "DeviceType": //{15.0.1.7}
                        iAttr._ItemType = 0; //18.0.1.8
                        break; //{19.0.1.9}
                    case "SoftwareVersion": //{20.0.1.10}
                        iAttr._ItemType = 1; //23.0.1.11
                        break; //{24.0.1.12}
                    case "HardwareVersion": //{25.0.1.13}
                        iAttr._ItemType = 2; //28.0.1.14
                        break; //{29.0.1.15}
                    case "ByteOrder": //{30.0.1.16}
                        iAttr._ItemType = 3; //33.0.1.17
                        break; //{34.0.1.18}
                    case "WordOrder": //{35.0.1.19}
                        iAttr._ItemType = 4; //38.0.1.20
                        break; //{39.0.1.21}
                    case "ReleaseDate": //{40.0.1.22}
                        iAttr._ItemType = 5; //43.0.1.23
                        break; //{44.0.1.24}
                    // An unknown name falls back to type 0, the same code as 'DeviceType'.
                    default: //{45.0.1.25}
                        iAttr._ItemType = 0; //48.0.1.26
                        break; //{49.0.1.27}
                }//switch

        }

        /// <summary>
        /// Получение текущих значений инфраструктурной информации об УСПГ, попутно - про готовность разорвать соединение и флаг того, что соединение установлено
        /// </summary>
        /// <returns>1 - в случае успеха</returns>
        public override int GetConnect() //{0.0.1.0}
            {
                int i = 0; //{3.0.1.1}

                // The net number and protocol are reloaded on every attempt. _NetAddress can be
                // set by parsing a 'Connection' item after InitVkt8Driver has already copied it at
                // construction.
                _io.m_NetNum = (byte)_NetAddress; //{5.0.1.2}
                _io.m_ProtocolType = _ProtocolType; //{7.0.1.3}
                _io.m_ModbusType = _ModbusType; //{8.0.1.4}

                AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress)); //{9.0.1.5}
                // The default DateTime marks archive info as never read. ReadAllArchiveInfo below
                // stamps it again.
                _LastReadArchInfoTime = new DateTime(); //{11.0.1.6}
                _need_read_hda_cmd_immediatelly_cnt = 0; //{12.0.1.7}
                _hda_cmd_cnt = 0; //{13.0.1.8}
                _HDACommandsInUse = 0; //{14.0.1.9}
                _OnChangeCnt = 0; //{15.0.1.10}
                // Previous counters are set to UInt32.MaxValue so they differ from the zeroed
                // current ones. The first WorkLoop after connecting then rebuilds every command
                // group and the HDA lists.
                _PrevOnChangeCnt = UInt32.MaxValue; //{16.0.1.11}
                _HDACommandChangeCnt = 0; //{17.0.1.12}
                _PrevHDACommandChangeCnt = UInt32.MaxValue; //{18.0.1.13}
                _ChildrenCnt = 0; //{19.0.1.14}
                _PrevChildrenCnt = UInt32.MaxValue; //{20.0.1.15}
                // The argument is 1 only before the first successful connection; every reconnect
                // passes 0.
                _Vkt8.ClearData((_SuccessConnectCnt == 0) ? 1 : 0); //{23.0.1.16}

                // The connect sequence is: version info, flash checksums, short configuration of
                // both bases, then archive info. Any failed step drops the connection flag, sets
                // SKIP and returns 0 without running the remaining steps.
                if (ReadVersionInfo() == 0) //{24.0.1.17}
                    {
                        _connectionStatus.m_Value = 0; //27.0.1.18
                        _Status = Status.SKIP; //{28.0.1.19}
                return (int)0; //{29.0.1.20}
                    }//if

                if (ReadCheckSumms_FLASH() == 0) //{30.0.1.21}
                    {
                        _connectionStatus.m_Value = 0; //33.0.1.22
                        _Status = Status.SKIP; //{34.0.1.23}
                return (int)0; //{35.0.1.24}
                    }//if


                i = 0; //{36.0.1.25}
                // Bases 0 and 1 are read in turn, and a failure on base 0 skips base 1.
                for (; i < 2; i = i + 1) //{37.0.1.26}
                {
                    if (ReadShortConfig(i) == 0) //{38.0.1.27}
                    {
                        _connectionStatus.m_Value = 0; //41.0.1.28
                        _Status = Status.SKIP; //{42.0.1.29}
                        return (int)0; //{43.0.1.30}
                    }
                }

                if (ReadAllArchiveInfo(1) == 0) {
                        _connectionStatus.m_Value = 0; //46.0.1.31
                        _Status = Status.SKIP; //{47.0.1.32}
                return (int)0; //{48.0.1.33}
                    }//if
                // Data are copied, the status set to WORK and waiters on _deviceConnected released
                // only after every read has succeeded.
                _Vkt8.CopyAllData(); //{50.0.1.34}
                _connectionStatus.m_Value = 1; //{52.0.1.35}
                _Status = Status.WORK; //{53.0.1.36}
                _deviceConnected.Set(); //{54.0.1.37}
                _ConnectedTime = DateTime.Now; //{55.0.1.38}
                // This count makes later calls to ClearData above pass 0.
                _SuccessConnectCnt++; //{56.0.1.39}
                AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress)); //{57.0.1.40}
                
                return (int)1; //{58.0.1.41}
            }

        /// <summary>
        /// Чтение информации об устройстве
        /// </summary>
        /// <returns>1 - в случае успеха, 0 - иначе</returns>
        public int ReadVersionInfo() //{0.0.1.0}
            {
                AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress)); //{2.0.1.0}
                return _Vkt8.ReadVersionInfo(); //{34.0.1.1}
            }

        
        /// <summary>
        /// Цикл работы оборудования
        /// </summary>
        /// <returns>1 - в случае успеха, 0 - иначе</returns>
        public override int WorkLoop()
            {
            // Outside WORK nothing is exchanged and the loop still reports 1. In this class only
            // GetConnect sets WORK.
            if (_Status != Status.WORK ) { return 1; } //{1.0.1.0}
            // These are per-cycle guards for ReReadDataGroupByType. Each current record, warm and
            // gas, is read from the device at most once per cycle, however many groups ask for it.
            _CurrentRecordWasRead_W = 0; //{4.0.1.1}
            _CurrentRecordWasRead_G = 0; //{5.0.1.2}
            // HDA
            ulong prev_HDA_Change_Cnt = _HDACommandChangeCnt; //{6.0.1.3}
            ulong on_change_cnt = _OnChangeCnt;
            ulong children_cnt = _ChildrenCnt;

            // Current items are regrouped by source when either counter moved. After GetConnect
            // the previous values are UInt32.MaxValue, so the first working cycle always regroups.
            if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt) //{7.0.1.4}
                        {//{8.0.1.5}
                lock (_attributesArrayAll_Current) //{0.0.9.6}
                    {//{12.4.3.8}
                        SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesVkt8Command_Current, 1); //{11.0.9.7}
                    }//{12.5.3.9}
                }

            // Archive items are regrouped only on a child count change; _OnChangeCnt does not
            // affect them. Passing 0 leaves _subscribed_da_cnt and the minimum intervals alone,
            // since only current items feed them.
            if (_ChildrenCnt != _PrevChildrenCnt)
                    {//{16.0.1.10}
                lock (_attributesArrayAll_Archive) //{0.0.10.11}
                    {//{17.4.3.13}
                        SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesVkt8Command_Archive, 0); //{16.0.10.12}
                    }//{17.5.3.14}
                }

            // The HDA lists are rebuilt when some command's advising state flipped since the last
            // rebuild or when the child count changed. This must run after the archive regrouping
            // above, because it walks _ItemAttributesVkt8Command_Archive.
            if (prev_HDA_Change_Cnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
                    {//{21.0.1.15}
                SortHDAItems(); //{25.0.1.16}
                }

            // The previous values are taken only now, after every regrouping decision of this
            // cycle has used them.
            _PrevOnChangeCnt = on_change_cnt;//{30.0.1.17}
            _PrevChildrenCnt = children_cnt; //{31.0.1.18}
            // The snapshot taken before regrouping is stored here, not the live counter.
            // GetItemRequiredOperation can raise _HDACommandChangeCnt later in this same cycle,
            // and that rise must still differ from the stored value next cycle so the HDA lists
            // get rebuilt.
            _PrevHDACommandChangeCnt = prev_HDA_Change_Cnt; //{32.0.1.19}
            // выполнение команд на запись и однократное чтение по запросу
            if (WriteMode4dataValues > 0) //{33.0.1.20}
                        {//{34.0.1.21}
                Execute_DA_ClientCommand(); //{36.0.1.22}
                }
            // выполнение HDA команд на запись и чтение
            if (WriteMode4HDAvalues > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0) //{37.0.1.23}
            {//{38.0.1.24}
                Execute_HDA_ClientCommand(); //{40.0.1.25}
            }
            // чтение подписанных параметров
            if (WriteMode4SubscribeValues > 0 && _subscribed_da_cnt > 0) //{41.0.1.26}
            {//{42.0.1.27}
                // Runs only when the last regrouping counted a current item with a nonzero
                // Interval.
                ReadSubscribeValues(); //{44.0.1.28}
            }
            return (int)1; //{47.0.1.29}
        }

        /// <summary>
        /// Перераспределяет массивы переменных по командам
        /// </summary>
        /// <param name="arrayAll">Массив атрибутов переменных ItemAttributesVkt8Array</param>
        /// <param name="ItemAttributesVkt8Command">Сформированный массив команд</param>
        /// <param name="CheckSubscribePeriod">Нужно ли производить контроль периода подписки параметра</param>
        public void SortItemAttributesByCommand(ItemAttributesVkt8Array arrayAll, ItemAttributesVkt8Command[] ItemAttributesVkt8Command, int CheckSubscribePeriod) {
            // Rebuilds the per-source groups from scratch: every slot is cleared, then each
            // attribute is added to the slot of its source. Attributes still marked SIZE
            // belong to no group and are never polled. With CheckSubscribePeriod above 0, the
            // subscribed count is recounted and each slot gets the shortest nonzero period among
            // its items.
            int ii = 0; //{0.0.3.0}
            int iz = (int)Vkt8.BIG_SOURCE_NAME.SIZE; //{1.0.3.1}
            ii = 0; //{2.0.3.2}
            for (; ii < iz; ii++) //{4.0.3.3}
                {
                ItemAttributesVkt8Command[ii].Clear(); //{8.0.3.4}
                }//for
            if (CheckSubscribePeriod > 0) //{11.0.3.5}
            {//{12.0.3.6}
                _subscribed_da_cnt = 0; //{14.0.3.7}
            }//if
            ii = 0; //{16.0.3.8}
            for (; ii < arrayAll.GetCount(); ii++) //{20.0.3.9}
                {
                ItemAttributesVkt8 iAttr = arrayAll.GetAt(ii); //{23.0.3.10}
                if (iAttr._bigSourceName != Vkt8.BIG_SOURCE_NAME.SIZE) //{26.0.3.11}
                    {//{27.0.3.12}
                    ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._AttributesArray.Add(iAttr); //{30.0.3.13}
                    if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero) //{33.0.3.14}
                        {//{34.0.3.15}
                        _subscribed_da_cnt++; //{36.0.3.16}
                        // Zero means no minimum yet, so the first subscribed item always sets it.
                        // Example: periods 10 s, 0 and 5 s in one source give _MinInterval 5 s and
                        // add 2 to _subscribed_da_cnt.
                        if (ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._MinInterval == TimeSpan.Zero || iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._MinInterval) //{39.0.3.17}
                            {//{40.0.3.18}
                            ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod; //{44.0.3.19}
                        }//if
                        }//if
                    }
            }
        }

        /// <summary>
        /// Заполнение значения OpcValue для указанной переменной
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <returns>Новое значение</returns>
        public override OpcValue GetOpcValueByItem(DriverItem item)
        {
            if (item == null) //{2.0.1.0}
                {
                throw new UserException("Недопустимое значение параметра!", _Services); //{4.0.1.1}
                }//if
            ItemAttributesVkt8 iAttr = null; //{6.0.1.2}
            // Connection and modem items are answered by the base class first. The item's own
            // attributes are consulted only when that returns null.
            OpcValue v = GetOpcValueByItem4Connection(item); //{7.0.1.3}
            OpcValue v_out = null; //9.0.1.4
            if (v != null) //{10.0.1.5}
                {
                return v; //{12.0.1.6}
                }//if
            iAttr = (ItemAttributesVkt8)item._iAttr; //{14.0.1.7}
            if (iAttr == null) //{15.0.1.8}
                {
                throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services); //{17.0.1.9}
                }//if
            switch (iAttr._bigSourceName) //{21.0.1.10}
                {
                    case Vkt8.BIG_SOURCE_NAME.DEVICE_INFO: //{23.0.1.11}
                        v_out = GetOpcValueByItem4DeviceInfo(iAttr); //{25.0.1.12}
                        break; //{27.0.1.13}
                    case Vkt8.BIG_SOURCE_NAME.COMMON: //{28.0.1.14}
                        v_out = GetOpcValueByItem4Common(iAttr); //{30.0.1.15}
                        break; //{32.0.1.16}
                    case Vkt8.BIG_SOURCE_NAME.PIPE_W: //{33.0.1.17}
                        v_out = GetOpcValueByItem4PipeW(iAttr); //{35.0.1.18}
                        break; //{37.0.1.19}
                    case Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W: //{38.0.1.20}
                        v_out = GetOpcValueByItem4WarmInput(iAttr); //{40.0.1.21}
                        break; //{42.0.1.22}
                    case Vkt8.BIG_SOURCE_NAME.PIPE_G: //{43.0.1.23}
                        v_out = GetOpcValueByItem4PipeG(iAttr); //{45.0.1.24}
                        break; //{47.0.1.25}
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD: //{48.0.1.26}
                        v_out = GetOpcValueByItem4ArchChangeBd(iAttr); //{50.0.1.27}
                        break; //{52.0.1.28}
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENTS: //{53.0.1.29}
                        v_out = GetOpcValueByItem4ArchAdminEvents(iAttr); //{55.0.1.30}
                        break; //{57.0.1.31}
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_W: //{58.0.1.32}
                        v_out = GetOpcValueByItem4ExtPar(iAttr, true); //{60.0.1.33}
                        break; //{62.0.1.34}
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_G: //{64.0.1.35}
                        v_out = GetOpcValueByItem4ExtPar(iAttr, false); //{66.0.1.36}
                        break; //{68.0.1.37}
                    default: //{69.0.1.38}
                        // Any source without a reader here yields null.
                        v_out = null; //71.0.1.39
                        return null; //{72.0.1.40}
                }//switch
            // A NaN float or double reported as Good is returned as UncertainEUExceeded, keeping
            // its value and timestamp. Other qualities and value types pass through unchanged.
            if (v_out.Quality == OpcQuality.Good) //{73.0.1.41}
                {
                if (v_out.Value.GetType() == typeof(float)) //{75.0.1.42}
                    {
                    if (float.IsNaN((float)(v_out.Value))) //{77.0.1.43}
                        {
                            v = new OpcValue(v_out.Value, OpcQuality.UncertainEUExceeded, v_out.Time); //{80.0.1.44}
                            return v; //{83.0.1.45}
                        }//if
                    }//if
                else if (v_out.Value.GetType() == typeof(Double)) //{85.0.1.46}
                    {
                    if (Double.IsNaN((Double)(v_out.Value))) //{87.0.1.47}
                        {
                            v = new OpcValue(v_out.Value, OpcQuality.UncertainEUExceeded, v_out.Time); //{90.0.1.48}
                            return v; //{93.0.1.49}
                        }//if
                    }//if
                }//if
            return v_out; //{95.0.1.50}
        }

        /// <summary>
        /// Возвращает данные переменной ИНФОРМАЦИЯ ОБ УСПГ
        /// </summary>
        /// <param name="iAttr">Атрибуты переменной</param>
        /// <returns>Значения данной переменной</returns>
        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesVkt8 iAttr) //{2.0.1.0}
                {
            return _Vkt8.GetOpcValueByItem4DeviceInfo((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind); //{34.0.1.1}
                }

        /// <summary>
        /// Функция проверяет, что создана переменная типа 'Канал связи', необходимая для коммутиремого соединения.
        /// Функция проверят, что созданы переменные "ModemConnected", "Ready4Disconnect" и "CanDisconnect".
        /// При условии, что прибор настроен на использование коммутиремого канала связи.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            // At least one 'Connection' item must exist, and only the first settings entry is
            // examined.
            if (_DevCommSettings.Count < 1)
            {
                throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
            }//if
            DeviceCommSettings dcs = (DeviceCommSettings)_DevCommSettings[0]; //{11.0.1.1}
            // The check applies only when the connection type is exactly 'Модемное'. Each of the
            // three kinds must match an item's Kind exactly. The first missing one throws with the
            // text at the same index in kind_info, which runs parallel to kind.
            if (dcs._ConnectType == "Модемное") //{13.0.1.2}
                {
                string[] kind = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" }; //{15.0.1.3}
                string[] kind_info = { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" }; //{19.0.1.4}
                for(int ii = 0;ii < kind.Length;ii++) //{24.0.1.5}
                        {
                    bool b_found = false; //{26.0.1.6}
                    for(int i = 0;i < _attributesArrayAll_Current.GetCount();i++) //{28.0.1.7}
                            {
                        if (_attributesArrayAll_Current.GetAt(i)._DriverItem._options.Kind == kind[ii]) //{31.0.1.8}
                                    {//{32.0.1.9}
                            b_found =true; //{35.0.1.10}
                            break; //{36.0.1.11}
                                }//if
                            }//for
                    if(b_found==false) //{37.0.1.12}
                        {//{38.0.1.13}
                        throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", kind_info[ii]), _Services); //{41.0.1.14}
                    }
                }//for
            }//if
        }

        /// <summary/>
        public int ReadCheckSumms_FLASH() //{0.0.1.0}
            {
                AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress)); //{2.0.1.0}
                return _Vkt8.ReadCheckSumms_FLASH(); //{10.0.1.1}
            }

        #region PERIPHERY

        /// <summary/>
        public void ParseCommon(DriverItem item, ItemAttributesVkt8 iAttr, string kind, Vkt8.ARCHIVE_TYPE archType) //{0.0.1.0}
            {
            // Common items belong to the COMMON source. Every name, including 'CurrentDateTime',
            // yields type 0 and item number 0.
            iAttr._ArchType = archType; //{0.0.1.0}
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.COMMON; //{3.0.1.1}
            IProperty prop_period = item._options.Properties.Find("Interval"); //{5.0.1.2}
            if (prop_period != null) //{6.0.1.3}
                {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value); //{8.0.1.4}
                }//if
            iAttr._ItemNumber = 0; //11.0.1.5
            switch (kind) //{12.0.1.6}
                {
                    case "CurrentDateTime": //{13.0.1.7}
                        iAttr._ItemType = 0; //16.0.1.8
                        break; //{17.0.1.9}
                    default: //{18.0.1.10}
                        iAttr._ItemType = 0; //21.0.1.11
                        break; //{22.0.1.12}
                }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4Common(ItemAttributesVkt8 iAttr) //{2.0.1.0}
                {
            return _Vkt8.GetOpcValueByItem4Common((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind); //{18.0.1.1}
                }
      
        /// <summary/>
        public void SortHDAItems() //{0.0.1.0}
                        {//{1.0.1.1}
            // Rebuilds the per-source HDA command lists from the archive groups, so it must follow
            // the archive regrouping in WorkLoop. Only Advise and HistoryRead commands that are
            // not yet ready are listed. Direct reads and writes are skipped, and an unknown
            // command type throws.
            ulong hda_commands_in_use = 0;
            _need_read_hda_cmd_immediatelly_cnt = 0; //{3.0.1.2}
            _hda_cmd_cnt = 0; //{4.0.1.3}

            for (int ii = 0; ii < (int)Vkt8.BIG_SOURCE_NAME.SIZE; ii++) {//{5.0.1.4}
                _cmd_array_hda[ii].Clear(); //{8.0.1.5}
                for (int j = 0; j < _ItemAttributesVkt8Command_Archive[ii]._AttributesArray.GetCount(); j++) {
                    ItemAttributesVkt8 iAttr = _ItemAttributesVkt8Command_Archive[ii]._AttributesArray.GetAt(j); //{13.0.3.6}
                    // The item's command list is locked while it is walked, as in
                    // Execute_DA_ClientCommand.
                    lock (iAttr._DriverItem._clienCmd) { //{0.0.3.7}
                    for(int i = 0;i < iAttr._DriverItem._clienCmd.GetCount();i = i + 1) { //{19.0.3.8}
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(i); //{22.0.3.9}
                            if (cmd._is_ready == false) { //{25.0.3.10}
                                switch (cmd._type) { //{27.0.3.11}
                                        case ClientCommand.TType.DirectWrite: //{28.0.3.12}
                                            break; //{29.0.3.13}
                                        case ClientCommand.TType.DirectRead: //{30.0.3.14}
                                            break; //{31.0.3.15}
                                        case ClientCommand.TType.Advise: //{32.0.3.16}
                                        case ClientCommand.TType.HistoryRead: //{34.0.3.17}
                                        // A command counts as needing an immediate read while its
                                        // mandatory part is unfinished or while it is advising. It
                                        // counts as in use only while the mandatory part is
                                        // unfinished. Example as (finished, advising): a new
                                        // HistoryRead (0, 0) adds to both counts; (1, 1) adds to
                                        // the immediate count only; (1, 0) adds to neither but is
                                        // still listed.
                                        if (cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1) { //{35.0.3.18}
                                                    _need_read_hda_cmd_immediatelly_cnt = _need_read_hda_cmd_immediatelly_cnt + 1; //{39.0.3.19}
                                        }
                                        if (cmd._IsHDAMandatoryFinished == 0) { //{42.0.3.20}
                                                    hda_commands_in_use = hda_commands_in_use + 1; //{43.0.3.21}
                                        }
                                        _cmd_array_hda[ii].Add(cmd); //{44.0.3.22}
                                            _hda_cmd_cnt = _hda_cmd_cnt + 1; //{45.0.3.23}
                                            break; //{46.0.3.24}
                                        default: //{49.0.3.25}
                                            throw new UserException(string.Format("Generation8_Vkt8_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services); //{50.0.3.26}
                                }//switch
                            }//if
                    }//for
                }//lock
            }//foreach
        }//for
            // The in-use total is assigned once after the walk instead of being built up in the
            // field, because CheckReady4Disconnect reads it.
            _HDACommandsInUse = hda_commands_in_use;
    }//method

        /// <summary>
        /// Выполнение команд записи и чтения, поступивших от клиентов
        /// </summary>
        /// <returns>1-в случае успеха, 0 - иначе</returns>
        public int Execute_DA_ClientCommand() //{0.0.1.0}
            {
                // Answers pending DirectRead and DirectWrite commands of current items, one source
                // at a time. Every answered command gets a result code and _is_ready true. Advise
                // and HistoryRead commands are ignored here.
                int iRes = 1; //{2.0.1.0}

                if (_Status != Status.WORK) //{3.0.1.1}
                {
                    return 1; //{5.0.1.2}
                }

                for (int ii = 0; ii < (int)Vkt8.BIG_SOURCE_NAME.SIZE; ii++) //{12.0.1.3}
                    {//{15.0.1.4}
                        // Fresh lists for each source, so each source group is written and re-read
                        // on its own.
                        ClientCommandArray ArrayReadItems = new ClientCommandArray(); //{18.0.1.5}
                        ClientCommandArray ArrayWriteItems = new ClientCommandArray(); //{21.0.1.6}

                        // ArrayWriteAtribs runs parallel to ArrayWriteItems: index i in both
                        // belongs to the same command, and PrepareAndControlWriteItem below relies
                        // on that pairing.
                        ItemAttributesVkt8Array ArrayWriteAtribs = new ItemAttributesVkt8Array(); //{23.0.1.7}

                        //populate arrays for write, read DA commands
                        for(int j = 0;j < _ItemAttributesVkt8Command_Current[ii]._AttributesArray.GetCount();j++) {//{25.0.1.8}
                        ItemAttributesVkt8 iAttr = _ItemAttributesVkt8Command_Current[ii]._AttributesArray.GetAt(j); //{28.0.1.9}
                        lock (iAttr._DriverItem._clienCmd) { //{5.0.2.10}
                        for(int i = 0;i < iAttr._DriverItem._clienCmd.GetCount();i = i + 1) { //{32.0.2.11}
                            ClientCommand t_cmd = iAttr._DriverItem._clienCmd.GetAt(i); //{35.0.2.12}
                            if (t_cmd._is_ready == false) { //{38.0.2.13}
                                switch (t_cmd._type) { //{40.0.2.14}
                                        case ClientCommand.TType.Advise: //{41.0.2.15}
                                        case ClientCommand.TType.HistoryRead: //{43.0.2.16}
                                            break; //{44.0.2.17}
                                        case ClientCommand.TType.DirectWrite: //{45.0.2.18}
                                            ArrayWriteItems.Add(t_cmd); //{46.0.2.19}
                                            ArrayWriteAtribs.Add(iAttr); //{47.0.2.20}
                                            break; //{48.0.2.21}
                                        case ClientCommand.TType.DirectRead: //{49.0.2.22}
                                            ArrayReadItems.Add(t_cmd); //{50.0.2.23}
                                            break; //{51.0.2.24}
                                        default: //{52.0.2.25}
                                            throw new UserException(string.Format("Generation8_Vkt8_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services); //{53.0.2.26}
                                }//switch t_cmd._type
                            }//if t_cmd._is_ready == false
                        }//for i
                    }//lock
                }//Command2Execute for
                        
                        // write command
                        if (ArrayWriteItems.GetCount() != 0) //{56.0.1.9}
                            {//{59.0.1.10}
                            //выполняем преобразование записываемых значений OPC-->прибор и проверку прав доступа КОНФИГ+НАСТРОЙКА
                            int i, j;
                            Int32 iPrepRes; //{60.0.1.11}
                            j = 0; //{61.0.1.12}
                                for (i = 0; i < ArrayWriteItems.GetCount(); i = i + 1) //{64.0.1.13}
                            {//{66.0.1.14}
                                    ClientCommand cmd = ArrayWriteItems.GetAt(i); //{69.0.1.15}
                                    iPrepRes = PrepareAndControlWriteItem(ArrayWriteAtribs.GetAt(i), cmd._writing_value); //{72.0.1.16}
                                // A result of 0 answers the command E_FAIL at once, and -1 answers
                                // S_OK without writing. A result of 1 leaves the command pending
                                // and counts it in j for the group write. Any other value also
                                // leaves it pending; if no command reached 1, it stays unanswered
                                // until a later cycle.
                                switch (iPrepRes) //{73.0.1.17}
                                    {//{74.0.1.18}
                                        case (int)0: //{75.0.1.19}
                                            ArrayWriteItems.GetAt(i)._result_code = (int)OPCError.E_FAIL; //{77.0.1.20}
                                            ArrayWriteItems.GetAt(i)._is_ready = true; //{78.0.1.21}
                                            break; //{79.0.1.22}
                                        case (int)1: //{80.0.1.23}
                                            j = j + 1; //{83.0.1.24}
                                            break; //{84.0.1.25}
                                        case (int)(-1): //{86.0.1.26}
                                            ArrayWriteItems.GetAt(i)._result_code = (int)OPCError.S_OK; //{88.0.1.27}
                                            ArrayWriteItems.GetAt(i)._is_ready = true; //{89.0.1.28}
                                            break; //{90.0.1.29}
                                        default: //{91.0.1.30}
                                            break; //{92.0.1.31}
                                    }//switch iPrepRes
                            }//for
                                // выполняем запись
                                if (j > 0) //{93.0.1.32}
                            {
                                        int iOpcWriteResult = 0; //{98.0.1.33}
                                        iRes = 1; //{99.0.1.34}
                                        // The group is re-read and copied into the driver
                                        // structures only after a successful write. The final code
                                        // then comes from the re-read, so S_OK requires both steps
                                        // to succeed. One code answers every still pending command
                                        // of the group.
                                        iRes = WriteDataGroupByType((Vkt8.BIG_SOURCE_NAME)ii); //{101.0.1.35}
                                        if (iRes > 0) { //{103.0.1.36}
                                            iRes = ReReadDataGroupByType((Vkt8.BIG_SOURCE_NAME)ii);
                                        CopyStructsByType((Vkt8.BIG_SOURCE_NAME)ii);
                                    }
                                        //устанавливаем ответ для записываемых значений
                                iOpcWriteResult = iRes > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;
                                        for (int i2 = 0; i2 < ArrayWriteItems.GetCount(); i2 = i2 + 1) { //{108.0.1.39}
                                            ClientCommand cmd = ArrayWriteItems.GetAt(i2); //{111.0.1.40}
                                        if (cmd._is_ready == false) { //{114.0.1.41}
                                                    ArrayWriteItems.GetAt(i2)._result_code = iOpcWriteResult; //{116.0.1.42}
                                                    ArrayWriteItems.GetAt(i2)._is_ready = true; //{117.0.1.43}
                                            }}//if, for 
                                    }//if
                        }//if

                        //read command
                        if (ArrayReadItems.GetCount() != 0) //{120.0.1.44}
                            {
                            int iOpcReadResult = 0; //{122.0.1.45}

                            //выполняем чтение
                                iRes = 1;
                                // One re-read per source answers every pending DirectRead of that
                                // source with the same code.
                                iRes = ReReadDataGroupByType((Vkt8.BIG_SOURCE_NAME) ii);
                                iOpcReadResult = iRes > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;
                            //устанавливаем ответ для всех значений
                            for (int i = 0; i < ArrayReadItems.GetCount(); i = i + 1) { //{129.0.1.54}
                                ClientCommand cmd = ArrayReadItems.GetAt(i); //{132.0.1.55}
                            ArrayReadItems.GetAt(i)._result_code = iOpcReadResult; //{134.0.1.56}
                            ArrayReadItems.GetAt(i)._is_ready = true; //{135.0.1.57}
                                }//for
                        }//if
                }//for ii
                return 1; //{138.0.1.58}
        }
        
        /// <summary>
        /// Для переменной с группировкой по типу обменного буфера, записываем значения на устройство
        /// </summary>
        /// <param name="type">тип группы</param>
        /// <returns>1 - в случае успеха</returns>
        public int WriteDataGroupByType(Vkt8.BIG_SOURCE_NAME type) {
            _Services.Logger.AddMessage(String.Format("Недопустимый тип группы для записи!"));
            return (int)0; //{2.0.1.0}
        }

        /// <summary>
        /// Для переменной с группировкой по типу обменного буфера, считываем обменные структуры с устройства
        /// </summary>
        /// <param name="type">Указатель на область данных структуры</param>
        /// <returns>1 - в случае успеха</returns>
        public int ReReadDataGroupByType(Vkt8.BIG_SOURCE_NAME type) {
            // Re-reads the device data behind one source group and returns 1 on success. An
            // unknown group is logged and still returns 1.
            int iRes = 1; //{2.0.1.0}
            switch (type) { //{7.0.3.2}
                    // Net-state items are not read from the device.
                    case Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS: //{9.0.3.3}
                        iRes = 1; //{11.0.3.4}
                        break; //{12.0.3.5}
                    case Vkt8.BIG_SOURCE_NAME.DEVICE_INFO: //{13.0.3.6}
                        iRes = ReadVersionInfo(); //{15.0.3.7}
                        break; //{17.0.3.8}
                    case Vkt8.BIG_SOURCE_NAME.COMMON: //{18.0.3.9}
                        // COMMON data are refreshed by re-reading archive info. This also stamps
                        // _LastReadArchInfoTime and so postpones the two-minute check in
                        // Execute_HDA_ClientCommand.
                        iRes = ReadAllArchiveInfo(1);
                        break; //{20.0.3.10}
                    case Vkt8.BIG_SOURCE_NAME.PIPE_W: //{21.0.3.11}
                    case Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W: //{29.0.3.14}
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_W: //{41.0.3.17}
                        // Pipelines 1-4, warm inputs and warm extra parameters share the warm
                        // current record. Only the first of them in a work cycle reads it. Later
                        // ones report 1 without reading, whatever the first read returned.
                        if (_CurrentRecordWasRead_W == 0) {
                            iRes = ReadCurrentRecordWarm();
                            _CurrentRecordWasRead_W++;
                        } else iRes = 1;
                        break; //{19.0.3.12}
                    case Vkt8.BIG_SOURCE_NAME.PIPE_G: //{37.0.3.15}
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_G: //{49.0.3.18}
                        // Pipelines 5-8 and gas extra parameters share the gas current record in
                        // the same way.
                        if (_CurrentRecordWasRead_G == 0) {
                            iRes = ReadCurrentRecordGas();
                            _CurrentRecordWasRead_G++;
                        } else iRes = 1;
                        break; //{33.0.3.16}
                    default: //{57.0.3.19}
                        _Services.Logger.AddMessage(String.Format("Недопустимый тип группы для чтения!")); //{59.0.3.20}
                        break; //{60.0.3.21}
                }//switch
            return iRes; //{62.0.3.22}
        }

        /// <summary>
        /// Выполняет преобразование записываемых значений OPC-->прибор и проверку прав доступа КОНФИГ+НАСТРОЙКА
        /// </summary>
        /// <param name="iAttr"></param>
        /// <param name="write_value"></param>
        /// <returns>
        ///    -1   : // запись не допустима - результат работы установить в DONE (S_OK)
        ///    0    : // код возврата - ошибка работы установить тру, и результат работы установить FAIL (E_FAIL)
        ///    1    : // запись допустима - надо писать в устройство
        /// </returns>
        public Int32 PrepareAndControlWriteItem(ItemAttributesVkt8 iAttr, Object write_value) { //{0.0.1.0}
            return _Vkt8.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, (int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind); //{36.0.1.1}
        }

        /// <summary>
        /// Скопировать структуру из приходного буфера во внутренний буфер драйвера, согласно типу обменного буфера
        /// </summary>
        /// <param name="type">тип обменной структуры</param>
        /// <returns>1 - всегда</returns>
        public Int32 CopyStructsByType(Vkt8.BIG_SOURCE_NAME type) {
            return _Vkt8.CopyStructsByType(type); //{2.0.1.0}
        }
        /// <summary>
        /// Выполнение запросов HDA-чтения, поступивших от клиентов
        /// </summary>
        /// <returns>1 - в случае успеха</returns>
        public int Execute_HDA_ClientCommand() //{0.0.1.0}
            {
            if (_Status != Status.WORK ) { return 1; } //2.0.1.1
            if (_hda_cmd_cnt == 0) { return 1; } //4.0.1.2
            int i = 0;
            int j = 0;

            // Archive info is re-read and the commands are served only when a command needs an
            // immediate read, when archive info has never been read, or when more than two minutes
            // have passed since the last read. Otherwise the cycle returns 1 without touching any
            // command. Example: last read at 10:00:00 and no urgent command: at 10:01:59 nothing
            // happens, and at 10:02:01 the info is read.
            if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime() || (_need_read_hda_cmd_immediatelly_cnt == 0 && DateTime.Now - _LastReadArchInfoTime > new System.TimeSpan(0, 2, 0))) { //{7.0.1.3}
                //чтение инф-ту об архиве, если требуется немедленное чтение или прошло 2 минуты и необходимо узнать об изменении в архиве
                    if (ReadAllArchiveInfo(1) == 0) { //{9.0.1.4}
                    // A failed archive-info read drops the connection the same way a failed
                    // connect step does.
                    _connectionStatus.m_Value = 0; //12.0.1.5
                        _Status = Status.SKIP; //{13.0.1.6}
                return (int)0; //{14.0.1.7}
                    }//if
            } else {
                        return 1; //{18.0.1.8}
                }

            // The request starts with no read asked for and is replaced by the first command that
            // needs a device read. Only that one record is read in this cycle, and other commands
            // that need reads wait for later cycles. Value updates are applied to every command.
            // CURRENT is never dispatched below; it only fills the request until a command
            // replaces it.
            THDAParams hda_params = new THDAParams();
            hda_params.m_IsMustRead = 0; //{21.0.1.9}
            hda_params.m_IsMustUpdate = 0; //{22.0.1.10}
            hda_params.m_ArchType = (UInt16)Vkt8.ARCHIVE_TYPE.CURRENT; //27.0.1.11
            hda_params.m_FileNo = 0; //28.0.1.12
            hda_params.m_RecNo = 0; //29.0.1.13
            hda_params.m_Date4Write = new DateTime(); //{30.0.1.14}

            for (i = 0; i < (int)Vkt8.BIG_SOURCE_NAME.SIZE; i++)
                {//{34.0.1.15}
                for (j = 0; j < _cmd_array_hda[i].GetCount(); j++)
                            {//{35.0.1.16}
                    ClientCommand cmd = _cmd_array_hda[i].GetAt(j); //{38.0.1.17}
                    THDAParams hda_params_temp = null; //40.0.1.18
                    Vkt8.ARCHIVE_TYPE arch_type = ((ItemAttributesVkt8)cmd._iAttr)._ArchType; //{41.0.1.19}
                    // The command's progress and values are taken under its lock, which ControlClientCommand
                    // holds on the timer thread while it answers the command.
                    lock (cmd) {
                                                                                                    switch (arch_type)
                    {//{42.0.1.20}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR: //{44.0.1.21}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY: //{46.0.1.22}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH: //{48.0.1.23}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC: //{50.0.1.24}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER: //{52.0.1.25}
                            hda_params_temp = GetItemRequiredOperation4RegularArchive(cmd); //{53.0.1.26}
                            break; //{54.0.1.27}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD: //{55.0.1.28}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS: //{57.0.1.29}
                            hda_params_temp = GetItemRequiredOperation(cmd); //{58.0.1.30}
                            break; //{59.0.1.31}
                        default: //{60.0.1.32}
                            hda_params_temp.m_IsMustRead = 0; //{61.0.1.33}
                            hda_params_temp.m_IsMustUpdate = 0; //{62.0.1.34}
                            break; //{63.0.1.35}
                    }//switch archtype
                    // Values already gathered are handed to the command on every pass, even when
                    // no device read is requested.
                    if (hda_params_temp.m_IsMustUpdate != 0) //{64.0.1.36}
                    {//{65.0.1.37}
                        UpdateHDAItemClientCmdValue(cmd, hda_params_temp); //{67.0.1.38}
                    }
                    }
                            // Only the first command that asks for a read is kept. Later ones are
                            // asked again on a later pass.
                            if (hda_params_temp.m_IsMustRead != 0 && hda_params.m_IsMustRead == 0) //{68.0.1.39}
                            {//{69.0.1.40}
                        hda_params = hda_params_temp; //{71.0.1.41}
                    }
                            }//foreach cmds
            }//foreach SOURCE types

            if (hda_params.m_IsMustRead != 0) //{72.0.1.42}
                    {//{73.0.1.43}
                // Change and admin logs use the asynchronous read, and the regular archives use
                // the synchronous one. A failed read returns 0 but, unlike a failed archive-info
                // read, leaves the status at WORK.
                switch ((Vkt8.ARCHIVE_TYPE)hda_params.m_ArchType) //{75.0.1.44}
                                {//{76.0.1.45}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD: //{78.0.1.46}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS: //{80.0.1.47}
                            if (ReadAsyncArchiveRecord(hda_params) < 1)  //читаем архивную запись асинхронно //{82.0.1.48}
                            {//{83.0.1.49}
                                return 0; //{86.0.1.50}
                                }
                                            break; //{87.0.1.51}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR: //{88.0.1.52}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY: //{90.0.1.53}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH: //{92.0.1.54}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC: //{94.0.1.55}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER: //{96.0.1.56}
                                if (ReadArchiveRecord(hda_params) < 1)  //читаем запись синхронно //{98.0.1.57}
                                {//{99.0.1.58}
                                return 0; //{102.0.1.59}
                            }
                                            break; //{103.0.1.60}
                                            }//{104.0.1.61}
                                        }

                return 1;
        }//Execute_HDA_ClientCommand

        /// <summary>
        /// Builds the request for a change-log or admin-event command from its saved progress and
        /// lets the device component decide whether a read or an update is needed. The progress is
        /// then written back into the command, so the next cycle resumes from it.
        /// </summary>
        private THDAParams GetItemRequiredOperation(ClientCommand cmd) {
            byte PrevAdvisingNow = 0; //{0.0.5.0}
            THDAParams hda_params = new THDAParams(); //{5.0.5.1}
            ItemAttributesVkt8 iAttr = (ItemAttributesVkt8)(cmd._iAttr); //{6.0.5.2}
            hda_params.m_IsMustRead = 0; //{8.0.5.3}
            hda_params.m_IsMustUpdate = 0; //{9.0.5.4}
            hda_params.m_pOPCValues = new System.Collections.ArrayList(); //{10.0.5.5}
            hda_params.m_StartTime = cmd._startTime; //{12.0.5.6}
            hda_params.m_EndTime = cmd._endTime; //{15.0.5.7}
            hda_params.m_ArchType = (UInt16)iAttr._ArchType; //{18.0.5.8}
            hda_params.m_FileNo = 0; //{19.0.5.9}
            hda_params.m_RecNo = 0; //{20.0.5.10}
            hda_params.m_iType = iAttr._ItemType; //{21.0.5.11}
            hda_params.m_ItemNumber = iAttr._ItemNumber; //{22.0.5.12}
            hda_params.m_pKind = iAttr._DriverItem._options.Kind; //{24.0.5.13}
            hda_params.m_IsAdvise = cmd._type == ClientCommand.TType.Advise ? (byte)(1) : (byte)(0); //{27.0.5.14}
            hda_params.m_IsHDAMandatoryFinished = (byte)(cmd._IsHDAMandatoryFinished); //{30.0.5.15}
            hda_params.m_IsAdvisingNow = (byte)(cmd._IsAdvisingNow); //{31.0.5.16}
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec; //{32.0.5.17}
            hda_params.m_LastHDATime = cmd._LastHDATime; //{33.0.5.18}
            // Only the two log sources go on; any other source returns a request with nothing to
            // do before the device component is asked.
            switch (iAttr._bigSourceName) //{35.0.5.19}
                {
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD: //{37.0.5.20}
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENTS: //{39.0.5.21}
                        hda_params.m_FileNo = 0; //{40.0.5.22}
                        break; //{41.0.5.23}
                    default: //{42.0.5.24}
                        hda_params.m_IsMustRead = 0; //{43.0.5.25}
                        hda_params.m_IsMustUpdate = 0; //{44.0.5.26}
                        return hda_params; //{45.0.5.27}
                }//switch
            PrevAdvisingNow = (byte)(hda_params.m_IsAdvisingNow); //{51.0.5.28}
            _Vkt8.GetItemRequiredOperation(hda_params); //{54.0.5.29}
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished; //{57.0.5.30}
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow; //{58.0.5.31}
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec; //{59.0.5.32}
            cmd._LastHDATime = hda_params.m_LastHDATime; //{60.0.5.33}
            // A change in advising state changes the immediate-read count in SortHDAItems. The
            // counter is therefore raised, and the next WorkLoop rebuilds the HDA lists.
            if (PrevAdvisingNow != hda_params.m_IsAdvisingNow) //{63.0.5.34}
                {//{64.0.5.35}
                _HDACommandChangeCnt = _HDACommandChangeCnt + 1; //{66.0.5.36}
                }
            return hda_params; //{68.0.5.37}
        }
        
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, THDAParams hda_params) //{0.0.0.0}
            {//{1.0.0.1}
                // Moves the values from the request into the command as new OpcValue objects, then
                // empties the request list. The command is answered when values arrived, or when
                // none arrived and the previous update recorded -1. Example: previous -1 and now 0
                // values: ready. Previous 5 and now 0: not ready, and 0 is stored for next time.
                int i = hda_params.m_pOPCValues.Count; //{3.0.0.2}

                for(int j = 0;j < hda_params.m_pOPCValues.Count;j++) //{5.0.0.3}
                {//{6.0.0.4}
                    OpcValue ov = (OpcValue)hda_params.m_pOPCValues[j]; //{8.0.0.5}
                    cmd._OPC_HDA_Values.Add(new OpcValue(ov.Value, ov.Quality, ov.Time)); //{9.0.0.6}
                }//for
                hda_params.m_pOPCValues.Clear(); //{11.0.0.7}
                if (i > 0 || (i == 0 && cmd._LastUpdateValCnt == -1)) //{13.0.0.8}
                {//{14.0.0.9}
                    cmd._is_ready = true; //{16.0.0.10}
                }//if
                    cmd._LastUpdateValCnt = i; //{17.0.0.11}
            }//method

        /// <summary>
        /// Читает информацию об архивах прибора
        /// </summary>
        /// <param name="CopyCurrentInfoToPrevInfo">1 - будет заполнено поле структуры Archive_info._prev_info, иначе - нет</param>
        /// <returns>1 - при успешном выполнении команды, 0 - иначе</returns>
        public int ReadAllArchiveInfo(int CopyCurrentInfoToPrevInfo) //{0.0.1.0}
            {
                AddLogString(string.Format("Чтение информации об архиве...({0} №{1})", _StrDeviceTypeName, _NetAddress)); //{2.0.1.0}
                int iRes = _Vkt8.ReadAllArchiveInfo(CopyCurrentInfoToPrevInfo); //{9.0.1.1}
                // The time is stamped whatever the result, so a failed read also restarts the
                // two-minute interval.
                _LastReadArchInfoTime = DateTime.Now; //{10.0.1.2}
                return iRes; //{12.0.1.3}
            }

        /// <summary>
        /// Обработка информации об архиве
        /// </summary>
        /// <returns>1-в случае успеха, т.е. информация об архиве измениласт, иначе - 0</returns>
        public int IsArchRangeInfoChanged() //{0.0.1.0}
            {
                return _Vkt8.IsArchRangeInfoChanged(); //{2.0.1.1}
        }

        /// <summary>
        /// Чтение короткой конфигурации с УСПГ
        /// </summary>
        /// <param name="DataBase">Номер базы данных</param>
        /// <returns>1 - в случае успешного выполнения, 0 - иначе</returns>
        public int ReadShortConfig(int DataBase) //{0.0.1.0}
        {
            // DataBase is 0-based while the log counts from 1, so base 0 is logged as 'база 1'.
            AddLogString(string.Format("Чтение короткой конфигурации (база {0})...({1} №{2})", DataBase + 1, _StrDeviceTypeName, _NetAddress)); //{4.0.1.0}
            int iRes = _Vkt8.ReadShortConfig_RAM(DataBase); //{13.0.1.1}
            return iRes; //{17.0.1.2}
        }//Read ShortConfig

        /// <summary>
        /// Чтение подписанных параметров
        /// </summary>
        /// <returns>1 - ВСЕГДА!!!!!! для того чтобы не терялась связь с устройством</returns>
        public int ReadSubscribeValues() //{0.0.1.0}
                                        {//{1.0.1.1}
            if (_Status != Status.WORK) {
                return 1; //{3.0.1.2}
            }
            // Each current source that has items and a nonzero minimum interval is re-read once
            // that interval has passed since its last successful read. Example: _MinInterval 5 s
            // and last read at 12:00:00: at 12:00:04 nothing happens, at 12:00:05 the group is
            // re-read.
            for (int i = 0; i < (int)Vkt8.BIG_SOURCE_NAME.SIZE; i++) //{5.0.1.3}
                    {//{6.0.1.4}
                if (_ItemAttributesVkt8Command_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesVkt8Command_Current[i]._AttributesArray.GetCount() > 0) //{8.0.1.5}
                            {//{9.0.1.6}
                    TimeSpan diff = DateTime.Now - _ItemAttributesVkt8Command_Current[i]._LastTime; //{12.0.1.8}

                    if (diff >= _ItemAttributesVkt8Command_Current[i]._MinInterval) //{15.0.1.9}
                                    {//{16.0.1.10}
                        int iRes = 1; //{18.0.1.11}
                        // Only these sources are read from the device. For any other source iRes
                        // stays 1, so its _LastTime advances without an exchange.
                        switch ((Vkt8.BIG_SOURCE_NAME)i) //{19.0.1.12}
                                            {//{20.0.1.13}
                                case Vkt8.BIG_SOURCE_NAME.COMMON: //{21.0.1.14}
                                case Vkt8.BIG_SOURCE_NAME.PIPE_W: //{23.0.1.15}
                                case Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W: //{25.0.1.16}
                                case Vkt8.BIG_SOURCE_NAME.PIPE_G: //{27.0.1.17}
                                case Vkt8.BIG_SOURCE_NAME.EXT_PAR_W: //{29.0.1.18}
                                case Vkt8.BIG_SOURCE_NAME.EXT_PAR_G: //{31.0.1.19}
                                    iRes = ReReadDataGroupByType((Vkt8.BIG_SOURCE_NAME)i); //{33.0.1.20}
                                    break; //{34.0.1.21}
                        }//switch
                        // _LastTime moves only after a successful read. A failed read drops the
                        // connection, sets SKIP and skips the remaining sources, yet the method
                        // still returns 1.
                        if (iRes != 0) //{35.0.1.22}
                                        {//{36.0.1.23}
                            _ItemAttributesVkt8Command_Current[i]._LastTime = DateTime.Now; //{38.0.1.24}
                        }
                                        else //{40.0.1.25}
                                        {//{41.0.1.26}
                            _connectionStatus.m_Value = 0; //44.0.1.27
                            _Status = Status.SKIP; //{45.0.1.28}
                            return 1; //{47.0.1.30}
                        }//if
                    }//if
                }//if
            }//for
            return 1; //{50.0.1.31}
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4PipeW(ItemAttributesVkt8 iAttr) //{0.0.1.0}
                {//{1.0.1.1}
            // Current values come from the device component. Archive and log items have no DA
            // value and answer with a hint text and BadCommFailure, because their data are
            // delivered through HDA queries. Any other archive type gives 0 with Bad quality.
            switch (iAttr._ArchType) //{2.0.1.2}
                    {//{3.0.1.3}
                        case Vkt8.ARCHIVE_TYPE.CURRENT: //{5.0.1.4}
                            return _Vkt8.GetOpcValueByItem4PipeW((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind); //{21.0.1.5}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR: //{23.0.1.6}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY: //{25.0.1.7}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH: //{27.0.1.8}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC: //{29.0.1.9}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER: //{31.0.1.10}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD: //{33.0.1.11}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS: //{35.0.1.12}
                            return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now); //{37.0.1.13}
                        default: //{39.0.1.14}
                            return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now); //{41.0.1.15}
        }//switch
        }


        /// <summary/>
        public OpcValue GetOpcValueByItem4PipeG(ItemAttributesVkt8 iAttr) //{0.0.1.0}
                {//{1.0.1.1}
            // Same rules as GetOpcValueByItem4PipeW, for pipelines 5-8.
            switch (iAttr._ArchType) //{2.0.1.2}
                    {//{3.0.1.3}
                        case Vkt8.ARCHIVE_TYPE.CURRENT: //{5.0.1.4}
                            return _Vkt8.GetOpcValueByItem4PipeG((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind); //{21.0.1.5}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR: //{23.0.1.6}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY: //{25.0.1.7}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH: //{27.0.1.8}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC: //{29.0.1.9}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER: //{31.0.1.10}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD: //{33.0.1.11}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS: //{35.0.1.12}
                            return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now); //{37.0.1.13}
                        default: //{39.0.1.14}
                            return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now); //{41.0.1.15}
        }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4ArchChangeBd(ItemAttributesVkt8 iAttr) //{0.0.1.0}
                {//{0.0.1.1}
                    // Change-log items have no DA value and are read only through HDA.
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now); //{0.0.1.2}
                }

        /// <summary/>
        public OpcValue GetOpcValueByItem4ArchAdminEvents(ItemAttributesVkt8 iAttr) //{0.0.1.0}
                {//{0.0.1.1}
                    // Admin-event items have no DA value and are read only through HDA.
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now); //{0.0.1.2}
                }

        /// <summary>
        /// Чтение синхронного запроса записи архива
        /// </summary>
        /// <param name="hda_params">параметы чтения записи из архива</param>
        /// <returns>1 - в случае успеха</returns>
        public int ReadArchiveRecord(THDAParams hda_params) //{0.0.1.0}
                            {
                // The log says 'по теплу' when m_IsWarm is positive and 'по газу' otherwise,
                // followed by the date parts of m_Date4Write.
                AddLogString(string.Format("Чтение архива {0} (тип {1}, файл {2}, запись {3}, дата {4}.{5}.{6} {7}:{8}:{9})...({10} №{11})", hda_params.m_IsWarm > 0 ? "по теплу" : "по газу", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, hda_params.m_Date4Write.Year, hda_params.m_Date4Write.Month, hda_params.m_Date4Write.Day, hda_params.m_Date4Write.Hour, hda_params.m_Date4Write.Minute, hda_params.m_Date4Write.Second, _StrDeviceTypeName, _NetAddress)); //{43.0.1.0}
                return _Vkt8.ReadArchiveRecord(hda_params); //{82.0.1.1}
            }

        /// <summary>
        /// Чтение асинхронного запроса записи архива
        /// </summary>
        /// <param name="hda_params">параметры, для чтения</param>
        /// <returns>1 - в случае успеха</returns>
        public int ReadAsyncArchiveRecord(THDAParams hda_params) //{0.0.1.0}
                            {
                AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress)); //{32.0.1.0}
                return _Vkt8.ReadAsyncArchiveRecord(hda_params); //{57.0.1.1}
            }


        /// <summary/>
        public int ReadCurrentRecordWarm() //{0.0.1.0}
                        {
                AddLogString(string.Format("Чтение текущей записи по теплу ({0} №{1})", _StrDeviceTypeName, _NetAddress)); //{1.0.1.0}
                return _Vkt8.ReadCurrentRecordWarm(); //{30.0.1.1}
            }

        /// <summary/>
        public int ReadCurrentRecordGas() //{0.0.1.0}
                            {
                AddLogString(string.Format("Чтение текущей записи по газу ({0} №{1})", _StrDeviceTypeName, _NetAddress)); //{1.0.1.0}
                return _Vkt8.ReadCurrentRecordGas(); //{30.0.1.1}
            }


        /// <summary>
        /// Same as GetItemRequiredOperation for the hourly, daily, ten-day, monthly and register
        /// archives, which also need the source, the warm or gas side and the unit type. No source
        /// filter is applied here.
        /// </summary>
        private THDAParams GetItemRequiredOperation4RegularArchive(ClientCommand cmd) {
            byte PrevAdvisingNow = (byte)0; //{0.0.5.0}
            THDAParams hda_params = new THDAParams(); //{1.0.5.1}
            ItemAttributesVkt8 iAttr = (ItemAttributesVkt8)cmd._iAttr; //{2.0.5.2}

            hda_params.m_IsMustRead = 0; //{4.0.5.3}
            hda_params.m_IsMustUpdate = 0; //{5.0.5.4}
            hda_params.m_pOPCValues = new ArrayList(); //{6.0.5.5}
            // The write date starts as the default DateTime, and ReadArchiveRecord logs whatever
            // it holds.
            hda_params.m_Date4Write = new DateTime(); //{7.0.5.6}
            hda_params.m_StartTime = cmd._startTime; //{10.0.5.7}
            hda_params.m_EndTime = cmd._endTime; //{15.0.5.8}
            hda_params.m_ArchType = (UInt16)iAttr._ArchType; //{18.0.5.9}
            hda_params.m_FileNo = 0; //{19.0.5.10}
            hda_params.m_RecNo = 0; //{20.0.5.11}
            hda_params.m_iBigSourceName = (int)iAttr._bigSourceName; //{21.0.5.12}
            hda_params.m_iType = iAttr._ItemType; //{22.0.5.13}
            hda_params.m_ItemNumber = iAttr._ItemNumber; //{23.0.5.14}
            hda_params.m_pKind = iAttr._DriverItem._options.Kind; //{24.0.5.15}
            hda_params.m_IsAdvise = cmd._type == ClientCommand.TType.Advise ? (byte)(1) : (byte)(0); //{27.0.5.16}
            hda_params.m_IsHDAMandatoryFinished = (byte)(cmd._IsHDAMandatoryFinished); //{30.0.5.17}
            hda_params.m_IsAdvisingNow = (byte)(cmd._IsAdvisingNow); //{31.0.5.18}
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec; //{32.0.5.19}
            hda_params.m_LastHDATime = cmd._LastHDATime; //{33.0.5.20}
            hda_params.m_IsWarm = iAttr._IsWarm; //{36.0.5.21}
            hda_params.m_UnitType = iAttr._UnitType; //{37.0.5.22}

            PrevAdvisingNow = (byte)(hda_params.m_IsAdvisingNow); //{51.0.5.23}
            _Vkt8.GetItemRequiredOperation4RegularArchive(hda_params); //{54.0.5.24}
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished; //{57.0.5.25}
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow; //{58.0.5.26}
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec; //{59.0.5.27}
            cmd._LastHDATime = hda_params.m_LastHDATime; //{60.0.5.28}
            // As in GetItemRequiredOperation, a flipped advising state makes the next WorkLoop
            // rebuild the HDA lists.
            if (PrevAdvisingNow != hda_params.m_IsAdvisingNow) //{63.0.5.29}
                {
                _HDACommandChangeCnt++; //{65.0.5.30}
                }
            return hda_params; //{67.0.5.31}
        }


        /// <summary>
        /// Продолжение разбора информационных переменных по теплу после того, как узнали, что это именно они
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Атрибуты</param>
        /// <param name="kind">Данные разбора</param>
        public void ParseWarm(DriverItem item, ItemAttributesVkt8 iAttr, string kind) { //{0.0.1.0}
            // 'DateTime' is the timestamp of the warm pipeline group, with item number 0 and type
            // 0. For 'Pipe_', 'WarmInput_' and 'ExtParam_' the prefix is removed before the rest
            // is parsed. Any other name leaves the source and codes untouched.
            if (kind == "DateTime") //{2.0.1.1}
                {
                iAttr._ItemNumber = 0; //{5.0.1.2}
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_W; //{8.0.1.3}
                iAttr._UnitType = UNIT_TYPE.UNIT_WARM_PIPE; //{11.0.1.4}
                iAttr._ItemType = 0; //14.0.1.5
                }//if
            else if (kind.StartsWith("Pipe_")) //{16.0.1.6}
                {
                string prefix = "Pipe_"; //{18.0.1.7}
                kind = kind.Remove(0, prefix.Length); //{19.0.1.8}
                ParseWarm_OnePipe(item, iAttr, kind); //{22.0.1.9}
                }//if
            else if (kind.StartsWith("WarmInput_")) //{24.0.1.10}
                {
                string prefix = "WarmInput_"; //{26.0.1.11}
                kind = kind.Remove(0, prefix.Length); //{27.0.1.12}
                ParseWarm_OneWarmInput(item, iAttr, kind); //{30.0.1.13}
                }//if
            else if (kind.StartsWith("ExtParam_")) //{32.0.1.14}
                {
                string prefix = "ExtParam_"; //{34.0.1.15}
                kind = kind.Remove(0, prefix.Length); //{35.0.1.16}
                ParseExtParam(item, iAttr, kind, true); //{38.0.1.17}
                }//if
        }

        /// <summary>
        /// Продолжение разбора информационных переменных по газу после того, как узнали, что это именно они
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Атрибуты</param>
        /// <param name="kind">Данные разбора</param>
        public void ParseGas(DriverItem item, ItemAttributesVkt8 iAttr, string kind) { //{0.0.1.0}
            // Same layout as ParseWarm for the gas side, except that there are no warm inputs.
            if (kind == "DateTime") //{2.0.1.1}
                {
                iAttr._ItemNumber = 0; //{5.0.1.2}
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_G; //{8.0.1.3}
                iAttr._UnitType = UNIT_TYPE.UNIT_GAS_PIPE; //{11.0.1.4}
                iAttr._ItemType = 0; //14.0.1.5
                }//if
            else if (kind.StartsWith("Pipe_")) //{16.0.1.6}
                {
                string prefix = "Pipe_"; //{18.0.1.7}
                kind = kind.Remove(0, prefix.Length); //{19.0.1.8}
                ParseGas_OnePipe(item, iAttr, kind); //{22.0.1.9}
                }//if
            else if (kind.StartsWith("ExtParam_")) //{24.0.1.10}
                {
                string prefix = "ExtParam_"; //{26.0.1.11}
                kind = kind.Remove(0, prefix.Length); //{27.0.1.12}
                ParseExtParam(item, iAttr, kind, false); //{30.0.1.13}
                }//if
        }
        /// <summary>
        /// Разбор данных по теплу по одному трубопроводу
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Данные переменной</param>
        /// <param name="kind">Параметры (содержит ТУРБОПРОВОД.ТИП ПРИБОРА ИЗМЕРЕНИЯ.КИНД)</param>
        public void ParseWarm_OnePipe(DriverItem item, ItemAttributesVkt8 iAttr, string kind) { //{0.0.1.0}
            // kind is '<number>.<name>' with a 1-based number. Example: '3.Vmax' gives item number
            // 2 and type 11. Without a dot, Substring throws ArgumentOutOfRangeException, and a
            // non-numeric number throws FormatException. The number is not range-checked here.
            int iIndex = kind.IndexOf("."); //{1.0.1.1}
            iAttr._UnitType = UNIT_TYPE.UNIT_WARM_PIPE; //{3.0.1.2}
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_W; //{6.0.1.3}
            string strNumber = kind.Substring(0, iIndex); //{9.0.1.4}
            kind = kind.Remove(0, iIndex + 1); //{10.0.1.5}
            iAttr._ItemNumber = int.Parse(strNumber) - 1; //{13.0.1.6}
            // The type codes go to the device component as they are and do not follow the case
            // order: 'F' is 18 while the totals take 16 and 17. An unknown name leaves _ItemType
            // unchanged.
            switch (kind) //{14.0.1.7}
                {
                    case "WiNum": //{15.0.1.8}
                        iAttr._ItemType = 1; //18.0.1.9
                        break; //{19.0.1.10}
                    case "T": //{20.0.1.11}
                        iAttr._ItemType = 2; //23.0.1.12
                        break; //{24.0.1.13}
                    case "Tmin": //{25.0.1.14}
                        iAttr._ItemType = 3; //28.0.1.15
                        break; //{29.0.1.16}
                    case "Tmax": //{30.0.1.17}
                        iAttr._ItemType = 4; //33.0.1.18
                        break; //{34.0.1.19}
                    case "P": //{35.0.1.20}
                        iAttr._ItemType = 5; //38.0.1.21
                        break; //{39.0.1.22}
                    case "Pmin": //{40.0.1.23}
                        iAttr._ItemType = 6; //43.0.1.24
                        break; //{44.0.1.25}
                    case "Pmax": //{45.0.1.26}
                        iAttr._ItemType = 7; //48.0.1.27
                        break; //{49.0.1.28}
                    case "V": //{50.0.1.29}
                        iAttr._ItemType = 8; //53.0.1.30
                        break; //{54.0.1.31}
                    case "M": //{55.0.1.32}
                        iAttr._ItemType = 9; //58.0.1.33
                        break; //{59.0.1.34}
                    case "Vmin": //{60.0.1.35}
                        iAttr._ItemType = 10; //63.0.1.36
                        break; //{64.0.1.37}
                    case "Vmax": //{65.0.1.38}
                        iAttr._ItemType = 11; //68.0.1.39
                        break; //{69.0.1.40}
                    case "Vots": //{70.0.1.41}
                        iAttr._ItemType = 12; //73.0.1.42
                        break; //{74.0.1.43}
                    case "Vsost": //{75.0.1.44}
                        iAttr._ItemType = 13; //78.0.1.45
                        break; //{79.0.1.46}
                    case "Vsost1": //{80.0.1.47}
                        iAttr._ItemType = 14; //83.0.1.48
                        break; //{84.0.1.49}
                    case "Vapp": //{85.0.1.50}
                        iAttr._ItemType = 15; //88.0.1.51
                        break; //{89.0.1.52}
                    case "F": //{90.0.1.53}
                        iAttr._ItemType = 18; //93.0.1.54
                        break; //{94.0.1.55}
                    case "ItogV": //{95.0.1.56}
                        iAttr._ItemType = 16; //98.0.1.57
                        break; //{99.0.1.58}
                    case "ItogM": //{100.0.1.59}
                        iAttr._ItemType = 17; //103.0.1.60
                        break; //{104.0.1.61}
                    default: //{105.0.1.62}
                        break; //{106.0.1.63}
                }//switch

        }
        /// <summary>
        /// Разбор данных по газу по одному трубопроводу
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Данные переменной</param>
        /// <param name="kind">Параметры (содержит ТУРБОПРОВОД.ТИП ПРИБОРА ИЗМЕРЕНИЯ.КИНД)</param>
        public void ParseGas_OnePipe(DriverItem item, ItemAttributesVkt8 iAttr, string kind) { //{0.0.1.0}
            // The same '<number>.<name>' rules as ParseWarm_OnePipe apply. Example: '1.Vr' gives
            // item number 0 and type 9.
            int iIndex = kind.IndexOf("."); //{1.0.1.1}
            iAttr._UnitType = UNIT_TYPE.UNIT_GAS_PIPE; //{3.0.1.2}
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_G; //{6.0.1.3}
            string strNumber = kind.Substring(0, iIndex); //{9.0.1.4}
            kind = kind.Remove(0, iIndex + 1); //{10.0.1.5}
            iAttr._ItemNumber = int.Parse(strNumber) - 1; //{13.0.1.6}
            // Codes here run from 1 to 25, with no 0. An unknown name leaves _ItemType unchanged.
            switch (kind) //{14.0.1.7}
                {
                    case "T": //{15.0.1.8}
                        iAttr._ItemType = 1; //18.0.1.9
                        break; //{19.0.1.10}
                    case "Tmin": //{20.0.1.11}
                        iAttr._ItemType = 2; //23.0.1.12
                        break; //{24.0.1.13}
                    case "Tmax": //{25.0.1.14}
                        iAttr._ItemType = 3; //28.0.1.15
                        break; //{29.0.1.16}
                    case "Pa": //{30.0.1.17}
                        iAttr._ItemType = 4; //33.0.1.18
                        break; //{34.0.1.19}
                    case "Pi": //{35.0.1.20}
                        iAttr._ItemType = 5; //38.0.1.21
                        break; //{39.0.1.22}
                    case "dP": //{40.0.1.23}
                        iAttr._ItemType = 6; //43.0.1.24
                        break; //{44.0.1.25}
                    case "Pmin": //{45.0.1.26}
                        iAttr._ItemType = 7; //48.0.1.27
                        break; //{49.0.1.28}
                    case "Pmax": //{50.0.1.29}
                        iAttr._ItemType = 8; //53.0.1.30
                        break; //{54.0.1.31}
                    case "Vr": //{55.0.1.32}
                        iAttr._ItemType = 9; //58.0.1.33
                        break; //{59.0.1.34}
                    case "Vnu": //{60.0.1.35}
                        iAttr._ItemType = 10; //63.0.1.36
                        break; //{64.0.1.37}
                    case "Vrds": //{65.0.1.38}
                        iAttr._ItemType = 11; //68.0.1.39
                        break; //{69.0.1.40}
                    case "Vmin": //{70.0.1.41}
                        iAttr._ItemType = 12; //73.0.1.42
                        break; //{74.0.1.43}
                    case "Vmax": //{75.0.1.44}
                        iAttr._ItemType = 13; //78.0.1.45
                        break; //{79.0.1.46}
                    case "Vots": //{80.0.1.47}
                        iAttr._ItemType = 14; //83.0.1.48
                        break; //{84.0.1.49}
                    case "Vapp": //{85.0.1.50}
                        iAttr._ItemType = 15; //88.0.1.51
                        break; //{89.0.1.52}
                    case "Vrdsns": //{90.0.1.53}
                        iAttr._ItemType = 16; //93.0.1.54
                        break; //{94.0.1.55}
                    case "C": //{95.0.1.56}
                        iAttr._ItemType = 17; //98.0.1.57
                        break; //{99.0.1.58}
                    case "CO2": //{100.0.1.59}
                        iAttr._ItemType = 18; //103.0.1.60
                        break; //{104.0.1.61}
                    case "N2": //{105.0.1.62}
                        iAttr._ItemType = 19; //108.0.1.63
                        break; //{109.0.1.64}
                    case "R0": //{110.0.1.65}
                        iAttr._ItemType = 20; //113.0.1.66
                        break; //{114.0.1.67}
                    case "NonCalcTime": //{115.0.1.68}
                        iAttr._ItemType = 21; //118.0.1.69
                        break; //{119.0.1.70}
                    case "ItogVr": //{120.0.1.71}
                        iAttr._ItemType = 22; //123.0.1.72
                        break; //{124.0.1.73}
                    case "ItogVnu": //{125.0.1.74}
                        iAttr._ItemType = 23; //128.0.1.75
                        break; //{129.0.1.76}

                    case "ItogVrds": //{130.0.1.77}
                        iAttr._ItemType = 24; //133.0.1.78
                        break; //{134.0.1.79}
                    case "ItogNonCalcTime": //{135.0.1.80}
                        iAttr._ItemType = 25; //138.0.1.81
                        break; //{139.0.1.82}
                    default: //{140.0.1.83}
                        break; //{141.0.1.84}
                }//switch

        }
        /// <summary>
        /// Разбор данных по теплу по одному тепловому вводу
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Данные переменной</param>
        /// <param name="kind">Параметры (содержит НОМЕР ВВОДА.КИНД)</param>
        public void ParseWarm_OneWarmInput(DriverItem item, ItemAttributesVkt8 iAttr, string kind) { //{0.0.1.0}
            // Warm input kinds follow the same '<number>.<name>' rules. Example: '2.Q' gives item
            // number 1 and type 2.
            int iIndex = kind.IndexOf("."); //{1.0.1.1}
            iAttr._UnitType = UNIT_TYPE.UNIT_WARM_INPUT; //{3.0.1.2}
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W; //{6.0.1.3}
            string strNumber = kind.Substring(0, iIndex); //{9.0.1.4}
            kind = kind.Remove(0, iIndex + 1); //{10.0.1.5}
            iAttr._ItemNumber = int.Parse(strNumber) - 1; //{13.0.1.6}
            switch (kind) //{14.0.1.7}
                {
                    case "dT": //{15.0.1.8}
                        iAttr._ItemType = 0; //18.0.1.9
                        break; //{19.0.1.10}
                    case "dM": //{20.0.1.11}
                        iAttr._ItemType = 1; //23.0.1.12
                        break; //{24.0.1.13}
                    case "Q": //{25.0.1.14}
                        iAttr._ItemType = 2; //28.0.1.15
                        break; //{29.0.1.16}
                    case "NonCalcTime": //{30.0.1.17}
                        iAttr._ItemType = 3; //33.0.1.18
                        break; //{34.0.1.19}
                    case "NSdT": //{35.0.1.20}
                        iAttr._ItemType = 4; //38.0.1.21
                        break; //{39.0.1.22}
                    case "NSdisb": //{40.0.1.23}
                        iAttr._ItemType = 5; //43.0.1.24
                        break; //{44.0.1.25}
                    case "NSQ": //{45.0.1.26}
                        iAttr._ItemType = 6; //48.0.1.27
                        break; //{49.0.1.28}
                    case "ItogdM": //{50.0.1.29}
                        iAttr._ItemType = 7; //53.0.1.30
                        break; //{54.0.1.31}
                    case "ItogQ": //{55.0.1.32}
                        iAttr._ItemType = 8; //58.0.1.33
                        break; //{59.0.1.34}
                    case "ItogNonCalcTime": //{60.0.1.35}
                        iAttr._ItemType = 9; //63.0.1.36
                        break; //{64.0.1.37}
                    default: //{65.0.1.38}
                        break; //{66.0.1.39}
                }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4WarmInput(ItemAttributesVkt8 iAttr) //{0.0.1.0}
                {
            // Same rules as GetOpcValueByItem4PipeW, for warm inputs.
            switch (iAttr._ArchType) //{1.0.1.1}
                    {
                        case Vkt8.ARCHIVE_TYPE.CURRENT: //{4.0.1.2}
                            return _Vkt8.GetOpcValueByItem4WarmInput((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind); //{20.0.1.3}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR: //{22.0.1.4}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY: //{24.0.1.5}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH: //{26.0.1.6}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC: //{28.0.1.7}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER: //{30.0.1.8}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD: //{32.0.1.9}
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS: //{34.0.1.10}
                            return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now); //{36.0.1.11}
                        default: //{38.0.1.12}
                            return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now); //{40.0.1.13}
                    }//switch
                }

        /// <summary>
        /// Продолжение разбора информационных дополнительых переменных для ТВ, ГВ после того, как узнали, что это именно они
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Атрибуты</param>
        /// <param name="kind">Данные разбора</param>
        /// <param name="IsWarm">По теплу или газу</param>
        public void ParseExtParam(DriverItem item, ItemAttributesVkt8 iAttr, string kind, Boolean IsWarm) //{0.0.1.0}
            {
            // The same '<number>.<name>' rules apply; IsWarm alone picks the warm or gas source
            // and unit type. Example: '4.NSmax' gives item number 3 and type 2.
            int iIndex = kind.IndexOf("."); //{1.0.1.1}
            if (IsWarm) //{3.0.1.2}
                    {
                iAttr._UnitType = UNIT_TYPE.UNIT_EXT_PARAM_WARM; //{5.0.1.3}
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.EXT_PAR_W; //{8.0.1.4}
                }//if
                    else //{9.0.1.5}
                    {
                iAttr._UnitType = UNIT_TYPE.UNIT_EXT_PARAM_GAS; //{11.0.1.6}
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.EXT_PAR_G; //{14.0.1.7}
                }//else
            string strNumber = kind.Substring(0, iIndex); //{15.0.1.8}
            kind = kind.Remove(0, iIndex + 1); //{16.0.1.9}
            iAttr._ItemNumber = int.Parse(strNumber) - 1; //{19.0.1.10}
            switch (kind) //{20.0.1.11}
                {
                    case "Value": //{21.0.1.12}
                        iAttr._ItemType = 0; //24.0.1.13
                        break; //{25.0.1.14}
                    case "NSmin": //{26.0.1.15}
                        iAttr._ItemType = 1; //29.0.1.16
                        break; //{30.0.1.17}
                    case "NSmax": //{31.0.1.18}
                        iAttr._ItemType = 2; //34.0.1.19
                        break; //{35.0.1.20}
                    case "NSots": //{36.0.1.21}
                        iAttr._ItemType = 3; //39.0.1.22
                        break; //{40.0.1.23}
                    default: //{41.0.1.24}
                        break; //{42.0.1.25}
                }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4ExtPar(ItemAttributesVkt8 iAttr, Boolean IsWarm) //{0.0.1.0}
            {//{1.0.1.1}
                // Same rules as GetOpcValueByItem4PipeW; IsWarm picks the warm or gas extra
                // parameters.
                switch (iAttr._ArchType) //{2.0.1.2}
                {//3.0.1.3}
                    case Vkt8.ARCHIVE_TYPE.CURRENT://{5.0.1.4}
                        return _Vkt8.GetOpcValueByItem4ExtPar((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind, IsWarm); //{21.0.1.5}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR://{23.0.1.6}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY://{25.0.1.7}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH://{27.0.1.8}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC://{29.0.1.9}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER://{31.0.1.10}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD://{33.0.1.11}
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS://{35.0.1.12}
                        return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now); //{37.0.1.13}
                    default://{39.0.1.14}
                        return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now); //{41.0.1.15}
                }//switch
            }

        #endregion

        /// <inheritdoc />
        public override void RemoveChildByDevice(IDriverElement element) {
            int i = 0;
            for(i = 0;i < _attributesArrayAll_Current.GetCount();i = i + 1) {//{2.0.3.1}
                ItemAttributesVkt8 iAttr = _attributesArrayAll_Current.GetAt(i); //{5.0.3.2}
                if (iAttr._DriverItem == element) {//{8.0.3.3}
                    _attributesArrayAll_Current.Remove(iAttr);//{10.0.3.4}
                    // Setting i to -1 marks a match, because a loop that runs to the end leaves i
                    // at the count, which is never below 0. The archive array is searched only
                    // when the current one had no match, since each item sits in exactly one of
                    // them. Only the first matching entry is removed.
                    i = -1; //11.0.3.5
                    break; //{12.0.3.6}
                }//if
            }//for last atribs
            if (i >= 0) //{13.0.3.7}
                {//{14.0.3.8}
                for(i = 0;i < _attributesArrayAll_Archive.GetCount();i = i + 1) {//{16.0.3.9}
                    ItemAttributesVkt8 iAttr = _attributesArrayAll_Archive.GetAt(i); //{19.0.3.10}
                    if (iAttr._DriverItem == element) {//{22.0.3.11}
                        _attributesArrayAll_Archive.Remove(iAttr); //{24.0.3.12}
                        i = -1; //25.0.3.13
                        break; //{26.0.3.14}
                    }//if
                }//for archive atribs
            }//if
        }
    }
}
