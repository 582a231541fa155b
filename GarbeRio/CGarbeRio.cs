/*
 * Owns a device's native data blocks, an OPC value collection, an archive manager and a previous
 * archive-info block. The constructor allocates them all and then calls ClearData(1) to zero the
 * data and empty the archives. ClearData can later be called with 0 to reset the live data while
 * keeping archived records. Dispose(true) frees the native blocks before the base class disposes.
 */
#pragma warning disable 1591

namespace GarbeRio
{
    using Globals;
    using InSAT.OPC;
    using InSAT.MasterOpc.Common;
    using System.Runtime.InteropServices;
    using System;
    using SpeconDevice;
    using PeripheryModule;

    public partial class CGarbeRio : CSpeconDeviceCommon
    {
        /// <summary>
        /// Two blocks of the same size, 0x54bc bytes each; ClearData zeroes both.
        /// </summary>
        public unsafe TAllModbusDataSlave_SK264* m_pAll;
        public unsafe TAllModbusDataSlave_SK264* m_pAll4Write;
        public COPCValuesCollection m_pOPCValuesCollection;
        public CArchiveManager m_pArchiveManager;
        public unsafe TArchAllInfoModbus_SK264* m_pPrevArchInfo;

        public unsafe CGarbeRio(CModbusManager.TIOParameters pIo) : base(pIo)
        {
            bool disposing = false;
            try
            {
                this.m_pOPCValuesCollection = new COPCValuesCollection();
                this.m_pAll = (TAllModbusDataSlave_SK264*)Module1.@new((uint)0x54bc);
                this.m_pAll4Write = (TAllModbusDataSlave_SK264*)Module1.@new((uint)0x54bc);
                // Allocated here, but ClearData does not zero it.
                this.m_pPrevArchInfo = (TArchAllInfoModbus_SK264*)Module1.@new((uint)0xac);
                this.m_pArchiveManager = new CArchiveManager();
                // Must follow the allocations above, because ClearData writes into m_pAll,
                // m_pAll4Write, the collection and the archive manager.
                this.ClearData(1);
                // Reached only when every step succeeds; otherwise the finally block makes the
                // base class dispose.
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
        /// Each block is nulled after it is freed, so a repeated call skips it.
        /// </summary>
        private unsafe void ReleaseBuffers()
        {
            if (this.m_pAll != null)
            {
                Module1.delete(this.m_pAll);
                this.m_pAll = null;
            }
            if (this.m_pAll4Write != null)
            {
                Module1.delete(this.m_pAll4Write);
                this.m_pAll4Write = null;
            }
            if (this.m_pPrevArchInfo != null)
            {
                Module1.delete(this.m_pPrevArchInfo);
                this.m_pPrevArchInfo = null;
            }
        }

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

        public unsafe void ClearData(int ClearArchive)
        {
            // Both CRC flags inherited from the base class drop to 0 along with the data.
            this.m_IsCrcExtDevListGood = 0;
            this.m_IsCrcPhysMeansGood = 0;
            Module1.memset(this.m_pAll, 0, (uint)0x54bc);
            Module1.memset(this.m_pAll4Write, 0, (uint)0x54bc);
            this.m_pOPCValuesCollection.Clear();
            // Any nonzero value also clears the archive banks; 0 leaves them intact.
            if (ClearArchive != 0)
            {
                this.m_pArchiveManager.Clear();
            }
        }
    }
}

#pragma warning restore 1591
