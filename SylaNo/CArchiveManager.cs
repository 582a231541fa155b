/*
 * Owns the archive storage for one device connection: an unmanaged current-record buffer, four
 * named record banks and ten numbered ones. GetBank maps an archive number to one of these banks,
 * and callers reach records through the bank interface it returns. Clear empties the named banks.
 * Dispose frees the buffer and disposes every bank, so each manager needs exactly one Dispose call
 * once its banks are no longer used.
 */
using System;
using System.Runtime.InteropServices;
using CGeneration8Common;
using GarbeRio;
using TChrono = Vkt8.TChrono;

namespace SylaNo
{
    /// <summary>
    /// Abstract contract for a record bank: subclasses supply clearing, per-record availability,
    /// dates and raw record pointers by record number, while the base Dispose releases nothing
    /// because ReleaseResources is empty.
    /// </summary>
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
        /// The flag is true only on the Dispose() path; with false nothing is released.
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
        /// <summary>
        /// Unmanaged block allocated in the constructor and freed, then set to null, in
        /// ReleaseArchives.
        /// </summary>
        public unsafe TModbusDataRecord_SK290* m_pCurrentRecord;
        public CArchiveRecordBank m_pCurrentArchive;
        public CArchiveRecordBank m_pArchiveRegister;
        public CArchiveChangeBdRecordBank m_pArchiveChangeBd;
        public CArchiveAdminEventRecordBank m_pArchiveAdminEvent;
        /// <summary>
        /// Holds the banks for archive numbers 4 to 13, following GetBank's offset of 4.
        /// </summary>
        public CArchiveRecordBank[] m_pArchiveNsArray;
        /// <summary>
        /// The banks are the SK-264's (its records are the SK-290's), as many records as the
        /// device's archive windows (CSylaNo.s_Map); the current record starts zeroed.
        /// </summary>
        public unsafe CArchiveManager()
        {
            // The same 0x5e8 byte count goes to the allocation and the fill, so the whole block is
            // covered.
            m_pCurrentRecord = (TModbusDataRecord_SK290*)Module1.memset(Module1.@new(0x5e8), 0, 0x5e8);
            m_pCurrentArchive = new CArchiveRecordBank(CSylaNo.s_Map.m_RecordCnt);
            m_pArchiveRegister = new CArchiveRecordBank(CSylaNo.s_Map.m_RecordCnt);
            m_pArchiveChangeBd = new CArchiveChangeBdRecordBank(CSylaNo.s_Map.m_EventCnt);
            m_pArchiveAdminEvent = new CArchiveAdminEventRecordBank(CSylaNo.s_Map.m_EventCnt);
            // The count 10 here must match the loop in ReleaseArchives and the range GetBank can
            // reach.
            m_pArchiveNsArray = new CArchiveRecordBank[10];
            for (int i = 0; i < 10; i++)
            {
                m_pArchiveNsArray[i] = new CArchiveRecordBank(CSylaNo.s_Map.m_RecordCnt);
            }
        }
        /// <summary>The bank of archive ArchiveNo (CSpeconDeviceCommon.GetArchiveNo).</summary>
        public SpeconDevice.IArchiveRecordBank GetBank(int ArchiveNo)
        {
            // Archive numbers 0 to 3 pick the named banks, and any other number is offset into the
            // array: for example, ArchiveNo 7 gives m_pArchiveNsArray[3].
            switch (ArchiveNo)
            {
                case 0: return m_pCurrentArchive;
                case 1: return m_pArchiveRegister;
                case 2: return m_pArchiveChangeBd;
                case 3: return m_pArchiveAdminEvent;
                // A number below 0 or above 13 gives an index outside 0..9, which throws
                // IndexOutOfRangeException.
                default: return m_pArchiveNsArray[ArchiveNo - 4];
            }
        }
        private unsafe void ReleaseArchives()
        {
            Module1.delete((void*)m_pCurrentRecord);
            // Setting the field to null leaves it no longer pointing at the freed block.
            m_pCurrentRecord = null;
            int t = 0;
            while (t < 10)
            {
                // The bank fields are not cleared after disposal, so calling Dispose a second time
                // disposes the same banks again.
                if (this.m_pArchiveNsArray[t] != null)
                {
                    this.m_pArchiveNsArray[t].Dispose();
                }
                t++;
            }
            if (m_pCurrentArchive != null)
            {
                m_pCurrentArchive.Dispose();
            }
            if (m_pArchiveRegister != null)
            {
                m_pArchiveRegister.Dispose();
            }
            if (m_pArchiveChangeBd != null)
            {
                m_pArchiveChangeBd.Dispose();
            }
            if (m_pArchiveAdminEvent != null)
            {
                m_pArchiveAdminEvent.Dispose();
            }
        }
        /// <summary>
        /// Only the four named banks are cleared, while the ten numbered banks and the current
        /// record keep their contents.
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
        /// <summary>
        /// Runs the managed release path, then removes the object from finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
