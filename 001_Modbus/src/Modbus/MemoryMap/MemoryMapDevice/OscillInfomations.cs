using Modbus.Utility;
using System;
using Convert = Modbus.Utility.Convert;
using System.Collections.Generic;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Информация об осциллограммах
    /// </summary>
    public class OscillInfomations
    {
        // Константы
        /// <summary>
        /// Количество занимаемых байт в памяти
        /// </summary>
        public const uint CountByteOscillograms = 19; // 8+4*2+1+2
        /// <summary>
        /// Размер файла
        /// </summary>
        public uint sizeFile = 0;
        /// <summary>
        /// Длительность осциллограммы
        /// </summary>
        public uint durationOsc = 0;
        /// <summary>
        /// Время, когда снялась осц
        /// </summary>
        public DateTime dateTimeFile;
        /// <summary>
        /// Номер осциллограммы
        /// </summary>
        public ushort oscNum = 0;
        /// <summary>
        /// Тип сигнала, влияющий на пуск осцил.
        /// </summary>
        public byte TypeSign = 0;
        /// <summary>
        /// Id сигнала, влияющий на пуск осцил.
        /// </summary>
        public ushort IdSign = 0;
        /// <summary>
        /// Строковая причина осциллограммы в читабельном варианте
        /// </summary>
        public string reasonStr;
        /// <summary>
        /// Maps each trigger reason (TypeSign) to display text; the constructor from bytes fills
        /// reasonStr from it.
        /// </summary>
        private Dictionary<ReasonPuskOsc, string> ReasonList = new Dictionary<ReasonPuskOsc, string>() {
            { ReasonPuskOsc.REASON_manual_start, "Ручной пуск " },
            { ReasonPuskOsc.REASON_max_i, "Пусковой орган MAX_I_OSC " },
            { ReasonPuskOsc.REASON_min_i, "Пусковой орган MIN_I_OSC " },
            { ReasonPuskOsc.REASON_max_3i0, "Пусковой орган MAX_3I0_OSC " },
            { ReasonPuskOsc.REASON_max_u, "Пусковой орган MAX_U_OSC " },
            { ReasonPuskOsc.REASON_min_u, "Пусковой орган MIN_U_OSC " },
            { ReasonPuskOsc.REASON_max_3u0, "Пусковой орган MAX_3U0_OSC" },
            { ReasonPuskOsc.REASON_do, "Дискретный выход" }};

        /// <summary>
        /// Leaves every field at its default for callers that fill it later.
        /// </summary>
        public OscillInfomations() { }
        /// <summary>
        /// Создает инфу о осциллограмме
        /// </summary>
        /// <param name="data"></param>
        public OscillInfomations(byte[] data, int offset)
        {
            // The length check ignores offset, so a nonzero offset can still read past the end of
            // data when fewer than offset + 19 bytes remain.
            if (data.Length >= CountByteOscillograms)
            {
                // Record layout from offset: 8-byte Unix time, 4-byte duration, 4-byte file size,
                // 1-byte signal type, 2-byte signal id, 19 bytes in all.
                ulong val = Convert.GetDDWordInd(data, offset);
                dateTimeFile = Convert.FromUnixTime(val);
                // Each field advances offset by its own size; keep this order in step with the
                // device record layout.
                offset += sizeof(UInt64);

                durationOsc = (uint)Convert.GetDWordInd(data, offset);
                offset += sizeof(UInt32);

                sizeFile = (uint)Convert.GetDWordInd(data, offset);
                offset += sizeof(UInt32);

                // A single byte, so it is taken directly with no byte order applied.
                TypeSign = data[offset];
                offset += sizeof(Byte);

                // After this field offset has moved 19 bytes from where it started, matching
                // CountByteOscillograms.
                IdSign = Convert.GetWord(data, offset);
                offset += sizeof(UInt16);

                // The list shows the reason as text; an unknown type leaves it empty.
                reasonStr = ReasonList.TryGetValue((ReasonPuskOsc)TypeSign, out string reason) ? reason : "";

            }

        }

        /// <summary>
        /// Информация об осциллограмме
        /// </summary>
        /// <param name="sizeFile">Размер файла</param>
        /// <param name="durationOsc">Продолжительность осц</param>
        /// <param name="dateTimeFile">Дата пуска осц</param>
        public OscillInfomations(uint sizeFile, uint durationOsc, DateTime dateTimeFile)
        {
            // TypeSign, IdSign and oscNum keep their defaults here.
            this.sizeFile = sizeFile;
            this.durationOsc = durationOsc;
            this.dateTimeFile = dateTimeFile;
        }
    }

}
