using Globals;
using PeripheryModule;
using SpeconDevice;

/// <summary>
/// The SK-296's memory image (CVelmeVik.s_Map): laid out as the SK-264's (the nearest sibling; no
/// source states the SK-296's own), its records holding the SK-296's groups after Common (its RECORD
/// enum's sizes), with the manual-manage command block in 64 bytes after it.
/// </summary>
public unsafe struct TAllModbusDataSlave_SK296
{
    public fixed byte m_Bytes[0x54bc + 64];
}

namespace VelmeVik
{
    /// <summary>СПЕКОН СК-296, with manual manage; its records and archives are kept in the SK-264's banks.</summary>
    public class CVelmeVik : CSpeconDeviceManualManage<TAllModbusDataSlave_SK296>
    {
        public static readonly TSpeconMap s_Map = new TSpeconMap
        {
            m_AllSize = 0x54bc + 64,
            m_Header = new int[] { 0, 40, 0, 2, 3 },
            m_CheckSums = new int[] { 40, 4, 0, 2, 2 },
            m_ArchInfo = new int[] { 44, 0xac, 0, 4, 42 },
            m_CurrentRecord = new int[] { 216, 0x5e8, 8, 4, 119, 516, 4, 40, 868, 4, 24 },
            m_ExtDevices = new int[] { 1728, 1024 },
            m_PhysMeans = new int[] { 2752, 18940 },
            m_EventRecord = new int[] { 0, 92 },
            m_RecordCnt = 5,
            m_EventCnt = 64,
            m_ManualManage = new int[] { 0x54bc, 64 },
            // SostK 4, SostReg 2, SostMech 8, NasosSost 8 (one number a pump), NasosGrSost 2
            m_Groups = new int[] { 4, 2, 8, 8, 2 }
        };

        public GarbeRio.CArchiveManager m_pArchiveManager = new GarbeRio.CArchiveManager();

        /// <summary>The value groups after Common take the SK-296's sizes.</summary>
        public CVelmeVik(CModbusManager.TIOParameters pIo) : base(pIo)
        {
            for (int g = 0; g < s_Map.m_Groups.Length; g++)
                m_pOPCValuesCollection.m_pCurrentRecord[(int)RECORD.SOST_K + g] = new COPCValueArray(s_Map.m_Groups[g]);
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
