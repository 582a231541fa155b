/*
 * Turns the memory image and record buffers filled by the reads into OPC item values. The
 * GetOpcValueByItem4* methods pair an item with its group's value array and a decoder, and
 * GetOpcValueByItem keeps each item's last value, so a decoder runs only when the item has no
 * value yet, is flagged for update, or the connection state has changed. Known sets that flag
 * after each good read. Device info is decoded from the header at the start of All, and
 * current-record items from the CurrentRecord copy. Archive records go through the same record
 * decoder, reached through CalcOpcValueByItem4Archive, but their values are not cached.
 */
using System;
using InSAT.OPC;
using Globals;
using PeripheryModule;
// Every Specon device numbers its device-info items and record groups as the SK-264 does.
using DEVICE_INFO_TYPE = GarbeRio.DEVICE_INFO_TYPE;
using RECORD = GarbeRio.RECORD;
using TChrono = Vkt8.TChrono;

namespace SpeconDevice
{
    /// <summary>
    /// The values every Specon device gives alike: the device info from the image's header, the
    /// current record's items (CalcAndGetOpcValueByItem4Record), each cached until read again.
    /// </summary>
    public abstract unsafe partial class CSpeconDeviceCommon
    {
        /// <summary>
        /// Items per in/out module (0x26 = 38): 36 input or output bits, then the module's two
        /// 32-bit parts as items 36 and 37.
        /// </summary>
        public static int m_MaxInOutItemsCnt = 0x26;

        /// <summary>
        /// Every write request gets 0, and a refusal is logged to the service.
        /// </summary>
        public int PrepareAndControlWriteItem(object write_value, Enum bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int num = 0;
            if (num == 0)
            {
                CGlobals.AddLogMessage("Запрос на запись отклонен. Запись в устройство не производилась!", this.m_pIoParameters.m_pService);
            }
            return num;
        }

        /// <summary>
        /// Works for either group's array. Known sets m_IsMustUpdate after a read, and this method
        /// clears it once the value has been worked out again.
        /// </summary>
        public OpcValue GetOpcValueByItem(CCalcOpcValueParam pParam, CSpeconDeviceCommon.CalcOpcValue pFunction)
        {
            OpcValue result;
            // A group or item index past its array gives BAD with value 0, and nothing is cached.
            if (pParam.m_iType >= pParam.m_pOPCValueArray.Length)
            {
                DateTime now = DateTime.Now;
                result = new OpcValue(0, OpcQuality.BAD, now);
            }
            else if (pParam.m_ItemNumber >= pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp.Length)
            {
                DateTime time = DateTime.Now;
                result = new OpcValue(0, OpcQuality.BAD, time);
            }
            else
            {
                // A value cached while connected (GOOD) or disconnected (BAD_COMM_FAILURE) is
                // stale once the connection state flips, so it is worked out again.
                if (this.m_pIoParameters.m_IsConnected.m_Value != pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected)
                {
                    pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 1;
                }
                if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue == null) || (pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate != 0))
                {
                    pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue = pFunction(pParam);
                }
                // Cleared and stamped on every call, so a value served from cache still records
                // the connection state it matches.
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 0;
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected = this.m_pIoParameters.m_IsConnected.m_Value;
                result = pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue;
            }
            return result;
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.DeviceInfoValues
            };
            // The device-info decoder reads the header at the start of All, which ReadVersionInfo
            // puts into host order by the header's own order flags.
            CSpeconDeviceCommon.CalcOpcValue pFunction = new CSpeconDeviceCommon.CalcOpcValue(this.CalcOpcValueByItem4DeviceInfo);
            return this.GetOpcValueByItem(param, pFunction);
        }

        /// <summary>
        /// Decodes the device identity from the start of the image. Unknown items or a lost connection
        /// give an empty string with BAD_COMM_FAILURE.
        /// </summary>
        public unsafe OpcValue CalcOpcValueByItem4DeviceInfo(CCalcOpcValueParam pParam)
        {
            object value;
            OpcQuality quality;
            bool isValid;
            string strDeviceType = null;
            string strSoftwareVersion = null;
            string strHardwareVersion = null;
            string strByteOrder = null;
            string strWordOrder = null;
            string strReleaseDate = null;
            value = 0;
            quality = OpcQuality.BAD_COMM_FAILURE;
            isValid = true;
            // Each decoder checks it was given its own group's array, because it reads that
            // group's buffer.
            if (pParam.m_pOPCValueArray != this.DeviceInfoValues)
            {
                CGlobals.ThrowFunction($"Ошибка при получении ОРС значения (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
            }
            // An item not yet read (IsUnknown, cleared by Known) or a lost connection makes every
            // case below return "" with BAD_COMM_FAILURE.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isValid = false;
            }
            switch (((DEVICE_INFO_TYPE) pParam.m_iType))
            {
                case DEVICE_INFO_TYPE.STR_DEVICE_TYPE:
                    if (isValid && (pParam.m_ItemNumber >= 0))
                    {
                        // The text at byte 24 is passed, with the 16-bit code at byte 0, to
                        // GetStrDeviceName, whose result is the value.
                        strDeviceType = new string((sbyte*) this.All + 24, 0, (int) Module1.strlen((sbyte*) this.All + 24));
                        strDeviceType = this.m_ModbusManager.GetStrDeviceName(*((ushort*) this.All), strDeviceType);
                        value = strDeviceType;
                        quality = OpcQuality.GOOD;
                    }
                    else
                    {
                        value = "";
                        quality = OpcQuality.BAD_COMM_FAILURE;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION:
                    if (isValid && (pParam.m_ItemNumber >= 0))
                    {
                        // The high byte is the major number and the low byte the minor: a word of
                        // 0x0203 gives "2.3".
                        strSoftwareVersion = $"{(*((ushort*) (this.All + 2)) >> 8) & 0xff}.{*((ushort*) (this.All + 2)) & 0xff}";
                        value = strSoftwareVersion;
                        quality = OpcQuality.GOOD;
                    }
                    else
                    {
                        value = "";
                        quality = OpcQuality.BAD_COMM_FAILURE;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_HARDWARE_VERSION:
                    if (isValid && (pParam.m_ItemNumber >= 0))
                    {
                        strHardwareVersion = $"{(*((ushort*) (this.All + 4)) >> 8) & 0xff}.{*((ushort*) (this.All + 4)) & 0xff}";
                        value = strHardwareVersion;
                        quality = OpcQuality.GOOD;
                    }
                    else
                    {
                        value = "";
                        quality = OpcQuality.BAD_COMM_FAILURE;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_BYTE_ORDER:
                    if (isValid && (pParam.m_ItemNumber >= 0))
                    {
                        // Byte 6 is the flag that ToHostOrder also reads; 0 means big endian, as
                        // it does there.
                        strByteOrder = (*(this.All + 6) != 0) ? "little endian" : "big endian";
                        value = strByteOrder;
                        quality = OpcQuality.GOOD;
                    }
                    else
                    {
                        value = "";
                        quality = OpcQuality.BAD_COMM_FAILURE;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_WORD_ORDER:
                    if (isValid && (pParam.m_ItemNumber >= 0))
                    {
                        strWordOrder = (*(this.All + 7) != 0) ? "little endian" : "big endian";
                        value = strWordOrder;
                        quality = OpcQuality.GOOD;
                    }
                    else
                    {
                        value = "";
                        quality = OpcQuality.BAD_COMM_FAILURE;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_RELEASE_DATE:
                    if (isValid && (pParam.m_ItemNumber >= 0))
                    {
                        // The text at byte 8 runs up to its NUL, with no bound of its own.
                        strReleaseDate = new string((sbyte*) this.All + 8, 0, (int) Module1.strlen((sbyte*) this.All + 8));
                        value = strReleaseDate;
                        quality = OpcQuality.GOOD;
                    }
                    else
                    {
                        value = "";
                        quality = OpcQuality.BAD_COMM_FAILURE;
                    }
                    break;

                default:
                    // An item type this switch does not handle is logged and gives "" with BAD.
                    CGlobals.AddErrorLogMessage($"Необрабатываемый тип данных для (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
                    value = "";
                    quality = OpcQuality.BAD;
                    break;
            }
            return new OpcValue(value, quality, DateTime.Now);
        }

        public OpcValue GetOpcValueByItem4CurrentRecord(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.CurrentRecordValues
            };
            // Reads the CurrentRecord copy, not the image, so the values only change when
            // ReadCurrentRecordClassicModbus copies a new record in after a good read.
            CSpeconDeviceCommon.CalcOpcValue pFunction = new CSpeconDeviceCommon.CalcOpcValue(this.CalcOpcValueByItem4CurrentRecord);
            return this.GetOpcValueByItem(param, pFunction);
        }

        public unsafe OpcValue CalcOpcValueByItem4CurrentRecord(CCalcOpcValueParam pParam)
        {
            bool allowConvert = true;
            if (pParam.m_pOPCValueArray != this.CurrentRecordValues)
            {
                CGlobals.ThrowFunction($"Ошибка при получении ОРС значения (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                // Without allowConvert, RecordValue swaps in an empty value of the same type with
                // BAD_COMM_FAILURE, so the item keeps its type.
                allowConvert = false;
            }
            return this.CalcAndGetOpcValueByItem4Record(pParam, this.CurrentRecord, allowConvert);
        }

        public int CopyStructsByType(Enum bigSourceName)
        {
            int num = 0;
            return num;
        }

        /// <summary>
        /// Settings-change and admin-event records give their text; the other archives hold
        /// records like the current one.
        /// </summary>
        protected virtual OpcValue CalcOpcValueByItem4Archive(THDAParams p, byte* pRecord)
        {
            // The text of archives 2 and 3 follows the record's first 6 bytes and ends at its NUL
            // or at the record's end.
            if (IsEventArchive(GetArchiveNo(p)))
                return new OpcValue(Text((sbyte*)pRecord + 6, Map.m_EventRecord[1] - 6), OpcQuality.GOOD, DateTime.Now);
            COPCValueArray[] values = this.CurrentRecordValues;
            // The uint casts make a negative index fail too: -1 becomes 4294967295.
            if ((uint)p.m_iType >= values.Length || (uint)p.m_ItemNumber >= values[p.m_iType].m_pOPCValueWithProp.Length)
                return new OpcValue(0, OpcQuality.BAD, DateTime.Now);
            // No value array is set, because archive values are not cached: each request decodes
            // the record fresh.
            CCalcOpcValueParam param = new CCalcOpcValueParam { m_iType = p.m_iType, m_ItemNumber = p.m_ItemNumber, m_pKind = p.m_pKind };
            return CalcOpcValueByItem4ArchiveRecord(param, pRecord);
        }

        /// <summary>An item's value in a data-archive record; a device with records of its own layout decodes them here.</summary>
        protected virtual OpcValue CalcOpcValueByItem4ArchiveRecord(CCalcOpcValueParam param, byte* pRecord)
        {
            // Always converts, since a record is decoded here only after the bank marked it read.
            return this.CalcAndGetOpcValueByItem4Record(param, pRecord, true);
        }

        /// <summary>
        /// The value of item m_ItemNumber of group m_iType (RECORD) in a record: the groups of
        /// TSpeconRecord, then the device's own (Map.m_Groups). A bit item counts from bit 0 of its
        /// group's (or module's) first 32-bit part; the BitArray items after the bits are the
        /// parts. Without allowConvert the value is empty (0, false, "") and BAD_COMM_FAILURE.
        /// </summary>
        public OpcValue CalcAndGetOpcValueByItem4Record(CCalcOpcValueParam pParam, void* pRec, bool allowConvert)
        {
            TSpeconRecord* pRecord = (TSpeconRecord*)pRec;
            int n = pParam.m_ItemNumber;
            // Each module has two 32-bit parts, so item 40 is in module 1 (parts from index 2), as
            // its item 40 % 38 = 2, bit 2 of that part.
            int module = 2 * (n / m_MaxInOutItemsCnt);
            // Only the default case uses this, and it is negative for any type below SOST_K.
            int group = pParam.m_iType - (int)RECORD.SOST_K;
            object value;
            switch ((RECORD)pParam.m_iType)
            {
                case RECORD.WORK_CHRONO: value = ChronoToDateTime(&pRecord->m_Chrono); break;
                case RECORD.ANALOG_VALUES: value = pRecord->m_AnalogParams[n]; break;
                // Items 0..1679 are bits across the 32-bit parts, and item 1680 onward is part n -
                // 1680.
                case RECORD.AVAR_PRED_SIT: value = BitOrPart(pRecord->m_AvarPredSit, n, 1680); break;
                // Item 0 is the 32-character status text; any other item gives the status number.
                case RECORD.SYS_SOST: value = (n == 0) ? (object)Text(pRecord->m_SysSostString, 32) : pRecord->m_SysSostNumber; break;
                case RECORD.SOST_INPUTS: value = BitOrPart(pRecord->m_SostInputs + module, n % m_MaxInOutItemsCnt, 36); break;
                case RECORD.SOST_OUTPUTS: value = BitOrPart(pRecord->m_SostOutputs + module, n % m_MaxInOutItemsCnt, 36); break;
                // Each COMMON item is a 64-byte text slot, so item n starts at byte 64 * n.
                case RECORD.COMMON: value = Text(pRecord->m_Common + 64 * n, 64); break;
                default:
                    if (group < 0 || group >= Map.m_Groups.Length)
                    {
                        CGlobals.AddErrorLogMessage($"Необрабатываемый тип данных для (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
                        return new OpcValue("", OpcQuality.BAD, DateTime.Now);
                    }
                    // The device's groups are laid out one after another past the end of
                    // TSpeconRecord, so the earlier groups' sizes are added up: with m_Groups { 4,
                    // 3 }, item 2 of the second group is 32-bit word 4 + 2 = 6.
                    for (int g = 0; g < group; g++)
                        n += Map.m_Groups[g];
                    // pRecord + 1 points just past the TSpeconRecord, where the device's own
                    // 32-bit words begin.
                    value = ((uint*)(pRecord + 1))[n];
                    break;
            }
            return RecordValue(value, allowConvert);
        }
    }
}
