/*
 * Keeps native buffers that hold the device's TAllModbusDataSlave data image and turns their bytes
 * into OPC values and archive work. FillUnitNumbers scans configuration bytes of m_pAll for two
 * databases and builds per-kind unit lists in m_pUnitNumbers, which CalcArchRangeForAll then walks
 * for each archive type. Each GetOpcValueByItem4 method packs the item address into a
 * CCalcOpcValueParam and picks a value array of m_pOPCValuesCollection and a CalcOpcValue
 * calculator. GetOpcValueByItem runs that calculator only when the cached value is missing,
 * flagged, or was computed under another connection state. Ring-index helpers step through and
 * compare archive record positions, and Dispose frees the native buffers.
 */
using System;
using System.Runtime.InteropServices;
using Globals;
using InSAT.OPC;
namespace Vkt8
{
    public partial class CVkt8Device : IDisposable
    {
        public unsafe TArchRangeStruct* m_pArchRangeStruct;
        /// <summary>
        /// Holds 232 bytes of unit lists rebuilt by FillUnitNumbers, with two slots per list, one
        /// for each database: warm-pipe indexes at 0 (32 per database) with counts at 0x40,
        /// warm-input indexes at 0x42 (32 each) with counts at 130, gas-pipe indexes at 0x84 (16
        /// each) with counts at 0xA4, and extra-parameter indexes at 0xA6 (32 each) with counts at
        /// 230.
        /// </summary>
        public unsafe TUnitNumbers* m_pUnitNumbers;
        /// <summary>
        /// Selects the database: the 0x1000-byte block of m_pAll read by GetGasPipeIndByDispNumber
        /// and the count slot in m_pUnitNumbers read by CalcArchRangeForAll. Each list has only two
        /// slots, so the indexing relies on this being 0 or 1.
        /// </summary>
        public int m_WorkDataBase;
        public CModbusManager m_ModbusManager;
        public CModbusManager.TIOParameters m_pIoParameters;
        public COPCValuesCollection m_pOPCValuesCollection;
        public CArchiveManager m_pArchiveManager;
        /// <summary>
        /// Native data image that every decoder here reads at fixed byte offsets; ClearData zeroes
        /// its first 0xcb34 bytes.
        /// </summary>
        public unsafe TAllModbusDataSlave* m_pAll;
        /// <summary>
        /// Second buffer of the same type, zeroed together with m_pAll in ClearData.
        /// </summary>
        public unsafe TAllModbusDataSlave* m_pAll4Write;
        /// <summary>
        /// Earlier copy that IsArchRangeInfoChanged compares with m_pAll.
        /// </summary>
        public unsafe TAllModbusDataSlave* m_pAllPrev;

        /// <summary>
        /// Each buffer is deleted only when non-null, and its pointer is reset to null right after,
        /// so a second call, for example a repeated Dispose, finds nothing left to free.
        /// </summary>
        private unsafe void ReleaseBuffers()
        {
            if (m_pAll != (TAllModbusDataSlave*)null)
            {

                Module1.delete((void*)m_pAll);
                m_pAll = (TAllModbusDataSlave*)null;
            }
            if (m_pAll4Write != (TAllModbusDataSlave*)null)
            {

                Module1.delete((void*)m_pAll4Write);
                m_pAll4Write = (TAllModbusDataSlave*)null;
            }
            if (m_pAllPrev != (TAllModbusDataSlave*)null)
            {

                Module1.delete((void*)m_pAllPrev);
                m_pAllPrev = (TAllModbusDataSlave*)null;
            }
            if (m_pArchRangeStruct != (TArchRangeStruct*)null)
            {

                Module1.delete((void*)m_pArchRangeStruct);
                m_pArchRangeStruct = (TArchRangeStruct*)null;
            }
            if (m_pUnitNumbers != (TUnitNumbers*)null)
            {

                Module1.delete((void*)m_pUnitNumbers);
                m_pUnitNumbers = (TUnitNumbers*)null;
            }
        }

        /// <summary>
        /// Resets the data buffers and the cached OPC values. The archive is kept unless
        /// ClearArchive is nonzero, so a caller can drop live data and still keep stored records.
        /// </summary>
        public unsafe void ClearData(int ClearArchive)
        {
            Module1.memset((void*)m_pAll, 0, 0xcb34);
            Module1.memset((void*)m_pAll4Write, 0, 0xcb34);
            Module1.memset((void*)m_pAllPrev, 0, 4);
            m_pOPCValuesCollection.Clear();
            if (ClearArchive != 0)
            {
                m_pArchiveManager.Clear();
            }
        }

        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int allowed = 0;
            BIG_SOURCE_NAME sourceName = bigSourceName;
            if (sourceName != BIG_SOURCE_NAME.DEVICE_INFO)
            {

            }
            else
            {
                allowed = 0;
            }
            // A result of 0 means the write is refused; the refusal is logged against the service
            // before the 0 is returned.
            if (allowed == 0)
            {
                CGlobals.AddLogMessage("Запрос на запись отклонен. Запись в устройство не производилась!", m_pIoParameters.m_pService);
            }
            return allowed;
        }

        public int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
        {
            int result;
            int count = 0;
            BIG_SOURCE_NAME sourceName = bigSourceName;
            result = count;
            return result;
        }

        /// <summary>
        /// Fills three report days into pOtchDays, one in each ten-day block, from the last digit
        /// of DateEndmon; pOtchDays must point to three writable bytes.
        /// </summary>
        public unsafe void CalcMasOtchDay(byte DateEndmon, byte* pOtchDays)
        {
            byte day = 0;
            day = (byte)(DateEndmon % 10);
            // A last digit of 0 becomes 10, and 31 is forced to 10 as well. For example, 25 gives
            // 5, 15, 25, while 20 or 0 gives 10, 20, 30.
            if (day == 0 || DateEndmon == 0x1f)
            {
                day = 10;
            }
            *pOtchDays = day;
            *((sbyte*)(pOtchDays + 1)) = (sbyte)(day + 10);
            *((sbyte*)(pOtchDays + 2)) = (sbyte)(day + 20);
            // For 31 the third day becomes 31 in place of 30, giving 10, 20, 31.
            if (DateEndmon == 0x1f)
            {
                *((sbyte*)(pOtchDays + 2)) = 0x1f;
            }
        }

        /// <summary>
        /// Rebuilds the unit lists from m_pAll, then calls CalcArchRange for every listed unit of
        /// the working database only, once for each archive type from 1 to 5.
        /// </summary>
        public unsafe void CalcArchRangeForAll()
        {
            int idx = 0;
            int archType = 0;
            // The pointer is taken before FillUnitNumbers runs, which is fine because
            // FillUnitNumbers fills the same buffer in place and does not replace it.
            byte* unitNumbers = (byte*)m_pUnitNumbers;
            FillUnitNumbers();
            for (archType = 1; archType < 6; archType++)
            {
                for (idx = 0; idx < unitNumbers[130 + m_WorkDataBase]; idx++)
                {
                    CalcArchRange(UNIT_TYPE.UNIT_WARM_INPUT, unitNumbers[(0x42 + (m_WorkDataBase * 0x20)) + idx], (ARCHIVE_TYPE)archType);
                }
                for (idx = 0; idx < unitNumbers[0x40 + m_WorkDataBase]; idx++)
                {
                    CalcArchRange(UNIT_TYPE.UNIT_WARM_PIPE, unitNumbers[(0 + (m_WorkDataBase * 0x20)) + idx], (ARCHIVE_TYPE)archType);
                }
                for (idx = 0; idx < unitNumbers[0xa4 + m_WorkDataBase]; idx++)
                {
                    CalcArchRange(UNIT_TYPE.UNIT_GAS_PIPE, unitNumbers[(0x84 + (m_WorkDataBase * 0x10)) + idx], (ARCHIVE_TYPE)archType);
                }
                for (idx = 0; idx < unitNumbers[230 + m_WorkDataBase]; idx++)
                {
                    // Extra parameters go through CalcArchRange twice with the same index, once as
                    // a warm unit and once as a gas unit.
                    CalcArchRange(UNIT_TYPE.UNIT_EXT_PARAM_WARM, unitNumbers[(0xa6 + (m_WorkDataBase * 0x20)) + idx], (ARCHIVE_TYPE)archType);
                    CalcArchRange(UNIT_TYPE.UNIT_EXT_PARAM_GAS, unitNumbers[(0xa6 + (m_WorkDataBase * 0x20)) + idx], (ARCHIVE_TYPE)archType);
                }
            }
        }

        /// <summary>
        /// Clears m_pUnitNumbers, then for both databases scans the 32 entries of the block at
        /// 0x2a9c plus 0x1000 per database. Each qualifying index is appended to its list and the
        /// list's count is raised, so every list keeps ascending index order.
        /// </summary>
        public unsafe void FillUnitNumbers()
        {
            int idx = 0;
            byte* all = (byte*)m_pAll;
            byte* unitNumbers = (byte*)m_pUnitNumbers;
            Module1.memset((void*)m_pUnitNumbers, 0, 0xe8);
            for (int i = 0; i < 2; i++)
            {
                for (idx = 0; idx < 0x20; idx++)
                {
                    // Warm-pipe test: the byte at +0x140 is nonzero and the top two bits of the
                    // byte at +0x160 are 0. For example, 0x3F passes because its top bits give 0,
                    // while 0x40 gives 1 and is left to the gas-pipe loop.
                    if ((all[0x2a9c + (0x1000 * i) + 0x140 + idx] != 0) && (((all[0x2a9c + (0x1000 * i) + 0x160 + idx] & 0xc0) >> 6) == 0))
                    {
                        // The count doubles as the write position, so the n-th match lands in slot
                        // n of this database's 32-byte list.
                        unitNumbers[(i * 0x20) + unitNumbers[0x40 + i]] = (byte)idx;
                        unitNumbers[0x40 + i] = (byte)(unitNumbers[0x40 + i] + 1);
                    }
                }
                // Warm inputs need only a nonzero byte at offset idx of the block.
                for (idx = 0; idx < 0x20; idx++)
                {
                    if (all[0x2a9c + (0x1000 * i) + idx] != 0)
                    {
                        unitNumbers[(i * 0x20) + (0x42 + unitNumbers[130 + i])] = (byte)idx;
                        unitNumbers[130 + i] = (byte)(unitNumbers[130 + i] + 1);
                    }
                }
                // Gas pipes are checked only at even indexes, so each database has at most 16,
                // which matches the 16-byte list stride.
                for (idx = 0; idx < 0x20; idx += 2)
                {
                    if ((all[0x2a9c + (0x1000 * i) + 0x140 + idx] != 0) && (((all[0x2a9c + (0x1000 * i) + 0x160 + idx] & 0xc0) >> 6) == 1))
                    {
                        unitNumbers[(i * 0x10) + (0x84 + unitNumbers[0xa4 + i])] = (byte)idx;
                        unitNumbers[0xa4 + i] = (byte)(unitNumbers[0xa4 + i] + 1);
                    }
                }
                for (idx = 0; idx < 0x20; idx++)
                {
                    // The low seven bits of the byte at +0x200 classify the entry. Values 0 to 4
                    // put it on the extra-parameter list, and 5 to 127 leave it off; the top bit
                    // is ignored, so 0x83 counts as 3.
                    int paramType = all[0x2a9c + (0x1000 * i) + 0x200 + idx] & 0x7f;
                    switch (paramType)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            {
                                unitNumbers[(i * 0x20) + (0xa6 + unitNumbers[230 + i])] = (byte)idx;
                                unitNumbers[230 + i] = (byte)(unitNumbers[230 + i] + 1);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the working database for the first gas pipe, judged by the same test as
        /// FillUnitNumbers, whose byte at +0x1e0 minus one equals DispNum, and returns its index or
        /// -1. For example, a stored 3 matches DispNum 2, and a stored 0 could only match -1.
        /// </summary>
        public unsafe int GetGasPipeIndByDispNumber(int DispNum)
        {
            int idx;
            int result = -1;
            byte* all = (byte*)m_pAll;
            for (idx = 0; idx < 0x20; idx += 2)
            {
                if ((all[0x2a9c + m_WorkDataBase * 0x1000 + 0x140 + idx] != 0) && (((all[0x2a9c + m_WorkDataBase * 0x1000 + 0x160 + idx] & 0xc0) >> 6) == 1) && (all[0x2a9c + m_WorkDataBase * 0x1000 + 0x1e0 + idx] - 1 == DispNum))
                {
                    result = idx;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the warm or gas extra-parameter value array together with its matching calculator,
        /// then hands both to GetOpcValueByItem, which decides whether the calculator actually
        /// runs.
        /// </summary>
        public OpcValue GetOpcValueByItem4ExtPar(int iType, int ItemNumber, string pKind, [MarshalAs(UnmanagedType.U1)]bool IsWarm)
        {
            CCalcOpcValueParam param = null;
            CalcOpcValue function = null;
            param = new CCalcOpcValueParam();
            param.m_iType = iType;
            param.m_ItemNumber = ItemNumber;
            param.m_pKind = pKind;
            function = null;
            if (IsWarm)
            {
                param.m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecordExtParW;
                function = new CalcOpcValue(CalcOpcValueByItem4ExtParW);
            }
            else
            {
                param.m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecordExtParG;
                function = new CalcOpcValue(CalcOpcValueByItem4ExtParG);
            }
            return GetOpcValueByItem(param, function);
        }

        public unsafe OpcValue CalcOpcValueByItem4ExtParW(CCalcOpcValueParam pParam)
        {
            int isMaster = 1;
            // The value is computed as not master when the item is flagged unknown or the device
            // is disconnected; the other calculators below apply the same test.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isMaster = 0;
            }
            // The warm variant passes the current warm record and null in place of the gas record;
            // the gas variant below does the reverse.
            return CalcOpcValueByItem4ExtPar(pParam, m_pArchiveManager.m_pCurrentRecordW, null, isMaster, 0, true);
        }

        public unsafe OpcValue CalcOpcValueByItem4ExtParG(CCalcOpcValueParam pParam)
        {
            int isMaster = 1;
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isMaster = 0;
            }
            return CalcOpcValueByItem4ExtPar(pParam, null, m_pArchiveManager.m_pCurrentRecordG, isMaster, 0, false);
        }

        /// <summary>
        /// Follows the same pattern for gas pipes; the calculator it selects reads the current gas
        /// record.
        /// </summary>
        public OpcValue GetOpcValueByItem4PipeG(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = null;
            CalcOpcValue function = null;
            param = new CCalcOpcValueParam();
            param.m_iType = iType;
            param.m_ItemNumber = ItemNumber;
            param.m_pKind = pKind;
            param.m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecordPipeG;
            function = new CalcOpcValue(CalcOpcValueByItem4CurrentPipeG);
            return GetOpcValueByItem(param, function);
        }

        public unsafe OpcValue CalcOpcValueByItem4CurrentPipeG(CCalcOpcValueParam pParam)
        {
            int isMaster = 1;
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isMaster = 0;
            }
            return CalcOpcValueByItem4PipeG(pParam, m_pArchiveManager.m_pCurrentRecordG, isMaster, 0);
        }

        public OpcValue GetOpcValueByItem4WarmInput(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = null;
            CalcOpcValue function = null;
            param = new CCalcOpcValueParam();
            param.m_iType = iType;
            param.m_ItemNumber = ItemNumber;
            param.m_pKind = pKind;
            param.m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecordWarmInput;
            function = new CalcOpcValue(CalcOpcValueByItem4CurrentWarmInput);
            return GetOpcValueByItem(param, function);
        }

        public unsafe OpcValue CalcOpcValueByItem4CurrentWarmInput(CCalcOpcValueParam pParam)
        {
            // Catches a parameter built for another value array. On a mismatch the error goes
            // through ThrowFunction and null is returned; a null result leaves the cache empty, so
            // the next read tries again.
            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pCurrentRecordWarmInput)
            {
                CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                return null;
            }
            int isMaster = 1;
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isMaster = 0;
            }
            // Warm inputs are calculated from the current warm record.
            return CalcOpcValueByItem4WarmInput(pParam, m_pArchiveManager.m_pCurrentRecordW, isMaster, 0);
        }

        public OpcValue GetOpcValueByItem4PipeW(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = null;
            CalcOpcValue function = null;
            param = new CCalcOpcValueParam();
            param.m_iType = iType;
            param.m_ItemNumber = ItemNumber;
            param.m_pKind = pKind;
            param.m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecordPipeW;
            function = new CalcOpcValue(CalcOpcValueByItem4CurrentPipeW);
            return GetOpcValueByItem(param, function);
        }

        public unsafe OpcValue CalcOpcValueByItem4CurrentPipeW(CCalcOpcValueParam pParam)
        {
            // Uses the same array check for warm pipes, which are also calculated from the current
            // warm record.
            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pCurrentRecordPipeW)
            {
                CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                return null;
            }
            int isMaster = 1;
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isMaster = 0;
            }
            return CalcOpcValueByItem4PipeW(pParam, m_pArchiveManager.m_pCurrentRecordW, isMaster, 0);
        }

        public OpcValue GetOpcValueByItem4Common(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = null;
            CalcOpcValue function = null;
            param = new CCalcOpcValueParam();
            param.m_iType = iType;
            param.m_ItemNumber = ItemNumber;
            param.m_pKind = pKind;
            param.m_pOPCValueArray = m_pOPCValuesCollection.m_pCommon;
            function = new CalcOpcValue(CalcOpcValueByItem4Common);
            return GetOpcValueByItem(param, function);
        }

        /// <summary>
        /// Handles only CURRENT_DATE_TIME; any other type is logged and yields an empty string with
        /// Null quality.
        /// </summary>
        public unsafe OpcValue CalcOpcValueByItem4Common(CCalcOpcValueParam pParam)
        {
            object value = null;
            OpcQuality quality = OpcQuality.Timeout;
            int isValid = 1;
            COMMON commonType = (COMMON)pParam.m_iType;
            value = 0;
            quality = OpcQuality.Timeout;
            isValid = 1;
            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pCommon)
            {
                CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                // Invalid when the item is flagged unknown or the link is down; the value then
                // falls back to the Timeout branch.
                isValid = 0;
            }
            COMMON selectedType = commonType;
            if (selectedType != COMMON.CURRENT_DATE_TIME)
            {
                CGlobals.AddErrorLogMessage(string.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                value = "";
                quality = OpcQuality.Null;
            }
            else
            {
                if ((isValid != 0) && (pParam.m_ItemNumber >= 0))
                {
                    // The device clock is read as a TChrono at offset 0x2554 of m_pAll and
                    // converted by GetDateTimeOpcValue.
                    value = GetDateTimeOpcValue(*(TChrono*)((byte*)m_pAll + 0x2554));
                    quality = OpcQuality.Good;
                }
                else
                {
                    // An invalid read yields a DateTime of zero ticks, DateTime.MinValue, with
                    // Timeout quality.
                    value = new DateTime(0L);
                    quality = OpcQuality.Timeout;
                }
            }
            // The OPC timestamp is the local time of the read, not the device clock.
            DateTime now = DateTime.Now;
            return new OpcValue(value, quality, now);
        }

        public OpcValue GetOpcValueByItem4DeviceInfo(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = null;
            CalcOpcValue function = null;
            param = new CCalcOpcValueParam();
            param.m_iType = iType;
            param.m_ItemNumber = ItemNumber;
            param.m_pKind = pKind;
            param.m_pOPCValueArray = m_pOPCValuesCollection.m_pDeviceInfo;
            function = new CalcOpcValue(CalcOpcValueByItem4DeviceInfo);
            return GetOpcValueByItem(param, function);
        }

        /// <summary>
        /// Decodes device identity fields from the start of m_pAll, choosing the field by m_iType.
        /// Each field gives Good quality when valid, an empty string with Timeout when invalid, and
        /// Null quality for an unknown type.
        /// </summary>
        public unsafe OpcValue CalcOpcValueByItem4DeviceInfo(CCalcOpcValueParam pParam)
        {
            string order;
            object value = null;
            OpcQuality quality = OpcQuality.Timeout;
            int isValid = 1;
            string text = null;
            string softwareVersion = null;
            string hardwareVersion = null;
            string byteOrder = null;
            string wordOrder = null;
            DEVICE_INFO_TYPE infoType = (DEVICE_INFO_TYPE)pParam.m_iType;
            value = 0;
            quality = OpcQuality.Timeout;
            isValid = 1;
            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pDeviceInfo)
            {
                CGlobals.ThrowFunction(string.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isValid = 0;
            }
            DEVICE_INFO_TYPE selectedType = infoType;
            switch (selectedType)
            {
                case DEVICE_INFO_TYPE.STR_DEVICE_TYPE:
                    if ((isValid != 0) && (pParam.m_ItemNumber >= 0))
                    {
                        // The type name is a null-terminated string at offset 0x18, which
                        // GetStrDeviceName refines using the 16-bit code at offset 0.
                        text = new string((sbyte*)((byte*)m_pAll + 0x18));
                        text = m_ModbusManager.GetStrDeviceName(*(ushort*)m_pAll, text);
                        value = text;
                        quality = OpcQuality.Good;
                        break;
                    }
                    value = "";
                    quality = OpcQuality.Timeout;
                    break;

                case DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION:
                    if ((isValid != 0) && (pParam.m_ItemNumber >= 0))
                    {
                        // The version word at offset 2 is shown as high byte, a dot, then low
                        // byte. For example, 0x0203 gives 2.3 and 0x0A00 gives 10.0.
                        softwareVersion = string.Format("{0}.{1}", (*(ushort*)((byte*)m_pAll + 2) >> 8) & 0xff, *(ushort*)((byte*)m_pAll + 2) & 0xff);
                        value = softwareVersion;
                        quality = OpcQuality.Good;
                        break;
                    }
                    value = "";
                    quality = OpcQuality.Timeout;
                    break;

                case DEVICE_INFO_TYPE.STR_HARDWARE_VERSION:
                    if ((isValid != 0) && (pParam.m_ItemNumber >= 0))
                    {
                        // The hardware version is shown in the same form from the word at offset
                        // 4.
                        hardwareVersion = string.Format("{0}.{1}", (*(ushort*)((byte*)m_pAll + 4) >> 8) & 0xff, *(ushort*)((byte*)m_pAll + 4) & 0xff);
                        value = hardwareVersion;
                        quality = OpcQuality.Good;
                        break;
                    }
                    value = "";
                    quality = OpcQuality.Timeout;
                    break;

                case DEVICE_INFO_TYPE.STR_BYTE_ORDER:
                    if ((isValid != 0) && (pParam.m_ItemNumber >= 0))
                    {
                        // A zero in flag byte 6 means big endian; any other value means little
                        // endian.
                        if (*((byte*)m_pAll + 6) == 0)
                        {
                            order = "big endian";
                        }
                        else
                        {
                            order = "little endian";
                        }
                        byteOrder = order;
                        value = byteOrder;
                        quality = OpcQuality.Good;
                        break;
                    }
                    value = "";
                    quality = OpcQuality.Timeout;
                    break;

                case DEVICE_INFO_TYPE.STR_WORD_ORDER:
                    if ((isValid != 0) && (pParam.m_ItemNumber >= 0))
                    {
                        // Byte 7 follows the same rule for word order.
                        if (*((byte*)m_pAll + 7) == 0)
                        {
                            order = "big endian";
                        }
                        else
                        {
                            order = "little endian";
                        }
                        wordOrder = order;
                        value = wordOrder;
                        quality = OpcQuality.Good;
                        break;
                    }
                    value = "";
                    quality = OpcQuality.Timeout;
                    break;

                case DEVICE_INFO_TYPE.STR_RELEASE_DATE:
                    if ((isValid != 0) && (pParam.m_ItemNumber >= 0))
                    {
                        // The release text is a null-terminated string at offset 8, passed on
                        // without parsing.
                        text = new string((sbyte*)((byte*)m_pAll + 8));
                        value = text;
                        quality = OpcQuality.Good;
                        break;
                    }
                    value = "";
                    quality = OpcQuality.Timeout;
                    break;

                default:
                    CGlobals.AddErrorLogMessage(string.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                    value = "";
                    quality = OpcQuality.Null;
                    break;
            }
            DateTime now = DateTime.Now;
            return new OpcValue(value, quality, now);
        }

        /// <summary>
        /// Returns the cached value of the item and recomputes it only when there is none yet, when
        /// it is flagged for update, or when the link state differs from the one it was computed
        /// under.
        /// </summary>
        public OpcValue GetOpcValueByItem(CCalcOpcValueParam pParam, CalcOpcValue pFunction)
        {
            // Out-of-range addresses return 0 with Null quality and touch neither the cache nor
            // the calculator.
            if (pParam.m_iType >= pParam.m_pOPCValueArray.Length)
            {
                DateTime timestamp = DateTime.Now;
                return new OpcValue(0, OpcQuality.Null, timestamp);
            }
            if (pParam.m_ItemNumber >= pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp.Length)
            {
                DateTime now = DateTime.Now;
                return new OpcValue(0, OpcQuality.Null, now);
            }
            // A change in connection state since the last computation forces a recompute, so
            // values built under the old link state are replaced.
            if (m_pIoParameters.m_IsConnected.m_Value != pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected)
            {
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 1;
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue == null) || (pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate != 0))
            {
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue = pFunction(pParam);
            }
            // The flag is cleared and the link state recorded even when the calculator was
            // skipped.
            pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 0;
            pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected = m_pIoParameters.m_IsConnected.m_Value;
            return pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue;
        }

        /// <summary>
        /// Steps forward on the ring from min to max, and any index at or above max wraps to min.
        /// With min 0 and max 99, 98 gives 99 and 99 gives 0.
        /// </summary>
        public int GetNextIdx(int Idx, int min, int max)
        {
            if (Idx >= max)
            {
                Idx = min;
            }
            else
            {
                Idx++;
            }
            return Idx;
        }

        /// <summary>
        /// Steps backward on the same ring, and any index at or below min wraps to max. With min 0
        /// and max 99, 50 gives 49 and 0 gives 99.
        /// </summary>
        public int GetPrevIdx(int Idx, int min, int max)
        {
            if (Idx <= min)
            {
                Idx = max;
            }
            else
            {
                Idx--;
            }
            return Idx;
        }

        /// <summary>
        /// With IsLoop 0 this is a plain subtraction. Otherwise each index is measured as its
        /// distance past IndexToWrite on a ring. For example, with MaxRecCnt 100 and IndexToWrite
        /// 10, Minuend 15 gives 5, Subtrahend 5 gives 100+5-10+1 = 96, and the result is -91.
        /// </summary>
        public int GetIdxDifference(int Minuend, int Subtrahend, int MaxRecCnt, int IndexToWrite, int IsLoop)
        {
            int distance;
            int difference = 0;
            int startIdx = 0;
            int minuendDistance = 0;
            int subtrahendDistance = 0;
            if (IsLoop == 0)
            {
                difference = Minuend - Subtrahend;
                return difference;
            }
            // Past the early return IsLoop is nonzero, so startIdx is always IndexToWrite here.
            startIdx = (IsLoop != 0) ? IndexToWrite : 0;
            if (Minuend > startIdx)
            {
                distance = Minuend - startIdx;
            }
            else
            {
                // For indexes from 0 to MaxRecCnt, distances run from 1 up to MaxRecCnt+1, so the
                // entry at IndexToWrite itself counts as the farthest. With MaxRecCnt 100 and
                // IndexToWrite 10, index 10 gives 101 and index 0 gives 91.
                distance = (MaxRecCnt + Minuend) - startIdx + 1;
            }
            minuendDistance = distance;
            if (Subtrahend > startIdx)
            {
                distance = Subtrahend - startIdx;
            }
            else
            {
                distance = (MaxRecCnt + Subtrahend) - startIdx + 1;
            }
            subtrahendDistance = distance;
            difference = minuendDistance - subtrahendDistance;
            return difference;
        }

        /// <summary>
        /// Returns 1 as soon as one of the three 4-byte fields at 0x6fc4, 0x72e4 and 0x70c4 differs
        /// between m_pAll and m_pAllPrev, and 0 otherwise; the order of the checks does not change
        /// the result.
        /// </summary>
        public unsafe int IsArchRangeInfoChanged()
        {
            if (Module1.memcmp((void*)((byte*)m_pAll + 0x6fc4), (void*)((byte*)m_pAllPrev + 0x6fc4), 4) != 0)
            {
                return 1;
            }
            if (Module1.memcmp((void*)((byte*)m_pAll + 0x72e4), (void*)((byte*)m_pAllPrev + 0x72e4), 4) != 0)
            {
                return 1;
            }
            if (Module1.memcmp((void*)((byte*)m_pAll + 0x70c4), (void*)((byte*)m_pAllPrev + 0x70c4), 4) != 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The native buffers are freed only on the disposing path.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseBuffers();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed because the buffers have already been released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Signature shared by every calculator; GetOpcValueByItem passes each one the parameter
        /// object its getter built.
        /// </summary>
        public delegate OpcValue CalcOpcValue(CCalcOpcValueParam pParam);
    }
}
