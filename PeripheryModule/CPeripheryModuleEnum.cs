/*
 * Enumerations that name groups of device parameters and the items inside each group.
 * BIG_SOURCE_NAME lists the groups, and most groups have a matching *_TYPE enum for their items.
 * Every enum numbers its members from zero with no gaps. Each one ends in SIZE, which equals the
 * count of the members before it.
 */
namespace PeripheryModule
{
    /// <summary>
    /// The groups are numbered 0 to 14, and their names pair with the item enums below, for example
    /// DEVICE_INFO with DEVICE_INFO_TYPE. Inserting a group anywhere but just before SIZE renumbers
    /// every later group and raises SIZE.
    /// </summary>
    public enum BIG_SOURCE_NAME
    {
        DEVICE_INFO = 0,
        COMM_PORT = 1,
        DEVICE_STATUS = 2,
        WATCH_DOG = 3,
        IDENTIFICATION = 4,
        ANALOG_PART_TUNES = 5,
        ANALOG_PART_TECH_VALUES = 6,
        ANALOG_PART_FIRST_VALUES = 7,
        ANALOG_PART_NS = 8,
        ANALOG_PART_SECOND_VALUES = 9,
        DISCRETE_PART_TUNES = 10,
        DISCRETE_PART_TIMEOUTS = 11,
        DISCRETE_PART_VALUES_READ_STRUCT = 12,
        DISCRETE_PART_VALUES_WRITE_STRUCT = 13,
        DISCRETE_PART_SHIM = 14,
        /// <summary>
        /// SIZE is not a group itself. At 15 it counts groups 0 to 14, so a loop from 0 while the
        /// index stays below SIZE meets each group exactly once.
        /// </summary>
        SIZE = 15
    }

    public enum DEVICE_INFO_TYPE
    {
        STR_DEVICE_TYPE = 0,
        STR_SOFTWARE_VERSION = 1,
        STR_HARDWARE_VERSION = 2,
        STR_BYTE_ORDER = 3,
        STR_WORD_ORDER = 4,
        STR_RELEASE_DATE = 5,
        /// <summary>
        /// Six string items, 0 to 5, so SIZE is 6.
        /// </summary>
        SIZE = 6
    }

    public enum COMM_PORT_TYPE
    {
        NET_ADDRESS = 0,
        BAUD_RATE = 1,
        RX_TIMEOUT = 2,
        PROTOCOL_TYPE = 3,
        SIZE = 4
    }

    public enum DEVICE_STATUS_TYPE
    {
        CALIBR_ENABLE = 0,
        JUMPER_ACCESS_ENABLE = 1,
        TUNE_ACCESS_ENABLE = 2,
        TANGO_TUNE_ACCESS_ENABLE = 3,
        JUMPER_ACCESS_OK = 4,
        FLASH_WRITE_STATUS = 5,
        DATA_SEGMENT_ERROR = 6,
        STATUS_STARTUP = 7,
        STARTUP_ERROR_STATUS = 8,
        STATUS_REGISTER = 9,
        RESET_STATUS_STARTUP = 10,
        SIZE = 11
    }

    public enum WATCH_DOG_TYPE
    {
        TIMEOUT_STARTUP = 0,
        SIZE = 1
    }

    public enum IDENTIFICATION_TYPE
    {
        NAME = 0,
        SIZE = 1
    }

    /// <summary>
    /// ARCHIVE_TYPE has no matching member in BIG_SOURCE_NAME, unlike the other item enums.
    /// </summary>
    public enum ARCHIVE_TYPE
    {
        CURRENT = 0,
        SIZE = 1
    }

    public enum ANALOG_PART_TUNE_TYPE
    {
        TYPE = 0,
        SIZE = 1
    }

    public enum ANALOG_PART_TECH_VALUE_TYPE
    {
        VALUE_ADC = 0,
        VALUE_F = 1,
        VALUE_F_MOMENT = 2,
        VALUE_F_VIRT = 3,
        VALUE_N = 4,
        SIZE = 5
    }

    public enum ANALOG_PART_FIRST_VALUE_TYPE
    {
        VALUE_I = 0,
        VALUE_F = 1,
        VALUE_F_MOMENT = 2,
        VALUE_F_VIRT = 3,
        VALUE_N = 4,
        SIZE = 5
    }

    public enum ANALOG_PART_NS_TYPE
    {
        VALUE_NS_IR = 0,
        VALUE_NS_FN = 1,
        SIZE = 2
    }

    public enum ANALOG_PART_SECOND_VALUE_TYPE
    {
        USE = 0,
        VALUE = 1,
        V = 2,
        NS = 3,
        SIZE = 4
    }

    public enum DISCRETE_PART_TUNE_TYPE
    {
        TYPE = 0,
        SIZE = 1
    }

    public enum DISCRETE_PART_TIMEOUTS_TYPE
    {
        K_MUL = 0,
        N_MUL = 1,
        SIZE = 2
    }

    public enum DISCRETE_PART_VALUES_READ_STRUCT_TYPE
    {
        INPUT_STATE = 0,
        OUTPUT_STATE = 1,
        RUDIMENT_TIMEOUT = 2,
        SIZE = 3
    }

    /// <summary>
    /// This is the largest item set. Positions 4 to 9 alternate an input number with its state for
    /// three inputs, e.g. INPUT_NO_2 is 6 and INPUT_STATE_2 is 7.
    /// </summary>
    public enum DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE
    {
        DESIRED_STATE = 0,
        WORK_TIMEOUT = 1,
        TIMEOUT_AUX = 2,
        RULE = 3,
        INPUT_NO_1 = 4,
        INPUT_STATE_1 = 5,
        INPUT_NO_2 = 6,
        INPUT_STATE_2 = 7,
        INPUT_NO_3 = 8,
        INPUT_STATE_3 = 9,
        MASKA = 10,
        IS_TRIGGER = 11,
        TRIGGER_TO_RESET = 12,
        TIMEOUT_ANTIDREB = 13,
        COMMAND_TO_WRITE = 14,
        /// <summary>
        /// SIZE is 15, covering items 0 to 14, and matches BIG_SOURCE_NAME.SIZE only by coincidence
        /// of counts.
        /// </summary>
        SIZE = 15
    }

    /// <summary>
    /// With one item, CURRENT is 0 and SIZE is 1, the same shape as the other single-item enums.
    /// </summary>
    public enum DISCRETE_PART_SHIM_TYPE
    {
        CURRENT = 0,
        SIZE = 1
    }
}
