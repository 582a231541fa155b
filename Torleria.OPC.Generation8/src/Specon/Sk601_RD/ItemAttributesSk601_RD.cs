/*
 * Keeps the settings the Sk601_RD driver holds for each item, a list of them addressed by
 * position, and a command that groups the list with a minimum interval and a last time. Its fields
 * and defaults match the Sk601 set, including the cast default source name. The command's Clear
 * and TotalClear differ only in whether the last time is reset.
 */
using System;
using System.Collections;
using  Torleria.OPC.Generation8.Specon;

namespace Torleria.OPC.Generation8.Specon.Sk601_RD
{
	internal class ItemAttributesSk601_RD : ItemAttributes
	{
        public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public int    _ItemType;
        public int    _ItemNumber;
        public ObtaTro.BIG_SOURCE_NAME _bigSourceName = (ObtaTro.BIG_SOURCE_NAME)0xB;
		public int    _ArchNsFileNum;			// Номер расходного файла для опроса текущего буфера или для прочтения сети
		public bool   _WriteEnable;
		public object _value;

		public ItemAttributesSk601_RD( DriverItem item ) : base( item )
		{
		}

		public void CopyTo( ItemAttributesSk601_RD dest )
		{
			dest._DriverItem = _DriverItem;
		}
	}

	internal class ItemAttributesSk601_RD_Array
	{
		private ArrayList _attrArray;

		public ItemAttributesSk601_RD_Array()
		{
			_attrArray = new ArrayList();
		}

		public void Add( ItemAttributes attr )
		{
			_attrArray.Add( attr );
		}

		public ItemAttributesSk601_RD GetAt( int pos )
		{
			if( pos >= _attrArray.Count || pos < 0 )
				throw new ArgumentOutOfRangeException( "Индекс элемента за пределами размера массива!" );

			// This is a direct cast, so an entry of another ItemAttributes subclass that was added
			// through Add throws InvalidCastException here.
			return (ItemAttributesSk601_RD)_attrArray[ pos ];
		}

		public void SetAt( int pos, ItemAttributesSk601_RD item )
		{
			if( pos >= _attrArray.Count || pos < 0 )
				throw new ArgumentOutOfRangeException( "Индекс элемента за пределами размера массива!" );

			_attrArray[ pos ] = item;
		}

		public int GetCount()
		{
			return _attrArray.Count;
		}

		public void Remove( ItemAttributesSk601_RD d )
		{
			_attrArray.Remove( d );
		}

		public void Clear()
		{
			_attrArray.Clear();
		}
	}

	internal class ItemAttributesSk601_RD_Command
	{
		/// <summary>
		/// The constructor creates this list, and Clear empties it in place rather than replacing
		/// it, so code holding a reference to the list sees the emptied list.
		/// </summary>
		public ItemAttributesSk601_RD_Array _AttributesArray;
		public TimeSpan             _MinInterval;
		public DateTime             _LastTime;

		public ItemAttributesSk601_RD_Command()
		{
			_AttributesArray = new ItemAttributesSk601_RD_Array();
			TotalClear();
		}

		public void Clear()
		{
			_AttributesArray.Clear();
			_MinInterval = TimeSpan.Zero;
		}

		public void TotalClear()
		{
			Clear();
			_LastTime = new DateTime( 0 );
		}
	}
}
