namespace IrisTransport
{
    /// <summary>
    /// Вид транспорта. Modbus приводит транспорт типа Serial к SerialTransport
    /// и читает его serialPort (BytesToRead, BaudRate).
    /// </summary>
    public enum TransportType
    {
        /// <summary>
        /// Последовательный порт (System.IO.Ports.SerialPort), класс SerialTransport.
        /// </summary>
        Serial,
    }

    /// <summary>
    /// Канал связи, через который Modbus отправляет запросы и читает ответы.
    /// </summary>
    public interface ITransport
    {
        TransportType Type { get; }

        /// <summary>
        /// Вид порта. "BTHENUM" означает Bluetooth SPP порт (увеличенные таймауты
        /// и переподключение при ошибке).
        /// </summary>
        string getPortType();

        /// <summary>
        /// Порт открыт.
        /// </summary>
        bool IsConnected();

        /// <summary>
        /// Открыть порт.
        /// </summary>
        void Connect();

        /// <summary>
        /// Закрыть порт.
        /// </summary>
        void Disconnect();

        void Write(byte[] buf, int offset, int count);

        /// <summary>
        /// Читает принятые байты, возвращает их количество. Не ждёт данных:
        /// вызывающий сам дожидается нужного BytesToRead.
        /// </summary>
        int Read(byte[] buf, int offset, int count);
    }
}
