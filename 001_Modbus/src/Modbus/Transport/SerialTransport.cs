using Microsoft.Win32;
using System.IO.Ports;

namespace IrisTransport
{
    /// <summary>
    /// Транспорт поверх последовательного порта.
    /// </summary>
    public class SerialTransport : ITransport
    {
        /// <summary>
        /// Порт; Modbus читает из него BytesToRead и BaudRate, вызывающие - PortName,
        /// BaudRate, Parity, StopBits.
        /// </summary>
        public SerialPort serialPort;

        public SerialTransport(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }

        public TransportType Type => TransportType.Serial;

        /// <summary>
        /// Вид порта: "BTHENUM", если реестр Windows (HARDWARE\DEVICEMAP\SERIALCOMM) числит порт
        /// за Bluetooth-модемом (\Device\BthModem...), иначе (и без реестра) "Serial".
        /// </summary>
        public string getPortType()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
                {
                    foreach (string name in key?.GetValueNames() ?? new string[0])
                    {
                        if (name.StartsWith(@"\Device\BthModem") && key.GetValue(name) as string == serialPort.PortName)
                        {
                            return "BTHENUM";
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // реестра нет (не Windows)
            }
            return "Serial";
        }

        public bool IsConnected()
        {
            return serialPort != null && serialPort.IsOpen;
        }

        public void Connect()
        {
            if (!serialPort.IsOpen)
            {
                serialPort.Open();
            }
        }

        public void Disconnect()
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        public void Write(byte[] buf, int offset, int count)
        {
            serialPort.Write(buf, offset, count);
        }

        /// <summary>
        /// Читает не больше count уже принятых байт; если приёмный буфер пуст,
        /// сразу возвращает 0 (SerialPort.Read ждал бы до ReadTimeout).
        /// </summary>
        public int Read(byte[] buf, int offset, int count)
        {
            if (count <= 0 || serialPort.BytesToRead <= 0)
            {
                return 0;
            }
            return serialPort.Read(buf, offset, count);
        }

        /// <summary>
        /// Строка подключения для пользователя, например "COM3 115200".
        /// </summary>
        public override string ToString()
        {
            return serialPort == null ? "" : $"{serialPort.PortName} {serialPort.BaudRate}";
        }
    }
}
