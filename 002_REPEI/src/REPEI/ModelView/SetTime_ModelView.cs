/*
 * Shows the computer's clock next to the device's clock. Each successful base poll stores the
 * device time through Global.SetTimeDevice; after it, UpdateData sets CurrentTime to DateTime.Now
 * and raises TimeDevice. TimePk and DatePk format CurrentTime for display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using REPEI.Model;
using System.Threading;

namespace REPEI.ModelView
{
    public class SetTime_ModelView : BaseModelView
    {

        private bool IsEditTime_ = false;

        public bool IsEditTime
        {
            get
            {
                return IsEditTime_;
            }
            set
            {
                IsEditTime_ = value;
                this.NotifyPropertyChanged("IsEditTime");
            }
        }

        private DateTime CurrentTime_;

        public DateTime CurrentTime
        {
            get
            {
                return CurrentTime_;
            }
            set
            {
                this.CurrentTime_ = value;
                this.NotifyPropertyChanged("CurrentTime");
                // TimePk and DatePk are computed from CurrentTime, so both are raised along with
                // it.
                this.NotifyPropertyChanged("TimePk");
                this.NotifyPropertyChanged("DatePk");
            }
        }

        public String TimePk
        {
            get { return CurrentTime.ToString("HH : mm : ss"); }
            set { ; }
        }


        public String DatePk
        {
            get { return CurrentTime.ToString("dd.MM.yyyy"); }
            set { ; }
        }

        /// <summary>
        /// Время устройства, прочитанное при последнем опросе (Global.SetTimeDevice)
        /// </summary>
        public String TimeDevice
        {
            // Has no backing field or notification of its own; UpdateData raises TimeDevice after
            // each successful read.
            get { return Global.TimeDevice; }
        }
        public SetTime_ModelView()
        {
        }
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            return base.UpdateSettings(cancellationToken);
        }

        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            // After a failed device read, CurrentTime is left as it was, so the computer time
            // shown stops until the connection comes back.
            if (base.UpdateData(cancellationToken) == false)
                return false;
            CurrentTime = DateTime.Now;
            NotifyPropertyChanged("TimeDevice");
            return true;
        }
    }
}
