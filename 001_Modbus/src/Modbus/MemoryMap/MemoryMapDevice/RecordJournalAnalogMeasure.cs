/*
 * Decodes one analog measurement journal record from a byte buffer. Starting at offset, it reads
 * an 8-byte record number and an 8-byte Unix time. Five floats follow, then two runs of 20 floats
 * for the battery voltages and temperatures, 196 bytes in all.
 */
using System;
using Modbus.Utility;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class RecordJournalAnalogMeasure
    {
        /// <summary>
        /// Номер записи
        /// </summary>
        public ulong RecordNumber;
        /// <summary>
        /// Временем события
        /// </summary>
        public DateTime TimeStamp;
        public float Uab;
        public float Iab;
        /// <summary>
        /// Температура в шкафу
        /// </summary>
        public float TShkaf;
        /// <summary>
        /// Температура в помещении
        /// </summary>
        public float TPomesh;
        /// <summary>
        /// Средняя температура
        /// </summary>
        public float Tasr;
        /// <summary>
        /// Напряжения аккумуляторов
        /// </summary>
        public float[] UaAkk = new float[20];
        /// <summary>
        /// Температура аккумуляторов
        /// </summary>
        public float[] TaAkk = new float[20];

        public const int COUNT_BYTE = 272;
        public RecordJournalAnalogMeasure(byte[] data, int offset = 0)
        {
            int i = offset;
            // Each float takes 4 bytes, so the first UaAkk value sits at offset+36 and the first
            // TaAkk value at offset+116.
            RecordNumber = Convert.GetDDWordInd(data, i);
            i += 8;
            ulong s = Convert.GetDDWordInd(data, i);
            TimeStamp = Convert.FromUnixTime(s);
            i += 8;
            Uab = Convert.GetFloatInd(data, i);
            i += 4;
            Iab = Convert.GetFloatInd(data, i);
            i += 4;
            TShkaf = Convert.GetFloatInd(data, i);
            i += 4;
            TPomesh = Convert.GetFloatInd(data, i);
            i += 4;
            Tasr = Convert.GetFloatInd(data, i);
            i += 4;
            // Both arrays are allocated with 20 entries by their initializers, matching the length
            // of these loops.
            for (int x = 0; x < 20; x++) { UaAkk[x] = Convert.GetFloatInd(data, i); i += 4; }
            for (int x = 0; x < 20; x++) { TaAkk[x] = Convert.GetFloatInd(data, i); i += 4; }
        }
    }
}
