using Globals;
using SpeconDevice;

/// <summary>The SK-290's memory image and records are the SK-264's (CSylaNo.s_Map is CGarbeRio.s_Map).</summary>
public struct TAllModbusDataSlave_SK290
{
    public TAllModbusDataSlave_SK264 m_All;
}

public struct TModbusDataRecord_SK290
{
    public TModbusDataRecord_SK264 m_Record;
}

namespace SylaNo
{
    /// <summary>СПЕКОН СК-290: the SK-264's layout and pump-station groups, with its own archive manager.</summary>
    public unsafe class CSylaNo : CSpeconDeviceImage<TAllModbusDataSlave_SK290>
    {
        public static readonly TSpeconMap s_Map = GarbeRio.CGarbeRio.s_Map;

        public CArchiveManager m_pArchiveManager = new CArchiveManager();

        public CSylaNo(CModbusManager.TIOParameters pIo) : base(pIo)
        {
        }

        protected override TSpeconMap Map { get { return s_Map; } }
        protected override byte* CurrentRecord { get { return (byte*)m_pArchiveManager.m_pCurrentRecord; } }
        protected override IArchiveRecordBank GetBank(int ArchiveNo) { return m_pArchiveManager.GetBank(ArchiveNo); }
        protected override void ClearArchives() { m_pArchiveManager.Clear(); }
    }
}
