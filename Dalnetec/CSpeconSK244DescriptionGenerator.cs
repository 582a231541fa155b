namespace Dalnetec
{
    /// <summary>
    /// СПЕКОН СК-244 (RECORD SOST_K .. SOST_NASOS_GR, manual control): the sizes of SK-264 (013
    /// COPCValuesCollection), as no source gives its own.
    /// </summary>
    public class CSpeconSK244DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK244DescriptionGenerator()
        {
            m_Groups = NasosGroups(6, 20, 28, 2, 1);
        }
    }
}
