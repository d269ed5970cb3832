/*
 * Code-behind for a battery monitoring panel. It also exports that battery's signalization
 * journal. While the control is visible, a thread-pool task runs the model view's
 * UpdateCurrentModel with a fresh cancellation token, and hiding the control cancels that token.
 * Buttons save the chart or statistics list as a PNG, toggle the grid column widths, call the
 * alarm reset, and export the journal to CSV. The export runs on a BackgroundWorker that reads
 * records over Modbus in batches of three and drives a progress bar. The click handler, DoWork and
 * completeWork share the FileName and TaskSaveJournal fields.
 */
namespace REPEI.View
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using IRIS.Controls;
    using Modbus.MemoryMap.MemoryMapDevice;
    using ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal;
    using ModelView.Lists;
    using ModelView.Monitor;
    using REPEI.Utilites;

    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    public partial class MonAkbInfo_View
    {
        /************************************************************************/
        /* PRIVATE FIELDS                                                       */
        /************************************************************************/

        private MonAkbInfo_ModelView modelView;

        /// <summary>
        /// Task that runs UpdateCurrentModel while the view is visible; a new one replaces it each
        /// time the view is shown.
        /// </summary>
        private Task UpdateDataTask_ = null;
        /// <summary>
        /// Its token is handed to UpdateCurrentModel; a new source is created on every show, so
        /// cancelling on hide reaches only the latest task.
        /// </summary>
        private CancellationTokenSource UpdateDataTask_CancelSource = null;

        /// <summary>
        /// Worker for the journal export, created anew per export; DoWork polls its
        /// CancellationPending and reports progress through it.
        /// </summary>
        private BackgroundWorker TaskSaveJournal;

        /// <summary>
        /// Path chosen in the save dialog; DoWork reads it on the worker thread and completeWork
        /// uses it to open the containing folder.
        /// </summary>
        private string FileName;

        /************************************************************************/
        /* CONSTRUCTORS                                                         */
        /************************************************************************/
        public MonAkbInfo_View()
        {
            this.InitializeComponent();
            // DataContext is set by the XAML during InitializeComponent, so this cast must come
            // after it; it throws if the context is not a MonAkbInfo_ModelView.
            this.modelView = (MonAkbInfo_ModelView)this.DataContext;
            // Gives the model view a back-reference to this control.
            this.modelView.userControl = this;
            IsVisibleChanged += (s, e) =>
            {
                // NewValue carries the new IsVisible value as a boxed bool.
                if ((bool)e.NewValue)
                {
                    this.UpdateDataTask_CancelSource = new CancellationTokenSource();
                    // A Task created with new and Start runs on the default scheduler, so
                    // UpdateCurrentModel runs off the UI thread; the task is neither awaited nor
                    // stored beyond the next show.
                    this.UpdateDataTask_ = new Task(() =>
                        {
                            this.modelView.UpdateCurrentModel(this.UpdateDataTask_CancelSource.Token);
                        });
                    this.UpdateDataTask_.Start();
                }
                else
                {
                    // The null check covers the view being hidden before it was ever shown; the
                    // source is assigned together with the task, so it is non-null here.
                    if (this.UpdateDataTask_ != null)
                    {
                        this.UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }

        /// <summary>
        /// Return Number Of Battery
        /// </summary>
        /// <returns></returns>
        public int GetNumAkk()
        {
            // Also called from DoWork on the worker thread to keep only signals of this battery.
            return this.modelView.Akk.NumAkb;
        }

        /************************************************************************/
        /* PRIVATE METHODS                                                      */
        /************************************************************************/
        private void button_close_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            // Hides itself first, then asks the nearest MonInfo_View ancestor in the visual tree
            // to go back to its current page; with no such ancestor only the hiding happens.
            this.Visibility = Visibility.Hidden;
            var control = this.FindVisualParent<global::REPEI.View.Monitor.MonInfo_View>();
            if (control != null)
            {
                control.GoToCurrent();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Calls SjemAlarm on the device memory map, then clears the new-state flags of the
            // signal list.
            Global.modbusClient.GetMemMap().SjemAlarm();

            SignalsList_ModelView.ResetAllSostNew();
        }

        private void SaveInfo_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = @"All files (*.*)|*.*|Image (*.png)|*.png",
                FilterIndex = 2,
                RestoreDirectory = true
            };

            // FilterIndex is 1-based, so 2 preselects the PNG filter.
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // FileMode.Create overwrites an existing file of that name.
                FileStream fs = new FileStream(sfd.FileName, FileMode.Create);
                // IsChart chooses what is captured: the diagram's graph when true, otherwise the
                // statistics list view.
                RenderTargetBitmap bitmap = this.modelView.IsChart ? this.MonDiagram.grafik.GetImage() : this.MaiStat.listView.GetImage();
                BitmapEncoder encoder = new PngBitmapEncoder
                {
                    Frames = { BitmapFrame.Create(bitmap) }
                };
                encoder.Save(fs);
                fs.Close();
            }
        }

        private void ResizeGrafik_Click(object sender, RoutedEventArgs e)
        {
            // Toggle: when the first column is collapsed (width 0), widths become 3*, 0px and 4*,
            // giving the first column 3/7 of the star space. Otherwise it collapses to 0 and the
            // third column takes all of it. The middle column stays at 0 px either way.
            if (GridContent.ColumnDefinitions[0].Width.Value == 0)
            {
                GridContent.ColumnDefinitions[0].Width = new GridLength(3, GridUnitType.Star);
                GridContent.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                GridContent.ColumnDefinitions[2].Width = new GridLength(4, GridUnitType.Star);
            }
            else
            {
                GridContent.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                GridContent.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                GridContent.ColumnDefinitions[2].Width = new GridLength(4, GridUnitType.Star);
            }
        }

        private void DownloadJournalSignalization_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = @"All files (*.*)|*.*|Image (*.csv)|*.csv",
                FilterIndex = 2,
                RestoreDirectory = true
            };

            // показать диалоговое окно
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The progress overlay is shown before the worker starts and hidden again in
                // completeWork.
                gr_progress.Visibility = Visibility.Visible;
                this.FileName = sfd.FileName;

                // Handlers are attached before RunWorkerAsync. Because the worker is started from
                // the UI thread, ProgressChanged and RunWorkerCompleted are raised back on the UI
                // thread.
                this.TaskSaveJournal = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
                this.TaskSaveJournal.DoWork += this.DoWork;
                this.TaskSaveJournal.ProgressChanged += this.worker_ProgressChanged;
                this.TaskSaveJournal.RunWorkerCompleted += this.completeWork;
                this.TaskSaveJournal.RunWorkerAsync();
            }
        }

        public void ViewInfoJournal(RecordJournalSignalization record)
        {
            // Set true here; Ok_Click and COllapsedInfoJournal set it back to false.
            this.modelView.IsViewInfJournalEvent = true;

            this.tb_DateTime.Text = record.TimeStamp.ToString();

            string sostSignList = "";
            // Each signal id is looked up in JournalSignalization; ids with no entry (null) are
            // skipped, and each found one adds one bullet line.
            for (int i = 0; i < record.ListSignalIds.Count(); i++)
            {
                EventJournalSignalization signal = JournalSignalization.Instance.GetSignList(record.ListSignalIds[i].SignalId);
                if (signal != null)
                {
                    sostSignList += " • " + signal.GetNameForViewSignalization + "\n";
                }
            }
            this.tb_sostSignList.Text = sostSignList;

            string aosList = "";
            // Each value is formatted with up to three decimals plus a literal space before the
            // unit; NaN prints "-". For example, Uab 53.2 gives "53.2 " followed by the localised
            // volt string.
            aosList += " • " + (string)Application.Current.Resources["m_strUab1"] + " = " + (!float.IsNaN(record.Uab) ? record.Uab.ToString("0.### ") : "-") + (string)Application.Current.Resources["m_strVolt"] + "\n";
            aosList += " • " + (string)Application.Current.Resources["m_strIab1"] + " = " + (!float.IsNaN(record.Iab) ? record.Iab.ToString("0.### ") : "-") + (string)Application.Current.Resources["m_strAmpere"] + "\n";
            // The stored value is divided by 100 and the percent format multiplies by 100 again,
            // so kpUab 12.5 becomes 0.125 and prints "12.5 %".
            aosList += " • " + (string)Application.Current.Resources["m_strKpUab"] + " = " + (!float.IsNaN(record.kpUab) ? (record.kpUab / 100f).ToString("0.### %") : "-%") + "\n";
            aosList += " • " + (string)Application.Current.Resources["m_strKpIab"] + " = " + (!float.IsNaN(record.kpIab) ? (record.kpIab / 100f).ToString("0.### %") : "-%") + "\n";
            aosList += " • " + (string)Application.Current.Resources["m_strUpod"] + " = " + (!float.IsNaN(record.Upod) ? record.Upod.ToString("0.### ") : "-") + (string)Application.Current.Resources["m_strVolt"] + "\n";
            aosList += " • " + (string)Application.Current.Resources["m_strTCabinet"] + " = " + (!float.IsNaN(record.TShkaf) ? record.TShkaf.ToString("0.### ") : "-") + (string)Application.Current.Resources["m_strCelsii"] + "\n";
            aosList += " • " + (string)Application.Current.Resources["m_strTPomesh"] + " = " + (!float.IsNaN(record.TPomesh) ? record.TPomesh.ToString("0.### ") : "-") + (string)Application.Current.Resources["m_strCelsii"] + "\n";

            // One line per battery in UaAkk; TaAkk is read at the same index, so it needs at least
            // as many entries as UaAkk.
            for (int i = 0; i < record.UaAkk.Length; i++)
            {
                aosList += " • " + (string)Application.Current.Resources["m_strUa"] + (i + 1).ToString() + " = " + (!float.IsNaN(record.UaAkk[i]) ? record.UaAkk[i].ToString("0.### ") : "-") + (string)Application.Current.Resources["m_strVolt"]
                    + "       Ta" + (i + 1).ToString() + " = " + (!float.IsNaN(record.TaAkk[i]) ? record.TaAkk[i].ToString("0.### ") : "-") + (string)Application.Current.Resources["m_strCelsii"] + "\n";
            }

            this.tb_aosList.Text = aosList;
        }

        public void COllapsedInfoJournal()
        {
            this.modelView.IsViewInfJournalEvent = false;
        }

        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            // A null result makes completeWork only hide the progress overlay; it stays null on
            // the early return and on cancellation.
            arg.Result = null;
            // Runs on the worker thread; a null journal description ends the export without
            // writing a file.
            JournalInformation journalInformation = Global.modbusClient.GetMemMap().GetJournalInformation((byte)TypeJournal.TJ_Signalization);

            if (journalInformation == null)
            {
                return;
            }

            int countRecord = (int)journalInformation.RecordCount;

            // Records are requested three at a time, and the batch count is rounded up: 10 records
            // give 3 full batches plus 1, so 4.
            int размерПакета = 3;
            int число_пакетов_необходимо = countRecord / размерПакета + (countRecord % размерПакета > 0 ? 1 : 0);

            StringBuilder stringB = new StringBuilder();
            stringB.Append("№;");
            stringB.Append("Метка времени;");
            stringB.Append("Название события;");
            stringB.AppendLine();
            // Number of records counted before the current batch; used for progress and for the
            // running row number.
            int allcount = 0;

            for (int i = 0; i < число_пакетов_необходимо; i++)
            {
                if (this.TaskSaveJournal.CancellationPending)
                {
                    return;
                }
                // Progress is reported before each batch: with 10 records it goes 0, 30, 60, 90.
                // With zero records the loop never runs, so there is no division by zero.
                this.TaskSaveJournal.ReportProgress((allcount * 100) / countRecord);

                // The last batch is shortened: in batch 4 of 10 records allcount is 9, so min(3,
                // 1) = 1 record.
                int rem_count = Math.Min(размерПакета, countRecord - allcount);
                // Requests rem_count records starting at record index i*3.
                byte[] byts = Global.modbusClient.GetMemMap().GetRecordsJournalSignalization(i * размерПакета, rem_count);

                // An empty or null reply stops reading; the rows built so far are still written
                // and the result is true.
                if (byts == null || byts.Length == 0)
                {
                    // ошибка
                    break;
                }
                // A parse failure skips the rest of the current batch, but allcount still advances
                // and the loop continues.
                try
                {
                    // Each record is parsed from the batch bytes at offset j times the journal's
                    // RecordSize.
                    for (int j = 0; j < rem_count; j++)
                    {
                        // Порядковый номер
                        stringB.Append((allcount + j + 1).ToString() + ";");

                        // Метка времени
                        RecordJournalSignalization record = new RecordJournalSignalization(
                            byts,
                            (int)journalInformation.RecordSize * j);
                        stringB.Append(record.TimeStamp.ToString() + ";");

                        // Event names go inside quotes so their embedded newlines stay within one
                        // CSV cell.
                        stringB.Append("\"");
                        for (var m = 0; m < record.ListSignalIds.Count(); m++)
                        {
                            EventJournalSignalization eJS = JournalSignalization.Instance.GetSignList(record.ListSignalIds[m].SignalId);
                            // Only signals whose NumAkk matches this view's battery are listed;
                            // unknown ids are skipped.
                            if (eJS != null && eJS.NumAkk == this.GetNumAkk())
                            {// те сигналы которые относятьься к данной батареии
                                stringB.Append(eJS.GetNameForViewSignalization + "\n");
                            }
                        }

                        stringB.Append("\"");
                        stringB.Append(";");

                        // Параметры при сигнализации
                        stringB.Append("\"");
                        // Parameter text is quoted the same way as the event names.
                        stringB.Append(record.GetStingDataParams());
                        stringB.Append("\"");
                        stringB.AppendLine();
                    }
                }
                catch (Exception)
                {
                }

                // Advances by the full batch size even after a shortened last batch; the loop ends
                // there anyway.
                allcount += размерПакета;
            }

            try
            {
                // Writes the whole text as UTF-8, overwriting the file; any write error sets the
                // result to false.
                using (StreamWriter wr = new StreamWriter(this.FileName, false, Encoding.UTF8))
                {
                    wr.Write(stringB.ToString());
                }

                arg.Result = true;
            }
            catch (Exception)
            {
                arg.Result = false;
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so the progress bar can be set directly.
            this.pb_progress.Value = e.ProgressPercentage;
        }

        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            // The overlay is hidden in every outcome. A null result shows no message, false shows
            // a warning, and true shows the download message.
            this.gr_progress.Visibility = Visibility.Collapsed;

            if (e.Result == null)
            {
                return;
            }

            if (!(bool)e.Result)
            {
                MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFile"], (string)Application.Current.Resources["m_strWarning"]);
            }
            else
            {
                // When ShowDialogMessageDown returns false, the folder of the saved file is opened
                // through the shell.
                if (!MessageWindow.ShowDialogMessageDown((string)Application.Current.Resources["m_strDownloadJournalSignalization"], (string)Application.Current.Resources["m_strInformation"]))
                {
                    System.Diagnostics.Process.Start(Path.GetDirectoryName(this.FileName));
                }
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.modelView.IsViewInfJournalEvent = false;
            // Removes the first selected item until none remain, which clears the signal list's
            // selection.
            while (ListSignals.lv_SignalList.SelectedItems.Count > 0)
            {
                ListSignals.lv_SignalList.SelectedItems.Remove(this.ListSignals.lv_SignalList.SelectedItems[0]);
            }
        }
    }
}
