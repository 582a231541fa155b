/*
 * Holds per-item driver attributes and groups them into commands. ItemAttributesIMArray keeps the
 * attributes in an untyped list. ItemAttributesCommand pairs that list with a minimum interval and
 * the time of its last run. Clear empties the list and zeroes the interval, and TotalClear also
 * resets the last-run time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torleria.OPC.Generation8.IM
{
    class ItemAttributesIM : ItemAttributes
    {
        public enum DisplayPart { CONTENT, CURSOR, MODE, KEY_CODE };
        public enum SOURCE_NAME { VALUES, TUNES };

        public int _ItemType;
        public PeripheryModule.ARCHIVE_TYPE _ArchType = PeripheryModule.ARCHIVE_TYPE.SIZE;
        public int _ItemNumber;
        public PeripheryModule.BIG_SOURCE_NAME _bigSourceName = PeripheryModule.BIG_SOURCE_NAME.SIZE;
        public bool _WriteEnable;
        public object _value;

        public ItemAttributesIM(DriverItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Only _DriverItem is copied; every other field of dest keeps its current value.
        /// </summary>
        public void CopyTo(ItemAttributesIM dest)
        {
            dest._DriverItem = _DriverItem;
        }
    }

    class ItemAttributesIMArray
    {
        private ArrayList _attrArray = new ArrayList();

        public ItemAttributesIMArray()
        {
        }

        /// <summary>
        /// Accepts any ItemAttributes, but GetAt casts each entry to ItemAttributesIM, so only that
        /// subtype should be added.
        /// </summary>
        public void Add(ItemAttributes attr)
        {
            _attrArray.Add(attr);
        }

        public ItemAttributesIM GetAt(int pos)
        {
            // Valid positions run from 0 to Count-1; SetAt has the same check, so it can replace
            // an entry but never append one.
            if ((pos >= this._attrArray.Count) || (pos < 0))
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");

            return (ItemAttributesIM)_attrArray[pos];
        }

        public void SetAt(int pos, ItemAttributesIM item)
        {
            if ((pos >= this._attrArray.Count) || (pos < 0))
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");

            _attrArray[pos] = item;
        }

        public int GetCount()
        {
            return _attrArray.Count;
        }

        public void Remove(ItemAttributesIM d)
        {
            _attrArray.Remove(d);
        }

        public void Clear()
        {
            _attrArray.Clear();
        }
    }

    class ItemAttributesCommand
    {
        public ItemAttributesIMArray _AttributesArray;
        public TimeSpan _MinInterval;
        public DateTime _LastTime;

        public ItemAttributesCommand()
        {
            _AttributesArray = new ItemAttributesIMArray();
            TotalClear();
        }

        public void Clear()
        {
            _AttributesArray.Clear();
            _MinInterval = TimeSpan.Zero;
        }

        /// <summary>
        /// Unlike Clear, this also sets _LastTime to tick zero, which equals DateTime.MinValue; the
        /// constructor calls it to build its initial state.
        /// </summary>
        public void TotalClear()
        {
            Clear();
            _LastTime = new DateTime(0);
        }
    }
}
