/*
 * Maps the DiscretePart sections of item kinds to module data and forwards discrete-part reads and
 * writes to _PeripheryModule. Each parser takes the text after its section prefix, such as
 * "3.Type", and fills the item's source slot, zero-based number and type.
 * SortItemAttributesByCommand later puts each item into the slot for that source.
 * ReadSubscribeValues and ExecuteClientCommand then call the Read and Write wrappers here through
 * ReReadDataGroupByType and WriteDataGroupByType. GetOpcValueByItem reaches the value getters here
 * to build values from whatever the module last read. Each wrapper logs a line and returns the
 * module's code unchanged.
 */
using System;

using Torleria.OPC.Generation8.Common;
using InSAT.OPC;
using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8.IM
{
    /// <summary>
    /// Дискретная часть
    /// </summary>
    partial class Generation8_IM_Device
    {
        /*=================================================================================================================================================*/
        public void ParseDiscretePartTunes(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            // For example, "4.Type" gives _ItemNumber 3 and _ItemType 0, and any other field gives
            // 1. This source has no case in ReadSubscribeValues or WriteDataGroupByType, so it is
            // read at connect and on client reads only.
            iAttr._ArchType = archType;
            iAttr._bigSourceName    = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_TUNES;

            // A present Interval replaces the zero period that ParseItemAttributes set, and the
            // value must be a TimeSpan or the cast throws. This source has no case in
            // ReadSubscribeValues, so a period here only advances the slot's _LastTime and never
            // reads the device.
            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            // Only the first dot splits the text, so "4.A.B" gives the field "A.B", which falls to
            // the default type. Text with no dot is rejected here.
            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);

            // Int32.Parse throws FormatException on non-numeric text and OverflowException beyond
            // the int range. The value "0" yields -1 and is not rejected here.
            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            switch (IntervalStr)
            {
                case "Type":
                    iAttr._ItemType = 0;
                    break;
                // Any field other than Type maps to 1. This includes an empty field left by a
                // trailing dot, as in "4.".
                default:
                    iAttr._ItemType = 1;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public void ParseDiscretePartTimeOuts(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            // For example, "2.N" gives _ItemNumber 1 and _ItemType 1, "K" maps to 0 and anything
            // else to 2. The group is written through WriteTimeouts_IM_Extention but is not
            // polled.
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_TIMEOUTS;

            // An Interval lets this slot reach the polling switch. DISCRETE_PART_TIMEOUTS has no
            // case there, so only _LastTime advances.
            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);

            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            switch (IntervalStr)
            {
                // String cases match exactly and are case-sensitive, so "k" falls to the default
                // type 2.
                case "K":
                    iAttr._ItemType = 0;
                    break;
                case "N":
                    iAttr._ItemType = 1;
                    break;
                default:
                    iAttr._ItemType = 2;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public virtual int ReadConfig_IM_Extention()
        {
            // In GetConnect, a 0 from this call ends the attempt with SKIP before the timeouts are
            // read. It is also the re-read for the DISCRETE_PART_TUNES slot, where -1 counts as
            // success.
            AddLogString(string.Format("Чтение конфигурации дискретной части...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadConfig_IM_Extention();
        }
        /*=================================================================================================================================================*/
        public virtual int ReadTimeouts_IM_Extention()
        {
            // This also serves as the re-read after a timeouts group write. Its result then
            // becomes the result of every write still pending in that slot.
            AddLogString(string.Format("Чтение множителей тайм-аутов дискретной части...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadTimeouts_IM_Extention();
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4DiscretePartTune(ItemAttributesIM iAttr)
        {
            // GetOpcValueByItem routes DISCRETE_PART_TUNES items here, and the type and number
            // come from ParseDiscretePartTunes.
            return _PeripheryModule.GetOpcValueByItem4DiscretePartTune(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4DiscretePartTimeouts(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4DiscretePartTimeouts(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public virtual int WriteTimeouts_IM_Extention()
        {
            // A positive return makes ExecuteClientCommand re-read the timeouts and call
            // CopyStructsByType. A zero or negative return ends every staged write of the slot
            // with E_FAIL.
            AddLogString(string.Format("Запись множителей тайм-аутов дискретной части...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.WriteTimeouts_IM_Extention();
        }
 
        /*=================================================================================================================================================*/
        public void ParseDiscretePartInputs(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            // The source is chosen per field. State reads from ReadInfo, while Trigger,
            // ResetTrigger and TimeoutBounce belong to WriteInfo. These parsers leave _WriteEnable
            // unchanged, and client DirectWrite commands are judged by PrepareAndControlWriteItem
            // instead.
            iAttr._ArchType = archType;

            // The period counts toward whichever slot the switch below picks. For the WriteInfo
            // fields that slot has no polling case, so the period only advances its _LastTime.
            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);

            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            // Inputs and Outputs share the ReadInfo and WriteInfo sources, so type numbers must
            // stay unique across both sections. In WriteInfo, Outputs use 0 to 10 and 14 and this
            // section uses 11 to 13. In ReadInfo, this section uses 0, Outputs use 1 and 2, and
            // both map unknown fields to 3.
            switch (IntervalStr)
            {
                // State is the only Inputs field that polling refreshes, through the ReadInfo
                // slot.
                case "State":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT;
                    iAttr._ItemType = 0;
                    break;
                // These fields land in the WriteInfo slot. A DirectWrite on them is staged by
                // PrepareAndControlWriteItem and sent by WriteControl_IM_Extention together with
                // any Outputs writes pending in the same pass.
                case "Trigger":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 11;
                    break;
                case "ResetTrigger":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 12;
                    break;
                case "TimeoutBounce":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 13;
                    break;
                // Unknown Inputs fields get ReadInfo type 3, the same as unknown Outputs fields.
                // Only the number and the Kind passed to the module tell them apart.
                default:
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT;
                    iAttr._ItemType = 3;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public virtual int ReadReadInfo_IM_Extention()
        {
            // ReadInfo is the discrete group that ReadSubscribeValues polls. A 0 from that poll
            // drops the device to SKIP and ends the pass.
            AddLogString(string.Format("Чтение состояния дискретной части...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadReadInfo_IM_Extention();
        }
        /*=================================================================================================================================================*/
        public virtual int ReadWriteInfo_IM_Extention()
        {
            // With no polling case, this runs only at connect, on client reads of the WriteInfo
            // slot, and as the re-read after a control write.
            AddLogString(string.Format("Чтение структуры управления дискретной частью...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadWriteInfo_IM_Extention();
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4DiscretePartReadStruct(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4DiscretePartReadStruct(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4DiscretePartWriteStruct(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4DiscretePartWriteStruct(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }
        /*=========================================================================================================================ч========================*/
        public virtual int WriteControl_IM_Extention()
        {
            // One call writes the whole staged control structure, however many Inputs and Outputs
            // items changed in the slot during the pass.
            AddLogString(string.Format("Запись структуры управления дискретной частью...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.WriteControl_IM_Extention();
        }
        /*=================================================================================================================================================*/
        public void ParseDiscretePartOutputs(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            // For example, "5.WorkState" gives _ItemNumber 4 and the WriteInfo type 0.
            iAttr._ArchType = archType;

            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);

            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            switch (IntervalStr)
            {
                // Only CurrentState and RudimentTimeout come from ReadInfo, which is polled.
                // WriteInfo fields refresh only on client reads or after a write, because
                // ReadSubscribeValues has no WriteInfo case.
                case "CurrentState":  
                    iAttr._bigSourceName    = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT;
                    iAttr._ItemType         = 1;
                    break;
                // The WriteInfo type numbers in this switch are not in listing order, for example
                // TimeoutAux is 2 and Rule is 3. Each number must be kept exactly as it is.
                case "WorkState":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 0;
                    break;
                case "WorkTimeout":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 1;
                    break;
                // The three InputNo and InputState pairs take types 4 to 9 in turn, so "InputNo_2"
                // is 6 and "InputState_2" is 7.
                case "InputNo_1":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 4;
                    break;
                case "InputState_1":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 5;
                    break;
                case "InputNo_2":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 6;
                    break;
                case "InputState_2":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 7;
                    break;
                case "InputNo_3":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 8;
                    break;
                case "InputState_3":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 9;
                    break;
                case "Rule":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 3;
                    break;
                case "TimeoutAux":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 2;
                    break;
                case "Maska":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 10;
                    break;
                case "RudimentTimeout":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT;
                    iAttr._ItemType = 2;
                    break;
                // CommandToWrite takes 14, past the 11 to 13 used by Inputs, which keeps the
                // WriteInfo types unique across both sections.
                case "CommandToWrite":
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT;
                    iAttr._ItemType = 14;
                    break;
                // Unknown Outputs fields fall back to the ReadInfo slot, not WriteInfo. They are
                // therefore polled along with State and CurrentState.
                default:
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT;
                    iAttr._ItemType = 3;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public int CopyStructsByType(PeripheryModule.BIG_SOURCE_NAME type)
        {
            // Called after a group write, whether or not the re-read succeeded.
            return _PeripheryModule.CopyStructsByType( type);
        }
        /// <summary>
        /// For example, "1.Current" gives _ItemNumber 0 and _ItemType 0, and any other field gives
        /// 1. Shim values are polled and written as a group through WriteShim_IM_Extention.
        /// </summary>
        public void ParseDiscretePartShim(DriverItem item, ItemAttributesIM iAttr, string kind, PeripheryModule.ARCHIVE_TYPE archType)
        {
            iAttr._ArchType = archType;
            iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_SHIM;

            // Shim has a polling case in ReadSubscribeValues. An Interval here therefore makes
            // ReadShim_IM_Extention run once the slot's shortest period has passed.
            IProperty Interval = item._options.Properties.Find("Interval");
            if (Interval != null)
                iAttr._DriverItem._ParentSubscribePeriod = (TimeSpan)Interval.Value;

            int nIntervalKindIndex = kind.IndexOf(".", 0);
            if (nIntervalKindIndex == -1)
                throw new UserException(string.Format("Недопустимый тип данных для элемента {0}", item._options.Kind), _Services);

            string KindStr = kind.Substring(0, nIntervalKindIndex);
            string IntervalStr = kind.Substring(nIntervalKindIndex + 1);

            iAttr._ItemNumber = Int32.Parse(KindStr) - 1;

            // Cases are case-sensitive, so "1.current" maps to type 1, not 0.
            switch (IntervalStr)
            {
                case "Current":
                    iAttr._ItemType = 0;
                    break;
                default:
                    iAttr._bigSourceName = PeripheryModule.BIG_SOURCE_NAME.DISCRETE_PART_SHIM;
                    iAttr._ItemType = 1;
                    break;
            }
        }
        /*=================================================================================================================================================*/
        public OpcValue GetOpcValueByItem4DiscretePartShim(ItemAttributesIM iAttr)
        {
            return _PeripheryModule.GetOpcValueByItem4DiscretePartShim(iAttr._ItemType, iAttr._ItemNumber, iAttr._DriverItem._options.Kind);
        }

        /*=================================================================================================================================================*/
        public virtual int ReadShim_IM_Extention()
        {
            // This is the last discrete-part read in GetConnect. After it, only the second-value
            // configuration is read before the device moves to WORK.
            AddLogString(string.Format("Чтение токов на ШИМ...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.ReadShim_IM_Extention();
        }
        /*=================================================================================================================================================*/
        public virtual int WriteShim_IM_Extention()
        {
            // A positive result is followed by a re-read through ReadShim_IM_Extention and then
            // CopyStructsByType for the Shim source.
            AddLogString(string.Format("Запись токов на ШИМ...({0} №{1})",
                    _StrDeviceTypeName, _NetAddress));
            return _PeripheryModule.WriteShim_IM_Extention();
        }
    }
}
