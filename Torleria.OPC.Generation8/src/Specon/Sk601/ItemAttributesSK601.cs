/*
 * Keeps the settings the Sk601 driver holds for each item, a position-checked list of them, and a
 * command that groups the list with a minimum interval and a last time. Callers add entries, then
 * read or replace them by index. Between polls they can reset the command either partly through
 * Clear or fully through TotalClear.
 */
using System;
using System.Collections;

using Torleria.OPC.Generation8.Specon;

namespace Torleria.OPC.Generation8.Specon.Sk601
{
	internal class ItemAttributesSk601 : ItemAttributes
	{
        public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public int    _ItemType;
        public int    _ItemNumber;
        public ObtaTro.BIG_SOURCE_NAME _bigSourceName = (ObtaTro.BIG_SOURCE_NAME)0xB;
		public int    _ArchNsFileNum;			// Номер расходного файла для опроса текущего буфера или для прочтения сети
		public bool   _WriteEnable;
		public object _value;

		public ItemAttributesSk601( DriverItem item ) : base( item )
		{
		}

		public void CopyTo( ItemAttributesSk601 dest )
		{
			dest._DriverItem = _DriverItem;
		}
	}

	internal class ItemAttributesSk601Array
	{
		private ArrayList _attrArray;

		public ItemAttributesSk601Array()
		{
			_attrArray = new ArrayList();
		}

		public void Add( ItemAttributes attr )
		{
			_attrArray.Add( attr );
		}

		public ItemAttributesSk601 GetAt( int pos )
		{
			if( pos >= _attrArray.Count || pos < 0 )
				throw new ArgumentOutOfRangeException( "Индекс элемента за пределами размера массива!" );

			return (ItemAttributesSk601)_attrArray[ pos ];
		}

		public void SetAt( int pos, ItemAttributesSk601 item )
		{
			if( pos >= _attrArray.Count || pos < 0 )
				throw new ArgumentOutOfRangeException( "Индекс элемента за пределами размера массива!" );

			_attrArray[ pos ] = item;
		}

		public int GetCount()
		{
			return _attrArray.Count;
		}

		public void Remove( ItemAttributesSk601 d )
		{
			_attrArray.Remove( d );
		}

		public void Clear()
		{
			_attrArray.Clear();
		}
	}

	internal class ItemAttributesSK601Command
	{
		public ItemAttributesSk601Array _AttributesArray;
		public TimeSpan             _MinInterval;
		public DateTime             _LastTime;

		public ItemAttributesSK601Command()
		{
			_AttributesArray = new ItemAttributesSk601Array();
			TotalClear();
		}

		/// <summary>
		/// Clear leaves _LastTime untouched, so a caller that also wants the last time forgotten
		/// must call TotalClear instead.
		/// </summary>
		public void Clear()
		{
			_AttributesArray.Clear();
			_MinInterval = TimeSpan.Zero;
		}

		public void TotalClear()
		{
			Clear();
			// new DateTime(0) is zero ticks, the smallest DateTime value, so any real time
			// compares later than it.
			_LastTime = new DateTime( 0 );
		}
	}
}
