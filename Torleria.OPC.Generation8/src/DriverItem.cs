/*
 * Base class for driver items: it holds the device link, the attributes, the client command queue
 * and the last and previous values, and it pushes changed values to the client. OnTimer ticks
 * _timerSpySend when one exists, which runs TimerSpySend. That reads the current value from the
 * device and, if the value or quality differs from _PrevVal, sends it through _callback.OnData.
 * Most request handlers here throw UserException, so a subclass must override each one it serves.
 */
using System;
using InSAT.OPC;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8
{
	/// <summary>
	/// Элемент драйвера OPC-сервера
	/// </summary>
	class DriverItem : DriverElement, IRuntimeElement, IHistoricRuntimeElement
	{
		public TimeWatcher _timerSpySend = null;

		public BasicDevice _device = null;

		/// <summary>
		/// Both start as 0 with Good quality; _PrevVal holds the value last built by GetLast, so
		/// comparing it with _LastVal detects changes.
		/// </summary>
		public OpcValue _LastVal = new OpcValue(0, OpcQuality.Good, System.DateTime.Now);
		public OpcValue _PrevVal = new OpcValue(0, OpcQuality.Good, System.DateTime.Now);

		public TimeSpan _ParentSubscribePeriod; // Периодичность обновления данного в рабочем режиме.

		public ItemAttributes _iAttr;

		public MeasuringUnitProperty _MeasuringUnit;
		public ValueNameProperty _ValueName;

		/// <summary>
		/// Shared between the client request methods and ControlClientCommand; every access in the
		/// shown code takes a lock on this object.
		/// </summary>
		public ClientCommandArray _clienCmd = new ClientCommandArray();//очередь команд между асинхронными с клиентом запросами и процедурой Tick драйвера

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="options">Опции создаваемого элемента драйвера</param>
		/// <param name="driver">Драйвер, создающий элемент</param>
		/// <param name="callback">Обратный вызов элемента драйвера</param>
		/// <param name="device">Устройство, в котором расположен элемент драйвера</param>
		public DriverItem(IElementOptions options, MainDriver driver, IItemCallback callback, BasicDevice device) : base(options, driver, callback)
		{
			_device = device;
		}

		public virtual void TimerSpySend(DateTime now)
		{
			// A zero period means pushing is off.
			if (_ParentSubscribePeriod == System.TimeSpan.Zero)
				return;

			try
			{
				_LastVal = _device.GetOpcValueByItem(this);

				// Example: 5 Good after 5 Good sends nothing; 5 Bad after 5 Good is sent, since
				// only the quality changed.
				if (!_LastVal.Value.Equals(_PrevVal.Value) ||
					!_LastVal.Quality.Equals(_PrevVal.Quality))
				{
					UpdateValueToolkit();
				}
			}
			catch( Exception err )
			{
				// Failures are logged with the item kind and not rethrown to the caller.
				_device._Services.Logger.AddMessage( err.Message + " " + _options.Kind );
			}
		}

		public virtual void UpdateValueToolkit()
		{
			_callback.OnData(GetLast());
		}

		public virtual OpcValue GetLast()
		{
			// An Uncertain value is sent with a null value instead of the device's value; in both
			// cases the time is converted to UTC. The result becomes _PrevVal for the next
			// comparison.
			if (_LastVal.Quality != OpcQuality.Uncertain) // Если недостоверно, то не должно быть 0000
				_PrevVal = new OpcValue(_LastVal.Value, _LastVal.Quality, _LastVal.Time.ToUniversalTime());
			else
				_PrevVal = new OpcValue(null, _LastVal.Quality, _LastVal.Time.ToUniversalTime());
			
			return _PrevVal;
		}

		public override void OnTimer()
		{
			if (_timerSpySend != null) 
				_timerSpySend.OnTick();

		}

		public virtual void ControlClientCommand()
		{
		}

		public virtual void UpdateSimpleRead(OpcValue val)
		{
			throw new UserException("Метод UpdateSimpleRead не должен был вызываться!", _device._Services);
		}

		public virtual void UpdateHistoryRead(OpcValue[] values, IHistorianReadAnswer HistorianReading, IHistoricAdviseAnswer AdviseReading, bool IsLast )
		{
			throw new UserException("Метод UpdateHistoryRead не должен был вызываться!", _device._Services);
		}

		public override IDriverElement AddChild(IElementOptions options, IItemCallback callback)
		{
			// Only forwards to OverrideAddChild, which a subclass overrides; the base version
			// throws.
			return OverrideAddChild(options, callback);
		}

		#region IRuntimeElement Members

		public virtual void Write(object value, IWriteAnswer writing)
		{
			throw new UserException("Метод Write не должен был вызываться!", _device._Services);
		}

		public virtual void Read(IReadAnswer reading)
		{
			throw new UserException("Метод Read не должен был вызываться!", _device._Services);
		}

		public virtual void OnChange()
		{
			throw new UserException("Метод OnChange не должен был вызываться!", _device._Services);
		}

		public void ThrowNoImpl(string funcName)
		{
			throw new UserException( System.String.Format("Метод DriverItem.{0} не имеет реализации и не должен был вызываться ", funcName), null);
		}

		#endregion

		#region IHistoricRuntimeElement Members

		public virtual IHistoricAdvising Advise(DateTime startTime, IHistoricAdviseAnswer answer)
		{
			throw new UserException("Метод Advise не должен был вызываться!", _device._Services);
		}

		public virtual void Read(DateTime startTime, DateTime endTime, IHistorianReadAnswer answer)
		{
			throw new UserException("Метод Read не должен был вызываться!", _device._Services);
		}

		#endregion


		public virtual IDriverElement OverrideAddChild(IElementOptions options, IItemCallback callback)
		{
			throw new UserException("Метод OverrideAddChild не должен был вызываться!", _device._Services);
		}


	}
}
