namespace TalleRex {
    /// <summary>
    /// Константы, описывающие типы тегов для прибора.
    /// </summary>
    public enum DEVICE_INFO_TYPE {
        STR_DEVICE_TYPE = 0,
        STR_SOFTWARE_VERSION = 1,
        STR_HARDWARE_VERSION = 2,
        STR_BYTE_ORDER = 3,
        STR_WORD_ORDER = 4,
        STR_RELEASE_DATE = 5,
        /// <summary>
        /// SIZE is one past the last index (6 here). A new member should take the current SIZE
        /// value, and SIZE should then grow by one.
        /// </summary>
        SIZE = 6
    }

    /// <summary>
    /// Константы, описывающие структуру общих тегов для типа Устройтсво.
    /// </summary>
    public enum COMMON_TYPE {
        CAUSE_OF_AVAR = 0,
        BLOCKED_Z_NO = 1,
        CURRENT_OPER = 2,
        SIZE = 3
    }

    /// <summary>
    /// Константы, описывающие структуру общих тегов для типа Соединение.
    /// </summary>
    public enum CONNECTION_PARAMS_TYPE {
        CONNECTION_STATE = 0,
        MODEM_CONNECTED = 1,
        READY_4_DISCONNECT = 2,
        CAN_DISCONNECT = 3,
        SIZE = 4
    }

    /// <summary>
    /// Константы, описывающие структуру тегов для пуска / останова насосов.
    /// </summary>
    public enum PUSK_STOP_TYPE {
        PASSWORD = 0,
        CMD = 1,
        RESULT = 2,
        SIZE = 3
    }

    /// <summary>
    /// Константы, описывающие структуру тегов для абстрактных параметров.
    /// </summary>
    public enum ABSTRACT_PARAMS_TYPE {
        PAR_NO = 0,
        VALUE = 1,
        EXT_VALUE = 2,
        /// <summary>
        /// PASSWORD is index 3 here but index 0 in PUSK_STOP_TYPE. A shared name does not mean a
        /// shared index across these enums.
        /// </summary>
        PASSWORD = 3,
        EXE = 4,
        RESULT = 5,
        SIZE = 6
    }

    /// <summary>
    /// Константы, описывающие структуру абстрактных записей.
    /// </summary>
    public enum RECORD {
        WORK_CHRONO = 0,
        ANALOG_VALUES = 1,
        AVAR_PRED_SIT = 2,
        SYS_SOST = 3,
        SOST_INPUTS = 4,
        SOST_OUTPUTS = 5,
        COMMON = 6,
        SOST_VALVE = 7,
        SOST_LATCH = 8,
        SOST_REG = 9,
        SIZE = 10
    }

    /// <summary>
    /// Константы, описывающие структуру записи о системном состоянии.
    /// </summary>
    public enum RECORD_SYS_SOST {
        /// <summary>
        /// Declaration order does not match the values here. STRING is index 0 and NUMBER is index
        /// 1, and only the values decide positions.
        /// </summary>
        NUMBER = 1,
        STRING = 0,
        SIZE = 2
    }

    /// <summary>
    /// Структура текстовой записи об изменении БД.
    /// </summary>
    public enum CHANGE_BD_RECORD {
        TEXT = 0,
        SIZE = 1
    }

    /// <summary>
    /// Структура текстовой записи о событиях администрирования.
    /// </summary>
    public enum ADMIN_RECORD {
        TEXT = 0,
        SIZE = 1
    }

    /// <summary>
    /// Структура тегов для ручного управления устройством.
    /// </summary>
    public enum MANUAL_MANAGE_TYPE {
        MECH_TYPE = 0,
        MECH_NO = 1,
        CMD = 2,
        TOUT = 3,
        EXE = 4,
        RESULT = 5,
        SIZE = 6
    }

    /// <summary>
    /// Константы, описывающие структуру тегов.
    /// </summary>
    public enum BIG_SOURCE_NAME {
        CONNECTION_PARAMS = 0,
        DEVICE_INFO = 1,
        CURRENT_RECORD = 2,
        ARCHIVE_RECORD = 3,
        REGISTER_RECORD = 4,
        CHANGE_BD_RECORD = 5,
        ADMIN_EVENTS_RECORD = 6,
        NS_ARCH_RECORD = 7,
        MANUAL_MANAGE = 8,
        PUSK_STOP_MANAGE = 9,
        ABSTRACT_PARAMS = 10,
        /// <summary>
        /// The same rule applies here: indices 0..10 are in use and SIZE is 11. Every value is
        /// written out, so the compiler accepts a duplicate or a gap without warning.
        /// </summary>
        SIZE = 11
    }
}
