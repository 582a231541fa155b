namespace Jalvivia
{
    /// <summary>
    /// СПЕКОН СК-602 ДСП (RECORD SOST_FUN .. SOST_REG, manual control, start/stop and parameters),
    /// with the sizes of its COPCValuesCollection.
    /// </summary>
    public class CSpeconSK601DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK601DescriptionGenerator()
        {
            m_AnalogCnt = 32;
            m_AvarPredSitCnt = 1305;
            m_AvarPredSitParts = 41;
            m_Groups = new TGroup[] { new TGroup("Fun", "Вентиляторы", 8), new TGroup("Noria", "Нории", 3),
                                      new TGroup("Transport", "Транспортеры", 8), new TGroup("Valve", "Задвижки", 22),
                                      new TGroup("Clapper", "Клапана, Механизмы", 11), new TGroup("SostReg", "Состояние рег-ов", 4) };
        }
    }
}
