namespace REPEI.ModelView
{
    /// <summary>
    /// Флаг "есть неприменённые уставки": его читает главное окно (уход со страницы устройства,
    /// закрытие программы), поэтому он в отдельной части класса; остальное - Settings_ModelView.cs.
    /// </summary>
    partial class Settings_ModelView
    {
        public static bool IsNeedSaveSettings = false;
    }
}
