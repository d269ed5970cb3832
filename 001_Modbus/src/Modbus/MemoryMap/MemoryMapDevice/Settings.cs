/*
 * Holds one setting's Modbus address, value range, step and divider, plus access levels and
 * display data with defaults from initializers.
 */
namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class Settings
    {
        /// <summary>
        /// Stays 0xFFFF unless a caller assigns a group.
        /// </summary>
        public uint groupID { get; set; } = 0xFFFF;
        /// <summary>
        /// Sets only the five passed values; the rest keep their initializer defaults, and divider
        /// is 1 when omitted.
        /// </summary>
        public Settings(ushort addrMb, double min, double max, uint step, int divider = 1)
        {
            Divider = divider;
            Min = min;
            Max = max;
            Step = step;
            AddrMb = addrMb;
        }
        public int Divider { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public uint Step { get; set; }
        public ushort AddrMb { get; set; }
        public uint accessReadLevel { get; set; } = 0;
        public uint accessWriteLevel { get; set; } = 1;
        public uint byteSize { get; set; } = 2;
        public int NumBit { get; set; } = 0;
        public int TypeUst { get; set; } = 0;
        public string Dimension { get; set; } = "";
        /// <summary>
        /// Параметры для КОмбобокса
        /// </summary>
        public string[] ParamForCB;
        public string LongName { get; set; } = "";

    }
}
