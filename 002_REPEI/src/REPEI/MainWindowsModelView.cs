/*
 * Bindable state for MainWindow: update flags, download progress, the running and server versions,
 * and the window background. Each setter stores the value and raises a change notification through
 * Notifier with the property's name, even when the value has not changed.
 */
using System.Windows.Media;
using REPEI.Model;

namespace REPEI
{
    public class MainWindowsModelView : Notifier
    {
        private bool isNeedUpdate_;
        public bool IsNeedUpdate { get => isNeedUpdate_; set { isNeedUpdate_ = value; NotifyPropertyChanged("IsNeedUpdate"); } }
        private bool IsStartDownUpdate_;
        public bool IsStartDownUpdate { get => IsStartDownUpdate_; set { IsStartDownUpdate_ = value; NotifyPropertyChanged("IsStartDownUpdate"); } }

        private SostUpdate sostUpdate_;
        /// <summary>
        /// MainWindow sets SU_DialogUpdate to open the update dialog and SU_NotAction to close it.
        /// </summary>
        public SostUpdate SUpdate { get => sostUpdate_; set { sostUpdate_ = value; NotifyPropertyChanged("SUpdate"); } }

        private int progressUpdate_;
        public int ProgressUpdate { get => progressUpdate_; set { progressUpdate_ = value; NotifyPropertyChanged("ProgressUpdate"); } }

        private string version_;
        public string Version { get => version_; set { version_ = value; NotifyPropertyChanged("Version"); } }

        private string versionNew_;
        public string VersionNew { get => versionNew_; set { versionNew_ = value; NotifyPropertyChanged("VersionNew"); } }

        private Brush backgroundColorMainWindow_;
        /// <summary>
        /// The notification string must match this property name exactly, so a rename has to change
        /// both together.
        /// </summary>
        public Brush BagroundColorMainWindow
        {
            get => backgroundColorMainWindow_;
            set
            {
                backgroundColorMainWindow_ = value;
                NotifyPropertyChanged("BagroundColorMainWindow");
            }
        }
    }
}
