namespace SpeconDeviceSk360
{
    /// <summary>
    /// Item sources of the SK-360 driver, in the order of the other Specon devices; the driver
    /// sizes its group arrays RECORD_NS + 1. NO_SOURCE marks an item of no group; UNKNOWN, the
    /// attributes' first value, is NO_SOURCE.
    /// </summary>
    public enum BIG_SOURCE_NAME
    {
        CONNECTION, DEVICE_INFO, RECORD_CURRENT, RECORD_ARCHIVE, RECORD_REGISTRATION, RECORD_CHANGE_BD, RECORD_ADMIN_EVENT, RECORD_NS,
        NO_SOURCE, UNKNOWN = NO_SOURCE
    }

    public enum DEVICE_INFO_ItemType { DEVICE_TYPE, SOFTWARE_VERSION, HARDWARE_VERSION, BYTE_ORDER, WORD_ORDER, RELEASE_DATE }

    /// <summary>The groups of an SK-360 record: only those every Specon record has.</summary>
    public enum CURRENT_RECORD_ItemType
    {
        CHRONO_ITEM, ANALOG_PARAMS_ITEM, AVAR_PRED_SIT_ITEM, SYS_SOST_ITEM, SOST_INPUTS_ITEM, SOST_OUTPUTS_ITEM, COMMON_ITEM
    }

    public enum SYS_SOST_ItemNumber { STRING, NUMBER }

    public enum COMMON_ItemNumber { COMMON_ITEM_CAUSE_OF_AVAR, COMMON_ITEM_BLOCKED_ZNO, COMMON_ITEM_CURRENT_OPER }

    public enum CHANGE_BD_RECORD { TEXT }

    public enum ADMIN_RECORD { TEXT }
}

namespace SKV
{
    /// <summary>Item types of the SK-360 link items, as the other drivers number them.</summary>
    public enum CONNECTION_ItemType { CONNECTION_STATUS = 0, CONNECTED_FLAG = 1, READY4DOWN_FLAG = 3 }
}
