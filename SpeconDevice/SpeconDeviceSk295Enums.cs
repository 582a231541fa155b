namespace SpeconDeviceSk295
{
    /// <summary>
    /// Item sources of the SK-295 driver, in the order of the other Specon devices; the driver
    /// sizes its group arrays 8 and indexes them by these values (ARCHIVE_RECORD is the register).
    /// UNDEFINED marks an item of no group; SN_Sk295, the attributes' first value, is UNDEFINED.
    /// </summary>
    public enum BIG_SOURCE_NAME
    {
        CONNECTION, DEVICE_INFO, CURRENT_RECORD, ARCHIVE_CURRENT, ARCHIVE_RECORD, ARCHIVE_CHANGE_BD, ARCHIVE_ADMIN_EVENT, ARCHIVE_NS,
        UNDEFINED, SN_Sk295 = UNDEFINED
    }

    public enum CHANGE_BD_RECORD { CH_BD_TEXT }

    public enum ADMIN_RECORD { ADMIN_TEXT }
}
