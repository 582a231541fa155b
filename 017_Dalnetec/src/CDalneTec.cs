using Globals;
using SpeconDevice;

/// <summary>
/// The SK-244's memory image (CDalneTec.s_Map): the SK-264's, then the manual-manage command
/// block in its last 64 bytes.
/// </summary>
public unsafe struct TAllModbusDataSlave_SK244
{
    public fixed byte m_Bytes[0x54bc + 64];
}

namespace Dalnetec
{
    /// <summary>
    /// СПЕКОН СК-244. Nothing states its own layout, so it is the SK-264's (its generator writes
    /// the SK-264's sizes), pump-station groups included; the manual-manage block follows the
    /// image as the SK-321's ends its own. Records and archives are kept in the SK-264's banks.
    /// </summary>
    public unsafe class CDalneTec : CSpeconDeviceManualManage<TAllModbusDataSlave_SK244>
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
            m_Groups = new int[] { 6, 20, 28, 2, 1 },
            m_ManualManage = new int[] { 0x54bc, 64 }
        };

        public GarbeRio.CArchiveManager m_pArchiveManager = new GarbeRio.CArchiveManager();

        public CDalneTec(CModbusManager.TIOParameters pIo) : base(pIo)
        {
        }

        protected override TSpeconMap Map { get { return s_Map; } }
        protected override byte* CurrentRecord { get { return (byte*)m_pArchiveManager.m_pCurrentRecord; } }
        protected override IArchiveRecordBank GetBank(int ArchiveNo) { return m_pArchiveManager.GetBank(ArchiveNo); }
        protected override void ClearArchives() { m_pArchiveManager.Clear(); }

        /// <summary>Only the manual-manage items are written (PrepareManualManage); any other write is refused.</summary>
        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            if (bigSourceName == BIG_SOURCE_NAME.MANUAL_MANAGE)
                return PrepareManualManage(write_value, iType);
            return PrepareAndControlWriteItem(write_value, (System.Enum)bigSourceName, iType, ItemNumber, pKind);
        }

        /// <summary>The SK-244 driver hands its request by reference.</summary>
        public void GetItemRequiredOperation(ref THDAParams p)
        {
            GetItemRequiredOperation(p);
        }
    }
}
