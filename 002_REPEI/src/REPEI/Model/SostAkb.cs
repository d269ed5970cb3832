namespace REPEI.Model
{
    /// <summary>
    /// Состояние аккумулятора на плитке и на странице аккумулятора.
    /// Норма, предупреждение и авария равны 1, 2 и 3.
    /// </summary>
    public enum SostAkb
    {
        SA_Normal = 1,
        SA_Warning = 2,
        SA_Error = 3,
        /// <summary>
        /// Нет связи с датчиком аккумулятора
        /// </summary>
        SA_Disconnect,
        /// <summary>
        /// Идёт выравнивание
        /// </summary>
        SA_AlgViravnivanie,
    }
}
