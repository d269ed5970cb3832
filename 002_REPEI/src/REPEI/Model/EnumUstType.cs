namespace REPEI.Model
{
    /// <summary>
    /// Вид уставки; значения совпадают с Settings.TypeUst библиотеки (RepeyUst)
    /// </summary>
    public enum EnumUstType
    {
        /// <summary>Число (значение / Divider)</summary>
        EUT_Dounble = 0,
        /// <summary>Флаг (бит NumBit)</summary>
        EUT_Bit = 1,
        /// <summary>Флаг "авария / предупреждение" (бит NumBit)</summary>
        EUT_StatusBool = 2,
        /// <summary>Строка</summary>
        EUT_String = 3,
        /// <summary>Выбор из списка (индекс в ParamForCB)</summary>
        EUT_IntChange = 4,
    }
}
