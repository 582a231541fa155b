/*
 * Drives one ВКТ-8 meter for an OPC server by turning configured item Kind strings into
 * ItemAttributesVkt8 records (source group, archive type, item type, item number), which go into
 * either the current array or the archive array. GetConnect resets the cycle counters and runs a
 * fixed chain of reads through the CVkt8Device component. It switches _Status to WORK only when
 * every read in that chain succeeds. While in WORK, WorkLoop regroups items by source whenever its
 * change counters differ from their saved values, then answers DA client commands, HDA commands
 * and periodic subscription reads in that order. Any device failure in GetConnect, the HDA refresh
 * or a subscription read sets the connection status to 0 and _Status to SKIP. The shared counters
 * (_OnChangeCnt, _ChildrenCnt, _HDACommandChangeCnt and their previous copies) are what tie
 * parsing, regrouping and command execution together.
 */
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
        public Globals.CModbusManager.TIOParameters _io;
        /// <summary>
        /// Компонента драйвера, общающаяся с прибором
        /// </summary>
        public Vkt8.CVkt8Device _Vkt8;
        /// <summary>
        /// Таймстамп регистрации
        /// </summary>
        private DateTime _RegTime = DateTime.Now;
        /// <summary>
        /// Счетчик числа успешных подключений к УСПГ
        /// </summary>
        private int _SuccessConnectCnt;

        /// <summary/>
        private int _CurrentRecordWasRead_W;

        /// <summary/>
        private int _CurrentRecordWasRead_G;

        /// <summary>
        /// СОбытие, сигнализирующее подключения к УСПГ
        /// </summary>
        public ManualResetEvent _deviceConnected = new ManualResetEvent(false);

        /// <summary/>
        public DateTime _ConnectedTime = new DateTime();

        /// <summary/>
        public DateTime _LastReadArchInfoTime = new DateTime();

        /// <summary/>
        public ulong _need_read_hda_cmd_immediatelly_cnt;

        /// <summary/>
        public ulong _hda_cmd_cnt;

        /// <summary/>
        public ulong _HDACommandsInUse;

        /// <summary/>
        public ulong _subscribed_da_cnt;

        /// <summary/>
        public ItemAttributesVkt8Array _attributesArrayAll_Current = new ItemAttributesVkt8Array();

        /// <summary/>
        public ItemAttributesVkt8Command[] _ItemAttributesVkt8Command_Current = new ItemAttributesVkt8Command[(int)Vkt8.BIG_SOURCE_NAME.SIZE];

        /// <summary/>
        public ItemAttributesVkt8Array _attributesArrayAll_Archive = new ItemAttributesVkt8Array();

        /// <summary/>
        public ItemAttributesVkt8Command[] _ItemAttributesVkt8Command_Archive = new ItemAttributesVkt8Command[(int)Vkt8.BIG_SOURCE_NAME.SIZE];

        /// <summary/>
        public ClientCommandArray[] _cmd_array_hda = new ClientCommandArray[(int)Vkt8.BIG_SOURCE_NAME.SIZE];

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
            // _StrDeviceTypeName appears in every log line this class writes. _SuccessConnectCnt
            // starts at 0, which makes the first GetConnect pass 1 to ClearData and every later
            // one pass 0.
            _StrDeviceTypeName = "ВКТ-8";
            _SuccessConnectCnt = 0;
            int i2 = 0;
            // Every slot of the three per-source arrays gets an object, so the regrouping and
            // command loops can Clear and Add by source index without null checks. The arrays are
            // sized by SIZE, which is also the bound of every loop over sources here.
            for(int i3 = _ItemAttributesVkt8Command_Current.Length; i2 < i3; i2 = i2 + 1)
                {
                    _ItemAttributesVkt8Command_Current[i2] = new ItemAttributesVkt8Command();
                }
            int i4 = 0;
            for(int i5 = _ItemAttributesVkt8Command_Archive.Length; i4 < i5; i4 = i4 + 1)
                {
                    _ItemAttributesVkt8Command_Archive[i4] = new ItemAttributesVkt8Command();
                }
            int i6 = 0;
            for(int i7 = _cmd_array_hda.Length; i6 < i7; i6 = i6 + 1)
                {
                    _cmd_array_hda[i6] = new ClientCommandArray();
                }
            // InitVkt8Driver reads base fields such as _inBuffer, _connectionStatus and
            // _NetAddress. In C# the base constructor has already run by this point, so those
            // fields hold whatever the base left in them.
            InitVkt8Driver();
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
            _io = new Globals.CModbusManager.TIOParameters();
            _io.m_RxBinBuf = _inBuffer;
            _io.m_RxBinLen = _nBytesRead;
            _io.m_TxBinBuf = _outBuffer;
            _io.m_TxBinLen = _poketLength;
            _io.m_IsConnected = _connectionStatus;
            // The cast to byte keeps only the low 8 bits of _NetAddress. For example, 300 becomes
            // 44. GetConnect repeats this assignment because ParseItemAttributes can change
            // _NetAddress after construction, when a Connection item is parsed.
            _io.m_NetNum = (byte)_NetAddress;
            _io.m_ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_RTU;
            _io.m_ModbusType = _ModbusType;
            _io.m_pService = _Services;
            // The component sends every query through this delegate, so all transmission goes
            // through TransmitBuffer and the buffers bound above.
            _io.m_pSendQueryTo = TransmitBuffer;
            _Vkt8 = new Vkt8.CVkt8Device(_io);
        }

        /// <summary>
        /// Создание элемента конфигурации для прибора
        /// </summary>
        /// <param name="options">Параметры элемента(из описания) </param>
        /// <param name="callback">Функции обратного вызова</param>
        /// <returns>Созданный элемент</returns>
        public override IDriverElement CreateVariableItem (IElementOptions options, IItemCallback callback)
            {
            IDriverElement element = null;
            // GetKindOfItem classifies the options. ITEM becomes a DriverItem_Common and GROUP
            // becomes a Group, both bound to _device. UNKNOWN and any other value throw
            // UserException, so the method never returns null.
            KindOfItem kindOfElm = GetKindOfItem(options);
            switch (kindOfElm)
                    {
                        case KindOfItem.UNKNOWN:
                            throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", options.Kind), _Services);
                        case KindOfItem.ITEM:
                            element = new DriverItem_Common(options, _driver, callback, _device, _Services);
                            break;
                        case KindOfItem.GROUP:
                            element = new Group(options, _driver, callback, _device, _Services);
                            break;
                        default:
                            throw new UserException(string.Format("Неизвестное kind=={0}", options.Kind), _Services);
                    }//switch
            return element;
            }

        /// <summary>
        /// Смена периода опроса переменной ОРС
        /// </summary>
        /// <param name="item">Переменная ОРС</param>
        /// <param name="interval">Новый интервал опроса</param>
        public override void ChangeSubscribeInterval(DriverItem item, TimeSpan interval)
        {
            // Returns at once. The polling period stays the one stored in _ParentSubscribePeriod
            // when the item was parsed from its 'Interval' property.
            return;
        }

        /// <summary>
        /// Сброс признака подключения к устройству
        /// </summary>
        public override void Clear()
        {
            // Only the connected event is reset. Counters, attribute arrays, command lists and
            // _Status are left as they are, and GetConnect sets the event again after its next
            // successful read chain.
            _deviceConnected.Reset();
        }
            
        /// <summary>
        /// Проверяет, можно ли разрывать связь с устройством
        /// </summary>
        /// <returns>1, если связь можно разорвать, иначе - 0</returns>
        public override int CheckReady4Disconnect()
        {
            // _HDACommandsInUse is the count SortHDAItems takes of pending Advise or HistoryRead
            // commands whose mandatory history part is not finished. Any such command blocks
            // disconnect. For example, 2 in use returns 0, and none returns 1.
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
            // Only ITEM kinds get attributes. Groups and unknown kinds throw. The returned object
            // is the one ParseItemAttributes built, and it has already been added to the current
            // or the archive array.
            KindOfItem kindOfElm = GetKindOfItem(item._options);
            if (kindOfElm == KindOfItem.UNKNOWN) throw new UserException(string.Format("Несоответствие категорий! Неизвестное kind=={0}", item._options.Kind), _Services);
            else if (kindOfElm == KindOfItem.GROUP) throw new UserException(string.Format("Недопустимый kind элемента {0}", item._options.Kind), _Services);
            else if (kindOfElm == KindOfItem.ITEM)
            {
                return ParseItemAttributes(item);
            }
            // Reached only when GetKindOfItem returns a value other than the three checked above.
            throw new UserException(string.Format("Неизвестное kind=={0}", item._options.Kind), _Services); 
        }

        /// <summary>
        /// Распознавание параметров переменной и заполнение ее атрибутов
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <returns>Сформированные атрибуты</returns>
        public ItemAttributesVkt8 ParseItemAttributes(DriverItem item)
        {
            // Kind is the dispatch key. Four fixed kinds describe the connection channel. Every
            // other kind must carry a DriverItem___ or Group___ prefix followed by a path under
            // AllVariables, or the method throws.
            string iKind = item._options.Kind;
            ItemAttributesVkt8 iAttr = new ItemAttributesVkt8(item);
            // A zero period means not subscribed. SortItemAttributesByCommand counts only nonzero
            // periods, so an item without an 'Interval' property is never polled by
            // ReadSubscribeValues.
            iAttr._DriverItem._ParentSubscribePeriod = TimeSpan.Zero;
            switch (iKind)
                {
                    case "Connection":
                        {
                            // When present, the NetAddress property overwrites the device's
                            // _NetAddress as a side effect, and the next GetConnect copies it into
                            // _io.m_NetNum. The cast assumes the property value is a boxed int.
                            IProperty prop_net_addr = item._options.Properties.Find("NetAddress");
                            if (prop_net_addr != null)
                                {
                                    _NetAddress = (int)prop_net_addr.Value;
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT;
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                                    iAttr._ItemType = 0; //28.0.1.10
                                }//if
                            else
                                {
                                    new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес' переменной 'Канал связи'!"), _Services);
                                    // Without the property, _NetAddress keeps its previous value
                                    // and the item still gets the same CURRENT connection
                                    // attributes as in the branch above.
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT;
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                                    iAttr._ItemType = 0; //43.0.1.15
                                }//else
                            break;
                        }//StatusNetAddr
                    // The modem kinds are net-state items with CURRENT. They therefore land
                    // in _attributesArrayAll_Current, which is the only array
                    // CheckBeforeModemConnect searches.
                    case "ModemConnected":
                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT;
                            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                            iAttr._ItemType = 1; //54.0.1.20
                            break;
                    case "Ready4Disconnect":
                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT;
                            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                            iAttr._ItemType = 1; //65.0.1.25
                            break;
                    // Within CONNECTION_PARAMS, _ItemType tells the connection items apart:
                    // Connection gets 0, ModemConnected and Ready4Disconnect both get 1, and
                    // CanDisconnect gets 3.
                    case "CanDisconnect":
                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT;
                            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS;
                            iAttr._ItemType = 3; //76.0.1.30
                            break;
                    default:
                        {
                            // переменные DriverItem или группа созданные пользователем
                            if (iKind.StartsWith("DriverItem___")) iKind = iKind.Replace("DriverItem___", "");
                            else if (iKind.StartsWith("Group___")) iKind = iKind.Replace("Group___", "");
                            else throw new UserException(string.Format("Ошибка выполнения ParseItemAttributes для переменной ({0})", item._options.Kind), _Services);

                            // String.Replace removes every occurrence of a prefix, not only the
                            // leading one, so the same text appearing again deeper in the path
                            // would also be cut. The first segment after the DriverItem___ or
                            // Group___ prefix picks the sub-parser.
                            if (iKind.StartsWith("AllVariables.DeviceInfo."))
                                {
                                    iKind = iKind.Replace("AllVariables.DeviceInfo.", "");
                                    // Device info items are always CURRENT. DA reads refresh them
                                    // through ReReadDataGroupByType, which for DEVICE_INFO rereads
                                    // the version information.
                                    ParseDeviceInfo(item, iAttr, iKind, Vkt8.ARCHIVE_TYPE.CURRENT);
                                }//if
                            else if (iKind.StartsWith("AllVariables.Common."))
                                    {
                                    iKind = iKind.Replace("AllVariables.Common.", "");
                                    // Common items are CURRENT in source COMMON. A DA read or
                                    // subscription of them makes ReReadDataGroupByType reread the
                                    // archive info.
                                    ParseCommon(item, iAttr, iKind, Vkt8.ARCHIVE_TYPE.CURRENT);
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
                                            iKind = iKind.Replace("AllVariables.Warm.", "");
                                            iAttr._IsWarm = 1;
                                        }//if
                                    else
                                            {
                                            iKind = iKind.Replace("AllVariables.Gas.", "");
                                            iAttr._IsWarm = 0;
                                        }//else
                                    // The archive segment picks CURRENT for 'Current.' or one
                                    // of the archive types. Archive items also get _IsArchiveItem
                                    // 1. An unknown segment throws before any source is set.
                                    if (iKind.StartsWith("Current."))
                                            {
                                            iKind = iKind.Replace("Current.", "");
                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.CURRENT;
                                        }//if
                                    else if (iKind.StartsWith("ArchHour."))
                                            {
                                                    {
                                                        iKind = iKind.Replace("ArchHour.", "");
                                                        iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR;
                                                        iAttr._IsArchiveItem = 1;
                                                    }
                                                    }//if
                                            else if (iKind.StartsWith("ArchDaily.")) {
                                                        {
                                                            iKind = iKind.Replace("ArchDaily.", "");
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY;
                                                            iAttr._IsArchiveItem = 1;
                                                        }
                                                        }//if
                                            else if (iKind.StartsWith("ArchMonth.")) {
                                                        {
                                                            iKind = iKind.Replace("ArchMonth.", "");
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH;
                                                            iAttr._IsArchiveItem = 1;
                                                        }
                                                        }//if
                                            else if (iKind.StartsWith("ArchDec.")) {
                                                        {
                                                            iKind = iKind.Replace("ArchDec.", "");
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC;
                                                            iAttr._IsArchiveItem = 1;
                                                        }
                                                        }//if
                                            else if (iKind.StartsWith("ArchRegister.")) {
                                                        {
                                                            iKind = iKind.Replace("ArchRegister.", "");
                                                            iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER;
                                                            iAttr._IsArchiveItem = 1;
                                                        }
                                                        }//if
                                            else throw new UserException(string.Format("Неустановленный тип архива для ({0})", item._options.Kind), _Services);
                                    // The _IsWarm value set above selects the sub-parser. Neither
                                    // ParseWarm nor ParseGas throws on an unrecognized sub-path,
                                    // so such an item is still added with whatever source, type
                                    // and number the attributes already held.
                                    if (iAttr._IsWarm > 0)
                                                {
                                                    ParseWarm(item, iAttr, iKind);
                                                }
                                                else
                                                {
                                                    ParseGas(item, iAttr, iKind);
                                                }//else
                                    // The period is read after the sub-parser, so archive items
                                    // get it too. For archive items it has no effect on
                                    // subscription counting, because the archive regroup passes
                                    // CheckSubscribePeriod 0. The cast assumes the property holds
                                    // a boxed TimeSpan.
                                    IProperty prop_period = item._options.Properties.Find("Interval");
                                    if (prop_period != null)
                                    {
                                        iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value);
                                    }//if
                                }//if
                            else if (iKind.StartsWith("AllVariables.ArchiveChangeBD."))
                                    {
                                    // The change-log path has no archive or sub-path segments.
                                    // Whatever follows the prefix is not used further, and every
                                    // such item gets item type 0 in source ARCHIVE_CHANGE_BD. It
                                    // is later handled by GetItemRequiredOperation rather than the
                                    // regular-archive helper.
                                    iKind = iKind.Replace("AllVariables.ArchiveChangeBD.", "");
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD;
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD;
                                    iAttr._IsArchiveItem = 1;
                                    iAttr._ItemType = 0; //273.0.1.81
                                    IProperty prop_period = item._options.Properties.Find("Interval");
                                    if (prop_period != null)
                                        {
                                            iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value);
                                        }//if
                                }//if
                            else if (iKind.StartsWith("AllVariables.ArchiveAdminEvents."))
                                    {
                                    // The admin-event log follows the same pattern as the change
                                    // log: fixed source ARCHIVE_ADMIN_EVENTS, item type 0, the
                                    // rest of the path not used, and served through
                                    // GetItemRequiredOperation.
                                    iKind = iKind.Replace("AllVariables.ArchiveAdminEvents.", "");
                                    iAttr._ArchType = Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS;
                                    iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENTS;
                                    iAttr._IsArchiveItem = 1;
                                    iAttr._ItemType = 0; //297.0.1.89
                                    IProperty prop_period = item._options.Properties.Find("Interval");
                                    if (prop_period != null)
                                        {
                                            iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value);
                                        }//if
                                }//if
                            else
                                    {
                                    // Any path not under one of the listed AllVariables nodes is
                                    // rejected before the item is added to either array.
                                    throw new UserException(string.Format("Создание типа, не относящегося к узлу 'Все переменные' ({0})", item._options.Kind), _Services);
                                }//else
                            break;
                        }//DriverItem
                }//switch
            // The archive type chooses the path. CURRENT items go to
            // _attributesArrayAll_Current and are served by DA reads, writes and subscriptions.
            // All archive and log types go to _attributesArrayAll_Archive and are served only
            // through HDA commands. Each call adds the item to exactly one array, which
            // RemoveChildByDevice relies on.
            switch (iAttr._ArchType)
                {
                    case Vkt8.ARCHIVE_TYPE.CURRENT:
                            _attributesArrayAll_Current.Add(iAttr);
                            break;
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS:
                            _attributesArrayAll_Archive.Add(iAttr);
                            break;
                    default:
                        throw new UserException(string.Format("Не установлен допустимый тип данных ({0})", item._options.Kind), _Services);
                }//switch
            // Recomputed after each add as the sum of both array counts. For example, 5 current
            // items and 3 archive items give 8.
            _all_items_cnt = _attributesArrayAll_Current.GetCount() + _attributesArrayAll_Archive.GetCount(); //337.0.1.110
            return iAttr;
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
            // ParseItemAttributes passes CURRENT here. The period handling matches the other
            // branches, so a device info item without 'Interval' is read only on demand.
            iAttr._ArchType = archType;
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.DEVICE_INFO;
            IProperty prop_period = item._options.Properties.Find("Interval");
            if (prop_period != null)
                {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value);
                }//if
            // Every device info item uses number 0, and the name picks the type from 0 to 5 in the
            // order of the cases below. An unknown name falls back to 0, the same value as
            // DeviceType.
            iAttr._ItemNumber = 0; //11.0.1.5
            switch (kind)
                {
                    case "DeviceType":
                        iAttr._ItemType = 0; //18.0.1.8
                        break;
                    case "SoftwareVersion":
                        iAttr._ItemType = 1; //23.0.1.11
                        break;
                    case "HardwareVersion":
                        iAttr._ItemType = 2; //28.0.1.14
                        break;
                    case "ByteOrder":
                        iAttr._ItemType = 3; //33.0.1.17
                        break;
                    case "WordOrder":
                        iAttr._ItemType = 4; //38.0.1.20
                        break;
                    case "ReleaseDate":
                        iAttr._ItemType = 5; //43.0.1.23
                        break;
                    default:
                        iAttr._ItemType = 0; //48.0.1.26
                        break;
                }//switch

        }

        /// <summary>
        /// Получение текущих значений инфраструктурной информации об УСПГ, попутно - про готовность разорвать соединение и флаг того, что соединение установлено
        /// </summary>
        /// <returns>1 - в случае успеха</returns>
        public override int GetConnect()
            {
                int i = 0;

                _io.m_NetNum = (byte)_NetAddress;
                _io.m_ProtocolType = _ProtocolType;
                _io.m_ModbusType = _ModbusType;

                AddLogString(string.Format("Попытка связи с прибором...({0} №{1})", _StrDeviceTypeName, _NetAddress));
                // A default DateTime marks archive info as never read, which
                // Execute_HDA_ClientCommand treats as a reason to read it. ReadAllArchiveInfo
                // below stamps it again, so it stays default only if the chain stops earlier.
                _LastReadArchInfoTime = new DateTime();
                _need_read_hda_cmd_immediatelly_cnt = 0;
                _hda_cmd_cnt = 0;
                _HDACommandsInUse = 0;
                // Each previous counter is set to MaxValue while its live counter is set to 0. The
                // first WorkLoop after connecting therefore sees every counter as changed and
                // rebuilds the current groups, the archive groups and the HDA command lists.
                _OnChangeCnt = 0;
                _PrevOnChangeCnt = UInt32.MaxValue;
                _HDACommandChangeCnt = 0;
                _PrevHDACommandChangeCnt = UInt32.MaxValue;
                _ChildrenCnt = 0;
                _PrevChildrenCnt = UInt32.MaxValue;
                // ClearData gets 1 only while no connection has ever succeeded, because
                // _SuccessConnectCnt rises only at the end of a successful chain. A failed first
                // attempt therefore still passes 1 on the next try.
                _Vkt8.ClearData((_SuccessConnectCnt == 0) ? 1 : 0);

                // The reads run in a fixed order, and the first one that returns 0 stops the
                // chain. The connection status goes to 0, _Status to SKIP, the method returns 0,
                // and _deviceConnected stays unset. WorkLoop then does nothing until a later
                // GetConnect succeeds.
                if (ReadVersionInfo() == 0)
                    {
                        _connectionStatus.m_Value = 0; //27.0.1.18
                        _Status = Status.SKIP;
                return (int)0;
                    }//if

                if (ReadCheckSumms_FLASH() == 0)
                    {
                        _connectionStatus.m_Value = 0; //33.0.1.22
                        _Status = Status.SKIP;
                return (int)0;
                    }//if


                i = 0;
                // The short configuration is read for databases 0 and 1, which ReadShortConfig
                // logs as bases 1 and 2. A failure on either one stops the chain the same way as
                // the other reads.
                for (; i < 2; i = i + 1)
                {
                    if (ReadShortConfig(i) == 0)
                    {
                        _connectionStatus.m_Value = 0; //41.0.1.28
                        _Status = Status.SKIP;
                        return (int)0;
                    }
                }

                // The argument 1 asks the component to also fill its previous-info copy, according
                // to the ReadAllArchiveInfo doc comment. The read also sets _LastReadArchInfoTime.
                if (ReadAllArchiveInfo(1) == 0) {
                        _connectionStatus.m_Value = 0; //46.0.1.31
                        _Status = Status.SKIP;
                return (int)0;
                    }//if
                // CopyAllData is called only after every read has succeeded. Only then does the
                // status become WORK, the event get set and _ConnectedTime and _SuccessConnectCnt
                // get updated.
                _Vkt8.CopyAllData();
                _connectionStatus.m_Value = 1;
                _Status = Status.WORK;
                _deviceConnected.Set();
                _ConnectedTime = DateTime.Now;
                _SuccessConnectCnt++;
                AddLogString(string.Format("Переход в рабочий режим опроса...({0} №{1})", _StrDeviceTypeName, _NetAddress));
                
                return (int)1;
            }

        /// <summary>
        /// Чтение информации об устройстве
        /// </summary>
        /// <returns>1 - в случае успеха, 0 - иначе</returns>
        public int ReadVersionInfo()
            {
                // Logs, then returns the component's result unchanged. GetConnect and the
                // DEVICE_INFO branch of ReReadDataGroupByType both treat 0 as failure.
                AddLogString(string.Format("Чтение информации об устройстве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
                return _Vkt8.ReadVersionInfo();
            }

        
        /// <summary>
        /// Цикл работы оборудования
        /// </summary>
        /// <returns>1 - в случае успеха, 0 - иначе</returns>
        public override int WorkLoop()
            {
            // Outside WORK the loop returns 1 without touching the device or any command, so
            // pending client commands simply wait until GetConnect succeeds.
            if (_Status != Status.WORK ) { return 1; }
            // The two read-once flags are cleared every cycle. This lets ReReadDataGroupByType
            // read the heat or gas current record at most once per WorkLoop, even when several
            // sources such as PIPE_W and WARM_INPUT_W ask for it.
            _CurrentRecordWasRead_W = 0;
            _CurrentRecordWasRead_G = 0;
            // HDA
            ulong prev_HDA_Change_Cnt = _HDACommandChangeCnt;
            // The counters are snapshotted before regrouping, and the snapshots become the
            // previous values at the end. An increment made while regrouping, including one from
            // the HDA helpers later in this cycle, therefore still differs next cycle and triggers
            // another rebuild.
            ulong on_change_cnt = _OnChangeCnt;
            ulong children_cnt = _ChildrenCnt;

            // Current groups are rebuilt when values or children change. Archive groups are
            // rebuilt only when children change. HDA command lists are rebuilt when HDA command
            // state or children change.
            if (_OnChangeCnt != _PrevOnChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
                        {
                // The lock is taken on the array object itself, so it only excludes other code
                // that locks the same object.
                lock (_attributesArrayAll_Current)
                    {
                        // CheckSubscribePeriod 1 recounts _subscribed_da_cnt and each group's
                        // minimum interval. The archive call passes 0, so only current items count
                        // as subscribed.
                        SortItemAttributesByCommand(_attributesArrayAll_Current, _ItemAttributesVkt8Command_Current, 1);
                    }
                }

            if (_ChildrenCnt != _PrevChildrenCnt)
                    {
                lock (_attributesArrayAll_Archive)
                    {
                        SortItemAttributesByCommand(_attributesArrayAll_Archive, _ItemAttributesVkt8Command_Archive, 0);
                    }
                }

            if (prev_HDA_Change_Cnt != _PrevHDACommandChangeCnt || _ChildrenCnt != _PrevChildrenCnt)
                    {
                // SortHDAItems reads _ItemAttributesVkt8Command_Archive, so it must run after the
                // archive regroup above to see newly added children.
                SortHDAItems();
                }

            _PrevOnChangeCnt = on_change_cnt;
            _PrevChildrenCnt = children_cnt;
            _PrevHDACommandChangeCnt = prev_HDA_Change_Cnt;
            // выполнение команд на запись и однократное чтение по запросу
            if (WriteMode4dataValues > 0)
                        {
                // DA commands are handled before HDA and subscription work, so client writes and
                // one-shot reads are answered first in each cycle.
                Execute_DA_ClientCommand();
                }
            // выполнение HDA команд на запись и чтение
            if (WriteMode4HDAvalues > 0 && _attributesArrayAll_Archive.GetCount() > 0 && _hda_cmd_cnt > 0)
            {
                // HDA work is skipped when there are no archive items or the last SortHDAItems
                // found no HDA commands. _hda_cmd_cnt is refreshed only when SortHDAItems runs or
                // GetConnect resets it.
                Execute_HDA_ClientCommand();
            }
            // чтение подписанных параметров
            if (WriteMode4SubscribeValues > 0 && _subscribed_da_cnt > 0)
            {
                // _subscribed_da_cnt comes from the last current regroup. With nothing subscribed,
                // no periodic device reads are made.
                ReadSubscribeValues();
            }
            // Returns 1 even when a step failed. Failures show up instead as _Status SKIP and
            // connection status 0, which the next call checks first.
            return (int)1;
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
            int ii = 0;
            int iz = (int)Vkt8.BIG_SOURCE_NAME.SIZE;
            ii = 0;
            for (; ii < iz; ii++)
                {
                ItemAttributesVkt8Command[ii].Clear();
                }//for
            if (CheckSubscribePeriod > 0)
            {
                // The subscribed count is reset only for the current-array call, so the archive
                // call with 0 leaves the value counted by the current call untouched.
                _subscribed_da_cnt = 0;
            }//if
            ii = 0;
            for (; ii < arrayAll.GetCount(); ii++)
                {
                ItemAttributesVkt8 iAttr = arrayAll.GetAt(ii);
                if (iAttr._bigSourceName != Vkt8.BIG_SOURCE_NAME.SIZE)
                    {
                    // The source enum value indexes the slot directly. Every source value below
                    // SIZE therefore has a slot in the arrays sized by SIZE.
                    ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._AttributesArray.Add(iAttr);
                    if (CheckSubscribePeriod > 0 && iAttr._DriverItem._ParentSubscribePeriod != TimeSpan.Zero)
                        {
                        _subscribed_da_cnt++;
                        // A zero _MinInterval counts as unset, so the first nonzero period is
                        // taken and later ones replace it only if shorter. For example, periods of
                        // 5 s, 0 and 2 s in one source, starting from zero, give
                        // _subscribed_da_cnt 2 and _MinInterval 2 s.
                        if (ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._MinInterval == TimeSpan.Zero || iAttr._DriverItem._ParentSubscribePeriod < ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._MinInterval)
                            {
                            ItemAttributesVkt8Command[(int)(iAttr._bigSourceName)]._MinInterval = iAttr._DriverItem._ParentSubscribePeriod;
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
            if (item == null)
                {
                throw new UserException("Недопустимое значение параметра!", _Services);
                }//if
            ItemAttributesVkt8 iAttr = null;
            // Connection-channel items are resolved first by GetOpcValueByItem4Connection, and a
            // non-null result is returned as is, without the NaN check below.
            OpcValue v = GetOpcValueByItem4Connection(item);
            OpcValue v_out = null; //9.0.1.4
            if (v != null)
                {
                return v;
                }//if
            // Items without attributes throw. The cast assumes _iAttr holds an ItemAttributesVkt8,
            // as ParseItemAttributes builds.
            iAttr = (ItemAttributesVkt8)item._iAttr;
            if (iAttr == null)
                {
                throw new UserException(string.Format("Не найдены атрибуты для элемента {0}", item._options.Kind), _Services);
                }//if
            // Each source has its own value getter. Sources not listed, such as CONNECTION_PARAMS
            // items that the connection getter did not resolve, return null.
            switch (iAttr._bigSourceName)
                {
                    case Vkt8.BIG_SOURCE_NAME.DEVICE_INFO:
                        v_out = GetOpcValueByItem4DeviceInfo(iAttr);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.COMMON:
                        v_out = GetOpcValueByItem4Common(iAttr);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.PIPE_W:
                        v_out = GetOpcValueByItem4PipeW(iAttr);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W:
                        v_out = GetOpcValueByItem4WarmInput(iAttr);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.PIPE_G:
                        v_out = GetOpcValueByItem4PipeG(iAttr);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD:
                        v_out = GetOpcValueByItem4ArchChangeBd(iAttr);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENTS:
                        v_out = GetOpcValueByItem4ArchAdminEvents(iAttr);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_W:
                        v_out = GetOpcValueByItem4ExtPar(iAttr, true);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_G:
                        v_out = GetOpcValueByItem4ExtPar(iAttr, false);
                        break;
                    default:
                        v_out = null; //71.0.1.39
                        return null;
                }//switch
            // A Good float or double NaN is returned with UncertainEUExceeded and the same value
            // and time. All other values and qualities pass through unchanged. For example, a Good
            // float NaN becomes UncertainEUExceeded, while a Good 3.5f stays Good.
            if (v_out.Quality == OpcQuality.Good)
                {
                if (v_out.Value.GetType() == typeof(float))
                    {
                    if (float.IsNaN((float)(v_out.Value)))
                        {
                            v = new OpcValue(v_out.Value, OpcQuality.UncertainEUExceeded, v_out.Time);
                            return v;
                        }//if
                    }//if
                else if (v_out.Value.GetType() == typeof(Double))
                    {
                    if (Double.IsNaN((Double)(v_out.Value)))
                        {
                            v = new OpcValue(v_out.Value, OpcQuality.UncertainEUExceeded, v_out.Time);
                            return v;
                        }//if
                    }//if
                }//if
            return v_out;
        }

        /// <summary>
        /// Возвращает данные переменной ИНФОРМАЦИЯ ОБ УСПГ
        /// </summary>
        /// <param name="iAttr">Атрибуты переменной</param>
        /// <returns>Значения данной переменной</returns>
        public OpcValue GetOpcValueByItem4DeviceInfo(ItemAttributesVkt8 iAttr)
                {
            // The component receives the type, the number and the item's Kind and produces the
            // value itself.
            return _Vkt8.GetOpcValueByItem4DeviceInfo((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                }

        /// <summary>
        /// Функция проверяет, что создана переменная типа 'Канал связи', необходимая для коммутиремого соединения.
        /// Функция проверят, что созданы переменные "ModemConnected", "Ready4Disconnect" и "CanDisconnect".
        /// При условии, что прибор настроен на использование коммутиремого канала связи.
        /// </summary>
        public override void CheckBeforeModemConnect()
        {
            // At least one communication settings entry must exist, and only the first one is
            // examined.
            if (_DevCommSettings.Count < 1)
            {
                throw new UserException(string.Format("Не создано ни одной переменной типа 'Канал связи' для переменной 'Устройство'!"), _Services);
            }//if
            DeviceCommSettings dcs = (DeviceCommSettings)_DevCommSettings[0];
            // The check applies only when that entry's connection type is the modem value. Each
            // required Kind is searched by exact match in the current array only. kind_info gives
            // the message for the Kind at the same index, so both arrays must stay in the same
            // order.
            if (dcs._ConnectType == "Модемное")
                {
                string[] kind = { "ModemConnected", "Ready4Disconnect", "CanDisconnect" };
                string[] kind_info = { "Соединение с объектом установлено", "Готовность разорвать соединение", "Команда разорвать соединение" };
                for(int ii = 0;ii < kind.Length;ii++)
                        {
                    bool b_found = false;
                    for(int i = 0;i < _attributesArrayAll_Current.GetCount();i++)
                            {
                        if (_attributesArrayAll_Current.GetAt(i)._DriverItem._options.Kind == kind[ii])
                                    {
                            b_found =true;
                            break;
                                }//if
                            }//for
                    if(b_found==false)
                        {
                        throw new UserException(string.Format("При коммутируемом соединении должна быть создана ОРС переменная {0}", kind_info[ii]), _Services);
                    }
                }//for
            }//if
        }

        /// <summary/>
        public int ReadCheckSumms_FLASH()
            {
                // Logs, then returns the component's result unchanged. GetConnect stops its read
                // chain on 0.
                AddLogString(string.Format("Чтение контрольных сумм...({0} №{1})", _StrDeviceTypeName, _NetAddress));
                return _Vkt8.ReadCheckSumms_FLASH();
            }

        #region PERIPHERY

        /// <summary/>
        public void ParseCommon(DriverItem item, ItemAttributesVkt8 iAttr, string kind, Vkt8.ARCHIVE_TYPE archType)
            {
            // Every common name, including CurrentDateTime, gets type 0 and number 0. Common items
            // therefore differ only by Kind, which is passed to the component along with type and
            // number.
            iAttr._ArchType = archType;
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.COMMON;
            IProperty prop_period = item._options.Properties.Find("Interval");
            if (prop_period != null)
                {
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)(prop_period.Value);
                }//if
            iAttr._ItemNumber = 0; //11.0.1.5
            switch (kind)
                {
                    case "CurrentDateTime":
                        iAttr._ItemType = 0; //16.0.1.8
                        break;
                    default:
                        iAttr._ItemType = 0; //21.0.1.11
                        break;
                }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4Common(ItemAttributesVkt8 iAttr)
                {
            // The component receives type, number and Kind, as with the other CURRENT getters.
            return _Vkt8.GetOpcValueByItem4Common((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                }
      
        /// <summary/>
        public void SortHDAItems()
                        {
            // Rebuilds the per-source HDA command lists from the archive groups. For every
            // unfinished command of every archive item, Advise and HistoryRead commands are
            // collected, DirectWrite and DirectRead are left alone, and any other type throws.
            ulong hda_commands_in_use = 0;
            _need_read_hda_cmd_immediatelly_cnt = 0;
            _hda_cmd_cnt = 0;

            for (int ii = 0; ii < (int)Vkt8.BIG_SOURCE_NAME.SIZE; ii++) {
                _cmd_array_hda[ii].Clear();
                for (int j = 0; j < _ItemAttributesVkt8Command_Archive[ii]._AttributesArray.GetCount(); j++) {
                    ItemAttributesVkt8 iAttr = _ItemAttributesVkt8Command_Archive[ii]._AttributesArray.GetAt(j);
                    // Each item's command list is scanned under a lock on that list, the same lock
                    // Execute_DA_ClientCommand takes while splitting commands.
                    lock (iAttr._DriverItem._clienCmd) {
                    for(int i = 0;i < iAttr._DriverItem._clienCmd.GetCount();i = i + 1) {
                            ClientCommand cmd = iAttr._DriverItem._clienCmd.GetAt(i);
                            if (cmd._is_ready == false) {
                                switch (cmd._type) {
                                        case ClientCommand.TType.DirectWrite:
                                            break;
                                        case ClientCommand.TType.DirectRead:
                                            break;
                                        case ClientCommand.TType.Advise:
                                        case ClientCommand.TType.HistoryRead:
                                        // A command needs an immediate read while its mandatory
                                        // history part is unfinished or while it is advising. Only
                                        // unfinished commands count as in use. For example, one
                                        // unfinished HistoryRead plus one finished, advising
                                        // Advise give immediate 2, in use 1 and total 2.
                                        if (cmd._IsHDAMandatoryFinished == 0 || cmd._IsAdvisingNow == 1) {
                                                    _need_read_hda_cmd_immediatelly_cnt = _need_read_hda_cmd_immediatelly_cnt + 1;
                                        }
                                        if (cmd._IsHDAMandatoryFinished == 0) {
                                                    hda_commands_in_use = hda_commands_in_use + 1;
                                        }
                                        // The command object itself is stored, so the progress and
                                        // values that Execute_HDA_ClientCommand writes through
                                        // this list reach the item's command.
                                        _cmd_array_hda[ii].Add(cmd);
                                            _hda_cmd_cnt = _hda_cmd_cnt + 1;
                                            break;
                                        default:
                                            throw new UserException(string.Format("Generation8_Vkt8_Device: SortHDAItems (1): {0}", _options.Kind), _device._Services);
                                }//switch
                            }//if
                    }//for
                }//lock
            }//foreach
        }//for
            // The in-use count is assigned once after the full scan, so CheckReady4Disconnect
            // reads either the old count or the complete new one.
            _HDACommandsInUse = hda_commands_in_use;
    }//method

        /// <summary>
        /// Выполнение команд записи и чтения, поступивших от клиентов
        /// </summary>
        /// <returns>1-в случае успеха, 0 - иначе</returns>
        public int Execute_DA_ClientCommand()
            {
                int iRes = 1;

                // Each source slot is handled in turn. Unfinished commands of the slot's current
                // items are split into writes and reads, and Advise and HistoryRead commands are
                // left to the HDA path.
                if (_Status != Status.WORK)
                {
                    return 1;
                }

                for (int ii = 0; ii < (int)Vkt8.BIG_SOURCE_NAME.SIZE; ii++)
                    {
                        // The lists are rebuilt per source. ArrayWriteAtribs is filled in step
                        // with ArrayWriteItems, so index i of both belongs to the same item.
                        ClientCommandArray ArrayReadItems = new ClientCommandArray();
                        ClientCommandArray ArrayWriteItems = new ClientCommandArray();

                        ItemAttributesVkt8Array ArrayWriteAtribs = new ItemAttributesVkt8Array();

                        //populate arrays for write, read DA commands
                        for(int j = 0;j < _ItemAttributesVkt8Command_Current[ii]._AttributesArray.GetCount();j++) {
                        ItemAttributesVkt8 iAttr = _ItemAttributesVkt8Command_Current[ii]._AttributesArray.GetAt(j);
                        lock (iAttr._DriverItem._clienCmd) {
                        for(int i = 0;i < iAttr._DriverItem._clienCmd.GetCount();i = i + 1) {
                            ClientCommand t_cmd = iAttr._DriverItem._clienCmd.GetAt(i);
                            if (t_cmd._is_ready == false) {
                                switch (t_cmd._type) {
                                        case ClientCommand.TType.Advise:
                                        case ClientCommand.TType.HistoryRead:
                                            break;
                                        case ClientCommand.TType.DirectWrite:
                                            ArrayWriteItems.Add(t_cmd);
                                            ArrayWriteAtribs.Add(iAttr);
                                            break;
                                        case ClientCommand.TType.DirectRead:
                                            ArrayReadItems.Add(t_cmd);
                                            break;
                                        default:
                                            throw new UserException(string.Format("Generation8_Vkt8_Device: Execute_DA_ClientCommand (1): {0}", _options.Kind), _device._Services);
                                }//switch t_cmd._type
                            }//if t_cmd._is_ready == false
                        }//for i
                    }//lock
                }//Command2Execute for
                        
                        // write command
                        if (ArrayWriteItems.GetCount() != 0)
                            {
                            //выполняем преобразование записываемых значений OPC-->прибор и проверку прав доступа КОНФИГ+НАСТРОЙКА
                            int i, j;
                            Int32 iPrepRes;
                            j = 0;
                                // PrepareAndControlWriteItem decides per command. 0 answers it
                                // E_FAIL at once, -1 answers it S_OK without writing, and 1 counts
                                // it for the device write. Any other result leaves it pending and
                                // uncounted. For example, results 1, -1 and 0 give j equal to 1,
                                // with the last two answered here.
                                for (i = 0; i < ArrayWriteItems.GetCount(); i = i + 1)
                            {
                                    ClientCommand cmd = ArrayWriteItems.GetAt(i);
                                    iPrepRes = PrepareAndControlWriteItem(ArrayWriteAtribs.GetAt(i), cmd._writing_value);
                                switch (iPrepRes)
                                    {
                                        case (int)0:
                                            ArrayWriteItems.GetAt(i)._result_code = (int)OPCError.E_FAIL;
                                            ArrayWriteItems.GetAt(i)._is_ready = true;
                                            break;
                                        case (int)1:
                                            j = j + 1;
                                            break;
                                        case (int)(-1):
                                            ArrayWriteItems.GetAt(i)._result_code = (int)OPCError.S_OK;
                                            ArrayWriteItems.GetAt(i)._is_ready = true;
                                            break;
                                        default:
                                            break;
                                    }//switch iPrepRes
                            }//for
                                // выполняем запись
                                if (j > 0)
                            {
                                        // The group write runs once per source, not once per
                                        // command. After a successful write, the group is reread
                                        // and copied with CopyStructsByType even if the reread
                                        // failed, and the reread's result decides the answer.
                                        int iOpcWriteResult = 0;
                                        iRes = 1;
                                        iRes = WriteDataGroupByType((Vkt8.BIG_SOURCE_NAME)ii);
                                        if (iRes > 0) {
                                            iRes = ReReadDataGroupByType((Vkt8.BIG_SOURCE_NAME)ii);
                                        CopyStructsByType((Vkt8.BIG_SOURCE_NAME)ii);
                                    }
                                        //устанавливаем ответ для записываемых значений
                                iOpcWriteResult = iRes > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;
                                        // Only commands still pending get the group result. Those
                                        // already answered in the preparation pass keep their
                                        // codes, and pending commands stay open when j is 0.
                                        for (int i2 = 0; i2 < ArrayWriteItems.GetCount(); i2 = i2 + 1) {
                                            ClientCommand cmd = ArrayWriteItems.GetAt(i2);
                                        if (cmd._is_ready == false) {
                                                    ArrayWriteItems.GetAt(i2)._result_code = iOpcWriteResult;
                                                    ArrayWriteItems.GetAt(i2)._is_ready = true;
                                            }}//if, for 
                                    }//if
                        }//if

                        //read command
                        if (ArrayReadItems.GetCount() != 0)
                            {
                            int iOpcReadResult = 0;

                            //выполняем чтение
                                iRes = 1;
                                // One reread per source answers every read command of that source
                                // with the same code. A failure here only fails those commands,
                                // and _Status stays WORK. For heat and gas sources, the per-cycle
                                // flags can make this reuse a record already read this cycle.
                                iRes = ReReadDataGroupByType((Vkt8.BIG_SOURCE_NAME) ii);
                                iOpcReadResult = iRes > 0 ? (int)OPCError.S_OK : (int)OPCError.E_FAIL;
                            //устанавливаем ответ для всех значений
                            for (int i = 0; i < ArrayReadItems.GetCount(); i = i + 1) {
                                ClientCommand cmd = ArrayReadItems.GetAt(i);
                            ArrayReadItems.GetAt(i)._result_code = iOpcReadResult;
                            ArrayReadItems.GetAt(i)._is_ready = true;
                                }//for
                        }//if
                }//for ii
                // Always returns 1, so a failed read or write never stops WorkLoop.
                return 1;
        }
        
        /// <summary>
        /// Для переменной с группировкой по типу обменного буфера, записываем значения на устройство
        /// </summary>
        /// <param name="type">тип группы</param>
        /// <returns>1 - в случае успеха</returns>
        public int WriteDataGroupByType(Vkt8.BIG_SOURCE_NAME type) {
            _Services.Logger.AddMessage(String.Format("Недопустимый тип группы для записи!"));
            return (int)0;
        }

        /// <summary>
        /// Для переменной с группировкой по типу обменного буфера, считываем обменные структуры с устройства
        /// </summary>
        /// <param name="type">Указатель на область данных структуры</param>
        /// <returns>1 - в случае успеха</returns>
        public int ReReadDataGroupByType(Vkt8.BIG_SOURCE_NAME type) {
            int iRes = 1;
            // Maps a source to the device read that refreshes it. CONNECTION_PARAMS needs none,
            // DEVICE_INFO rereads version info, COMMON rereads archive info, heat sources share
            // the heat current record and gas sources share the gas record. Unlisted sources log a
            // message and still return 1.
            switch (type) {
                    case Vkt8.BIG_SOURCE_NAME.CONNECTION_PARAMS:
                        iRes = 1;
                        break;
                    case Vkt8.BIG_SOURCE_NAME.DEVICE_INFO:
                        iRes = ReadVersionInfo();
                        break;
                    case Vkt8.BIG_SOURCE_NAME.COMMON:
                        iRes = ReadAllArchiveInfo(1);
                        break;
                    case Vkt8.BIG_SOURCE_NAME.PIPE_W:
                    case Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W:
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_W:
                        // The flag is raised even when the read fails. A second heat source in the
                        // same cycle then gets 1 without reading: for example, PIPE_W reads and
                        // then WARM_INPUT_W returns 1. The gas branch behaves the same way.
                        if (_CurrentRecordWasRead_W == 0) {
                            iRes = ReadCurrentRecordWarm();
                            _CurrentRecordWasRead_W++;
                        } else iRes = 1;
                        break;
                    case Vkt8.BIG_SOURCE_NAME.PIPE_G:
                    case Vkt8.BIG_SOURCE_NAME.EXT_PAR_G:
                        if (_CurrentRecordWasRead_G == 0) {
                            iRes = ReadCurrentRecordGas();
                            _CurrentRecordWasRead_G++;
                        } else iRes = 1;
                        break;
                    default:
                        _Services.Logger.AddMessage(String.Format("Недопустимый тип группы для чтения!"));
                        break;
                }//switch
            return iRes;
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
        public Int32 PrepareAndControlWriteItem(ItemAttributesVkt8 iAttr, Object write_value) {
            // The component receives the value together with the item's source, type, number and
            // Kind, and its -1, 0 or 1 is returned unchanged.
            return _Vkt8.PrepareAndControlWriteItem(write_value, iAttr._bigSourceName, (int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /// <summary>
        /// Скопировать структуру из приходного буфера во внутренний буфер драйвера, согласно типу обменного буфера
        /// </summary>
        /// <param name="type">тип обменной структуры</param>
        /// <returns>1 - всегда</returns>
        public Int32 CopyStructsByType(Vkt8.BIG_SOURCE_NAME type) {
            // Returns the component's result unchanged, and Execute_DA_ClientCommand does not
            // check it.
            return _Vkt8.CopyStructsByType(type);
        }
        /// <summary>
        /// Выполнение запросов HDA-чтения, поступивших от клиентов
        /// </summary>
        /// <returns>1 - в случае успеха</returns>
        public int Execute_HDA_ClientCommand()
            {
            if (_Status != Status.WORK ) { return 1; } //2.0.1.1
            if (_hda_cmd_cnt == 0) { return 1; } //4.0.1.2
            int i = 0;
            int j = 0;

            // Archive info is refreshed when some command needs an immediate read, when it has
            // never been read, or when more than two minutes have passed. Otherwise the method
            // returns 1 without touching any command. For example, 90 s since the last read
            // returns early, while 150 s triggers a refresh.
            if (_need_read_hda_cmd_immediatelly_cnt > 0 || _LastReadArchInfoTime == new DateTime() || (_need_read_hda_cmd_immediatelly_cnt == 0 && DateTime.Now - _LastReadArchInfoTime > new System.TimeSpan(0, 2, 0))) {
                //чтение инф-ту об архиве, если требуется немедленное чтение или прошло 2 минуты и необходимо узнать об изменении в архиве
                    if (ReadAllArchiveInfo(1) == 0) {
                    _connectionStatus.m_Value = 0; //12.0.1.5
                        _Status = Status.SKIP;
                return (int)0;
                    }//if
            } else {
                        return 1;
                }

            // The request starts with no read asked for and is replaced by the first command that
            // needs a device read. Only that one record is read in this cycle, and other commands
            // that need reads wait for later cycles. Value updates are applied to every command.
            // CURRENT is never dispatched below; it only fills the request until a command
            // replaces it.
            THDAParams hda_params = new THDAParams();
            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_ArchType = (UInt16)Vkt8.ARCHIVE_TYPE.CURRENT; //27.0.1.11
            hda_params.m_FileNo = 0; //28.0.1.12
            hda_params.m_RecNo = 0; //29.0.1.13
            hda_params.m_Date4Write = new DateTime();

            for (i = 0; i < (int)Vkt8.BIG_SOURCE_NAME.SIZE; i++)
                {
                for (j = 0; j < _cmd_array_hda[i].GetCount(); j++)
                            {
                    ClientCommand cmd = _cmd_array_hda[i].GetAt(j);
                    THDAParams hda_params_temp = null; //40.0.1.18
                    Vkt8.ARCHIVE_TYPE arch_type = ((ItemAttributesVkt8)cmd._iAttr)._ArchType;
                    // The command's progress and values are taken under its lock, which ControlClientCommand
                    // holds on the timer thread while it answers the command.
                    lock (cmd) {
                                                                                                    // Regular archives and the two logs use different
                                                                                                    // helpers. Both copy the command's time range and
                                                                                                    // saved progress into a request, let the component
                                                                                                    // decide, and write the progress back into the
                                                                                                    // command.
                                                                                                    switch (arch_type)
                    {
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER:
                            hda_params_temp = GetItemRequiredOperation4RegularArchive(cmd);
                            break;
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS:
                            hda_params_temp = GetItemRequiredOperation(cmd);
                            break;
                        default:
                            hda_params_temp.m_IsMustRead = 0;
                            hda_params_temp.m_IsMustUpdate = 0;
                            break;
                    }//switch archtype
                    // Values the component produced are appended to the command even when no
                    // device read is chosen this cycle.
                    if (hda_params_temp.m_IsMustUpdate != 0)
                    {
                        UpdateHDAItemClientCmdValue(cmd, hda_params_temp);
                    }
                    }
                            // Only the first command needing a read is kept. The request belongs
                            // to that command, so its archive type, file, record and values go to
                            // the read below.
                            if (hda_params_temp.m_IsMustRead != 0 && hda_params.m_IsMustRead == 0)
                            {
                        hda_params = hda_params_temp;
                    }
                            }//foreach cmds
            }//foreach SOURCE types

            // The change and admin-event logs use the asynchronous record read, and the regular
            // archives use the synchronous one. Either failing returns 0 without changing _Status
            // or the connection status.
            if (hda_params.m_IsMustRead != 0)
                    {
                switch ((Vkt8.ARCHIVE_TYPE)hda_params.m_ArchType)
                                {
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS:
                            if (ReadAsyncArchiveRecord(hda_params) < 1)  //читаем архивную запись асинхронно
                            {
                                return 0;
                                }
                                            break;
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER:
                                if (ReadArchiveRecord(hda_params) < 1)  //читаем запись синхронно
                                {
                                return 0;
                            }
                                            break;
                                            }
                                        }

                return 1;
        }//Execute_HDA_ClientCommand

        /// <summary>
        /// Builds the request for a change-log or admin-event command from its time range, Kind and
        /// saved progress. The component then fills in whether to read or update, and the progress
        /// is copied back into the command.
        /// </summary>
        private THDAParams GetItemRequiredOperation(ClientCommand cmd) {
            byte PrevAdvisingNow = 0;
            THDAParams hda_params = new THDAParams();
            ItemAttributesVkt8 iAttr = (ItemAttributesVkt8)(cmd._iAttr);
            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_pOPCValues = new System.Collections.ArrayList();
            hda_params.m_StartTime = cmd._startTime;
            hda_params.m_EndTime = cmd._endTime;
            hda_params.m_ArchType = (UInt16)iAttr._ArchType;
            hda_params.m_FileNo = 0;
            hda_params.m_RecNo = 0;
            hda_params.m_iType = iAttr._ItemType;
            hda_params.m_ItemNumber = iAttr._ItemNumber;
            hda_params.m_pKind = iAttr._DriverItem._options.Kind;
            // Only Advise is marked as advise. A HistoryRead command passes 0.
            hda_params.m_IsAdvise = cmd._type == ClientCommand.TType.Advise ? (byte)(1) : (byte)(0);
            hda_params.m_IsHDAMandatoryFinished = (byte)(cmd._IsHDAMandatoryFinished);
            hda_params.m_IsAdvisingNow = (byte)(cmd._IsAdvisingNow);
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            hda_params.m_LastHDATime = cmd._LastHDATime;
            // Only the two log sources get a real request. Any other source returns with read and
            // update both 0, and the command's progress is left untouched.
            switch (iAttr._bigSourceName)
                {
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_CHANGE_BD:
                    case Vkt8.BIG_SOURCE_NAME.ARCHIVE_ADMIN_EVENTS:
                        hda_params.m_FileNo = 0;
                        break;
                    default:
                        hda_params.m_IsMustRead = 0;
                        hda_params.m_IsMustUpdate = 0;
                        return hda_params;
                }//switch
            // The advising flag from before the call is kept to detect a change. When the
            // component switches it, _HDACommandChangeCnt rises and the next WorkLoop rebuilds the
            // HDA lists.
            PrevAdvisingNow = (byte)(hda_params.m_IsAdvisingNow);
            _Vkt8.GetItemRequiredOperation(hda_params);
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
            cmd._LastHDATime = hda_params.m_LastHDATime;
            if (PrevAdvisingNow != hda_params.m_IsAdvisingNow)
                {
                _HDACommandChangeCnt = _HDACommandChangeCnt + 1;
                }
            return hda_params;
        }
        
        /// <summary>
        /// Appends the values the component put in the request to the command's HDA values, then
        /// decides whether the command can be answered.
        /// </summary>
        private void UpdateHDAItemClientCmdValue(ClientCommand cmd, THDAParams hda_params)
            {
                // The count is taken before the list is cleared below, so it still reflects the
                // values received in this update.
                int i = hda_params.m_pOPCValues.Count;

                for(int j = 0;j < hda_params.m_pOPCValues.Count;j++)
                {
                    OpcValue ov = (OpcValue)hda_params.m_pOPCValues[j];
                    // Each value is copied into a new OpcValue, and the request's list is cleared
                    // afterwards, so the same values cannot be appended twice.
                    cmd._OPC_HDA_Values.Add(new OpcValue(ov.Value, ov.Quality, ov.Time));
                }//for
                hda_params.m_pOPCValues.Clear();
                // The command becomes ready when it received values, or when this update is empty
                // and _LastUpdateValCnt held -1. For example, 3 values make it ready and store 3.
                // An empty update after 3 leaves it pending and stores 0.
                if (i > 0 || (i == 0 && cmd._LastUpdateValCnt == -1))
                {
                    cmd._is_ready = true;
                }//if
                    cmd._LastUpdateValCnt = i;
            }//method

        /// <summary>
        /// Читает информацию об архивах прибора
        /// </summary>
        /// <param name="CopyCurrentInfoToPrevInfo">1 - будет заполнено поле структуры Archive_info._prev_info, иначе - нет</param>
        /// <returns>1 - при успешном выполнении команды, 0 - иначе</returns>
        public int ReadAllArchiveInfo(int CopyCurrentInfoToPrevInfo)
            {
                // Logs, asks the component to read every archive's info, and returns its result.
                AddLogString(string.Format("Чтение информации об архиве...({0} №{1})", _StrDeviceTypeName, _NetAddress));
                int iRes = _Vkt8.ReadAllArchiveInfo(CopyCurrentInfoToPrevInfo);
                // The time is stamped after the read whether it succeeded or not. A failed read
                // still counts as the latest refresh for the two-minute rule.
                _LastReadArchInfoTime = DateTime.Now;
                return iRes;
            }

        /// <summary>
        /// Обработка информации об архиве
        /// </summary>
        /// <returns>1-в случае успеха, т.е. информация об архиве измениласт, иначе - 0</returns>
        public int IsArchRangeInfoChanged()
            {
                // Returns the component's answer unchanged. According to the doc comment, 1 means
                // the archive info changed.
                return _Vkt8.IsArchRangeInfoChanged();
        }

        /// <summary>
        /// Чтение короткой конфигурации с УСПГ
        /// </summary>
        /// <param name="DataBase">Номер базы данных</param>
        /// <returns>1 - в случае успешного выполнения, 0 - иначе</returns>
        public int ReadShortConfig(int DataBase)
        {
            // DataBase is zero-based for the component and one-based in the log, so 0 is logged as
            // base 1. The RAM read is used.
            AddLogString(string.Format("Чтение короткой конфигурации (база {0})...({1} №{2})", DataBase + 1, _StrDeviceTypeName, _NetAddress));
            int iRes = _Vkt8.ReadShortConfig_RAM(DataBase);
            return iRes;
        }//Read ShortConfig

        /// <summary>
        /// Чтение подписанных параметров
        /// </summary>
        /// <returns>1 - ВСЕГДА!!!!!! для того чтобы не терялась связь с устройством</returns>
        public int ReadSubscribeValues()
                                        {
            if (_Status != Status.WORK) {
                return 1;
            }
            for (int i = 0; i < (int)Vkt8.BIG_SOURCE_NAME.SIZE; i++)
                    {
                // Only current groups with a nonzero minimum interval and at least one item are
                // polled, and a group is read once the time since its last read reaches that
                // interval. For example, with a 10 s interval, 12 s since the last read triggers a
                // read and 8 s waits.
                if (_ItemAttributesVkt8Command_Current[i]._MinInterval != TimeSpan.Zero && _ItemAttributesVkt8Command_Current[i]._AttributesArray.GetCount() > 0)
                            {
                    TimeSpan diff = DateTime.Now - _ItemAttributesVkt8Command_Current[i]._LastTime;

                    if (diff >= _ItemAttributesVkt8Command_Current[i]._MinInterval)
                                    {
                        int iRes = 1;
                        // Only the six listed sources trigger a device read. DEVICE_INFO and
                        // CONNECTION_PARAMS keep iRes 1 and just get a new timestamp.
                        switch ((Vkt8.BIG_SOURCE_NAME)i)
                                            {
                                case Vkt8.BIG_SOURCE_NAME.COMMON:
                                case Vkt8.BIG_SOURCE_NAME.PIPE_W:
                                case Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W:
                                case Vkt8.BIG_SOURCE_NAME.PIPE_G:
                                case Vkt8.BIG_SOURCE_NAME.EXT_PAR_W:
                                case Vkt8.BIG_SOURCE_NAME.EXT_PAR_G:
                                    iRes = ReReadDataGroupByType((Vkt8.BIG_SOURCE_NAME)i);
                                    break;
                        }//switch
                        // Success restamps the group. Failure drops the device to SKIP and ends
                        // the pass, yet 1 is still returned as the doc comment requires.
                        if (iRes != 0)
                                        {
                            _ItemAttributesVkt8Command_Current[i]._LastTime = DateTime.Now;
                        }
                                        else
                                        {
                            _connectionStatus.m_Value = 0; //44.0.1.27
                            _Status = Status.SKIP;
                            return 1;
                        }//if
                    }//if
                }//if
            }//for
            return 1;
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4PipeW(ItemAttributesVkt8 iAttr)
                {
            // Only CURRENT items are read from the component. Archive and log types return the
            // marker text with BadCommFailure, because their data is served through HDA commands.
            // Any other type returns 0 with Bad quality.
            switch (iAttr._ArchType)
                    {
                        case Vkt8.ARCHIVE_TYPE.CURRENT:
                            return _Vkt8.GetOpcValueByItem4PipeW((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS:
                            return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now);
                        default:
                            return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now);
        }//switch
        }


        /// <summary/>
        public OpcValue GetOpcValueByItem4PipeG(ItemAttributesVkt8 iAttr)
                {
            // Same rule as the heat-pipe getter, applied to gas pipe values from the component.
            switch (iAttr._ArchType)
                    {
                        case Vkt8.ARCHIVE_TYPE.CURRENT:
                            return _Vkt8.GetOpcValueByItem4PipeG((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS:
                            return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now);
                        default:
                            return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now);
        }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4ArchChangeBd(ItemAttributesVkt8 iAttr)
                {
                    // Log items never have a DA value, so every read gets the marker text with
                    // BadCommFailure and the current time.
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now);
                }

        /// <summary/>
        public OpcValue GetOpcValueByItem4ArchAdminEvents(ItemAttributesVkt8 iAttr)
                {
                    // Same fixed answer as the change log.
                    return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now);
                }

        /// <summary>
        /// Чтение синхронного запроса записи архива
        /// </summary>
        /// <param name="hda_params">параметы чтения записи из архива</param>
        /// <returns>1 - в случае успеха</returns>
        public int ReadArchiveRecord(THDAParams hda_params)
                            {
                // The log line names heat or gas from m_IsWarm and shows the file, record and
                // m_Date4Write. The component's result is returned unchanged, and
                // Execute_HDA_ClientCommand treats a value below 1 as failure.
                AddLogString(string.Format("Чтение архива {0} (тип {1}, файл {2}, запись {3}, дата {4}.{5}.{6} {7}:{8}:{9})...({10} №{11})", hda_params.m_IsWarm > 0 ? "по теплу" : "по газу", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, hda_params.m_Date4Write.Year, hda_params.m_Date4Write.Month, hda_params.m_Date4Write.Day, hda_params.m_Date4Write.Hour, hda_params.m_Date4Write.Minute, hda_params.m_Date4Write.Second, _StrDeviceTypeName, _NetAddress));
                return _Vkt8.ReadArchiveRecord(hda_params);
            }

        /// <summary>
        /// Чтение асинхронного запроса записи архива
        /// </summary>
        /// <param name="hda_params">параметры, для чтения</param>
        /// <returns>1 - в случае успеха</returns>
        public int ReadAsyncArchiveRecord(THDAParams hda_params)
                            {
                // Logs the archive type, file and record, then returns the component's result
                // unchanged. A value below 1 makes Execute_HDA_ClientCommand return 0.
                AddLogString(string.Format("Чтение архива (тип {0}, файл {1}, запись {2})...({3} №{4})", hda_params.m_ArchType, hda_params.m_FileNo, hda_params.m_RecNo, _StrDeviceTypeName, _NetAddress));
                return _Vkt8.ReadAsyncArchiveRecord(hda_params);
            }


        /// <summary/>
        public int ReadCurrentRecordWarm()
                        {
                // ReReadDataGroupByType calls this at most once per WorkLoop cycle, guarded by
                // _CurrentRecordWasRead_W.
                AddLogString(string.Format("Чтение текущей записи по теплу ({0} №{1})", _StrDeviceTypeName, _NetAddress));
                return _Vkt8.ReadCurrentRecordWarm();
            }

        /// <summary/>
        public int ReadCurrentRecordGas()
                            {
                // Guarded the same way by _CurrentRecordWasRead_G.
                AddLogString(string.Format("Чтение текущей записи по газу ({0} №{1})", _StrDeviceTypeName, _NetAddress));
                return _Vkt8.ReadCurrentRecordGas();
            }


        /// <summary>
        /// Builds the request for an hour, day, month, decade or register archive command. Unlike
        /// the log helper, it also passes the source, heat-or-gas flag and unit type, and it has no
        /// source filter, so every such command goes to the component.
        /// </summary>
        private THDAParams GetItemRequiredOperation4RegularArchive(ClientCommand cmd) {
            byte PrevAdvisingNow = (byte)0;
            THDAParams hda_params = new THDAParams();
            ItemAttributesVkt8 iAttr = (ItemAttributesVkt8)cmd._iAttr;

            hda_params.m_IsMustRead = 0;
            hda_params.m_IsMustUpdate = 0;
            hda_params.m_pOPCValues = new ArrayList();
            // The write date starts as the default DateTime, and ReadArchiveRecord logs it from
            // this request.
            hda_params.m_Date4Write = new DateTime();
            hda_params.m_StartTime = cmd._startTime;
            hda_params.m_EndTime = cmd._endTime;
            hda_params.m_ArchType = (UInt16)iAttr._ArchType;
            hda_params.m_FileNo = 0;
            hda_params.m_RecNo = 0;
            hda_params.m_iBigSourceName = (int)iAttr._bigSourceName;
            hda_params.m_iType = iAttr._ItemType;
            hda_params.m_ItemNumber = iAttr._ItemNumber;
            hda_params.m_pKind = iAttr._DriverItem._options.Kind;
            hda_params.m_IsAdvise = cmd._type == ClientCommand.TType.Advise ? (byte)(1) : (byte)(0);
            hda_params.m_IsHDAMandatoryFinished = (byte)(cmd._IsHDAMandatoryFinished);
            hda_params.m_IsAdvisingNow = (byte)(cmd._IsAdvisingNow);
            hda_params.m_LastHDAIdxOfRec = cmd._LastHDAIdxOfRec;
            hda_params.m_LastHDATime = cmd._LastHDATime;
            hda_params.m_IsWarm = iAttr._IsWarm;
            hda_params.m_UnitType = iAttr._UnitType;

            // As in the log helper, a change of the advising flag raises _HDACommandChangeCnt so
            // that the HDA lists are regrouped next cycle.
            PrevAdvisingNow = (byte)(hda_params.m_IsAdvisingNow);
            _Vkt8.GetItemRequiredOperation4RegularArchive(hda_params);
            cmd._IsHDAMandatoryFinished = hda_params.m_IsHDAMandatoryFinished;
            cmd._IsAdvisingNow = hda_params.m_IsAdvisingNow;
            cmd._LastHDAIdxOfRec = hda_params.m_LastHDAIdxOfRec;
            cmd._LastHDATime = hda_params.m_LastHDATime;
            if (PrevAdvisingNow != hda_params.m_IsAdvisingNow)
                {
                _HDACommandChangeCnt++;
                }
            return hda_params;
        }


        /// <summary>
        /// Продолжение разбора информационных переменных по теплу после того, как узнали, что это именно они
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Атрибуты</param>
        /// <param name="kind">Данные разбора</param>
        public void ParseWarm(DriverItem item, ItemAttributesVkt8 iAttr, string kind) {
            // 'DateTime' is the record time of the heat pipe source, with number 0 and type 0. The
            // Pipe_, WarmInput_ and ExtParam_ branches strip their prefix with Remove, which cuts
            // only the leading characters, and pass the rest on. Any other name leaves the
            // attributes untouched.
            if (kind == "DateTime")
                {
                iAttr._ItemNumber = 0;
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_W;
                iAttr._UnitType = UNIT_TYPE.UNIT_WARM_PIPE;
                iAttr._ItemType = 0; //14.0.1.5
                }//if
            else if (kind.StartsWith("Pipe_"))
                {
                string prefix = "Pipe_";
                kind = kind.Remove(0, prefix.Length);
                ParseWarm_OnePipe(item, iAttr, kind);
                }//if
            else if (kind.StartsWith("WarmInput_"))
                {
                string prefix = "WarmInput_";
                kind = kind.Remove(0, prefix.Length);
                ParseWarm_OneWarmInput(item, iAttr, kind);
                }//if
            else if (kind.StartsWith("ExtParam_"))
                {
                string prefix = "ExtParam_";
                kind = kind.Remove(0, prefix.Length);
                ParseExtParam(item, iAttr, kind, true);
                }//if
        }

        /// <summary>
        /// Продолжение разбора информационных переменных по газу после того, как узнали, что это именно они
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Атрибуты</param>
        /// <param name="kind">Данные разбора</param>
        public void ParseGas(DriverItem item, ItemAttributesVkt8 iAttr, string kind) {
            // Works like ParseWarm without warm inputs. DateTime maps to the gas pipe source, and
            // ExtParam_ passes false for the gas extra parameters.
            if (kind == "DateTime")
                {
                iAttr._ItemNumber = 0;
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_G;
                iAttr._UnitType = UNIT_TYPE.UNIT_GAS_PIPE;
                iAttr._ItemType = 0; //14.0.1.5
                }//if
            else if (kind.StartsWith("Pipe_"))
                {
                string prefix = "Pipe_";
                kind = kind.Remove(0, prefix.Length);
                ParseGas_OnePipe(item, iAttr, kind);
                }//if
            else if (kind.StartsWith("ExtParam_"))
                {
                string prefix = "ExtParam_";
                kind = kind.Remove(0, prefix.Length);
                ParseExtParam(item, iAttr, kind, false);
                }//if
        }
        /// <summary>
        /// Разбор данных по теплу по одному трубопроводу
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Данные переменной</param>
        /// <param name="kind">Параметры (содержит ТУРБОПРОВОД.ТИП ПРИБОРА ИЗМЕРЕНИЯ.КИНД)</param>
        public void ParseWarm_OnePipe(DriverItem item, ItemAttributesVkt8 iAttr, string kind) {
            // The text before the first dot is the one-based pipe number, and the rest is the
            // value name. For example, '2.Tmax' gives number 1 and type 4. Without a dot, IndexOf
            // returns -1 and Substring throws. A non-numeric number makes int.Parse throw.
            int iIndex = kind.IndexOf(".");
            iAttr._UnitType = UNIT_TYPE.UNIT_WARM_PIPE;
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_W;
            string strNumber = kind.Substring(0, iIndex);
            kind = kind.Remove(0, iIndex + 1);
            // An unknown value name leaves _ItemType as it was, because the default case below
            // sets nothing.
            iAttr._ItemNumber = int.Parse(strNumber) - 1;
            switch (kind)
                {
                    case "WiNum":
                        iAttr._ItemType = 1; //18.0.1.9
                        break;
                    case "T":
                        iAttr._ItemType = 2; //23.0.1.12
                        break;
                    case "Tmin":
                        iAttr._ItemType = 3; //28.0.1.15
                        break;
                    case "Tmax":
                        iAttr._ItemType = 4; //33.0.1.18
                        break;
                    case "P":
                        iAttr._ItemType = 5; //38.0.1.21
                        break;
                    case "Pmin":
                        iAttr._ItemType = 6; //43.0.1.24
                        break;
                    case "Pmax":
                        iAttr._ItemType = 7; //48.0.1.27
                        break;
                    case "V":
                        iAttr._ItemType = 8; //53.0.1.30
                        break;
                    case "M":
                        iAttr._ItemType = 9; //58.0.1.33
                        break;
                    case "Vmin":
                        iAttr._ItemType = 10; //63.0.1.36
                        break;
                    case "Vmax":
                        iAttr._ItemType = 11; //68.0.1.39
                        break;
                    case "Vots":
                        iAttr._ItemType = 12; //73.0.1.42
                        break;
                    case "Vsost":
                        iAttr._ItemType = 13; //78.0.1.45
                        break;
                    case "Vsost1":
                        iAttr._ItemType = 14; //83.0.1.48
                        break;
                    case "Vapp":
                        iAttr._ItemType = 15; //88.0.1.51
                        break;
                    // F takes type 18 while ItogV and ItogM take 16 and 17, so the type numbers do
                    // not follow the case order here.
                    case "F":
                        iAttr._ItemType = 18; //93.0.1.54
                        break;
                    case "ItogV":
                        iAttr._ItemType = 16; //98.0.1.57
                        break;
                    case "ItogM":
                        iAttr._ItemType = 17; //103.0.1.60
                        break;
                    default:
                        break;
                }//switch

        }
        /// <summary>
        /// Разбор данных по газу по одному трубопроводу
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Данные переменной</param>
        /// <param name="kind">Параметры (содержит ТУРБОПРОВОД.ТИП ПРИБОРА ИЗМЕРЕНИЯ.КИНД)</param>
        public void ParseGas_OnePipe(DriverItem item, ItemAttributesVkt8 iAttr, string kind) {
            // Parsing follows ParseWarm_OnePipe, with types 1 to 25 in case order. For example,
            // '1.dP' gives number 0 and type 6, and an unknown name leaves the type unchanged.
            int iIndex = kind.IndexOf(".");
            iAttr._UnitType = UNIT_TYPE.UNIT_GAS_PIPE;
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.PIPE_G;
            string strNumber = kind.Substring(0, iIndex);
            kind = kind.Remove(0, iIndex + 1);
            iAttr._ItemNumber = int.Parse(strNumber) - 1;
            switch (kind)
                {
                    case "T":
                        iAttr._ItemType = 1; //18.0.1.9
                        break;
                    case "Tmin":
                        iAttr._ItemType = 2; //23.0.1.12
                        break;
                    case "Tmax":
                        iAttr._ItemType = 3; //28.0.1.15
                        break;
                    case "Pa":
                        iAttr._ItemType = 4; //33.0.1.18
                        break;
                    case "Pi":
                        iAttr._ItemType = 5; //38.0.1.21
                        break;
                    case "dP":
                        iAttr._ItemType = 6; //43.0.1.24
                        break;
                    case "Pmin":
                        iAttr._ItemType = 7; //48.0.1.27
                        break;
                    case "Pmax":
                        iAttr._ItemType = 8; //53.0.1.30
                        break;
                    case "Vr":
                        iAttr._ItemType = 9; //58.0.1.33
                        break;
                    case "Vnu":
                        iAttr._ItemType = 10; //63.0.1.36
                        break;
                    case "Vrds":
                        iAttr._ItemType = 11; //68.0.1.39
                        break;
                    case "Vmin":
                        iAttr._ItemType = 12; //73.0.1.42
                        break;
                    case "Vmax":
                        iAttr._ItemType = 13; //78.0.1.45
                        break;
                    case "Vots":
                        iAttr._ItemType = 14; //83.0.1.48
                        break;
                    case "Vapp":
                        iAttr._ItemType = 15; //88.0.1.51
                        break;
                    case "Vrdsns":
                        iAttr._ItemType = 16; //93.0.1.54
                        break;
                    case "C":
                        iAttr._ItemType = 17; //98.0.1.57
                        break;
                    case "CO2":
                        iAttr._ItemType = 18; //103.0.1.60
                        break;
                    case "N2":
                        iAttr._ItemType = 19; //108.0.1.63
                        break;
                    case "R0":
                        iAttr._ItemType = 20; //113.0.1.66
                        break;
                    case "NonCalcTime":
                        iAttr._ItemType = 21; //118.0.1.69
                        break;
                    case "ItogVr":
                        iAttr._ItemType = 22; //123.0.1.72
                        break;
                    case "ItogVnu":
                        iAttr._ItemType = 23; //128.0.1.75
                        break;

                    case "ItogVrds":
                        iAttr._ItemType = 24; //133.0.1.78
                        break;
                    case "ItogNonCalcTime":
                        iAttr._ItemType = 25; //138.0.1.81
                        break;
                    default:
                        break;
                }//switch

        }
        /// <summary>
        /// Разбор данных по теплу по одному тепловому вводу
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Данные переменной</param>
        /// <param name="kind">Параметры (содержит НОМЕР ВВОДА.КИНД)</param>
        public void ParseWarm_OneWarmInput(DriverItem item, ItemAttributesVkt8 iAttr, string kind) {
            // Parsing follows ParseWarm_OnePipe, with types 0 to 9 starting at dT. For example,
            // '3.Q' gives number 2 and type 2.
            int iIndex = kind.IndexOf(".");
            iAttr._UnitType = UNIT_TYPE.UNIT_WARM_INPUT;
            iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.WARM_INPUT_W;
            string strNumber = kind.Substring(0, iIndex);
            kind = kind.Remove(0, iIndex + 1);
            iAttr._ItemNumber = int.Parse(strNumber) - 1;
            switch (kind)
                {
                    case "dT":
                        iAttr._ItemType = 0; //18.0.1.9
                        break;
                    case "dM":
                        iAttr._ItemType = 1; //23.0.1.12
                        break;
                    case "Q":
                        iAttr._ItemType = 2; //28.0.1.15
                        break;
                    case "NonCalcTime":
                        iAttr._ItemType = 3; //33.0.1.18
                        break;
                    case "NSdT":
                        iAttr._ItemType = 4; //38.0.1.21
                        break;
                    case "NSdisb":
                        iAttr._ItemType = 5; //43.0.1.24
                        break;
                    case "NSQ":
                        iAttr._ItemType = 6; //48.0.1.27
                        break;
                    case "ItogdM":
                        iAttr._ItemType = 7; //53.0.1.30
                        break;
                    case "ItogQ":
                        iAttr._ItemType = 8; //58.0.1.33
                        break;
                    case "ItogNonCalcTime":
                        iAttr._ItemType = 9; //63.0.1.36
                        break;
                    default:
                        break;
                }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4WarmInput(ItemAttributesVkt8 iAttr)
                {
            // Same rule as the pipe getters: CURRENT values come from the component, archive types
            // return the HDA marker, and anything else returns Bad.
            switch (iAttr._ArchType)
                    {
                        case Vkt8.ARCHIVE_TYPE.CURRENT:
                            return _Vkt8.GetOpcValueByItem4WarmInput((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD:
                        case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS:
                            return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now);
                        default:
                            return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now);
                    }//switch
                }

        /// <summary>
        /// Продолжение разбора информационных дополнительых переменных для ТВ, ГВ после того, как узнали, что это именно они
        /// </summary>
        /// <param name="item">Переменная</param>
        /// <param name="iAttr">Атрибуты</param>
        /// <param name="kind">Данные разбора</param>
        /// <param name="IsWarm">По теплу или газу</param>
        public void ParseExtParam(DriverItem item, ItemAttributesVkt8 iAttr, string kind, Boolean IsWarm)
            {
            // IsWarm picks the heat or gas extra-parameter source and unit, and then number and
            // name are parsed as in the pipe parsers. For example, gas 'ExtParam_4.NSmax' arrives
            // as '4.NSmax' and gives EXT_PAR_G, number 3 and type 2.
            int iIndex = kind.IndexOf(".");
            if (IsWarm)
                    {
                iAttr._UnitType = UNIT_TYPE.UNIT_EXT_PARAM_WARM;
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.EXT_PAR_W;
                }//if
                    else
                    {
                iAttr._UnitType = UNIT_TYPE.UNIT_EXT_PARAM_GAS;
                iAttr._bigSourceName = Vkt8.BIG_SOURCE_NAME.EXT_PAR_G;
                }//else
            string strNumber = kind.Substring(0, iIndex);
            kind = kind.Remove(0, iIndex + 1);
            iAttr._ItemNumber = int.Parse(strNumber) - 1;
            switch (kind)
                {
                    case "Value":
                        iAttr._ItemType = 0; //24.0.1.13
                        break;
                    case "NSmin":
                        iAttr._ItemType = 1; //29.0.1.16
                        break;
                    case "NSmax":
                        iAttr._ItemType = 2; //34.0.1.19
                        break;
                    case "NSots":
                        iAttr._ItemType = 3; //39.0.1.22
                        break;
                    default:
                        break;
                }//switch
        }

        /// <summary/>
        public OpcValue GetOpcValueByItem4ExtPar(ItemAttributesVkt8 iAttr, Boolean IsWarm)
            {
                // IsWarm is passed on to the component, so one getter serves both the heat and gas
                // extra parameters.
                switch (iAttr._ArchType)
                {//3.0.1.3}
                    case Vkt8.ARCHIVE_TYPE.CURRENT:
                        return _Vkt8.GetOpcValueByItem4ExtPar((int)(iAttr._ItemType), iAttr._ItemNumber, iAttr._DriverItem._options.Kind, IsWarm);
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_HOUR:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DAILY:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_MONTH:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_DEC:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_REGISTER:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_CHANGE_BD:
                    case Vkt8.ARCHIVE_TYPE.ARCHIVE_ADMIN_EVENTS:
                        return new OpcValue("Use OPC HDA server", OpcQuality.BadCommFailure, System.DateTime.Now);
                    default:
                        return new OpcValue(0, OpcQuality.Bad, System.DateTime.Now);
                }//switch
            }

        #endregion

        /// <inheritdoc />
        public override void RemoveChildByDevice(IDriverElement element) {
            // Removes the first attributes entry whose item is the element. It searches the
            // current array first and the archive array only if nothing matched.
            int i = 0;
            for(i = 0;i < _attributesArrayAll_Current.GetCount();i = i + 1) {
                ItemAttributesVkt8 iAttr = _attributesArrayAll_Current.GetAt(i);
                if (iAttr._DriverItem == element) {
                    _attributesArrayAll_Current.Remove(iAttr);
                    i = -1; //11.0.3.5
                    break;
                }//if
            }//for last atribs
            // Setting i to -1 before break marks a match. A loop that finishes leaves i at the
            // array count, which is never negative, so the archive search runs only when the
            // current array had no match.
            if (i >= 0)
                {
                for(i = 0;i < _attributesArrayAll_Archive.GetCount();i = i + 1) {
                    ItemAttributesVkt8 iAttr = _attributesArrayAll_Archive.GetAt(i);
                    if (iAttr._DriverItem == element) {
                        _attributesArrayAll_Archive.Remove(iAttr);
                        i = -1; //25.0.3.13
                        break;
                    }//if
                }//for archive atribs
            }//if
        }
    }
}
