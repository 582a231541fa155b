/*
 * Enums that split records into groups for configuration and number the fields inside each group
 * from zero. Each enum ends with SIZE, set to its last member plus one, so SIZE equals the member
 * count.
 */
namespace ObtaTro
{
    // разделение записей на группы для реализации конфигурации
    public enum BIG_SOURCE_NAME
    {
        CONNECTION_PARAMS,
        DEVICE_INFO,
        CURRENT_RECORD,
        ARCHIVE_RECORD,
        REGISTER_RECORD,
        CHANGE_BD_RECORD,
        ADMIN_EVENTS_RECORD,
        NS_ARCH_RECORD,
        MANUAL_MANAGE,
        PUSK_STOP_MANAGE,
        ABSTRACT_PARAMS,
        /// <summary>
        /// ABSTRACT_PARAMS is 10, so SIZE is 11. A group added after it must also go into SIZE.
        /// </summary>
        SIZE = ABSTRACT_PARAMS + 1
    }    

    public enum CONNECTION_PARAMS_TYPE
    {
        CONNECTION_STATE,
        MODEM_CONNECTED,
        READY_4_DISCONNECT,
        CAN_DISCONNECT,
        SIZE = CAN_DISCONNECT+1
    }

    public enum RECORD
    {
        WORK_CHRONO,
        ANALOG_VALUES,
        AVAR_PRED_SIT,
        SYS_SOST,
        SOST_INPUTS,
        SOST_OUTPUTS,
        COMMON,

        /// <summary>
        /// The blank line does not restart numbering: COMMON is 6, SOST_FUN is 7, SOST_REG is 12,
        /// and RECORD.SIZE is 13.
        /// </summary>
        SOST_FUN,
        SOST_NORIA,
        SOST_TRANSPORT,
        SOST_VALVE,
        SOST_CLAPPER,
        SOST_REG,
        SIZE = SOST_REG + 1
    }

    public enum COMMON_TYPE
    {
        CAUSE_OF_AVAR,
        BLOCKED_Z_NO,
        CURRENT_OPER,
        SIZE = CURRENT_OPER + 1
    }

    public enum RECORD_SYS_SOST
    {
        STRING,
        NUMBER,
        SIZE = NUMBER + 1
    }
    public enum ADMIN_RECORD
    {
        TEXT,
        SIZE = TEXT + 1
    }

    public enum CHANGE_BD_RECORD
    {
        TEXT,
        SIZE = TEXT + 1
    }
}
