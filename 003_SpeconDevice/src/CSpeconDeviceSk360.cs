using Globals;
using SpeconDevice;

/// <summary>
/// The SK-360's memory image (CSpeconDeviceSk360.s_Map): laid out as the SK-264's, its records
/// holding only the groups every Specon record has (TSpeconRecord; bytes 868.. of a record unused).
/// </summary>
public unsafe struct TAllModbusDataSlave_SK360
{
    public fixed byte m_Bytes[0x54bc];
}

namespace SpeconDeviceSk360
{
    /// <summary>СПЕКОН СК-360; its records and archives are kept in the SK-264's banks (GarbeRio).</summary>
    public unsafe class CSpeconDeviceSk360 : CSpeconDeviceImage<TAllModbusDataSlave_SK360>
    {
        public static readonly TSpeconMap s_Map = new TSpeconMap
        {
            m_AllSize = 0x54bc,
            m_Header = new int[] { 0, 40, 0, 2, 3 },
            m_CheckSums = new int[] { 40, 4, 0, 2, 2 },
            m_ArchInfo = new int[] { 44, 0xac, 0, 4, 42 },
            m_CurrentRecord = new int[] { 216, 0x5e8, 8, 4, 119, 516, 4, 40 },
            m_ExtDevices = new int[] { 1728, 1024 },
            m_PhysMeans = new int[] { 2752, 18940 },
            m_EventRecord = new int[] { 0, 92 },
            m_RecordCnt = 5,
            m_EventCnt = 64,
            m_Groups = new int[0]
        };

        public GarbeRio.CArchiveManager m_pArchiveManager = new GarbeRio.CArchiveManager();

        public CSpeconDeviceSk360(CModbusManager.TIOParameters pIo) : base(pIo)
        {
        }

        protected override TSpeconMap Map { get { return s_Map; } }
        protected override byte* CurrentRecord { get { return (byte*)m_pArchiveManager.m_pCurrentRecord; } }
        protected override IArchiveRecordBank GetBank(int ArchiveNo) { return m_pArchiveManager.GetBank(ArchiveNo); }
        protected override void ClearArchives() { m_pArchiveManager.Clear(); }
    }
}
