/*
 * View model for the monitoring screen. It keeps a private list of view elements that holds one
 * AkbsList_View created at construction, and a bindable IsSensorSelect flag that raises a change
 * notice when set.
 */
using REPEI.View;
using System.Collections.ObjectModel;
using System.Windows;

namespace REPEI.ModelView
{
    class Monitoring_ModelView : BaseModelView
    {
        ObservableCollection<FrameworkElement> Monit_ViewAkbSensor = new ObservableCollection<FrameworkElement>();
        public Monitoring_ModelView()
        {
            Monit_ViewAkbSensor.Clear();

            Monit_ViewAkbSensor.Add(new AkbsList_View());

        }
        #region Load
        bool isSensorSelect_;
        public bool IsSensorSelect
        {
            get => isSensorSelect_;
            set { isSensorSelect_ = value; NotifyPropertyChanged("IsSensorSelect"); }
        }
        #endregion
    }
}
