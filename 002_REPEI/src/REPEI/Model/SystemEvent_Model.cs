/*
 * Holds one system event for display: a recorder number, a reason and a time. DateTime renders
 * dtDateTime as the day, full month name and year, with the time on a second line.
 */
using System;
using System.Windows;
using REPEI.Model;

namespace REPEI.Model
{
    class SystemEvent_Model : Notifier
    {
        #region Variables


        #endregion Variables

        #region Properties

        public SystemEvent_Model(ulong recorderNum, string reason, DateTime dtDateTime)
        {
            this.RecorderNum = recorderNum;
            this.Reason = reason;
            this.dtDateTime = dtDateTime;
        }


        public UInt64 RecorderNum { set; get; }

        public string Reason { set; get; }

        public DateTime dtDateTime { set; get; }

        public string DateTime
        {
            get
            {
                return dtDateTime.ToString("dd MMMM yyyy\n HH:mm:ss");
            }
            set
            {
                // Only raises a change; the text always comes from dtDateTime.
                this.NotifyPropertyChanged("DateTime");
            }
        }



        #endregion Properties
    }
}
