namespace MelleTro
{
	/// <summary>
	/// Сообщения об ошибке чтения текущих значений
	/// </summary>
	public enum RECORD
	{
		/// <summary>
		/// Текст последнего суточного отчета ХРОНО
		/// </summary>
		WORK_CHRONO		= 0,
		/// <summary>
		/// Значения аналоговых величин
		/// </summary>
		ANALOG_VALUES	= 1,
		/// <summary>
		/// Час, минута и время обнаружения аварии по прогнозу износа оборудования
		/// </summary>
		AVAR_PRED_SIT	= 2,
		/// <summary>
		/// Сообщение о системной ошибке
		/// </summary>
		SYS_SOST		= 3,
		/// <summary>
		/// Состояние дискретных входов
		/// </summary>
		SOST_INPUTS		= 4,
		/// <summary>
		/// Состояние дискретных выходов
		/// </summary>
		SOST_OUTPUTS	= 5,
		/// <summary>
		/// Контроллер. информация
		/// </summary>
		COMMON			= 6,
		/// <summary>
		/// Состояние контактов конденсаторов
		/// </summary>
		SOST_K			= 7,
		/// <summary>
		/// Состояние регуляторов
		/// </summary>
		SOST_REG		= 8,
		/// <summary>
		/// Состояние механических устройств
		/// </summary>
		SOST_MECH		= 9,
		/// <summary>
		/// Битов в словах состояния устройства
		/// </summary>
		SIZE			= 10
	}

	/// <summary>
	/// Поля записи об ошибке во время чтения сообщения о системной ошибке
	/// </summary>
	public enum RECORD_SYS_SOST
	{
		/// <summary>
		/// Поле с кодом ошибки
		/// </summary>
		NUMBER = 1,
		/// <summary>
		/// Поле с текстом ошибки
		/// </summary>
		STRING = 0,
		/// <summary>
		/// Полей записи об ошибках
		/// </summary>
		SIZE = 2
	};
	
	/// <summary>
	/// Типы информации из общих регистров
	/// </summary>
	public enum COMMON_TYPE
	{
		/// <summary>
		/// Контроллер. Размыкания Q
		/// </summary>
		CAUSE_OF_AVAR		= 0,
		/// <summary>
		/// Z общего вида выключателя. Ом
		/// </summary>
		BLOCKED_Z_NO		= 1,
		/// <summary>
		/// Контроллер. Регистратор событий
		/// </summary>
		CURRENT_OPER		= 2,
		/// <summary>
		/// Битов в словах состояния устройства
		/// </summary>
		SIZE				= 3
	}

	/// <summary>
	/// Поля записи файла о состоянии связи
	/// </summary>
	public enum CONNECTION_PARAMS_TYPE
	{
		/// <summary>
		/// Состояние выполнения процедуры подключения
		/// </summary>
		CONNECTION_STATE	= 0,
		/// <summary>
		/// Состояние связи
		/// </summary>
		MODEM_CONNECTED		= 1,
		/// <summary>
		/// Время до разрыва связи
		/// </summary>
		READY_4_DISCONNECT	= 2,
		/// <summary>
		/// Есть связь. Есть новые файлы
		/// </summary>
		CAN_DISCONNECT		= 3,
		/// <summary>
		/// Number of connection fields. It is one past the highest field, CAN_DISCONNECT = 3, so a
		/// buffer of SIZE entries has one slot for each value 0 to 3. A new field must take the
		/// value 4 and SIZE must move to 5. Otherwise, indexing such a buffer with the new field
		/// would run past its end.
		/// </summary>
		SIZE				= 4
	};

	/// <summary>
	/// Поля записи с описанием прибора
	/// </summary>
	public enum DEVICE_INFO_TYPE
	{
		/// <summary>
		/// Тип устройства
		/// </summary>
		STR_DEVICE_TYPE			= 0,
		/// <summary>
		/// Версия ПО
		/// </summary>
		STR_SOFTWARE_VERSION	= 1,
		/// <summary>
		/// Версия платы
		/// </summary>
		STR_HARDWARE_VERSION	= 2,
		/// <summary>
		/// Порядок байтов
		/// </summary>
		STR_BYTE_ORDER			= 3,
		/// <summary>
		/// Порядок слов
		/// </summary>
		STR_WORD_ORDER			= 4,
		/// <summary>
		/// Дата написания ПО
		/// </summary>
		STR_RELEASE_DATE		= 5,
		/// <summary>
		/// Сколько всего полей
		/// </summary>
		SIZE					= 6
	};

	/// <summary>
	/// Типы информации из регистров ручного управления
	/// </summary>
	public enum MANUAL_MANAGE_TYPE
	{
		/// <summary>
		/// Выбор механизма управления
		/// </summary>
		MECH_TYPE		= 0,
		/// <summary>
		/// Номер механизма управления
		/// </summary>
		MECH_NO			= 1,
		/// <summary>
		/// Команда управления
		/// </summary>
		CMD				= 2,
		/// <summary>
		/// Время задержки в выполнении управления
		/// </summary>
		TOUT			= 3,
		/// <summary>
		/// Результат выполнения команды
		/// </summary>
		RESULT			= 5,
		/// <summary>
		/// Ручное управление выполняется
		/// </summary>
		EXE				= 4,
		/// <summary>
		/// Сколько полей всего
		/// </summary>
		SIZE			= 6
	};

	/// <summary>
	/// Наименования источникова данных для устройства
	/// </summary>
	public enum BIG_SOURCE_NAME
	{
		/// <summary>
		/// Параметры связи с устройством
		/// </summary>
		CONNECTION_PARAMS		= 0,
		/// <summary>
		/// Описание устройства. Если находится на сервере,
		/// то размерность 6
		/// </summary>
		DEVICE_INFO				= 1,
		/// <summary>
		/// Текущие данные
		/// </summary>
		CURRENT_RECORD			= 2,
		/// <summary>
		/// Сохраненые файлы о нарушениях нормального режима работы
		/// </summary>
		ARCHIVE_RECORD			= 3,
		/// <summary>
		/// Архивы подпрограмм регистрации
		/// </summary>
		REGISTER_RECORD			= 4,
		/// <summary>
		/// Изменения в БД прибора
		/// </summary>
		CHANGE_BD_RECORD		= 5,
		/// <summary>
		/// Сообщения об изменения в конфигурации и управления
		/// </summary>
		ADMIN_EVENTS_RECORD		= 6,
		/// <summary>
		/// Архивные даннные состояний прибора
		/// </summary>
		NS_ARCH_RECORD			= 7,
		/// <summary>
		/// Регистры ручного управления
		/// </summary>
		MANUAL_MANAGE			= 8,
		/// <summary>
		/// Сколько всего источников данных
		/// </summary>
		SIZE					= 9
	};

	/// <summary>
	/// Типы событий обслуживания автоматики
	/// </summary>
	public enum ADMIN_RECORD
	{
		/// <summary>
		/// Текст событиия
		/// </summary>
		TEXT			= 0,
		/// <summary>
		/// Сколько параметров события
		/// </summary>
		SIZE			= 1
	}

	/// <summary>
	/// Типы событий записи изменений в БПО прибора
	/// </summary>
	public enum CHANGE_BD_RECORD
	{
		/// <summary>
		/// Текст уставки, подгруппы или дискретных входов
		/// </summary>
		TEXT			= 0,
		/// <summary>
		/// Сколько всего событий
		/// </summary>
		SIZE			= 1
	}
}
