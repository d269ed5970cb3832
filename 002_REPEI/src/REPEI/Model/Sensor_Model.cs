/*
 * Bindable state of one sensor: number, serial, software version, connection state and binding
 * flag. The state drives the display. While it is SS_IsConnect or SS_NotConnect, the serial and
 * version read as empty strings, and the state also selects the background image, so its setter
 * raises those dependent names. SerialNumForConnect returns the stored serial whatever the state.
 */
using Modbus;
using System;

namespace REPEI.Model
{
    internal class Sensor_Model : Notifier
    {
        private int NumSensor_;
        public int NumSensor { get { return NumSensor_; } set { NumSensor_ = value; NotifyPropertyChanged("NumSensor"); } }
        /// <summary>
        /// The setter ignores the value and only raises IdString.
        /// </summary>
        public string IdString { get { return NumSensor_.ToString(); } set { NotifyPropertyChanged("IdString"); } }

        /// <summary>
        /// Turns a 1-based number into a 0-based index but never goes below the original: 3 gives
        /// 2, 1 and 0 both give 0, and -1 stays -1.
        /// </summary>
        public int Idx { get { if (NumSensor_ - 1 > -1) { return NumSensor_ - 1; } return NumSensor_; } set { NotifyPropertyChanged("Idx"); } }

        /// <summary>
        /// "——" stays until a serial is assigned.
        /// </summary>
        private string SerialNum_ = "——";
        public string SerialNum
        {
            get
            {
                if ((SostValue == SostSensor.SS_IsConnect) || (SostValue == SostSensor.SS_NotConnect))
                {
                    return "";
                }
                return SerialNum_;
            }
            set
            {
                this.SerialNum_ = value;                
                this.NotifyPropertyChanged("SerialNum");                
                this.NotifyPropertyChanged("SerialNumForConnect");
            }

        }

        public String SerialNumForConnect
        {
            get
            {
                return SerialNum_;
            }
            set
            {
                this.SerialNum_ = value;
                this.NotifyPropertyChanged("SerialNum");
                this.NotifyPropertyChanged("SerialNumForConnect");
            }

        }

        public uint IdxSensInList;

        private string VersionPo_ = "——";
        public string VersionPo
        {
            get
            {
                if ((SostValue == SostSensor.SS_IsConnect) || (SostValue == SostSensor.SS_NotConnect))
                {
                    return "";
                }
                return VersionPo_;
            }
            set {
                VersionPo_ = value.ToString();                
                NotifyPropertyChanged("VersionPo");
            }
        }           

        /// <summary>
        /// Copies through the public getters, so from a source in SS_IsConnect or SS_NotConnect the
        /// serial and version come over as empty strings.
        /// </summary>
        public Sensor_Model(Sensor_Model sensor)
        {
            this.NumSensor = sensor.NumSensor;        
            this.SerialNum = sensor.SerialNum;
            this.VersionPo = sensor.VersionPo;
            this.SostValue = sensor.SostValue;
            this.IsBinding = sensor.IsBinding;
            this.NumSensor = sensor.NumSensor;
        }

        public Sensor_Model(int numSensor, String serialNum, String versionPo, SostSensor sostValue)
        {
            this.NumSensor = numSensor;           
            this.SerialNum = serialNum;
            this.VersionPo = versionPo;
            this.SostValue = sostValue;            
        }

        /// <summary>
        /// Copies the stored serial through SerialNumForConnect, so it is kept whatever the source
        /// state. VersionPo is read through its state-dependent getter. NumSensor and IsBinding are
        /// not copied.
        /// </summary>
        public void LoadSensor(Sensor_Model sensor)
        {
            this.SerialNumForConnect = sensor.SerialNumForConnect;
            this.VersionPo = sensor.VersionPo;
            this.SostValue = sensor.SostValue;           
        }       


        public Sensor_Model(int numSensor) 
        {            
            this.NumSensor = numSensor;           
        }

        private SostSensor SostValue_;
        public SostSensor SostValue { get => SostValue_;
            set { SostValue_ = value;
                NotifyPropertyChanged("SostValue");
                // SerialNum, VersionPo and the background image depend on the state, so they are
                // raised with it.
                NotifyPropertyChanged("SostBackgrountImages"); 
                NotifyPropertyChanged("VersionPo");
                NotifyPropertyChanged("SerialNum");
            }
        }     

        public string SostBackgrountImages
        {
            get
            {
                switch(SostValue)
                {
                    case SostSensor.SS_Disconnect:
                        return  "/Resources/Images/bg_lvDatchikDisconect.svg";
                    case SostSensor.SS_Normal:
                        return "/Resources/Images/bg_lvDatchik.svg";
                    case SostSensor.SS_IsConnect:
                        return "/Resources/Images/bg_lvDatchikIsConnect.svg";
                    case SostSensor.SS_NotConnect:
                        return "/Resources/Images/bg_lvDatchikNotConnect.svg";
                    case SostSensor.SS_IsNotAkkDisconnect:
                        return  "/Resources/Images/bg_shkaf1.svg";
                    case SostSensor.SS_IsNotAkkNormal:
                        return "/Resources/Images/bg_shkaf.svg";
                    // Any other state falls back to the disconnected image.
                    default:
                        return "/Resources/Images/bg_lvDatchikDisconect.svg";
                }                
            }          
        }
        
        protected bool isBinding_ = false;
        public bool IsBinding { get => isBinding_; set { isBinding_ = value; NotifyPropertyChanged("IsBinding"); } }
    }
}
