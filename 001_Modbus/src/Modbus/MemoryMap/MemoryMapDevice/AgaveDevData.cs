
/*
 * Declares a device data type derived from DevData that adds no members of its own.
 */
namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class AgaveDevData:DevData
    {
        public AgaveDevData()
        {

        }
    }
}
