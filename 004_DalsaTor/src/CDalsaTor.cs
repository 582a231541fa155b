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
        public static readonly TSpeconMap s_Map = new TSpeconMap
        {
            m_AllSize = 0x54bc + 64,
            m_Header = new int[] { 0, 40, 0, 2, 3 },
            m_CheckSums = new int[] { 40, 4, 0, 2, 2 },
            m_ArchInfo = new int[] { 44, 0xac, 0, 4, 42 },
            m_CurrentRecord = new int[] { 216, 0x5e8, 8, 4, 119, 516, 4, 40, 868, 4, 57 },
            m_ExtDevices = new int[] { 1728, 1024 },
            m_PhysMeans = new int[] { 2752, 18940 },
            m_EventRecord = new int[] { 0, 92 },
            m_RecordCnt = 5,
            m_EventCnt = 64,
            m_ManualManage = new int[] { 0x54bc, 64 },
            m_Groups = new int[] { 6, 20, 28, 2, 1 }
        };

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
