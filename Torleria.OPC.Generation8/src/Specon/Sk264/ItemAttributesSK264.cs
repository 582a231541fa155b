/*
 * Attribute records for Sk264 driver items, a list container for them, and a command object that
 * owns one such list together with a minimum interval and a last time. On the command, Clear
 * empties the list and zeroes the interval, and TotalClear also resets the last time.
 */
using System;
using System.Collections;
using InSAT.OPC;	// OPC-сервер

namespace Torleria.OPC.Generation8.Specon.Sk264
{
	/// <summary>
	/// A parameters of skp_264 driver item 
	/// </summary>
	internal class ItemAttributesSk264 : ItemAttributes
	{
		#region Public attributes

		public int _ItemType;
		public int _ItemNumber;
		public object _value;

		/// <summary>
		/// Archive type defaults to Arch_3600 and big source name to SIZE until a caller sets them.
		/// </summary>
		public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
		public GarbeRio.BIG_SOURCE_NAME _bigSourceName = GarbeRio.BIG_SOURCE_NAME.SIZE;

		public int _ArchNsFileNum;

		public bool _WriteEnable;

		#endregion ( Public attributes )

		#region Public methods

		public ItemAttributesSk264( DriverItem item ) : 
			base( item )
		{
		}
		
		/// <summary>
		/// Overloads rather than overrides the base CopyTo; only the driver item reference is
		/// copied, and every other field of dest keeps its value.
		/// </summary>
		public void CopyTo( ItemAttributesSk264 dest )
		{
			dest._DriverItem = _DriverItem;
		}

		#endregion ( Public methods )
	}

	/// <summary>
	/// A container of skp_264 items attributes 
	/// </summary>
	internal class ItemAttributesSk264Array
	{
		#region Private attributes

		ArrayList _attrArray = new System.Collections.ArrayList();

		#endregion ( Private attributes )

		#region Public methods

		public ItemAttributesSk264Array()
		{
		}

		/// <summary>
		/// Добавляет
		/// </summary>
		/// <param name="attr"></param>
		public void Add( ItemAttributes attr )
		{
			_attrArray.Add( attr );
		}

		/// <summary>
		/// Возвращает
		/// </summary>
		public ItemAttributesSk264 GetAt(int pos)
		{
		    // Valid positions are 0 to Count-1; with 3 elements, pos 3 or -1 throws.
		    if (pos >= _attrArray.Count || pos < 0)
		    {
			    throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
		    }

			return (ItemAttributesSk264)_attrArray[pos];
		}

		/// <summary>
		/// Устанавливает
		/// </summary>
		public void SetAt( int pos, ItemAttributesSk264 item )
		{
		    if (pos >= _attrArray.Count || pos < 0)
		    {
			    throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
		    }

			_attrArray[pos] = item;
		}

		/// <summary>
		/// Возвращает
		/// </summary>
		public int GetCount()
		{
			return _attrArray.Count;
		}

		public void Remove( ItemAttributesSk264 d )
		{
			_attrArray.Remove( d );
		}

		public void Clear()
		{
			_attrArray.Clear();
		}

		#endregion ( Public methods )

	}

	/// <summary>
	/// A commands of uploading by minute of skp_264 archs attributes 
	/// </summary>
	internal class ItemAttributesSK264Command
	{
		#region Public attributes

		public ItemAttributesSk264Array _AttributesArray;
      
		public TimeSpan _MinInterval;

		public DateTime _LastTime;

		#endregion ( Public attributes )

		#region Constructros

		public ItemAttributesSK264Command()
		{
			// Must run before TotalClear, because Clear calls into _AttributesArray.
			_AttributesArray = new ItemAttributesSk264Array();
			TotalClear();
		}

		#endregion ( Constructros )

		#region Public methods

		/// <summary>
		/// Очищает внутренний массив атрибутов итемов.
		/// </summary>
		public void Clear()
		{
			_AttributesArray.Clear();
			_MinInterval = TimeSpan.Zero;
		}

		public void TotalClear()
		{
			Clear();
			// new DateTime(0) equals DateTime.MinValue, so the last time restarts at the earliest
			// value.
			_LastTime    = new DateTime( 0 );
		}

		#endregion ( Public methods )
	}

  
}
