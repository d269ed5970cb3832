/*
 * Connects this control to the Function1_ModelView that XAML sets as DataContext.
 * UpdateCurrentModel runs on a background task while the control is visible and is cancelled
 * through a token when it is hidden.
 */
using REPEI.ModelView.Settings.Function;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.View.Settings.Function
{
    /// <summary>
    /// Interaction logic for Function1_View.xaml
    /// </summary>
    public partial class Function1_View : UserControl
    {
        Function1_ModelView modelView;

        Task UpdateDataTask_;
        CancellationTokenSource UpdateDataTask_CancelSource;


        public Function1_View()
        {
            InitializeComponent();
            // Relies on InitializeComponent having set the DataContext; a missing or different
            // type gives null here and an exception on the next line.
            modelView = this.DataContext as Function1_ModelView;
            modelView.userControl = this;

            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // A fresh token source is created for each show, so every task gets a token
                    // that has not been cancelled yet.
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => { modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token); });
                    UpdateDataTask_.Start();
                }
                else
                {
                    if (UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }


        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears Handled so that LostFocus handlers on ancestors along the bubbling route
            // still run.
            e.Handled = false;
        }
    }
}
