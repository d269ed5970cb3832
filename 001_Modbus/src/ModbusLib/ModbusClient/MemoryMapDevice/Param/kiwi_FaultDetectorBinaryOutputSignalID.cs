namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Номер дискретного сигнала предупредительной сигнализации (ПО ВВ, список RepeySignsPO).
    /// Имя значения (без первых 10 символов) даёт ключ ресурса "m_strBos…".
    /// Вызывающий код только приводит номер к этому типу, имён у значений нет.
    /// </summary>
    public enum kiwi_FaultDetectorBinaryOutputSignalID
    {
    }
}
