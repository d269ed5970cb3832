using REPEI.Helpers;
using REPEI.ModelView.Monitor;
using REPEI.View.Settings;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace REPEI.View.Monitor
{
    /// <summary>
    /// Логика взаимодействия для MAIViravnStatistic.xaml
    /// </summary>
    public partial class MAIViravnStatistic : UserControl
    {
        public static readonly DependencyProperty NumAkkProperty = DependencyProperty.Register(
            "NAkk", typeof(int), typeof(MAIViravnStatistic),
            new FrameworkPropertyMetadata(0, OnNumAkkChanged));

        /// <summary>
        /// The new value goes to sender and its model view, so a binding's SetValue reaches them too.
        /// </summary>
        private static void OnNumAkkChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MAIViravnStatistic view = (MAIViravnStatistic)sender;
            view.numAkk_ = (int)args.NewValue;
            view.modelView.NumAkk = view.numAkk_;
        }

        /// <summary>
        /// The setter forwards the value to the model view even when it is unchanged;
        /// OnNumAkkChanged forwards a changed value set by a binding.
        /// </summary>
        public int NAkk
        {
            get { return (int)GetValue(NumAkkProperty); }
            set
            {
                SetValue(NumAkkProperty, value);
                modelView.NumAkk = value;
            }
        }

        private int numAkk_ = 0;

        private MAIViravnStatistic_ModelView modelView;
        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;

        /// <summary>
        /// The DataContext must already be a MAIViravnStatistic_ModelView after
        /// InitializeComponent, or the cast throws.
        /// </summary>
        public MAIViravnStatistic()
        {
            InitializeComponent();
            modelView = (MAIViravnStatistic_ModelView)DataContext;
            modelView.userControl = this;

            // Polling runs only while visible; hiding cancels the current token.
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
                    if ((UpdateDataTask_ != null))
                    {
                        UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }

        /// <summary>
        /// Leaves the wheel event unhandled so it keeps bubbling to the enclosing scroll viewer.
        /// </summary>
        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }
    }
}
