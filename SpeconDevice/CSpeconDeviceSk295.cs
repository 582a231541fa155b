namespace SpeconDeviceSk295
{
    /// <summary>
    /// СПЕКОН СК-295. Its memory is that of the SK-264 family: the same image
    /// (TAllModbusDataSlave_SK264, register N = bytes 2N, 2N+1), map (CGarbeRio.s_Map), record
    /// (TModbusDataRecord_SK264), event records, archive banks and value groups (its description
    /// generator writes SK-264's group sizes); so all of it, reads and decoding included, is
    /// CGarbeRio's. Only the driver's source names are its own, in CGarbeRio's order.
    /// </summary>
    public class CSpeconDeviceSk295 : GarbeRio.CGarbeRio
    {
        public CSpeconDeviceSk295(Globals.CModbusManager.TIOParameters pIo) : base(pIo)
        {
        }

        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            return PrepareAndControlWriteItem(write_value, (GarbeRio.BIG_SOURCE_NAME)bigSourceName, iType, ItemNumber, pKind);
        }

        public int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
        {
            return CopyStructsByType((GarbeRio.BIG_SOURCE_NAME)bigSourceName);
        }
    }
}
