using IrisTransport;
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using System.Collections.Generic;
using System.IO.Ports;

namespace Modbus.ModbusClient
{
    /// <summary>
    /// Клиент программы: ищет устройство на порту, подключается к нему
    /// и держит карту памяти подключенного устройства (по одной на вид устройства)
    /// </summary>
    public class ModbusClient
    {
        private readonly Dictionary<DeviceId, MMBaseDevice> memMaps = new Dictionary<DeviceId, MMBaseDevice>();
        private DeviceId currentId = DeviceId.REPEY;

        /// <summary>
        /// Строка подключения текущего устройства
        /// </summary>
        public string current_ConnectionString
        {
            get { return GetMemMap().modbusTransport.ToString(); }
        }

        /// <summary>
        /// Транспорт по последовательному порту
        /// </summary>
        public static ITransport GetTrasport(string portName, int baudrate, int stopBit, int parity)
        {
            return new SerialTransport(new SerialPort(portName, baudrate, (Parity)parity, 8, (StopBits)stopBit));
        }

        /// <summary>
        /// Открывает транспорт (если закрыт) и запрашивает идентификатор устройства;
        /// если никто не ответил, закрывает транспорт
        /// </summary>
        public bool CheckDevice(int addrMb, ref ITransport transport)
        {
            if (ReadId(addrMb, transport) != null)
                return true;
            transport.Disconnect();
            return false;
        }

        public bool CheckDevice(string portName, int addrMb, int baudrate, int stopBit, int parity)
        {
            ITransport transport = GetTrasport(portName, baudrate, stopBit, parity);
            bool res = CheckDevice(addrMb, ref transport);
            transport.Disconnect();
            return res;
        }

        /// <summary>
        /// Делает текущей карту ответившего устройства и передает ей транспорт и адрес
        /// </summary>
        public void SetHandlePort(int addrMb, ref ITransport transport)
        {
            ushort? id = ReadId(addrMb, transport);
            if (id != null && GetMemMap((DeviceId)id.Value).IdDevice == id.Value)
                currentId = (DeviceId)id.Value;
            GetMemMap().modbusTransport.SetSerial(transport, (uint)addrMb);
        }

        public void SetHandlePort(string portName, int addrMb, int baudrate, int stopBit, int parity)
        {
            ITransport transport = GetTrasport(portName, baudrate, stopBit, parity);
            SetHandlePort(addrMb, ref transport);
        }

        /// <summary>
        /// Опрос при поиске: данные устройства на адресе или null; порт после опроса освобождается
        /// </summary>
        public DevData CheckDeviceAndGetData(string portName, int addrMb, int baudrate, int stopBit, int parity)
        {
            ITransport transport = GetTrasport(portName, baudrate, stopBit, parity);
            try
            {
                ushort? id = ReadId(addrMb, transport);
                MMBaseDevice map = id == null ? null : NewMap((DeviceId)id.Value);
                if (map == null)
                    return null;
                map.modbusTransport.SetSerial(transport, (uint)addrMb);
                return map.GetDeviceData();
            }
            finally
            {
                transport.Disconnect();
            }
        }

        /// <summary>
        /// Карта памяти текущего устройства
        /// </summary>
        public MMBaseDevice GetMemMap()
        {
            return GetMemMap(currentId);
        }

        /// <summary>
        /// Карта памяти устройства данного вида; для id, не называющего вид, - текущего
        /// </summary>
        public MMBaseDevice GetMemMap(DeviceId id)
        {
            lock (memMaps)
            {
                if (!memMaps.ContainsKey(id))
                {
                    MMBaseDevice map = NewMap(id);
                    if (map == null)
                        return GetMemMap(currentId);
                    memMaps[id] = map;
                }
                return memMaps[id];
            }
        }

        private static ushort? ReadId(int addrMb, ITransport transport)
        {
            try
            {
                if (!transport.IsConnected())
                    transport.Connect();
            }
            catch (System.Exception)
            {
                return null;
            }
            return MMBaseDevice.GetId(transport, (uint)addrMb);
        }

        private static MMBaseDevice NewMap(DeviceId id)
        {
            switch (id)
            {
                case DeviceId.LUTIK: return new MMLutik();
                case DeviceId.IRIS: return new MMIris();
                case DeviceId.AGAVE: return new MMAgave();
                case DeviceId.REPEY: return new MMRepey();
                default: return null;
            }
        }
    }
}
