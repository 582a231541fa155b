/*
 * Handles one OPC item of a device. Client DA reads and writes and HDA history reads and advises
 * are not answered at once: each is wrapped in a ClientCommand and queued in the inherited
 * _clienCmd. On each tick, OnTimer lets the base push changed values and then ControlClientCommand
 * scans the queue under its lock. It answers every command whose _is_ready flag is set and removes
 * the finished ones. _iAttr._IsArchiveItem chooses the path: DA requests on archive items succeed
 * as no-ops, and HDA requests on ordinary items fail with E_FAIL.
 */
using System;
using InSAT.OPC;
using InSAT.MasterOpc.Common;

using InSAT.WinApi;

namespace Torleria.OPC.Generation8.Common
{
	/// <summary>
	/// Элемент драйвера OPC-сервера
	/// </summary>
	class DriverItem_Common : DriverItem
	{

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="options">Опции создаваемого элемента драйвера</param>
		/// <param name="driver">Драйвер, создающий элемент</param>
		/// <param name="callback">Обратный вызов элемента драйвера</param>
		/// <param name="device">Устройство, в котором расположен элемент драйвера</param>
		public DriverItem_Common(IElementOptions options, MainDriver driver, IItemCallback callback, BasicDevice device, IServices Service) :
			base(options, driver, callback, device)
		{
			// Set before SetItemAttributese, which receives this item; _iAttr must be filled
			// before the archive check below reads it.
			_device = device; // Ссылка на устройство, которому принадлежит объект DriverItem

			// Заполняем поля _item_attr
			_iAttr = _device.SetItemAttributese(this);

			// Only ordinary items with an Interval property get a value-push timer; otherwise
			// _timerSpySend stays null and DriverItem.OnTimer skips it.
			IProperty prop = options.Properties.Find("Interval");
			if (prop != null && _iAttr._IsArchiveItem == 0)
			{
				System.TimeSpan interval = ((System.TimeSpan)prop.Value);
				_ParentSubscribePeriod = interval;
				_timerSpySend = new TimeWatcher(	interval,
													new TimeWatcher.CallbackDelegate(TimerSpySend));
				// Immediate first check: because _PrevVal starts as 0 with Good quality, any other
				// current value or quality is sent right away rather than after one interval.
				TimerSpySend(System.DateTime.Now);
			}
		}

		#region IHistoricRuntimeElement Members

		public override void UpdateHistoryRead(OpcValue[] values, IHistorianReadAnswer HistorianReading, IHistoricAdviseAnswer AdviseReading, bool IsLast)
		{
			throw new UserException("DriverItem_Common: Функция не должна была вызываться! (UpdateHistoryRead)", _device._Services);
		}

		#endregion

		public override IDriverElement OverrideAddChild(IElementOptions options, IItemCallback callback)
		{
			throw new UserException("DriverItem_Common: Функция не должна была вызываться! (OverrideAddChild)", _device._Services);
		}

		#region IRuntimeElement Members

		public override void Write(object value, IWriteAnswer writing)
		{
			if (writing == null)
			{
				throw new System.ArgumentNullException("writing");
			}

			// A CanDisconnect item is a local switch: the value is cast to bool, stored on the
			// device and confirmed without queuing; a non-bool value throws InvalidCastException.
			if (_options.Kind == "CanDisconnect")
			{
				_device._can_disconnect = (bool)value;
				writing.OnWrite((int)OPCError.S_OK);
				return;
			}

			if (_iAttr._IsArchiveItem != 0)
			{
				writing.OnWrite((int)OPCError.S_OK);
				return;
			}
			ClientCommand cc = new ClientCommand(_iAttr);
			cc._type = ClientCommand.TType.DirectWrite;
			cc._writing_answer = writing;
			cc._writing_value = value;
			
			// The answer comes later from ControlClientCommand, once the command is marked ready.
			lock(_clienCmd) { _clienCmd.Add(cc); }// начинаем цикл обработки
		}

		public override void Read(IReadAnswer reading)
		{
			if (_iAttr._IsArchiveItem != 0)
			{
				reading.OnRead((int)OPCError.S_OK);
				return;
			}
			ClientCommand cc = new ClientCommand(_iAttr);
			cc._type = ClientCommand.TType.DirectRead;
			cc._reading_answer = reading;
			
			// Counts outstanding direct reads on the device; ControlClientCommand decrements it
			// when the read is answered.
			_iAttr._DriverItem._device._DirectReadCnt++;
			lock(_clienCmd) { _clienCmd.Add(cc); }// начинаем цикл обработки
		}

		public override void OnChange()
		{
			try
			{
				_ParentSubscribePeriod = _callback.SubscribePeriod;
				// Example: a requested 5 ms becomes 100 ms, 250 ms stays, and zero stays zero,
				// which TimerSpySend treats as pushing off.
				if (_ParentSubscribePeriod < new System.TimeSpan(0, 0, 0, 0, 100) && _ParentSubscribePeriod != System.TimeSpan.Zero)//Скорее всего Приход 5 мс, поэтому минимум 100 мсек
				{
					_ParentSubscribePeriod = new System.TimeSpan(0, 0, 0, 0, 100);
				}

				// If this throws, the error is only logged; _ParentSubscribePeriod already holds
				// the new value but the timer interval is not updated.
				_device.ChangeSubscribeInterval(this, _ParentSubscribePeriod);
                _device._OnChangeCnt++;

				if (_timerSpySend != null)
					_timerSpySend.Interval = _ParentSubscribePeriod;
			}
			catch( Exception err )
			{
				_device._Services.Logger.AddMessage( err.Message + " " + _options.Kind );
			}				
		}

		#endregion


		#region IHistoricRuntimeElement Members

		public override IHistoricAdvising Advise(DateTime startTime, IHistoricAdviseAnswer answer)
		{
			if (_iAttr._IsArchiveItem == 0)
			{
				answer.OnRead((int)OPCError.E_FAIL);
				return null;
			}
				
			if (answer == null)
			{
				throw new System.ArgumentNullException("answer");
			}

			Advising advising = new Advising(startTime, this, answer);

			ClientCommand comm = new ClientCommand(_iAttr);
			comm._type = ClientCommand.TType.Advise;
			// The window runs from the requested start, in local time, up to now; a start at or
			// after now, such as a future time, is refused.
			comm._startTime = startTime.ToLocalTime();
			comm._endTime = System.DateTime.Now;
			comm._advise_answer = answer;

			if (comm._startTime >= comm._endTime)
			{
				answer.OnRead((int)OPCError.E_FAIL);
				return null;
			}

			lock(_clienCmd) 
			{ 
				_clienCmd.Add(comm);
				_device._HDACommandChangeCnt++;
			}// начинаем цикл обработки
			
			// The handle is returned while the command stays queued; Advise commands survive each
			// answer and leave the queue only when cancelled.
			return advising;
		}

		public override void Read(DateTime startTime, DateTime endTime, IHistorianReadAnswer answer)
		{
			if (_iAttr._IsArchiveItem == 0)
			{
				answer.OnRead((int)OPCError.E_FAIL);
				return;
			}

			if (answer == null)
			{
				throw new System.ArgumentNullException("answer");
			}
			
			ClientCommand cc = new ClientCommand(_iAttr);
			cc._type = ClientCommand.TType.HistoryRead;
			// Both ends are converted to local time before the comparison; an empty or reversed
			// range (start >= end) fails with E_FAIL and is not queued.
			cc._startTime = startTime.ToLocalTime();
			cc._endTime = endTime.ToLocalTime();
			cc._history_read_answer = answer;

			if (cc._startTime >= cc._endTime)
			{
				answer.OnRead((int)OPCError.E_FAIL);
				return;
			}

			lock(_clienCmd) 
			{
				_clienCmd.Add(cc);
				_device._HDACommandChangeCnt++;
			}// начинаем цикл обработки
		}

		#endregion


		public override void OnTimer()
		{
			base.OnTimer();
			ControlClientCommand();
		}

		public override void ControlClientCommand()
		{
			// i advances only past commands that stay in the queue; removing the command at i
			// shifts the next one into that slot, so i stays put.
			int i = 0;

			lock(_clienCmd)
			{
				while (_clienCmd.GetCount() > 0)	              // делаем цикл по очереди
				{
					// Stops once every remaining command has been seen; the count check alone
					// would loop forever on commands that stay queued.
					if (i >= _clienCmd.GetCount()) break;

					ClientCommand cc = _clienCmd.GetAt(i);

					lock(cc)
					{
						if (cc._is_cancelled)
						{
							_clienCmd.Remove(cc);
							_device._HDACommandChangeCnt++;
							continue;
						}

						if (cc._is_ready)
						{
							switch(cc._type)
							{
								case ClientCommand.TType.DirectWrite:
									_LastVal = _device.GetOpcValueByItem(this);

									cc._writing_answer.OnWrite(cc._result_code);
									break;
								case ClientCommand.TType.DirectRead:
									cc._iAttr._DriverItem._device._DirectReadCnt--;

									if (cc._result_code == (int)OPCError.S_OK)
									{
										OpcValue val = _device.GetOpcValueByItem(this);
										cc._reading_answer.OnRead(new OpcValue(val.Value, val.Quality, val.Time.ToUniversalTime()));
									}
									else
									{
										cc._reading_answer.OnRead(cc._result_code);
									}
									break;

								case ClientCommand.TType.Advise:
								case ClientCommand.TType.HistoryRead:

									// Values gathered since the last answer are copied with UTC
									// times and the buffer is cleared, so each batch is delivered
									// once; a ready command with no values gets E_FAIL.
									if (cc._OPC_HDA_Values.Count > 0)
									{
										OpcValue[] values = new OpcValue[cc._OPC_HDA_Values.Count];

										for (int j = 0; (j < cc._OPC_HDA_Values.Count); j++)
										{
												OpcValue val = ((OpcValue)cc._OPC_HDA_Values[j]);

											values[j] = new OpcValue(val.Value, val.Quality, val.Time.ToUniversalTime());
										}

	                                    // очистка очереди OPC_HDA значений
										cc._OPC_HDA_Values.Clear();

										if (cc._type == ClientCommand.TType.Advise)
										{
											cc._advise_answer.OnRead(values);
										}
										else
										{
											// The flag passed is true while
											// _IsHDAMandatoryFinished is zero and false once it is
											// set.
											if (cc._IsHDAMandatoryFinished == 0)
												cc._history_read_answer.OnRead(values, true);
											else
												cc._history_read_answer.OnRead(values, false);
										}
									}
									else
									{
										if (cc._type == ClientCommand.TType.Advise)
										{
											cc._advise_answer.OnRead((int)OPCError.E_FAIL);
										}
										else
										{
											cc._history_read_answer.OnRead((int)OPCError.E_FAIL);
										}
									}
									break;
								default:
									throw new UserException(String.Format("DriverItem_Common: ControlClientCommand (1): {0}", _options.Kind), _device._Services);
							}	
							//цикл больше не нужен
							cc._is_ready = false;

							// DirectWrite and DirectRead are removed at once, a HistoryRead stays
							// until _IsHDAMandatoryFinished is set, and an Advise stays. A kept
							// HistoryRead is met again at the same i with _is_ready now false, so
							// the else branch then steps past it.
							if (cc._type != ClientCommand.TType.Advise)
							{
								if (cc._type != ClientCommand.TType.HistoryRead)
								{
									_clienCmd.Remove(cc);
								}
								else if (cc._IsHDAMandatoryFinished != 0)
								{
									_clienCmd.Remove(cc);
								}
							}
							else
							{
								i++;
							}
							_device._HDACommandChangeCnt++;
						}
						else
						{
							i++;
						}
					}
				}
			}
		}
	
	}
}
