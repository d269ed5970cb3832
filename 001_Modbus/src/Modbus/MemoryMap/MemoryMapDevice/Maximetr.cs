using Modbus.Utility;
using System;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Максиметр
    /// </summary>
    public class Maximetr
    {
        // Константы
        /// <summary>
        /// Количество байт, которое занимает данные
        /// </summary>
        public const uint CountByteMaxim = 16; // 4*2+8
        /// <summary>
        /// Первичное значение
        /// </summary>
        public float primaryVal = 0;
        /// <summary>
        /// Вторичное значение
        /// </summary>
        public float secondaryVal = 0;
        /// <summary>
        /// Время
        /// </summary>
        public DateTime dateTime;

        public Maximetr(byte[] data, int offset)
        {
            // Array length is checked against 16 without accounting for offset.
            if (data.Length >= CountByteMaxim)
            {
                // Secondary value precedes primary in the record: 4-byte float, 4-byte float, then
                // an 8-byte time.
                secondaryVal = Convert.GetFloat(data, offset);
                offset += sizeof(float);

                primaryVal = Convert.GetFloat(data, offset);
                offset += sizeof(float);

                // Unlike the other records, the time is read with GetDDWord and converted as
                // seconds, not via GetDDWordInd and FromUnixTime.
                ulong val = Convert.GetDDWord(data, offset);
                dateTime = Convert.FromUnixTimeSec(val);
            }

        }

    }

}
