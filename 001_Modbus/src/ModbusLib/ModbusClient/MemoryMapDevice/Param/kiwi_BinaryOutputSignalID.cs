namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Номер дискретного выходного сигнала: индекс в RepeySignsDO.GetSignList() и значение,
    /// которое записывается в уставку ДО (SetIdDo1/SetIdDo2). Имя значения (без "KIWI_BOSID")
    /// даёт ключ ресурса "m_strBos…".
    /// Значения 0..299 - сигналы аккумуляторов, по 20 на каждый названный блок
    /// bfsw_BinaryOutputSignalID (см. статический конструктор RepeySignsDO); отдельных имён
    /// у них нет, так как их не называет ни один вызывающий.
    /// </summary>
    public enum kiwi_BinaryOutputSignalID
    {
        /// <summary>
        /// Мнемо-авария
        /// </summary>
        KIWI_BOSID_MNEMO_ALARM = 300,

        /// <summary>
        /// Число сигналов; в меню ДО означает "сигнал не выбран"
        /// </summary>
        KIWI_BOSID_MAX = 301,
    }
}
