namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Аналоговые выходные сигналы АБ: индекс в массиве GetAOSSecondary (22 значения).
    /// Порядок - как в словаре RepeyDictionaryDefs.NameAosAB.
    /// </summary>
    public enum bfsw_AnalogOutputSignalID
    {
        aosUab,
        aosIab,
        aosMax_U,
        aosMin_U,
        aosMax_I,
        aosMin_I,
        aosKp_Uab,
        aosKp_Iab,
        aosDUk_Temp,
        aosUBat,
        aosDU_Ba,
        aosUa_sr,
        aosUa_max,
        aosUa_min,
        aosTa_sr,
        aosTa_max,
        aosTa_min,
        aosTshkaf,
        aosTpomeshch,
        aosRa_sr,
        aosRa_max,
        aosRa_min,
    }

    /// <summary>
    /// Аналоговые выходные сигналы аккумуляторов: индекс в массиве GetAOSSecondaryAkk,
    /// 20 аккумуляторов по 6 значений (0..119). Вызывающий код приводит номер к типу, имён нет.
    /// </summary>
    public enum bfsw_AnalogOutputSignalIDAkk
    {
    }

    /// <summary>
    /// Аналоговые сигналы датчиков. Вызывающий код использует только тип (ключ словаря).
    /// </summary>
    public enum bfsw_AnalogOutputSignalIDSensor
    {
    }
}
