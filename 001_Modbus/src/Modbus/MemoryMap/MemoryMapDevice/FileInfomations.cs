using Modbus.Utility;
using System;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Информация о файле
    /// </summary>
    public class FileInfomations
    {
        /// <summary>
        /// Идентификатор файла
        /// </summary>
        public byte id = 0;
        /// <summary>
        /// Размер файла
        /// </summary>
        public uint sizeFile = 0;
        /// <summary>
        /// Время создания файла
        /// </summary>
        public DateTime dateTimeFile;
        public FileInfomations() { }
        /// <summary>
        /// Создает инфу о файле
        /// </summary>
        /// <param name="data"></param>
        public FileInfomations(byte[] data)
        {
            // Data shorter than 13 bytes or null leaves every field at its default; no exception
            // is thrown.
            if((data != null) && (data.Length >= 13))
            {
                id = data[0];
                // Size is read from bytes 1..4 right after the id, the creation time from the
                // 8-byte Unix time in ms in bytes 5..12, as in the other function-65 records.
                sizeFile = (uint)Convert.GetDWordInd(data, 1);
                dateTimeFile = Convert.FromUnixTime(Convert.GetDDWordInd(data, 5));
            }
            
        }
        /// <summary>
        /// Builds the record from values already known, with no byte parsing.
        /// </summary>
        public FileInfomations(byte id, uint sizeFile, DateTime dateTimeFile)
        {
            // The cast is a no-op because id is already a byte.
            this.id = id;
            this.sizeFile = sizeFile;
            this.dateTimeFile = dateTimeFile;
        }
    }

}
