namespace REPEI
{
    /// <summary>
    /// Состояние панели обновления программы
    /// </summary>
    public enum SostUpdate
    {
        SU_NotAction,
        SU_DialogUpdate
    }
}
