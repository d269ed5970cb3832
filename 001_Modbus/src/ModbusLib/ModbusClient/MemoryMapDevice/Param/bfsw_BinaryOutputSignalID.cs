namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Номер бита в массиве логических сигналов прибора (GetDOS, 704 бита = 44 регистра).
    /// Сигналы аккумуляторов идут блоками по 32 бита: бит аккумулятора n (с 0) = начало блока + n.
    /// Названы только начала блоков, которые называет вызывающий код.
    /// </summary>
    public enum bfsw_BinaryOutputSignalID
    {
        SIGN_ALARM_1 = 32,
        SIGN_ALARM_2 = 64,
        SIGN_ALARM_3 = 96,
        SIGN_ALARM_4 = 128,
        SIGN_ALARM_5 = 160,
        SIGN_WARN_1 = 192,
        SIGN_WARN_2 = 224,
        SIGN_WARN_3 = 256,
        SIGN_WARN_4 = 288,
        SIGN_WarnT_1 = 352,
        SIGN_WarnT_2 = 384,
        SIGN_WarnT_3 = 416,
        SIGN_WarnT_4 = 448,
        SIGN_Z_WARN_BAC = 512,
        SIGN_Z_ALG_BALANS_ON = 672,
    }
}
