/*
 * Binds this control to the InfoAkbs_ModelView set as DataContext in XAML and calls its Preload
 * once during construction. While visible, UpdateCurrentModel runs on a background task whose
 * token is cancelled on hide. A row button copies that row's data to all entries through
 * CopyDataInAllAkb, and Enter in a text box moves focus onward.
 */
using REPEI.ModelView.Settings;
using REPEI.Utilites;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace REPEI.View.Settings
{
    /// <summary>
    /// Interaction logic for InfoAkbs_View.xaml
    /// </summary>
    public partial class InfoAkbs_View : UserControl
    {
        InfoAkbs_ModelView modelView;

        Task UpdateDataTask_;
        CancellationTokenSource UpdateDataTask_CancelSource;

        public InfoAkbs_View()
        {
            InitializeComponent();
            modelView = this.DataContext as InfoAkbs_ModelView;
            modelView.userControl = this;
            // Runs before the visibility handler is attached, so Preload finishes before any
            // UpdateCurrentModel call.
            modelView.Preload();
            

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
                    // Only signals the token; UpdateCurrentModel must check it to stop, and the
                    // null check covers a hide before any show.
                    if (UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }

        private void btCopyAll_Click(object sender, RoutedEventArgs e)
        {
            Control button = e.OriginalSource as Control;
            // The clicked Control's DataContext must be an InfoAkbs_Model, as for a button inside
            // a templated item; its NumAkb picks the source entry.
            int numAkb =( button.DataContext as REPEI.Model.InfoAkbs_Model).NumAkb;
            modelView.CopyDataInAllAkb(numAkb);
        }

        private void TB_EnterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Control tb = e.OriginalSource as Control;
                // Moves focus to the next element in tab order, so Enter acts like Tab and the
                // text box raises LostFocus.
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }


    }
}
