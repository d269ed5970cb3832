namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Значения аккумулятора в массиве GetAOSSecondaryAkk: по 6 на аккумулятор (U, T, ...),
    /// значение k аккумулятора n (с 0) - элемент n * 6 + k.
    /// </summary>
    public enum AnalogSignalSecondaryAkk
    {
        ANALOG_SIGNAL_SEC_AKK_Count = 6,
    }

    /// <summary>
    /// Канал датчика, к которому привязан аккумулятор (GetChanelsSensorOnAkk): 1 или 2;
    /// другое значение - аккумулятор не привязан.
    /// </summary>
    public enum itypeChanelsSensorOnAkk
    {
        Chanel_Inet = 1,
        Chanel_Ble = 2,
    }

    /// <summary>
    /// Начала блоков в массиве системных сигналов GetBSS: бит CONNECT_SIGN + n - потеря связи
    /// с датчиком аккумулятора n (с 0).
    /// </summary>
    public enum TypeBitArrayBSS_Sign
    {
        CONNECT_SIGN = 6,
    }

    /// <summary>
    /// Число ячеек датчиков (маска использования - 22 бита): столько версий читает GetNumVersionSensor.
    /// </summary>
    public enum IdsSens_NumVersion
    {
        ID_INFO_NUM_VERSION = 22,
    }
}
