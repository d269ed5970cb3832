/*
 * Represents one row of an event list bound in WPF. The constructor sets the index, type, NumAkb,
 * timestamp and reason, and the brushes and date text are computed from them on each read. The
 * setters of the computed properties only raise a change, so bindings re-read them.
 */
using System;
using System.Windows.Media;
using System.Windows;
using REPEI.Model;

namespace REPEI.Model
{
    public class Signal_Model : Notifier
    {
        #region Variables

        /// <summary>
        /// флаг указываюший выранна ли запись в списке (для удаления записи из списка)
        /// </summary>
        private bool isSelected_ = false;

        /// <summary>
        /// ID типа сигнала
        /// </summary>
        private int typeSign_ = 0;

        /// <summary>
        /// A plain public field, so writing it raises no change notification.
        /// </summary>
        public ulong NumRecorder;
        private bool IsNewEvent_ = false;
        #endregion Variables

        #region Properties

        public bool IsSelected
        {
            get
            {

                return isSelected_;
            }
            set
            {
                this.isSelected_ = value;
                this.NotifyPropertyChanged("IsSelected");
                // BrushBackground depends on IsSelected, so it is raised here too.
                this.NotifyPropertyChanged("BrushBackground");
            }
        }

        public System.Windows.Media.SolidColorBrush BrushBackground
        {
            get
            {
                // Selected rows use ShadowActiveColor and all others use the Transp brush.
                if (IsSelected)
                    return (SolidColorBrush)Application.Current.Resources["ShadowActiveColor"];
                else
                    return (SolidColorBrush)Application.Current.Resources["Transp"];
            }
            set
            {
                this.NotifyPropertyChanged("BrushBackground");
            }
        }

        public Signal_Model(int idx, int typeSign, int numAkb, DateTime dateTime, string reason)
        {
            this.Idx = idx;
            this.TypeSign = typeSign;
            this.NumAkb = numAkb;
            this.dtDateTime = dateTime;
            this.Reason = reason;
        }

        public System.Windows.Media.SolidColorBrush ColorSign
        {
            get
            {
                // Type 1 is yellow, type 2 is red, and any other value, including 0, is gray.
                if (typeSign_ == 1)
                    return (SolidColorBrush)Application.Current.Resources["Yellow"];
                else if (typeSign_ == 2)
                    return (SolidColorBrush)Application.Current.Resources["Red"];
                else
                    return (SolidColorBrush)Application.Current.Resources["Gray"];
            }
            set
            {
                this.NotifyPropertyChanged("ColorSign");
            }
        }

        /// <summary>
        /// Назначение сигнала
        /// </summary>
        public int TypeSign
        {
            get
            {
                return typeSign_;
            }
            set
            {
                typeSign_ = value;
                this.NotifyPropertyChanged("TypeSign");
                this.NotifyPropertyChanged("ColorSign");
            }
        }

        /// <summary>
        /// Новое ли это событие?
        /// </summary>
        public bool IsNewEvent
        {
            get
            {
                return IsNewEvent_;
            }
            set
            {
                IsNewEvent_ = value;
                this.NotifyPropertyChanged("IsNewEvent");
            }
        }

        public int Idx { set; get; }

        public int NumAkb { set; get; }

        public string Reason { set; get; }

        public DateTime dtDateTime { set; get; }

        public string DateTime
        {
            get
            {
                // Formatted with the current culture, so the full month name follows it; the
                // embedded \n puts the time on a second line.
                return dtDateTime.ToString("dd MMMM yyyy\n HH:mm:ss");
            }
            set
            {
                // The assigned value is ignored; the text always comes from dtDateTime.
                this.NotifyPropertyChanged("DateTime");
            }
        }



        #endregion Properties
    }
}
