namespace MelleTro
{
    /// <summary>
    /// СПЕКОН СК-124 (RECORD SOST_K, SOST_REG, SOST_MECH, manual control): the sizes of SK-264 (013
    /// COPCValuesCollection), as no source gives its own.
    /// </summary>
    public class CSpeconSK124DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK124DescriptionGenerator()
        {
            m_Groups = NasosGroups(6, 20, 28, 0, 0);
        }
    }
}
