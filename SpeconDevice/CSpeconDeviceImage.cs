using System;
using Globals;
using PeripheryModule;

namespace SpeconDevice
{
    /// <summary>
    /// A Specon device whose memory image is a TAll and whose value groups are the SK-264's
    /// (GarbeRio.COPCValuesCollection): the derived class gives its map, current record and banks.
    /// </summary>
    public abstract unsafe class CSpeconDeviceImage<TAll> : CSpeconDeviceCommon where TAll : unmanaged
    {
        public TAll* m_pAll, m_pAll4Write;
        public byte* m_pPrevArchInfo;
        public GarbeRio.COPCValuesCollection m_pOPCValuesCollection = new GarbeRio.COPCValuesCollection();

        /// <summary>The derived class's archive manager is made by its field initializer, before ClearData runs here.</summary>
        protected CSpeconDeviceImage(CModbusManager.TIOParameters pIo) : base(pIo)
        {
            m_pAll = (TAll*)Module1.@new((uint)sizeof(TAll));
            m_pAll4Write = (TAll*)Module1.@new((uint)sizeof(TAll));
            m_pPrevArchInfo = (byte*)Module1.memset(Module1.@new((uint)Map.m_ArchInfo[1]), 0, (uint)Map.m_ArchInfo[1]);
            ClearData(1);
        }

        protected override void Dispose(bool IsDisposing)
        {
            if (IsDisposing)
            {
                Module1.delete(m_pAll);
                Module1.delete(m_pAll4Write);
                Module1.delete(m_pPrevArchInfo);
                m_pAll = m_pAll4Write = null;
                m_pPrevArchInfo = null;
            }
            base.Dispose(IsDisposing);
        }

        /// <summary>Zeroes the image; the archives are cleared only when ClearArchive is nonzero.</summary>
        public void ClearData(int ClearArchive)
        {
            m_IsCrcExtDevListGood = 0;
            m_IsCrcPhysMeansGood = 0;
            Module1.memset(m_pAll, 0, (uint)sizeof(TAll));
            Module1.memset(m_pAll4Write, 0, (uint)sizeof(TAll));
            m_pOPCValuesCollection.Clear();
            if (ClearArchive != 0)
                ClearArchives();
        }

        protected abstract void ClearArchives();
        protected override byte* All { get { return (byte*)m_pAll; } }
        protected override byte* All4Write { get { return (byte*)m_pAll4Write; } }
        protected override byte* PrevArchInfo { get { return m_pPrevArchInfo; } }
        protected override COPCValueArray[] DeviceInfoValues { get { return m_pOPCValuesCollection.m_pDeviceInfo; } }
        protected override COPCValueArray[] CurrentRecordValues { get { return m_pOPCValuesCollection.m_pCurrentRecord; } }
    }
}
