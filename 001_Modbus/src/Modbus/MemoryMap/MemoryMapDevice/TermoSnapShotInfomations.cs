using Modbus.Utility;
using System;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Информация о термограммах
    /// </summary>
    public class TermoSnapShotInfomations
    {
        // Константы
        /// <summary>
        /// Количество байт, которое занимает данные
        /// </summary>
        public const uint CountByteTermoSnapShot = 18; // 8+2*2+4*1+2
        /// <summary>
        /// Время создания термограммы
        /// </summary>
        public DateTime dateTimeFile;
        /// <summary>
        /// Высота превьюшки 
        /// </summary>
        public ushort sizeHeigh = 0;
        /// <summary>
        /// Ширина превьюшки
        /// </summary>
        public ushort sizeWeight = 0;
        /// <summary>
        /// Размер файла с термограммой
        /// </summary>
        public uint sizeFile = 0;
        /// <summary>
        /// Номер осциллограммы
        /// </summary>
        public ushort oscNum = 0;

        /// <summary>
        /// Empty record for callers that fill fields later.
        /// </summary>
        public TermoSnapShotInfomations() { }
        /// <summary>
        /// Создает инфу о термограмме
        /// </summary>
        /// <param name="data"></param>
        public TermoSnapShotInfomations(byte[] data, int offset)
        {
            // The check compares the whole array length and not the bytes left after offset, so
            // with offset greater than zero the reads below may run off the end.
            if (data.Length >= CountByteTermoSnapShot)
            {
                // Layout: 8-byte Unix time, 2-byte height, 2-byte width, 4-byte file size, 2-byte
                // number, 18 bytes total.
                ulong val = Convert.GetDDWordInd(data, offset);
                dateTimeFile = Convert.FromUnixTime(val);
                offset += sizeof(UInt64);

                // Height comes before width in the record; swapping the two reads would swap the
                // preview dimensions.
                sizeHeigh = Convert.GetWord(data, offset);
                offset += sizeof(UInt16);

                sizeWeight = Convert.GetWord(data, offset);
                offset += sizeof(UInt16);

                sizeFile = (uint)Convert.GetDWordInd(data, offset);
                offset += sizeof(UInt32);

                // The last field ends 18 bytes after the start offset, equal to
                // CountByteTermoSnapShot.
                oscNum = Convert.GetWord(data, offset);
                offset += sizeof(UInt16);

            }

        }

        /// <summary>
        /// Height and width of the preview stay zero when built this way.
        /// </summary>
        public TermoSnapShotInfomations(uint sizeFile, ushort oscNum, DateTime dateTimeFile)
        {
            this.sizeFile = sizeFile;
            this.oscNum = oscNum;
            this.dateTimeFile = dateTimeFile;
        }
    }

}
