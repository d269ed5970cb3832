/*
 * Declares lookup of settings descriptors and their Modbus addresses by setting id.
 */
namespace Modbus.MemoryMap.MemoryMapDevice
{
    public interface IUst
    {
        ushort GetAddrSetting(int ivaId);
        ushort GetAddrSetting(IvaIdUst ivaId);
        Settings GetSetting(int ivaId);
        Settings GetSetting(IvaIdUst ivaId);
        Settings[] GetSettings();
    }
}
