namespace SylaNo
{
    /// <summary>
    /// СПЕКОН СК-290: the pump station groups, with the sizes of SK-264 (013 COPCValuesCollection),
    /// as no source gives its own.
    /// </summary>
    public class CSpeconSK290DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK290DescriptionGenerator()
        {
            m_Groups = NasosGroups(6, 20, 28, 2, 1);
        }
    }
}
