/*
 * Calibration view models. CalibrSensor_Model holds one sensor's read flag, calibration text,
 * signal level, serial number and a list of CalibrChanel_Model channels. Each channel creates
 * eleven Garmonic_Model entries, indexed 0 to 10. Garmonic_Model keeps a K coefficient (sent as a
 * transform value) and a B coefficient (sent as an offset) for one sensor, channel and interval.
 * Edits that arrive through KoefKView or KoefBView are parsed and written straight to the device
 * memory map reached through Global.modbusClient. Derived display properties are refreshed by
 * naming them in the setters of the values they depend on.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows;

namespace REPEI.Model
{   
    #region calibri sensor model
    /// <summary>
    /// NumSensor decides the wording of DateTimeCalibr: a negative number picks the resource keys
    /// ending in She, and zero or a positive number picks the plain ones.
    /// </summary>
    internal class CalibrSensor_Model : Notifier
    {
        public int NumSensor { get; set; }
        private bool IsRead_ = false;
        /// <summary>
        /// Setting IsRead also raises DateTimeCalibr, because that getter returns an empty string
        /// until IsRead is true.
        /// </summary>
        public bool IsRead { get => IsRead_; set { IsRead_ = value; NotifyPropertyChanged("IsRead"); NotifyPropertyChanged("DateTimeCalibr"); } }

        private String DateTimeCalibr_ = "";
        private int LevelSignal_ = 0;      
        /// <summary>
        /// This list is reachable both as this public field and through CalibrSensors; only
        /// assigning through the property raises a notification.
        /// </summary>
        public BindingList<CalibrChanel_Model> CalibrSensors_ = new BindingList<CalibrChanel_Model>();
        private String SerialNum_ = "";

        public CalibrSensor_Model(int numSensor)
        {
            this.NumSensor = numSensor;
        }

        public CalibrSensor_Model(int numSensor, String serialNum)
        {
            this.NumSensor = numSensor;
            this.SerialNum = serialNum;
        }

        public String DateTimeCalibr
        {
            get
            {
                // Before the first read the text stays blank, whatever value is stored.
                if (!IsRead)
                {
                    return "";
                }

                String strShabl = "" ;
                // An empty stored value gives m_strNotUncalibr (or m_strNotUncalibrShe) alone,
                // with nothing appended. Otherwise the resource text is followed by a colon and
                // the stored value: NumSensor 2 with stored value X gives the m_strUncalibr text
                // plus ": X".
                if (DateTimeCalibr_.Length == 0)
                {
                    if (NumSensor < 0)
                    {
                        strShabl += Application.Current.Resources["m_strNotUncalibrShe"];
                    }
                    else
                    {
                        strShabl += Application.Current.Resources["m_strNotUncalibr"];
                    }
                }
                else
                {
                    if (NumSensor < 0)
                    {
                        strShabl += Application.Current.Resources["m_strUncalibrShe"];
                    }
                    else
                    {
                        strShabl += Application.Current.Resources["m_strUncalibr"];
                    }
                    strShabl = strShabl + ": " + DateTimeCalibr_;
                }

                return strShabl;
            }
            set
            {
                // IsRead is set first so the getter stops returning blank. Its setter raises
                // DateTimeCalibr while the old value is still stored, so the notification after
                // the assignment is the one that delivers the new text.
                this.IsRead = true;
                DateTimeCalibr_ = value;
                NotifyPropertyChanged("DateTimeCalibr");
            }
        }

        public BindingList<CalibrChanel_Model> CalibrSensors
        {
            get { return CalibrSensors_; }
            set { CalibrSensors_ = value; NotifyPropertyChanged("CalibrSensors"); }
        }

        public String SerialNum
        {
            get
            {
                return SerialNum_;
            }
            set
            {
                SerialNum_ = value;
                NotifyPropertyChanged("SerialNum");
            }
        }

        public int LevelSignal
        {
            get
            {
                return LevelSignal_;
            }
            set
            {
                LevelSignal_ = value;
                NotifyPropertyChanged("LevelSignal");
                // LevelSignalStr is derived from LevelSignal, so it is raised here too.
                NotifyPropertyChanged("LevelSignalStr");
            }
        }
        public String LevelSignalStr
        {
            get
            {
                // Values below -100 show as "----". -101 gives "----", while -100 gives "-100dB"
                // and 5 gives "5dB".
                if (LevelSignal < -100)
                {
                    return "----";
                }
                return LevelSignal_.ToString() + "dB";
            }
            set
            {
                // The assigned value is ignored; setting this only makes bound views re-read the
                // getter.
                NotifyPropertyChanged("LevelSignalStr");
            }
        }

    }
    #endregion

    #region Гармоника
    internal class Garmonic_Model : Notifier
    {
        private int idxSensor;                //индекс датчика (-1 для базовой станции)
        private int idxChannel;               //индекс канала
        private int idxInterval;              //индекс интервала        
        /// <summary>
        /// This form leaves idxSensor, idxChannel and idxInterval at 0, so edits through the view
        /// setters are written for sensor 0, channel 0, interval 0.
        /// </summary>
        public Garmonic_Model()
        {
            KoefK_ = 0.0f;
            KoefB_ = 0.0f;
        }

        /// <summary>
        /// The stored indices choose the slot that KoefKView and KoefBView write to in the device
        /// memory map; both coefficients start at 0.
        /// </summary>
        public Garmonic_Model(int idxSensor, int idxChannel, int idxInterval)
        {
            this.idxSensor = idxSensor;
            this.idxChannel = idxChannel;
            this.idxInterval = idxInterval;
        }

        private float KoefK_;
        public float KoefK
        {
            get
            {
                return KoefK_;
            }
            set
            {
                KoefK_ = value;
                NotifyPropertyChanged("KoefKView");
                NotifyPropertyChanged("KoefK");
            }
        }

        public string KoefKView
        {
            get
            {
                // Shows "——" when Helpers.IsNumber rejects the value. Otherwise it shows up to
                // five decimals with trailing zeros dropped: 1.5 gives "1.5" and 0.123456 gives
                // "0.12346".
                if (!Helpers.Helpers.IsNumber(KoefK_))
                {
                    return "——";
                }
                return KoefK_.ToString("0.#####");
            }
            set
            {
                float parsed;
                // The text goes through Utils.ReplaceSeparator before float.TryParse. If parsing
                // fails, nothing is stored or sent, and the notification below makes the view show
                // the previous value again.
                if (float.TryParse(REPEI.Utilites.Utils.ReplaceSeparator(value), out parsed))
                {
                    KoefK_ = parsed;

                    // An idxSensor of -1 selects SetBasaKoefTransform, which takes no sensor
                    // index; any other value goes to SetSensKoefTransform.
                    if (idxSensor == -1)
                    {
                        Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetBasaKoefTransform(idxChannel, idxInterval, KoefK_);
                    }
                    else
                    {
                        Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetSensKoefTransform(idxSensor, idxChannel, idxInterval, KoefK_);
                    }
                }
                NotifyPropertyChanged("KoefKView");
            }
        }

        private float KoefB_;
        public float KoefB
        {
            get
            {
                return KoefB_;
            }
            set
            {
                KoefB_ = value;
                NotifyPropertyChanged("KoefBView");
                NotifyPropertyChanged("KoefB");
            }
        }
        public string KoefBView
        {
            get
            {
                if (!Helpers.Helpers.IsNumber(KoefB_))
                {
                    return "——";
                }
                return KoefB_.ToString("0.#####");
            }
            set
            {
                float parsed;
                // Works like KoefKView, but writes the offset through SetBasaKoefOffset or
                // SetSensKoefOffset.
                if (float.TryParse(REPEI.Utilites.Utils.ReplaceSeparator(value), out parsed))
                {
                    KoefB_ = parsed;

                    if (idxSensor == -1)
                    {
                        Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetBasaKoefOffset(idxChannel, idxInterval, KoefB_);
                    }
                    else
                    {
                        Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetSensKoefOffset(idxSensor, idxChannel, idxInterval, KoefB_);
                    }
                }
                NotifyPropertyChanged("KoefBView");
            }
        }
    }
    #endregion



    #region Каналы
    internal class CalibrChanel_Model : Notifier
    {
        /// <summary>
        /// Number of Garmonic_Model entries each channel creates; their interval indices run from 0
        /// to COUNT_GARMONICS - 1.
        /// </summary>
        private const int COUNT_GARMONICS = 11;
        private float Amin_;
        private float Amax_;

        public BindingList<Garmonic_Model> Garmonic_Models_ = new BindingList<Garmonic_Model>();
        /// <summary>
        /// Every created Garmonic_Model carries this channel's sensor and channel indices, so
        /// coefficient edits land in the matching slot of the device memory map.
        /// </summary>
        public CalibrChanel_Model(String name, int idxSensor, int idxChannel)
        {
            Namee_ = name;
            for (int x = 0; x < COUNT_GARMONICS; x++)
            {
                Garmonic_Models.Add(new Garmonic_Model(idxSensor, idxChannel, x));
            }
        }
        public BindingList<Garmonic_Model> Garmonic_Models
        {
            get { return Garmonic_Models_; }
            set { Garmonic_Models_ = value; NotifyPropertyChanged("Garmonic_Models"); }
        }

        /// <summary>
        /// This initial text is always replaced, because the only constructor assigns the name.
        /// </summary>
        private String Namee_ = "1230";
        public String Namee
        {
            get
            {
                return Namee_;
            }
            set
            {
                Namee_ = value; NotifyPropertyChanged("Namee");
            }
        }

        private String Measure_ = "0";
        public String Measure
        {
            get
            {
                return Measure_;
            }
            set
            {
                Measure_ = value;
                NotifyPropertyChanged("Measure");
            }
        }

        public float Amin
        {
            get
            {
                return Amin_;
            }
            set
            {
                Amin_ = value;
                NotifyPropertyChanged("Amin");
            }
        }

        public float Amax
        {
            get
            {
                return Amax_;
            }
            set
            {
                Amax_ = value;
                NotifyPropertyChanged("Amax");
            }
        }
    }
    #endregion
}
