namespace VelmeVik
{
    public enum BIG_SOURCE_NAME
    {
        CONNECTION_PARAMS,// инф по соединению
        DEVICE_INFO,// инф по устройству

        CURRENT_RECORD,// текущие данные KF
        ARCHIVE_RECORD,// архив KF
        REGISTER_RECORD,// структура регистров
        CHANGE_BD_RECORD,// изменения в БД
        ADMIN_EVENTS_RECORD,// архив событий
        NS_ARCH_RECORD,// архив изменения НС
        MANUAL_MANAGE,// структура для управления
        /// <summary>
        /// SIZE takes the next value after the last member, 9 here, so new groups must go above it.
        /// </summary>
        SIZE
    } 
    
    public enum MANUAL_MANAGE_TYPE
    {
        MECH_TYPE,// код типа механизма
        MECH_NO,// код механизма
        CMD,// код команды
        TOUT,// выдержка времени после выполнения команды
        /// <summary>
        /// RESULT and EXE carry explicit values, so the source order differs from the numeric
        /// order: TOUT is 3, EXE is 4, RESULT is 5.
        /// </summary>
        RESULT = 5,// результат выполнения команды
        EXE = 4,// идет выполнение команды - 1
        /// <summary>
        /// SIZE is fixed by hand at 6, covering values 0 to 5, so a new field needs this number
        /// raised too.
        /// </summary>
        SIZE = 6
    }// структура для управлением в ручную по приказу от диспетчера
    
    public enum RECORD
    {
        // количество ТУТУ
        WORK_CHRONO,//  рабочее время

        // количество ТУТС
        ANALOG_VALUES,// аналоговые измерения
        AVAR_PRED_SIT,// состояния аварийных и предупредительных ситуаций

        // количество ТСТС
        SYS_SOST, // состояние системы
        SOST_INPUTS,// состояния дискретных входов  16
        SOST_OUTPUTS,// состояния дискретных выходов  16

        // количество ТСТИ
        COMMON,// общие
        SOST_K,// состояния коммутаторов 4

        // количество ТССИ
        SOST_REG,// состояния регуляторов 2
        SOST_MECH,// состояния задвижек 8
        SOST_NASOS,// состояния насосов 8
        SOST_NASOS_GR,// состояния насосных групп 2

        /// <summary>
        /// SIZE equals 12, the count of record fields above.
        /// </summary>
        SIZE
    }
    
    public enum ADMIN_RECORD
    {
        TEXT,
        SIZE
    }

    public enum CHANGE_BD_RECORD
    {
        TEXT,
        SIZE
    }

    public enum RECORD_SYS_SOST
    {
        STRING,
        NUMBER,
        SIZE
    }
    
    public enum COMMON_TYPE
    {
        CAUSE_OF_AVAR,
        BLOCKED_Z_NO,
        CURRENT_OPER, 
        SIZE
    }

    public enum CONNECTION_PARAMS_TYPE
    {
        CONNECTION_STATE,// состояние соединения
        MODEM_CONNECTED,// состояние модема
        READY_4_DISCONNECT,// готовность модема 
        CAN_DISCONNECT,// можно установить флаг отключения модема
        SIZE
    }

    public enum DEVICE_INFO_TYPE
    {
        STR_DEVICE_TYPE,        
        STR_SOFTWARE_VERSION,   
        STR_HARDWARE_VERSION,   
        STR_BYTE_ORDER,
        STR_WORD_ORDER,
        STR_RELEASE_DATE,
        SIZE
    }
}
