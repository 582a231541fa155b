/*
 * Keeps the settings the Sk244 driver holds for each item, a list of those settings, and a command
 * that pairs such a list with a minimum interval and a last time. The command creates its list in
 * the constructor. Entries go in through Add and come back by position through GetAt, which casts
 * each one to the Sk244 type. The command's Clear empties the list and zeroes the interval but
 * keeps the last time; TotalClear also resets the last time.
 */
using System;
using System.Collections;

using Torleria.OPC.Generation8.Specon;

namespace Torleria.OPC.Generation8.Specon.Sk244
{
    /// <summary>
    /// Класс атрибутов для драйвера Спекон
    /// </summary>
    internal class ItemAttributesSk244 : ItemAttributes
    {
        public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public int _ItemType;
        public int _ItemNumber;
        public Dalnetec.BIG_SOURCE_NAME _bigSourceName = Dalnetec.BIG_SOURCE_NAME.SIZE;
        public int _ArchNsFileNum;			// Номер расходного файла для опроса текущего буфера или для прочтения сети
        public bool _WriteEnable;
        public object _value;

        public ItemAttributesSk244(DriverItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Copies only the driver item reference into dest. The archive type, item type and number,
        /// source name, file number, write flag and value on dest keep whatever they held before.
        /// </summary>
        public void CopyTo(ItemAttributesSk244 dest)
        {
            dest._DriverItem = _DriverItem;
        }
    }

    /// <summary>
    /// Структура атрибутов для Спекон
    /// </summary>
    internal class ItemAttributesSk244Array
    {
        private ArrayList _attrArray;

        public ItemAttributesSk244Array()
        {
            _attrArray = new ArrayList();
        }

        /// <summary>
        /// The parameter is the base ItemAttributes type, so any subclass is accepted here. GetAt
        /// later casts to ItemAttributesSk244 and throws InvalidCastException for an entry of
        /// another type.
        /// </summary>
        public void Add(ItemAttributes attr)
        {
            _attrArray.Add(attr);
        }

        public ItemAttributesSk244 GetAt(int pos)
        {
            // Valid positions run from 0 to Count - 1, so on an empty list every position throws.
            if (pos >= _attrArray.Count || pos < 0)
                throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");

            return (ItemAttributesSk244)_attrArray[pos];
        }

        public void SetAt(int pos, ItemAttributesSk244 item)
        {
            if (pos >= _attrArray.Count || pos < 0)
                throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");

            _attrArray[pos] = item;
        }

        public int GetCount()
        {
            return _attrArray.Count;
        }

        public void Remove(ItemAttributesSk244 d)
        {
            _attrArray.Remove(d);
        }

        public void Clear()
        {
            _attrArray.Clear();
        }
    }

    /// <summary>
    /// Структура для Команд для Спекон Сервера
    /// </summary>
    internal class ItemAttributesSK244Command
    {
        public ItemAttributesSk244Array _AttributesArray;
        public TimeSpan _MinInterval;
        public DateTime _LastTime;

        public ItemAttributesSK244Command()
        {
            _AttributesArray = new ItemAttributesSk244Array();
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
            _LastTime = new DateTime(0);
        }
    }
}
