/*
 * Attaches this control to the Function5_ModelView created as its XAML DataContext. On each show,
 * a background task runs UpdateCurrentModel with a fresh token, and on hide that token is
 * cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using REPEI.ModelView.Settings.Function;

namespace REPEI.View.Settings.Function
{
    /// <summary>
    /// Interaction logic for Function5_View.xaml
    /// </summary>
    public partial class Function5_View : UserControl
    {
        Function5_ModelView modelView;

        Task UpdateDataTask_;
        CancellationTokenSource UpdateDataTask_CancelSource;

        public Function5_View()
        {
            InitializeComponent();
            // InitializeComponent must supply the DataContext; a null result here makes the
            // following assignment throw.
            modelView = this.DataContext as Function5_ModelView;
            modelView.userControl = this;

            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => { modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token); });
                    UpdateDataTask_.Start();
                }
                else
                {
                    // Requests cancellation without waiting, so stopping depends on
                    // UpdateCurrentModel checking the token. The null check guards a hide that
                    // precedes any show.
                    if (UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }
    }
}
