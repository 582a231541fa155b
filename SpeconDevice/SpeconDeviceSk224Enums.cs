namespace SpeconDeviceSk224
{
    /// <summary>
    /// Item sources of the SK-224 driver, in the order of the other Specon devices; the driver
    /// sizes its group arrays 8 and indexes them by these values. BigLast marks an item of no
    /// group; BIG_NONE, the attributes' first value, is BigNone.
    /// </summary>
    public enum BIG_SOURCE_NAME
    {
        BigNone, DeviceInfo, Current, ArchiveCurrent, ArchiveRegister, ChangeBD, AdminEvent, Ns, BigLast,
        BIG_NONE = BigNone
    }

    public enum CHANGE_BD_RECORD { Text }

    public enum ADMIN_RECORD { Text }
}
