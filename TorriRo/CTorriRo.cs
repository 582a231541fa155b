namespace TorriRo
{
    /// <summary>
    /// СПЕКОН СК-321 РТП. Nothing states a memory of its own, and its description generator writes
    /// the SK-321's record sizes and groups (SostReg, Valve, Fun, Clapper, NasosSost, NasosGrSost,
    /// in the order of its RECORD), so its memory is the SK-321's: the same image, map
    /// (CSyroto.s_Map), record, archive banks, value groups and manual-manage block; all of it,
    /// reads, decoding and the manual-manage write included, is CSyroto's. Only the driver's
    /// source names are its own, in CSyroto's order.
    /// </summary>
    public class CTorriRo : Syroto.CSyroto
    {
        public CTorriRo(Globals.CModbusManager.TIOParameters pIo) : base(pIo)
        {
        }

        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            return PrepareAndControlWriteItem(write_value, (Syroto.BIG_SOURCE_NAME)bigSourceName, iType, ItemNumber, pKind);
        }

        public int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
        {
            return CopyStructsByType((Syroto.BIG_SOURCE_NAME)bigSourceName);
        }
    }
}
