/*
 * Defines sets of gap-free integer constants starting at zero, and in every enum the last member,
 * SIZE, equals the count of members before it.
 */
namespace TorriRo
{
    /// <summary>
    /// Values run from 0 to 8 with none repeated; DEVICE_INFO is listed first but holds 1, so
    /// declaration order differs from numeric order, and SIZE is 9.
    /// </summary>
    public enum BIG_SOURCE_NAME
    {
        DEVICE_INFO = 1,
        CONNECTION_PARAMS = 0,
        CURRENT_RECORD = 2,
        ARCHIVE_RECORD = 3,
        REGISTER_RECORD = 4,
        CHANGE_BD_RECORD = 5,
        ADMIN_EVENTS_RECORD = 6,
        NS_ARCH_RECORD = 7,
        MANUAL_MANAGE = 8,
        SIZE = 9
    }
    public enum COMMON_TYPE
    {
        CAUSE_OF_AVAR = 0,
        BLOCKED_Z_NO = 1,
        CURRENT_OPER = 2,
        SIZE = 3
    }
    public enum DEVICE_INFO_TYPE
    {
        STR_DEVICE_TYPE = 0,
        STR_SOFTWARE_VERSION = 1,
        STR_HARDWARE_VERSION = 2,
        STR_BYTE_ORDER = 3,
        STR_WORD_ORDER = 4,
        STR_RELEASE_DATE = 5,
        SIZE = 6
    }
    public enum CONNECTION_PARAMS_TYPE
    {
        CONNECTION_STATE = 0,
        MODEM_CONNECTED = 1,
        READY_4_DISCONNECT = 2,
        CAN_DISCONNECT = 3,
        SIZE = 4
    }
    public enum MANUAL_MANAGE_TYPE
    {
        MECH_TYPE = 0,
        MECH_NO = 1,
        CMD = 2,
        TOUT = 3,
        EXE = 4,
        RESULT = 5,
        SIZE = 6
    }
    /// <summary>
    /// Thirteen members numbered 0 to 12 without gaps, so SIZE (13) is one past the highest index.
    /// </summary>
    public enum RECORD
    {
        WORK_CHRONO = 0,
        ANALOG_VALUES = 1,
        AVAR_PRED_SIT = 2,
        SYS_SOST = 3,
        SOST_INPUTS = 4,
        SOST_OUTPUTS = 5,
        COMMON = 6,
        SOST_REG = 7,
        SOST_VALVE = 8, 
        SOST_FUN = 9,
        SOST_CLAPPER = 10,
        SOST_NASOS = 11,
        SOST_NASOS_GR = 12,
        SIZE = 13
    }
    /// <summary>
    /// Holds just one value, TEXT at 0, so SIZE is 1.
    /// </summary>
    public enum ADMIN_RECORD
    {
        TEXT = 0,
        SIZE = 1
    }
    public enum CHANGE_BD_RECORD
    {
        TEXT = 0,
        SIZE = 1,
    }
    /// <summary>
    /// Holds STRING at 0 and NUMBER at 1, so SIZE is 2.
    /// </summary>
    public enum RECORD_SYS_SOST
    {
        STRING = 0,
        NUMBER = 1,
        SIZE = 2
    }
}
