using System;
using Modbus.ModbusClient;

namespace REPEI
{
    /// <summary>
    /// Общие данные программы: клиент Modbus, подключенное устройство и флаги страниц.
    /// Уведомления идут через NotifierStatic под именами свойств MainModelView.
    /// </summary>
    public class Global : REPEI.Model.NotifierStatic
    {
        /// <summary>
        /// Единственный клиент Modbus программы
        /// </summary>
        public static ModbusClient modbusClient = new ModbusClient();

        /// <summary>
        /// Идет запись уставок
        /// </summary>
        public static bool IsWaitSetUst;

        /// <summary>
        /// Остановка потоков опроса при уходе со страницы устройства
        /// </summary>
        public static bool IsExit;

        /// <summary>
        /// Флаг отладочного режима (HKCU\MT\KIWI\debug)
        /// </summary>
        public static bool IsDebugFlag;

        /// <summary>
        /// Подключенное устройство
        /// </summary>
        public static DeviceDataModel DeviceData;

        private static bool isDeviceWindow_;
        /// <summary>
        /// Открыта страница устройства
        /// </summary>
        public static bool IsDeviceWindow
        {
            get => isDeviceWindow_;
            set { isDeviceWindow_ = value; NotifyPropertyChanged("IsIrisWindow"); }
        }

        private static bool isInitDevice_;
        /// <summary>
        /// Страница устройства открыта и готова (после GoToRepeiPage)
        /// </summary>
        public static bool IsInitDevice
        {
            get => isInitDevice_;
            set { isInitDevice_ = value; NotifyPropertyChanged("IsInitDevice"); }
        }

        private static int ud_;
        /// <summary>
        /// Уровень доступа
        /// </summary>
        public static int UD
        {
            get => ud_;
            set { ud_ = value; NotifyPropertyChanged("UD"); }
        }

        private static string timeDevice_;
        /// <summary>
        /// Время устройства (текст)
        /// </summary>
        public static string TimeDevice
        {
            get => timeDevice_;
            set { timeDevice_ = value; NotifyPropertyChanged("TimeIriss"); }
        }

        public static void SetTimeDevice(DateTime dt)
        {
            TimeDevice = dt.ToString("dd.MM.yyyy HH:mm:ss");
        }
    }
}
