using System;
using System.Collections.Generic;

namespace Torleria.OPC.Generation8.Specon.Sk224
{
    //атрибуты записи в СК224
    internal class ItemAttributesSk224 : ItemAttributes
    {
        /// <summary>
        /// The fields below default to zero, false or null, except for the two with explicit
        /// defaults.
        /// </summary>
        public int _ItemType;
        public int _ItemNumber;
        /// <summary>
        /// Default is BIG_NONE until the item's settings assign a source.
        /// </summary>
        public SpeconDeviceSk224.BIG_SOURCE_NAME _bigSourceName = SpeconDeviceSk224.BIG_SOURCE_NAME.BIG_NONE;
        public int _ArchNsFileNum;
        /// <summary>
        /// Default archive type until the item's kind is parsed.
        /// </summary>
        public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public bool _WriteEnable;
        public object _value;

        public ItemAttributesSk224(DriverItem item)
            : base(item)
		{}

        /// <summary>
        /// Copies only the driver item reference. Type, number, archive settings, write flag and
        /// value in dest keep their own values.
        /// </summary>
        public void CopyTo(ItemAttributesSk224 dest)
        {
            dest._DriverItem = this._DriverItem;
        }
    }

    //массив атрибутов записи СК224
    internal class ItemAttributesSk224Array
    {
        /// <summary>
        /// Add takes the base ItemAttributes type, but GetAt casts to ItemAttributesSk224. Only
        /// that subtype should be stored.
        /// </summary>
        private System.Collections.ArrayList _attrArray = new System.Collections.ArrayList();

        /// <summary>
        /// конструктор класса
        /// </summary>
        public ItemAttributesSk224Array()
        {
        }

        /// <summary>
        /// добавление элемента в массив
        /// </summary>
        /// <param name="attr">добавляемый элемент</param>
        public void Add(ItemAttributes attr)
        {
            this._attrArray.Add(attr);
        }
        /// <summary>
        ///  получить элемент массива
        /// </summary>
        /// <param name="pos">номер элемента</param>
        /// <returns></returns>
        public ItemAttributesSk224 GetAt(int pos)
        {
            if (pos >= _attrArray.Count || pos < 0)
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            return (ItemAttributesSk224)_attrArray[pos];
        }
        /// <summary>
        ///  присвоить элемент массива
        /// </summary>
        /// <param name="pos">номер элемента</param>
        public void SetAt(int pos, ItemAttributesSk224 item)
        {
            if (pos >= _attrArray.Count || pos < 0)
                throw new System.ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            // Replaces only an existing slot. It cannot append, so the list must already have
            // grown to pos + 1 through Add.
            _attrArray[pos] = item;
        }
        /// <summary>
        /// получить размер массива
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            return this._attrArray.Count;
        }
        /// <summary>
        /// Удаление элемента из массива
        /// </summary>
        /// <param name="d">удаляемый элемент</param>
        public void Remove(ItemAttributesSk224 d)
        {
            this._attrArray.Remove(d);
        }
        /// <summary>
        /// удаление всех элементов
        /// </summary>
        public void Clear()
        {
            this._attrArray.Clear();
        }

    }

    //группа атрибутов записи СК224
    internal class ItemAttributesSK224Command
    {
        public ItemAttributesSk224Array _AttributesArray;

        public TimeSpan _MinInterval;
        public DateTime _LastTime;

       /// <summary>
       /// Starts with an empty list, a zero interval and _LastTime equal to DateTime.MinValue.
       /// </summary>
       public ItemAttributesSK224Command()
        {
            this._AttributesArray = new ItemAttributesSk224Array();
            this.TotalClear();
        }

        /// <summary>
        /// Keeps _LastTime. Use TotalClear to reset the time as well.
        /// </summary>
        public void Clear()
        {
            this._AttributesArray.Clear();
            this._MinInterval = new TimeSpan(0);
        }

        public void TotalClear()
        {
            this.Clear();
            // DateTime(0) is DateTime.MinValue.
            this._LastTime = new DateTime(0);
        }
    }
}
