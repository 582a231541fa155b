/*
 * Acts as a device object for one Modbus-connected unit, exposing its data as OPC values and
 * accepting OPC writes. The constructor allocates three fixed-size buffers through Module1.@new,
 * creates the command and parameter holder objects, then calls ClearData to zero the buffers and
 * flag every editable item for refresh. Writes go through PrepareAndControlWriteItem. It checks
 * each value, stores it in the matching holder object and marks that source's cached OPC values as
 * needing recomputation. Reads go through the GetOpcValueByItem4... wrappers, which pass a
 * source-specific calculator delegate to GetOpcValueByItem. That method keeps one cached value per
 * item and only calls the calculator when the cache is empty, flagged, or the connection state has
 * changed. Dispose frees the buffers through MyDispose before the base class is disposed.
 */
using System;

using System.Runtime.InteropServices;
using SpeconDevice;
using ObtaTro;
using CCalcOpcValueParam = PeripheryModule.CCalcOpcValueParam;
using COPCValueArray = PeripheryModule.COPCValueArray;
using InSAT.OPC;
using Globals;
using CGeneration8Common;


namespace Jalvivia
{
    public partial class CJalvivia:CSpeconDeviceCommon
    {
        /// <summary>
        /// The new modifier hides a base-class static field with the same name, so code that reads
        /// the field through the base type gets the base value rather than 38.
        /// </summary>
        new public static int m_MaxInOutItemsCnt = 38;

        /// <summary>
        /// Holds the password and command written through the PUSK_STOP_MANAGE source;
        /// CalcOpcValueByItem4PuskOstanovManage reads them back.
        /// </summary>
        public CPuskOstanovManage m_pPuskOstanovManage = null;
        /// <summary>
        /// Holds the values written through the ABSTRACT_PARAMS source and read back by
        /// CalcOpcValueByItem4AbstractParams.
        /// </summary>
        public CAbstractParams m_pAbstractParams = null;
        /// <summary>
        /// The buffer is sized to TAllModbusDataSlave_SK601 by the constructor, zeroed by ClearData
        /// and released by MyDispose; CalcOpcValueByItem4DeviceInfo reads its infoDevice part.
        /// </summary>
        public unsafe TAllModbusDataSlave_SK601* m_pAll = null;
        /// <summary>
        /// A second buffer of the same struct type, with the same lifecycle as m_pAll: allocated in
        /// the constructor, zeroed in ClearData, released in MyDispose.
        /// </summary>
        public unsafe TAllModbusDataSlave_SK601* m_pAll4Write = null;
        /// <summary>
        /// Holds one array of cached OPC values per source. GetOpcValueByItem fills these arrays,
        /// and ClearData and PrepareAndControlWriteItem set their refresh flags.
        /// </summary>
        public COPCValuesCollection m_pOPCValuesCollection = null;
        /// <summary>
        /// Supplies the current record pointer used by CalcOpcValueByItem4Record; ClearData clears
        /// it only when asked to.
        /// </summary>
        public CArchiveManager m_pArchiveManager = null;

        /// <summary>
        /// Allocated in the constructor and released in MyDispose, just like the two Modbus
        /// buffers.
        /// </summary>
        public unsafe TArchAllInfoModbus_SK601* m_pPrevArchInfo = null;

        unsafe public CJalvivia(CModbusManager.TIOParameters pIo)
            : base(pIo)
        {
            bool isConstructed = false;
            try
            {

                // Writes to the MANUAL_MANAGE source are stored in this object, and
                // CalcOpcValueByItem4ManualManage reads from it.
                m_pManualManage = new Syroto.CManualManage();
                m_pPuskOstanovManage = new CPuskOstanovManage();
                m_pAbstractParams = new CAbstractParams();
                m_pOPCValuesCollection = new COPCValuesCollection();
                // Makes m_pManualManageValues refer to the same array the collection owns, so flag
                // changes made through either name affect the same items.
                m_pManualManageValues = m_pOPCValuesCollection.m_pManualManage;

                // Each buffer is sized with Marshal.SizeOf of its struct; ClearData uses the same
                // size expression, so both sites must change together if the struct type changes.
                m_pAll = (TAllModbusDataSlave_SK601*)Module1.@new((UInt32)Marshal.SizeOf(typeof(TAllModbusDataSlave_SK601)));
                m_pAll4Write = (TAllModbusDataSlave_SK601*)Module1.@new((UInt32)Marshal.SizeOf(typeof(TAllModbusDataSlave_SK601)));
                m_pPrevArchInfo = (TArchAllInfoModbus_SK601*)Module1.@new((UInt32)Marshal.SizeOf(typeof(TArchAllInfoModbus_SK601)));
                m_pArchiveManager = new CArchiveManager();

                // Passing 1 also clears the archive manager, so a newly built object starts with
                // an empty archive and every editable item flagged for refresh.
                ClearData(1);
                // Set only as the last step, so the finally block sees true only when every
                // allocation and ClearData succeeded.
                isConstructed = true;
            }
            finally
            {
                if (!isConstructed)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Releases each buffer at most once. Resetting each pointer to null after delete makes a
        /// repeated call do nothing instead of deleting again.
        /// </summary>
        unsafe private void MyDispose()
        {
            if (m_pAll != null)
            {
                Module1.delete(m_pAll);
                m_pAll = null;
            }
            if (m_pAll4Write != null)
            {
                Module1.delete(m_pAll4Write);
                m_pAll4Write = null;
            }
            if (m_pPrevArchInfo != null)
            {
                Module1.delete(m_pPrevArchInfo);
                m_pPrevArchInfo = null;
            }
        }

        /// <summary>
        /// Must run while m_pAll and m_pAll4Write are allocated, because memset writes through them
        /// with no null check. Both CRC flags drop to 0, both Modbus buffers are zeroed and the
        /// value collection is cleared. The archive is cleared only when ClearArchive is nonzero;
        /// for example the constructor passes 1, while a caller passing 0 keeps archived data.
        /// </summary>
        unsafe public void ClearData(int ClearArchive)
        {
            m_IsCrcExtDevListGood = 0;
            m_IsCrcPhysMeansGood = 0;

            Module1.memset(m_pAll, 0, (UInt32)Marshal.SizeOf(typeof(TAllModbusDataSlave_SK601)));
            Module1.memset(m_pAll4Write, 0, (UInt32)Marshal.SizeOf(typeof(TAllModbusDataSlave_SK601)));
            m_pOPCValuesCollection.Clear();

            // Any nonzero value counts as true here, not only 1.
            if (ClearArchive != 0)
            {
                m_pArchiveManager.Clear();
            }

            // Every item in the three write-backed arrays is flagged must-update and known, so the
            // next GetOpcValueByItem call recomputes it instead of returning a stale cached value.
            for (int i = 0; i < m_pOPCValuesCollection.m_pManualManage.Length; i++)
            {
                m_pOPCValuesCollection.m_pManualManage[i].SetIsMustUpdate(1);
                m_pOPCValuesCollection.m_pManualManage[i].SetIsUnknown(0);
            }

            for (int i = 0; i < m_pOPCValuesCollection.m_pPuskOstanovManage.Length; i++)
            {
                m_pOPCValuesCollection.m_pPuskOstanovManage[i].SetIsMustUpdate(1);
                m_pOPCValuesCollection.m_pPuskOstanovManage[i].SetIsUnknown(0);
            }

            for (int i = 0; i < m_pOPCValuesCollection.m_pAbstractParams.Length; i++)
            {
                m_pOPCValuesCollection.m_pAbstractParams[i].SetIsMustUpdate(1);
                m_pOPCValuesCollection.m_pAbstractParams[i].SetIsUnknown(0);
            }
        }

        /// <summary>
        /// Returns 0 when the write is rejected, -1 when a plain field value was stored, and 1 for
        /// the EXE items and the start/stop CMD. For example, MANUAL_MANAGE with iType CMD and
        /// value 6 stores 6 and returns -1, while value 7 returns 0 and writes a rejection to the
        /// log.
        /// </summary>
        unsafe public int PrepareAndControlWriteItem(Object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, String pKind)
        {
            int isWrite = 0;

            // While disconnected, every write returns 0 right away, without changing any state and
            // without the rejection log entry at the end.
            if (m_pIoParameters.m_IsConnected.m_Value == 0)
            {
                return 0;
            }

            // bigSourceName selects the holder object, and iType is then cast to that source's own
            // item enum.
            switch (bigSourceName)
            {
                case BIG_SOURCE_NAME.MANUAL_MANAGE:
                    MANUAL_MANAGE_TYPE param1 = (MANUAL_MANAGE_TYPE)iType;

                    switch (param1)
                    {
                        case MANUAL_MANAGE_TYPE.MECH_TYPE:
                            // Convert.ToUInt32 throws for negative or non-numeric input, and that
                            // exception leaves this method without the rejection log. The range
                            // check below is made on the unsigned result.
                            uint tmp1 = Convert.ToUInt32(write_value);
                            // MECH_TYPE accepts 0 through 15; 16 or more is rejected and the
                            // stored value stays unchanged.
                            if (tmp1 < 16)
                            {
                                m_pManualManage.m_MechType = tmp1;
                                isWrite = -1;
                            }
                            else
                            {
                                isWrite = 0;
                            }
                            break;

                        case MANUAL_MANAGE_TYPE.MECH_NO:
                            // MECH_NO has no range limit; any value that Convert.ToUInt32 accepts
                            // is stored.
                            m_pManualManage.m_MechNo = Convert.ToUInt32(write_value);
                            isWrite = -1;
                            break;

                        case MANUAL_MANAGE_TYPE.CMD:
                            uint tmp3 = Convert.ToUInt32(write_value);
                            // The manual CMD accepts 0 through 6; for example 7 is rejected.
                            if (tmp3 < 7)
                            {
                                m_pManualManage.m_Cmd = tmp3;
                                isWrite = -1;
                            }
                            else
                            {
                                isWrite = 0;
                            }
                            break;

                        case MANUAL_MANAGE_TYPE.TOUT:
                            // TOUT is stored as a float; Convert.ToSingle throws for input it
                            // cannot convert, which ends this method.
                            m_pManualManage.m_Tout = Convert.ToSingle(write_value);
                            isWrite = -1;
                            break;

                        case MANUAL_MANAGE_TYPE.EXE:
                            m_pManualManage.m_Exe = Convert.ToUInt32(write_value);
                            // EXE returns 1 rather than -1, so the caller can tell it apart from
                            // the plain field stores.
                            isWrite = 1;
                            break;

                        default:
                            isWrite = 0;
                            break;
                    }

                    // After any accepted write, every item of the manual-manage array is flagged,
                    // not only the one written, so all of them are recomputed from the updated
                    // holder on their next read.
                    if (isWrite != 0)
                    {
                        for (int i = 0; i < m_pOPCValuesCollection.m_pManualManage.Length; i++)
                        {
                            m_pOPCValuesCollection.m_pManualManage[i].SetIsMustUpdate(1);
                            m_pOPCValuesCollection.m_pManualManage[i].SetIsUnknown(0);
                        }
                    }
                    break;

                case BIG_SOURCE_NAME.PUSK_STOP_MANAGE:
                    PUSK_STOP_TYPE param2 = (PUSK_STOP_TYPE)iType;
                    switch (param2)
                    {
                        case PUSK_STOP_TYPE.PASSWORD:
                            // The password is stored as the Convert.ToString result, with no
                            // length or content check.
                            m_pPuskOstanovManage.m_Password = Convert.ToString(write_value);
                            isWrite = -1;
                            break;

                        case PUSK_STOP_TYPE.CMD:
                            uint tmp4 = Convert.ToUInt32(write_value);
                            // The start/stop CMD accepts 0 through 3 and returns 1 when stored; 4
                            // or more is rejected.
                            if (tmp4 < 4)
                            {
                                m_pPuskOstanovManage.m_Cmd = tmp4;
                                isWrite = 1;
                            }
                            else
                            {
                                isWrite = 0;
                            }
                            break;

                        default:
                            isWrite = 0;
                            break;
                    }

                    // Same as the manual-manage case: every start/stop item is flagged for
                    // recomputation after an accepted write.
                    if (isWrite != 0)
                    {
                        for (int i = 0; i < m_pOPCValuesCollection.m_pPuskOstanovManage.Length; i++)
                        {
                            m_pOPCValuesCollection.m_pPuskOstanovManage[i].SetIsMustUpdate(1);
                            m_pOPCValuesCollection.m_pPuskOstanovManage[i].SetIsUnknown(0);
                        }
                    }
                    break;
                
                case BIG_SOURCE_NAME.ABSTRACT_PARAMS:
                    ABSTRACT_PARAMS_TYPE param4 = (ABSTRACT_PARAMS_TYPE)iType;
                    switch (param4)
                    {
                        case ABSTRACT_PARAMS_TYPE.PAR_NO:
                            m_pAbstractParams.m_ParNo = Convert.ToUInt32(write_value);
                            isWrite = -1;
                            break;

                        case ABSTRACT_PARAMS_TYPE.VALUE:
                            m_pAbstractParams.m_Value = Convert.ToSingle(write_value);
                            isWrite = -1;
                            break;

                        case ABSTRACT_PARAMS_TYPE.EXT_VALUE:
                            // Convert.ToUInt16 throws OverflowException for values above 65535 or
                            // below 0, so such a write ends this method with an exception instead
                            // of a logged rejection.
                            m_pAbstractParams.m_ExtValue = Convert.ToUInt16(write_value);
                            isWrite = -1;
                            break;

                        case ABSTRACT_PARAMS_TYPE.PASSWORD:
                            m_pAbstractParams.m_Password = Convert.ToString(write_value);
                            isWrite = -1;
                            break;

                        case ABSTRACT_PARAMS_TYPE.EXE:
                            // Like the manual-manage EXE, this returns 1 instead of -1.
                            m_pAbstractParams.m_Exe = Convert.ToUInt32(write_value);
                            isWrite = 1;
                            break;

                        default:
                            isWrite = 0;
                            break;
                    }

                    // Every abstract-parameter item is flagged after an accepted write, so reads
                    // reflect the new holder contents.
                    if (isWrite != 0)
                    {
                        for (int i = 0; i < m_pOPCValuesCollection.m_pAbstractParams.Length; i++)
                        {
                            m_pOPCValuesCollection.m_pAbstractParams[i].SetIsMustUpdate(1);
                            m_pOPCValuesCollection.m_pAbstractParams[i].SetIsUnknown(0);
                        }
                    }
                    break;



                // Any source without a case here, such as DEVICE_INFO or CURRENT_RECORD, keeps
                // isWrite at 0 and so gets a logged rejection.
                default:
                    break;
            }

            // Reached only while connected, because a disconnected call returns earlier; so the
            // log records only rejections made while connected.
            if (isWrite == 0)
            {
                CGlobals.AddLogMessage("Запрос на запись отклонен. Запись в устройство не производилась!", m_pIoParameters.m_pService);
            }
            return isWrite;
        }

        /// <summary>
        /// Implements the per-item cache shared by every read wrapper. The index is out of range
        /// when iType is not below the outer array length or ItemNumber is not below that entry's
        /// item count. In that case it returns value 0 with quality 0 and a fresh timestamp, and
        /// nothing is cached. A negative index gets past these checks and makes the array access
        /// throw IndexOutOfRangeException.
        /// </summary>
        unsafe public OpcValue GetOpcValueByItem(CCalcOpcValueParam pParam, CalcOpcValue pFunction)
        {
            if (pParam.m_iType >= pParam.m_pOPCValueArray.Length)
            {
                DateTime tmp1 = DateTime.Now;
                OpcValue Result = new OpcValue((UInt32)0, (OpcQuality)0, tmp1);
                return Result;
            }

            if (pParam.m_ItemNumber >= pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp.Length)
            {
                DateTime tmp2 = DateTime.Now;
                OpcValue Result = new OpcValue((UInt32)0, (OpcQuality)0, tmp2);
                return Result;
            }


            // If the connection state has changed since this item was last cached, the item is
            // forced to recompute. For example, a value cached with Good quality while connected
            // is recomputed after a disconnect and then comes back with Bad quality.
            if (m_pIoParameters.m_IsConnected.m_Value != pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected)
            {
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 1;
            }

            // pFunction is called only when nothing is cached yet or the item is flagged;
            // otherwise the earlier OpcValue is returned, with its original timestamp.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue == null) ||
                (pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate != 0))
            {
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue = pFunction(pParam);
            }

            pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 0;
            pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected = m_pIoParameters.m_IsConnected.m_Value;
            return pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue;
        }



        /// <summary>
        /// Builds the parameter object pointing at the abstract-params array and hands it, with its
        /// calculator delegate, to the shared cache in GetOpcValueByItem.
        /// </summary>
        unsafe public OpcValue GetOpcValueByItem4AbstractParams(int iType, int ItemNumber, String pKind)
        {
            CCalcOpcValueParam Param = null;
            CalcOpcValue Calc = null;

            Param = new CCalcOpcValueParam();
            Param.m_iType = (int)iType;
            Param.m_ItemNumber = ItemNumber;
            Param.m_pKind = pKind;
            Param.m_pOPCValueArray = m_pOPCValuesCollection.m_pAbstractParams;

            Calc = new CalcOpcValue(CalcOpcValueByItem4AbstractParams);
            OpcValue Result = GetOpcValueByItem(Param, Calc);
            return Result;
        }


        /// <summary>
        /// Called through the cache only when a recompute is due. The result has Good quality while
        /// connected and Bad quality with a zero-like default otherwise (0u, 0.0f or an empty
        /// string, depending on the item).
        /// </summary>
        unsafe public OpcValue CalcOpcValueByItem4AbstractParams(CCalcOpcValueParam pParam)
        {
            Object pValue = null;
            OpcQuality Quality;
            Boolean IsConnected;

            ABSTRACT_PARAMS_TYPE param = (ABSTRACT_PARAMS_TYPE)pParam.m_iType;
            pValue = (Convert.ToInt32(0));
            // Quality is formed by adding the integer values of the status and limit enums; the
            // same pattern is used for every quality in this class.
            Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
            IsConnected = true;

            // The calculator reports an error through CGlobals.ThrowFunction if it was handed
            // another source's array, since its iType values only make sense for this source's
            // enum.
            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pAbstractParams)
            {
                CGlobals.ThrowFunction(String.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
            }
            if (m_pIoParameters.m_IsConnected.m_Value == 0)
            {
                IsConnected = false;
            }

            switch (param)
            {
                case ABSTRACT_PARAMS_TYPE.PAR_NO:
                    // The ItemNumber >= 0 test is repeated in every case; here it is always true,
                    // because GetOpcValueByItem has already indexed the array with this number.
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pAbstractParams.m_ParNo;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case ABSTRACT_PARAMS_TYPE.VALUE:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pAbstractParams.m_Value;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0.0f;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case ABSTRACT_PARAMS_TYPE.EXT_VALUE:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pAbstractParams.m_ExtValue;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case ABSTRACT_PARAMS_TYPE.PASSWORD:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pAbstractParams.m_Password;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case ABSTRACT_PARAMS_TYPE.EXE:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pAbstractParams.m_Exe;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                // RESULT can be read but not written: PrepareAndControlWriteItem has no RESULT
                // case, so a write to it is rejected.
                case ABSTRACT_PARAMS_TYPE.RESULT:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pAbstractParams.m_Result;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;


                // An unknown iType is logged as an error and returns an empty string with quality
                // 0, the same zero quality used for out-of-range indexes.
                default:
                    CGlobals.AddErrorLogMessage(String.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                    pValue = "";
                    Quality = (OpcQuality)0;
                    break;
            }

            DateTime tmpTime;

            tmpTime = System.DateTime.Now;
            // The timestamp records when the value was computed, and the cache keeps it until the
            // next recompute.
            OpcValue Result = new OpcValue(pValue, Quality, tmpTime);

            return Result;
        }





        /// <summary>
        /// Same wrapper pattern as for abstract params, pointing at the start/stop array.
        /// </summary>
        unsafe public OpcValue GetOpcValueByItem4PuskOstanovManage(int iType, int ItemNumber, String pKind)
        {
            CCalcOpcValueParam Param = null;
            CalcOpcValue Calc = null;

            Param = new CCalcOpcValueParam();
            Param.m_iType = (int)iType;
            Param.m_ItemNumber = ItemNumber;
            Param.m_pKind = pKind;
            Param.m_pOPCValueArray = m_pOPCValuesCollection.m_pPuskOstanovManage;

            Calc = new CalcOpcValue(CalcOpcValueByItem4PuskOstanovManage);
            OpcValue Result = GetOpcValueByItem(Param, Calc);
            return Result;
        }


        /// <summary>
        /// Reads the password, command and result from m_pPuskOstanovManage; the rules for Good and
        /// Bad quality are the same as for abstract params.
        /// </summary>
        unsafe public OpcValue CalcOpcValueByItem4PuskOstanovManage(CCalcOpcValueParam pParam)
        {
            Object pValue = null;
            OpcQuality Quality;
            Boolean IsConnected;

            PUSK_STOP_TYPE param = (PUSK_STOP_TYPE)pParam.m_iType;
            pValue = (Convert.ToInt32(0));
            Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
            IsConnected = true;

            // Reports an error if the array does not belong to this source, as in the other
            // calculators.
            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pPuskOstanovManage)
            {
                CGlobals.ThrowFunction(String.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
            }
            if (m_pIoParameters.m_IsConnected.m_Value == 0)
            {
                IsConnected = false;
            }

            switch (param)
            {
                case PUSK_STOP_TYPE.PASSWORD:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pPuskOstanovManage.m_Password;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case PUSK_STOP_TYPE.CMD:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pPuskOstanovManage.m_Cmd;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                // RESULT has no write case in PrepareAndControlWriteItem, so it changes only
                // through the holder object.
                case PUSK_STOP_TYPE.RESULT:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pPuskOstanovManage.m_Result;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                default:
                    CGlobals.AddErrorLogMessage(String.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                    pValue = "";
                    Quality = (OpcQuality)0;
                    break;
            }

            DateTime tmpTime;

            tmpTime = System.DateTime.Now;
            OpcValue Result = new OpcValue(pValue, Quality, tmpTime);

            return Result;
        }










        /// <summary>
        /// Same wrapper pattern as for abstract params, pointing at the manual-manage array.
        /// </summary>
        unsafe public OpcValue GetOpcValueByItem4ManualManage(int iType, int ItemNumber, String pKind)
        {
            CCalcOpcValueParam Param = null;
            CalcOpcValue Calc = null;

            Param = new CCalcOpcValueParam();
            Param.m_iType = (int)iType;
            Param.m_ItemNumber = ItemNumber;
            Param.m_pKind = pKind;
            Param.m_pOPCValueArray = m_pOPCValuesCollection.m_pManualManage;

            Calc = new CalcOpcValue(CalcOpcValueByItem4ManualManage);
            OpcValue Result = GetOpcValueByItem(Param, Calc);
            return Result;
        }

        /// <summary>
        /// Reads the six manual-manage items from m_pManualManage. MECH_TYPE, MECH_NO, CMD and EXE
        /// default to 0u when disconnected, TOUT defaults to 0.0f and RESULT to an empty string.
        /// </summary>
        unsafe public OpcValue CalcOpcValueByItem4ManualManage(CCalcOpcValueParam pParam)
        {
            Object pValue = null;
            OpcQuality Quality;
            Boolean IsConnected;

            MANUAL_MANAGE_TYPE param = (MANUAL_MANAGE_TYPE)pParam.m_iType;
            pValue = (Convert.ToInt32(0));
            Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
            IsConnected = true;

            // Reports an error if the array does not belong to this source, as in the other
            // calculators.
            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pManualManage)
            {
                CGlobals.ThrowFunction(String.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
            }
            if (m_pIoParameters.m_IsConnected.m_Value == 0)
            {
                IsConnected = false;
            }

            switch (param)
            {
                case MANUAL_MANAGE_TYPE.MECH_TYPE:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pManualManage.m_MechType;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case MANUAL_MANAGE_TYPE.MECH_NO:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pManualManage.m_MechNo;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case MANUAL_MANAGE_TYPE.CMD:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pManualManage.m_Cmd;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case MANUAL_MANAGE_TYPE.TOUT:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pManualManage.m_Tout;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0.0f;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case MANUAL_MANAGE_TYPE.EXE:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pManualManage.m_Exe;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = 0u;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                // As with the other RESULT items, a write to this one is rejected.
                case MANUAL_MANAGE_TYPE.RESULT:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        pValue = m_pManualManage.m_Result;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                default:
                    CGlobals.AddErrorLogMessage(String.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                    pValue = "";
                    Quality = (OpcQuality)0;
                    break;
            }

            DateTime tmpTime;

            tmpTime = System.DateTime.Now;
            OpcValue Result = new OpcValue(pValue, Quality, tmpTime);

            return Result;
        }







        /// <summary>
        /// Same wrapper pattern, pointing at the device-info array. The values come from the m_pAll
        /// buffer rather than from a holder object, and this source is not reset by ClearData.
        /// </summary>
        unsafe public OpcValue GetOpcValueByItem4DeviceInfo(int iType, int ItemNumber, String pKind)
        {
            CCalcOpcValueParam Param = null;
            CalcOpcValue Calc = null;

            Param = new CCalcOpcValueParam();
            Param.m_iType = (int)iType;
            Param.m_ItemNumber = ItemNumber;
            Param.m_pKind = pKind;
            Param.m_pOPCValueArray = m_pOPCValuesCollection.m_pDeviceInfo;

            Calc = new CalcOpcValue(CalcOpcValueByItem4DeviceInfo);
            OpcValue Result = GetOpcValueByItem(Param, Calc);
            return Result;
        }

        /// <summary>
        /// Unlike the holder-based calculators, this one also treats an item as disconnected when
        /// its IsUnknown flag is set, so a stale device description is returned with Bad quality.
        /// </summary>
        unsafe public OpcValue CalcOpcValueByItem4DeviceInfo(CCalcOpcValueParam pParam)
        {
            Object pValue = null;
            OpcQuality Quality;
            Boolean IsConnected;

            String str_pValue = null;
            String temp_str_pValue1 = null;
            String temp_str_pValue2 = null;
            String temp_str_pValue3 = null;
            String temp_str_pValue4 = null;
            temp_str_pValue1 = null;
            temp_str_pValue2 = null;
            temp_str_pValue3 = null;
            temp_str_pValue4 = null;

            DEVICE_INFO_TYPE param = (DEVICE_INFO_TYPE)pParam.m_iType;
            pValue = ((object)((Convert.ToInt32(0))));
            Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
            IsConnected = true;

            if (pParam.m_pOPCValueArray != m_pOPCValuesCollection.m_pDeviceInfo)
            {
                CGlobals.ThrowFunction(String.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
            }
            // Indexes the array with iType and ItemNumber before the switch, so an unknown iType
            // that is still within range reaches the default case.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                IsConnected = false;
            }
            switch (param)
            {
                case DEVICE_INFO_TYPE.STR_DEVICE_TYPE:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        // Builds the device type string from the char field up to its strlen
                        // terminator, then passes it with the numeric device type to
                        // GetStrDeviceName to get the display name.
                        str_pValue = new String(m_pAll->infoDevice.strDeviceType, 0, (int)Module1.strlen(m_pAll->infoDevice.strDeviceType));
                        str_pValue = m_ModbusManager.GetStrDeviceName(m_pAll->infoDevice.uchDeviceType, str_pValue);
                        pValue = str_pValue;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        // The version is packed into 16 bits, with the high byte before the dot
                        // and the low byte after it; for example 0x0203 becomes "2.3".
                        temp_str_pValue1 = String.Format("{0}.{1}", (m_pAll->infoDevice.usSoftwareVersionKind >> 8) & 0xff, m_pAll->infoDevice.usSoftwareVersionKind & 0xff);
                        pValue = temp_str_pValue1;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_HARDWARE_VERSION:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        // Uses the same packing as the software version: the high byte, then a
                        // dot, then the low byte.
                        temp_str_pValue2 = String.Format("{0}.{1}", (m_pAll->infoDevice.usHardwareReleaseKind >> 8) & 0xff, m_pAll->infoDevice.usHardwareReleaseKind & 0xff);
                        pValue = temp_str_pValue2;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_BYTE_ORDER:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        // A byte-order code of 0 is shown as big endian; any other value is shown
                        // as little endian.
                        temp_str_pValue3 = (m_pAll->infoDevice.uchByteOrder == 0) ? "big endian" : "little endian";
                        pValue = temp_str_pValue3;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_WORD_ORDER:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        // Word order follows the same rule: 0 means big endian, anything else
                        // little endian.
                        temp_str_pValue4 = (m_pAll->infoDevice.uchWordOrder == 0) ? "big endian" : "little endian";
                        pValue = temp_str_pValue4;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_RELEASE_DATE:
                    if ((IsConnected) && (pParam.m_ItemNumber >= 0))
                    {
                        // The release date is returned as the text found in strDateCreate up to
                        // its terminator, without parsing.
                        str_pValue = new String(m_pAll->infoDevice.strDateCreate, 0, (int)Module1.strlen(m_pAll->infoDevice.strDateCreate));
                        pValue = str_pValue;
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Good + (Int32)OpcLimit.None);
                    }
                    else
                    {
                        pValue = "";
                        Quality = (OpcQuality)((Int32)OpcQualityStatus.Bad + (Int32)OpcLimit.None);
                    }
                    break;

                default:
                    CGlobals.AddErrorLogMessage(String.Format("Необрабатываемый тип данных для (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                    pValue = "";
                    Quality = (OpcQuality)0;
                    break;
            }

            DateTime tmpTime;
            tmpTime = (DateTime.Now);
            OpcValue Result = new OpcValue(pValue, Quality, tmpTime);

            return Result;
        }



        /// <summary>
        /// Same wrapper pattern, pointing at the current-record array; the work is done by the
        /// general record calculator.
        /// </summary>
        unsafe public OpcValue GetOpcValueByItem4CurrentRecord(int iType, int ItemNumber, String pKind)
        {
            CCalcOpcValueParam Param = null;
            CalcOpcValue Calc = null;

            Param = new CCalcOpcValueParam();
            Param.m_iType = (int)iType;
            Param.m_ItemNumber = ItemNumber;
            Param.m_pKind = pKind;
            Param.m_pOPCValueArray = m_pOPCValuesCollection.m_pCurrentRecord;

            Calc = new CalcOpcValue(CalcOpcValueByItem4CurrentRecord);
            OpcValue Result = GetOpcValueByItem(Param, Calc);
            return Result;
        }

        /// <summary>
        /// Delegates to CalcOpcValueByItem4Record with CURRENT_RECORD, so both the source array and
        /// the record pointer are chosen there.
        /// </summary>
        unsafe public OpcValue CalcOpcValueByItem4CurrentRecord(CCalcOpcValueParam pParam)
        {
            OpcValue Result = CalcOpcValueByItem4Record(pParam, BIG_SOURCE_NAME.CURRENT_RECORD);
            return Result;
        }

        /// <summary>
        /// rec_type picks both the expected OPC array and the record pointer. Only CURRENT_RECORD
        /// is handled; any other value is reported through CGlobals.ThrowFunction and returns null.
        /// </summary>
        unsafe public OpcValue CalcOpcValueByItem4Record(CCalcOpcValueParam pParam, BIG_SOURCE_NAME rec_type)
        {
            
            COPCValueArray[] pArray = null;
            switch (rec_type)
            {
                case BIG_SOURCE_NAME.CURRENT_RECORD:
                    pArray = m_pOPCValuesCollection.m_pCurrentRecord;
                    break;
                default:
                    CGlobals.ThrowFunction(String.Format("Ошибка при получении ОРС значения в CalcOpcValueByItem4Record (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
                    return null;
            }


            // The archive manager's current record is cast to the SK601 record layout before being
            // passed on.
            TModbusDataRecord_SK601* pRec = null;
            switch (rec_type)
            {
                case BIG_SOURCE_NAME.CURRENT_RECORD:
                    pRec = (TModbusDataRecord_SK601*)m_pArchiveManager.m_pCurrentRecord;
                    break;
            }

            Boolean IsConnected;
            IsConnected = true;

            // Reports an error if the caller's array is not the one chosen for rec_type.
            if (pParam.m_pOPCValueArray != pArray)
            {
                CGlobals.ThrowFunction(String.Format("Ошибка при получении ОРС значения (элемент {0})", pParam.m_pKind), m_pIoParameters.m_pService);
            }
            // As for device info, an unknown item counts as disconnected, as does a lost
            // connection.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                IsConnected = false;
            }

            // CalcAndGetOpcValueByItem4Record maps the item onto the record fields and uses the
            // connection result to choose between Good and Bad quality.
            OpcValue Result = CalcAndGetOpcValueByItem4Record(pParam, pRec, IsConnected);
            return Result;
        }


        /// <summary>
        /// The switch has only a default branch, so the method returns 0 for every bigSourceName.
        /// </summary>
        public int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
        {
            int isRead = 0;
            switch (bigSourceName)
            {
                default:
                    break;
            }
            return isRead;
        }


        /// <summary>
        /// When Disposing is true, the buffers are freed first and the finally block still disposes
        /// the base if MyDispose throws. When Disposing is false, only the base is disposed and the
        /// buffers are left as they are.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (Disposing == true)
            {
                try
                {
                    MyDispose();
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
    }
}
