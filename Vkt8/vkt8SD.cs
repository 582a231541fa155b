
namespace Vkt8
{
    /// <summary>
    /// A record holds a single text field, so SIZE is 1.
    /// </summary>
    public enum ADMIN_RECORD
    {                           // запись в журнале админсобытий
        TEXT = 0,                   // текст сообщения
        SIZE = 1                    // размер массива
    }

    public enum ARCHIVE_TYPE
    {                        // Тип архива
        CURRENT = 0,                // текущие данные
        ARCHIVE_HOUR = 1,           // почасовые
        ARCHIVE_DAILY = 2,          // суточные
        ARCHIVE_MONTH = 3,          // месячные
        ARCHIVE_DEC = 4,            // декадные
        ARCHIVE_REGISTER = 5,       // архив Regisrator
        ARCHIVE_CHANGE_BD = 6,      // журнал изменения БД
        ARCHIVE_ADMIN_EVENTS = 7,   // журнал админсобытий

        /// <summary>
        /// Every value here is explicit, so SIZE must be raised by hand to one past the last member
        /// (7 + 1 = 8) when one is added.
        /// </summary>
        SIZE = 8                    // размер массива. ВНИМАНИЕ! если в enum задаются значения, их нужно завести и в th3up
    }

    public enum BIG_SOURCE_NAME
    {                       // имя события/тревоги/архива/значения
        CONNECTION_PARAMS = 0,      // параметры связи
        DEVICE_INFO = 1,            // идентификационная информация устройства
        COMMON = 2,                 // общие параметры

        PIPE_W = 3,                 // параметры трубопровода 1
        WARM_INPUT_W = 4,           // параметры входа тепловычислителя
        PIPE_G = 5,                 // параметры трубопровода 2
        EXT_PAR_W = 6,              // внешние параметры 1 трубопровода
        EXT_PAR_G = 7,              // внешние параметры 2 трубопровода

        /// <summary>
        /// Same name as in ARCHIVE_TYPE but a different value (8 here, 6 there), so the two enums
        /// cannot be converted into each other by number.
        /// </summary>
        ARCHIVE_CHANGE_BD = 8,      // журнал изменения БД
        ARCHIVE_ADMIN_EVENTS = 9,   // журнал админсобытий

        /// <summary>
        /// Also set by hand: 9 + 1 = 10.
        /// </summary>
        SIZE = 10                   // размер массива в enum. ВНИМАНИЕ: если в enum задаются значения, их нужно завести и в th3up
    }

    public enum CHANGE_BD_RECORD
    {                           // запись в журнале изменений БД
        TEXT = 0,                   // текст сообщения
        SIZE = 1                    // размер массива
    }

    public enum COMMON
    {                              // параметры группы «Общие параметры»
        CURRENT_DATE_TIME = 0,         // Текущее время, дата
        SIZE = 1
    }

    public enum CONNECTION_PARAMS_TYPE
    {                   // параметры связи
        CONNECTION_STATE = 0,      // состояние связи
        MODEM_CONNECTED = 1,       // к ВКТ подключен модем
        READY_4_DISCONNECT = 2,    // во вкт накоплены новые записи архива по сравнению с прочитанными устройством сбора
        CAN_DISCONNECT = 3,        // данные полностью перенесены в устройство сбора

        SIZE = 4                   // размер массива
    }

    public enum DEVICE_INFO_TYPE
    {                   // параметры идентификационной информации устройства
        STR_DEVICE_TYPE = 0,       // тип Устройства
        STR_SOFTWARE_VERSION = 1,  // номер версии программного обеспечения
        STR_HARDWARE_VERSION = 2,  // номер версии встроенного ПО измерительного модуля
        STR_BYTE_ORDER = 3,        // длина ведущего байта сумматоров
        STR_WORD_ORDER = 4,        // длина ведущего слова сумматоров
        STR_RELEASE_DATE = 5,      // дата выпуска ВКТ

        SIZE = 6                   // размер массива
    }

    public enum EXT_PAR
    {                      // параметры группы «Внешние параметры»
        VALUE = 0,             // Значение
        NS_MIN = 1,            // Нижняя граница
        NS_MAX = 2,            // Верхняя граница
        NS_OTS = 3,            // Отсечка

        SIZE = 4
    }

    public enum PIPE_G
    {                      // параметры группы "Параметры трубопровода"
        /// <summary>
        /// Members from here on take implicit values in declaration order, so inserting or moving
        /// one renumbers every member after it.
        /// </summary>
        DATE_TIME = 0,         // Время и дата перехода архивной записи (= Текущее время и дата)
        T_VALUE,               // Температура
        T_NS_MIN,              // Нижняя граница
        T_NS_MAX,              // Верхняя граница
        Pa_VALUE,              // Абсолютное давление
        Pi_VALUE,              // Избыточное давление
        dP_VALUE,              // Перепад давлений
        P_NS_MIN,              // Нижняя граница
        P_NS_MAX,              // Верхняя граница

        Vr_VALUE,              // Объемный расход
        Vnu_VALUE,             // Объёмный расход нарастающим итогом
        Vrds_VALUE,            // Объём газа при стандартных условиях
        V_NS_MIN,              // Нижняя граница
        V_NS_MAX,              // Верхняя граница

        V_NS_OTS,              // Отсечка 3.5%
        V_NS_APP,              // Аппроксимация
        V_NS_RDS,              // Значение порога срабатывания З-го вида вычислений при нестационарном потоке
        C_VALUE,               // Концентрация Н2S
        CO2_VALUE,             // Концентрация СО2
        N2_VALUE,              // Концентрация N2
        R0_VALUE,              // Дополнительный параметр: плотность газа при стандартных условиях
        tNonCalcTime_VALUE,    // Время работы контроллера без фиксации архива Tст

        /// <summary>
        /// The totals reuse the names of the _VALUE members at 9, 10, 11 and 21 but have their own
        /// indices, 22 to 25.
        /// </summary>
        Vr_ITOG,               // Объемный расход
        Vnu_ITOG,              // Объёмный расход нарастающим итогом
        Vrds_ITOG,             // Объём газа при стандартных условиях
        tNonCalcTime_ITOG,     // Время работы контроллера без фиксации архива Tст

        /// <summary>
        /// One past the last member: 26, with tNonCalcTime_ITOG at 25. It grows by itself when a
        /// member is added above it.
        /// </summary>
        SIZE                   // размер массива
    }
}
