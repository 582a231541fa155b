using Globals;
using SpeconDevice;

/// <summary>
/// The SK-244 BKZ's memory image (CDalsaTor.s_Map): the SK-264's, which its groups and sizes are
/// (no source gives its own), with the manual-manage command block in 64 bytes after it.
/// </summary>
public unsafe struct TAllModbusDataSlave_SK244BKZ
{
    public fixed byte m_Bytes[0x54bc + 64];
}

namespace DalsaTor
{
    /// <summary>СПЕКОН СК-244 БКЗ: the SK-264's records, groups and archive banks, with manual manage.</summary>
    public class CDalsaTor : CSpeconDeviceManualManage<TAllModbusDataSlave_SK244BKZ>
    {
        public static readonly TSpeconMap s_Map = GarbeRio.CGarbeRio.FamilyMap(new int[] { 6, 20, 28, 2, 1 }, true);

        public GarbeRio.CArchiveManager m_pArchiveManager = new GarbeRio.CArchiveManager();

        public CDalsaTor(CModbusManager.TIOParameters pIo) : base(pIo)
        {
        }

        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            if (bigSourceName == BIG_SOURCE_NAME.MANUAL_MANAGE)
                return PrepareManualManage(write_value, iType);
            return PrepareAndControlWriteItem(write_value, (System.Enum)bigSourceName, iType, ItemNumber, pKind);
        }

        protected override TSpeconMap Map { get { return s_Map; } }
        protected override unsafe byte* CurrentRecord { get { return (byte*)m_pArchiveManager.m_pCurrentRecord; } }
        protected override IArchiveRecordBank GetBank(int ArchiveNo) { return m_pArchiveManager.GetBank(ArchiveNo); }
        protected override void ClearArchives() { m_pArchiveManager.Clear(); }
    }
}
