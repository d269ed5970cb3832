/*
 * Describes one measuring device as the list and connection code see it: how to reach it (Modbus
 * address plus serial port settings, or a MAC and name for BLE) and a numeric status code. Any of
 * the three constructors can fill the settings. After that they are plain properties that callers
 * read when they open a transport. Status is the only piece with behaviour. Setting it raises
 * change notifications through Notifier for StatusColor and StatusText. Those two compute a brush
 * and a label from the code on each read, using application resources. DeviceData1 holds the same
 * serial settings, with the Modbus address kept as text.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media;

using REPEI.Model;


namespace REPEI
{
        //Модель измерителнй ЭХЗ
        public class DeviceDataModel : Notifier
        {
            /// <summary>
            /// Backing field for Status. StatusColor and StatusText read it directly on every get,
            /// so it is the only stored state behind them.
            /// </summary>
            uint status_;

            /// <summary>
            /// Serial-port constructor. It sets IsNotBle to true, and Mac and BleName keep their
            /// defaults. stopBit and parity default to 1 and 0 when omitted.
            /// </summary>
            public DeviceDataModel(string name, uint id, int addrMb, string portName, int baudrate, string imagename, int serialNum, int stopBit=1, int parity = 0)
            {
                Name = name;
                Id = id;
                AddrMb = addrMb;
                PortName = portName;
                Baudrate = baudrate;
                SerialNum = serialNum;
                Parity = parity;
                StopBit = stopBit;
                IsNotBle = true;
            }
            /// <summary>
            /// BLE constructor. PortName is fixed to "BLE", which
            /// MainView.ComboBox_SelectionChanged tests to recognise BLE rows. Baudrate, Parity and
            /// StopBit stay 0.
            /// </summary>
            public DeviceDataModel(string name, uint id, int addrMb, int serialNum, long mac, string bleName)
            {
                Name = name;
                Id = id;
                AddrMb = addrMb;
                PortName = "BLE";
                SerialNum = serialNum;
                Mac = mac;
                IsNotBle = false;
                BleName = bleName;
            }
            /// <summary>
            /// Parameterless constructor. StopBit starts at 1, matching the serial constructor's
            /// default. IsNotBle stays false and every other property keeps its type default.
            /// </summary>
            public DeviceDataModel()
            {
                StopBit = 1;
            }

            /// <summary>
            /// Id устройства
            /// </summary>
            public uint Id { get; set; }
            /// <summary>
            /// Имя изображения устройства
            /// </summary>
            public string ImageName { get; set; }
            /// <summary>
            /// Имя устройства
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Modbus-адрес устройства
            /// </summary>
            public int AddrMb { get; set; }
            /// <summary>
            /// Имя устройества ComPort
            /// </summary>
            public string PortName { get; set; }
            /// <summary>
            /// Скорость устойства
            /// </summary>
            public int Baudrate { get; set; }
            //Серийный номер устройства
            public int SerialNum { get; set; }
            /// <summary>
            /// Четность условная
            /// </summary>
            public int Parity { get; set; }
            /// <summary>
            /// Стоп-бит
            /// </summary>
            public int StopBit { get; set; }
            /// <summary>
            /// MAC-адрес для подключения по BLE
            /// </summary>
            public long Mac { get; set; }
            /// <summary>
            /// Признак, что устройство подключено не по BLE 
            /// </summary>
            public bool IsNotBle { get; set; }
            public string BleName { get; set; }

            public bool IsCanConnect { get; set; }

            public uint Status
            {
                get
                {
                    return status_;
                }
                // Notifications are raised for the two derived properties rather than for Status
                // itself, so anything bound to StatusColor or StatusText re-reads them after each
                // change.
                set
                {
                    status_ = value;
                    NotifyPropertyChanged("StatusColor");
                    NotifyPropertyChanged("StatusText");
                }
            }

            public SolidColorBrush StatusColor
            {
                get
                {
                    // Codes map 0 to "Green", 1 to "Yellow" and 2 to "Red". Any other value, for
                    // example 7, falls back to "Green". Each lookup casts an entry of
                    // Application.Current.Resources, so a WPF application must be running.
                    switch (status_)
                    {
                        case 0: return (SolidColorBrush)System.Windows.Application.Current.Resources["Green"];
                        case 1: return (SolidColorBrush)System.Windows.Application.Current.Resources["Yellow"];
                        case 2: return (SolidColorBrush)System.Windows.Application.Current.Resources["Red"];
                        default: return (SolidColorBrush)System.Windows.Application.Current.Resources["Green"];
                    }
                }
                // The assigned value is discarded. Setting this property only re-raises its change
                // notification, and the colour still comes from status_.
                set
                {
                    NotifyPropertyChanged("StatusColor");
                }
            }

            public string StatusText
            {
                get
                {
                    var str = "";
                    // Codes 1 and 2 both give the "m_strSrabSign" resource and 0 gives "m_strOk".
                    // Any other code leaves str as an empty string.
                    switch (status_)
                    {
                        case 0: str = (string)System.Windows.Application.Current.Resources["m_strOk"]; break;
                        case 1: str = (string)System.Windows.Application.Current.Resources["m_strSrabSign"]; break;
                        case 2: str = (string)System.Windows.Application.Current.Resources["m_strSrabSign"]; break;
                    }
                    return str;
                }

                // As with StatusColor, the assigned value is ignored and only the notification is
                // raised.
                set
                {
                    NotifyPropertyChanged("StatusText");
                }
            }
        }

        /// <summary>
        /// Same serial settings as DeviceDataModel, without BLE fields or status. Its parameterless
        /// constructor leaves StopBit at 0, not 1.
        /// </summary>
        public class DeviceData1 : Notifier
        {
            public DeviceData1(string name, uint id, int addrMb, string portName, int baudrate, string imagename, int serialNum, int stopBit = 1, int parity = 0)
            {
                Name = name;
                Id = id;
                // The integer address is stored as text, so 17 becomes "17".
                AddrMb = addrMb.ToString();
                PortName = portName;
                Baudrate = baudrate;
                SerialNum = serialNum;
                Parity = parity;
                StopBit = stopBit;
            }
            public DeviceData1()
            {

            }

            /// <summary>
            /// Id устройства
            /// </summary>
            public uint Id { get; set; }
            /// <summary>
            /// Имя изображения устройства
            /// </summary>
            public string ImageName { get; set; }
            /// <summary>
            /// Имя устройства
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Modbus-адрес устройства
            /// </summary>
            public string AddrMb { get; set; }
            /// <summary>
            /// Имя устройества ComPort
            /// </summary>
            public string PortName { get; set; }
            /// <summary>
            /// Скорость устойства
            /// </summary>
            public int Baudrate { get; set; }
            //Серийный номер устройства
            public int SerialNum { get; set; }
            /// <summary>
            /// Четность условная
            /// </summary>
            public int Parity { get; set; }
            /// <summary>
            /// Стоп-бит
            /// </summary>
            public int StopBit { get; set; }
        }
}
