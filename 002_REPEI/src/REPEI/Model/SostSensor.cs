namespace REPEI.Model
{
    /// <summary>
    /// Состояние датчика (ячейки) в списках датчиков: по нему выбирается картинка
    /// (Sensor_Model.SostBackgrountImages) и показываются ли серийный номер и версия
    /// </summary>
    public enum SostSensor
    {
        /// <summary>Не подключен</summary>
        SS_Disconnect,
        /// <summary>Норма</summary>
        SS_Normal,
        /// <summary>Привязан (идет подключение)</summary>
        SS_IsConnect,
        /// <summary>Нет связи</summary>
        SS_NotConnect,
        /// <summary>Шкаф/помещение: не подключен</summary>
        SS_IsNotAkkDisconnect,
        /// <summary>Шкаф/помещение: норма</summary>
        SS_IsNotAkkNormal,
    }
}
