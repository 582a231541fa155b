namespace Torleria.OPC.Generation8 
{
	using System.Threading;
	using InSAT.MasterOpc.Common;
	using CGeneration8Common;
	
	/// Физическое соединение.
	internal class CommPortEx_2 : CCommPort
	{
		#region Типы
		/// Типы команд модема.
		public enum TModemCommand : int
		{
			/// Инициализировать модем.
			INIT_MODEM = 0,
			/// Произвести набор.
			LETS_DIAL = 1,
			/// <summary>
			/// Follows LETS_DIAL. An OK to the dial command moves the state here.
			/// </summary>
			ESC = 2
		}
		
		/// Тип набора номера.
		public enum TDialMode : int
		{ 
			/// Импульсный.
			PulseMode = 0, 
			/// Тоновый.
			ToneMode = 1 
		}
		#endregion //Типы

		#region Переменные
		/// <summary>
		/// The current step of the AT dialogue, moved forward by one on each acknowledgment.
		/// </summary>
		private TModemCommand _modemCommand;
		
		private TDialMode mDialMode;
		
		/// <summary>
		/// Replaced on every SendAndRecieve call.
		/// </summary>
		private int _RepeatCounter = 5;
		
		/// Строка инициализации модема.
		private string mModemInitStr = "ATZ";
		
		/// Телефонный номер.
		public string mPhoneNumber = "0123456789";
		#endregion //Переменные

		#region Конструкторы
		/// <summary>Конструктор класса - создает "чистый" объект.
		/// </summary>
		public CommPortEx_2()
		{
		}
		
		/// <summary> Деструктор класса.
		/// </summary>
		~CommPortEx_2()
		{
		}
		#endregion //Конструкторы
		
		#region Свойства
		/// <summary> Битовое свойство набора номера.
		/// </summary>
		public TDialMode _DialMode
		{
			get
			{
				return mDialMode;
			}
			set
			{
				// A cast int outside the enum is rejected with an exception.
				switch (value)
				{
					case TDialMode.PulseMode : //stay through
					case TDialMode.ToneMode:
						mDialMode = value;
						break;
					default:
						ThrowException ("Недопустимый тип свойства _DialMode!");
						break;
				}
			}
		}
		
		/// <summary> Строка инициализации модема (АТ).
		/// </summary>
		public string _ModemInitStr
		{
			get
			{
				return mModemInitStr;
			}
			set
			{
				mModemInitStr = value;
			}
		}
		
		/// <summary> Телефонный номер удаленного модема.
		/// </summary>
		public string _PhoneNumber
		{
			get
			{
				return mPhoneNumber;
			}
			set
			{
				mPhoneNumber = value;
			}
		}
		#endregion
		
		/// <summary>Метод "Один запрос - одини ответ".
		/// </summary>
		/// <param name="OutBuffer">Буфер для отсылаемых данных.</param>
		/// <param name="PoketLength">Длина посылки на отсылку.</param>
		/// <param name="InBuffer">Буфер для принимаемых данных.</param>
		/// <param name="nBytesRead">Фактическое количество принятых байт.</param>
		/// <param name="RepeatTimeout">Таймаут для посылки.</param>
		/// <param name="RepeatCounter">Число попыток.</param>
		/// <param name="CheckCrc">Необходимость проверки контрольной суммы.</param>
		/// <param name="DataBitsPar">Количество бит данных.</param>
		/// <param name="ParityPar">Четность.</param>
		/// <param name="StopBitsPar">Количество стоповых битов.</param>
		
		public int SendAndRecieve(byte[] OutBuffer, int PoketLength, byte[] InBuffer, ref int nBytesRead, int RepeatTimeout, int RepeatCounter, bool CheckCrc, int DataBitsPar, TParity ParityPar, TStopBits StopBitsPar)
		{
			// Number of request attempts for this call. 0 or less sends nothing.
			_RepeatCounter = RepeatCounter;
			// Modbus ASCII turns each byte into two characters and adds a start mark, checksum and
			// CR LF. For example, PoketLength 8 sends 6 data bytes, so 1 + 12 + 2 + 2 = 17 bytes.
			var buffer = new byte[OutBuffer.Length*2 + 100];
			int length = 0;
			ControlFrameParams(DataBitsPar, ParityPar, StopBitsPar);
			
			switch (m_ProtocolType)
			{
				case TCommProtocolType.COMM__MODBUS_RTU: //stay through
				case TCommProtocolType.COMM__DDD:
				{
					System.Array.Copy(OutBuffer, 0, buffer, 0, PoketLength);
					length = PoketLength;
					break;
				}
				case TCommProtocolType.COMM__ASCII:
				{
					// The last two bytes of OutBuffer are not sent. The checksum is worked out
					// here over the first PoketLength - 2 bytes and sent as two ASCII characters.
					var Crc = Service.Crc (OutBuffer, (ushort)(PoketLength - 2));
					buffer[length++]=0x3A;
					// формируем байты посылки
					for (var i=0; i<PoketLength-2; i++)  // цикл по байтам буфера посылки, для перевода в acsii
				  {
				   Service.BinByteToAsciiByte(OutBuffer[i], buffer, length);
				    length+=2;
				  }
				  Service.BinByteToAsciiByte (Crc, buffer, length);
				  length+=2;
				  buffer[length++] = 0x0D;
	  			buffer[length++] = 0x0A;
	  			break;
				}
				default:
				{
					throw new UserException ("Runtime error! CommPort.SimpleSendAndRecieve.", m_pServices);
				}
			}
			// блок повторных попыток запросов
			for (var iter = 0; iter < _RepeatCounter; iter++)
			{
				if (base.SimpleSendAndRecieve (buffer, length, RepeatTimeout) > 0)
				{ // если данные приняты (то блок обработки проходит успешно, находим в буфере нужный фрагмент, но с учетом CRC)
					var res = 0;
					if (m_SyncEvent!= null)
					{
						// Waits up to 5 s for the receive side, then holds the event reset while
						// m_InBuffer is read. Every exit below must Set it again, or later
						// exchanges stay blocked.
						m_SyncEvent.WaitOne(5000);
						m_SyncEvent.Reset();
						if (m_nBytesRead > InBuffer.Length)
						{
							m_SyncEvent.Set();
							ThrowException("Runtime error! CommPortEx_2.SendAndRecieve.");
						}
						System.Array.Copy(m_InBuffer, InBuffer, m_nBytesRead);
						nBytesRead = m_nBytesRead;
						
						if (!CheckCrc)
						{
							m_SyncEvent.Set();
							return 1;  //если проверка контр.суммы не требуется, возвращаем успещный результат
						}
						// A reply shorter than 2 bytes returns -1 at once, without using the
						// remaining attempts.
						if (m_nBytesRead < 2)
						{
							if (m_pServices != null)
							{
								var reason = "Принято менее 2-х байт!";
								m_pServices.Logger.AddFrame(new byte[1], FrameKind.Input, reason);
								m_pServices.Logger.AddMessage(reason);
							}
							m_SyncEvent.Set();
							return -1;
						}
						switch (m_ProtocolType)
						{// осуществляем проверку CRC хвоста полученного массива данных
							case TCommProtocolType.COMM__MODBUS_RTU:
							{
								// Crc16 covers all bytes but the last two. Those two are read as a
								// little-endian UInt16.
								var calcCrc1 = Service.Crc16 (m_InBuffer, (ulong)(m_nBytesRead - 2));
								ushort readCrc1 = System.BitConverter.ToUInt16 (m_InBuffer, m_nBytesRead - 2);
								res = calcCrc1 == readCrc1 ? 1 : -1;
								break;
							}
							case TCommProtocolType.COMM__ASCII:
							{
								// The one-byte checksum covers all bytes but the last, and is
								// compared with that last byte.
								var calcCrc2 = Service.Crc (m_InBuffer, (ushort)(m_nBytesRead - 1));
								var readCrc2 = m_InBuffer [m_nBytesRead - 1];
								res = calcCrc2 == readCrc2 ? 1 : -1;
								break;
							}
							// Only RUSS and MODBUS replies can be checked. Any other protocol with
							// CheckCrc set throws here.
							default:
							{
								m_SyncEvent.Set();
								throw new UserException ("Runtime error! CommPortEx_2.SendAndRecieve (2).", m_pServices);
							}
						} //switch (m_ProtocolType)
						m_SyncEvent.Set();
					} // if (m_SyncEvent!= null)
					
					// сообщение при неверном значении контрольной суммы
					if (res == -1 && m_pServices != null)
					{
						var reason = "Не сошлась контрольная сумма!";
						m_pServices.Logger.AddFrame(new byte[1], FrameKind.Input, reason);
						m_pServices.Logger.AddMessage(reason);
					}
					
					if (res == 1)
					{
						return res;
					}
						// A bad checksum retries until the last attempt, which returns -1. If no
						// attempt gets a reply, the loop ends and 0 is returned. A RepeatCounter
						// of 0 sends nothing.
						if (iter == (_RepeatCounter - 1)) //если все попытки не удались
						{
							return -1;
						}
				}
			}
			return 0;
		}
		
		/// <summary> Открывает последовательный порт с параметрами 8-N-1.
		/// Если возвращает 0 - попытка завершилась неудачно, иначе - все в порядке.
		/// </summary>
		/// <param name="portName">имя порта</param>
		/// <param name="baudRate">скорость</param>
		/// <param name="HardwareTout">Таймаут выполнения метода (в мс).</param>
		/// <param name="ProtocolType">Тип протокола</param>
		public int GetHardwareConnect (string portName, int baudRate, int HardwareTout, TCommProtocolType ProtocolType)
		{
			return GetHardwareConnect (portName, baudRate, HardwareTout, 8, TParity.none, TStopBits.one, ProtocolType);
		}
		
		/// <param name="portName"></param>
		/// <param name="baudRate"></param>
		/// <param name="HardwareTout">Таймаут выполнения метода (в мс).</param>
		/// <param name="DataBitsPar"></param>
		/// <param name="ParityPar"></param>
		/// <param name="StopBitsPar"></param>
		/// <param name="ProtocolType"></param>
		public int GetHardwareConnect (string portName, int baudRate, int HardwareTout, int DataBitsPar, TParity ParityPar, TStopBits StopBitsPar, TCommProtocolType ProtocolType)
		{
			var nRetCode = 3;
			m_PortName = portName;
			m_BaudRate = baudRate;
			m_ByteSize = DataBitsPar;
			m_StopBits = StopBitsPar;
			m_Parity = ParityPar;
			m_HardwareTout = HardwareTout;
			m_ProtocolType = ProtocolType;
			
			if (m_pServices != null)
			{
				m_pServices.Logger.AddMessage(string.Format("Проверка состояния {0}", portName));
			}
			
			// It is checked up to 3 times, 1 s apart.
			for (int i=0; i< nRetCode; i++)
			{
				// The port is closed before each check so that this object's own handle does not
				// make it look busy.
				this.Close();
				if (this.IsPortAvailable() != TPortStatus.available)
				{
					if (i == nRetCode-1)
					{
						var reason = "Ошибка инициализации последовательного порта! " +
							"Возможно, он занят другим приложением или аппаратурой!";
						// After the last failed check, 0 is returned if the user was told. If the
						// message could not be delivered, it throws.
						if (!this.SendTextMessageToUser(reason))
						{
							ThrowException(reason);
						}
						else
						{ 
							return 0;
						}
					}
					Thread.Sleep(1000);
				}
				else
				{
					if (m_pServices != null)
					{
						m_pServices.Logger.AddMessage(string.Format("{0} свободен", portName));
					}
					break;
				}
			}
			if (m_pServices != null)
			{
				m_pServices.Logger.AddMessage(string.Format("Попытка открытия {0}", portName));
			}
			var res = this.Open();
			if (m_pServices != null)
			{
				m_pServices.Logger.AddMessage(string.Format("Результат выполнения: {0}", res));
			}
			
			if (! res)
			{
				return 0;
			}
			// 1 means the port is open with the parameters stored above.
			return 1;
		}
		
		/// <param name="settings"></param>
		public int WaitModemConnect (DeviceCommSettings settings)
		{
			int ret;
			int repeats = 0;
			int successRepeatsCount = 0;
			int iPos;
			var command = settings._InitStr;
			command = command.Replace ("\r", "");
			command = command.Replace ("\n", "");
			// CR and LF are stripped so the modem gets exactly one terminator. V1 is appended so
			// result codes come back as words, which the checks below rely on.
			command = command.ToUpper() + "V1\r";
			var dial = "";
			var number = settings._PhoneNumber;
			// Pulse or tone is taken from this object's _DialMode, not from settings.
			if (_DialMode == TDialMode.PulseMode)
			{
				dial = "ATDP" + number + "\r";
			}
			else
			{
				dial = "ATDT" + number + "\r";
			}
			
			_modemCommand = TModemCommand.INIT_MODEM;
			
			m_ModemConnected = 0;
			int tout = 3 * 1000; //3 сек
			// Slower lines get longer init timeouts, e.g. 300 baud waits 15 s and 9600 waits 2 s.
			// Any speed not listed throws.
			switch (settings._BaudRate)
			{
				case 300: 
				{
					tout = 15 * 1000;
					break;
				}
				case 600:
				{
					tout = 10 * 1000;
					break;
				}
				case 1200:
				{
					tout = 8 * 1000;
					break;
				}
				case 2400:
				{
					tout = 5 * 1000;
					break;
				}
				case 4800:
				{
					tout = 3 * 1000;
					break;
				}
				case 9600:
				{
					tout = 2 * 1000;
					break;
				}
				case 19200: //stay through
				case 38400: //stay through
				case 57600: //stay through
				case 115200:
				{
					tout = (int)(1.5 * 1000);
					break;
				}
				default:
				{
					throw new UserException (string.Format("Недопустимое значение скорости {0}", settings._BaudRate), m_pServices);
				}
			}
			for (;;)    //бесконечный цикл ввода АТ
			{
				if (repeats >= 5)
				{
					this.SendTextMessageToUser("Модем не отвечает! Убедитесь в том, что он правильно подключен!");
					return 0;
				}
				
				if (successRepeatsCount >= 5)
				{
					this.SendTextMessageToUser("Попытки связи прерваны! Невозможно выполнить операцию!");
					return 0;
				}

				var str_out = new char[500];
				var str_in = new char[500];
				var op = new byte[500];
				int FrameLength = 0;
				switch (_modemCommand)
				{
					case TModemCommand.INIT_MODEM:
					{
						str_out = command.ToCharArray();
						FrameLength = command.Length;
						break;
					}
					case TModemCommand.LETS_DIAL:
					{
						str_out = dial.ToCharArray();
						FrameLength = dial.Length;
						break;
					}
					default:
					{
						this.SendTextMessageToUser("Ошибка выполнения GetModemConnect!");
						return 0;
					}
				} //switch (_modemCommand)
				// Dialling can take much longer than init, so it waits 120 s.
				var timeOut = _modemCommand == TModemCommand.INIT_MODEM ? tout : 120 * 1000;
				// The AT dialogue always uses 8-N-1, whatever framing the device uses.
				ControlFrameParams (8, TParity.none, TStopBits.one);
				for (int i = 0; i < FrameLength ; i++)
				{
					op[i] = (byte)str_out[i];
				}
				ret = this.SimpleSendAndRecieve (op, FrameLength, timeOut);
				//Список возможных ответов Хейеса:
				//Ok
				//Error
				//No Carrier
				//No Dialtone
				//No Dial Tone
				//No Answer
				//Busy
				//No Dial
				if (ret > 0)
				{
					if (m_nBytesRead > str_in.Length)
					{
						throw new UserException ("Runtime error! CommPortEx_2.GetModemConnect.", m_pServices);
					}
					for (int i = 0; i < m_nBytesRead; i++)
					{
						str_in[i] = (char)m_InBuffer[i];
					}
				}
				else
				{
					// Only init is retried on silence, counted in repeats. A silent dial ends the
					// attempt at once.
					if (_modemCommand != TModemCommand.INIT_MODEM)
					{
						this.SetModemCommandMode();
						m_ModemConnected = 0;
						this.SendTextMessageToUser("Невозможно установить соединение с удаленным модемом по причине истечения тай-аута!");
						return 0;
					}
					repeats++;
					continue;
				}
				
				// The silent-reply count starts again after any reply.
				repeats = 0;
				string response_in = "";
				for (int i = 0; i<m_nBytesRead; i++)
				{
					response_in += (char)m_InBuffer[i];
				}
				
				response_in = response_in.Replace ("\r", "");
				response_in = response_in.Replace ("\n", "");
				
				// The numeric code "0" counts as OK only while initialising. Any acknowledgment
				// moves the state one step: INIT_MODEM to LETS_DIAL.
				if ((response_in.IndexOf ("OK") != - 1) ||
				    (response_in.IndexOf ("Ok") != - 1) ||
				    (response_in.IndexOf ("ok") != - 1) ||
				    ((_modemCommand == TModemCommand.INIT_MODEM) &&
				     (response_in.IndexOf ("0") != - 1)))  //модем прислал подтверждение получения команды
				{
					_modemCommand = (TModemCommand)((int)_modemCommand + 1);
				}
				else
				{
					if ((iPos = response_in.IndexOf ("CONNECT")) != - 1)  //пришло целое значение соединения с удаленным модемом
					{
						response_in += "\r\nСвязь с удаленным прибором установлена!\r\n";
						m_ModemConnected = 1;
						return 1;
					}
					else
					{
						if ((response_in.IndexOf ("ERROR")) != - 1)
						{
							this.SetModemCommandMode();
							m_ModemConnected = 0;
							this.SendTextMessageToUser("От модема принято сообщение об ошибке: " + response_in);
							return 0;
						}
						else
						{
							if ((response_in.IndexOf ("BUSY")) != - 1)
							{
								this.SetModemCommandMode();
								m_ModemConnected = 0;
								this.SendTextMessageToUser("Телефонная линия занята! Попробуйте повторить попытку позднее!");
								return 0;
							}
							else
							{
								if ((response_in.IndexOf ("NO DIALTONE") != - 1) ||
								    (response_in.IndexOf ("NO DIAL TONE") != - 1))
								{
									this.SetModemCommandMode();
									m_ModemConnected = 0;
									this.SendTextMessageToUser("Нет гудка в линии!");
									return 0;
								}
								else
								{
									if ((response_in.IndexOf ("NO CARRIER")) != - 1)
									{
										this.SetModemCommandMode();
										m_ModemConnected = 0;
										// The message depends on the step: dialling means no
										// carrier; a later step means the link dropped.
										if (_modemCommand!=TModemCommand.LETS_DIAL)
										{
											if (_modemCommand!=TModemCommand.ESC)
											{
												this.SendTextMessageToUser("Соединение было разорвано!\r\n" +
												                           "Возможно, удаленный прибор разорвал связь!");
											}
											else
											{
												this.SendTextMessageToUser("Соединение было разорвано!");
											}
										}
										else
										{
											this.SendTextMessageToUser("Отсутствует несущая!");
										}
										return 0;
									}
									else
									{
										// An empty reply falls through and the loop resends the
										// same command.
										if (response_in != "")
										{
											this.SetModemCommandMode();
											m_ModemConnected = 0;
											this.SendTextMessageToUser("Необрабатывамый ответ от модема: " + response_in);
											return 0;
										}
										successRepeatsCount++;
									}
								}
							} //else из сравнения с Busy
						} //else из сравнения с   ERROR
					} //else из сравнения с   CONNECT
				}//  else из сравнения с   OK
				
				if (m_ModemConnected > 0)
				{
					break;
				}
			}//for(;;)
			return 1;
		}
		
		/// <summary>Генерирует исключение CommPortException с причиной.
		/// </summary>
		/// <param name="reason">Причина.</param>
		protected void ThrowException (string reason)
		{
			if (m_pServices != null)
			{
				m_pServices.Logger.AddMessage(reason);
			}
			// Logged first, when services are present, so the reason stays in the log even if the
			// exception is caught.
			throw new CommPortException (reason);
		}
		
	} // class CommPortEx_2
} // namespace Torleria.OPC.Generation8
