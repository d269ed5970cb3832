namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Один дискретный выходной сигнал (элемент RepeySignsDO.GetSignList()): устроен как запись
    /// журнала EventJournalSignalization, с номером сигнала kiwi_BinaryOutputSignalID.
    /// </summary>
    public class RepeySignDO
    {
        /// <summary>
        /// Подгруппа закладки; пустая строка - сигнал без подгруппы.
        /// В меню ДО непустая подгруппа открывает подменю из подряд идущих сигналов.
        /// </summary>
        public string GroupSubName = "";

        /// <summary>
        /// Наименование сигнала
        /// </summary>
        public string Name;

        /// <summary>
        /// Номер сигнала (значение уставки ДО)
        /// </summary>
        public kiwi_BinaryOutputSignalID idSign;

        /// <summary>
        /// Показывать сигнал в списках и меню
        /// </summary>
        public bool IsView = true;

        /// <summary>
        /// Наименование для отображения: без подгруппы - Name,
        /// иначе, как у записей аккумуляторов в EventJournalSignalization,
        /// "АКМ №" + Name + ": " + GroupSubName (Name - номер аккумулятора)
        /// </summary>
        public string GetNameForView
        {
            get
            {
                if (GroupSubName == "")
                {
                    return Name;
                }
                else
                {
                    return "АКМ №" + Name + ": " + GroupSubName;
                }
            }
        }
    }
}
