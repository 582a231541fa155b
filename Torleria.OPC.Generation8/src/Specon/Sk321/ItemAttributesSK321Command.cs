namespace Torleria.OPC.Generation8.Specon.Sk321
{
	using InSAT.OPC;
	using System;


	/// <summary> Класс для работы с массивом атрибутов параметров. </summary>
	internal class ItemAttributesSK321Command
	{
		#region Internal members
		// Массив атрибутов
		public ItemAttributesSk321Array _AttributesArray;
		// Интервал опроса
		public TimeSpan _MinInterval;
		// Время последней команды
		public DateTime _LastTime;
		#endregion

		#region Constructor
		public ItemAttributesSK321Command()
		{
			_AttributesArray = new ItemAttributesSk321Array();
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
