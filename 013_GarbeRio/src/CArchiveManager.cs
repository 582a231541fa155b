#pragma warning disable 1591

namespace GarbeRio
{
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Owns the current record pointer and the archive banks. Dispose(true) frees the current
    /// record and clears the Ns banks.
    /// </summary>
    public unsafe class CArchiveManager : IDisposable
    {
        public unsafe TModbusDataRecord_SK264* m_pCurrentRecord;
        public CArchiveRecordBank m_pCurrentArchive;
        public CArchiveRecordBank m_pArchiveRegister;
        public CArchiveChangeBdRecordBank m_pArchiveChangeBd;
        public CArchiveAdminEventRecordBank m_pArchiveAdminEvent;
        public CArchiveRecordBank[] m_pArchiveNsArray;

        private unsafe void ReleaseArchives()
        {
            Module1.delete(this.m_pCurrentRecord);
            // Null entries of the Ns array are skipped. The loop takes the array to hold at least
            // ten entries.
            for (int i = 0; i < 10; i++)
            {
                if (this.m_pArchiveNsArray[i] != null)
                {
                    this.m_pArchiveNsArray[i].Clear();
                }
            }
        }

        /// <summary>
        /// Resets only the four named banks and skips any that are null. The Ns array is not
        /// touched here.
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
