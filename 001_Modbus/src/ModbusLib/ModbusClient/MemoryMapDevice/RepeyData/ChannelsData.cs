namespace ModbusLib.ModbusClient.MemoryMapDevice.RepeyData
{
    /// <summary>
    /// Данные калибровки одного канала (6 регистров): три значения по 2 регистра.
    /// В режиме кода АЦП прибор отдаёт целые, иначе float; хранятся как float.
    /// </summary>
    public class ChannelsData
    {
        /// <summary>
        /// Текущее значение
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
    }
}
