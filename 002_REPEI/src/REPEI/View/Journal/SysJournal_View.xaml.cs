using REPEI.ModelView.Calibration;
using System.Windows.Controls;

namespace REPEI.View.Journal
{
    /// <summary>
    /// Системный журнал и самодиагностика (базовый блок и датчики); модель опрашивает устройство,
    /// пока вид показан.
    /// </summary>
    public partial class SysJournal_View : UserControl
    {
        private readonly SysJournal_ModelView modelView;

        public SysJournal_View()
        {
            InitializeComponent();

            modelView = (SysJournal_ModelView)DataContext;
            modelView.userControl = this;

            modelView.UpdateWhileVisible(this);
        }
    }
}
