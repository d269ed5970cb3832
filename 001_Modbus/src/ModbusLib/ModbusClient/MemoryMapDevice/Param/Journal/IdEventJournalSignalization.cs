namespace ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal
{
    /// <summary>
    /// Номер события журнала сигнализации: индекс в таблице JournalSignalization (0..239,
    /// EventJournalSignalization приводит номер к этому типу без проверки).
    /// Имя значения (без "IJS") даёт ключ ресурса "m_strBos…" (DictionaryHelpers.IdxToKeyJS).
    /// Названо только значение, которое называет вызывающий код.
    /// </summary>
    public enum IdEventJournalSignalization
    {
        /// <summary>
        /// АБ глубокий разряд (запись 96 таблицы JournalSignalization)
        /// </summary>
        IJS_AB_GLUBOKIY_RAZRIAD = 96,
    }
}
