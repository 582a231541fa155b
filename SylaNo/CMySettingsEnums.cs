namespace SylaNo
{
    /// <summary>
    /// The SK-290 driver's names for the item sources and types, numbered as the SK-264's
    /// (013 CMySettingsEnums.cs); UndefinedSource marks an item of no source.
    /// </summary>
    public enum BIG_SOURCE_NAME { ConnectionInfo, DeviceInfo, CurrentRecord, ArchiveCurrent, ArchiveRegister, ArchiveChangeBD,
        ArchiveAdminEvent, ArchiveNS, UndefinedSource };
    public enum CONNECTION_INFO { C_STR = 0, C_MODEM_CONNECTED = 1, C_CAN_DISCONNECT = 3 };
    public enum DEVICE_INFO { DT_TYPE, DT_VERS, DT_VERS_DET, DT_BYTE_SWAP, DT_WORD_SWAP, DT_RELEASE_DATA };
    public enum CHANGE_BD_RECORD { mt_CHANGE_BD_TEXT };
    public enum ADMIN_RECORD { mt_ADMIN_EVENT_TEXT };
}
