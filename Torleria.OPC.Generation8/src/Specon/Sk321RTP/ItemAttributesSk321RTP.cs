/*
 * Holds the settings of one SK321RTP OPC item (archive type, source name, item type, element and
 * archive numbers, write permission and a pending write value) on top of the base attributes built
 * from its DriverItem.
 */
using System;
using InSAT.OPC;
using Insat.Opc;
using InSAT.MasterOPC;

using Torleria.OPC.Generation8.Specon;
using Torleria.OPC.Generation8.Specon.Sk321RTP;

namespace Torleria.OPC.Generation8.Specon.Sk321RTP
{
    class ItemAttributesSk321RTP : ItemAttributes
    {
        public SpeconDevice.ARCHIVE_TYPE _ArchType = (SpeconDevice.ARCHIVE_TYPE)(2);
        public TorriRo.BIG_SOURCE_NAME _bigSourceName = TorriRo.BIG_SOURCE_NAME.SIZE;

        public Int32 _ItemType = 0;                           /// Тип переменной
        public Int32 _ItemNumber = 0;                           /// Номер элемента
        public Int32 _ArchNsFileNum = 0;                         /// Номер элемента в архиве
        public Boolean _WriteEnable = false;                        /// Разрешение на запись
        public object _value;  // значение, для записи.

        public ItemAttributesSk321RTP(DriverItem item)
            :
            base(item)
        {}

        /// <summary>
        /// Passes only the driver item reference to dest; dest's other fields keep their own
        /// values.
        /// </summary>
        public void CopyTo(ItemAttributesSk321RTP dest)
        {
            dest._DriverItem = this._DriverItem;

        }
    }
}
