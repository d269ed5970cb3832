using System;

namespace REPEI.Model
{
    /// <summary>
    /// Ячейка датчика помещения в списке привязки (последняя в Connection_ModelView.Sensors).
    /// Имя класса сравнивается строкой в Connection_View: не переименовывать.
    /// </summary>
    internal class BindSensorPomesh_Model : SensorByAkk_Model
    {
        public BindSensorPomesh_Model(int numSensor, String serialNum, String versionPo, SostSensor sostValue) : base(numSensor, serialNum, versionPo, sostValue)
        {
        }
    }
}
