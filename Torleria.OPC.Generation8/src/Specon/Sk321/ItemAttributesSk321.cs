namespace Torleria.OPC.Generation8.Specon.Sk321
{

	/// <summary>
	/// Per-item settings for one SK-321 item; the base class holds the driver item passed to the
	/// constructor.
	/// </summary>
	internal class ItemAttributesSk321 : ItemAttributes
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
		public Syroto.BIG_SOURCE_NAME _bigSourceName = Syroto.BIG_SOURCE_NAME.SIZE;

		// Возможность записи
		public bool _WriteEnable;

		// Если переменная записывается, то запись происходит один раз при старте 
		public object _value;

		#endregion

		#region Constructor
		public ItemAttributesSk321(DriverItem item) : base(item)
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Copies only the driver item reference; type, channel, archive kind, source, write flag
		/// and value on dest stay as they were.
		/// </summary>
		public void CopyTo(ItemAttributesSk321 dest)
		{
			dest._DriverItem = this._DriverItem;
		}
		#endregion
	}
}
