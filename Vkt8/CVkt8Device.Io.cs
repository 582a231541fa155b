using System;
using Globals;
using InSAT.OPC;
namespace Vkt8
{
    /// <summary>
    /// The exchange with the device and the decoding of its records. Register N holds bytes 2N and
    /// 2N+1 of the memory image (TAllModbusDataSlave); the archive records lie in register windows
    /// after it. README.md ("VKT-8 register image") lists the offsets used here.
    /// </summary>
    public partial class CVkt8Device
    {
        private const int OfsClock = 0x2554, OfsConfig = 0x2a9c, OfsArchInfo = 0x6fc4, OfsCurrentW = 0x7400, OfsCurrentG = 0x8700;
        private const int RegArchives = 0x6600;

        // Place of each item type in a record block: the byte offset of unit 0 and the value's kind
        // (f float, u ushort, d double); the units' stride follows from the offset.
        private static readonly short[] PipeWOfs = { 0, 0, 0, 128, 130, 4, 132, 134, 8, 12, 136, 138, 140, 142, 144, 146, 608, 616, 624 };
        private const string PipeWKind = "--fuufuuffuuuuuuddf";
        private static readonly short[] WarmInputOfs = { 288, 292, 296, 300, 480, 482, 484, 628, 636, 644 };
        private const string WarmInputKind = "ffffuuuddd";
        private static readonly short[] PipeGOfs = { 0, 0, 192, 194, 4, 8, 12, 196, 198, 16, 20, 24, 200, 202, 204, 206, 208, 28, 32, 36, 40, 472, 344, 352, 360, 368 };
        private const string PipeGKind = "-fuufffuufffuuuuuffffddddd";

        // Fields of a record block to turn into host order: offset, size, count.
        private static readonly short[] WarmFields = { 0, 4, 32, 128, 2, 80, 288, 4, 48, 480, 2, 24, 528, 4, 8, 560, 2, 24, 1088, 8, 8 };
        private static readonly short[] GasFields = { 0, 4, 48, 192, 2, 36, 264, 4, 8, 296, 2, 24, 344, 8, 16, 472, 8, 8 };

        public unsafe CVkt8Device(CModbusManager.TIOParameters pIoParameters)
        {
            m_pIoParameters = pIoParameters;
            m_ModbusManager = new CModbusManager(pIoParameters);
            m_pOPCValuesCollection = new COPCValuesCollection();
            // A log has at most as many entries as fit below register 0x10000.
            m_pArchiveManager = new CArchiveManager(64, (0x10000 - RegArchives) / 38);
            m_pAll = (TAllModbusDataSlave*)Module1.@new(0xcb34);
            m_pAll4Write = (TAllModbusDataSlave*)Module1.@new(0xcb34);
            m_pAllPrev = (TAllModbusDataSlave*)Module1.@new(0xcb34);
            m_pArchRangeStruct = (TArchRangeStruct*)Module1.@new((uint)sizeof(TArchRangeStruct));
            m_pUnitNumbers = (TUnitNumbers*)Module1.@new(0xe8);
            Module1.memset(m_pAllPrev, 0, 0xcb34);
            Module1.memset(m_pArchRangeStruct, 0, (uint)sizeof(TArchRangeStruct));
            Module1.memset(m_pUnitNumbers, 0, 0xe8);
            ClearData(1);
        }

        /// <summary>
        /// Type code, versions, byte/word-order flags, release date and type name (64 bytes at 0).
        /// </summary>
        public unsafe int ReadVersionInfo()
        {
            if (m_ModbusManager.ReadRegisters(0, 0x20, (byte*)m_pAll) == 0)
            {
                return 0;
            }
            ToHost((byte*)m_pAll, 2, 3);
            return 1;
        }

        /// <summary>
        /// Six checksums of the flash (12 bytes at 0x40).
        /// </summary>
        public unsafe int ReadCheckSumms_FLASH()
        {
            if (m_ModbusManager.ReadRegisters(0x20, 6, (byte*)m_pAll + 0x40) == 0)
            {
                return 0;
            }
            ToHost((byte*)m_pAll + 0x40, 2, 6);
            return 1;
        }

        /// <summary>
        /// The short configuration of one base (2110 bytes at 0x2a9c + 0x1000 * DataBase).
        /// </summary>
        public unsafe int ReadShortConfig_RAM(int DataBase)
        {
            int ofs = OfsConfig + DataBase * 0x1000;
            if (m_ModbusManager.ReadRegisters((ushort)(ofs / 2), 1055, (byte*)m_pAll + ofs) == 0)
            {
                return 0;
            }
            ToHost((byte*)m_pAll + ofs + 2108, 2, 1);
            return 1;
        }

        /// <summary>
        /// Reads the device clock and the archive info, then works out what each unit's archives
        /// hold. The logs read so far are dropped when the archive info has changed.
        /// </summary>
        public unsafe int ReadAllArchiveInfo(int CopyCurrentInfoToPrevInfo)
        {
            byte* all = (byte*)m_pAll;
            if (CopyCurrentInfoToPrevInfo != 0)
            {
                Module1.memcpy((byte*)m_pAllPrev + OfsArchInfo, all + OfsArchInfo, 0x330);
            }
            if (m_ModbusManager.ReadRegisters(OfsClock / 2, 3, all + OfsClock) == 0 || m_ModbusManager.ReadRegisters(OfsArchInfo / 2, 0x198, all + OfsArchInfo) == 0)
            {
                return 0;
            }
            for (int k = 0; k < 12; k++)
            {
                ToHost(ArchInfo(k), 2, 3);
            }
            if (IsArchRangeInfoChanged() != 0)
            {
                m_pArchiveManager.m_pArchiveChangeBd.Clear();
                m_pArchiveManager.m_pArchiveAdminEvent.Clear();
            }
            Module1.memset(m_pArchRangeStruct, 0, (uint)sizeof(TArchRangeStruct));
            CalcArchRangeForAll();
            SetKnown(m_pOPCValuesCollection.m_pCommon);
            return 1;
        }

        public unsafe int ReadCurrentRecordWarm()
        {
            if (ReadRecord(OfsCurrentW / 2, 2322, (byte*)m_pArchiveManager.m_pCurrentRecordW, 1) == 0)
            {
                return 0;
            }
            SetKnown(m_pOPCValuesCollection.m_pCurrentRecordPipeW);
            SetKnown(m_pOPCValuesCollection.m_pCurrentRecordWarmInput);
            SetKnown(m_pOPCValuesCollection.m_pCurrentRecordExtParW);
            return 1;
        }

        public unsafe int ReadCurrentRecordGas()
        {
            if (ReadRecord(OfsCurrentG / 2, 1090, (byte*)m_pArchiveManager.m_pCurrentRecordG, 0) == 0)
            {
                return 0;
            }
            SetKnown(m_pOPCValuesCollection.m_pCurrentRecordPipeG);
            SetKnown(m_pOPCValuesCollection.m_pCurrentRecordExtParG);
            return 1;
        }

        /// <summary>
        /// After a connect: the image read is copied to the write and previous copies, and the
        /// device info and common values become known.
        /// </summary>
        public unsafe void CopyAllData()
        {
            Module1.memcpy(m_pAll4Write, m_pAll, 0xcb34);
            Module1.memcpy(m_pAllPrev, m_pAll, 0xcb34);
            SetKnown(m_pOPCValuesCollection.m_pDeviceInfo);
            SetKnown(m_pOPCValuesCollection.m_pCommon);
        }

        /// <summary>
        /// Reads the archive record asked for (place m_RecNo of the archive, dated m_Date4Write)
        /// into the archive's collection.
        /// </summary>
        public unsafe int ReadArchiveRecord(THDAParams hda_params)
        {
            ARCHIVE_TYPE arch = (ARCHIVE_TYPE)hda_params.m_ArchType;
            TChrono date = ToChrono(hda_params.m_Date4Write);
            int warm = hda_params.m_IsWarm > 0 ? 1 : 0;
            int k = (int)arch - 1 + (warm != 0 ? 0 : 5);
            byte* rec = warm != 0 ? (byte*)WarmArchive(arch).GetFreeRecord() : (byte*)GasArchive(arch).GetFreeRecord();
            if (m_ModbusManager.ReadRegisters((ushort)ArchRegister(k, hda_params.m_RecNo), RecordRegs(k), rec) == 0)
            {
                return 0;
            }
            RecordToHost(rec, warm);
            if (warm != 0)
            {
                WarmArchive(arch).AddRecord(&date);
            }
            else
            {
                GasArchive(arch).AddRecord(&date);
            }
            return 1;
        }

        /// <summary>
        /// Reads entry m_RecNo of the change log or of the admin-event log into its bank.
        /// </summary>
        public unsafe int ReadAsyncArchiveRecord(THDAParams hda_params)
        {
            int k = hda_params.m_ArchType == (ushort)ARCHIVE_TYPE.ARCHIVE_CHANGE_BD ? 10 : 11;
            int no = hda_params.m_RecNo;
            CArchiveRecordBankParent bank = LogBank(k);
            bank.ClearRecordNo(no);
            byte* rec = (byte*)bank.GetPtrOnRecordNo(no);
            if (m_ModbusManager.ReadRegisters((ushort)ArchRegister(k, no), RecordRegs(k), rec) == 0)
            {
                return 0;
            }
            if (k == 10)
            {
                m_pArchiveManager.m_pArchiveChangeBd.m_pIsAvalible[no] = 1;
                m_pArchiveManager.m_pArchiveChangeBd.m_pDate[no] = *(TChrono*)rec;
            }
            else
            {
                m_pArchiveManager.m_pArchiveAdminEvent.m_pIsAvalible[no] = 1;
                m_pArchiveManager.m_pArchiveAdminEvent.m_pDate[no] = *(TChrono*)rec;
            }
            return 1;
        }

        /// <summary>
        /// A log read: walks the log from its oldest entry on, from where the last call stopped
        /// (m_LastHDAIdxOfRec), giving the texts dated in the asked range, and stops at the first
        /// entry not read yet, which it asks to read.
        /// </summary>
        public unsafe void GetItemRequiredOperation(THDAParams hda_params)
        {
            int k = hda_params.m_ArchType == (ushort)ARCHIVE_TYPE.ARCHIVE_CHANGE_BD ? 10 : 11;
            CArchiveRecordBankParent bank = LogBank(k);
            byte* info = ArchInfo(k);
            int max = *(ushort*)(info + 2);
            int count = info[6] != 0 ? max : *(ushort*)info;
            int first = info[6] != 0 ? *(ushort*)info : 0;
            int n = hda_params.m_LastHDAIdxOfRec;
            TChrono date;
            for (; n < count; n++)
            {
                int no = (first + n) % max;
                if (bank.IsRecordAvalible(no) == 0)
                {
                    hda_params.m_IsMustRead = 1;
                    hda_params.m_RecNo = (ushort)no;
                    break;
                }
                bank.GetDate(&date, no);
                DateTime time = CCmpChronology.TChronoToDateTime(&date);
                if (time >= hda_params.m_StartTime && (hda_params.m_IsAdvise != 0 || time <= hda_params.m_EndTime))
                {
                    hda_params.m_pOPCValues.Add(new OpcValue(new string((sbyte*)bank.GetPtrOnRecordNo(no) + 6), OpcQuality.Good, time));
                }
            }
            hda_params.m_LastHDAIdxOfRec = n;
            EndHDAStep(hda_params);
        }

        /// <summary>
        /// A read of the hour, daily, month, decade or register archive: walks the unit's records
        /// from the asked start (or from where the last call stopped, m_LastHDATime) up to the
        /// asked end (an advise: up to the newest), giving the item's value of each record read
        /// already, and stops at the first record not read yet, which it asks to read.
        /// </summary>
        public unsafe void GetItemRequiredOperation4RegularArchive(THDAParams hda_params)
        {
            ARCHIVE_TYPE arch = (ARCHIVE_TYPE)hda_params.m_ArchType;
            int warm = hda_params.m_IsWarm > 0 ? 1 : 0;
            int k = (int)arch - 1 + (warm != 0 ? 0 : 5);
            int unit = hda_params.m_UnitType == UNIT_TYPE.UNIT_GAS_PIPE ? GetGasPipeIndByDispNumber(hda_params.m_ItemNumber) : hda_params.m_ItemNumber;
            COPCValueArray[] shape = ValuesOf((BIG_SOURCE_NAME)hda_params.m_iBigSourceName);
            TArchRange range = default(TArchRange);
            if (shape != null && hda_params.m_iType < shape.Length && hda_params.m_ItemNumber < shape[hda_params.m_iType].m_ArraySize && unit >= 0 && unit < 32)
            {
                range = *ArchRange(hda_params.m_UnitType, unit, arch);
            }
            CCalcOpcValueParam param = new CCalcOpcValueParam();
            param.m_iType = hda_params.m_iType;
            param.m_ItemNumber = hda_params.m_ItemNumber;
            param.m_pKind = hda_params.m_pKind;
            param.m_IsArch = 1;
            DateTime from = hda_params.m_LastHDATime > hda_params.m_StartTime ? hda_params.m_LastHDATime : hda_params.m_StartTime;
            DateTime next = from;
            TChrono date = range.First;
            for (int n = 0; n < range.Count; n++, BrowseArchive(arch, 1, &date))
            {
                DateTime time = CCmpChronology.TChronoToDateTime(&date);
                if (time < from)
                {
                    continue;
                }
                if (hda_params.m_IsAdvise == 0 && time > hda_params.m_EndTime)
                {
                    break;
                }
                byte* rec = warm != 0 ? (byte*)WarmArchive(arch).GetRecordByDate(&date) : (byte*)GasArchive(arch).GetRecordByDate(&date);
                if (rec == null)
                {
                    hda_params.m_IsMustRead = 1;
                    hda_params.m_Date4Write = time;
                    hda_params.m_RecNo = (ushort)((range.FirstIdx + n) % *(ushort*)(ArchInfo(k) + 2));
                    next = time;
                    break;
                }
                hda_params.m_pOPCValues.Add(RecordValue(param, (BIG_SOURCE_NAME)hda_params.m_iBigSourceName, rec));
                next = time.AddTicks(1);
            }
            hda_params.m_LastHDATime = next;
            EndHDAStep(hda_params);
        }

        /// <summary>
        /// A walk that asked for no read has reached the end; what it gave goes to the client then,
        /// or when it gave something. An advise that is through and waits for a read is advising.
        /// </summary>
        private void EndHDAStep(THDAParams hda_params)
        {
            if (hda_params.m_IsMustRead == 0)
            {
                hda_params.m_IsHDAMandatoryFinished = 1;
            }
            hda_params.m_IsAdvisingNow = (byte)(hda_params.m_IsAdvise != 0 && hda_params.m_IsHDAMandatoryFinished != 0 && hda_params.m_IsMustRead != 0 ? 1 : 0);
            hda_params.m_IsMustUpdate = (byte)(hda_params.m_pOPCValues.Count > 0 || hda_params.m_IsMustRead == 0 ? 1 : 0);
        }

        /// <summary>
        /// The archive's records that the unit has: the newest is that of the last whole period
        /// before the device clock; the archive's ring holds IndexToWrite records, or all
        /// MaxRecCnt once it has looped.
        /// </summary>
        public unsafe void CalcArchRange(UNIT_TYPE UnitType, int UnitNo, ARCHIVE_TYPE ArchType)
        {
            TArchRange* range = ArchRange(UnitType, UnitNo, ArchType);
            byte* info = ArchInfo((int)ArchType - 1 + (UnitType == UNIT_TYPE.UNIT_GAS_PIPE || UnitType == UNIT_TYPE.UNIT_EXT_PARAM_GAS ? 5 : 0));
            range->Count = info[6] != 0 ? *(ushort*)(info + 2) : *(ushort*)info;
            range->FirstIdx = info[6] != 0 ? *(ushort*)info : (ushort)0;
            range->Last = *(TChrono*)((byte*)m_pAll + OfsClock);
            AlignToArchive(ArchType, &range->Last);
            BrowseArchive(ArchType, 0, &range->Last);
            range->First = range->Last;
            for (int i = 1; i < range->Count; i++)
            {
                BrowseArchive(ArchType, 0, &range->First);
            }
        }

        /// <summary>
        /// One record of the archive forward (Direct 1) or back (0): an hour, a day, a month (to
        /// its report day), a decade (to the next or last report day) or the register period.
        /// </summary>
        private unsafe void BrowseArchive(ARCHIVE_TYPE ArchType, byte Direct, TChrono* pDat)
        {
            byte* otchDays = stackalloc byte[3];
            switch (ArchType)
            {
                case ARCHIVE_TYPE.ARCHIVE_HOUR:
                    CCmpChronology.BrowseHour(Direct, pDat);
                    break;
                case ARCHIVE_TYPE.ARCHIVE_DAILY:
                    CCmpChronology.BrowseDay(Direct, pDat);
                    break;
                case ARCHIVE_TYPE.ARCHIVE_MONTH:
                    CCmpChronology.BrowseMonth(Direct, pDat);
                    pDat->Day = CCmpChronology.GetReportDayForDate(pDat->Month, pDat->Year, ReportDay);
                    break;
                case ARCHIVE_TYPE.ARCHIVE_DEC:
                    CalcMasOtchDay(ReportDay, otchDays);
                    CCmpChronology.BrowseDec(Direct, pDat, otchDays);
                    break;
                default:
                    CCmpChronology.BrowseMinCnt(Direct, pDat, RegisterPeriod);
                    break;
            }
        }

        /// <summary>
        /// The start of the archive's period that holds pDat.
        /// </summary>
        private unsafe void AlignToArchive(ARCHIVE_TYPE ArchType, TChrono* pDat)
        {
            pDat->Sec = 0;
            if (ArchType == ARCHIVE_TYPE.ARCHIVE_REGISTER)
            {
                if (RegisterPeriod != 0)
                {
                    CCmpChronology.BrowseMinCnt(0, pDat, (uint)(pDat->Hour * 60 + pDat->Min) % RegisterPeriod);
                }
                return;
            }
            CCmpChronology.ResetMinAndSecTChrono(pDat);
            if (ArchType == ARCHIVE_TYPE.ARCHIVE_HOUR)
            {
                return;
            }
            pDat->Hour = 0;
            if (ArchType == ARCHIVE_TYPE.ARCHIVE_MONTH)
            {
                if (pDat->Day < CCmpChronology.GetReportDayForDate(pDat->Month, pDat->Year, ReportDay))
                {
                    CCmpChronology.BrowseMonth(0, pDat);
                }
                pDat->Day = CCmpChronology.GetReportDayForDate(pDat->Month, pDat->Year, ReportDay);
            }
            else if (ArchType == ARCHIVE_TYPE.ARCHIVE_DEC)
            {
                // Back from the next day gives the last report day up to this one.
                pDat->Day++;
                BrowseArchive(ArchType, 0, pDat);
            }
        }

        public unsafe DateTime GetDateTimeOpcValue(TChrono Chrono)
        {
            return CCmpChronology.TChronoToDateTime(&Chrono);
        }

        public unsafe OpcValue CalcOpcValueByItem4PipeW(CCalcOpcValueParam pParam, TModbusDataRecord_WarmExt* pRecord, int IsMaster, int IsArch)
        {
            int n = pParam.m_ItemNumber, ofs = PipeWOfs[pParam.m_iType];
            object value;
            switch ((PIPE_W)pParam.m_iType)
            {
                case PIPE_W.DATE_TIME:
                    value = GetDateTimeOpcValue(*(TChrono*)pRecord);
                    break;
                case PIPE_W.WI_NUM:
                    // The low 6 bits of the pipe's type byte in the configuration.
                    value = (ushort)(((byte*)m_pAll)[OfsConfig + m_WorkDataBase * 0x1000 + 0x160 + n] & 0x3f);
                    break;
                default:
                    value = RecordField((byte*)pRecord + 36 + n / 8 * 1152, ofs, PipeWKind[pParam.m_iType], ofs < 128 ? 16 : ofs < 288 ? 20 : 60, n % 8);
                    break;
            }
            return RecordOpcValue(value, IsMaster, IsArch, pRecord);
        }

        public unsafe OpcValue CalcOpcValueByItem4WarmInput(CCalcOpcValueParam pParam, TModbusDataRecord_WarmExt* pRecord, int IsMaster, int IsArch)
        {
            int n = pParam.m_ItemNumber, ofs = WarmInputOfs[pParam.m_iType];
            object value = RecordField((byte*)pRecord + 36 + n / 8 * 1152, ofs, WarmInputKind[pParam.m_iType], ofs < 480 ? 24 : ofs < 608 ? 6 : 60, n % 8);
            return RecordOpcValue(value, IsMaster, IsArch, pRecord);
        }

        /// <summary>
        /// Gas pipe N is the one whose display number in the configuration is N; a pipe that is not
        /// configured has no value (Null quality).
        /// </summary>
        public unsafe OpcValue CalcOpcValueByItem4PipeG(CCalcOpcValueParam pParam, TModbusDataRecord_GasExt* pRecord, int IsMaster, int IsArch)
        {
            int pos = GetGasPipeIndByDispNumber(pParam.m_ItemNumber), ofs = PipeGOfs[pParam.m_iType];
            object value;
            if (pParam.m_iType == (int)PIPE_G.DATE_TIME)
            {
                value = GetDateTimeOpcValue(*(TChrono*)pRecord);
            }
            else if (pos < 0)
            {
                return new OpcValue(0, OpcQuality.Null, DateTime.Now);
            }
            else
            {
                value = RecordField((byte*)pRecord + 36 + pos / 8 * 536, ofs, PipeGKind[pParam.m_iType], ofs < 192 ? 48 : ofs < 264 ? 18 : ofs < 472 ? 32 : 8, pos / 2 % 4);
            }
            return RecordOpcValue(value, IsMaster, IsArch, pRecord);
        }

        /// <summary>
        /// Value (float) and the three NS words of external parameter N of the warm or gas record.
        /// </summary>
        public unsafe OpcValue CalcOpcValueByItem4ExtPar(CCalcOpcValueParam pParam, TModbusDataRecord_WarmExt* pRecordW, TModbusDataRecord_GasExt* pRecordG, int IsMaster, int IsArch, bool IsWarm)
        {
            int n = pParam.m_ItemNumber, t = pParam.m_iType;
            byte* rec = IsWarm ? (byte*)pRecordW : (byte*)pRecordG;
            int ofs = (IsWarm ? 528 : 264) + (t == 0 ? 0 : 30 + t * 2);
            object value = RecordField(rec + 36 + n / 8 * (IsWarm ? 1152 : 536), ofs, t == 0 ? 'f' : 'u', t == 0 ? 4 : 6, n % 8);
            return RecordOpcValue(value, IsMaster, IsArch, rec);
        }

        private unsafe OpcValue RecordValue(CCalcOpcValueParam pParam, BIG_SOURCE_NAME source, byte* pRecord)
        {
            switch (source)
            {
                case BIG_SOURCE_NAME.PIPE_W:
                    return CalcOpcValueByItem4PipeW(pParam, (TModbusDataRecord_WarmExt*)pRecord, 1, 1);
                case BIG_SOURCE_NAME.WARM_INPUT_W:
                    return CalcOpcValueByItem4WarmInput(pParam, (TModbusDataRecord_WarmExt*)pRecord, 1, 1);
                case BIG_SOURCE_NAME.PIPE_G:
                    return CalcOpcValueByItem4PipeG(pParam, (TModbusDataRecord_GasExt*)pRecord, 1, 1);
                default:
                    return CalcOpcValueByItem4ExtPar(pParam, (TModbusDataRecord_WarmExt*)pRecord, (TModbusDataRecord_GasExt*)pRecord, 1, 1, source == BIG_SOURCE_NAME.EXT_PAR_W);
            }
        }

        private COPCValueArray[] ValuesOf(BIG_SOURCE_NAME source)
        {
            switch (source)
            {
                case BIG_SOURCE_NAME.PIPE_W: return m_pOPCValuesCollection.m_pCurrentRecordPipeW;
                case BIG_SOURCE_NAME.WARM_INPUT_W: return m_pOPCValuesCollection.m_pCurrentRecordWarmInput;
                case BIG_SOURCE_NAME.PIPE_G: return m_pOPCValuesCollection.m_pCurrentRecordPipeG;
                case BIG_SOURCE_NAME.EXT_PAR_W: return m_pOPCValuesCollection.m_pCurrentRecordExtParW;
                case BIG_SOURCE_NAME.EXT_PAR_G: return m_pOPCValuesCollection.m_pCurrentRecordExtParG;
                default: return null;
            }
        }

        /// <summary>
        /// Archive records carry the time of their record, current values the time of reading; a
        /// value without link is not valid (Timeout quality).
        /// </summary>
        private unsafe OpcValue RecordOpcValue(object value, int IsMaster, int IsArch, void* pRecord)
        {
            return new OpcValue(value, IsMaster != 0 ? OpcQuality.Good : OpcQuality.Timeout, IsArch != 0 ? CCmpChronology.TChronoToDateTime((TChrono*)pRecord) : DateTime.Now);
        }

        private static unsafe object RecordField(byte* pBlock, int Ofs, char Kind, int Stride, int Unit)
        {
            byte* p = pBlock + Ofs + Unit * Stride;
            return Kind == 'f' ? *(float*)p : Kind == 'u' ? (object)*(ushort*)p : *(double*)p;
        }

        /// <summary>
        /// Turns Cnt fields of Size bytes from the device's order into the host's (little endian):
        /// the image's flags at +6 (bytes) and +7 (words) are 0 for big endian.
        /// </summary>
        private unsafe void ToHost(byte* p, int Size, int Cnt)
        {
            for (; Cnt > 0; Cnt--, p += Size)
            {
                for (int i = 0; i < Size && ((byte*)m_pAll)[6] == 0; i += 2)
                {
                    CGlobals.ReverseBytes(p + i, 2);
                }
                if (((byte*)m_pAll)[7] == 0)
                {
                    CGlobals.SwapWords(p, (byte)(Size / 2));
                }
            }
        }

        /// <summary>
        /// Reads a record into a scratch copy and turns it into host order there before it takes
        /// the place of the one the item values are got from on the timer thread.
        /// </summary>
        private unsafe int ReadRecord(int Reg, int Regs, byte* pRecord, int IsWarm)
        {
            byte[] scratch = new byte[Regs * 2];
            fixed (byte* p = scratch)
            {
                if (m_ModbusManager.ReadRegisters((ushort)Reg, Regs, p) == 0)
                {
                    return 0;
                }
                RecordToHost(p, IsWarm);
                Module1.memcpy(pRecord, p, (uint)scratch.Length);
            }
            return 1;
        }

        private unsafe void RecordToHost(byte* pRecord, int IsWarm)
        {
            short[] fields = IsWarm != 0 ? WarmFields : GasFields;
            for (int m = 0; m < 4; m++)
            {
                byte* block = pRecord + 36 + m * (IsWarm != 0 ? 1152 : 536);
                for (int f = 0; f < fields.Length; f += 3)
                {
                    ToHost(block + fields[f], fields[f + 1], fields[f + 2]);
                }
                for (int i = 0; i < 8 && IsWarm != 0; i++)
                {
                    ToHost(block + 608 + i * 60, 8, 2);
                    ToHost(block + 624 + i * 60, 4, 1);
                    ToHost(block + 628 + i * 60, 8, 5);
                }
            }
        }

        private static void SetKnown(COPCValueArray[] Arrays)
        {
            foreach (COPCValueArray array in Arrays)
            {
                array.SetIsUnknown(0);
                array.SetIsMustUpdate(1);
            }
        }

        /// <summary>
        /// Archive info entry k (8 bytes: IndexToWrite, MaxRecCnt, a spare word, IsLoop, a spare
        /// byte): 0-4 the warm hour, daily, month, decade and register archives at 0x6fc4, 5-9 the
        /// gas ones at 0x70c4, 10-11 the change and admin-event logs at 0x72e4.
        /// </summary>
        private unsafe byte* ArchInfo(int k)
        {
            return (byte*)m_pAll + OfsArchInfo + (k < 5 ? k * 8 : k < 10 ? 0x100 + (k - 5) * 8 : 0x320 + (k - 10) * 8);
        }

        private static int RecordRegs(int k)
        {
            return k < 5 ? 2322 : k < 10 ? 1090 : 38;
        }

        /// <summary>
        /// The archives lie back to back from register 0x6600 in the order of ArchInfo, each its
        /// MaxRecCnt records, record No of archive k at its place No.
        /// </summary>
        private unsafe int ArchRegister(int k, int No)
        {
            int reg = RegArchives + No * RecordRegs(k);
            for (int i = 0; i < k; i++)
            {
                reg += *(ushort*)(ArchInfo(i) + 2) * RecordRegs(i);
            }
            return reg;
        }

        private unsafe TArchRange* ArchRange(UNIT_TYPE UnitType, int UnitNo, ARCHIVE_TYPE ArchType)
        {
            return (TArchRange*)m_pArchRangeStruct + (((int)UnitType * 32 + UnitNo) * 6 + (int)ArchType);
        }

        private CRecordCollectionWarm WarmArchive(ARCHIVE_TYPE ArchType)
        {
            CArchiveManager m = m_pArchiveManager;
            return ArchType == ARCHIVE_TYPE.ARCHIVE_HOUR ? m.m_pHourArchRecordW : ArchType == ARCHIVE_TYPE.ARCHIVE_DAILY ? m.m_pDailyArchRecordW : ArchType == ARCHIVE_TYPE.ARCHIVE_MONTH ? m.m_pMonthArchRecordW : ArchType == ARCHIVE_TYPE.ARCHIVE_DEC ? m.m_pDecArchRecordW : m.m_pRegisterArchRecordW;
        }

        private CRecordCollectionGas GasArchive(ARCHIVE_TYPE ArchType)
        {
            CArchiveManager m = m_pArchiveManager;
            return ArchType == ARCHIVE_TYPE.ARCHIVE_HOUR ? m.m_pHourArchRecordG : ArchType == ARCHIVE_TYPE.ARCHIVE_DAILY ? m.m_pDailyArchRecordG : ArchType == ARCHIVE_TYPE.ARCHIVE_MONTH ? m.m_pMonthArchRecordG : ArchType == ARCHIVE_TYPE.ARCHIVE_DEC ? m.m_pDecArchRecordG : m.m_pRegisterArchRecordG;
        }

        private CArchiveRecordBankParent LogBank(int k)
        {
            return k == 10 ? (CArchiveRecordBankParent)m_pArchiveManager.m_pArchiveChangeBd : m_pArchiveManager.m_pArchiveAdminEvent;
        }

        /// <summary>
        /// The report day of the month (byte +1030 of the work base's configuration): the month
        /// archive's records are dated on it and the decade archive's on the days CalcMasOtchDay
        /// derives from it.
        /// </summary>
        private unsafe byte ReportDay
        {
            get { return ((byte*)m_pAll)[OfsConfig + m_WorkDataBase * 0x1000 + 1030]; }
        }

        /// <summary>
        /// Minutes between the register archive's records (word +2108 of the work base's
        /// configuration).
        /// </summary>
        private unsafe ushort RegisterPeriod
        {
            get { return *(ushort*)((byte*)m_pAll + OfsConfig + m_WorkDataBase * 0x1000 + 2108); }
        }

        private static TChrono ToChrono(DateTime Time)
        {
            TChrono chrono;
            chrono.Day = (byte)Time.Day;
            chrono.Month = (byte)Time.Month;
            chrono.Year = (byte)(Time.Year - 2000);
            chrono.Hour = (byte)Time.Hour;
            chrono.Min = (byte)Time.Minute;
            chrono.Sec = (byte)Time.Second;
            return chrono;
        }
    }
}
