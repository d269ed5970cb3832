namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Номер бита в массиве системных сигналов GetBSS (72 бита): 6 + n - потеря связи с
    /// датчиком аккумулятора n, 28 + n - второй признак аккумулятора n.
    /// Вызывающий код использует только числовые значения, имён у значений нет.
    /// </summary>
    public enum kiwi_BinarySystemSignalID
    {
    }
}
