namespace Torleria.OPC.Generation8.Specon.Sk360
{
	using SpeconDevice;
	using SpeconDeviceSk360;
	using InSAT.OPC;
	using System;


	/// <summary> Класс для работы с массивом атрибутов параметров. </summary>
	internal class ItemAttributesSK360Command
	{
		#region Internal members
		// Массив атрибутов
		public ItemAttributesSk360Array _AttributesArray;
		// Интервал опроса
		public TimeSpan _MinInterval;
		// Время последней команды
		public DateTime _LastTime;
		#endregion

		#region Constructor
		public ItemAttributesSK360Command()
		{
			_AttributesArray = new ItemAttributesSk360Array();
			// Starts with an empty list, zero interval and last time at DateTime.MinValue.
			TotalClear();
		}
		#endregion

		#region Methods
		// Очистка массива
		public void Clear()
		{
			_AttributesArray.Clear();
			// A zero interval means no minimum wait between runs.
			_MinInterval = new TimeSpan(0L);
		}

		/// <summary>
		/// Clear keeps the last run time; TotalClear also resets it to DateTime.MinValue, so the
		/// command looks as if it never ran.
		/// </summary>
		public void TotalClear()
		{
			Clear();
			_LastTime = new DateTime(0L);
		}

		#endregion
	}
}
