/*
 * Bindable entry for one oscillogram: index, id, name, duration, reason, creation time, and
 * download progress fields. The creation time is kept as a DateTime behind a get/set method pair.
 * It is shown through two derived strings, a two-line timestamp and a file name for the PC, and
 * both are blank while the time is unset.
 */
using System;

namespace REPEI.Model
{
    internal class Oscillogramm_Model : Notifier
    {
        public Oscillogramm_Model()
        {           
        }

        /// <summary>
        /// The creation time is set last, through SetCreateTimeOsc, which raises CreateTimeOsc.
        /// </summary>
        public Oscillogramm_Model(uint idx, uint id, String name, float duration, DateTime creatTimeOsc, String reason)
        {
            this.IdxOsc = idx;
            this.IdOsc = id;
            this.Name  = name;            
            this.Duaration = duration;
            this.Reason = reason;
            this.SetCreateTimeOsc(creatTimeOsc);
        }
       
        private UInt32 idx_;
        public UInt32 IdxOsc
        {
            get
            {
                return idx_;
            }
            set
            {
                idx_ = value;
                NotifyPropertyChanged("IdxOsc");
            }
        }


        private uint id_;  // текущий Id
        public uint IdOsc
        {
            get
            {
                return id_;
            }
            set
            {
                id_ = value;
                NotifyPropertyChanged("IdOsc");
            }
        }

        private String name_;
        public String Name
        {
            get
            {
                return name_;
            }
            set
            {
                name_ = value;
                NotifyPropertyChanged("Name");
            }
        }

        private String reason_;
        public String Reason
        {
            get
            {
                return reason_;
            }
            set
            {
                reason_ = value;
                NotifyPropertyChanged("Reason");
            }
        }  

        private float duration_;
        public float Duaration
        {
            get
            {
                return duration_;
            }
            set
            {
                duration_ = value;
                NotifyPropertyChanged("Duaration");
            }
        }

        /// <summary>
        /// Plain auto-property; changes raise no notification.
        /// </summary>
        public int NumAkb { get; set; }

        public String CreateTimeOsc
        {
            get
            {
                if (creatTimeOsc_.Ticks == 0) // если время не задано
                {
                    return "";
                }
                // Time goes on the first line and day.month.year on the second, so 14:05:09 is the
                // whole first line.
                return creatTimeOsc_.ToString("HH:mm:ss\n dd.MM.yyyy");
            }
            // Assignments are ignored; the text follows the stored DateTime only.
            set
            {
               
            }
        }

        private DateTime creatTimeOsc_;  // время осцилограммы

        public DateTime GetCreateTimeOsc()
        {
            return creatTimeOsc_;
        }

        public void SetCreateTimeOsc(DateTime dt)
        {
            this.creatTimeOsc_ = dt;
            // NameOscForPk is derived from the same time but is not raised here.
            NotifyPropertyChanged("CreateTimeOsc");
        }
        
        //for load

        private double percentDownload_;
        public double PercentDownload
        {
            get
            {
                return percentDownload_;
            }
            set
            {
                percentDownload_ = value;
                NotifyPropertyChanged("PercentDownload");
            }
        }

        private bool isStartDonwloadOsc_;
        public bool IsStartDonwloadOsc
        {
            get { return isStartDonwloadOsc_; }
            set
            {
                isStartDonwloadOsc_ = value;
                NotifyPropertyChanged("IsStartDonwloadOsc");
            }
        }

        // for device pc

        public String NameOscForPk
        {
            get
            {
                if (creatTimeOsc_.Ticks == 0) // если время не задано
                {
                    return "";
                }
                // A time of 14:05:09 gives a name ending in "_140509.cff", with the date as
                // yyyyMMdd before it.
                return creatTimeOsc_.ToString("yyyyMMdd_HHmmss") + ".cff";
            }
            set
            {

            }
        }
    }
}
