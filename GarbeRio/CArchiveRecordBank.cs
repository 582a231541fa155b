/*
 * Gives each archive a fixed number of record slots, kept in three parallel native buffers: the
 * record bodies at 0x5e8 bytes each, a one-byte availability flag per slot and a 6-byte date per
 * slot. The abstract parent declares the slot operations behind SpeconDevice.IArchiveRecordBank
 * and supplies the Dispose pattern. CArchiveRecordBank allocates the buffers once at construction,
 * zeroes them and frees them on Dispose(true). Slots are addressed by index No. SetRecordAvalible
 * marks a slot and stores its date, and ClearRecordNo or Clear returns slots to the empty state.
 */
#pragma warning disable 1591

namespace GarbeRio
{
    using System.Runtime.InteropServices;
    using TChrono = Vkt8.TChrono;
    using System;

    public abstract class CArchiveRecordBankParent : IDisposable, SpeconDevice.IArchiveRecordBank
    {
        public CArchiveRecordBankParent()
        {
        }

        public abstract void Clear();
        public abstract void ClearRecordNo(int No);
        public abstract int IsRecordAvalible(int No);
        public abstract unsafe TChrono* GetDate(TChrono* p0, int No);
        public abstract unsafe void* GetPtrOnRecordNo(int No);
        public abstract unsafe void SetRecordAvalible(int No, TChrono* pDate);
        private void ReleaseResources()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool IsDisposing)
        {
            if (IsDisposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class CArchiveRecordBank : CArchiveRecordBankParent
    {
        /// <summary>
        /// Slot count, fixed at construction; each of the three buffers holds this many entries.
        /// </summary>
        public int m_MaxRecCnt;
        public unsafe TModbusDataRecord_SK264* m_pRecord;
        public unsafe byte* m_pIsAvalible;
        public unsafe TChrono* m_pDate;

        public unsafe CArchiveRecordBank(int MaxRecCnt)
        {
            bool disposing = false;
            try
            {
                this.m_MaxRecCnt = MaxRecCnt;
                int num = this.m_MaxRecCnt;
                // Guards the byte count: 2840586 × 0x5e8 = 4,294,966,032 still fits in 32 unsigned
                // bits. Any larger count, or a negative one that reinterprets as a huge uint,
                // becomes -1, which the cast below turns into a request for 0xFFFFFFFF bytes.
                if ((uint) num <= 2840586u)
                {
                    num *= 0x5e8;
                }
                else
                {
                    num = -1;
                }
                this.m_pRecord = (TModbusDataRecord_SK264*) Module1.@new((uint) num);
                this.m_pIsAvalible = (byte*) Module1.@new((uint) this.m_MaxRecCnt);
                num = this.m_MaxRecCnt;
                // Same guard for the 6-byte date slots: 715827882 × 6 = 4,294,967,292 is the
                // largest such product that fits in 32 unsigned bits.
                if ((uint) num <= 715827882u)
                {
                    num *= 6;
                }
                else
                {
                    num = -1;
                }
                this.m_pDate = (TChrono*) Module1.@new((uint) num);
                // Zeroes all three buffers so every slot starts with no data, no date and an
                // availability flag of 0.
                this.Clear();
                // Set only after all three allocations and Clear succeed. If any step throws, the
                // finally block runs the parent's Dispose(true) instead.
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
        /// Each buffer is freed only if present and is then nulled, so a repeated call frees
        /// nothing twice.
        /// </summary>
        private unsafe void ReleaseBuffers()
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

        public override unsafe void Clear()
        {
            // The null checks let Clear run even on a bank whose buffers have already been
            // released.
            if (this.m_pRecord != null)
            {
                Module1.memset(this.m_pRecord, 0, (uint) (this.m_MaxRecCnt * 0x5e8));
            }
            if (this.m_pIsAvalible != null)
            {
                Module1.memset(this.m_pIsAvalible, 0, (uint) this.m_MaxRecCnt);
            }
            if (this.m_pDate != null)
            {
                Module1.memset(this.m_pDate, 0, (uint) (this.m_MaxRecCnt * 6));
            }
        }

        public override unsafe void ClearRecordNo(int No)
        {
            // Does nothing when any of the three buffers is missing or when No is at or past the
            // slot count.
            if (this.m_pRecord == null)
            {
            }
            else if ((this.m_pIsAvalible != null) && ((this.m_pDate != null) && (No < this.m_MaxRecCnt)))
            {
                // Slot No starts at byte No × 0x5e8, so slot 3 begins at offset 4536.
                Module1.memset((void*) ((byte*) this.m_pRecord + No * 0x5e8), 0, 0x5e8);
                this.m_pIsAvalible[No] = 0;
                Module1.memset((void*) ((byte*) this.m_pDate + No * 6), 0, 6);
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
            // Returns the stored flag byte: 1 after SetRecordAvalible, and 0 after Clear or
            // ClearRecordNo.
            return this.m_pIsAvalible[No];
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
            // Returns the slot's address whether or not its flag is set, so the pointer alone does
            // not show that the slot holds data; IsRecordAvalible does.
            return (void*) ((byte*) this.m_pRecord + No * 0x5e8);
        }

        /// <summary>
        /// Copies the stored date of slot No into the caller's buffer p0 and returns that same
        /// pointer.
        /// </summary>
        public override unsafe TChrono* GetDate(TChrono* p0, int No)
        {
            *p0 = m_pDate[No];
            return p0;
        }

        /// <summary>
        /// Sets slot No's flag to 1 and copies the date from pDate; the record body is left
        /// untouched.
        /// </summary>
        public override unsafe void SetRecordAvalible(int No, TChrono* pDate)
        {
            m_pIsAvalible[No] = 1;
            m_pDate[No] = *pDate;
        }

        /// <summary>
        /// Frees the buffers first, and the finally block lets the parent finish its Dispose even
        /// if that release throws.
        /// </summary>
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
    }
}

#pragma warning restore 1591
