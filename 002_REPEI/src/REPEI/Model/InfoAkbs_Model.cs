/*
 * Bindable settings for one battery slot: a name and a date, with slots numbered from 1 through
 * NumAkb. Each value has two entry points. NameAkb and DateTimeAkb change only the local copy.
 * NameAkbView and DateTimeAkbView also write to the device memory map at index NumAkb - 1 and set
 * Settings_ModelView.IsNeedSaveSettings. The constructors use the local setters, so building an
 * instance writes nothing to the device.
 */
using REPEI.ModelView;
using System;
using System.Globalization;

namespace REPEI.Model
{
    internal class InfoAkbs_Model : Notifier
    {
        private bool IsNeedCopy_;
        public bool IsNeedCopy
        {
            get
            {
                return IsNeedCopy_;
            }
            set
            {
                IsNeedCopy_ = value;
                NotifyPropertyChanged("IsNeedCopy");
            }
        }

        private int NumAkb_;
        public int NumAkb
        {
            get
            {
                return NumAkb_;
            }
            set
            {
                NumAkb_ = value;
                NotifyPropertyChanged("NumAkb");
            }
        }

        private String NameAkb_;
        public String NameAkb
        {
            get
            {
                return NameAkb_;
            }
            set
            {
                NameAkb_ = value;
                NotifyPropertyChanged("NameAkb");
                NotifyPropertyChanged("NameAkbView");
            }
        }
       
        public String NameAkbView
        {
            get
            {
                return NameAkb_;
            }
            set
            {
                NameAkb_ = value;
                // The slot index is zero-based: NumAkb 1 writes slot 0.
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetNameAkk(NumAkb_ - 1, NameAkb_);
                Settings_ModelView.IsNeedSaveSettings = true;
                NotifyPropertyChanged("NameAkbView");
            }
        }

        private DateTime DateTimeAkb_;
        public DateTime DateTimeAkb
        {
            get
            {              
                return DateTimeAkb_;
            }
            set
            {                
                DateTimeAkb_ = value;               
                NotifyPropertyChanged("DateTimeAkb");
                NotifyPropertyChanged("DateTimeAkbView");
                NotifyPropertyChanged("StringDateTimeAkb");
            }
        }

        public String StringDateTimeAkb
        {
            get
            {
                // Years before 2000 show as blank, including the default DateTime left by the
                // one-argument constructor. The month is written out as a name in the current
                // culture.
                if (DateTimeAkb_.Year < 2000)
                {
                    return "";
                }
                return DateTimeAkb_.ToString("dd MMMM yyyy");
            }
            set
            {
                NotifyPropertyChanged("StringDateTimeAkb");
                NotifyPropertyChanged("DateTimeAkbView");
            }
        }

        public String DateTimeAkbView
        {
            get
            {              
                // Uses the same year-2000 cutoff as StringDateTimeAkb, in year/month/day form.
                if (DateTimeAkb_.Year >= 2000)
                { 
                    return this.DateTimeAkb_.ToString("yyyy/MM/dd");               
                }
                return "";
            }
            set
            {
               // Parsed with the invariant culture, so regional settings do not change how the
               // text is read. Text that cannot be parsed throws a FormatException before anything
               // is written to the device.
               DateTimeAkb_ = Convert.ToDateTime(value, DateTimeFormatInfo.InvariantInfo);                             
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetDateTimeAkk(NumAkb_ - 1, DateTimeAkb_);
                Settings_ModelView.IsNeedSaveSettings = true;
                NotifyPropertyChanged("DateTimeAkbView");
            }
        }


        /// <summary>
        /// dateTimeAkb is parsed with the invariant culture; a null string gives DateTime.MinValue,
        /// which the views show as blank.
        /// </summary>
        public InfoAkbs_Model(bool isNeedCopy, int numAkb, String nameAkb, String dateTimeAkb)
        {
            this.IsNeedCopy = isNeedCopy;
            this.NumAkb = numAkb;
            this.NameAkb = nameAkb;
            this.DateTimeAkb = Convert.ToDateTime(dateTimeAkb, DateTimeFormatInfo.InvariantInfo);
        }

        public InfoAkbs_Model(int numAkb, String nameAkb, String dateTimeAkb)
        {
            this.NumAkb = numAkb;
            this.NameAkb = nameAkb;
            this.DateTimeAkb = Convert.ToDateTime(dateTimeAkb, DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// The name stays null and the date stays at its default until assigned.
        /// </summary>
        public InfoAkbs_Model(int numAkb)
        {
            this.NumAkb = numAkb;
        }

    }
}
