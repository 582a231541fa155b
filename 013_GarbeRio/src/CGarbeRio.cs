#pragma warning disable 1591

namespace GarbeRio
{
    using Globals;
    using InSAT.OPC;
    using InSAT.MasterOpc.Common;
    using System.Runtime.InteropServices;
    using System;
    using SpeconDevice;
    using PeripheryModule;

    public partial class CGarbeRio : CSpeconDeviceCommon
    {
        public static int m_MaxInOutItemsCnt = 0x26;
        public unsafe TAllModbusDataSlave_SK264* m_pAll;
        public unsafe TAllModbusDataSlave_SK264* m_pAll4Write;
        public COPCValuesCollection m_pOPCValuesCollection;
        public CArchiveManager m_pArchiveManager;
        public unsafe TArchAllInfoModbus_SK264* m_pPrevArchInfo;

        /// <summary>
        /// Order matters here. ClearData(1) at the end uses the value collection, both register
        /// buffers and the archive manager, so all of them must exist before it runs.
        /// </summary>
        public unsafe CGarbeRio(CModbusManager.TIOParameters pIo) : base(pIo)
        {
            bool disposing = false;
            try
            {
                this.m_pOPCValuesCollection = new COPCValuesCollection();
                // 0x54bc = 21692 bytes. ClearData zeroes the same size, so both places must change
                // together.
                this.m_pAll = (TAllModbusDataSlave_SK264*)Module1.@new((uint)0x54bc);
                this.m_pAll4Write = (TAllModbusDataSlave_SK264*)Module1.@new((uint)0x54bc);
                this.m_pPrevArchInfo = (TArchAllInfoModbus_SK264*)Module1.@new((uint)0xac);
                this.m_pArchiveManager = new CArchiveManager();
                this.ClearData(1);
                // Set only after every step succeeds, so the finally block runs base cleanup only
                // when construction throws.
                disposing = true;
            }
            finally
            {
                if (!disposing)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Each pointer is nulled after release, so a second Dispose does not free it again.
        /// </summary>
        private unsafe void ReleaseBuffers()
        {
            if (this.m_pAll != null)
            {
                Module1.delete(this.m_pAll);
                this.m_pAll = null;
            }
            if (this.m_pAll4Write != null)
            {
                Module1.delete(this.m_pAll4Write);
                this.m_pAll4Write = null;
            }
            if (this.m_pPrevArchInfo != null)
            {
                Module1.delete(this.m_pPrevArchInfo);
                this.m_pPrevArchInfo = null;
            }
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool IsDisposing)
        {
            if (IsDisposing)
            {
                try
                {
                    this.ReleaseBuffers();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Afterwards the device-info items read as zeros: versions "0.0", orders "big endian",
        /// strings empty. Archives are cleared only when ClearArchive is nonzero.
        /// </summary>
        public unsafe void ClearData(int ClearArchive)
        {
            this.m_IsCrcExtDevListGood = 0;
            this.m_IsCrcPhysMeansGood = 0;
            Module1.memset(this.m_pAll, 0, (uint)0x54bc);
            Module1.memset(this.m_pAll4Write, 0, (uint)0x54bc);
            this.m_pOPCValuesCollection.Clear();
            if (ClearArchive != 0)
            {
                this.m_pArchiveManager.Clear();
            }
        }

        /// <summary>
        /// Every write is rejected. num stays 0, so the message is always logged and 0 is returned
        /// without touching the device.
        /// </summary>
        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int num = 0;
            if (num == 0)
            {
                CGlobals.AddLogMessage("Запрос на запись отклонен. Запись в устройство не производилась!", this.m_pIoParameters.m_pService);
            }
            return num;
        }

        /// <summary>
        /// Returns the cached value for the item. It is recomputed through pFunction when none
        /// exists yet, when m_IsMustUpdate is set, or when the connection state changed since the
        /// last read. A type or item number past the array ends gives value 0 with BAD quality, and
        /// nothing is cached.
        /// </summary>
        public OpcValue GetOpcValueByItem(CCalcOpcValueParam pParam, CSpeconDeviceCommon.CalcOpcValue pFunction)
        {
            OpcValue result;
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
                // A change in connection state forces a recompute, so the quality follows the
                // link.
                if (this.m_pIoParameters.m_IsConnected.m_Value != pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected)
                {
                    pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 1;
                }
                if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue == null) || (pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate != 0))
                {
                    pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue = pFunction(pParam);
                }
                // Cleared after each read, and the current state is stored, so the next read
                // recomputes only on a new change or flag.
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
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDeviceInfo
            };
            CSpeconDeviceCommon.CalcOpcValue pFunction = new CSpeconDeviceCommon.CalcOpcValue(this.CalcOpcValueByItem4DeviceInfo);
            return this.GetOpcValueByItem(param, pFunction);
        }

        /// <summary>
        /// Decodes the device identity from the start of m_pAll. Unknown items or a lost connection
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
            // This calculator serves only the device-info array; any other array is reported
            // through ThrowFunction.
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDeviceInfo)
            {
                CGlobals.ThrowFunction($"Ошибка при получении ОРС значения (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                isValid = false;
            }
            switch (((DEVICE_INFO_TYPE) pParam.m_iType))
            {
                case DEVICE_INFO_TYPE.STR_DEVICE_TYPE:
                    if (isValid && (pParam.m_ItemNumber >= 0))
                    {
                        // The name is a NUL-terminated string at byte 24. The ushort at byte 0 is
                        // passed with it to GetStrDeviceName.
                        strDeviceType = new string((sbyte*) this.m_pAll + 24, 0, (int) Module1.strlen((sbyte*) this.m_pAll + 24));
                        strDeviceType = this.m_ModbusManager.GetStrDeviceName(*((ushort*) this.m_pAll), strDeviceType);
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
                        // The high byte is major and the low byte minor, so 0x0203 gives "2.3".
                        strSoftwareVersion = $"{(*((ushort*) ((byte*) this.m_pAll + 2)) >> 8) & 0xff}.{*((ushort*) ((byte*) this.m_pAll + 2)) & 0xff}";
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
                        strHardwareVersion = $"{(*((ushort*) ((byte*) this.m_pAll + 4)) >> 8) & 0xff}.{*((ushort*) ((byte*) this.m_pAll + 4)) & 0xff}";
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
                        // Byte 6 nonzero means little endian and zero means big endian. Byte 7
                        // follows the same rule for word order.
                        strByteOrder = (*((byte*) this.m_pAll + 6) != 0) ? "little endian" : "big endian";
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
                        strWordOrder = (*((byte*) this.m_pAll + 7) != 0) ? "little endian" : "big endian";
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
                        // The date is a NUL-terminated string at byte 8.
                        strReleaseDate = new string((sbyte*) this.m_pAll + 8, 0, (int) Module1.strlen((sbyte*) this.m_pAll + 8));
                        value = strReleaseDate;
                        quality = OpcQuality.GOOD;
                    }
                    else
                    {
                        value = "";
                        quality = OpcQuality.BAD_COMM_FAILURE;
                    }
                    break;

                // An unhandled type is logged and gets plain BAD rather than BAD_COMM_FAILURE.
                default:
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
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pCurrentRecord
            };
            CSpeconDeviceCommon.CalcOpcValue pFunction = new CSpeconDeviceCommon.CalcOpcValue(this.CalcOpcValueByItem4CurrentRecord);
            return this.GetOpcValueByItem(param, pFunction);
        }

        public OpcValue CalcOpcValueByItem4CurrentRecord(CCalcOpcValueParam pParam)
        {
            return this.CalcOpcValueByItem4Record(pParam, BIG_SOURCE_NAME.CURRENT_RECORD);
        }

        /// <summary>
        /// Only CURRENT_RECORD is handled. Any other source falls through to ThrowFunction and then
        /// returns null.
        /// </summary>
        public unsafe OpcValue CalcOpcValueByItem4Record(CCalcOpcValueParam pParam, BIG_SOURCE_NAME rec_type)
        {
            TModbusDataRecord_SK264* pRecord;
            COPCValueArray[] valueArray = null;
            switch (rec_type)
            {
                case BIG_SOURCE_NAME.CURRENT_RECORD:
                {
                    valueArray = this.m_pOPCValuesCollection.m_pCurrentRecord;
                    pRecord = this.m_pArchiveManager.m_pCurrentRecord;
                    bool allowConvert = true;
                    if (pParam.m_pOPCValueArray != valueArray)
                    {
                        CGlobals.ThrowFunction($"Ошибка при получении ОРС значения (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
                    }
                    // Unknown items or a lost connection pass allowConvert false on to
                    // CalcAndGetOpcValueByItem4Record.
                    if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
                    {
                        allowConvert = false;
                    }
                    return this.CalcAndGetOpcValueByItem4Record(pParam, pRecord, allowConvert);
                }
            }
            CGlobals.ThrowFunction($"Ошибка при получении ОРС значения в CalcOpcValueByItem4Record (элемент {pParam.m_pKind})", this.m_pIoParameters.m_pService);
            return null;
        }

        /// <summary>
        /// Always returns 0 and copies nothing.
        /// </summary>
        public int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
        {
            int num = 0;
            return num;
        }
    }
}

#pragma warning restore 1591
