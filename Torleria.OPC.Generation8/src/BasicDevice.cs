/*
 * Provides the element tree of the driver and the base device class that holds a device's link
 * settings and sends one request buffer over a serial port, a modem, an IP socket or a map file.
 * DriverElement is a node that does nothing. Group keeps its child items in a list, passes timer
 * ticks to each of them, and hands the checking, creation and removal of children to its
 * BasicDevice. BasicDevice is itself a Group whose _device is itself. When a 'Connection' item is
 * added, ValidateDevCommSettings reads its properties into the device fields and into one
 * DeviceCommSettings entry. TransmitBuffer later uses those fields to pick the transport from the
 * comm port's connect type, send _outBuffer, and fill _inBuffer and _nBytesRead.
 */
using InSAT.MasterOpc.Common;
using InSAT.OPC;
using System;
using System.Collections;
using CCommPort = CGeneration8Common.CCommPort;
using CMapFile = Globals.CMapFile;
using CModbusManager = Globals.CModbusManager;
using CIntWraper = Globals.CIntWraper;
namespace Torleria.OPC.Generation8
{
    /// <summary>
    /// A node of the driver's element tree that holds the driver, the element options and the item
    /// callback. The base methods do nothing, and AddChild returns null, so a plain element takes
    /// no children.
    /// </summary>
    internal class DriverElement : IDriverElement
    {
        public MainDriver _driver;
        public IElementOptions _options;
        public IItemCallback _callback;

        public DriverElement(IElementOptions options, MainDriver driver, IItemCallback callback)
        {
            _driver = driver;
            _options = options;
            _callback = callback;
        }

        /// <summary>
        /// Does nothing here; Group overrides it to pass each tick on to its children.
        /// </summary>
        public virtual void OnTimer()
        {

        }

        public virtual IDriverElement AddChild(IElementOptions options, IItemCallback callback) 
        {
            return null;
        }

        public virtual void RemoveChild(IDriverElement element)
        {

        }
    }

    /// <summary>
    /// A node whose children are the items its device creates. It keeps them in _driverItems so
    /// that timer ticks reach each one, and it sends creation, validation and removal to _device.
    /// </summary>
    internal class Group : DriverElement
    {
        public BasicDevice _device;
        public IServices _Services;
        /// <summary>
        /// Holds only elements returned by _device.CreateVariableItem; AddChild adds them and
        /// RemoveChild takes them out.
        /// </summary>
        private ArrayList _driverItems = new ArrayList();

        /// <summary>
        /// This form leaves _device null. BasicDevice uses it and then sets _device to itself, so a
        /// Group built this way needs _device set before AddChild or RemoveChild runs.
        /// </summary>
        public Group(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services)
            : base(options, driver, callback)
        {
            _Services = Services;
            _driver = driver;
            _options = options;
            _callback = callback;
        }

        /// <summary>
        /// Binds the group to an existing device. CheckForAllGroupKinds is a non-virtual empty
        /// method, so the call on the last line has no effect.
        /// </summary>
        public Group(IElementOptions options, MainDriver driver, IItemCallback callback, BasicDevice BasicDevice, IServices Services)
            : base(options, driver, callback)
        {
            _Services = Services;
            _driver = driver;
            _options = options;
            _callback = callback;
            _device = BasicDevice;
            _device.CheckForAllGroupKinds(options);
        }
        public override void OnTimer()
        {
            // Children are ticked in the order they were added.
            foreach (DriverElement d in _driverItems)
            {
                d.OnTimer();
            }
        }

        /// <summary>
        /// The order matters. ValidateDevCommSettings runs first and can throw for a bad or second
        /// 'Connection' item before any item exists. A null from CreateVariableItem means the
        /// device makes no item for these options, and that becomes a category mismatch error. The
        /// counters and the list change only once an item has been made.
        /// </summary>
        public override IDriverElement AddChild(IElementOptions options, IItemCallback callback)
        {
            _device.ValidateDevCommSettings(options);
            IDriverElement e = _device.CreateVariableItem(options, callback);

            if (e == null)
            {

                string strError = string.Format("Несоответствие категорий");
                throw new UserException(strError, _Services);
            }

            // _ChildrenCnt goes up on every add and on every remove, so it counts changes to the
            // child set. _RealChildrenCnt goes up here and down on removal, so it holds how many
            // children exist. For example, add, add, remove gives _ChildrenCnt 3 and
            // _RealChildrenCnt 1.
            _device._ChildrenCnt++;
            _device._RealChildrenCnt++;
            _driverItems.Add(e);
            return e;
        }

        /// <summary>
        /// The item is removed from _driverItems here, so a removed item no longer gets OnTimer
        /// calls from this group.
        /// </summary>
        public override void RemoveChild(IDriverElement element)
        {
            base.RemoveChild(element);
            // The device drops its own record of the element before the group's list does.
            // BasicDevice's RemoveChildByDevice throws, so a device that allows removal must
            // override it.
            _device.RemoveChildByDevice(element);
            _driverItems.Remove(element);
            _device._ChildrenCnt++;
            _device._RealChildrenCnt--;
        }
    }



    /// <summary>
    /// The device itself: a Group whose _device is this. It holds the link settings from its
    /// 'Connection' item, the shared request and answer buffers, and the counters and flags that
    /// the driver reads. Its unimplemented virtual methods throw, so each derived device overrides
    /// the ones it uses.
    /// </summary>
    internal class BasicDevice : Group
    {
        public enum Status
        {
            UNKNOWN,
            WORK,
            SKIP
        };

        /// <summary>
        /// These are set from outside by SetCommPort, SetSocket and SetMapFile. TransmitBuffer
        /// reads _commPort's connect type for every kind of link and then uses _Socket or _MapFile
        /// for IP and map-file links.
        /// </summary>
        protected CommPortEx_2 _commPort;
        protected SocketEx _Socket;
        protected CMapFile _MapFile;

        /// <summary>
        /// Read by GetOpcValueByItem4Connection, where a value above zero reports the link as up.
        /// </summary>
        public CIntWraper _connectionStatus = new CIntWraper();
        public bool _object_connected = false;

        /// <summary>
        /// Both start false and are returned as they are by the 'Ready4Disconnect' and
        /// 'CanDisconnect' items.
        /// </summary>
        public bool _ready_for_disconnect = false;
        public bool _can_disconnect = false;

        /// <summary>
        /// Filled from the CallTime, EnableCallInterval, CallPeriod and CallTryCnt properties of
        /// the 'Connection' item; until then the try count stays at 5.
        /// </summary>
        public TimeSpan _call_time = TimeSpan.Zero;
        public TimeSpan _call_enable_interval = TimeSpan.Zero;
        public TimeSpan _call_period = TimeSpan.Zero;
        public int _call_try_cnt = 5;

        public bool _driver_unregged = true;

        /// <summary>
        /// Holds at most one DeviceCommSettings, because ValidateDevCommSettings refuses a second
        /// 'Connection' item once this list has an entry.
        /// </summary>
        public ArrayList _DevCommSettings = new ArrayList();

        /// <summary>
        /// These defaults match the values ValidateDevCommSettings uses when RepeatTout or
        /// RepeatCnt is absent. TransmitBuffer passes them to the comm port and map file
        /// transports.
        /// </summary>
        public int _RepeatTout = 5000;
        public int _RepeatCnt = 5;

        public int _all_items_cnt = 0;

        public bool _BadWaitLength = false;

        public MainDriver.ProgTypes _DriverType;
        public string _StrDeviceTypeName;

        public ulong _OnChangeCnt = 0;
        /// <summary>
        /// Each Prev field starts at 0xFFFFFFFF, which differs from its counter's initial 0, so
        /// every counter and Prev pair starts out unequal.
        /// </summary>
        public ulong _PrevOnChangeCnt = 0xFFFFFFFF;

        public ulong _HDACommandChangeCnt = 0;
        public ulong _PrevHDACommandChangeCnt = 0xFFFFFFFF;


        public ulong _ChildrenCnt = 0;
        public ulong _PrevChildrenCnt = 0xFFFFFFFF;
        public ulong _RealChildrenCnt = 0;

        public ulong _DirectReadCnt = 0;

        /// <summary>
        /// TransmitBuffer sends the first _poketLength.m_Value bytes of _outBuffer and leaves the
        /// answer in _inBuffer, with its length in _nBytesRead.m_Value. Callers fill the request
        /// and its length first, and a request must fit within _MaxBufLen.
        /// </summary>
        public byte[] _outBuffer = new byte[CGeneration8Common.CCommPort._MaxBufLen];
        public byte[] _inBuffer = new byte[CGeneration8Common.CCommPort._MaxBufLen];
        public CIntWraper _poketLength = new CIntWraper();
        public CIntWraper _nBytesRead = new CIntWraper();

        // Сетевой адрес прибора 
        protected int _NetAddress = 0xFF;

        /// <summary>
        /// Set by ValidateDevCommSettings. _ProtocolType and _ModbusType fall back to RTU and
        /// MODBUS for unknown strings, while an unknown parity or stop-bits string leaves its field
        /// as it was.
        /// </summary>
        public CModbusManager.TProtocolType _ProtocolType;
        public CModbusManager.TParityType _ParityType;
        public CModbusManager.TStopbitsType _StopbitsType;
        public CModbusManager.TModbusType _ModbusType;

        /// <summary>
        /// The ByteSize property can set only 7 or 8. TransmitBuffer passes this value as the data
        /// bits for serial and modem links.
        /// </summary>
        public int _ByteSize = 8;
        public Status _Status;

        /// <summary>
        /// Marks its driver type as present in the driver's _ExistentTypes. It also sets _device to
        /// itself, so the AddChild and RemoveChild inherited from Group call this device's own
        /// overrides.
        /// </summary>
        public BasicDevice(IElementOptions options, MainDriver driver, IItemCallback callback, IServices Services, MainDriver.ProgTypes DriverType)
            : base(options, driver, callback, Services)
        {
            _DriverType = DriverType;
            _driver._ExistentTypes[(int)DriverType] = 1;
            _device = this;
        }

        /// <summary>
        /// Like the other throwing virtual methods below, this is a placeholder that a derived
        /// device must override before the driver calls it; the base reports the call as a
        /// UserException.
        /// </summary>
        public virtual void Clear()
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual void AddAttributesForUnitTypeOrName(ItemAttributes iAttr, bool IsUnitType)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }



        public virtual OpcValue GetOpcValueByItemAttributes(ItemAttributes iAttr, string Kind)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual OpcValue GetOpcValueByItem(DriverItem item)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }


        /// <summary>
        /// Group.AddChild calls this for every new item. A derived device returns null for options
        /// it cannot serve, and AddChild turns that into a category mismatch error.
        /// </summary>
        public virtual IDriverElement CreateVariableItem(IElementOptions options, IItemCallback callback)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }


        /// <summary>
        /// Answers the four link-state items and returns null for any other Kind, so a caller can
        /// try this first and then fall back to its own items. Every value is stamped with the
        /// current local time.
        /// </summary>
        public virtual OpcValue GetOpcValueByItem4Connection(DriverItem item)
        {
            if (item._options.Kind == "Connection")
            {
                if (_commPort != null)
                {
                    // A modem link with no carrier reports a failed connection, even if
                    // _connectionStatus still holds an old positive value. IP links skip this
                    // check.
                    if ((_commPort.m_ConnectType != CGeneration8Common.CCommPort.TConnectType.IPNetworkConnectUDP) &&
                        (_commPort.m_ConnectType != CGeneration8Common.CCommPort.TConnectType.IPNetworkConnectTCP))
                    {
                        if ((_commPort.m_ConnectType == CGeneration8Common.CCommPort.TConnectType.ModemConnect) && (_commPort.m_ModemConnected == 0))
                        {
                            return new OpcValue(0, OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
                        }
                    }
                }

                // Example: a direct serial link with _connectionStatus 1 gives (1, GOOD), and with
                // 0 gives (0, BAD_COMM_FAILURE). A null _commPort skips the carrier check and goes
                // by the status alone.
                if (_connectionStatus.m_Value > 0)
                {
                    return new OpcValue(1, OpcQuality.GOOD, DateTime.Now);
                }
                else
                {
                    return new OpcValue(0, OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
                }
            }
            
            // Modem state means something only on a modem link; other link types report a
            // configuration error instead of a value.
            if (item._options.Kind == "ModemConnected")
            {
                if (_commPort != null)
                {
                    if (_commPort.m_ConnectType == CGeneration8Common.CCommPort.TConnectType.ModemConnect)
                    {
                        return new OpcValue(_object_connected, OpcQuality.GOOD, DateTime.Now);
                    }
                    else
                    {
                        return new OpcValue(false, OpcQuality.BAD_CONFIG_ERROR, DateTime.Now);
                    }
                }
                else
                {
                    return new OpcValue(false, OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
                }
            }

            // With a port present, any kind of link reports the flag as GOOD; only a missing port
            // gives BAD_COMM_FAILURE.
            if (item._options.Kind == "Ready4Disconnect")
            {
                if (_commPort != null)
                {
                    return new OpcValue(_ready_for_disconnect, OpcQuality.GOOD, DateTime.Now);
                }
                else
                {
                    return new OpcValue(false, OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
                }
            }

            // On a modem link the flag is always returned, but its quality is GOOD only while
            // _object_connected is true. Other kinds of link report a configuration error.
            if (item._options.Kind == "CanDisconnect")
            {
                if (_commPort != null)
                {
                    if (_commPort.m_ConnectType == CGeneration8Common.CCommPort.TConnectType.ModemConnect)
                    {
                        if (_object_connected)
                        {
                            return new OpcValue(_can_disconnect, OpcQuality.GOOD, DateTime.Now);
                        }
                        else
                        {
                            return new OpcValue(_can_disconnect, OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
                        }
                    }
                    else
                    {
                        return new OpcValue(false, OpcQuality.BAD_CONFIG_ERROR, DateTime.Now);
                    }
                }
                else
                {
                    return new OpcValue(false, OpcQuality.BAD_COMM_FAILURE, DateTime.Now);
                }
            }

            return null;
        }

        /// <summary>
        /// Only a 'Connection' item is checked; other kinds pass through untouched. A required
        /// property that is absent throws a UserException naming it. RepeatTout, RepeatCnt,
        /// IPPortSource, DeviceProtocolType, ByteSize, Parity, StopBits and ModbusType have
        /// defaults. Values are unboxed by direct cast, so a value of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        public virtual void ValidateDevCommSettings(IElementOptions options)
        {
            if (options.Kind == "Connection")
            {
                if (_device._DevCommSettings.Count > 0)
                {
                    throw new UserException(string.Format("Несоответствие категорий! Недопустимо создание более одной переменной 'Канал связи' для устройства!"), _Services);
                }


                IProperty prop = null;
                string strConnectType = "";
                string strCommPort = "";
                int BaudRate = 0;
                string strModemInitStr = "";
                string strDialMode = "";
                string strPhoneNumber = "";
                int ConnectTimeout = 0;
                string strIPAddress = "";
                int IPPort = 0;
                int ReadTimeout = 0;
                int RepeatTout = 0;
                int RepeatCnt = 0;
                int IPPortSource = 0;

                string strDeviceProtocolType = "";
                // These three start at "8", "нет" and "1", so absent properties still give 8 data
                // bits, no parity and one stop bit.
                string strByteSize = "8";
                string strParity = "нет";
                string strStopBits = "1";
                string strModbusType = "";

                prop = options.Properties.Find("ConnectType");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Тип соединения' переменной 'Канал связи'!"), _Services);
                }
                strConnectType = (string)prop.Value;

                prop = options.Properties.Find("CommPort");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'COM-порт' переменной 'Канал связи'!"), _Services);
                }
                strCommPort = (string)prop.Value;

                prop = options.Properties.Find("BaudRate");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Скорость обмена' переменной 'Канал связи'!"), _Services);
                }
                BaudRate = (int)prop.Value;

                prop = options.Properties.Find("ModemInitStr");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Строка инициализации модема' переменной 'Канал связи'!"), _Services);
                }
                strModemInitStr = (string)prop.Value;

                prop = options.Properties.Find("DialMode");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Режим набора номера' переменной 'Канал связи'!"), _Services);
                }
                strDialMode = (string)prop.Value;

                prop = options.Properties.Find("PhoneNumber");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Номер телефона' переменной 'Канал связи'!"), _Services);
                }
                strPhoneNumber = (string)prop.Value;

                prop = options.Properties.Find("NetAddress");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Сетевой адрес прибора' переменной 'Канал связи'!"), _Services);
                }
                // The address goes straight into _NetAddress, which the transmit methods put into
                // their no-answer log messages.
                _NetAddress = (int)prop.Value;

                prop = options.Properties.Find("ConnectTimeout");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Тайм-аут на повторное соединение' переменной 'Канал связи'!"), _Services);
                }
                ConnectTimeout = (int)prop.Value;

                prop = options.Properties.Find("IPAddress");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'IP адрес' переменной 'Канал связи'!"), _Services);
                }
                strIPAddress = (string)prop.Value;

                prop = options.Properties.Find("IPPort");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'IP порт' переменной 'Канал связи'!"), _Services);
                }
                IPPort = (int)prop.Value;

                prop = options.Properties.Find("HardwareTimeout");
                if (prop == null)
                {
                    throw new UserException(string.Format("Некорректное значение свойства 'Аппаратный тайм-аут на чтение (мс)' переменной 'Канал связи'!"), _Services);
                }
                ReadTimeout = (int)prop.Value;

                // Example: with neither RepeatTout nor RepeatCnt given, the device repeats with
                // 5000 and 5, the same values as the field defaults.
                prop = options.Properties.Find("RepeatTout");
                if (prop == null)
                {
                    RepeatTout = 5000;
                }
                else
                {
                    RepeatTout = (int)prop.Value;
                }

                prop = options.Properties.Find("RepeatCnt");
                if (prop == null)
                {
                    RepeatCnt = 5;
                }
                else
                {
                    RepeatCnt = (int)prop.Value;
                }

                _RepeatTout = RepeatTout;
                _RepeatCnt = RepeatCnt;

                prop = options.Properties.Find("IPPortSource");
                if (prop == null)
                {
                    IPPortSource = 0;
                }
                else
                {
                    IPPortSource = (int)prop.Value;
                }

                prop = options.Properties.Find("DeviceProtocolType");
                if (prop == null)
                {
                    strDeviceProtocolType = "Modbus RTU";
                }
                else
                {
                    strDeviceProtocolType = (string)prop.Value;
                }
                // Any string other than the two known names, an empty one included, selects Modbus
                // RTU.
                switch (strDeviceProtocolType)
                {
                    case "Modbus RTU":
                        _ProtocolType = CModbusManager.TProtocolType.MODBUS_RTU;
                        break;
                    case "Modbus ASCII":
                        _ProtocolType = CModbusManager.TProtocolType.MODBUS_ASCII;
                        break;
                    default:
                        _ProtocolType = CModbusManager.TProtocolType.MODBUS_RTU;
                        break;
                }

                prop = options.Properties.Find("ByteSize");
                if (prop != null)
                {
                    strByteSize = (string)prop.Value;
                }
                // There is no default branch, so a string other than "7" or "8" keeps the
                // _ByteSize already set, which is 8 on a new device.
                switch (strByteSize)
                {
                    case "7":
                        _ByteSize = 7;
                        break;
                    case "8":
                        _ByteSize = 8;
                        break;
                }

                prop = options.Properties.Find("Parity");
                if (prop != null)
                {
                    strParity = (string)prop.Value;
                }
                // As with ByteSize, an unrecognised parity name leaves _ParityType unchanged; the
                // same holds for StopBits below.
                switch (strParity)
                {
                    case "нет":
                        _ParityType = CModbusManager.TParityType.NONE;
                        break;
                    case "неч.":
                        _ParityType = CModbusManager.TParityType.ODD;
                        break;
                    case "чет.":
                        _ParityType = CModbusManager.TParityType.EVEN;
                        break;
                    case "маркер":
                        _ParityType = CModbusManager.TParityType.MARK;
                        break;
                    case "пробел":
                        _ParityType = CModbusManager.TParityType.SPACE;
                        break;
                }

                prop = options.Properties.Find("StopBits");
                if (prop != null)
                {
                    strStopBits = (string)prop.Value;
                }
                switch (strStopBits)
                {
                    case "1":
                        _StopbitsType = CModbusManager.TStopbitsType.STOPBITSTYPE_1;
                        break;
                    case "1.5":
                        _StopbitsType = CModbusManager.TStopbitsType.STOPBITSTYPE_1_5;
                        break;
                    case "2":
                        _StopbitsType = CModbusManager.TStopbitsType.STOPBITSTYPE_2;
                        break;
                }


                prop = options.Properties.Find("ModbusType");
                if (prop != null)
                {
                    strModbusType = (string)prop.Value;
                }
                // An absent or unknown ModbusType selects standard MODBUS.
                switch (strModbusType)
                {
                    case "Modbus 0x03, 0x10":
                        _ModbusType = CModbusManager.TModbusType.MODBUS;
                        break;
                    case "Нестандартные 0x41, 0x42":
                        _ModbusType = CModbusManager.TModbusType.NOTSTANDARD;
                        break;
                    case "Нестандартная 0x43":
                        _ModbusType = CModbusManager.TModbusType.NOTSTANDARDCHARTYPE;
                        break;
                    case "Нестандартная 0x44":
                        _ModbusType = CModbusManager.TModbusType.LOGINMODBUS;
                        break;
                    default:
                        _ModbusType = CModbusManager.TModbusType.MODBUS;
                        break;
                }

                // The settings entry records the link parameters, timeouts, repeats and protocol.
                // Data bits, parity, stop bits and the Modbus type live only in the device fields.
                DeviceCommSettings Settings = new DeviceCommSettings(strConnectType, strCommPort, BaudRate, strModemInitStr, strDialMode,
                    strPhoneNumber, ConnectTimeout, strIPAddress, IPPort, ReadTimeout, RepeatTout, RepeatCnt, IPPortSource, _ProtocolType);
                _device._DevCommSettings.Add(Settings);

                // These four schedule properties are required. The first three are unboxed as
                // TimeSpan and CallTryCnt as int.
                prop = options.Properties.Find("CallTime");
                if (prop == null)
                    throw new UserException(string.Format("Некорректное значение свойства 'CallTime' переменной 'Канал связи'!"), _Services);
                _device._call_time = (TimeSpan)prop.Value;

                prop = options.Properties.Find("EnableCallInterval");
                if (prop == null)
                    throw new UserException(string.Format("Некорректное значение свойства 'EnableCallInterval' переменной 'Канал связи'!"), _Services);
                _device._call_enable_interval = (TimeSpan)prop.Value;

                prop = options.Properties.Find("CallPeriod");
                if (prop == null)
                    throw new UserException(string.Format("Некорректное значение свойства 'CallPeriod' переменной 'Канал связи'!"), _Services);
                _device._call_period = (TimeSpan)prop.Value;

                prop = options.Properties.Find("CallTryCnt");
                if (prop == null)
                    throw new UserException(string.Format("Некорректное значение свойства 'CallTryCnt' переменной 'Канал связи'!"), _Services);
                _device._call_try_cnt = (int)prop.Value;
            }
        }

        public virtual ItemAttributes SetItemAttributese(DriverItem item)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual int GetConnect()
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual int WorkLoop()
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual int Read(DriverItem item)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual void ChangeSubscribeInterval(DriverItem item, TimeSpan interval)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual int Read(DriverItem item, DateTime startTime, DateTime endTime, IHistorianReadAnswer HistorianReading, IHistoricAdviseAnswer AdviseReading)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual int RemoveItemFromArchRead(DriverItem item)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual int CheckReady4Disconnect()
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        public virtual void CheckBeforeModemConnect()
        {
            string strError = string.Format("Метод CheckBeforeModemConnect не должен был вызываться!");
            throw new UserException(strError, _Services);
        }

        /// <summary>
        /// These setters only store the reference; TransmitBuffer decides later which transport is
        /// used.
        /// </summary>
        public void SetCommPort(CommPortEx_2 port)
        {
            _commPort = port;
        }

        public void SetSocket(SocketEx soc)
        {
            _Socket = soc;
        }

        public void SetMapFile(CMapFile map)
        {
            _MapFile = map;
        }

        public void SetServices(IServices serv)
        {
            _Services = serv;
        }

        /// <summary>
        /// Non-virtual and empty, so the Group constructor's call to it changes nothing.
        /// </summary>
        public void CheckForAllGroupKinds(IElementOptions options)
        {
        }

        /// <summary>
        /// Returns 1 on success and 0 otherwise. From the port, 0 means no answer, -1 means a
        /// checksum mismatch after the repeats, and any other value means success. Exceptions are
        /// logged and turned into 0, so callers only ever see 1 or 0.
        /// </summary>
        public virtual int TransmitByCommPort(byte[] OutBuffer, int PoketLength, byte[] InBuffer, ref int nBytesRead, int RepeatTimeout,
                                              int RepeatCounter, bool CheckCrc, int DataBitsPar, CCommPort.TParity ParityPar, CCommPort.TStopBits StopBitsPar)
        {
            try
            {
                int ret = 0;


                ret = _commPort.SendAndRecieve(OutBuffer, PoketLength, InBuffer, ref nBytesRead, RepeatTimeout, RepeatCounter,
                                                          CheckCrc, DataBitsPar, ParityPar, StopBitsPar);


                if (ret == 0)
                {
                    string strMessage = string.Format("Устройство №{0} не отвечает!", _NetAddress);
                    _Services.Logger.AddMessage(strMessage);
                    return 0;
                }

                if (ret == -1)
                {
                    bool DoAddMessage = true;
                    // With a modem link and no carrier, a checksum failure is expected noise,
                    // so it is not logged.
                    if (_commPort != null)
                    {
                        if (_commPort.m_ConnectType == CCommPort.TConnectType.ModemConnect)
                        {
                            if (_commPort.m_ModemConnected == 0)
                            {
                                DoAddMessage = false;
                            }
                        }
                    }
                    if (DoAddMessage == true)
                    {
                        string strMessage = string.Format("Не совпала контрольная сумма! (выполнено {0} попыток)", RepeatCounter);
                        _Services.Logger.AddMessage(strMessage);
                    }
                    return 0;
                }
                return 1;
            }
            catch (Exception ex)
            {
                _Services.Logger.AddMessage(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// SendEndRecieve takes a whole array, so the first PoketLength bytes are copied into an
        /// array of exactly that length. On success the answer is copied into InBuffer and its
        /// length into nBytesRead. An answer longer than InBuffer makes Array.Copy throw, and the
        /// catch turns that into 0.
        /// </summary>
        public virtual int TransmitByIpNetwork(byte[] OutBuffer, int PoketLength, byte[] InBuffer, ref int nBytesRead)
        {
            try
            {
                byte[] ar = new byte[PoketLength];
                Array.Copy(OutBuffer, 0, ar, 0, PoketLength);
                byte[] Answer = null;
                SocketEx.RetCode rcode = _Socket.SendEndRecieve(ar, ref Answer);
                switch (rcode)
                {
                    case SocketEx.RetCode.fSUCCESS:
                        nBytesRead = Answer.GetLength(0);
                        Array.Copy(Answer, 0, InBuffer, 0, nBytesRead);
                        return 1;
                    // fERROR and fUSER_BREAK fail without a log message, while a timeout and a bad
                    // CRC are logged. A code not listed here reaches the return 1 after the
                    // switch.
                    case SocketEx.RetCode.fERROR:
                        return 0;
                    case SocketEx.RetCode.fTIMEOUT:
                        {
                            string strMessage = string.Format("Устройство №{0} не отвечает!", _NetAddress);
                            _Services.Logger.AddMessage(strMessage);
                            return 0;
                        }
                    case SocketEx.RetCode.fUSER_BREAK:
                        return 0;
                    case SocketEx.RetCode.fBAD_CRC:
                        {
                            // The attempt count comes from the socket's _try_cnt, as no repeat
                            // count is passed to this method.
                            string strMessage = string.Format("Не совпала контрольная сумма! (выполнено {0} попыток)", _Socket._try_cnt);
                            _Services.Logger.AddMessage(strMessage);
                            return 0;
                        }
                }
                return 1;
            }
            catch (Exception ex)
            {
                _Services.Logger.AddMessage(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Uses the same 1 or 0 result as TransmitByCommPort. The byte count is passed as the
        /// wrapper so the map file writes it directly, and a checksum mismatch is logged regardless
        /// of link state, with no modem check.
        /// </summary>
        public virtual int TransmitByMapFile(byte[] OutBuffer, int PoketLength, byte[] InBuffer, CIntWraper nBytesRead, int RepeatTimeout, int RepeatCounter, bool CheckCrc)
        {
            try
            {
                int ret = _MapFile.SendAndRecieve(OutBuffer, PoketLength, InBuffer, nBytesRead, RepeatTimeout, RepeatCounter, CheckCrc);

                if (ret == 0)
                {
                    string strMessage = string.Format("Устройство №{0} не отвечает!", _NetAddress);
                    _Services.Logger.AddMessage(strMessage);
                    return 0;
                }

                if (ret == -1)
                {
                    string strMessage = string.Format("Не совпала контрольная сумма! (выполнено {0} попыток)", RepeatCounter);
                    _Services.Logger.AddMessage(strMessage);
                    return 0;
                }
                return 1;
            }
            catch (Exception ex)
            {
                _Services.Logger.AddMessage(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Runs one exchange with the shared buffers. It turns the device's parity and stop bits
        /// into the port's types, sets the protocol on the transport picked by the comm port's
        /// connect type, and returns that transport's 1 or 0. A connect type not listed returns 0
        /// without sending anything.
        /// </summary>
        public virtual int TransmitBuffer()
        {
            int retCode = 0;

            int DataBitsPar = _ByteSize;
            CCommPort.TParity ParityPar;
            // Unknown values fall back to no parity here and to one stop bit below, so the port
            // always gets a setting it knows.
            switch (_ParityType)
            {
                case CModbusManager.TParityType.NONE:
                    ParityPar = CCommPort.TParity.none;
                    break;
                case CModbusManager.TParityType.ODD:
                    ParityPar = CCommPort.TParity.odd;
                    break;
                case CModbusManager.TParityType.EVEN:
                    ParityPar = CCommPort.TParity.even;
                    break;
                case CModbusManager.TParityType.MARK:
                    ParityPar = CCommPort.TParity.mark;
                    break;
                case CModbusManager.TParityType.SPACE:
                    ParityPar = CCommPort.TParity.space;
                    break;
                default:
                    ParityPar = CCommPort.TParity.none;
                    break;
            }


            CCommPort.TStopBits StopBitsPar;
            switch (_StopbitsType)
            {
                case CModbusManager.TStopbitsType.STOPBITSTYPE_1:
                    StopBitsPar = CCommPort.TStopBits.one;
                    break;
                case CModbusManager.TStopbitsType.STOPBITSTYPE_1_5:
                    StopBitsPar = CCommPort.TStopBits.onePointFive;
                    break;
                case CModbusManager.TStopbitsType.STOPBITSTYPE_2:
                    StopBitsPar = CCommPort.TStopBits.two;
                    break;
                default:
                    {
                        StopBitsPar = CCommPort.TStopBits.one;
                        break;
                    }
            }


            // _commPort must be set even for IP and map-file links, because its connect type
            // decides the transport; with no port this line throws.
            switch (_commPort.m_ConnectType)
            {
                case CGeneration8Common.CCommPort.TConnectType.ModemConnect:
                case CGeneration8Common.CCommPort.TConnectType.DirectConnect:
                    // The protocol is written into the transport before each exchange, so a change
                    // of _ProtocolType takes effect on the next call. A value other than RTU or
                    // ASCII throws a UserException.
                    switch (_ProtocolType)
                    {
                        case CModbusManager.TProtocolType.MODBUS_RTU:
                            _commPort.m_ProtocolType = CGeneration8Common.CCommPort.TCommProtocolType.COMM__MODBUS_RTU;
                            break;
                        case CModbusManager.TProtocolType.MODBUS_ASCII:
                            _commPort.m_ProtocolType = CGeneration8Common.CCommPort.TCommProtocolType.COMM__ASCII;
                            break;
                        default:
                            throw new UserException("Ошибка выполнения TransmitBuffer!", _Services);
                    }
                    // Passing ref _nBytesRead.m_Value lets the port write the answer length
                    // straight into the shared wrapper.
                    retCode = TransmitByCommPort(_outBuffer, _poketLength.m_Value, _inBuffer, ref _nBytesRead.m_Value, _RepeatTout, _RepeatCnt, true, DataBitsPar, ParityPar, StopBitsPar);
                    break;
                case CGeneration8Common.CCommPort.TConnectType.IPNetworkConnectUDP:
                case CGeneration8Common.CCommPort.TConnectType.IPNetworkConnectTCP:
                    switch (_ProtocolType)
                    {
                        case CModbusManager.TProtocolType.MODBUS_RTU:
                            _Socket._ProtocolType = SocketEx.TSocketProtocolType.SOCK__MODBUS_RTU;
                            break;
                        case CModbusManager.TProtocolType.MODBUS_ASCII:
                            _Socket._ProtocolType = SocketEx.TSocketProtocolType.SOCK__ASCII;
                            break;
                        default:
                            throw new UserException("Ошибка выполнения TransmitBuffer!", _Services);
                    }
                    // IP links get none of the repeat, parity or stop-bit settings; the socket
                    // keeps its own try count.
                    retCode = TransmitByIpNetwork(_outBuffer, _poketLength.m_Value, _inBuffer, ref _nBytesRead.m_Value);
                    break;
                case CGeneration8Common.CCommPort.TConnectType.MapFileConnect:
                    switch (_ProtocolType)
                    {
                        case CModbusManager.TProtocolType.MODBUS_RTU:
                            _MapFile.m_ProtocolType = CMapFile.TMapProtocolType.MAP__MODBUS_RTU;
                            break;
                        case CModbusManager.TProtocolType.MODBUS_ASCII:
                            _MapFile.m_ProtocolType = CMapFile.TMapProtocolType.MAP__ASCII;
                            break;
                        default:
                            throw new UserException("Ошибка выполнения TransmitBuffer!", _Services);
                    }

                    retCode = TransmitByMapFile(_outBuffer, _poketLength.m_Value, _inBuffer, _nBytesRead, _RepeatTout, _RepeatCnt, true);
                    break;
                default:
                    break;
            }
            return retCode;
        }

        /// <summary>
        /// Group.RemoveChild calls this before the element leaves the group's list.
        /// </summary>
        public virtual void RemoveChildByDevice(IDriverElement element)
        {
            string strError = string.Format("Метод не должен был вызываться!");
            throw new UserException(strError, _Services);
        }
    } //BasicDevice

}
