/*
 * Code-behind for a battery statistics view, with export and reset of hour and percent statistics
 * per battery range. The constructor runs the model view's Preload, then ties a background update
 * task to visibility as the other monitoring views do. SaveCsv_Click writes the list's items as a
 * table with one row per range and two columns per battery. The reset buttons first ask for
 * confirmation, then send the reset to the device and clear the local model only if the device
 * call returns true.
 */
namespace REPEI.View
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using IRIS.Controls;
    using Model;
    using ModelView.Monitor;

    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    public partial class MonStatistic_View
    {
        /************************************************************************/
        /* PRIVATE FIELDS                                                       */
        /************************************************************************/

        private MonStatistic_ModelView modelView;

        private Task UpdateDataTask_ = null;
        private CancellationTokenSource UpdateDataTask_CancelSource = null;

        /************************************************************************/
        /* CONSTRUCTORS                                                         */
        /************************************************************************/
        public MonStatistic_View()
        {
            this.InitializeComponent();
            // Registered with handledEventsToo set to true, so it runs even after the inner list
            // has handled the wheel. It resets Handled so the scroll keeps bubbling to the
            // enclosing container.
            this.LBListStatistics.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            this.modelView = (MonStatistic_ModelView)this.DataContext;
            this.modelView.userControl = this;
            // Preload runs once at construction, before any visibility-driven update task starts.
            this.modelView.Preload();
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // A new token source per show; hiding cancels only the current one.
                    this.UpdateDataTask_CancelSource = new CancellationTokenSource();
                    this.UpdateDataTask_ = new Task(() =>
                    {
                        this.modelView.UpdateCurrentModel(this.UpdateDataTask_CancelSource.Token);
                    });
                    this.UpdateDataTask_.Start();
                }
                else
                {
                    if (this.UpdateDataTask_ != null)
                    {
                        this.UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }


        /************************************************************************/
        /* PRIVATE METHODS                                                      */
        /************************************************************************/

        private void SaveCsv_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = @"All files (*.*)|*.*|Image (*.csv)|*.csv",
                FilterIndex = 2,
                RestoreDirectory = true
            };

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StringBuilder builderDownloadStatistics = new StringBuilder();

                // ItemsSource must implement ICollection<AkbStatistic_Model>, otherwise the cast
                // throws.
                var list_lv = ((ICollection<AkbStatistic_Model>)this.LBListStatistics.ItemsSource).ToList();
                // header
                builderDownloadStatistics.Append("Диапазон;");
                for (int i = 0; i < list_lv.Count; i++)
                {
                    // Two header columns per battery: with 2 batteries the header reads
                    // "Диапазон;Акм №1, ч;Акм №1, %;Акм №2, ч;Акм №2, %;".
                    builderDownloadStatistics.Append("Акм №" + (i + 1).ToString() + ", ч;");
                    builderDownloadStatistics.Append("Акм №" + (i + 1).ToString() + ", %;");
                }

                builderDownloadStatistics.AppendLine();

                // data
                for (int indexRange = 0; indexRange < list_lv[0].Statistics.Count(); indexRange++)
                {
                    // Range labels and the row count come from the first battery. Every other
                    // battery must have at least as many Statistics entries, and an empty list
                    // throws at list_lv[0].
                    builderDownloadStatistics.Append(list_lv[0].Statistics[indexRange].RangeString + ";");
                    for (int indexAkk = 0; indexAkk < list_lv.Count; indexAkk++)
                    {
                        builderDownloadStatistics.Append(list_lv[indexAkk].Statistics[indexRange].HourCount.ToString() + ";");
                        builderDownloadStatistics.Append(list_lv[indexAkk].Statistics[indexRange].PercentCount.ToString() + ";");
                    }

                    builderDownloadStatistics.AppendLine();
                }

                // Only the file write is guarded; a failure shows the couldn't-save warning.
                try
                {
                    using (StreamWriter wr = new StreamWriter(sfd.FileName, false, Encoding.UTF8))
                    {
                        wr.Write(builderDownloadStatistics.ToString());
                    }
                }
                catch (Exception)
                {
                    MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFile"], (string)Application.Current.Resources["m_strWarning"]);
                }
            }
        }

        /// <summary>
        /// Returns true only when the user confirms in the OK/Cancel dialog.
        /// </summary>
        private bool isResetStatisticOk()
        {
            var pres = Application.Current.Resources;
            if (MessageWindow.ShowDialogMessageOkCancel(
                    (string)pres["m_strMessageToReset"],
                    (string)pres["m_strWarning"],
                    (string)pres["m_strExtend"],
                    (string)pres["m_strCancel"]))
            {
                return true;
            }
            return false;
        }

        private void ResetAllStatistic_Click(object sender, RoutedEventArgs e)
        {
            if (isResetStatisticOk())
            {
                // The local statistics are cleared only when the device reports success, but
                // IsNeedUpdate is set either way.
                if (Global.modbusClient.GetMemMap().ResetStatisctic())
                {
                    this.modelView.ResetAllStatistic();
                }

                modelView.IsNeedUpdate = true;
            }
        }

        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            // Lets the wheel event carry on up the route instead of being consumed by the list.
            e.Handled = false;
        }

        private void ResetAkbStatistic_Click(object sender, RoutedEventArgs e)
        {
            if (isResetStatisticOk())
            {
                // NumAkb on the button's row model is 1-based and the device index is 0-based:
                // battery 1 is sent as 0, and the same index is passed to RestStatistic.
                ushort numAkb = (ushort)(((sender as Button).DataContext as AkbStatistic_Model).NumAkb - 1);

                if (Global.modbusClient.GetMemMap().ResetStatiscticAkk(numAkb))
                {
                    this.modelView.RestStatistic(numAkb);
                }

                modelView.IsNeedUpdate = true;
            }
        }


    }
}
