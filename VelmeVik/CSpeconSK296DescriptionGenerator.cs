namespace VelmeVik
{
    /// <summary>
    /// СПЕКОН СК-296 (RECORD SOST_K .. SOST_NASOS_GR, manual control), with the group sizes its
    /// RECORD enum states.
    /// </summary>
    public class CSpeconSK296DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK296DescriptionGenerator()
        {
            m_Groups = NasosGroups(4, 2, 8, 8, 2);
        }
    }
}
