/*
 * Wraps an untyped ArrayList as an indexed list of attribute items; GetAt casts each element back
 * to ItemAttributesSk124, so stored items must be of that type.
 */
using System;
using System.Collections.Generic;

namespace Torleria.OPC.Generation8.Specon.Sk124
{
    class ItemAttributesSk124Array
    {
        private System.Collections.ArrayList _attrArray = new System.Collections.ArrayList();
        public ItemAttributesSk124Array()
        {
        }

        public void Add(ItemAttributes attr)
        {
            _attrArray.Add(attr);
        }

        public ItemAttributesSk124 GetAt(int pos)
        {
            // Valid positions run from 0 to Count-1: with 3 items, pos 3 or -1 throws
            // ArgumentOutOfRangeException.
            if (pos >= _attrArray.Count || pos < 0)
            {
                throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            }
            return (ItemAttributesSk124)_attrArray[pos];
        }


        public void SetAt(int pos, ItemAttributesSk124 item)
        {
            if (pos >= _attrArray.Count || pos < 0)
            {
                throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            }
            _attrArray[pos] = item;
        }


        public int GetCount()
        {
            return _attrArray.Count;
        }


        public void Remove(ItemAttributesSk124 d)
        {
            // Removes only the first element equal to d, and does nothing when none matches.
            _attrArray.Remove(d);
        }
        public void Clear()
        {
            _attrArray.Clear();
        }
    }
}
