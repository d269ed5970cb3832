/*
 * Device type codes; UNKNOWN equals uint.MaxValue, the top of the base type.
 */
namespace Modbus.ModbusClient
{
    public enum DeviceId : uint
    {
        LUTIK = 0,
        IRIS = 26,
        AGAVE = 27,
        REPEY = 0xA000,
        UNKNOWN = 4294967295,
    }
}
