using Convert = global::Modbus.Utility.Convert;

namespace ModbusLib.ModbusClient.MemoryMapDevice.RepeyData
{
    /// <summary>
    /// Калибровочные коэффициенты одного канала: блок из 44 регистров,
    /// по 4 регистра на интервал (см. SetBasaKoefOffset/SetBasaKoefTransform,
    /// SetSensKoefOffset/SetSensKoefTransform): смещение - регистры +4k, +4k+1,
    /// коэффициент трансформации - +4k+2, +4k+3, k - номер интервала.
    /// </summary>
    public class ChannelsSetting
    {
        /// <summary>
        /// Число интервалов в блоке: 44 регистра / 4 регистра на интервал
        /// </summary>
        private const int COUNT_INTERVALS = 44 / 4;

        /// <summary>
        /// Коэффициенты по интервалам
        /// </summary>
        public IntervalSetting[] intervalSettings;

        /// <summary>
        /// Разбор блока коэффициентов
        /// </summary>
        /// <param name="buff">Ответ прибора (данные регистров)</param>
        /// <param name="offset">Смещение начала блока в байтах</param>
        /// <param name="isAdcValue">true - смещение записано целым (режим кода АЦП), иначе float</param>
        public ChannelsSetting(byte[] buff, int offset, bool isAdcValue)
        {
            intervalSettings = new IntervalSetting[COUNT_INTERVALS];
            for (int k = 0; k < COUNT_INTERVALS; k++)
            {
                // 4 регистра (8 байт) на интервал: смещение, затем коэффициент трансформации
                int off = offset + k * 8;
                IntervalSetting interval = new IntervalSetting();
                // Смещение в режиме кода АЦП пишется целым (SetBasaKoefOffset), иначе float
                interval.offset = isAdcValue ? Convert.GetDWord(buff, off) : Convert.GetFloat(buff, off);
                // Коэффициент трансформации всегда float
                interval.koefT = Convert.GetFloat(buff, off + 4);
                intervalSettings[k] = interval;
            }
        }
    }

    /// <summary>
    /// Коэффициенты одного интервала: смещение и коэффициент трансформации
    /// </summary>
    public class IntervalSetting
    {
        /// <summary>
        /// Смещение
        /// </summary>
        public float offset;

        /// <summary>
        /// Коэффициент трансформации
        /// </summary>
        public float koefT;
    }
}
