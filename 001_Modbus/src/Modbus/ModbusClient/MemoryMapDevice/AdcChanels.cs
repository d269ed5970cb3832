namespace Modbus.ModbusClient.MemoryMapDevice
{
    /// <summary>
    /// Текущие данные одного канала АЦП (блок данных канала, 96 регистров).
    /// Заполняется в GetAdcChanelData приборов Агава, Ирис и Лютик:
    /// постоянная составляющая - байт 0, первая гармоника - байты 4 и 8,
    /// минимум и максимум кода АЦП - байты 12 и 16.
    /// </summary>
    public class AdcChanelsData
    {
        /// <summary>
        /// Постоянная составляющая
        /// </summary>
        public float constVal;

        /// <summary>
        /// Минимальное значение АЦП
        /// </summary>
        public float AdcMinVal;

        /// <summary>
        /// Максимальное значение АЦП
        /// </summary>
        public float AdcMaxVal;

        /// <summary>
        /// Гармоники канала; [0] - первая гармоника.
        /// Вызывающие заполняют только элемент [0], поэтому массив из одного элемента.
        /// </summary>
        public Garmonica[] garmonicas;

        public AdcChanelsData()
        {
            garmonicas = new Garmonica[] { new Garmonica() };
        }
    }

    /// <summary>
    /// Гармоника канала АЦП: значение и угол
    /// </summary>
    public class Garmonica
    {
        /// <summary>
        /// Значение гармоники
        /// </summary>
        public float curVal;

        /// <summary>
        /// Угол гармоники
        /// </summary>
        public float ugol;
    }

    /// <summary>
    /// Настройки одного канала АЦП (блок уставок канала).
    /// Раскладка по байтам: OffsetAdc - 0, Ku1 - 4, затем с байта 8 три таблицы по
    /// Ranges.Length чисел float (левые границы, коэффициенты K, коэффициенты B),
    /// за ними OffsetAdcT (8 + 12·N) и KuT (12 + 12·N).
    /// </summary>
    public class AdcChanelsSettings
    {
        /// <summary>
        /// Число шкал (диапазонов). Таблица K начинается через 40 регистров после таблицы
        /// границ, таблица B - через 80 (SetKoefKRange / SetKoefBRange), то есть по 20 значений.
        /// </summary>
        private const int COUNT_RANGES = 20;

        /// <summary>
        /// Смещение АЦП
        /// </summary>
        public float OffsetAdc;

        /// <summary>
        /// Коэффициент усиления
        /// </summary>
        public float Ku1;

        /// <summary>
        /// Смещение АЦП (T)
        /// </summary>
        public float OffsetAdcT;

        /// <summary>
        /// Коэффициент усиления (T)
        /// </summary>
        public float KuT;

        /// <summary>
        /// Шкалы преобразования кода АЦП; элементы созданы заранее, вызывающие заполняют их поля.
        /// </summary>
        public AdcRange[] Ranges;

        public AdcChanelsSettings()
        {
            Ranges = new AdcRange[COUNT_RANGES];
            for (int i = 0; i < Ranges.Length; i++)
            {
                Ranges[i] = new AdcRange();
            }
        }
    }

    /// <summary>
    /// Одна шкала преобразования кода АЦП: левая граница и коэффициенты K, B
    /// </summary>
    public class AdcRange
    {
        /// <summary>
        /// Левая граница шкалы
        /// </summary>
        public float LeftGran;

        /// <summary>
        /// Коэффициент K
        /// </summary>
        public float KoefK;

        /// <summary>
        /// Коэффициент B
        /// </summary>
        public float KoefB;
    }
}
