
namespace Modbus
{    
    // Коды фукций протокола ModBus
    public enum MB_Functions
    {
        /// <summary>
        /// Zero marks the absence of a function code.
        /// </summary>
        MB_NOT_A_FUNCTION               = 0,
        MB_READ_COILS                   = 1,
        MB_READ_DISCRETE_INPUTS         = 2,
        MB_READ_HOLDING_REGISTERS       = 3,
        MB_READ_INPUT_REGISTERS         = 4,
        MB_WRITE_SINGLE_COIL            = 5,
        MB_WRITE_SINGLE_REGISTER        = 6,
        /// <summary>
        /// Codes 7 to 15 are not listed; code 16 writes several registers in one request.
        /// </summary>
        MB_WRITE_MULTIPLE_REGISTERS     = 16,
        /// <summary>
        /// Code 65 carries the subfunctions listed in mbuf65_SubfunctionCode.
        /// </summary>
        MB_USER_FUNCTION_65             = 65
    };

    // Подфункции пользовательской отказоустойчивой функции 65
    public enum mbuf65_SubfunctionCode
    {
        /// <summary>
        /// Values are sent on the wire as the subfunction byte, so they must match the device
        /// numbering and must not be renumbered.
        /// </summary>
        MBUF65_SC_OPEN_SESSION = 1,     // Открыть сессию
        MBUF65_SC_CLOSE_SESSION = 2,    // Закрыть сессию
        MBUF65_SC_UPDATE_FIRMWARE = 3,  // Обновить микропрограмму     
        MBUF65_SC_GET_TIME = 4,         // Получить текущее время
        MBUF65_SC_SET_TIME = 5,         // Установить текущее время
        MBUF65_SC_GET_SUMMER_TIME = 6,  // Получить параметры перехода на летнее/зимнее время
        MBUF65_SC_SET_SUMMER_TIME = 7,  // Установить параметры перехода на летнее/зимнее время
        MBUF65_SC_SET_OPERATION_MODE = 8,   // Установить режим работы
        MBUF65_SC_GET_OPERATION_MODE = 9,   // Получить режим работы
        MBUF65_SC_GET_PARAMETERS = 10,       // Получить параметры
        MBUF65_SC_SET_SETTINGS = 11,         // Установить значения уставок     
        MBUF65_SC_SET_PROGRAMME_OF_SETTINGS = 12,    // Установить программу изменения уставок
        MBUF65_SC_GET_PROGRAMME_OF_SETTINGS = 13,    // Получить программу изменения уставок
        MBUF65_SC_READ_DISPLAY_BUFFER = 14,  // Прочитать буфер дисплея
        MBUF65_SC_SET_LEVEL_OF_ONE = 15,     // Установить уровень одному уставки
        MBUF65_SC_GET_BINARY_INPUTS = 16,        // Получить состояние заводских ДВ
        MBUF65_SC_GET_BINARY_OUTPUTS = 17,       // Получить состояние заводских ДВых
        MBUF65_SC_GET_BINARY_INPUT_SIGNALS = 18, // Получить состояние пользовательских ДВ
        MBUF65_SC_GET_BINARY_OUTPUT_SIGNALS = 19,// Получить состояние пользовательских ДВых 
        MBUF65_SC_GET_LIST_OF_BINARIES = 20,     // Получить список имен ДВ и ДВых 
        MBUF65_SC_GET_NUMBER_OF_OSCILLOGRAMS = 21, // Получить количество осциллограмм
        MBUF65_SC_GET_OSCILLOGRAM_INFO = 22,    // Получить информацию об осциллограмме
        MBUF65_SC_GET_FLASH_INFO = 23,    // Получить информацию о свободном месте
        MBUF65_SC_GET_DESCRIPTOR_OF_EVENT_LOG_RECORD = 24, //Получить дескриптор записи журнала событий
        /// <summary>
        /// 25 and 26 read the same journal records, full and brief forms.
        /// </summary>
        MBUF65_SC_GET_FULL_LOG_RECORDS = 25,  // Получить данные записей из журнала событий (полный вид)
        MBUF65_SC_GET_BRIEF_LOG_RECORDS = 26, // Получить данные записей из журнала событий (краткий вид)
        MBUF65_SC_FETCH_LOG_RECORDS = 27, // Выбрать записи из журнала событий
        /// <summary>
        /// 28 opens a directory and 29 reads it one item at a time until it ends.
        /// </summary>
        MBUF65_SC_OPEN_DIRECTORY = 28,  // Открыть каталог файлов
        MBUF65_SC_READ_NEXT_DIRECTORY_ITEM = 29,    // Прочитать следующую запись каталога
        MBUF65_SC_GET_FILE_INFO = 30,   // Получить информацию о файле
        /// <summary>
        /// 31 to 34 are used as open, then write or read, then close.
        /// </summary>
        MBUF65_SC_OPEN_FILE = 31,       // Открыть файл
        MBUF65_SC_WRITE_FILE = 32,      // Записать файл
        MBUF65_SC_READ_FILE = 33,       // Считать файл
        MBUF65_SC_CLOSE_FILE = 34,      // Закрыть файл
        MBUF65_SC_DELETE_FILE = 35,     // Удалить файл
        MBUF65_SC_APPLY_PROJECT = 36,   // Применить проект
        MBUF65_SC_SEND_CLIENT_STATUS = 37, // Отправить информацию о клиенте
        MBUF65_SC_SEND_CLIENT_ID_DATA = 38, // Отправить идентификационную информацию о клиенте
        MBUF65_SC_EXECUTE_COMMAND = 39, // Команда
        MBUF65_SC_SEND_MESSAGE = 40,    // Отправить сообщение прибору
        MBUF65_SC_GET_DESCRIPTOR_OF_ALARM_ACK_LOG_RECORD = 41, // Получить квитирования журнала событий
        /// <summary>
        /// The values from 0xEF up form a separate service range after the gap following 41.
        /// </summary>
        MBUF65_SC_SEND_LONG_COMMAND = 0xEF, // Команда с длинным ответом
        MBUF65_SC_GET_BUFFER_INFO = 0xF0, // Получить информацию о буфере прибора
        /// <summary>
        /// 0xF0 to 0xF2 run in order: get buffer info, read, then notify the device that reading
        /// finished.
        /// </summary>
        MBUF65_SC_READ_BUFFER = 0xF1,     // Прочитать буфер данных прибора
        MBUF65_SC_NOTIFY_BUFFER_READING_FINISHED = 0xF2, // Уведомить об окончании чтения буфера прибора
        MBUF65_SC_READ_RS485_PARAMETERS = 0xFA, // Прочитать параметры интерфейса RS-485
        MBUF65_SC_WRITE_RS485_PARAMETERS = 0xFB,// Записать параметры интерфейса RS-485
        MBUF65_SC_CLEAR_DIAGNOSTICS = 0xFC, // Очистить диагностику
        MBUF65_SC_GET_DIAGNOSTICS = 0xFD,   //  Получить диагностику
        /// <summary>
        /// 0xFE is the highest code; 0xFF is not used.
        /// </summary>
        MBUF65_SC_GET_DEVICE_INFO = 0xFE    // Получить информацию о приборе
    };

    // Параметры записи данных в журнал событий
    public enum mbuf65_ParameterType_TAG
    {
        /// <summary>
        /// Values go to the device as the parameter type, so the gap between 0 and 0x1D must stay.
        /// </summary>
        MBUF65_PT_CURRENT_VALUES_OF_SETTINGS = 0,    // Текущие значения уставок
        MBUF65_PT_CURRENT_VALUES_AND_PARAMETERS_OF_SETTINGS = 0x1D, // Текущие значения и параметры уставок
    };
}
