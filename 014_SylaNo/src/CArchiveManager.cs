using System;
using System.Runtime.InteropServices;
using CGeneration8Common;
using CMitetroArchiveTolkoCurr;
using CMitetroRecArch;
using CMitetroArchiveDefines;
using MitetroDeviceSk;
using CMitetroDevice;
using CMitetroArchiveWorkingGroup;

namespace SylaNo
{
    public abstract class CArchiveRecordBankParent : IDisposable
    {
        public abstract void Clear();
        public abstract void ClearRecordNo(int No);
        public abstract int IsRecordAvalible(int No);
        public unsafe abstract TChrono* GetDate(TChrono* p0, int No);
        public unsafe abstract void* GetPtrOnRecordNo(int No);
        public CArchiveRecordBankParent()
        {
        }
        private void ReleaseResources()
        {
        }
        /// <summary>
        /// Derived banks override this to free their storage; only the public Dispose passes true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
        {
            if (t)
            {
                ReleaseResources();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class CArchiveManager : IDisposable
    {
        public unsafe TModbusDataRecord_SK290* m_pCurrentRecord;
        public CArchiveRecordBank m_pCurrentArchive;
        public CArchiveRecordBank m_pArchiveRegister;
        public CArchiveChangeBdRecordBank m_pArchiveChangeBd;
        public CArchiveAdminEventRecordBank m_pArchiveAdminEvent;
        public CArchiveRecordBank[] m_pArchiveNsArray;
        private unsafe void ReleaseArchives()
        {
            // The current record is native memory, so it is released through Module1.delete rather
            // than left to the garbage collector.
            Module1.delete((void*)m_pCurrentRecord);
            int t = 0;
            // Visits slots 0 to 9, so the array must exist and hold at least ten entries or
            // indexing throws; empty slots are skipped.
            while (t < 10)
            {
                if (this.m_pArchiveNsArray[t] != null)
                {
                    this.m_pArchiveNsArray[t].Clear();
                }
                t++;
            }
        }
        /// <summary>
        /// Null banks are skipped so Clear works before every archive exists; the numbered banks in
        /// m_pArchiveNsArray are not touched here.
        /// </summary>
        public void Clear()
        {
            if (m_pCurrentArchive != null)
            {
                m_pCurrentArchive.Clear();
            }
            if (m_pArchiveRegister != null)
            {
                m_pArchiveRegister.Clear();
            }
            if (m_pArchiveChangeBd != null)
            {
                m_pArchiveChangeBd.Clear();
            }
            if (m_pArchiveAdminEvent != null)
            {
                m_pArchiveAdminEvent.Clear();
            }
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
        {
            if (t)
            {
                ReleaseArchives();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
