/*
 * Runs the model view's update routine on a pool task only while the control is visible. The
 * constructor takes the model view from the DataContext and gives it a back-reference to the
 * control. Each time the control becomes visible, a new cancellation source and task start
 * UpdateCurrentModel with that source's token; hiding the control cancels that source so the
 * routine can stop.
 */
using REPEI.ModelView.Monitor;
using REPEI.View.Settings;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.View.Monitor
{
    /// <summary>
    /// Логика взаимодействия для MonCurrentParams.xaml
    /// </summary>
    public partial class MonCurrentParams : UserControl
    {
        private MonCurrentParams_ModelView modelView;
        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;

        public MonCurrentParams()
        {
            InitializeComponent();
            modelView = (MonCurrentParams_ModelView)DataContext;
            modelView.userControl = this;

            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    UpdateDataTask_CancelSource = new CancellationTokenSource();

                    UpdateDataTask_ = new Task(() =>
                    {
                        modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
                    });

                    UpdateDataTask_.Start();
                }
                else
                {
                    if (UpdateDataTask_ != null)
                    {
                        UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }
    }
}
