using System.Windows;
using REPEI.ModelView.Monitor;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace REPEI.View.Monitor
{
    /// <summary>
    /// Interaction logic for MAIStatistic_VIew.xaml
    /// </summary>
    public partial class MAIStatistic_VIew : UserControl
    {
        public static readonly DependencyProperty AccessEditProperty = DependencyProperty.Register(
            "AccessEdit", typeof(bool), typeof(MAIStatistic_VIew),
            new FrameworkPropertyMetadata(false, OnAccessEditChanged));

        /// <summary>
        /// The new value goes to sender and its model view, so a binding's SetValue reaches them too.
        /// </summary>
        private static void OnAccessEditChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MAIStatistic_VIew view = (MAIStatistic_VIew)sender;
            view.accessEdit = (bool)args.NewValue;
            view.modelView.AkbStatistic.IsUStat = view.accessEdit;
        }

        /// <summary>
        /// The setter forwards the value to AkbStatistic.IsUStat even when it is unchanged;
        /// OnAccessEditChanged forwards a changed value set by a binding.
        /// </summary>
        public bool AccessEdit
        {
            get { return (bool)GetValue(AccessEditProperty); }
            set
            {
                SetValue(AccessEditProperty, value);
                modelView.AkbStatistic.IsUStat = value;
            }
        }

        private bool accessEdit = false;

        public static readonly DependencyProperty NumAkkProperty = DependencyProperty.Register(
            "NumAkk", typeof(int), typeof(MAIStatistic_VIew),
            new FrameworkPropertyMetadata(0, OnNumAkkChanged));

        private static void OnNumAkkChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MAIStatistic_VIew view = (MAIStatistic_VIew)sender;
            view.numAkk_ = (int)args.NewValue;
            view.modelView.NumAkk = view.numAkk_;
        }

        /// <summary>
        /// The setter forwards the value to the model view even when it is unchanged;
        /// OnNumAkkChanged forwards a changed value set by a binding.
        /// </summary>
        public int NumAkk
        {
            get { return (int)GetValue(NumAkkProperty); }
            set
            {
                SetValue(NumAkkProperty, value);
                modelView.NumAkk = value;
            }
        }

        private int numAkk_ = 0;

        private MAIStatistic_ModelView modelView;
        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;
        public MAIStatistic_VIew()
        {
            InitializeComponent();
            // Registered with handledEventsToo set to true, so the handler runs even after the
            // list view has handled the wheel.
            listView.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);

            // The DataContext must already be a MAIStatistic_ModelView after InitializeComponent,
            // or the cast throws.
            modelView = (MAIStatistic_ModelView)DataContext;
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
        /// Clears Handled so the wheel reaches the parent scroll viewer instead of stopping at the
        /// list.
        /// </summary>
        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }
    }
}
