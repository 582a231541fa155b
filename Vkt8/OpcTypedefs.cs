/*
 * Keeps the per-tag state of OPC values and the unmanaged buffers that hold records read from a
 * device's archives and logs. COpcValueWithProp holds one value and its flags, COPCValueArray
 * groups them, and COPCValuesCollection builds a fixed tree of such arrays that Clear resets all
 * at once. CRecordCollectionWarm and CRecordCollectionGas keep, in parallel buffers, a record and
 * the date it was read for: a caller takes a slot from GetFreeRecord, fills it, then calls
 * AddRecord with its date. The two record banks index records by number, with a zeroed "available"
 * byte and date per slot. CArchiveManager creates and clears all of these together, and the native
 * buffers are freed only through the Dispose methods.
 */
using System;
using System.Runtime.InteropServices;
using InSAT.OPC;
using InSAT.MasterOPC;
using InSAT.MasterOpc.Common;

namespace Vkt8
{
    /// <summary>
    /// One OPC value together with the flags that drive its update; the value reference is null
    /// until something assigns it.
    /// </summary>
    public class  COpcValueWithProp
    {
    public InSAT.OPC.OpcValue m_pOPCValue;
    public int m_IsMustUpdate;
    public int m_IsConnected;
    public int m_IsUnknown;

 	public COpcValueWithProp()
     {
        m_pOPCValue = null;
        Clear();
     }


    /// <summary>
    /// Puts the entry back in its startup state: connection -1, must-update 1, unknown 1, and no
    /// value. The constructor runs this too, so a new entry and a cleared one look the same.
    /// </summary>
    public void Clear()
    {
        m_IsConnected = -1;
        m_IsMustUpdate = 1;//необходимо читать тег пакетным чтением (при запуске)
        m_IsUnknown = 1; //1 - неизвестно
        m_pOPCValue = null;
    }
    }

    /// <summary>
    /// A fixed number of value entries. m_ArraySize keeps the size the array was created with, and
    /// nothing here resizes the array.
    /// </summary>
    public class COPCValueArray
    {
        public int m_ArraySize;
        public COpcValueWithProp[] m_pOPCValueWithProp;

        /// <summary>
        /// A size of 0 gives an empty array, so Clear and the Set methods do nothing; a negative
        /// size makes the array creation throw before Clear runs.
        /// </summary>
        public COPCValueArray(int array_size)
        {
            m_ArraySize = array_size;
            m_pOPCValueWithProp = new COpcValueWithProp[array_size];
            Clear();
        }


        /// <summary>
        /// Puts a brand-new entry in every slot rather than resetting the old ones. A reference a
        /// caller kept to an earlier entry no longer belongs to the array afterwards.
        /// </summary>
        public void Clear()
        {
            if(m_pOPCValueWithProp != null)
                for (int i = 0; i < m_pOPCValueWithProp.Length; i++)
                {
                    m_pOPCValueWithProp[i] = new COpcValueWithProp();
                    m_pOPCValueWithProp[i].Clear();
                }
        }

        /// <summary>
        /// Copies the flag into every entry. This relies on every slot being filled, which the
        /// constructor does through Clear.
        /// </summary>
        public void SetIsMustUpdate(int IsMustUpdate)
        {
            for (int i = 0; i < m_pOPCValueWithProp.Length; i++)
	    {
                m_pOPCValueWithProp[i].m_IsMustUpdate = IsMustUpdate;
	    }
        }

        /// <summary>
        /// Same pattern as SetIsMustUpdate, for the unknown flag of every entry.
        /// </summary>
        public void SetIsUnknown(int IsUnknown)
        {
            for (int i = 0; i < m_pOPCValueWithProp.Length; i++)
            {
                m_pOPCValueWithProp[i].m_IsUnknown = IsUnknown;
            }
        }
    }

    /// <summary>
    /// A fixed set of value arrays, one group per kind of device data. Each field is an array of
    /// COPCValueArray, so a value is addressed by group index, then entry index.
    /// </summary>
    public class COPCValuesCollection
    {
            public COPCValueArray[] m_pDeviceInfo;
            public COPCValueArray[] m_pCommon;
            public COPCValueArray[] m_pCurrentRecordPipeW;
            public COPCValueArray[] m_pCurrentRecordWarmInput;
            public COPCValueArray[] m_pCurrentRecordPipeG;
            public COPCValueArray[] m_pCurrentRecordExtParW;
            public COPCValueArray[] m_pCurrentRecordExtParG;

            /// <summary>
            /// Resets every entry in every group through COPCValueArray.Clear. Group and array
            /// sizes stay as the constructor built them, and each array gets new entry objects.
            /// </summary>
            public void Clear()
            {
                int i;
                for (i = 0; i < m_pDeviceInfo.Length; i++)
                {
                    m_pDeviceInfo[i].Clear();
                }
                for (i = 0; i < m_pCommon.Length; i++)
                {
                    m_pCommon[i].Clear();
                }

                for (i = 0; i < m_pCurrentRecordPipeW.Length; i++)
                {
                    m_pCurrentRecordPipeW[i].Clear();
                }

                for (i = 0; i < m_pCurrentRecordWarmInput.Length; i++)
                {
                    m_pCurrentRecordWarmInput[i].Clear();
                }

                for (i = 0; i < m_pCurrentRecordPipeG.Length; i++)
                {
                    m_pCurrentRecordPipeG[i].Clear();
                }

                for (i = 0; i < m_pCurrentRecordExtParW.Length; i++)
                {
                    m_pCurrentRecordExtParW[i].Clear();
                }


                for (i = 0; i < m_pCurrentRecordExtParG.Length; i++)
                {
                    m_pCurrentRecordExtParG[i].Clear();
                }
            }

        /// <summary>
        /// Builds each group with fixed sizes. The variable t holds the number of arrays in the
        /// group about to be built, and it is reused from group to group.
        /// </summary>
        public COPCValuesCollection()
            {
            int i;
            int t = 0;
            t = 6;
            m_pDeviceInfo = new COPCValueArray[t];
            for (i = 0; i < t; i++)
                m_pDeviceInfo[i] = new COPCValueArray(1);
            t = 1;
            m_pCommon = new COPCValueArray[t];
            for (i = 0; i < t; i++)
                m_pCommon[i] = new COPCValueArray(1);
            // Index 0 gets a single entry and indexes 1 to 18 get 32 each, so this group holds 1 +
            // 18 * 32 = 577 entries.
            t = 19;
            m_pCurrentRecordPipeW = new COPCValueArray[t];
            for (i = 0; i < t; i++)
                switch (i)
                {
                    case 0:
                        m_pCurrentRecordPipeW[i] = new COPCValueArray(1);
                        break;
                    default:
                        if (i <= 18)
                            m_pCurrentRecordPipeW[i] = new COPCValueArray(32);
                        else
                            Globals.CGlobals.ThrowFunction("Ошибка при создании коллекции значений!", null);
                        break;
                }
            // All ten arrays in this group hold 32 entries, 320 in all.
            t = 10;
            m_pCurrentRecordWarmInput = new COPCValueArray[t];
            for (i = 0; i < t; i++)
                switch (i)
                {
                    default:
                        m_pCurrentRecordWarmInput[i] = new COPCValueArray(32);
                        break;
                }
            // Index 0 gets a single entry and indexes 1 to 25 get 16 each, so this group holds 1 +
            // 25 * 16 = 401 entries.
            t = 26;
            m_pCurrentRecordPipeG = new COPCValueArray[t];
            for (i = 0; i < t; i++)
                switch (i)
                {
                    case 0:
                        m_pCurrentRecordPipeG[i] = new COPCValueArray(1);
                        break;
                    default:
                        if (i <= 25)
                            m_pCurrentRecordPipeG[i] = new COPCValueArray(16);
                        else
                            Globals.CGlobals.ThrowFunction("Ошибка при создании коллекции значений!", null);
                        break;
                }
            // The two extended-parameter groups share the count of 4 and are filled in the same
            // loop, each with 32 entries per array.
            t = 4;
            m_pCurrentRecordExtParW = new COPCValueArray[t];
            m_pCurrentRecordExtParG = new COPCValueArray[t];

            for (i = 0; i < t; i++)
                switch (i)
                {
                    default:
                        m_pCurrentRecordExtParW[i] = new COPCValueArray(32);
                        m_pCurrentRecordExtParG[i] = new COPCValueArray(32);
                        break;
                }
        }

    }

    /// <summary>
    /// Parameters that name a value to work on. The constructor zeroes or nulls every field, so
    /// m_pOPCValueArray and m_pKind stay null until a caller assigns them.
    /// </summary>
    public class CCalcOpcValueParam
    {
        public int m_iType;
        public int m_ItemNumber;
        public string m_pKind;
        public COPCValueArray[] m_pOPCValueArray;
        public int m_IsArch;

        public CCalcOpcValueParam()
        {
            m_iType = 0;            
            m_ItemNumber = 0;            
            m_pKind = null;            
            m_pOPCValueArray = null;            
            m_IsArch = 0;
        }
    }

    /// <summary>
    /// A plain holder of fields with no behaviour or constructor. Reference fields start null,
    /// numbers start at zero and the DateTime fields start at DateTime's default.
    /// </summary>
    public class THDAParams
    {
        public byte m_IsMustRead;
        public byte m_IsMustUpdate;
        public System.Collections.ArrayList m_pOPCValues;
        public System.DateTime m_StartTime;
        public System.DateTime m_EndTime;
        public UInt16 m_ArchType;
        public UInt16 m_FileNo; 
        public UInt16 m_RecNo; 
        public System.DateTime m_Date4Write;
        public int m_iBigSourceName;
        public int m_iType;
        public int m_ItemNumber;
        public string m_pKind;
        public int m_IsWarm;
        public byte m_IsAdvise;
        public byte m_IsHDAMandatoryFinished;
        public byte m_IsAdvisingNow;
        public int m_LastHDAIdxOfRec;
        public System.DateTime m_LastHDATime;
        public UNIT_TYPE m_UnitType;       
    }

    /// <summary>
    /// A bounded set of records held in native memory, each matched by index with the date it was
    /// read for. Slots 0 to m_CurRecCnt - 1 are in use; slots from m_CurRecCnt up to m_MaxRecCnt -
    /// 1 hold whatever was last written there.
    /// </summary>
    public class CRecordCollectionWarm : IDisposable
    {
        private int m_MaxRecCnt;
        private int m_CurRecCnt;

        private unsafe TModbusDataRecord_WarmExt* m_pCollection;
        // The date each record was read for.
        private unsafe TChrono* m_pDate;
        /// <summary>
        /// The record buffer gets 0x1228 bytes per record. 924046 is the largest count whose
        /// product with 0x1228 still fits in uint (924046 * 4648 = 4294965808). Larger counts, and
        /// negative ones that cast to huge uint values, ask for uint.MaxValue bytes instead.
        /// </summary>
        public unsafe CRecordCollectionWarm(int MaxRecCnt)
        {
            m_CurRecCnt = 0;
            m_MaxRecCnt = MaxRecCnt;
            uint num;
            if ((uint)MaxRecCnt <= 924046)
            {
                num = (uint)(MaxRecCnt * 0x1228);
            }
            else
            {
                num = uint.MaxValue;
            }
            this.m_pCollection = (TModbusDataRecord_WarmExt*)Module1.@new(num);
            // The date buffer gets 6 bytes per record, and this product is not tested against
            // uint's range.
            this.m_pDate = (TChrono*)Module1.@new((uint)MaxRecCnt * 6);
        }

        /// <summary>
        /// The record read for pDate, or null if there is none.
        /// </summary>
        public unsafe TModbusDataRecord_WarmExt* GetRecordByDate(TChrono* pDate)
        {
            // A linear search over the slots in use only. It compares 6 bytes of each stored date
            // with pDate and returns the first match, so if the same date was added twice the
            // earlier record wins.
            for (int i = 0; i < m_CurRecCnt; i++)
            {
                if (Module1.memcmp(m_pDate + i, pDate, 6) == 0)
                {
                    return m_pCollection + i;
                }
            }
            return null;
        }

        /// <summary>
        /// The place for the next record, which AddRecord then counts; a full collection is cleared.
        /// </summary>
        public unsafe TModbusDataRecord_WarmExt* GetFreeRecord()
        {
            // A full collection starts over. For example, with MaxRecCnt 3 and three records
            // stored, Clear sets the count to 0 and slot 0 is returned. The old records stay in
            // memory but are no longer searched.
            if (m_CurRecCnt >= m_MaxRecCnt)
            {
                Clear();
            }
            return m_pCollection + m_CurRecCnt;
        }

        /// <summary>
        /// Stores the date at the current count, the same index GetFreeRecord just handed out, and
        /// then counts that record. Calling it without first calling GetFreeRecord skips the
        /// wrap-around test.
        /// </summary>
        public unsafe void AddRecord(TChrono* pDate)
        {
            m_pDate[m_CurRecCnt++] = *pDate;
        }

        /// <summary>
        /// Nulling m_pCollection makes a second call do nothing. The date buffer is released only
        /// inside this test.
        /// </summary>
        private unsafe void FreeCollection()
        {
            if (m_pCollection != null)
            {
                Module1.delete(m_pCollection);
                m_pCollection = null;
                m_CurRecCnt = 0;
                Module1.delete(m_pDate);
            }
        }

        public void Clear()
        {
            m_CurRecCnt = 0;
        }

        public int GetMaxRecCnt()
        {
            return this.m_MaxRecCnt;
        }
        public int GetCurRecCnt()
        {
            return this.m_CurRecCnt;
        }

        /// <summary>
        /// Buffers are released only when b is true, which only Dispose() passes here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
               FreeCollection();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

    }

    /// <summary>
    /// Works like CRecordCollectionWarm, with gas records of 0x888 bytes each; the search,
    /// wrap-around and AddRecord steps are the same.
    /// </summary>
    public class CRecordCollectionGas : IDisposable
    {
        private int m_MaxRecCnt;
        private int m_CurRecCnt;
        private unsafe TModbusDataRecord_GasExt* m_pCollection;
        // The date each record was read for.
        private unsafe TChrono* m_pDate;

        /// <summary>
        /// 1966560 is the largest count whose product with 0x888 fits in uint (1966560 * 2184 =
        /// 4294967040). Beyond that, or for negative counts, uint.MaxValue bytes are requested.
        /// </summary>
        public unsafe CRecordCollectionGas(int MaxRecCnt)
        {
            m_CurRecCnt = 0;
            m_MaxRecCnt = MaxRecCnt;
            uint num;
            if ((uint)MaxRecCnt <= 1966560)
            {
                num = (uint)(MaxRecCnt * 0x888);
            }
            else
            {
                num = uint.MaxValue;
            }
            this.m_pCollection = (TModbusDataRecord_GasExt*)Module1.@new(num);
            this.m_pDate = (TChrono*)Module1.@new((uint)MaxRecCnt * 6);
        }

        /// <summary>
        /// The record read for pDate, or null if there is none.
        /// </summary>
        public unsafe TModbusDataRecord_GasExt* GetRecordByDate(TChrono* pDate)
        {
            for (int i = 0; i < m_CurRecCnt; i++)
            {
                if (Module1.memcmp(m_pDate + i, pDate, 6) == 0)
                {
                    return m_pCollection + i;
                }
            }
            return null;
        }

        /// <summary>
        /// The place for the next record, which AddRecord then counts; a full collection is cleared.
        /// </summary>
        public unsafe TModbusDataRecord_GasExt* GetFreeRecord()
        {
            // When the collection is full, the count goes back to 0 and slot 0 is reused, as in
            // the warm collection.
            if (m_CurRecCnt >= m_MaxRecCnt)
            {
                Clear();
            }
            return m_pCollection + m_CurRecCnt;
        }

        /// <summary>
        /// Pairs the date with the slot GetFreeRecord returned, then advances the count.
        /// </summary>
        public unsafe void AddRecord(TChrono* pDate)
        {
            m_pDate[m_CurRecCnt++] = *pDate;
        }
        private unsafe void FreeCollection()
        {
            if (m_pCollection != null)
            {
                Module1.delete(m_pCollection);
                m_pCollection = null;
                m_CurRecCnt = 0;
                Module1.delete(m_pDate);
            }
        }

        public void Clear()
        {
            m_CurRecCnt = 0;
        }

        public int GetMaxRecCnt()
        {
            return this.m_MaxRecCnt;
        }
        public int GetCurRecCnt()
        {
            return this.m_CurRecCnt;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
                FreeCollection();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// The common contract for record banks: records addressed by number, each with an availability
    /// value and a date. Derived banks free their own buffers in their Dispose(bool) and then chain
    /// to this Dispose.
    /// </summary>
    public abstract class CArchiveRecordBankParent : IDisposable
    {
        public abstract void Clear();

        public abstract void ClearRecordNo(int No);
        public abstract int IsRecordAvalible(int No);
        public abstract unsafe TChrono* GetDate(TChrono* p0, int No);
                
        public abstract unsafe void* GetPtrOnRecordNo(int No);

        public CArchiveRecordBankParent()
        {
        }
        /// <summary>
        /// There is nothing to release at this level, so this is empty.
        /// </summary>
        private void FreeResources()
        {
        }

        protected  virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
                FreeResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A bank of change records. It keeps three parallel native buffers of m_MaxRecCnt slots:
    /// 0x4C-byte records, one availability byte per slot, and 6-byte dates.
    /// </summary>
    public class CArchiveChangeBdRecordBank : CArchiveRecordBankParent
    {
        public int m_MaxRecCnt;
        public unsafe TModbusChangeBdRecord* m_pRecord;
        public unsafe byte* m_pIsAvalible;
        public unsafe TChrono* m_pDate;


        /// <summary>
        /// The flag is set only after every allocation and Clear have finished. If any step throws,
        /// the finally block runs the parent's Dispose(true) before the exception leaves the
        /// constructor.
        /// </summary>
        public unsafe CArchiveChangeBdRecordBank(int MaxRecCnt)
        {
            bool calledStaticInitializers = false;

            try
            {
                this.m_MaxRecCnt = MaxRecCnt;
                uint num;
                // 56512727 * 0x4C = 4294967252, the largest such product that fits in uint. A
                // larger or negative count asks for uint.MaxValue bytes.
                if ((uint)this.m_MaxRecCnt <= 56512727)
                {
                    num = (uint)(this.m_MaxRecCnt * 0x4C);
                }
                else
                {
                    num = uint.MaxValue;
                }
                this.m_pRecord = (TModbusChangeBdRecord*)Module1.@new(num);
                this.m_pIsAvalible = (byte*)Module1.@new((uint)this.m_MaxRecCnt);
                uint num3;
                // 715827882 * 6 = 4294967292, the same bound applied to the 6-byte dates.
                if ((uint)this.m_MaxRecCnt <= 715827882)
                {
                    num3 = (uint)(this.m_MaxRecCnt * 6);
                }
                else
                {
                    num3 = uint.MaxValue;
                }
                this.m_pDate = (TChrono*)Module1.@new(num3);
                // Zeroing here means every slot starts with availability 0 and a zeroed date.
                this.Clear();
                calledStaticInitializers = true;
            }
            finally
            {
                if (!calledStaticInitializers)
                {
                    base.Dispose(true);
                }
            }
        }
        /// <summary>
        /// Zeroes all three buffers, skipping any that is null, so every slot reads as not
        /// available.
        /// </summary>
        public override unsafe void Clear()
        {
            if (this.m_pRecord != null)
            {
                Module1.memset(this.m_pRecord, 0, (uint)(this.m_MaxRecCnt * 0x4C));
            }
            if (this.m_pIsAvalible != null)
            {
                Module1.memset(this.m_pIsAvalible, 0, (uint)this.m_MaxRecCnt);
            }
            if (this.m_pDate != null)
            {
                Module1.memset(this.m_pDate, 0, (uint)(this.m_MaxRecCnt * 6));
            }
        }
        /// <summary>
        /// Does nothing if any buffer is missing or No is at or past m_MaxRecCnt. Otherwise it
        /// zeroes one slot in each buffer: for No = 2, record bytes 152 to 227, flag byte 2 and
        /// date bytes 12 to 17.
        /// </summary>
        public override unsafe void ClearRecordNo(int No)
        {
            if (this.m_pRecord == null)
            {

            }
            else if (this.m_pIsAvalible == null)
            {

            }
            else if (this.m_pDate == null)
            {

            }
            else if (No >= this.m_MaxRecCnt)
            {

            }
            else
            {
                Module1.memset((byte*)this.m_pRecord + No * 0x4C, 0, 0x4Cu);
                *(this.m_pIsAvalible + No) = 0;
                Module1.memset((byte*)this.m_pDate + No * 6, 0, 6u);
            }
        }
        /// <summary>
        /// Returns 0 when any buffer is missing or No is at or past the end. Otherwise it returns
        /// the stored byte, which Clear and ClearRecordNo set to 0.
        /// </summary>
        public override unsafe int IsRecordAvalible(int No)
        {
            if (this.m_pRecord == null)
            {
                return 0;
            }
            if (this.m_pIsAvalible == null)
            {
                return 0;
            }
            if (this.m_pDate == null)
            {
                return 0;
            }
            if (No >= this.m_MaxRecCnt)
            {
                return 0;
            }
            return (int)(*(this.m_pIsAvalible + No));
        }

        /// <summary>
        /// Returns the slot's address whether or not the slot is marked available; for No = 3 that
        /// is 228 bytes into the record buffer.
        /// </summary>
        public override unsafe void* GetPtrOnRecordNo(int No)
        {
            if (this.m_pRecord == null)
            {
                return null;
            }
            if (this.m_pIsAvalible == null)
            {
                return null;
            }
            if (this.m_pDate == null)
            {
                return null;
            }
            if (No >= this.m_MaxRecCnt)
            {
                return null;
            }
            return (byte*)this.m_pRecord + No * 0x4C;
        }
        /// <summary>
        /// Copies the stored date into the caller's p0 and returns p0, so the call can be used
        /// inline. It returns null, leaving p0 untouched, when the date buffer is missing or No is
        /// too large.
        /// </summary>
        public override unsafe TChrono* GetDate(TChrono* p0, int No)
        {
            if (this.m_pDate == null || No >= this.m_MaxRecCnt)
            {
                return null;
            }
            *p0 = *(this.m_pDate + No);
            return p0;
        }
        /// <summary>
        /// Each pointer is nulled after release, so a repeated call skips it, and Clear and the
        /// accessors then see null and do nothing.
        /// </summary>
        private unsafe void FreeRecords()
        {
            if (this.m_pRecord != null)
            {
                Module1.delete(this.m_pRecord);
                this.m_pRecord = null;
            }
            if (this.m_pIsAvalible != null)
            {
                Module1.delete(this.m_pIsAvalible);
                this.m_pIsAvalible = null;
            }
            if (this.m_pDate != null)
            {
                Module1.delete(this.m_pDate);
                this.m_pDate = null;
            }
        }

        /// <summary>
        /// The finally block makes sure the parent's Dispose runs even if releasing a buffer
        /// throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
                try
                {
                    FreeRecords();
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

    /// <summary>
    /// Same layout and 0x4C-byte stride as CArchiveChangeBdRecordBank, holding admin event records
    /// instead.
    /// </summary>
    public class CArchiveAdminEventRecordBank : CArchiveRecordBankParent
    {
        public int m_MaxRecCnt;
        public unsafe TModbusAdminRecord* m_pRecord;
        public unsafe byte* m_pIsAvalible;
        public unsafe TChrono* m_pDate;


        /// <summary>
        /// Same guarded construction: if any allocation or Clear throws, the parent's Dispose(true)
        /// runs before the exception leaves.
        /// </summary>
        public unsafe CArchiveAdminEventRecordBank(int MaxRecCnt)
        {
            bool calledStaticInitializers = false;

            try
            {
                this.m_MaxRecCnt = MaxRecCnt;
                uint num;
                if ((uint)this.m_MaxRecCnt <= 56512727)
                {
                    num = (uint)(this.m_MaxRecCnt * 0x4C);
                }
                else
                {
                    num = uint.MaxValue;
                }
                this.m_pRecord = (TModbusAdminRecord*)Module1.@new(num);
                this.m_pIsAvalible = (byte*)Module1.@new((uint)this.m_MaxRecCnt);
                uint num3;
                if ((uint)this.m_MaxRecCnt <= 715827882)
                {
                    num3 = (uint)(this.m_MaxRecCnt * 6);
                }
                else
                {
                    num3 = uint.MaxValue;
                }
                this.m_pDate = (TChrono*)Module1.@new(num3);
                this.Clear();
                calledStaticInitializers = true;
            }
            finally
            {
                if (!calledStaticInitializers)
                {
                    base.Dispose(true);
                }
            }
        }
        public override unsafe void Clear()
        {
            if (this.m_pRecord != null)
            {
                Module1.memset(this.m_pRecord, 0, (uint)(this.m_MaxRecCnt * 0x4C));
            }
            if (this.m_pIsAvalible != null)
            {
                Module1.memset(this.m_pIsAvalible, 0, (uint)this.m_MaxRecCnt);
            }
            if (this.m_pDate != null)
            {
                Module1.memset(this.m_pDate, 0, (uint)(this.m_MaxRecCnt * 6));
            }
        }
        /// <summary>
        /// Does nothing when a buffer is missing or No is at or past m_MaxRecCnt; otherwise it
        /// zeroes the slot's record, flag and date.
        /// </summary>
        public override unsafe void ClearRecordNo(int No)
        {
            if (this.m_pRecord == null)
            {

            }
            else if (this.m_pIsAvalible == null)
            {

            }
            else if (this.m_pDate == null)
            {

            }
            else if (No >= this.m_MaxRecCnt)
            {

            }
            else
            {
                Module1.memset((byte*)this.m_pRecord + No * 0x4C, 0, 0x4Cu);
                *(this.m_pIsAvalible + No) = 0;
                Module1.memset((byte*)this.m_pDate + No * 6, 0, 6u);
            }
        }
        public override unsafe int IsRecordAvalible(int No)
        {
            if (this.m_pRecord == null)
            {
                return 0;
            }
            if (this.m_pIsAvalible == null)
            {
                return 0;
            }
            if (this.m_pDate == null)
            {
                return 0;
            }
            if (No >= this.m_MaxRecCnt)
            {
                return 0;
            }
            return (int)(*(this.m_pIsAvalible + No));
        }
        public override unsafe void* GetPtrOnRecordNo(int No)
        {
            if (this.m_pRecord == null)
            {
                return null;
            }
            if (this.m_pIsAvalible == null)
            {
                return null;
            }
            if (this.m_pDate == null)
            {
                return null;
            }
            if (No >= this.m_MaxRecCnt)
            {
                return null;
            }
            return (byte*)this.m_pRecord + No * 0x4C;
        }
        /// <summary>
        /// Fills the caller's p0 and returns it, or returns null without touching p0.
        /// </summary>
        public override unsafe TChrono* GetDate(TChrono* p0, int No)
        {
            if (this.m_pDate == null || No >= this.m_MaxRecCnt)
            {
                return null;
            }
            *p0 = *(this.m_pDate + No);
            return p0;
        }
        /// <summary>
        /// Releases each buffer once and nulls it.
        /// </summary>
        private unsafe void FreeRecords()
        {
            if (this.m_pRecord != null)
            {
                Module1.delete(this.m_pRecord);
                this.m_pRecord = null;
            }
            if (this.m_pIsAvalible != null)
            {
                Module1.delete(this.m_pIsAvalible);
                this.m_pIsAvalible = null;
            }
            if (this.m_pDate != null)
            {
                Module1.delete(this.m_pDate);
                this.m_pDate = null;
            }
        }

        /// <summary>
        /// Frees this bank's buffers and then, in the finally block, runs the parent's Dispose.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
                try
                {
                    FreeRecords();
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

    /// <summary>
    /// Owns one current record of each kind plus the archive collections and the two log banks.
    /// Every archive collection is created with RecCnt slots and both banks with LogCnt slots.
    /// </summary>
    public class CArchiveManager : IDisposable
    {
        public unsafe TModbusDataRecord_WarmExt* m_pCurrentRecordW;
        public unsafe TModbusDataRecord_GasExt* m_pCurrentRecordG;
        public CRecordCollectionWarm m_pHourArchRecordW;
        public CRecordCollectionGas m_pHourArchRecordG;
        public CRecordCollectionWarm m_pDailyArchRecordW;
        public CRecordCollectionGas m_pDailyArchRecordG;
        public CRecordCollectionWarm m_pMonthArchRecordW;
        public CRecordCollectionGas m_pMonthArchRecordG;
        public CRecordCollectionWarm m_pDecArchRecordW;
        public CRecordCollectionGas m_pDecArchRecordG;
        public CRecordCollectionWarm m_pRegisterArchRecordW;
        public CRecordCollectionGas m_pRegisterArchRecordG;
        public CArchiveChangeBdRecordBank m_pArchiveChangeBd;
        public CArchiveAdminEventRecordBank m_pArchiveAdminEvent;

        /// <summary>
        /// Every archive keeps up to RecCnt records it has read, each log up to LogCnt entries.
        /// </summary>
        public unsafe CArchiveManager(int RecCnt, int LogCnt)
        {
            // The current-record buffers use the same 0x1228 and 0x888 byte sizes as one slot of
            // the warm and gas collections, and Clear zeroes them with those sizes.
            this.m_pCurrentRecordW = (TModbusDataRecord_WarmExt*)Module1.@new(0x1228u);
            this.m_pCurrentRecordG = (TModbusDataRecord_GasExt*)Module1.@new(0x888u);
            this.m_pHourArchRecordW = new CRecordCollectionWarm(RecCnt);
            this.m_pHourArchRecordG = new CRecordCollectionGas(RecCnt);
            this.m_pDailyArchRecordW = new CRecordCollectionWarm(RecCnt);
            this.m_pDailyArchRecordG = new CRecordCollectionGas(RecCnt);
            this.m_pMonthArchRecordW = new CRecordCollectionWarm(RecCnt);
            this.m_pMonthArchRecordG = new CRecordCollectionGas(RecCnt);
            this.m_pDecArchRecordW = new CRecordCollectionWarm(RecCnt);
            this.m_pDecArchRecordG = new CRecordCollectionGas(RecCnt);
            this.m_pRegisterArchRecordW = new CRecordCollectionWarm(RecCnt);
            this.m_pRegisterArchRecordG = new CRecordCollectionGas(RecCnt);
            this.m_pArchiveChangeBd = new CArchiveChangeBdRecordBank(LogCnt);
            this.m_pArchiveAdminEvent = new CArchiveAdminEventRecordBank(LogCnt);
            // Zeroes the current records and empties every collection and bank, so the manager
            // starts with no records stored.
            this.Clear();
        }

        /// <summary>
        /// Clears everything first, then releases only the two current-record buffers. The
        /// collections and banks are released through their own Dispose methods.
        /// </summary>
        private unsafe void  FreeCurrentRecords()
        {
            this.Clear();
            if (this.m_pCurrentRecordW != null)
            {
                Module1.delete(this.m_pCurrentRecordW);
                this.m_pCurrentRecordW = null;
            }
            if (this.m_pCurrentRecordG != null)
            {
                Module1.delete(this.m_pCurrentRecordG);
                this.m_pCurrentRecordG = null;
            }
        }
        /// <summary>
        /// Each member is checked for null before use, so this can run after FreeCurrentRecords has
        /// nulled the current-record pointers.
        /// </summary>
        public unsafe void Clear()
        {
            if (this.m_pCurrentRecordW != null)
            {
                Module1.memset(this.m_pCurrentRecordW, 0, 0x1228u);
            }
            if (this.m_pCurrentRecordG != null)
            {
                Module1.memset(this.m_pCurrentRecordG, 0, 0x888u);
            }
            if (this.m_pHourArchRecordW != null)
            {
                this.m_pHourArchRecordW.Clear();
            }
            if (this.m_pHourArchRecordG != null)
            {
                this.m_pHourArchRecordG.Clear();
            }
            if (this.m_pDailyArchRecordW != null)
            {
                this.m_pDailyArchRecordW.Clear();
            }
            if (this.m_pDailyArchRecordG != null)
            {
                this.m_pDailyArchRecordG.Clear();
            }
            if (this.m_pMonthArchRecordW != null)
            {
                this.m_pMonthArchRecordW.Clear();
            }
            if (this.m_pMonthArchRecordG != null)
            {
                this.m_pMonthArchRecordG.Clear();
            }
            if (this.m_pDecArchRecordW != null)
            {
                this.m_pDecArchRecordW.Clear();
            }
            if (this.m_pDecArchRecordG != null)
            {
                this.m_pDecArchRecordG.Clear();
            }
            if (this.m_pRegisterArchRecordW != null)
            {
                this.m_pRegisterArchRecordW.Clear();
            }
            if (this.m_pRegisterArchRecordG != null)
            {
                this.m_pRegisterArchRecordG.Clear();
            }
            if (this.m_pArchiveChangeBd != null)
            {
                this.m_pArchiveChangeBd.Clear();
            }
            if (this.m_pArchiveAdminEvent != null)
            {
                this.m_pArchiveAdminEvent.Clear();
            }
        }

        /// <summary>
        /// With b true this releases the current-record buffers. Only Dispose() passes true here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            if (b)
            {
                FreeCurrentRecords();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

    }
}
