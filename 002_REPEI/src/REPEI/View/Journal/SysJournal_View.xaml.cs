using REPEI.ModelView.Calibration;
using System.Threading;
using System.Threading.Tasks;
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
        private CancellationTokenSource updateDataTask_CancelSource;

        public SysJournal_View()
        {
            InitializeComponent();

            modelView = (SysJournal_ModelView)DataContext;
            modelView.userControl = this;

            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    updateDataTask_CancelSource = new CancellationTokenSource();
                    CancellationToken token = updateDataTask_CancelSource.Token;
                    Task.Run(() => modelView.UpdateCurrentModel(token));
                }
                else
                {
                    updateDataTask_CancelSource?.Cancel();
                }
            };
        }
    }
}
