/*
 * Handles four more item groups: secondary values, abnormal-situation (Ns) flags, the watchdog and
 * identification. It also provides logging wrappers that forward group reads and writes to the
 * periphery module, and removal of an item's attributes. The Parse methods follow the analog
 * parsers: they set the archive type and group, take the optional "Interval" as the subscribe
 * period, then derive the item number and type code from the kind remainder. Each Read/Write
 * wrapper logs a line naming the device and network address and returns the periphery module's
 * integer result. GetConnect, ReReadDataGroupByType and WriteDataGroupByType treat 0 as failure.
 * The GetOpcValueByItem4* methods pass the parsed type, number and raw kind to the periphery
 * module, which builds the value.
 */
using System;
using System.Collections.Generic;

using Torleria.OPC.Generation8.Common;
using InSAT.OPC;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.IM
{
    /*=================================================================================================================================================*/
    //Методы класса Generation8_IM_Device:
    // - Вторичные величины и нештатные ситуации
    // - Сторожевой таймер
    // - Идентификация
    // - Удаление переменной
    /*=================================================================================================================================================*/
    partial class Generation8_IM_Device
    {
        //IM_Device/AllVariables/AnalogPart/SecondValues/1/Value
        public void ParseAnalogPartSecondValues(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_SECOND_VALUES;

            // When "Interval" is absent the item still joins its group bucket but does not drive
            // subscription polling; it is read only when a client command asks for it.
            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;


            // The remainder must be "<number>.<field>". For example "1.Value" gives item number 0
            // and type 1. A non-numeric number throws FormatException from Int32.Parse.
            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);
            
            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            // Four named fields map to 0..3, and any other field gets 4.
            switch (IntervalStr)
            {
                case "Use":
                    iAttr._ItemType = 0;
                    break;
                case "Value":
                    iAttr._ItemType = 1;
                    break;
                case "V":
                    iAttr._ItemType = 2;
                    break;
                case "NS":
                    iAttr._ItemType = 3;
                    break;
                default:
                    iAttr._ItemType = 4;
                    break;
            }
        }

     
        /*=================================================================================================================================================*/
        //IM_Device/AllVariables/AnalogPart/Ns/<n>/ValueNS_IR
        public void ParseAnalogPartNs(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_NS;

            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            // The split works the same way: "4.ValueNS_FN" gives item number 3 and type 1.
            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);
            
            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            // Only two named fields exist here. Anything else gets 5, so codes 2..4 are never
            // produced for this group.
            switch (IntervalStr)
            {
                case "ValueNS_IR": 
                    iAttr._ItemType = 0; break;
                case "ValueNS_FN": 
                    iAttr._ItemType = 1; break;

                default: 
                    iAttr._ItemType = 5; break;
            }
        }
        /*=================================================================================================================================================*/
        public virtual int ReadNs_IM()
        {
            // Used by ReReadDataGroupByType for the ANALOG_PART_NS group, on subscription polling
            // and on client reads alike.
            AddLogString(string.Format("Чтение нештатных ситуаций...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadNs_IM();
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4AnalogPartNs(ItemAttributesIM iAttr)
        {
            // The raw kind string is passed along with type and number, so the periphery module
            // receives the full path as well as the parsed slot.
            return _PeripheryModule.GetOpcValueByItem4AnalogPartNs(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /*=================================================================================================================================================*/
        public virtual int WriteModbusCommandStartup_IM()
        {
            // WriteDataGroupByType calls this for the DEVICE_STATUS group after
            // PrepareAndControlWriteItem has staged the value.
            AddLogString(string.Format("Запись служебной команды...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.WriteModbusCommandStartup_IM();
        }
        /*=========================================================================================================================ч========================*/
        //IM_Device/AllVariables/WatchDog/StartupTimeout
        public void ParseWatchDog(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;

            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            iAttr._ItemNumber = 0;      //На языке PeripheryModule "Сторожевой таймер" ввиду отсутствия нумеркции - ItemNumber=0;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.WATCH_DOG;
            // StartupTimeout is the only writable watchdog item and gets type 0. Any other name
            // gets 1.
            switch (kind)
            {
                case "StartupTimeout":
                    iAttr._ItemType = 0;
                    iAttr._WriteEnable = true;
                    break;
                default:
                    iAttr._ItemType = 1;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public virtual int WriteWatchdogTout_IM()
        {
            // WriteDataGroupByType calls this for WATCH_DOG writes. ExecuteClientCommand then
            // re-reads the group so clients see the stored value.
            AddLogString(string.Format("Запись тайм-аута перезапуска...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.WriteWatchdogTout_IM();
        }
        /*=======================================================================================================================================*/
        //IM_Device/AllVariables/Identification/Name
        public void ParseIdentification(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;

            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;
 
            iAttr._ItemNumber = 0;      //На языке PeripheryModule "Идентификация" ввиду отсутствия нумеркции - ItemNumber=0;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.IDENTIFICATION;
            // Name is the writable identification field and gets type 0. Any other name gets 1.
            switch (kind)
            {
                case "Name":
                    iAttr._ItemType = 0;
                    iAttr._WriteEnable = true;
                    break;
                default:
                    iAttr._ItemType = 1;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4Identification(ItemAttributesIM iAttr)
        {
            // GetOpcValueByItem dispatches to this for records whose group is IDENTIFICATION.
            return _PeripheryModule.GetOpcValueByItem4Identification(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=============================================================================================================================================*/
        public virtual int ReadIdentification_IM()
        {
            AddLogString(string.Format("Чтение идентификации...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // Runs once during GetConnect. Later calls come from ReReadDataGroupByType on
            // subscription or client reads.
            return _PeripheryModule.ReadIdentification_IM();
        }
        /*=============================================================================================================================================*/
        public virtual int WriteIdentification_IM()
        {
            AddLogString(string.Format("Запись идентификации...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            // Reached only through WriteDataGroupByType for the IDENTIFICATION group.
            return _PeripheryModule.WriteIdentification_IM();
        }

        /*=============================================================================================================================================*/
        /// В случае удаления из ОРС сервера - удалить из драйвера
        public override void RemoveChildByDevice(IDriverElement element)
        {
            // Scans _attributesArrayAll linearly and compares each record's DriverItem with the
            // element by reference. The first match is removed and the method returns, so a second
            // record for the same item would stay. The command buckets are rebuilt from
            // _attributesArrayAll on every WorkLoop pass, so the removed item drops out of polling
            // on the next pass.
            int i;
            // ищем элемент в массиве, удаляем его из массива и выходим
            for (i = 0; i < _attributesArrayAll.GetCount(); i++)
            {
                ItemAttributesIM iAttr = _attributesArrayAll.GetAt(i);
                if (iAttr._DriverItem == element)
                {
                    _attributesArrayAll.Remove(iAttr);
                    // Returning right after Remove means the loop never continues over the
                    // shortened array.
                    i = -1; return;
                }
            }
        }
    }
}
