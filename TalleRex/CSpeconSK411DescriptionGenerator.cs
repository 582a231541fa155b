namespace TalleRex
{
    /// <summary>
    /// СПЕКОН СК-411 (RECORD SOST_VALVE, SOST_LATCH, SOST_REG, manual control, start/stop and
    /// parameters): the sizes of SK-602 ДСП (012 COPCValuesCollection), a device with the same
    /// commands, as no source gives its own; its gates (Latch) as SK-602's Valve, its valves as
    /// SK-602's Clapper.
    /// </summary>
    public class CSpeconSK411DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK411DescriptionGenerator()
        {
            m_AnalogCnt = 32;
            m_AvarPredSitCnt = 1305;
            m_AvarPredSitParts = 41;
            m_Groups = new TGroup[] { new TGroup("Valve", "Состояние ФК", 11),
                                      new TGroup("Latch", "Состояние задвижек", 22), new TGroup("SostReg", "Состояние рег-ов", 4) };
        }
    }
}
