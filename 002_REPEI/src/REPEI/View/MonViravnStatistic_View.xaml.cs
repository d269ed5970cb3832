/*
 * Shows a list of AkbViravnStatistic_Model items, each with per-month counters. While the control
 * is visible, a background task runs UpdateCurrentModel with a cancellation token, and hiding the
 * control cancels that token. The list can be exported as a semicolon-separated file. Reset
 * buttons ask for confirmation, send the reset to the device through the Modbus memory map, clear
 * local data only if the device accepts, and then request a refresh.
 */
using IRIS.Controls;

using REPEI.ModelView.Monitor;
using REPEI.Model;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace REPEI.View
{
    public partial class MonViravnStatistic_View : UserControl
    {
        /// <summary>
        /// Taken from the DataContext the XAML sets, so it is only available after
        /// InitializeComponent.
        /// </summary>
        MonViravnStatistic_ModelView modelView;

        #region -> Обновление данных
        private Task UpdateDataTask_ = null;
        private System.Threading.CancellationTokenSource UpdateDataTask_CancelSource;

        #endregion


        public MonViravnStatistic_View()
        {
            InitializeComponent();
            // handledEventsToo is true so this handler still runs after the list box has consumed
            // the wheel event; resetting Handled lets the scroll continue to outer containers.
            LBListStatistics.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);

            modelView = (MonViravnStatistic_ModelView)DataContext;
            modelView.userControl = this;
            // userControl is assigned before Preload so the model view can reach this control from
            // then on.
            modelView.Preload();

            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // Each show creates a fresh token source and task; stopping relies on
                    // UpdateCurrentModel observing the token.
                    this.UpdateDataTask_CancelSource = new System.Threading.CancellationTokenSource();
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
                        this.UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }

        /// <summary>
        /// Writes a header of "АКК №" plus the first item's month names, then one row per item: a
        /// 1-based number followed by each month's ValueCounter, every field ending in ";". Two
        /// items and three months give four lines of four fields.
        /// </summary>
        private void SaveCsv_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "All files (*.*)|*.*|Image (*.csv)|*.csv";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                StringBuilder strBuilder = new StringBuilder();
                List<AkbViravnStatistic_Model> statData = LBListStatistics.ItemsSource.Cast<AkbViravnStatistic_Model>().ToList();

                strBuilder.Append("АКК №" + ";");
                for (int j = 0; j < statData[0].Statistics.Count; j++)
                    strBuilder.Append(statData[0].Statistics[j].MonthString + ";");

                strBuilder.AppendLine();

                for (int i = 0; i < statData.Count(); i++)
                {
                    strBuilder.Append((i + 1).ToString() + ";");
                    for (int j = 0; j < statData[i].Statistics.Count; j++)
                        strBuilder.Append(statData[i].Statistics[j].ValueCounter.ToString() + ";");

                    strBuilder.AppendLine();
                }

                // Запись в файл.
                try
                {
                    // Overwrites any existing file and writes UTF-8; a write failure only shows a
                    // warning.
                    using (StreamWriter sw = new StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
                    {
                        sw.Write(strBuilder.ToString());
                    }
                }
                catch (Exception)
                {
                    MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFile"], (string)Application.Current.Resources["m_strWarning"]);
                }
            }
        }

        /// <summary>
        /// True when the user chooses the confirm button labelled by m_strExtend rather than
        /// m_strCancel.
        /// </summary>
        private bool isResetStatisticOk() 
        {
            ResourceDictionary rd = Application.Current.Resources;

            return     MessageWindow.ShowDialogMessageOkCancel(
                    (string)rd["m_strMessageToReset"]
                    , (string)rd["m_strWarning"]
                    , (string)rd["m_strExtend"]
                    , (string)rd["m_strCancel"]);      }

        private void ResetAllStatistic_Click(object sender, RoutedEventArgs e)
        {
            if (isResetStatisticOk()) {
                // Local figures are cleared only when the device reports success; IsNeedUpdate is
                // set either way so the view reloads from the device.
                if (Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).ResetStatiscticVirav())
                {
                    modelView.ResetAllStatistic();
                }

                modelView.IsNeedUpdate = true;
            }
        }

        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        private void ResetAkbStatistic_Click(object sender, RoutedEventArgs e)
        {
            if (isResetStatisticOk()) {
                // NumAkb is 1-based; decrementing gives the 0-based index used by both device and
                // model, e.g. NumAkb 3 → index 2.
                ushort indexAkb = (ushort)((sender as Button).DataContext as AkbViravnStatistic_Model).NumAkb;
                indexAkb--;
                if (Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).ResetStatiscticViravnAkk(indexAkb)) {
                    modelView.RestStatistic(indexAkb);
                }
                modelView.IsNeedUpdate = true;
            }
        }
    }
}
