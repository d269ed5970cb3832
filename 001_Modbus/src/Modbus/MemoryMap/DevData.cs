/*
 * Holds one device's identity and serial-port settings as a record whose properties can all be
 * set; the full constructor fills the port fields, and the empty one leaves them at their
 * defaults.
 */
namespace Modbus.MemoryMap
{
    public class DevData
    {
        /// <summary>
        /// stopBit comes before parity, so positional calls must pass them in that order; if
        /// omitted they become 1 and 0.
        /// </summary>
        public DevData(string name, uint id, uint addrMb, string portName, int baudrate, int stopBit = 1, int parity = 0)
        {
            Name = name;
            Id = id;
            AddrMb = addrMb;
            PortName = portName;
            Baudrate = baudrate;
            Parity = parity;
            StopBit = stopBit;
        }
        public DevData() { }
        public uint Id { get; set; }
        /// <summary>
        /// Neither constructor sets ImageName, Status, SerialNum or ModeView.
        /// </summary>
        public string ImageName { get; set; }
        public string Name { get; set; }
        public uint AddrMb { get; set; }
        public string PortName { get; set; }
        public int Baudrate { get; set; }
        public int Parity { get; set; }
        public int StopBit { get; set; }
        public uint Status { get; set; }
        public int SerialNum { get; set; }
        public uint ModeView { get; set; }
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
