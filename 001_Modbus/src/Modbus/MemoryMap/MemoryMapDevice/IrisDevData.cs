
/*
 * Extends DevData with four settable unsigned integer values, each starting at zero.
 */
namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class IrisDevData : DevData
    {
        public uint U1n { get; set; }
        public uint U2n { get; set; }
        public uint I1n { get; set; }
        public uint I2n { get; set; }

        /// <summary>
        /// Runs only DevData's parameterless constructor and adds no setup of its own.
        /// </summary>
        public IrisDevData()
			: base()
		{ 
		}

	}
}
