using System.Windows.Media;
using REPEI.Model;

namespace REPEI
{
    public class MainWindowsModelView : Notifier
    {
        private bool isNeedUpdate_;
        public bool IsNeedUpdate { get => isNeedUpdate_; set { isNeedUpdate_ = value; NotifyPropertyChangedNew("IsNeedUpdate"); } }
        private bool IsStartDownUpdate_;
        public bool IsStartDownUpdate { get => IsStartDownUpdate_; set { IsStartDownUpdate_ = value; NotifyPropertyChangedNew("IsStartDownUpdate"); } }

        private SostUpdate sostUpdate_;
        public SostUpdate SUpdate { get => sostUpdate_; set { sostUpdate_ = value; NotifyPropertyChangedNew("SUpdate"); } }

        private int progressUpdate_;
        public int ProgressUpdate { get => progressUpdate_; set { progressUpdate_ = value; NotifyPropertyChangedNew("ProgressUpdate"); } }

        private string version_;
        public string Version { get => version_; set { version_ = value; NotifyPropertyChangedNew("Version"); } }

        private string versionNew_;
        public string VersionNew { get => versionNew_; set { versionNew_ = value; NotifyPropertyChangedNew("VersionNew"); } }

        private Brush backgroundColorMainWindow_;
        public Brush BagroundColorMainWindow
        {
            get => backgroundColorMainWindow_;
            set
            {
                backgroundColorMainWindow_ = value;
                NotifyPropertyChangedNew("BagroundColorMainWindow");
            }
        }
    }
}
