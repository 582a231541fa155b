/*
 * Keeps a device's archives in unmanaged memory. CArchiveRecordBank allocates three parallel
 * buffers per bank and addresses them by record number: fixed-size records, one availability byte
 * per record and one date per record. CArchiveManager builds a zeroed current-record buffer, a
 * current bank, a register bank, ten more record banks and two event banks, all sized from
 * CSyroto.s_Map. These buffers are freed only through Dispose, or when a bank's constructor fails,
 * since no finalizer is declared here. CManualManage holds the fields of one manual command and
 * has nothing to free.
 */
using System;
using System.Runtime.InteropServices;
using SpeconDevice;
using PeripheryModule;
using TChrono = Vkt8.TChrono;
using CArchiveChangeBdRecordBank = GarbeRio.CArchiveChangeBdRecordBank;
using CArchiveAdminEventRecordBank = GarbeRio.CArchiveAdminEventRecordBank;

namespace Syroto
{
    /// <summary>
    /// Base for archive banks addressed by record number. Dispose(true) runs ReleaseResources, which does
    /// nothing here, so subclasses free their own memory by overriding Dispose(bool).
    /// </summary>
    public abstract class CArchiveRecordBankParent : IDisposable, IArchiveRecordBank
    {
        /*pure virtual function*/
        public abstract void Clear();
        public abstract void ClearRecordNo(Int32 No);
        public abstract Int32 IsRecordAvalible(Int32 No);
        public abstract unsafe TChrono* GetDate(TChrono* p0, Int32 No);
        public abstract unsafe void* GetPtrOnRecordNo(Int32 No);
        public abstract unsafe void SetRecordAvalible(Int32 No, TChrono* pDate);

        public CArchiveRecordBankParent() { }

        unsafe void ReleaseResources()
        {
        }

        protected virtual void Dispose(Boolean t)
        {
            if (t == true)
                ReleaseResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    public partial class CArchiveRecordBank : CArchiveRecordBankParent
    {
        /// <summary>
        /// Byte size of one record slot; with MaxRecCnt = 100 the record buffer is 1708 * 100 =
        /// 170800 bytes.
        /// </summary>
        const Int32 RecordSize = 1708;
        /// <summary>
        /// Bytes per date slot, used when allocating and zeroing m_pDate; 100 records give 600
        /// bytes.
        /// </summary>
        const Int32 ChronoSize = 6;

        /// <summary>
        /// Slot count shared by all three buffers; the accessors below reject a record number at or
        /// past this value.
        /// </summary>
        public Int32 m_MaxRecCnt;
        public unsafe TModbusDataRecord_SK321* m_pRecord = null;
        /// <summary>
        /// One byte per record: 1 after SetRecordAvalible, 0 after Clear or ClearRecordNo.
        /// </summary>
        public unsafe Byte* m_pIsAvalible = null;
        public unsafe TChrono* m_pDate = null;
        public unsafe CArchiveRecordBank
                    (Int32 MaxRecCnt)
        {
            // Stays false if any allocation or Clear throws, so the finally block frees the
            // buffers already allocated; ReleaseBuffers skips the ones still null.
            Boolean isNormalConstructorExit = false;
            try
            {
                m_MaxRecCnt = MaxRecCnt;
                m_pRecord = (TModbusDataRecord_SK321*)Marshal.AllocHGlobal(
                    RecordSize * m_MaxRecCnt).ToPointer();

                m_pIsAvalible = (Byte*)Marshal.AllocHGlobal(m_MaxRecCnt).ToPointer();
                m_pDate = (TChrono*)Marshal.AllocHGlobal(ChronoSize * m_MaxRecCnt).ToPointer();
	            // AllocHGlobal returns uninitialised memory, so all three buffers are zeroed
	            // before use, leaving every record unavailable with a zero date.
	            Clear();
                isNormalConstructorExit = true;
            }
            finally
            {
                if (isNormalConstructorExit == false)
                    Dispose(true);
            }
        }
        /// <summary>
        /// Writes count zero bytes one at a time starting at p; count is in bytes, not records.
        /// </summary>
        static unsafe void ZeroMemory(void* p, Int32 count)
        {
            Byte* b = (Byte*)p;
            for (Int32 i = 0; i < count; i++)
                b[i] = 0;
        }
        /// <summary>
        /// Frees each buffer and sets its pointer to null, so a second call does nothing and later
        /// accessor calls take their null early exits.
        /// </summary>
        unsafe void ReleaseBuffers()
        {
            if (m_pRecord != null)
            {
                Marshal.FreeHGlobal(new IntPtr(m_pRecord));
                m_pRecord = null;
            }
            if (m_pIsAvalible != null)
            {
                Marshal.FreeHGlobal(new IntPtr(m_pIsAvalible));
                m_pIsAvalible = null;
            }
            if (m_pDate != null)
            {
                Marshal.FreeHGlobal(new IntPtr(m_pDate));
                m_pDate = null;
            }
        }
        /// <summary>
        /// Zeroes records, flags and dates in place without freeing them; after Dispose the null
        /// checks make this a no-op.
        /// </summary>
        public override unsafe void Clear()
        {
            if (m_pRecord != null)
                ZeroMemory(m_pRecord, RecordSize * m_MaxRecCnt);
            if (m_pIsAvalible != null)
                ZeroMemory(m_pIsAvalible, m_MaxRecCnt);
            if (m_pDate != null)
                ZeroMemory(m_pDate, ChronoSize * m_MaxRecCnt);
        }
        public override unsafe void ClearRecordNo(Int32 No)
        {
            // A freed buffer or a number at or past m_MaxRecCnt makes the call return silently.
            if ((this.m_pRecord == null))
                return;
            if ((this.m_pIsAvalible == null))
                return;
            if ((this.m_pDate == null))
                return;
            if ((No >= this.m_MaxRecCnt))
                return;

            // Offsets are in bytes: No = 3 clears bytes 5124..6831 of the record buffer and bytes
            // 18..23 of the date buffer.
            ZeroMemory((Byte*)this.m_pRecord + No * RecordSize,
                RecordSize);
            (m_pIsAvalible)[No] = 0;
            ZeroMemory((Byte*)this.m_pDate + No * ChronoSize, ChronoSize);
        }
        /// <summary>
        /// Returns the stored flag byte, 1 after SetRecordAvalible; it also returns 0 when the bank
        /// is freed or No is at or past m_MaxRecCnt.
        /// </summary>
        public override unsafe Int32 IsRecordAvalible(Int32 No)
        {
            if ((this.m_pRecord == null))
                return 0;
            if ((this.m_pIsAvalible == null))
                return 0;
            if ((this.m_pDate == null))
                return 0;
            if ((No >= this.m_MaxRecCnt))
                return 0;

            return (m_pIsAvalible)[No];
        }
        public override unsafe void* GetPtrOnRecordNo(Int32 No)
        {
            if ((this.m_pRecord == null))
                return null;
            if ((this.m_pIsAvalible == null))
                return null;
            if ((this.m_pDate == null))
                return null;
            if ((No >= this.m_MaxRecCnt))
                return null;
            // Pointer arithmetic on TModbusDataRecord_SK321* steps by whole structs, not bytes;
            // null comes back in the same cases where IsRecordAvalible returns 0.
            return m_pRecord + No;
        }
        /// <summary>
        /// Copies the date of slot No into the caller's storage at p0 and returns that same
        /// pointer.
        /// </summary>
        public override unsafe TChrono* GetDate(TChrono* p0, Int32 No)
        {
            *p0 = m_pDate[No];
            return p0;
        }
        /// <summary>
        /// Marks slot No as available and copies the date from pDate; the record bytes are left
        /// unchanged.
        /// </summary>
        public override unsafe void SetRecordAvalible(Int32 No, TChrono* pDate)
        {
            m_pIsAvalible[No] = 1;
            m_pDate[No] = *pDate;
        }
        /// <summary>
        /// ReleaseBuffers runs inside try so the base Dispose still runs if freeing throws.
        /// </summary>
        protected override void Dispose(Boolean t)
        {
            if (t == true)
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
                base.Dispose(false);
        }
    }
    public class CArchiveManager : IDisposable
    {
        /// <summary>
        /// Single record buffer kept outside any bank; ReleaseArchives frees it.
        /// </summary>
        public unsafe TModbusDataRecord_SK321* m_pCurrentRecord = null;
        public CArchiveRecordBank m_pCurrentArchive = null;
        public CArchiveRecordBank m_pArchiveRegister = null;
        public CArchiveChangeBdRecordBank m_pArchiveChangeBd = null;
        public CArchiveAdminEventRecordBank m_pArchiveAdminEvent = null;

        /// <summary>
        /// Ten further record banks, created and disposed by fixed loops of 10.
        /// </summary>
        public CArchiveRecordBank[] m_pArchiveNsArray = null;

        /// <summary>
        /// Each bank holds as many records as the device's archive window (CSyroto.s_Map); the
        /// settings-change and admin-event banks are the SK-264's (date and 86-byte text); the
        /// current record starts zeroed.
        /// </summary>
        public unsafe CArchiveManager()
        {
            m_pCurrentRecord = (TModbusDataRecord_SK321*)Module1.memset(Module1.@new(1708), 0, 1708);
            m_pCurrentArchive = new CArchiveRecordBank(CSyroto.s_Map.m_RecordCnt);
            m_pArchiveRegister = new CArchiveRecordBank(CSyroto.s_Map.m_RecordCnt);
            m_pArchiveChangeBd = new CArchiveChangeBdRecordBank(CSyroto.s_Map.m_EventCnt);
            m_pArchiveAdminEvent = new CArchiveAdminEventRecordBank(CSyroto.s_Map.m_EventCnt);
            m_pArchiveNsArray = new CArchiveRecordBank[10];
            for (int i = 0; i < 10; i++)
                m_pArchiveNsArray[i] = new CArchiveRecordBank(CSyroto.s_Map.m_RecordCnt);
        }

        /// <summary>
        /// Frees the current-record buffer, then disposes the first ten banks of m_pArchiveNsArray
        /// and the four named banks.
        /// </summary>
        unsafe void ReleaseArchives()
        {
            Marshal.FreeHGlobal(new IntPtr(m_pCurrentRecord));
            m_pCurrentRecord = null;
            for (int i = 0; i < 10; i++)
            {
                if (m_pArchiveNsArray[i] != null)
                    m_pArchiveNsArray[i].Dispose();
            }
            if (m_pCurrentArchive != null)
                m_pCurrentArchive.Dispose();
            if (m_pArchiveRegister != null)
                m_pArchiveRegister.Dispose();
            if (m_pArchiveChangeBd != null)
                m_pArchiveChangeBd.Dispose();
            if (m_pArchiveAdminEvent != null)
                m_pArchiveAdminEvent.Dispose();
        }
        /// <summary>
        /// Zeroes the four named banks in place; m_pArchiveNsArray and m_pCurrentRecord keep their
        /// contents.
        /// </summary>
        public void Clear()
        {
            if (m_pCurrentArchive != null)
                m_pCurrentArchive.Clear();
            if (m_pArchiveRegister != null)
                m_pArchiveRegister.Clear();
            if (m_pArchiveChangeBd != null)
                m_pArchiveChangeBd.Clear();
            if (m_pArchiveAdminEvent != null)
                m_pArchiveAdminEvent.Clear();
        }

        /// <summary>
        /// With t false nothing is released, so the banks' unmanaged buffers stay allocated.
        /// </summary>
        protected virtual void Dispose(Boolean t)
        {
            if (t == true)
                ReleaseArchives();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Plain holder for one manual command's fields; it owns no unmanaged memory.
    /// </summary>
    public class CManualManage : IDisposable
    {
        public UInt32 m_MechType;
        public UInt32 m_MechNo;
        public UInt32 m_Cmd;
        public Single m_Tout;
        public UInt32 m_Exe;
        public String m_Result;

        /// <summary>
        /// Starts every numeric field at zero and m_Result at an empty string, so m_Result is not
        /// null until it is reassigned.
        /// </summary>
        public CManualManage()
        {
            m_MechType = 0;
            m_MechNo = 0;
            m_Cmd = 0;
            m_Tout = 0;
            m_Exe = 0;
            m_Result = "";
        }

        void ReleaseResources()
        { }

        protected virtual void Dispose(Boolean t)
        {
            if (t == true)
                ReleaseResources();
        }

        /// <summary>
        /// ReleaseResources is empty, so Dispose only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
