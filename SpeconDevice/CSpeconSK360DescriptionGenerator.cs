namespace SpeconDeviceSk360
{
    /// <summary>
    /// СПЕКОН СК-360: its records hold only the groups every Specon record has
    /// (CURRENT_RECORD_ItemType).
    /// </summary>
    public class CSpeconSK360DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator
    {
    }
}
