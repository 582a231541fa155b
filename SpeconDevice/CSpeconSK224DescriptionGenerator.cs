namespace SpeconDeviceSk224
{
    /// <summary>
    /// СПЕКОН СК-224: the pump station groups, with the sizes of SK-264 (013 COPCValuesCollection),
    /// as no source gives its own.
    /// </summary>
    public class CSpeconSK224DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
        public CSpeconSK224DescriptionGenerator()
        {
            m_Groups = NasosGroups(6, 20, 28, 2, 1);
        }
    }
}
