namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Один дискретный сигнал предупредительной сигнализации (элемент RepeySignsPO.GetSignList()).
    /// </summary>
    public class RepeySignPO
    {
        /// <summary>
        /// Наименование сигнала
        /// </summary>
        public string Name;

        /// <summary>
        /// Показывать сигнал в списках
        /// </summary>
        public bool IsView = true;

        /// <summary>
        /// Наименование для отображения
        /// </summary>
        public string GetNameForView => Name;
    }

    /// <summary>
    /// Список сигналов предупредительной сигнализации: по одному на бит ответа GetPO (MMRepey, 335 бит),
    /// в том же порядке. Названий сигналов в коде нет, поэтому имя - номер бита ("ПО 1", "ПО 2", ...).
    /// </summary>
    public class RepeySignsPO
    {
        /// <summary>
        /// Число бит в ответе GetPO: 15 общих + 16 на каждый из 20 аккумуляторов
        /// </summary>
        private const int COUNT_PO = 15 + 16 * 20;

        private static readonly RepeySignsPO _model = new RepeySignsPO();

        public static RepeySignsPO Instance => _model;

        private readonly RepeySignPO[] SignList;

        private RepeySignsPO()
        {
            SignList = new RepeySignPO[COUNT_PO];
            for (int i = 0; i < COUNT_PO; i++)
            {
                SignList[i] = new RepeySignPO() { Name = "ПО " + (i + 1) };
            }
        }

        public RepeySignPO[] GetSignList()
        {
            return SignList;
        }
    }
}
