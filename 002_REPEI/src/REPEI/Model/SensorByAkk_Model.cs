/*
 * Sensor_Model extended with a channel number, an IsViewAsAkk flag that starts true, and an extra
 * name. Each constructor passes through to the matching Sensor_Model constructor.
 */
using Modbus;
using System;

namespace REPEI.Model
{
    internal class SensorByAkk_Model : Sensor_Model
    {
        private int numChannel_;
        private Boolean isViewAsAkk_ = true;

        public string dopName_ = "";

        public SensorByAkk_Model(Sensor_Model sensor) : base(sensor)
        {
        }

        /// <summary>
        /// The base constructor has already set these four values; setting them again raises their
        /// notifications once more.
        /// </summary>
        public SensorByAkk_Model(int numSensor, String serialNum, String versionPo, SostSensor sostValue) : base(numSensor, serialNum, versionPo, sostValue)
        {
            this.NumSensor = numSensor;
            this.SerialNum = serialNum;
            this.VersionPo = versionPo;
            this.SostValue = sostValue;
        }

        public SensorByAkk_Model(int numSensor) : base(numSensor)
        {            
        }       

        public int NumChannel { get => numChannel_; set { numChannel_ = value; NotifyPropertyChanged("NumChannel"); } }

        public bool IsViewAsAkk { get => isViewAsAkk_; set { isViewAsAkk_ = value; NotifyPropertyChanged("IsViewAsAkk"); } }

        /// <summary>
        /// This setter raises no notification.
        /// </summary>
        public string DopName { get => dopName_; set => dopName_ = value; }
    }
}
