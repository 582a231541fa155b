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
        public static readonly TSpeconMap s_Map = GarbeRio.CGarbeRio.FamilyMap(new int[0], false);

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
