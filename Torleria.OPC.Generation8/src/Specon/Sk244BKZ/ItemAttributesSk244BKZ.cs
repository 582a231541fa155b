/*
 * Holds per-item settings for one device type and groups them. An ItemAttributes subclass adds
 * type-dependent fields, a list wrapper stores them with index checks, and a command object pairs
 * one such list with a minimum interval and a last time. Reads from the list cast each entry to
 * the subclass, so only instances of it should be added.
 */
using System;
using System.Collections;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.Specon.Sk244BKZ
{
    class ItemAttributesSk244BKZ : ItemAttributes
    {
        //Аттрибуты итема зависящие от его типа
        public int _ItemType;
        public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public int _ArchNsFileNum;                             
        public DalsaTor.BIG_SOURCE_NAME _bigSourceName = DalsaTor.BIG_SOURCE_NAME.SIZE;
        public int _ItemNumber;
        public bool _WriteEnable;
        public Object _value;
        public ItemAttributesSk244BKZ(DriverItem item):base(item)
        {
        }
        /// <summary>
        /// Only the driver item reference is copied; the type-dependent fields of dest keep their
        /// values.
        /// </summary>
        public void CopyTo(ItemAttributesSk244BKZ dest)
        {
            dest._DriverItem = _DriverItem;
        }
    }
    class ItemAttributesSk244BKZArray
    {
        private ArrayList _attrArray = new ArrayList();
        public ItemAttributesSk244BKZArray()
        {
        }
        public void Add(ItemAttributes attr)
        {
            _attrArray.Add(attr);            
        }
        public ItemAttributesSk244BKZ GetAt(int pos)
        {
            // Valid positions run from 0 to Count minus 1, so with three entries pos 3 or -1
            // throws.
            if (pos >= _attrArray.Count || pos < 0)
            {
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");                
            }
            return (ItemAttributesSk244BKZ)_attrArray[pos];
        }
        public void SetAt(int pos, ItemAttributesSk244BKZ item)
        {
            if (pos >= _attrArray.Count || pos < 0)
            {
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            }
            _attrArray[pos] = item;
        }
        public int GetCount()
        {
            return _attrArray.Count;
        }
        /// <summary>
        /// Removes the first entry equal to d and does nothing if none matches.
        /// </summary>
        public void Remove(ItemAttributesSk244BKZ d)
        {
            _attrArray.Remove(d);
        }
        public void Clear()
        {
            _attrArray.Clear();
        }
    }
    
    class ItemAttributesSK244BKZCommand
    {
        public ItemAttributesSk244BKZArray _AttributesArray;
        public TimeSpan _MinInterval;
        public DateTime _LastTime;

        public ItemAttributesSK244BKZCommand()
        {
            // The list must exist before TotalClear runs, because Clear empties it.
            _AttributesArray = new ItemAttributesSk244BKZArray();
            TotalClear();
        }
        public void Clear()
        {
            _AttributesArray.Clear();
            _MinInterval = TimeSpan.Zero;
        }
        /// <summary>
        /// Unlike Clear, this also resets _LastTime to zero ticks, the earliest DateTime.
        /// </summary>
        public void TotalClear()
        {
            Clear();
            _LastTime = new DateTime(0);

        }
    }
}
