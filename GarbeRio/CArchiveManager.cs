/*
 * Holds one scratch current record and fourteen record banks for a device, and maps archive
 * numbers onto those banks. The constructor sizes every bank from CGarbeRio.s_Map, so that map
 * must be filled before a manager is built. GetBank hands banks out by number, and Clear wipes the
 * four named banks. Dispose frees the scratch record and disposes every bank that is present.
 */
#pragma warning disable 1591

namespace GarbeRio
{
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Owns the current record pointer and the archive banks. Dispose(true) frees the current
    /// record and disposes every bank.
    /// </summary>
    public unsafe class CArchiveManager : IDisposable
    {
        /// <summary>
        /// Single 0x5e8-byte record on the native heap, the same size as one slot in
        /// CArchiveRecordBank; ReleaseArchives frees it and sets it to null.
        /// </summary>
        public unsafe TModbusDataRecord_SK264* m_pCurrentRecord;
        public CArchiveRecordBank m_pCurrentArchive;
        public CArchiveRecordBank m_pArchiveRegister;
        public CArchiveChangeBdRecordBank m_pArchiveChangeBd;
        public CArchiveAdminEventRecordBank m_pArchiveAdminEvent;
        public CArchiveRecordBank[] m_pArchiveNsArray;

        /// <summary>
        /// Each bank holds as many records as the device's archive window (CGarbeRio.s_Map); the
        /// current record starts zeroed.
        /// </summary>
        public unsafe CArchiveManager()
        {
            // The cast takes memset's return value, which is the freshly allocated block, so
            // allocation and zeroing happen in one expression.
            this.m_pCurrentRecord = (TModbusDataRecord_SK264*)Module1.memset(Module1.@new(0x5e8), 0, 0x5e8);
            this.m_pCurrentArchive = new CArchiveRecordBank(CGarbeRio.s_Map.m_RecordCnt);
            this.m_pArchiveRegister = new CArchiveRecordBank(CGarbeRio.s_Map.m_RecordCnt);
            // The change and admin-event banks are sized by the event count rather than the record
            // count.
            this.m_pArchiveChangeBd = new CArchiveChangeBdRecordBank(CGarbeRio.s_Map.m_EventCnt);
            this.m_pArchiveAdminEvent = new CArchiveAdminEventRecordBank(CGarbeRio.s_Map.m_EventCnt);
            // Ten further banks, which GetBank exposes as archive numbers 4 to 13.
            this.m_pArchiveNsArray = new CArchiveRecordBank[10];
            for (int i = 0; i < 10; i++)
            {
                this.m_pArchiveNsArray[i] = new CArchiveRecordBank(CGarbeRio.s_Map.m_RecordCnt);
            }
        }

        /// <summary>The bank of archive ArchiveNo (CSpeconDeviceCommon.GetArchiveNo).</summary>
        public SpeconDevice.IArchiveRecordBank GetBank(int ArchiveNo)
        {
            switch (ArchiveNo)
            {
                case 0: return this.m_pCurrentArchive;
                case 1: return this.m_pArchiveRegister;
                case 2: return this.m_pArchiveChangeBd;
                case 3: return this.m_pArchiveAdminEvent;
                // Archive numbers from 4 upward index this array with an offset of 4, so 7 maps to
                // element 3. A number below 0 or above 13 falls outside the array and throws
                // IndexOutOfRangeException.
                default: return this.m_pArchiveNsArray[ArchiveNo - 4];
            }
        }

        private unsafe void ReleaseArchives()
        {
            // The scratch record is freed first and its pointer nulled, so no stale address is
            // left in the field.
            Module1.delete(this.m_pCurrentRecord);
            this.m_pCurrentRecord = null;
            for (int i = 0; i < 10; i++)
            {
                if (this.m_pArchiveNsArray[i] != null)
                {
                    this.m_pArchiveNsArray[i].Dispose();
                }
            }
            if (this.m_pCurrentArchive != null)
            {
                this.m_pCurrentArchive.Dispose();
            }
            if (this.m_pArchiveRegister != null)
            {
                this.m_pArchiveRegister.Dispose();
            }
            if (this.m_pArchiveChangeBd != null)
            {
                this.m_pArchiveChangeBd.Dispose();
            }
            if (this.m_pArchiveAdminEvent != null)
            {
                this.m_pArchiveAdminEvent.Dispose();
            }
        }

        /// <summary>
        /// Resets only the four named banks. The ten numbered banks and the scratch record keep
        /// their contents.
        /// </summary>
        public void Clear()
        {
            if (this.m_pCurrentArchive != null)
            {
                this.m_pCurrentArchive.Clear();
            }
            if (this.m_pArchiveRegister != null)
            {
                this.m_pArchiveRegister.Clear();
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
        /// Only the disposing path releases anything; passing false does nothing here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool IsDisposing)
        {
            if (IsDisposing)
            {
                this.ReleaseArchives();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

#pragma warning restore 1591
