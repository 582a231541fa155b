/*
 * Polls a group of devices on one background thread, and all of them share a single comm port,
 * socket and map-file object. The constructor gives these shared channels to every device, starts
 * the thread and waits up to a second for it to signal. MainThread reads the first device's
 * communication settings to choose the connection type. It then runs either a continuous
 * round-robin loop for direct and IP links, or a modem loop that groups devices by phone number
 * and dials on a daily schedule built by CreateDateArray4Reglament. StopAll flags the socket,
 * aborts and joins the thread, then closes the channel that matches the connection type.
 */
using System.Threading;
using System.Collections;
using System;
using InSAT.MasterOpc.Common;
using InSAT;
using CGeneration8Common;
using Torleria.OPC.Generation8;

namespace Torleria.OPC.Generation8
{
	/// <summary>
	/// Организуем опрос группы устройств в отдельном потоке
	/// </summary>
	internal class MultyDevicesReader
	{
		public DeviceArray _DevArray;		/// Массив устройств, которые проходят опрос в текущем потоке MainThread
		public System.Threading.Thread _Thread; /// Сам поток, который будет опрашивать устройства - _DevArray
		/// <summary>
		/// Created once per reader and handed to every device in the constructor, so all devices of
		/// this reader talk over the same connection.
		/// </summary>
		public SocketEx _Socket;
		public Globals.CMapFile _MapFile;
		private IServices _Services;
        /// <summary>
        /// MainThread sets this on entry; the constructor waits on it so that it returns only after
        /// the thread has started, or after one second at most.
        /// </summary>
        private ManualResetEvent _startThreadEvent = new ManualResetEvent(false);
		/// <summary>
		/// A single port object per reader. MainThread fills in its connect type, dial mode, phone
		/// number and init string before any use, and StopAll reads m_ConnectType to decide which
		/// channel to close.
		/// </summary>
		private CommPortEx_2 _CommPortEx = new CommPortEx_2();
		/// <summary>
		/// Конструктор класса MultyDevicesReader
		/// </summary>
		/// <param name="devArray">Указатель на массив устройств</param>
		public MultyDevicesReader(DeviceArray devArray, string threadName, IServices Services)
		{
			if (devArray == null)
			{
				throw new ArgumentNullException("Bad argument (devArray)!");
			}

			// Needs at least one device because MainThread takes the connection settings from
			// GetAt(0); an empty array is reported with the same exception type as a null one.
			if (devArray.GetCount() < 1) 
			{ 
				throw new ArgumentNullException("Bad argument (devices count)!"); 
			}

            if (Services == null)
			{
				throw new ArgumentNullException("Bad argument (Services)!");
			}

            _Services = Services;

			_Socket = new SocketEx(_Services);
			_MapFile = new Globals.CMapFile(_Services);
			_DevArray = devArray;
			// только так можно разделить связь для разных потоков
			for (int i = 0; i < _DevArray.GetCount(); i++) 
			{
				// Every device receives the same port, socket and map-file objects, and Clear is
				// called only after its channels and services are set.
				_DevArray.GetAt(i).SetCommPort(_CommPortEx);
				_DevArray.GetAt(i).SetSocket(_Socket);
				_DevArray.GetAt(i).SetMapFile(_MapFile);
                _DevArray.GetAt(i).SetServices(_Services);
				_DevArray.GetAt(i).Clear();
			}

			_Thread = new System.Threading.Thread( 
				new System.Threading.ThreadStart(this.MainThread) );
			_Thread.Name = threadName;
			_Thread.Priority = System.Threading.ThreadPriority.Normal;
			// A background thread, so a reader that is never stopped does not keep the process
			// alive.
			_Thread.IsBackground = true;
			_Thread.Start();
            
            // The result of WaitOne is ignored, so the constructor goes on after at most 1000 ms
            // whether or not the thread signalled; MainThread still sleeps another second before
            // it configures the port.
            _startThreadEvent.WaitOne(1000, false);
		}
		~MultyDevicesReader()
		{
			// The finalizer also runs for an object whose constructor threw; if validation failed,
			// _Socket is still null and StopAll is skipped.
			if (_Socket != null) { StopAll(); }
		}

		public void StopAll()
		{	
			_Socket._QuitByUser = true;
			if ( _Thread != null ) 
			{
				_Thread.Abort();
				// Joins in 100 ms steps, at most 50 times (about 5 s), and stops early once the
				// thread is dead; the reference is dropped either way.
				for (int i = 0; i < 50; i++) 
				{
					_Thread.Join(100);
					if ( !_Thread.IsAlive ) { break; }
				}
				_Thread = null;
			}
			_CommPortEx.Close();
			// m_ConnectType is set by MainThread, so if the thread never got that far, the field's
			// initial value decides which channel is closed.
			if (_CommPortEx.m_ConnectType == CGeneration8Common.CCommPort.TConnectType.IPNetworkConnectUDP ||
				_CommPortEx.m_ConnectType == CGeneration8Common.CCommPort.TConnectType.IPNetworkConnectTCP) 
			{
				_Socket.CloseSocket();
			}
			if ( _CommPortEx.m_ConnectType == CGeneration8Common.CCommPort.TConnectType.MapFileConnect ) 
			{
				_MapFile.UnInitEnulatorMapFile();
			}
		}

		public void MainThread() 
		{
            _startThreadEvent.Set();
            Thread.Sleep(1000);
            _CommPortEx.m_pServices = _Services;

			// The first comm-settings entry of the first device decides the link for the whole
			// group. The four known strings map to direct, modem, UDP and TCP; any other string
			// throws UserException, which nothing in this method catches.
			DeviceCommSettings loc_devSettings = (DeviceCommSettings)_DevArray.GetAt(0)._DevCommSettings[0];
			if ( loc_devSettings._ConnectType == "Непосредственное" ) 
			{ 
				_CommPortEx.m_ConnectType = CCommPort.TConnectType.DirectConnect;
			}
			else if ( loc_devSettings._ConnectType == "Модемное" ) 
			{ 
				_CommPortEx.m_ConnectType = CCommPort.TConnectType.ModemConnect;
			}
			else if ( loc_devSettings._ConnectType == "IP network (UDP)" ) 
			{ 
				_CommPortEx.m_ConnectType = CCommPort.TConnectType.IPNetworkConnectUDP;
			}
			else if ( loc_devSettings._ConnectType == "IP network (TCP)" ) 
			{ 
				_CommPortEx.m_ConnectType = CCommPort.TConnectType.IPNetworkConnectTCP;
			}
			else
			{
				throw new UserException("Неподдерживаемый тип связи (MainThread)", _Services);
			}
			// Only the pulse string selects pulse dialing; every other value, including an empty
			// one, gives tone dialing.
			if ( loc_devSettings._DialMode == "Импульсный" ) 
			{
				_CommPortEx._DialMode = CommPortEx_2.TDialMode.PulseMode;
			}
			else
			{
				_CommPortEx._DialMode = CommPortEx_2.TDialMode.ToneMode;
			}
			_CommPortEx._PhoneNumber = loc_devSettings._PhoneNumber;
			_CommPortEx._ModemInitStr = loc_devSettings._InitStr;

			if (_CommPortEx.m_ConnectType != CCommPort.TConnectType.ModemConnect) 
			{
				MainThreadByCommon(loc_devSettings);
			}
			else
			{
				MainThreadByModem(loc_devSettings);
			}
		}

		/// <summary>
		/// Функция определяет количество устройств, к которым разрешен доступ
		/// </summary>
		public int CalcNotSkipCntDevices()
		{
			// Works in two passes: the first turns every SKIP device back to UNKNOWN, so the
			// second counts every device. As a side effect, devices that were skipped are tried
			// again with GetConnect on their next turn.
			int cnt_not_skip_dev = 0;
			int d;
			for (d = 0; d < _DevArray.GetCount(); d++) 
			{
				if (_DevArray.GetAt(d)._Status == BasicDevice.Status.SKIP) 
				{
					_DevArray.GetAt(d)._Status = BasicDevice.Status.UNKNOWN;
				}
			}
			for (d = 0; d < _DevArray.GetCount(); d++) 
			{
				if ( _DevArray.GetAt(d)._Status != BasicDevice.Status.SKIP ) 
				{
					cnt_not_skip_dev++;
				}
			}
			return cnt_not_skip_dev;
		}

		/// <summary>
		/// Главная функция в потоке, который обменивается данными с устройством
		/// </summary>
		public void MainThreadByCommon(DeviceCommSettings loc_devSettings) 
		{
			int n_status = 0;
			int d = 0;				// Счетчик устройств
			int repeat_init_loop = 0;
			int cnt_not_skip_dev = 0;
			DateTime lastDateTime = System.DateTime.Now;
			try 
			{
				// Opens the link once before polling. A serial or map-file link gets a single
				// attempt. For IP, InitSocket is retried every 10 s until it returns nonzero. A
				// zero status, or any exception (which is logged), ends the thread.
				if ( _CommPortEx.m_ConnectType != CCommPort.TConnectType.IPNetworkConnectUDP &&
					_CommPortEx.m_ConnectType != CCommPort.TConnectType.IPNetworkConnectTCP ) 
				{
					if ( _CommPortEx.m_ConnectType == CCommPort.TConnectType.MapFileConnect ) 
					{
						n_status = _MapFile.InitMap( "VKT_X_Simulator_COM2", Globals.CMapFile.TMapProtocolType.MAP__DDD ); 
					}
					else
					{
						n_status = _CommPortEx.GetHardwareConnect( loc_devSettings._CommName, loc_devSettings._BaudRate, loc_devSettings._HardwareTout, CCommPort.TCommProtocolType.COMM__MODEM );
					}
				}
				else 
				{
						for (;;)
						{
						n_status = _Socket.InitSocket( loc_devSettings._IPAddress, loc_devSettings._IPPort, loc_devSettings._RepeatTout, loc_devSettings._RepeatCnt, 
							(_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectTCP), 
							loc_devSettings._IPPortSource);
						if (n_status != 0) break;
						System.Threading.Thread.Sleep(10000);
						}
				}
				if ( n_status == 0 ) 
				{
					return;
				}
			}
			catch (Exception e) 
			{
                _Services.Logger.AddMessage(e.Message);
				return;
			}

			// Endless round robin. Each device gets one step per pass, and "continue" moves on to
			// the next device rather than retrying the same one.
			for(;;)
			{
				for (d = 0; d < _DevArray.GetCount(); d++) 
				{
					cnt_not_skip_dev = 0;
					cnt_not_skip_dev = CalcNotSkipCntDevices();
					if (cnt_not_skip_dev == 0) 
					{
						Thread.Sleep(6000);
						continue;
					}
					BasicDevice device = _DevArray.GetAt(d);
                    // While the driver for this device type counts as unregistered, the device is
                    // held at UNKNOWN with connection value 0 and skipped after a 100 ms pause.
                    if (device._driver._DriverUnregged[(int)device._DriverType] > 0)
					{
						device._Status = BasicDevice.Status.UNKNOWN;
						device._connectionStatus.m_Value = 0;
						Thread.Sleep(100);
						continue;
					}
					bool need_init = false;
					// Reconnection applies only to IP links. The first step just sets
					// repeat_init_loop; after that, need_init is true only when no device in the
					// array is in WORK. For example, with three devices all UNKNOWN, the socket is
					// closed and reopened before the next device is polled.
					if (_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectUDP ||
						_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectTCP ) 
					{
						if (repeat_init_loop != 0) 
						{
							need_init = true;
							for (int i = 0; i < _DevArray.GetCount(); i++) 
							{
								if ( _DevArray.GetAt(i)._Status == BasicDevice.Status.WORK ) 
								{
									need_init = false;
								}
							}
						}
						else { repeat_init_loop = 1; }
					}
					if ( need_init ) 
					{
						if ( _CommPortEx.m_ConnectType != CCommPort.TConnectType.IPNetworkConnectUDP &&
							_CommPortEx.m_ConnectType != CCommPort.TConnectType.IPNetworkConnectTCP ) 
						{
							n_status = _CommPortEx.GetHardwareConnect( loc_devSettings._CommName, loc_devSettings._BaudRate, loc_devSettings._HardwareTout, CCommPort.TCommProtocolType.COMM__MODEM );
						}
						else 
						{
							_Socket.CloseSocket();
							n_status = _Socket.InitSocket( loc_devSettings._IPAddress, loc_devSettings._IPPort, loc_devSettings._RepeatTout, loc_devSettings._RepeatCnt, 
								(_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectTCP), 
								loc_devSettings._IPPortSource);
						}

						// On success every device is reset to UNKNOWN so that each one reconnects.
						// On failure the thread waits 10 s and moves on to the next device, which
						// runs the same check again.
						if (n_status > 0) 
						{
							for (int i = 0; i < _DevArray.GetCount(); i++) 
							{
								_DevArray.GetAt(i)._Status = BasicDevice.Status.UNKNOWN;
								cnt_not_skip_dev = _DevArray.GetCount();
							}
						}
						else 
						{
							Thread.Sleep(10000);
							continue;
						}
					}
					// UNKNOWN devices try GetConnect and WORK devices run WorkLoop; a result below
					// 1 counts as failure and skips the disconnect-flag update. Only a
					// single-device array pauses after a failure, 30 s for IP and 15 s for direct
					// links, so that one unreachable device is not retried in a tight loop.
					switch ( device._Status ) 
					{
						case BasicDevice.Status.UNKNOWN :
							if ( device.GetConnect() < 1 ) 
							{
								if (_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectUDP ||
									_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectTCP ) 
								{
									if (_DevArray.GetCount() == 1) { Thread.Sleep(30000); }
								}
								else if (_CommPortEx.m_ConnectType == CCommPort.TConnectType.DirectConnect ) 
								{
									if (_DevArray.GetCount() == 1) { Thread.Sleep(15000); }
								}
								continue;
							}
							break;
						case BasicDevice.Status.WORK :
							if ( device.WorkLoop() < 1 ) 
							{
								if (_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectUDP ||
									_CommPortEx.m_ConnectType == CCommPort.TConnectType.IPNetworkConnectTCP ) 
								{
									if (_DevArray.GetCount() == 1) { Thread.Sleep(30000); }
								}
								else if (_CommPortEx.m_ConnectType == CCommPort.TConnectType.DirectConnect ) 
								{
									if (_DevArray.GetCount() == 1) { Thread.Sleep(15000); }
								}
								continue;
							}
							break;
						case BasicDevice.Status.SKIP :
							Thread.Sleep(100);
							continue;
						default :
							break;
					}
					// Recomputed on every step: true only for a device in WORK whose
					// CheckReady4Disconnect returns a positive value.
					if (device._Status == BasicDevice.Status.WORK && 
						device.CheckReady4Disconnect() > 0 ) 
					{
						device._ready_for_disconnect = true;
					}
					else
					{
						device._ready_for_disconnect = false;
					}
					Thread.Sleep(5);
				}
			}
		}

		/// <summary>
		/// Главная функция в потоке, который обменивается данными с устройством
		/// </summary>
		public void MainThreadByModem(DeviceCommSettings loc_devSettings) 
		{
			int n_status = 0;
			int d = 0, d1;				// Счетчик устройств
			int repeat_init_loop = 0;
			int cnt_not_skip_dev = 0;
			DateTime lastDateTime = System.DateTime.Now;
			BasicDevice device = null;
			// Devices are grouped by the phone number of their first comm settings. For example,
			// A(phone 1), B(phone 2) and C(phone 1) give the groups [A,C] and [B]. Each group is
			// served by one dial-up session, with date_arrays holding a matching schedule per
			// group.
			ArrayList device_of_group_arrays = new ArrayList();
			ArrayList date_arrays = new ArrayList();

			// формируем массив устройств сгруппированных по телефонному номеру
			for (d = 0; d < _DevArray.GetCount() ; d++) 
			{	// по всем устройствам
				device = _DevArray.GetAt(d);
				if (device_of_group_arrays.Count == 0) 
				{	// создаем первый элемент массива
					DeviceArray dev_arr = new DeviceArray();
					dev_arr.Add(device);
					device_of_group_arrays.Add(dev_arr);
				}
				else
				{
					bool found_in_group = false;
					for (int g = 0; g < device_of_group_arrays.Count; g++) 
					{
						DeviceArray dev_arr1 = (DeviceArray)device_of_group_arrays[g];
						DeviceCommSettings cs1 = (DeviceCommSettings)dev_arr1.GetAt(0)._DevCommSettings[0];
						DeviceCommSettings cs2 = (DeviceCommSettings)device._DevCommSettings[0];
						if (cs1._PhoneNumber == cs2._PhoneNumber) 
						{
							dev_arr1.Add(device);
							found_in_group = true;
							break;
						}
					}
					if (found_in_group == false) 
					{
						DeviceArray dev_arr1 = new DeviceArray();
						dev_arr1.Add(device);
						device_of_group_arrays.Add(dev_arr1);
					}
				}
			}
			// делаем проверку на совпадение времени дозвона, разрешенного интервала дозвона в каждом массиве устройств
			for (d = 0; d < device_of_group_arrays.Count; d++) 
			{	
				DeviceArray dev_arr = (DeviceArray)device_of_group_arrays[d];
				device = dev_arr.GetAt(0);
				TimeSpan call_time = device._call_time;
				TimeSpan call_enable_interval = device._call_enable_interval;
				for (int i = 1; i < dev_arr.GetCount(); i++) 
				{
					device = dev_arr.GetAt(i);
					TimeSpan call_time1 = device._call_time;
					TimeSpan call_enable_interval1 = device._call_enable_interval;
					if (call_time1 != call_time) { throw new UserException("Для устройств, использующих один СОМ-порт и телефон время дозвона должно быть задано одинаковым!" , _Services); }
					if (call_enable_interval1 != call_enable_interval) { throw new UserException("Для устройств, использующих один СОМ-порт и телефон разрешенный интервал дозвона должен быть задан одинаковым!" , _Services); }
				}
			}

			// по массиву устройств создаем массив дат, когда начинается дозвон
			for (d = 0; d < device_of_group_arrays.Count; d++) 
			{	
				DeviceArray dev_arr = (DeviceArray)device_of_group_arrays[d];
				device = dev_arr.GetAt(0);
				DateArray4ReglamentArray date_arr = CreateDateArray4Reglament(device._call_time, device._call_period);
				date_arrays.Add(date_arr);
			}
			int[] date_cur = new int[device_of_group_arrays.Count];
			DateTime curDate = System.DateTime.Now;
			for(;;)
			{
				for (d = 0; d < device_of_group_arrays.Count; d++) 
				{
					DeviceArray dev_arr = (DeviceArray)device_of_group_arrays[d];
					device = dev_arr.GetAt(0);
					int i;
					if ( _CommPortEx.m_ModemConnected == 0) 
					{	// телефон еще не дозвонился
						i = 0;		// по всем датам
						DateArray4ReglamentArray date_arr = (DateArray4ReglamentArray)date_arrays[d];
						for (int j = 0; j < dev_arr.GetCount(); j++) 
						{
							device = dev_arr.GetAt(j);
							device._object_connected = false;
							device._ready_for_disconnect = false;
						}
						bool found_date_nearby = false;
						// When a new day starts, schedules with a single slot (zero period) are
						// marked unknown again so that they can fire once more that day.
						if ( curDate.Day != System.DateTime.Now.Day ) 
						{	// начался новый день
							for (int g = 0; g < date_arrays.Count; g++) 
							{
								DateArray4ReglamentArray g_date_arr = (DateArray4ReglamentArray)date_arrays[g];
								if ( g_date_arr.GetCount() == 1 ) 
								{
									g_date_arr.GetAt(0)._isUnknown = true;
								}
							}
							curDate = System.DateTime.Now;
						}
						for (i = 0; i < date_arr.GetCount(); i++) 
						{
							// A slot is eligible when it is marked unknown or its time is zero. It
							// fires when the device's call time is zero (any moment) or when now
							// lies in [midnight + slot, midnight + slot + interval). For example,
							// slot 08:00 with interval 01:00 fires at 08:30 but not at 09:15.
							if ( date_arr.GetAt(i)._isUnknown || date_arr.GetAt(i)._date == TimeSpan.Zero) 
							{
								DateTime nowDate = System.DateTime.Now;
								TimeSpan dateToCall = date_arr.GetAt(i)._date;
								DateTime newDate = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, 0, 0, 0) + dateToCall;
								TimeSpan call_enable_interval = device._call_enable_interval;
								if (device._call_time == TimeSpan.Zero || (nowDate >= newDate && nowDate < newDate + call_enable_interval)) 
								{
									date_cur[d] = i;
									found_date_nearby = true;
									break;
								}
							}
						}
						// When no slot is due, the loop moves on to the next group; only after the
						// last group does it wait 30 s.
						if (found_date_nearby == false) 
						{
							if (d != device_of_group_arrays.Count - 1) {continue;}
							System.Threading.Thread.Sleep(30000);
							continue;
						}
						// All slots of the group are marked unknown again before dialing; the slot
						// in date_cur[d] is marked done only after a completed session.
						for (i = 0; i < date_arr.GetCount(); i++) 
						{
							date_arr.GetAt(i)._isUnknown = true;
						}

						loc_devSettings = (DeviceCommSettings)device._DevCommSettings[0];
						// Makes up to _call_try_cnt attempts. A zero from GetHardwareConnect or
						// WaitModemConnect counts as a failed attempt, and the port is closed
						// after a failed wait. Any exception is logged and ends the thread. Once
						// m_ModemConnected is nonzero, every device in the group is marked
						// connected.
						for (int loop = 0; loop < device._call_try_cnt; loop++) 
						{
							try 
							{
								n_status = _CommPortEx.GetHardwareConnect( loc_devSettings._CommName, loc_devSettings._BaudRate, loc_devSettings._HardwareTout, CCommPort.TCommProtocolType.COMM__MODEM );
								if (n_status == 0) {continue;}
								n_status = _CommPortEx.WaitModemConnect(loc_devSettings);
								if (n_status == 0) 
								{
									_CommPortEx.Close();
									continue;
								}
							}
							catch (Exception e) 
							{
                                _Services.Logger.AddMessage(e.Message);
								return;
							}
							if ( _CommPortEx.m_ModemConnected != 0) 
							{
								for (int j = 0; j < dev_arr.GetCount(); j++) 
								{
									device = dev_arr.GetAt(j);
									device._object_connected = true;
								}
								break;
							}
						}
						if ( _CommPortEx.m_ModemConnected == 0) {continue;}
					}
					// The group counts as ready to hang up only if each device is connected and
					// has both _ready_for_disconnect and _can_disconnect set.
					bool all_ready_for_disconnect = true;
					for (int j = 0; j < dev_arr.GetCount(); j++) 
					{
						// When no device is counted, the modem is put into command mode and the
						// port is closed, with 250 ms pauses between steps, and every device in
						// the group is reset to disconnected and UNKNOWN.
						cnt_not_skip_dev = CalcNotSkipCntDevices();
						if (cnt_not_skip_dev == 0) 
						{
							_CommPortEx.SetModemCommandMode();
							Thread.Sleep(250);
							_CommPortEx.Close();
							Thread.Sleep(250);
							for (int n = 0; n < dev_arr.GetCount(); n++) 
							{
								device = dev_arr.GetAt(n);
								device._object_connected = false;
								device._ready_for_disconnect = false;
								device._can_disconnect = false;
								device._connectionStatus.m_Value = 0;
								device._Status = BasicDevice.Status.UNKNOWN;
							}
							break;
						}
						device = dev_arr.GetAt(j);
						if (device._object_connected == false) 
						{
							all_ready_for_disconnect = false;
							continue;
						}
						if (device._driver._DriverUnregged[(int)device._DriverType] > 0)
						{
							device._Status = BasicDevice.Status.UNKNOWN;
							device._connectionStatus.m_Value = 0;
							Thread.Sleep(100);
							continue;
						}
						// An UNKNOWN device that connects runs its first WorkLoop in the same
						// step; any failure skips the readiness check for that device.
						switch ( device._Status ) 
						{
							case BasicDevice.Status.UNKNOWN :
								if ( device.GetConnect() < 1 ) { continue; }
								if ( device.WorkLoop() < 1 ) { continue; }
								break;
							case BasicDevice.Status.WORK :
								if ( device.WorkLoop() < 1 ) { continue; }
								break;
							case BasicDevice.Status.SKIP :
								Thread.Sleep(100);
								continue;
							default :
								break;
						}
						if (device.CheckReady4Disconnect() > 0) 
						{
							device._ready_for_disconnect = true;
						}
						// _can_disconnect is only cleared in this method, so its true value has to
						// come from the device side.
						if (device._ready_for_disconnect == false || device._can_disconnect == false ) { all_ready_for_disconnect = false; }
					}
					// Hangs up, marks the current slot as served so that it is not dialed again
					// until the flags are reset, and returns the group's devices to UNKNOWN.
					if (all_ready_for_disconnect) 
					{
						_CommPortEx.SetModemCommandMode();
						Thread.Sleep(250);
						_CommPortEx.Close();
						Thread.Sleep(250);
						DateArray4ReglamentArray date_arr = (DateArray4ReglamentArray)date_arrays[d];
						date_arr.GetAt(date_cur[d])._isUnknown = false;
						for (d1 = 0; d1 < dev_arr.GetCount(); d1++) 
						{
							device = dev_arr.GetAt(d1);
							device._object_connected = false;
							device._ready_for_disconnect = false;
							device._can_disconnect = false;
							device._connectionStatus.m_Value = 0;
							device._Status = BasicDevice.Status.UNKNOWN;
						}
					}
				}
			}
		}
        /// <summary>
        /// Создает массив дат для регламентированного сбора данных
        /// </summary>
        /// <param name="call_time">Определяет время дозвона</param>
        /// <param name="call_period">Определяет период дозвона</param>
        /// <returns>Массив дат, относящийся к текущим суткам</returns>
		public DateArray4ReglamentArray CreateDateArray4Reglament(TimeSpan call_time, TimeSpan call_period)
		{
			DateArray4ReglamentArray dates = new DateArray4ReglamentArray();

			// A zero period gives one slot at call_time, and that slot is re-armed each day by the
			// day-change check.
			if (call_period == TimeSpan.Zero) 
			{
				DateArray4Reglament date = new DateArray4Reglament();
				date._date = call_time;
				dates.Add(date);
				return dates;
			}
			DateTime nowDate = System.DateTime.Now;
			DateTime newDate = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, 0, 0, 0) + call_time;
			// Steps from today's midnight + call_time by the period until it passes midnight, then
			// restarts today at that time of day. For example, call time 02:00 with period 05:00
			// runs 02, 07, 12, 17, 22 and reaches 03:00 on the next day. This gives the slots
			// 03:00, 08:00, 13:00, 18:00 and 23:00.
			while (newDate.Day == nowDate.Day) { newDate += call_period; }

			newDate = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, newDate.Hour, newDate.Minute, newDate.Second);
			while (newDate.Day == nowDate.Day) 
			{
				DateArray4Reglament date = new DateArray4Reglament();
				// Only hours, minutes and seconds are kept, so any fractional seconds in call_time
				// or call_period are dropped from the slots.
				date._date = new TimeSpan(newDate.Hour, newDate.Minute, newDate.Second);
				dates.Add(date);
				newDate += call_period;
			}
			return dates;
		}
	}
}
