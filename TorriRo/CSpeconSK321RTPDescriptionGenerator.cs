namespace TorriRo
{
    /// <summary>
    /// СПЕКОН СК-321 РТП (RECORD SOST_REG .. SOST_NASOS_GR, manual control): the sizes of SK-321
    /// (006 COPCValuesCollection), as no source gives its own.
    /// </summary>
    public class CSpeconSK321RTPDescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK321RTPDescriptionGenerator()
        {
            m_AvarPredSitCnt = 2728;
            m_AvarPredSitParts = 86;
            m_Groups = new TGroup[] { new TGroup("SostReg", "Состояние рег-ов", 24), new TGroup("Valve", "Задвижки", 14),
                                      new TGroup("Fun", "Вентиляторы", 4), new TGroup("Clapper", "Клапана", 2),
                                      new TGroup("NasosSost", "Состояние насосов", 12), new TGroup("NasosGrSost", "Сост.насосн.групп", 12) };
        }
    }
}
