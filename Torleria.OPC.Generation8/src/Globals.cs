using System;
using System.Collections;

namespace Torleria.OPC.Generation8
{
	/// <summary>
	/// класс для представления конфигурации порта связи
	/// </summary>	
	internal class DeviceCommSettings
	{
		/// <summary>
		/// Тип соединения
		/// </summary>
		public string _ConnectType;
		/// <summary>
		/// Имя порта (если непосредственное соединение)
		/// </summary>
		public string _CommName;
		/// <summary>
		/// Скорость порта
		/// </summary>
		public int _BaudRate;
		/// <summary>
		/// Строка начальной инициалиции
		/// </summary>
		public string _InitStr;
		/// <summary>
		/// Режим дозвона  (импульсный / тональный)
		/// </summary>
		public string _DialMode;
		/// <summary>
		///  сетевой адрес, с которым работает компьютер
		/// </summary>
		public string _PhoneNumber;
		/// <summary>
		/// Время ожидания ответа (в секундах)
		/// </summary>
		public int _ConnectTout;
		/// <summary>
		/// IP адрес
		/// </summary>
		public string _IPAddress;
		/// <summary>
		/// Номер IP порта
		/// </summary>
		public int _IPPort;
		/// <summary>
		/// Таймаут ожидания связи с устройством ---------------------------------------------------------------
		/// </summary>
		public int _HardwareTout;
		/// <summary>
		/// Таймаут перед повторным опросом устройства
		/// </summary>
		public int _RepeatTout;
		/// <summary>
		/// Кол-во подряд идущих повторных опросов устройства, после сбоя
		/// </summary>
		public int _RepeatCnt;
		/// <summary>
		/// Тип IP SOURCE порта (TCP или UDP)
		/// </summary>
		public int _IPPortSource;
		/// <summary>
		/// Определяет тип протокола RTU or ASCII
		/// </summary>
		public Globals.CModbusManager.TProtocolType _ProtocolType;

		/// <summary>
		/// Конструктор класса
		/// </summary>
		public DeviceCommSettings()
		{
			// The connect type and dial mode are held as text, so these defaults must match the
			// TConnectTypes and TDialMode constants character for character. The default connect
			// type equals TConnectTypes.Direct.
			this._ConnectType = "Непосредственное";
			this._CommName = "COM1";
			this._BaudRate = 9600;
			this._InitStr = "ATZ";
			this._DialMode = "Тональный";
			this._PhoneNumber = "1234567890";
			this._ConnectTout = 15;
			this._IPAddress = "000.000.000.000";
			this._IPPort = 0;
			this._HardwareTout = 0;
			this._RepeatTout = 0;
			this._RepeatCnt = 0;
			this._IPPortSource = 0;
			this._ProtocolType = Globals.CModbusManager.TProtocolType.MODBUS_ASCII;
		}

		/// <summary>
		/// Copies every argument as given, with no range or format checks.
		/// </summary>
		public DeviceCommSettings(string ConnectType, string CommName, int BaudRate, string InitStr, string DialMode, string PhoneNumber,
			int ConnectTout, string IPAddress, int IPPort, int HardwareTout, int RepeatTout, int RepeatCnt, int IPPortSource, Globals.CModbusManager.TProtocolType ProtocolTypes)
		{
			this._ConnectType = ConnectType;
			this._CommName = CommName;
			this._BaudRate = BaudRate;
			this._InitStr = InitStr;
			this._DialMode = DialMode;
			this._PhoneNumber = PhoneNumber;
			this._ConnectTout = ConnectTout;
			this._IPAddress = IPAddress;
			this._IPPort = IPPort;
			this._HardwareTout = HardwareTout;
			this._RepeatTout = RepeatTout;
			this._RepeatCnt = RepeatCnt;
			this._IPPortSource = IPPortSource;
			this._ProtocolType = ProtocolTypes;
		}

		/// <summary>
		///  класс содержит описание допустимых типов соединений
		/// </summary>
		public class TConnectTypes
		{
			/// <summary>
			/// Непос-ное соединение
			/// </summary>
			public const string Direct = "Непосредственное";
			/// <summary>
			/// Модемное соединение
			/// </summary>
			public const string Modem = "Модемное";
			/// <summary>
			/// По локальной (или глобальной) сети UDP
			/// </summary>
			public const string IPNetworkUDP = "IP network (UDP)";
			/// <summary>
			/// По локальной (или глобальной) сети TCP
			/// </summary>
			public const string IPNetworkTCP = "IP network (TCP)";
		}
		/// <summary>
		///  класс содержит описание допустимых типов дозвона
		/// </summary>
		public  class TDialMode
		{
			/// <summary>
			/// импульсный 
			/// </summary>
			public const string Impulse = "Импульсный";
			/// <summary>
			/// тональный 
			/// </summary>
			public const string Tone = "Тональный";
		}

		/// <summary>
		/// These display names are separate from the TProtocolType enum in _ProtocolType. Nothing
		/// in the code links the two.
		/// </summary>
		public class TDeviceProtocolTypes
		{
			public const string ModbusRTU = "Modbus RTU";
			public const string ModbusASCII = "Modbus ASCII";
	
		}
	
	
	}

	/// <summary>
	/// Класс представлящий массив из NDevices
	/// </summary>
	internal class DeviceArray
	{
		/// <summary>
		/// The list takes duplicates and nulls. GetAt casts every element to BasicDevice.
		/// </summary>
		private System.Collections.ArrayList _devArray = new ArrayList();

		/// <summary>
		/// Конструктор класса
		/// </summary>
		public DeviceArray()
		{
		}

		/// <summary>
		///  добавление элемента в массив
		/// </summary>
		/// <param name="device">добавляемый элемент</param>
		public void Add(BasicDevice device)
		{
			_devArray.Add(device);
		}

		/// <summary>
		/// получить элемент массива
		/// </summary>
		/// <param name="pos">номер элемента</param>
		/// <returns></returns>
		public BasicDevice GetAt(int pos)
		{
			// Rejects an index outside 0..Count-1 here, before the list is touched.
			if( pos >= _devArray.Count || pos < 0 )
				throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			return (BasicDevice)_devArray[pos];
		}
		/// <summary>
		/// получить размер массива
		/// </summary>
		/// <returns></returns>
		public int GetCount()
		{
			return this._devArray.Count;
		}
		/// <summary>
		/// Удаление элемента из массива
		/// </summary>
		/// <param name="d">удаляемый девайс</param>
		public void Remove(BasicDevice d)
		{
			// Removes only the first element equal to d. Nothing happens if d is not in the list.
			this._devArray.Remove(d);
		}
		/// <summary>
		/// очистка массива
		/// </summary>
		public void Clear()
		{
			this._devArray.Clear();
		}

	}



	/// <summary>
	///  класс массивов из массивов устройств с одинаковым типом связи
	/// </summary>
	internal class SameCommDeviceArray
	{
		/// <summary>
		/// Each element is a DeviceArray, meant to group devices that share the same link settings.
		/// </summary>
		private System.Collections.ArrayList _devSameCommArray = new ArrayList();
		/// <summary>
		/// конструктор класса
		/// </summary>
		public SameCommDeviceArray()
		{
		}
		/// <summary>
		/// добавление элемента в массив
		/// </summary>
		/// <param name="devArray">добавляемый элемент</param>
		public void Add(DeviceArray devArray)
		{
			this._devSameCommArray.Add(devArray);
		}
		/// <summary>
		///  получить элемент массива
		/// </summary>
		/// <param name="pos">номер элемента</param>
		/// <returns></returns>
		public DeviceArray GetAt(int pos)
		{
			// Rejects an index outside 0..Count-1 here, before the list is touched.
			if( pos >= _devSameCommArray.Count || pos < 0 )
				throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			return (DeviceArray)_devSameCommArray[pos];
		}
		/// <summary>
		/// получить размер массива
		/// </summary>
		/// <returns></returns>
		public int GetCount()
		{
			return this._devSameCommArray.Count;
		}
		/// <summary>
		/// Удаление элемента из массива
		/// </summary>
		/// <param name="d">удаляемый элемент</param>
		public void Remove(DeviceArray d)
		{
			// Removes only the first matching group. Nothing happens if the group is absent.
			this._devSameCommArray.Remove(d);
		}
		/// <summary>
		/// удаление всех элементов
		/// </summary>
		public void Clear()
		{
			this._devSameCommArray.Clear();
		}

	}


	/// <summary>
	/// класс типов устройств
	/// </summary>
	internal  class KindDevices
	{
		/// <summary>
		/// ИМ2300
		/// </summary>
		public const string KindIM_Device = "IM_Device";
		/// <summary>
		///  ВКТ8-ПКР
		/// </summary>
		public const string KindVkt8_Device = "Vkt8_Device";

		/// <summary>
		/// SKxxx
		/// </summary>
		public const string KindSK360_Device = "Specon_SK360_Device";
		/// <summary>
		/// The SK kinds follow the pattern "Specon_SK&lt;model&gt;_Device". Kinds are compared as
		/// text, so renaming a value changes which devices match.
		/// </summary>
		public const string KindSK224_Device = "Specon_SK224_Device";
		public const string KindSK601_Device = "Specon_SK601_Device";
		public const string KindSK321_Device = "Specon_SK321_Device";
		public const string KindSK124_Device = "Specon_SK124_Device";
		public const string KindSK244_Device = "Specon_SK244_Device";
		public const string KindSK290_Device = "Specon_SK290_Device";
		public const string KindSK295_Device = "Specon_SK295_Device";
		public const string KindSK296_Device = "Specon_SK296_Device";
		public const string KindSK601_RD_Device = "Specon_SK601_RD_Device";
		public const string KindSK264_Device = "Specon_SK264_Device";
		public const string KindSK411_Device = "Specon_SK411_Device";
        public const string KindSK321RTP_Device = "Specon_SK321RTP_Device";
        public const string KindSK244BKZ_Device = "Specon_SK244BKZ_Device";
	}

	/// <summary>
	/// класс типов соединений
	/// </summary>
	internal class KindsConnection
	{
		/// <summary>
		/// соединение связи
		/// </summary>
		public const string Connection = "Connection";
		/// <summary>
		/// модемное соединение
		/// </summary>
		public const string ModemConnected = "ModemConnected";
		/// <summary>
		/// опрос опрошен 
		/// </summary>
		public const string Ready4Disconnect = "Ready4Disconnect";
		/// <summary>
		/// соединение можно разорвать		
		/// </summary>
		public const string CanDisconnect= "CanDisconnect";		
	}
}
