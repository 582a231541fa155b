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
        public static readonly TSpeconMap s_Map = GarbeRio.CGarbeRio.FamilyMap(new int[] { 6, 20, 28, 2, 1 }, true);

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
