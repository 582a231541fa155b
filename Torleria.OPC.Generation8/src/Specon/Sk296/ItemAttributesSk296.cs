/*
 * Holds the settings of an Sk296 item, plus a typed list of them and a command that groups them
 * under a minimum interval and a last time. The settings are archive type, source name, item type
 * and number, archive file number, write flag and a value object. Clear empties the group and
 * zeroes the interval. TotalClear also resets the last time, and the constructor calls it so a new
 * command starts empty.
 */
using System;
using System.Collections;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.Specon.Sk296
{
    /// <summary>
    /// Параметры переменной
    /// </summary>
    internal class ItemAttributesSk296 : ItemAttributes
    {
        /// <summary>
        /// Until the item is configured, the archive type is Arch_3600 and the source name is SIZE.
        /// </summary>
        public SpeconDevice.ARCHIVE_TYPE _ArchType = SpeconDevice.ARCHIVE_TYPE.Arch_3600;
        public VelmeVik.BIG_SOURCE_NAME _bigSourceName = VelmeVik.BIG_SOURCE_NAME.SIZE;
        public Int32 _ItemType;
        public Int32 _ItemNumber;
        public Int32 _ArchNsFileNum;
        public Boolean _WriteEnable;
        public Object _value;
        public ItemAttributesSk296(DriverItem item) : base(item)
        {
        }
        /// <summary>
        /// Copies only the driver item reference. Every other field of dest keeps its value.
        /// </summary>
        public void CopyTo(ItemAttributesSk296 dest)
        {
            dest._DriverItem = _DriverItem;
        }
    }
    /// <summary>
    /// Массив параметров переменных драйвера
    /// </summary>
    internal class ItemAttributesSk296Array
    {
        private ArrayList _attrArray = new ArrayList();

        public ItemAttributesSk296Array()
        {
        }
        /// <summary>
        /// Add takes any ItemAttributes, but GetAt casts to ItemAttributesSk296, so an entry of
        /// another type makes GetAt throw InvalidCastException at its index.
        /// </summary>
        public void Add(ItemAttributes attr)
        {
            _attrArray.Add(attr);
        }
        public ItemAttributesSk296 GetAt(int pos)
        {
            // Valid indices are 0 to GetCount()-1. With two entries, for example, GetAt(2) throws.
            if (pos >= _attrArray.Count || pos < 0)
            {
                throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            }
            return ((ItemAttributesSk296)_attrArray[pos]);
        }
        public void SetAt(int pos, ItemAttributesSk296 item)
        {
            if (pos >= _attrArray.Count || pos < 0)
            {
                throw new ArgumentOutOfRangeException("Индекс элемента за пределами размера массива!");
            }
            _attrArray[pos] = item;
        }
        public Int32 GetCount()
        {
            return _attrArray.Count;
        }
        public void Remove(ItemAttributesSk296 d)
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
    internal class ItemAttributesSK296Command
    {
        public TimeSpan _MinInterval;
        public ItemAttributesSk296Array _AttributesArray;
        public DateTime _LastTime;
        public ItemAttributesSK296Command()
        {
            _AttributesArray = new ItemAttributesSk296Array();
            // Called here so that a new command already has an empty group, a zero interval and a
            // minimal last time.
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
            // new DateTime(0) is DateTime.MinValue, so after TotalClear any real time is later
            // than _LastTime.
            _LastTime = new DateTime(0);
        }
    }

}
