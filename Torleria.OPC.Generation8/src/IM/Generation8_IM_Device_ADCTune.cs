/*
 * Maps the tail of an item's kind path to a slot in the periphery module's data for three groups:
 * analog-part tunes, analog-part technology values, and device info/status. Each parser records
 * the archive type and source group on the attribute record and copies an optional "Interval"
 * property into the item's subscribe period. It then derives an item number and a numeric item
 * type from the path text. ParseItemAttributes strips the common prefix before calling these. The
 * group, number and type set here later choose which read routine refreshes the item and which
 * getter builds its OPC value.
 */
using System;

using Torleria.OPC.Generation8.Common;
using InSAT.OPC;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.IM
{
    /// <summary>
    /// АЦП
    /// </summary>
    partial class Generation8_IM_Device
    {
        /*=================================================================================================================================================*/
        public void ParseAnalogPartTunes(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            // The archive type passed in is checked by Read, which queues only CURRENT items;
            // ParseItemAttributes always passes CURRENT.
            iAttr._ArchType = archType;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TUNES;

            // Without an "Interval" property the period stays at the TimeSpan.Zero set by
            // ParseItemAttributes, so SortItemAttributesByCommand ignores this item when choosing
            // the group polling period. The cast requires the property to hold a boxed TimeSpan;
            // any other type throws InvalidCastException.
            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            // The remainder must look like "<number>.<field>". With no dot the item is rejected,
            // so a bare field name cannot be created in this group.
            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

            // Here the text after the dot is the field and the text before it is the number. For
            // example "3.Type" gives IntervalStr "3" and KindStr "Type".
            string KindStr = kind.Substring(nIntervalKindIndex + 1);
            string IntervalStr = kind.Substring(0, nIntervalKindIndex);

            // Numbers are 1-based in the path and 0-based in the module: "3.Type" gives
            // _ItemNumber 2. A non-numeric number throws FormatException from Int32.Parse, and "0"
            // yields -1, which is passed on unchecked.
            iAttr._ItemNumber = Int32.Parse(IntervalStr) - 1;

            // Only "Type" gets code 0. Every other field name, including misspelt ones, gets code
            // 1.
            switch (KindStr)
            {
                case "Type":
                    iAttr._ItemType = 0;
                    break;
                default:
                    iAttr._ItemType = 1;
                    break;
            }
        }



        //IM_Device/AllVariables/AnalogPart/TechValues/<n>/ValueADC
        /*=================================================================================================================================================*/
        public void ParseAnalogPartTechValues(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.ANALOG_PART_TECH_VALUES;

            // Same optional period handling as the tunes parser: no property leaves the item out
            // of the group's minimum interval.
            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;


            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);
            // In this method the names are swapped: KindStr holds the channel number and
            // IntervalStr the field name. For example "2.ValueF" gives KindStr "2" and IntervalStr
            // "ValueF", which results in item number 1 and type 1.
            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);
            
            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            // Five known fields map to 0..4, and anything else falls to 5 instead of raising an
            // error.
            switch (IntervalStr)
            {
                case "ValueADC":
                    iAttr._ItemType = 0; break;
                case "ValueF":
                    iAttr._ItemType = 1; break;
                case "ValueFmoment":
                    iAttr._ItemType = 2; break;
                case "ValueFvirt":
                    iAttr._ItemType = 3; break;
                case "ValueN":
                    iAttr._ItemType = 4; break;
                default: 
                    iAttr._ItemType = 5; break;
            }
        }

        //IM_Device/AllVariables/DeviceInfo/DeviceType
        /*=================================================================================================================================================*/
        public void ParseDeviceInfo(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;

            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;
 
            iAttr._ItemNumber = 0;      //На языке PeripheryModule "Информация об устройстве" ввиду отсутствия нумеркции - ItemNumber=0;
            // The switch chooses both the source group and the type code. Info fields map to
            // DEVICE_INFO with codes 0..5, and status fields map to DEVICE_STATUS. In the status
            // list, ResetStartupStatus takes 10 while StatusRegister takes 9, so the codes do not
            // follow case order.
            switch (kind)
            {
                case "DeviceType":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO;
                    iAttr._ItemType = 0;  
                    break;
                case "SoftwareVersion":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO;
                    iAttr._ItemType = 1;
                    break;
                case "HardwareVersion":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO;
                    iAttr._ItemType = 2;
                    break;
                case "ByteOrder":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO;
                    iAttr._ItemType = 3;
                    break;
                case "WordOrder":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO;
                    iAttr._ItemType = 4;
                    break;
                case "ReleaseDate":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_INFO;
                    iAttr._ItemType = 5;
                    break;
                    //статусы
                case "CalibrEnable":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 0;
                    break;
                case "JumperAccessEnable":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 1;
                    break;
                case "TuneAccessEnable":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 2;
                    break;
                case "TangoTuneAccessEnable":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 3;
                    break;
                case "JamperConfigOk":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 4;
                    break;
                case "FlashWriteStatus":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 5;
                    break;
                case "DataSegmentError":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 6;
                    break;
                case "StartupStatus":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 7;
                    break;
                case "StartupErrorStatus":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 8;
                    break;
                // This is the only writable item in this parser. WriteDataGroupByType sends
                // DEVICE_STATUS writes through WriteModbusCommandStartup_IM.
                case "ResetStartupStatus":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 10;
                    iAttr._WriteEnable = true;
                    break;
                case "StatusRegister":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 9;
                    break;
                // An unknown name is not rejected. It lands in DEVICE_STATUS with code 11.
                default:
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DEVICE_STATUS;
                    iAttr._ItemType = 11;
                    break;
            }
        }
    }
}
