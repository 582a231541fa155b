using System;
using System.Collections;

namespace Torleria.OPC.Generation8.Specon.Sk321RTP
{
    class ItemAttributesSk321RTPArray
    {
        /// <summary>
        /// Массив атрибутов OPC Item-ов
        /// </summary>
        private ArrayList _attrArray = new ArrayList();

        /// <summary>
        /// Конструктор
        /// </summary>
        public ItemAttributesSk321RTPArray()
        {
        }

        /// <summary>
        /// Добавляет новый атрибут в массив
        /// </summary>
        /// <param name="attr">Атрибут</param>
        public void Add(ItemAttributes attr)
        {
            // Any ItemAttributes is accepted here, but GetAt expects ItemAttributesSk321RTP.
            // Duplicates are kept.
            _attrArray.Add(attr);
        }

        /// <summary>
        /// Взять атрибут по индексу в массиве
        /// </summary>
        /// <param name="pos">Индекс</param>
        /// <returns>Атрибут</returns>
        public ItemAttributesSk321RTP GetAt(int pos)
        {
            // Valid indexes run from 0 to Count - 1. This check throws before ArrayList would.
            if ((pos >= _attrArray.Count) || (pos < 0))
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            // The cast throws InvalidCastException if Add was given an ItemAttributes that is not
            // an ItemAttributesSk321RTP.
            return (ItemAttributesSk321RTP)_attrArray[pos];
        }

        /// <summary>
        /// Установить атрибут по индексу в массиве
        /// </summary>
        /// <param name="pos">Индекс</param>
        /// <param name="item">Атрибут</param>
        public void SetAt(int pos, ItemAttributesSk321RTP item)
        {
            // Only replaces an existing slot and never grows the list. Use Add to append.
            if ((pos >= _attrArray.Count) || (pos < 0))
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            _attrArray[pos] = item;
        }
        
        /// <summary>
        /// Взять кол-во атрибутов в массиве
        /// </summary>
        /// <returns>Кол-во атрибутов в массиве</returns>
        public int GetCount()
        {
            return _attrArray.Count;
        }

        /// <summary>
        /// Убрать атрибут из массива
        /// </summary>
        /// <param name="d">Атрибут</param>
        public void Remove(ItemAttributesSk321RTP d)
        {
            // Removes the first entry equal to d. Does nothing if d is absent or null.
            _attrArray.Remove(d);
        }

        /// <summary>
        /// Очистить массив атрибутов
        /// </summary>
        public void Clear()
        {
            _attrArray.Clear();
        }
    }
}
