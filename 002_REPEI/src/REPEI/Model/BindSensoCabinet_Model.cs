using System;

namespace REPEI.Model
{
    /// <summary>
    /// Ячейка датчика шкафа в списке привязки (предпоследняя в Connection_ModelView.Sensors).
    /// Имя класса (с "Senso") сравнивается строкой в Connection_View: не переименовывать.
    /// </summary>
    internal class BindSensoCabinet_Model : SensorByAkk_Model
    {
        public BindSensoCabinet_Model(int numSensor, String serialNum, String versionPo, SostSensor sostValue) : base(numSensor, serialNum, versionPo, sostValue)
        {
        }
    }
}
