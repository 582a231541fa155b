/*
 * Attribute records for Vkt8 driver items, a list container for them, and a command object that
 * owns one such list together with a minimum interval and a last time. TotalClear resets all
 * three, while Clear leaves the last time as it is.
 */
using System;
using System.Collections;
using InSAT.OPC;				// OPC-сервер

namespace Torleria.OPC.Generation8.Vkt8Device
{
	/// <summary>
	/// A parameters of vkt8 driver item 
	/// </summary>
	internal class ItemAttributesVkt8 : ItemAttributes
	{
		#region Public attributes

		public int _ItemType;

		public int _ItemNumber;

		public object _value;

		/// <summary>
		/// The enum fields default to their SIZE or UNIT_SIZE members, and _IsWarm to 1, until a
		/// caller sets them.
		/// </summary>
		public Vkt8.ARCHIVE_TYPE _ArchType = Vkt8.ARCHIVE_TYPE.SIZE;

		public Vkt8.BIG_SOURCE_NAME _bigSourceName = Vkt8.BIG_SOURCE_NAME.SIZE;

		public int _IsWarm = 1;

		public Vkt8.UNIT_TYPE _UnitType = Vkt8.UNIT_TYPE.UNIT_SIZE;

		public int _ArchNsFileNum;

		public bool _WriteEnable;

		#endregion ( Public attributes )

		#region Public methods

		public ItemAttributesVkt8( DriverItem item ) : 
			base( item )
		{
		}
		
		/// <summary>
		/// Overloads rather than overrides the base CopyTo; only the driver item reference is
		/// copied, and every other field of dest keeps its value.
		/// </summary>
		public void CopyTo( ItemAttributesVkt8 dest )
		{
			dest._DriverItem = _DriverItem;
		}

		#endregion ( Public methods )
	}

	/// <summary>
	/// A container of vkt_8 items attributes 
	/// </summary>
	internal class ItemAttributesVkt8Array
	{
		#region Private attributes

		ArrayList _attrArray = new System.Collections.ArrayList();

		#endregion ( Private attributes )

		#region Public methods

		public ItemAttributesVkt8Array()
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
		public ItemAttributesVkt8 GetAt(int pos)
		{
		    // Rejects pos below 0 or at or past Count; with 2 elements, only 0 and 1 pass.
		    if (pos >= _attrArray.Count || pos < 0)
		    {
				throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
		    }

			return (ItemAttributesVkt8)_attrArray[pos];
		}

		/// <summary>
		/// Устанавливает
		/// </summary>
		public void SetAt( int pos, ItemAttributesVkt8 item )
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

		/// <summary>
		/// ArrayList.Remove drops only the first element equal to d and does nothing when none is
		/// found.
		/// </summary>
		public void Remove( ItemAttributesVkt8 d )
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
	/// A commands of uploading by minute of vkt_8 archs attributes 
	/// </summary>
	internal class ItemAttributesVkt8Command
	{
		#region Constructos

		public ItemAttributesVkt8Command()
		{
			// Created before TotalClear, since Clear dereferences _AttributesArray.
			_AttributesArray = new ItemAttributesVkt8Array();
			TotalClear();
		}

		#endregion ( Constructros )

		#region Public attributes

		public ItemAttributesVkt8Array _AttributesArray;
      
		public TimeSpan _MinInterval;

		public DateTime _LastTime;

		#endregion ( Public attributes )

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
			// new DateTime(0) equals DateTime.MinValue, the earliest representable time.
			_LastTime    = new DateTime( 0 );
		}

		#endregion ( Public methods )
	}
}
