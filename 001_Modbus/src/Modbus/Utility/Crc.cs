namespace Modbus.Utility
{
    /// <summary>
    /// CRC-16/Modbus.
    /// </summary>
    public class Crc
    {
        /// <summary>
        /// CRC-16/Modbus первых len байт buf (начальное значение 0xFFFF, полином 0xA001
        /// в отражённом виде). В кадр кладётся младшим байтом вперёд.
        /// </summary>
        public ushort crc16(byte[] buf, uint len)
        {
            ushort crc = 0xFFFF;
            for (uint i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }
    }
}
