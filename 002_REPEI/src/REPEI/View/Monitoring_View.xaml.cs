/*
 * While visible, runs Monitoring_ModelView's UpdateCurrentModel on a background task, which
 * becomes visible starts and hiding cancels through its token.
 */
namespace REPEI.View
{
    using System.Diagnostics.CodeAnalysis;
    using Threading = System.Threading;
    using Tasks = System.Threading.Tasks;
    using System.Windows;
    using ModelView;

    /// <summary>
    /// Monitoring.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    public partial class Monitoring_View
    {
        /************************************************************************/
        /* PRIVATE FIELDS                                                       */
        /************************************************************************/

        private Monitoring_ModelView modelView;

        /// <summary>
        /// Replaced with a new task on every show.
        /// </summary>
        private Tasks.Task UpdateDataTask_ = null;
        /// <summary>
        /// A fresh source per show, so cancellation on hide reaches only the latest task.
        /// </summary>
        private Threading.CancellationTokenSource UpdateDataTask_CancelSource = null;

        /************************************************************************/
        /* CONSTRUCTORS                                                         */
        /************************************************************************/
        public Monitoring_View()
        {
            this.InitializeComponent();
            // Requires the XAML to set a Monitoring_ModelView as DataContext during
            // InitializeComponent.
            this.modelView = (Monitoring_ModelView)this.DataContext;
            this.modelView.userControl = this;
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    this.UpdateDataTask_CancelSource = new Threading.CancellationTokenSource();
                    this.UpdateDataTask_ = new Tasks.Task(() =>
                    {
                        this.modelView.UpdateCurrentModel(this.UpdateDataTask_CancelSource.Token);
                    });
                    this.UpdateDataTask_.Start();
                }
                else
                {
                    // Skips cancelling when the view is hidden before its first show.
                    if (this.UpdateDataTask_ != null)
                    {
                        this.UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }
    }
}
