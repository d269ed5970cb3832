/*
 * Bindable row for one diagnostic sign, belonging either to the base station or to a sensor
 * (IsBasa, true by default). Display strings are built on every read from plain fields and from
 * application resources looked up by key, so the text follows the current resource dictionary.
 * Most display properties have setters that ignore the value and only raise a notification.
 * Callers use them to force a re-read after changing fields that notify nothing themselves.
 */
using System.Windows;
using System.Windows.Media;

namespace REPEI.Model
{   
    public class DiagnosticSign_Model : Notifier
    {
        public bool IsNeedOgoAkk;
        public bool IsBasa { get; set; } = true;
       
        public string GetStrConnectSens
        {
            get
            {
                // Always shows both numbers: 2 and 0 give "2, 0".
                return NumChannels1.ToString() + ", " + NumChannels2.ToString();
            }

            set
            {
                NotifyPropertyChanged("GetStrConnectSens");
            }
        }

        public string GetNameDevices
        {
            get
            {
                return IsBasa ? (string)Application.Current.Resources["m_strBaseStation"] : (Application.Current.Resources["m_strSensorNum"] as string) + SerialNum;
            }

            set
            {
                NotifyPropertyChanged("GetNameDevices");
            }
        }

        public string GetAkkToSens
        {
            get
            {
                // Zero channels are left out: 2 and 0 give "2", 2 and 3 give "2, 3", and 0 and 3
                // give ", 3". When both are 0 the result is empty, and the base station always
                // gets an empty string.
                string channelsStr = (NumChannels1 == 0 ? "" : NumChannels1.ToString()) + (NumChannels2 == 0 ? "" : (", " + NumChannels2.ToString()));
                string numAkbStr = channelsStr.Length == 0 ? "" : ((string)Application.Current.Resources["m_strAkkNum"]) + channelsStr;
                return IsBasa ? "" : numAkbStr;
            }

            set
            {
                NotifyPropertyChanged("GetAkkToSens");
            }
        }

        private bool IsAvarSign_;

        public bool IsAvarSign
        {
            get
            {
                return IsAvarSign_;
            }

            set
            {
                IsAvarSign_ = value;
                NotifyPropertyChanged("IsAvarSign");
            }
        }

        
        public string SerialNum { get; set; } =  "";

        public int NumChannels1;
        public int NumChannels2;

        public string IdTextDiagnostic { get; set; }  = "";

        public string IdRecommendations { get; set; } = "";


        public string TextDiagnostic
        {
            get
            {
                
                // IdTextDiagnostic is a resource key, not the text itself; the same applies to
                // IdRecommendations.
                return (string)Application.Current.Resources[IdTextDiagnostic];
            }

            set
            {
                NotifyPropertyChanged("TextDiagnostic");
            }
        }

        public string Recommendations
        {
            get
            {
                return (string)Application.Current.Resources[IdRecommendations];
            }

            set
            {
                NotifyPropertyChanged("Recommendations");
            }
        }

        public RadialGradientBrush EllipseFill
        {
            get
            {
                // Changing IsAvarSign raises only its own name; views re-read this brush after
                // EllipseFill's setter is called.
                if (IsAvarSign)
                {
                    return ((RadialGradientBrush)Application.Current.Resources["EllipseEmptyRed"]);
                }
                return ((RadialGradientBrush)Application.Current.Resources["EllipseEmptyYellow"]);               
            }

            set
            {
                NotifyPropertyChanged("EllipseFill");
            }
        }
    }
}
