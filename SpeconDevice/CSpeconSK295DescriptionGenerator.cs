namespace SpeconDeviceSk295
{
    /// <summary>
    /// СПЕКОН СК-295: the pump station groups, with the sizes of SK-264 (013 COPCValuesCollection),
    /// as no source gives its own.
    /// </summary>
    public class CSpeconSK295DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK295DescriptionGenerator()
        {
            m_Groups = NasosGroups(6, 20, 28, 2, 1);
        }
    }
}
