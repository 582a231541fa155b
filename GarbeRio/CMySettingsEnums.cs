/*
 * Index enums for the settings data: each numbers its entries from 0, and the trailing SIZE member
 * equals the count of real entries, so it can size arrays or bound loops over them.
 * BIG_SOURCE_NAME numbers the top-level data sources, and its CHANGE_BD_RECORD member shares its
 * name with a separate enum.
 */
namespace GarbeRio
{
    public enum CONNECTION_PARAMS_TYPE{ CONNECTION_STATE/* 0 Модема */, MODEM_CONNECTED/* 1 */, 
        READY_4_DISCONNECT/* 2 */, CAN_DISCONNECT/*3*/, SIZE/* 4 */ };
    public enum DEVICE_INFO_TYPE { STR_DEVICE_TYPE/* 0 */, STR_SOFTWARE_VERSION/* 1 */,
        STR_HARDWARE_VERSION/* 2 */, STR_BYTE_ORDER/* 3 */, STR_WORD_ORDER/* 4 */,
        STR_RELEASE_DATE/* 5 */, SIZE/* 6 */};
    public enum RECORD { WORK_CHRONO/* 0 */, ANALOG_VALUES/* 1 */, AVAR_PRED_SIT/* 2 */,
        SYS_SOST/* 3 */, SOST_INPUTS/* 4 */, SOST_OUTPUTS/* 5 */, COMMON/* 6 */, SOST_K/* 7 */,
        SOST_REG/* 8 */, SOST_MECH/* 9 */, SOST_NASOS/* 10 */, SOST_NASOS_GR/* 11 */, SIZE/* 12 */ };
    public enum COMMON_TYPE { CAUSE_OF_AVAR/* 0 */, BLOCKED_Z_NO/* 1 */, CURRENT_OPER/* 2 */, SIZE/* 3 */ };
    public enum RECORD_SYS_SOST { STRING/* 0 */, NUMBER/* 1 */, SIZE /* 2 */};
    public enum CHANGE_BD_RECORD { TEXT /* 0 */, SIZE /* 1 */};
    public enum ADMIN_RECORD { TEXT /* 0 */, SIZE /* 1 */};
    public enum BIG_SOURCE_NAME { CONNECTION_PARAMS/* 0 */, DEVICE_INFO/* 1 */,
        CURRENT_RECORD/* 2 */, ARCHIVE_RECORD/* 3 */, REGISTER_RECORD/* 4 */, CHANGE_BD_RECORD/* 5 */,
        ADMIN_EVENTS_RECORD/* 6 */, NS_ARCH_RECORD/* 7 */, SIZE/* 8 */};
}
