/*
 * Holds the settings of an Sk411 item, plus a typed list of them and a command that groups them
 * under a minimum interval and a last time. The settings are archive type, source name, item type
 * and number, archive file number, write flag and a value object. Clear empties the group and
 * zeroes the interval, and TotalClear also resets the last time.
 */
using System;
using System.Collections;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.Specon.Sk411
{
	/// <summary>
	/// Summary description for ItemAttributesSk411.
	/// </summary>
	internal class ItemAttributesSk411 : ItemAttributes
	{
       /// <summary>
       /// Archive type defaults to Arch_3600 and the source name to SIZE until the item is
       /// configured.
       /// </summary>
       public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public TalleRex.BIG_SOURCE_NAME _bigSourceName = TalleRex.BIG_SOURCE_NAME.SIZE;
        public Int32 _ItemType;
        public Int32 _ItemNumber;
        public Int32 _ArchNsFileNum;
        public Boolean _WriteEnable;
        public Object _value;
        public ItemAttributesSk411(DriverItem item) : base(item)
        {
        }
        /// <summary>
        /// Copies only the driver item reference. The archive type, source name, numbers, write
        /// flag and value of dest are left unchanged.
        /// </summary>
        public void CopyTo(ItemAttributesSk411 dest)
        {
            dest._DriverItem = _DriverItem;
        }
	}
	internal class ItemAttributesSk411Array
	{
		private ArrayList _attrArray = new ArrayList();

		public ItemAttributesSk411Array()
		{
		}
		/// <summary>
		/// Add accepts any ItemAttributes, but GetAt casts to ItemAttributesSk411, so a different
		/// subclass stored here makes GetAt throw InvalidCastException at that index.
		/// </summary>
		public void Add (ItemAttributes attr)
		{
            _attrArray.Add(attr);
		}
        public ItemAttributesSk411 GetAt(int pos)
		{
			// Valid indices are 0 to GetCount()-1. An empty list rejects every index, including 0.
			if(pos>=_attrArray.Count||pos<0)
			{
				throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			}
            return ((ItemAttributesSk411)_attrArray[pos]);
		}
        public void SetAt(int pos, ItemAttributesSk411 item)
		{
			if(pos>=_attrArray.Count||pos<0)
			{
				throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
			}
            _attrArray[pos] = item;
		}
		public Int32 GetCount()
		{
			return _attrArray.Count;
		}
        public void Remove(ItemAttributesSk411 d)
		{
			_attrArray.Remove(d);
		}
		public void Clear()
		{
			_attrArray.Clear();
		}
	}
    /// <summary>
    /// Команда на чтение значений из коммуникационных переменных, объединенных в группу
    /// </summary>
    internal class ItemAttributesSK411Command
    {
        public TimeSpan _MinInterval;
        public ItemAttributesSk411Array _AttributesArray;
        public DateTime _LastTime;
        public ItemAttributesSK411Command()
        {
            _AttributesArray = new ItemAttributesSk411Array();
            // Runs Clear and then sets the last time, so a new command starts with no attributes
            // and a zero interval.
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
            // new DateTime(0) equals DateTime.MinValue, so any real time compares later.
            _LastTime = new DateTime(0);
        }
    }

}
