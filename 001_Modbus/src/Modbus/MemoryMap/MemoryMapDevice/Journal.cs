/*
 * Declares a journal class that has no members.
 */
namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class Journal
    {

    }
}
