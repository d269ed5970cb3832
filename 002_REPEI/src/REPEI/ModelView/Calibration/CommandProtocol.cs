namespace REPEI.ModelView.Calibration
{
    /// <summary>
    /// Разовая команда калибровки, которую Calibr_ModelView.UpdateData выполняет на следующем проходе.
    /// CP_GetDataCalibr (0, значение по умолчанию) - команды нет, только опрос данных.
    /// Остальные отправляются через SetCommandSens: чтение параметров (0), передать (1), записать (2),
    /// восстановить последнюю запись (3), восстановить заводские (4).
    /// </summary>
    public enum CommandProtocol
    {
        CP_GetDataCalibr = 0,
        CP_GetParamAndDataCalibr,
        CP_PutParam,
        CP_WriteParams,
        CP_RecoveryLastWrite,
        CP_RecoveryFactory,
    }
}
