using Modbus.Utility;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Информация о датчике
    /// </summary>
    public class SensorInformation
    {
        /// <summary>
        /// Серийный номер
        /// </summary>
        public uint SerialNum;
        /// <summary>
        /// Уровень сигнала
        /// </summary>
        public short SignalLevel;
        /// <summary>
        /// Версия BCU
        /// </summary>
        public ushort VersionBoard;
        /// <summary>
        /// Старший байт номера ПО датчика
        /// </summary>
        public ushort VershionPoNumHi;
        /// <summary>
        /// Байт номера ПО датчика
        /// </summary>
        public ushort VershionPoNumLow;
        /// <summary>
        /// Состояние индикации
        /// </summary>
        public short IndicationSost;
        /// <summary>
        /// Уровень посланного сигнала, в отличие от полученного
        /// </summary>
        public ushort ULevel;
        /// <summary>
        /// Диагностический байт
        /// </summary>
        public ushort Diagnostic;
        /// <summary>
        /// Время работы датчика
        /// </summary>
        public uint WorkTimeInSec;

        /// <summary>
        /// Количество байт на информацию о датчики
        /// </summary>
        public const int COUNT_BYTE_DATA = 24;
        /// <summary>
        /// По количеству байт 
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        public SensorInformation(byte[] data, int offset = 0)
        {
            // Fewer than 24 bytes after offset leaves all fields zero instead of throwing.
            if ((data.Length - offset) < COUNT_BYTE_DATA)
                return;

            // Layout of 24 bytes: serial 4, skipped 2, then eight 2-byte words, then work time 4;
            // 4+2+16+2 is not 24, so the last dword reaches byte 26 from offset.
            SerialNum = (uint)Convert.GetDWordInd(data, offset);
            offset += 4;
            // пропускаем 2 байта
            offset += 2;
            // Signed fields use GetWord while the unsigned ones use GetWordInv; keep each reader
            // paired with its field, as the byte orders differ.
            SignalLevel = (short)Convert.GetWord(data, offset);
            offset += 2;
            VersionBoard = Convert.GetWordInv(data, offset);
            offset += 2;
            VershionPoNumHi = Convert.GetWordInv(data, offset);
            offset += 2;
            VershionPoNumLow = Convert.GetWordInv(data, offset);
            offset += 2;
            IndicationSost = (short)Convert.GetWord(data, offset);
            offset += 2;
            ULevel = Convert.GetWordInv(data, offset);
            offset += 2;
            Diagnostic = Convert.GetWordInv(data, offset);
            offset += 2;
            // Work time starts at offset + 22 and needs 4 bytes, so it reads up to offset + 26,
            // two bytes past the checked 24.
            WorkTimeInSec = (uint)Convert.GetDWordInd(data, offset);
        }
    }

}
