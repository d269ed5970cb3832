using REPEI.ModelView;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace REPEI.View
{
    /// <summary>
    /// Часы: время ПК рядом со временем устройства (SetTime_ModelView)
    /// </summary>
    public partial class SetTime_View : UserControl
    {
        SetTime_ModelView modelView = null;
        Task UpdateDataTask_ = null;
        CancellationTokenSource UpdateDataTask_CancelSource = null;

        public SetTime_View()
        {
            InitializeComponent();
            modelView = (SetTime_ModelView)this.DataContext;
            modelView.userControl = this;

            // Опрос идет, пока страница видна
            this.IsVisibleChanged += (s, e) =>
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
