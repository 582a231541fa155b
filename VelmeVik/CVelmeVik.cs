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
        // SostK 4, SostReg 2, SostMech 8, NasosSost 8 (one number a pump), NasosGrSost 2
        public static readonly TSpeconMap s_Map = GarbeRio.CGarbeRio.FamilyMap(new int[] { 4, 2, 8, 8, 2 }, true);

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
