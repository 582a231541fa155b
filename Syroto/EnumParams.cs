/*
 * Integer codes for record kinds, data sources, connection state, device info, manual control and
 * system state fields. In every enum the other members run from zero with no gaps, and SIZE is one
 * past the highest, so it equals their count. Adding a member keeps that rule only if SIZE is
 * raised to match.
 */
namespace Syroto
{
    public enum ADMIN_RECORD
    {
        TEXT = 0,
        SIZE = 1
    }

    /// <summary>
    /// Members are listed from SIZE down to zero, but declaration order does not change their
    /// explicit values.
    /// </summary>
    public enum BIG_SOURCE_NAME
    {
        SIZE = 9,
        MANUAL_MANAGE = 8,
        NS_ARCH_RECORD = 7,
        ADMIN_EVENTS_RECORD = 6,
        CHANGE_BD_RECORD = 5,
        REGISTER_RECORD = 4,
        ARCHIVE_RECORD = 3,
        CURRENT_RECORD = 2,
        DEVICE_INFO = 1,
        CONNECTION_PARAMS = 0
    }

    public enum CHANGE_BD_RECORD
    {
        TEXT = 0,
        SIZE = 1
    }

    public enum COMMON_TYPE
    {
        SIZE = 3,
        CURRENT_OPER = 2,
        BLOCKED_Z_NO = 1,
        CAUSE_OF_AVAR = 0
    }

    public enum CONNECTION_PARAMS_TYPE
    {
        SIZE = 4,
        CAN_DISCONNECT = 3,
        READY_4_DISCONNECT = 2,
        MODEM_CONNECTED = 1,
        CONNECTION_STATE = 0
    }

    public enum DEVICE_INFO_TYPE
    {
        SIZE = 6,
        STR_RELEASE_DATE = 5,
        STR_WORD_ORDER = 4,
        STR_BYTE_ORDER = 3,
        STR_HARDWARE_VERSION = 2,
        STR_SOFTWARE_VERSION = 1,
        STR_DEVICE_TYPE = 0,
    };

    public enum MANUAL_MANAGE_TYPE
    {
        SIZE = 6,
        /// <summary>
        /// EXE and RESULT are declared out of numeric order: EXE is 4 and RESULT is 5, so SIZE of 6
        /// still counts six members.
        /// </summary>
        EXE = 4,
        RESULT = 5,
        TOUT = 3,
        CMD = 2,
        MECH_NO = 1,
        MECH_TYPE = 0
    }

    public enum RECORD
    {
        /// <summary>
        /// Thirteen members, WORK_CHRONO at 0 through SOST_NASOS_GR at 12.
        /// </summary>
        SIZE = 13,
        SOST_NASOS_GR = 12,
        SOST_NASOS = 11,
        SOST_CLAPPER = 10,
        SOST_FUN = 9,
        SOST_VALVE = 8,
        SOST_REG = 7,
        COMMON = 6,
        SOST_OUTPUTS = 5,
        SOST_INPUTS = 4,
        SYS_SOST = 3,
        AVAR_PRED_SIT = 2,
        ANALOG_VALUES = 1,
        WORK_CHRONO = 0,
    }

    public enum RECORD_SYS_SOST
    {
        SIZE = 2,
        NUMBER = 1,
        STRING = 0
    }
}
