namespace Torleria.OPC.Generation8.Specon.Sk360
{
	using SpeconDevice;
	using SpeconDeviceSk360;

	/// <summary>
	/// Per-item settings for one SK-360 item; the base class holds the driver item passed to the
	/// constructor.
	/// </summary>
	internal class ItemAttributesSk360 : ItemAttributes
	{
		#region Internal members

		// Тип данных
		public int _ItemType;

		// Номер канала для архивкых данных или идентификатор
		public int _ItemNumber; 

		// Номер файла в массиве справочника NS для архивных параметров
		public int _ArchNsFileNum;

		// Тип запрашиваемых архивных данных
		public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;

		// Имя источника для параметров
		public SpeconDeviceSk360.BIG_SOURCE_NAME _bigSourceName = SpeconDeviceSk360.BIG_SOURCE_NAME.UNKNOWN;

		// Возможность записи
		public bool _WriteEnable;

		// Если переменная записывается, то запись происходит один раз при старте 
		public object _value;

		#endregion

		#region Constructor
		public ItemAttributesSk360(DriverItem item) : base(item)
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Copies only the driver item reference; type, channel, archive kind, source, write flag
		/// and value on dest stay as they were.
		/// </summary>
		public void CopyTo(ItemAttributesSk360 dest)
		{
			dest._DriverItem = this._DriverItem;
		}
		#endregion
	}
}
