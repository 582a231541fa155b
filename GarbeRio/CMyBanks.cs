/*
 * Keeps two fixed-capacity archive record banks in unmanaged memory, each made of three parallel
 * buffers indexed by record number: 92-byte records, one availability byte per record and a 6-byte
 * date per record. The constructor allocates and zeroes all three buffers. A slot's contents are
 * reached through GetPtrOnRecordNo, and SetRecordAvalible marks the slot present and stores its
 * date. ClearRecordNo and Clear reset entries. Dispose(true) frees the buffers and nulls the
 * pointers, after which the guarded accessors return 0 or null or do nothing.
 */
using TChrono = Vkt8.TChrono;
using System.Runtime.InteropServices;

namespace GarbeRio
{
    /// <summary>
    /// Bank for TModbusChangeBdRecord_SK264 entries, each in a 92-byte slot, so record No starts at
    /// byte offset No * 92.
    /// </summary>
    public class CArchiveChangeBdRecordBank : CArchiveRecordBankParent
    {
        public int m_MaxRecCnt; // Максимально допустимое количество записей
        /// <summary>
        /// Base of the record buffer, m_MaxRecCnt slots of 92 bytes each.
        /// </summary>
        public unsafe TModbusChangeBdRecord_SK264 * m_pRecord;
        public unsafe byte * m_pIsAvalible; // Указатель на массив признаков наличия записи
        /// <summary>
        /// One 6-byte TChrono per record, written by SetRecordAvalible and read by GetDate.
        /// </summary>
        public unsafe TChrono *m_pDate;
        public unsafe CArchiveChangeBdRecordBank(int MaxRecCnt)
        {
            // Stays false until every allocation and Clear succeed, so the finally block can tell
            // a failed construction from a normal one.
            bool fOk = false;

            try
            {
                // The size guards below cap the count at the largest value whose byte size still
                // fits in a uint (46684427 * 92 and 715827882 * 6 stay under uint.MaxValue), so a
                // larger count requests uint.MaxValue bytes instead of a wrapped-around small
                // size. For example, MaxRecCnt 100 gives 9200 record bytes, 100 flag bytes and 600
                // date bytes.
                m_MaxRecCnt = MaxRecCnt;
                // Выделяем память под записи
                m_pRecord = (TModbusChangeBdRecord_SK264 *)Module1.@new((uint)m_MaxRecCnt <= 46684427u ? (uint)(m_MaxRecCnt * 92) : uint.MaxValue);
                // Выделяем память под массив наличия записей
                m_pIsAvalible = (byte *)Module1.@new((uint)m_MaxRecCnt);
                // Выделяем память под массив времени записей
                m_pDate = (TChrono *)Module1.@new((uint)m_MaxRecCnt <= 715827882u ? (uint)(m_MaxRecCnt * 6) : uint.MaxValue);
                // Заполняем массивы нулями
                Clear();
                fOk = true;
    
            }
            finally
            {
                // If any step threw, the base class disposal runs before the exception leaves the
                // constructor.
                if (!fOk)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Zeroes all three buffers over the full capacity, marking every record absent; it checks
        /// no pointer for null, so the buffers must still be allocated.
        /// </summary>
        public override unsafe void Clear()
        {
            Module1.memset((void *)m_pRecord, 0, (uint)m_MaxRecCnt * 92);
            Module1.memset((void *)m_pIsAvalible, 0, (uint)m_MaxRecCnt);
            Module1.memset((void *)m_pDate, 0, (uint)m_MaxRecCnt * 6);
        }
        /// <summary>
        /// Resets a single slot; an index at or past capacity, or a bank whose buffers were
        /// released, leaves everything unchanged.
        /// </summary>
        public override unsafe void ClearRecordNo(int No)
        {
            if (m_pRecord == null ||
                m_pIsAvalible == null ||
                m_pDate == null || No >= m_MaxRecCnt)
                return;

            Module1.memset((void *)((byte *)m_pRecord + No * 92), 0, (uint)92);
            m_pIsAvalible[No] = 0;
            Module1.memset((void *)((byte *)m_pDate + No * 6), 0, (uint)6);
        }

        /// <summary>
        /// Gives 1 after SetRecordAvalible and 0 after a clear; an index at or past capacity and a
        /// released bank also give 0.
        /// </summary>
        public override unsafe int IsRecordAvalible(int No)
        {
            if (m_pRecord == null ||
                m_pIsAvalible == null ||
                m_pDate == null || No >= m_MaxRecCnt)
                return 0;

            return m_pIsAvalible[No];
        }

        /// <summary>
        /// Returns the start of slot No whether or not it is marked available, so the slot can be
        /// written through this pointer before SetRecordAvalible marks it.
        /// </summary>
        public override unsafe void *GetPtrOnRecordNo(int No)
        {
            if (m_pRecord == null ||
                m_pIsAvalible == null ||
                m_pDate == null || No >= m_MaxRecCnt)
                return null;

            return (byte *)m_pRecord + No * 92;

        }

        /// <summary>
        /// Copies the date of record No into the caller's buffer and returns that same pointer; it
        /// does no bounds or null check, so No must be below m_MaxRecCnt and the buffers must
        /// exist.
        /// </summary>
        public override unsafe TChrono* GetDate(TChrono* p0, int No)
        {
            *p0 = m_pDate[No];
            return p0;
        }

        /// <summary>
        /// Only sets the flag and the date; the record bytes are left as they are. It has the same
        /// precondition as GetDate.
        /// </summary>
        public override unsafe void SetRecordAvalible(int No, TChrono* pDate)
        {
            m_pIsAvalible[No] = 1;
            m_pDate[No] = *pDate;
        }

        /// <summary>
        /// Each pointer is nulled after freeing so the guarded accessors see a released bank rather
        /// than freed memory.
        /// </summary>
        unsafe void ReleaseBuffers()
        {
	        Module1.delete(m_pRecord);
	        m_pRecord = null;
	        Module1.delete(m_pIsAvalible);
	        m_pIsAvalible = null;
	        Module1.delete(m_pDate);
	        m_pDate = null;
        }

        /// <summary>
        /// With t true the buffers are released and the base disposal still runs through finally if
        /// the release throws; with t false only the base class disposal runs and the buffers stay
        /// as they are.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
        {
            if (t)
            {
                try
                {
                    ReleaseBuffers();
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
    /// Same layout and behaviour as CArchiveChangeBdRecordBank, but typed for
    /// TModbusAdminRecord_SK264 entries, still in 92-byte slots.
    /// </summary>
    public class CArchiveAdminEventRecordBank : CArchiveRecordBankParent
    {
        public int m_MaxRecCnt; // Максимально допустимое количество записей
        public unsafe TModbusAdminRecord_SK264* m_pRecord;
        public unsafe byte* m_pIsAvalible; // Указатель на массив признаков наличия записи
        public unsafe TChrono* m_pDate;
        public unsafe CArchiveAdminEventRecordBank(int MaxRecCnt)
        {
            bool fOk = false;

            try
            {
                // The same uint overflow guards as in the other bank apply to the allocations
                // below.
                m_MaxRecCnt = MaxRecCnt;
                // Выделяем память под записи
                m_pRecord = (TModbusAdminRecord_SK264 *)Module1.@new((uint)m_MaxRecCnt <= 46684427u ? (uint)(m_MaxRecCnt * 92) : uint.MaxValue);
                // Выделяем память под массив наличия записей
                m_pIsAvalible = (byte*)Module1.@new((uint)m_MaxRecCnt);
                // Выделяем память под массив времени записей
                m_pDate = (TChrono*)Module1.@new((uint)m_MaxRecCnt <= 715827882u ? (uint)(m_MaxRecCnt * 6) : uint.MaxValue);
                // Заполняем массивы нулями
                Clear();
                fOk = true;

            }
            finally
            {
                if (!fOk)
                    base.Dispose(true);
            }
        }

        public override unsafe void Clear()
        {
            Module1.memset((void*)m_pRecord, 0, (uint)m_MaxRecCnt * 92);
            Module1.memset((void*)m_pIsAvalible, 0, (uint)m_MaxRecCnt);
            Module1.memset((void*)m_pDate, 0, (uint)m_MaxRecCnt * 6);
        }
        public override unsafe void ClearRecordNo(int No)
        {
            if (m_pRecord == null ||
                m_pIsAvalible == null ||
                m_pDate == null || No >= m_MaxRecCnt)
                return;

            Module1.memset((void*)((byte*)m_pRecord + No * 92), 0, (uint)92);
            m_pIsAvalible[No] = 0;
            Module1.memset((void*)((byte*)m_pDate + No * 6), 0, (uint)6);
        }

        public override unsafe int IsRecordAvalible(int No)
        {
            if (m_pRecord == null ||
                m_pIsAvalible == null ||
                m_pDate == null || No >= m_MaxRecCnt)
                return 0;

            return m_pIsAvalible[No];
        }

        public override unsafe void* GetPtrOnRecordNo(int No)
        {
            if (m_pRecord == null ||
                m_pIsAvalible == null ||
                m_pDate == null || No >= m_MaxRecCnt)
                return null;

            return (byte*)m_pRecord + No * 92;

        }

        public override unsafe TChrono* GetDate(TChrono* p0, int No)
        {
            *p0 = m_pDate[No];
            return p0;
        }

        public override unsafe void SetRecordAvalible(int No, TChrono* pDate)
        {
            m_pIsAvalible[No] = 1;
            m_pDate[No] = *pDate;
        }

        unsafe void ReleaseBuffers()
        {
            Module1.delete(m_pRecord);
            m_pRecord = null;
            Module1.delete(m_pIsAvalible);
            m_pIsAvalible = null;
            Module1.delete(m_pDate);
            m_pDate = null;
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
        {
            if (t)
            {
                try
                {
                    ReleaseBuffers();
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
