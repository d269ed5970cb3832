/*
 * Names the two calibration base channels, Uab as 0 and Iab as 1.
 */
using Modbus.MemoryMap;
using NLog;
using Modbus.Utility;

namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    public enum CALIBR_BazaChannels
    {
        CBC_Uab = 0, CBC_Iab = 1
    };

}
