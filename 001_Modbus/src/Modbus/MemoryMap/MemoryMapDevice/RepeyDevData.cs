/*
 * Extends DevData with four plain unsigned auto-properties, U1n, U2n, I1n and I2n, that have no
 * logic of their own.
 */
using Modbus.Utility;
using static Modbus.MemoryMap.MMBaseDevice;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class RepeyDevData : DevData
    {

        public uint U1n { get; set; }
        public uint U2n { get; set; }
        public uint I1n { get; set; }
        public uint I2n { get; set; }
    }
}
