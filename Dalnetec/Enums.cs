/*
 * Declares enumerations whose members take implicit values from zero, each ending in a SIZE member
 * whose value equals the number of members before it.
 */
namespace Dalnetec
{
	public enum CONNECTION_PARAMS_TYPE
	{
		CONNECTION_STATE,
		MODEM_CONNECTED,
		READY_4_DISCONNECT,
		CAN_DISCONNECT,
		/// <summary>
		/// SIZE is 4 here, as CONNECTION_STATE through CAN_DISCONNECT take 0 to 3.
		/// </summary>
		SIZE
	};

	public enum ADMIN_RECORD
	{
		TEXT,
		SIZE
	};

	public enum CHANGE_BD_RECORD
	{
		TEXT,
		SIZE
	};

	public enum  DEVICE_INFO_TYPE
	{
		STR_DEVICE_TYPE,
		STR_SOFTWARE_VERSION,
		STR_HARDWARE_VERSION,
		STR_BYTE_ORDER,
		STR_WORD_ORDER,
		STR_RELEASE_DATE,
		SIZE
	};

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
		/// <summary>
		/// This member is named like the CHANGE_BD_RECORD enum but is a separate value, 5.
		/// </summary>
		SIZE
	};

	public enum COMMON_TYPE
	{
		CAUSE_OF_AVAR,
		BLOCKED_Z_NO,
		CURRENT_OPER,
		SIZE
	};

	public enum RECORD_SYS_SOST
	{
		STRING,
		NUMBER,
		SIZE
	};

	public enum RECORD
	{
		WORK_CHRONO,
		ANALOG_VALUES,
		AVAR_PRED_SIT,
		SYS_SOST,
		SOST_INPUTS,
		SOST_OUTPUTS,
		COMMON,
		SOST_K,
		SOST_REG,
		SOST_MECH,
		SOST_NASOS,
		SOST_NASOS_GR,
		/// <summary>
		/// SIZE is 12; reordering members shifts every later value.
		/// </summary>
		SIZE
	};

	public enum MANUAL_MANAGE_TYPE
	{
		MECH_TYPE,
		MECH_NO,
		CMD,
		TOUT,
		EXE,
		RESULT,
		SIZE
	};
}
