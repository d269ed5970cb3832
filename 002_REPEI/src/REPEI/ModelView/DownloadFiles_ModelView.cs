/*
 * Exports the connected device's data to a chosen folder on a BackgroundWorker thread.
 * StartProcess records the folder prefix and starts the worker. worker_DoWork then calls the
 * export methods in a fixed order: signalization journal, system journal, the two battery
 * statistics tables, the configuration file and the current signal values. Each export reads the
 * device through Global.modbusClient's memory map, builds a semicolon-separated text (or raw bytes
 * for the configuration) and writes one file. Each export reports progress into its own slice of a
 * shared progress range. The completed handler shows the outcome and restores the Start and Cancel
 * buttons through bound properties.
 */
using IRIS.Controls;
using Modbus;
using Modbus.ModbusClient;
using Modbus.Utility;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal;
using REPEI.Dictionary;
using REPEI.Helpers;
using REPEI.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace REPEI.ModelView
{
    internal class DownloadFiles_ModelView : REPEI.Model.Notifier
    {
        /// <summary>
        /// Single worker created in the constructor and reused for every run; its IsBusy state
        /// drives StartEnabled and CancelEnabled.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Bound progress value, written only from worker_ProgressChanged.
        /// </summary>
        private int _progressPercentage = 0;
        //Выходной текст для вывода сообщения. 
        private string _output;
        /// <summary>
        /// Start is enabled and Cancel disabled until a run begins; StartProcess and the completed
        /// handler keep them opposite to each other.
        /// </summary>
        private bool _startEnabled = true;
        private bool _cancelEnabled = false;
        /// <summary>
        /// This and the following properties raise PropertyChanged only when the value actually
        /// changes, so repeated progress reports with the same percent cause no UI update.
        /// </summary>
        public int ProgressPercentage
        {
            get { return _progressPercentage; }
            set
            {
                if (_progressPercentage != value)
                {
                    _progressPercentage = value;
                    NotifyPropertyChanged("ProgressPercentage");
                }
            }
        }

        public string Output
        {
            get { return _output; }
            set
            {
                if (_output != value)
                {
                    _output = value;
                    NotifyPropertyChanged("Output");
                }
            }
        }
        /// <summary>
        /// Получает или устанавливает значение, указывающее будет ли разблокирована кнопка Запуска.
        /// </summary>
        public bool StartEnabled
        {
            get { return _startEnabled; }
            set
            {
                if (_startEnabled != value)
                {
                    _startEnabled = value;
                    NotifyPropertyChanged("StartEnabled");
                }
            }
        }
        /// <summary>
        /// Получает или устанавливает  значение, указывающее будет ли разблокирована кнопка Отмены.
        /// </summary>
        public bool CancelEnabled
        {
            get { return _cancelEnabled; }
            set
            {
                if (_cancelEnabled != value)
                {
                    _cancelEnabled = value;
                    NotifyPropertyChanged("CancelEnabled");
                }
            }
        }

        /// <summary>
        /// Folder prefix given to StartProcess; each output name is appended directly to it, so it
        /// must already end with a directory separator for the files to land inside that folder.
        /// </summary>
        private string CurrentPath = "";
        /// <summary>
        /// Path of the file being written. After a successful run it holds the last file written
        /// (the current values), and the completed handler opens that file's folder.
        /// </summary>
        private string FileName = "";
        /// <summary>
        /// Path of the configuration file on the device, passed to OpenFileInf in
        /// DownloadFileConfiguration.
        /// </summary>
        private string NameFileConfig = "/PRJ/project.bin";
        /// <summary>
        /// Wires the worker once. Progress and completion are raised on the synchronization context
        /// of the thread that calls RunWorkerAsync. When that is the UI thread, the handlers may
        /// set bound properties and show dialogs directly.
        /// </summary>
        public DownloadFiles_ModelView()
        {
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += worker_DoWork;
            //ProgressChanged, RunWorkerCompleted соответственно вызывается для того, чтобы 
            //обновить процент выполнения, и обработать окончания выполнения асинхронной операции.
            _worker.ProgressChanged += worker_ProgressChanged;
            _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        /// <summary>
        /// Запускается асинхронных операций и обновляется соответствующим образом свойства.
        /// </summary>
        public void StartProcess(string path)
        {
            // FileName is set here, but worker_DoWork overwrites it before the first export;
            // CurrentPath is what the exports build on.
            FileName = path;
            CurrentPath = path;
            Output = "";
            // A second call while a run is in progress starts nothing, but it still clears Output
            // and replaces the stored paths.
            if (!_worker.IsBusy)
                _worker.RunWorkerAsync();
            // Right after RunWorkerAsync IsBusy is true, so Start is disabled and Cancel enabled
            // for the duration of the run.
            StartEnabled = !_worker.IsBusy;
            CancelEnabled = _worker.IsBusy;
        }

        /// <summary>
        /// Остановка текущей асинх. операций
        /// </summary>
        public void CancelProcess()
        {
            // Only sets CancellationPending. The journal read loops check it before each block and
            // DoWork checks it between exports, so the run stops at the next such check rather
            // than immediately.
            _worker.CancelAsync();
        }

        #region BackgroundWorker events
        /// <summary>
        /// Runs on the worker thread. Every file name is CurrentPath plus a fixed name, and
        /// existing files are overwritten.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            bool res = true;
            FileName = CurrentPath + "Журнал_сигнализации.csv";
            // Progress slices: offsets 0, 30, 60, 62 and 64 with widths 30, 30, 2, 2 and 38.
            // Inside a slice an export reports done% × width / 100 + offset; for example, the
            // system journal half read gives 50 × 30 / 100 + 30 = 45.
            int currentOffsetPercent = 0;
            int currentRangePercent = 30;
            res &= DownloadJournalSignalization(ref worker, FileName, currentOffsetPercent, currentRangePercent);
            if (worker.CancellationPending) { e.Cancel = true; return; }
            FileName = CurrentPath + "Системный_журнал.csv";
            // The offset advances by the width of the slice just used, so each export starts where
            // the previous one's range ends.
            currentOffsetPercent += currentRangePercent;
            currentRangePercent = 30;
            // Results are combined with &=, not &&, so a failed export does not skip the later
            // ones; the whole run is reported as failed if any one returns false. A Cancel stops
            // the run after the export under way.
            res &= DownloadJournalSystem(ref worker, FileName, currentOffsetPercent, currentRangePercent);
            if (worker.CancellationPending) { e.Cancel = true; return; }
            FileName = CurrentPath + "Статистика_эксплуатации_аккумуляторов.csv";
            currentOffsetPercent += currentRangePercent;
            currentRangePercent = 2;
            res &= DownloadStatistic(ref worker, FileName, currentOffsetPercent, currentRangePercent);
            if (worker.CancellationPending) { e.Cancel = true; return; }
            FileName = CurrentPath + "Статистика_балансировки_аккумуляторов.csv";
            currentOffsetPercent += currentRangePercent;
            currentRangePercent = 2;
            res &= DownloadStatisticViravn(ref worker, FileName, currentOffsetPercent, currentRangePercent);
            if (worker.CancellationPending) { e.Cancel = true; return; }
            FileName = CurrentPath + "Файл_Конфигурации.bin";
            currentOffsetPercent += currentRangePercent;
            currentRangePercent = 38;
            res &= DownloadFileConfiguration(ref worker, FileName, currentOffsetPercent, currentRangePercent);
            if (worker.CancellationPending) { e.Cancel = true; return; }
            // This export reuses the configuration file's offset and width, as
            // currentOffsetPercent is not advanced before it.
            FileName = CurrentPath + "Текущие_значения_сигналов.csv";
            //По факту нечего не скачивается, просто записываются текущие значения.
            res &= DownloadCurrentParams(ref worker, FileName, currentOffsetPercent, currentRangePercent);

            // A run that ends by exception or by Cancel sets no Result; the completed handler
            // reports it as a failed download and re-enables Start.
            e.Result = res;
        }

        /// <summary>
        /// Обработчик, который запускается по окончании асинхронной операции.
        /// Уведадляет окончание скачивания, отвечает за разблокероваку 
        /// кнопок в интерфейсе, обновляет индикатор выполнения в зависисмости
        /// от резульатов асинхронной операции.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // With no error, no cancel and a null Result the handler returns at once, leaving the
            // buttons as they were.
            if (e == null || (e.Error == null && !e.Cancelled && e.Result == null))
                return;
            // A DoWork that threw or was cancelled leaves e.Error or e.Cancelled set (reading
            // e.Result would throw): it counts as a failed download.
            if (e.Error != null || e.Cancelled || !(bool)e.Result)
            {
                // Any error, cancel or false result shows the same warning from the application
                // resources.
                MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFilesJournal"],
                    (string)Application.Current.Resources["m_strWarning"]);
            }
            else
            {
                // On success the outcome dialog is shown. When ShowDialogMessageDown returns
                // false, Explorer opens the directory of FileName.
                if (!MessageWindow.ShowDialogMessageDown((string)Application.Current.Resources["m_strDownloadAllJournal"],
                (string)Application.Current.Resources["m_strInformation"]))
                { System.Diagnostics.Process.Start(Path.GetDirectoryName(FileName)); }
            }
            // The worker is no longer busy here, so Start is re-enabled and Cancel disabled.
            StartEnabled = !_worker.IsBusy;
            CancelEnabled = _worker.IsBusy;
        }

        /// <summary>
        /// Асинхронно обновляет свойство ProgressPercentage, которое содержит процент выполнения.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // All ReportProgress calls in this class pass only a percent, so UserState is null and
            // Output is set to null on each report.
            ProgressPercentage = e.ProgressPercentage;
            Output = (string)e.UserState;
        }        
        #endregion

        #region Downloads
        /// <summary>
        /// Writes the signalization journal as CSV. It returns false if the journal information
        /// cannot be read, a pending cancel is seen before a block, or the file cannot be written.
        /// An empty or missing block reply ends reading early, but whatever was gathered is still
        /// written and counted as success.
        /// </summary>
        private bool DownloadJournalSignalization(ref BackgroundWorker worker, string FileName,
            int offsetPercent = 0, int range = 100)
        {
            // JournalInformation supplies the record count and the byte size of one record, used
            // to split each reply into records.
            Modbus.MemoryMap.MemoryMapDevice.JournalInformation journalInf =
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetJournalInformation((byte)Modbus.MemoryMap.MemoryMapDevice.TypeJournal.TJ_Signalization);
            if (journalInf == null) return false;
            int recCount = (int)journalInf.RecordCount;
            // Records are requested three at a time.
            int countRec = 3;
            // Ceiling division: 10 records give 10 / 3 = 3 plus 1 for the remainder, so 4 blocks;
            // the last block reads min(3, 10 − 9) = 1 record. With zero records the loop never
            // runs and only the header row is written.
            int blockForRead = recCount / countRec + ((recCount % countRec) > 0 ? 1 : 0);
            StringBuilder sb = new StringBuilder();
            // The header has 12 fixed columns followed by a voltage and temperature pair for
            // batteries 1 to 20.
            sb.Append("№" + ";");
            sb.Append("Дата" + ";");
            sb.Append("Время" + ";");
            sb.Append("Тип события" + ";");
            sb.Append("Название события" + ";");
            sb.Append((string)Application.Current.Resources["m_strUab1"] + ", " + (string)Application.Current.Resources["m_strVolt"] + ";");
            sb.Append((string)Application.Current.Resources["m_strIab1"] + ", " + (string)Application.Current.Resources["m_strAmpere"] + ";");
            sb.Append((string)Application.Current.Resources["m_strKpUab"] + ", %;");
            sb.Append((string)Application.Current.Resources["m_strKpIab"] + ", %;");
            sb.Append((string)Application.Current.Resources["m_strUpod"] + ", " + (string)Application.Current.Resources["m_strVolt"] + ";");
            sb.Append((string)Application.Current.Resources["m_strTCabinet"] + ", " + (string)Application.Current.Resources["m_strCelsii"] + ";");
            sb.Append((string)Application.Current.Resources["m_strTPomesh"] + ", " + (string)Application.Current.Resources["m_strCelsii"] + ";");
            for (int i = 0; i < 20; i++)
            {
                sb.Append((string)Application.Current.Resources["m_strUa"] + (i + 1).ToString() + ", " + (string)Application.Current.Resources["m_strVolt"] + ";");
                sb.Append((string)Application.Current.Resources["m_strTa"] + (i + 1).ToString() + ", " + (string)Application.Current.Resources["m_strCelsii"] + ";");
            }
            sb.AppendLine();
            int uk = 0;
            // uk counts records already requested (i × countRec); it numbers the rows and drives
            // the progress value.
            for (int i = 0; i < blockForRead; i++)
            {
                if (worker.CancellationPending)
                    return false;
                // Computed before the block is read. With 10 records and uk = 6 the percent is 60;
                // in a width of 30 at offset 0 that reports 18.
                int percent = uk * 100 / recCount;
                worker.ReportProgress((percent * range / 100 + offsetPercent));
                // Requests at most the records that remain, so the last block never asks past
                // RecordCount.
                int currReadCount = Math.Min(countRec, recCount - uk);
                byte[] arrData = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN)
                    .GetRecordsJournalSignalization(i * countRec, currReadCount);
                if (arrData == null || arrData.Length == 0) break;

                // An exception while parsing a block drops the rest of that block. Text already
                // appended for it stays in the file, and reading goes on with the next block.
                try
                {
                    for (int j = 0; j < currReadCount; j++)
                    {
                        // Row number is 1-based and continuous across blocks (uk + j + 1).
                        sb.Append((uk + j + 1).ToString() + ";");
                        // Each record is parsed from the block at offset RecordSize × j.
                        var codeEvent = new Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization(arrData,
                            (int)journalInf.RecordSize * j);
                        sb.Append(codeEvent.TimeStamp.ToLongDateString() + ";");
                        sb.Append(codeEvent.TimeStamp.ToLongTimeString() + ";");
                        // The first signal shares the row with the measurements. If no signal is
                        // known, the group and name columns are left empty, so the measurements
                        // stay under their headers.
                        if(codeEvent.ListSignalIds.Count() > 0)
                        {
                            var sign = JournalSignalization.Instance.GetSignList(codeEvent.ListSignalIds[0].SignalId);
                            if (sign != null)
                            {
                                // Group column: NumGroupSub 1 selects the warning resource, 2 the
                                // alarm resource, and any other value the default resource.
                                string nameGroup = (string)Application.Current.Resources["m_strNeispravnostRepei"];
                                if (sign.NumGroupSub == 1) nameGroup = (string)Application.Current.Resources["m_strBos_avarsign_predupreditelnaya_signalizatsiya"];
                                else if(sign.NumGroupSub == 2) nameGroup = (string)Application.Current.Resources["m_strBos_avarsign_avariynaya_signalizatsiya"];
                                sb.Append(nameGroup + ";");
                                sb.Append(sign.GetNameForViewSignalization + ";");
                            }
                        }                       
                        // Supplies the two empty group and name cells when the first signal is
                        // absent or unknown, keeping the column count the same as in rows with a
                        // signal.
                        if (codeEvent.ListSignalIds.Count() == 0 || JournalSignalization.Instance.GetSignList(codeEvent.ListSignalIds[0].SignalId) == null)
                            sb.Append(";;");
                        // NaN measurements are written as "-". Numbers use float.ToString, so the
                        // decimal separator follows the current culture.
                        sb.Append((!float.IsNaN(codeEvent.Uab) ? codeEvent.Uab.ToString() : "-") + ";");
                        sb.Append((!float.IsNaN(codeEvent.Iab) ? codeEvent.Iab.ToString() : "-") + ";");
                        sb.Append((!float.IsNaN(codeEvent.kpUab) ? codeEvent.kpUab.ToString() : "-") + ";");
                        sb.Append((!float.IsNaN(codeEvent.kpIab) ? codeEvent.kpIab.ToString() : "-") + ";");
                        sb.Append((!float.IsNaN(codeEvent.Upod) ? codeEvent.Upod.ToString() : "-") + ";");
                        sb.Append((!float.IsNaN(codeEvent.TShkaf) ? codeEvent.TShkaf.ToString() : "-") + ";");
                        sb.Append((!float.IsNaN(codeEvent.TPomesh) ? codeEvent.TPomesh.ToString() : "-") + ";");
                        // The header assumes 20 batteries; the data columns follow the record's
                        // UaAkk length, pairing each voltage with the same index in TaAkk.
                        for (int cnt = 0; cnt < codeEvent.UaAkk.Length; cnt++)
                        {
                            sb.Append((!float.IsNaN(codeEvent.UaAkk[cnt]) ? codeEvent.UaAkk[cnt].ToString() : "-") + ";");
                            sb.Append((!float.IsNaN(codeEvent.TaAkk[cnt]) ? codeEvent.TaAkk[cnt].ToString() : "-") + ";");
                        }
                        sb.AppendLine();

                        // Each further signal of the same record gets its own row with the same
                        // number, date, time and measurements. Signal ids not found by GetSignList
                        // produce no row.
                        for (int k = 1; k < codeEvent.ListSignalIds.Count(); k++)
                        {
                            var sign = JournalSignalization.Instance.GetSignList(codeEvent.ListSignalIds[k].SignalId);
                            if (sign != null)
                            {
                                //Номер записи.
                                sb.Append((uk + j + 1).ToString() + ";");
                                sb.Append(codeEvent.TimeStamp.ToLongDateString() + ";");
                                sb.Append(codeEvent.TimeStamp.ToLongTimeString() + ";");
                                string nameGroup = (string)Application.Current.Resources["m_strNeispravnostRepei"];
                                if (sign.NumGroupSub == 1) nameGroup = (string)Application.Current.Resources["m_strBos_avarsign_predupreditelnaya_signalizatsiya"];
                                else if (sign.NumGroupSub == 2) nameGroup = (string)Application.Current.Resources["m_strBos_avarsign_avariynaya_signalizatsiya"];
                                sb.Append(nameGroup + ";");
                                sb.Append(sign.GetNameForViewSignalization + ";");
                                sb.Append((!float.IsNaN(codeEvent.Uab) ? codeEvent.Uab.ToString() : "-") + ";");
                                sb.Append((!float.IsNaN(codeEvent.Iab) ? codeEvent.Iab.ToString() : "-") + ";");
                                sb.Append((!float.IsNaN(codeEvent.kpUab) ? codeEvent.kpUab.ToString() : "-") + ";");
                                sb.Append((!float.IsNaN(codeEvent.kpIab) ? codeEvent.kpIab.ToString() : "-") + ";");
                                sb.Append((!float.IsNaN(codeEvent.Upod) ? codeEvent.Upod.ToString() : "-") + ";");
                                sb.Append((!float.IsNaN(codeEvent.TShkaf) ? codeEvent.TShkaf.ToString() : "-") + ";");
                                sb.Append((!float.IsNaN(codeEvent.TPomesh) ? codeEvent.TPomesh.ToString() : "-") + ";");
                                for (int cnt = 0; cnt < codeEvent.UaAkk.Length; cnt++)
                                {
                                    sb.Append((!float.IsNaN(codeEvent.UaAkk[cnt]) ? codeEvent.UaAkk[cnt].ToString() : "-") + ";");
                                    sb.Append((!float.IsNaN(codeEvent.TaAkk[cnt]) ? codeEvent.TaAkk[cnt].ToString() : "-") + ";");
                                }
                                sb.AppendLine();
                            }
                        }
                    }
                }
                catch (Exception) { }
                // uk advances by a full block even when the last block held fewer records; it is
                // only read again at the next loop start.
                uk += countRec;
            }
            try
            {
                // Encoding.UTF8 makes StreamWriter write a byte-order mark; append false replaces
                // any existing file.
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.UTF8))
                {
                    //запись данных
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the system journal with the same block-read scheme as the signalization journal,
        /// 20 records per request. Each row has the number, the time stamp and the event text.
        /// </summary>
        private bool DownloadJournalSystem(ref BackgroundWorker worker, string FileName,
            int offsetPercent = 0, int range = 100)
        {
            Modbus.MemoryMap.MemoryMapDevice.JournalInformation journalInf =
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetJournalInformation((byte)Modbus.MemoryMap.MemoryMapDevice.TypeJournal.TJ_SystemJournal);
            if (journalInf == null) return false;
            int recCount = (int)journalInf.RecordCount;
            int countRec = 20;
            int blockForRead = recCount / countRec + ((recCount % countRec) > 0 ? 1 : 0);
            StringBuilder sb = new StringBuilder();
            sb.Append("№" + ";");
            sb.Append("Метка времени" + ";");
            sb.Append("Название события" + ";");
            sb.AppendLine();
            int uk = 0;
            for (int i = 0; i < blockForRead; i++)
            {
                if (worker.CancellationPending)
                    return false;
                // Progress uses the same formula as the signalization journal; zero records means
                // no loop and no division.
                int percent = uk * 100 / recCount;
                worker.ReportProgress((percent * range / 100 + offsetPercent));
                int currReadCount = Math.Min(countRec, recCount - uk);
                byte[] arrData = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN)
                    .GetRecordsJournalSystem(i * countRec, currReadCount);
                if (arrData == null || arrData.Length == 0) break;

                try
                {
                    for (int j = 0; j < currReadCount; j++)
                    {
                        var codeEvent = new Modbus.MemoryMap.MemoryMapDevice.RecordJournalSystem(arrData, (int)journalInf.RecordSize * j);
                        sb.Append((uk + j + 1).ToString() + ";");
                        // TimeStamp is written with DateTime.ToString, so its format follows the
                        // current culture.
                        sb.Append(codeEvent.TimeStamp.ToString() + ";");
                        sb.Append(codeEvent.TextMessage + ";");
                        sb.AppendLine();
                    }
                }
                catch (Exception) { }
                uk += countRec;
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.UTF8))
                {
                    //запись данных
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the per-battery operating statistics. Two tables are written one after the other,
        /// a temperature table and then a voltage table. Each row is a range and has an hours and a
        /// percent column for every battery. No progress is reported inside this export.
        /// </summary>
        private bool DownloadStatistic(ref BackgroundWorker worker, string FileName,
            int offsetPercent = 0, int range = 100)
        {
            // The battery count comes from the BFSW_SETID_NA setting; null means it could not be
            // read and the export fails.
            object objAkbCount = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetUstObj((int)Modbus.MemoryMap.MemoryMapDevice.RepeyIdUst.BFSW_SETID_NA);
            if (objAkbCount == null) return false;
            // Unboxing cast: it succeeds only if the stored object is a boxed int.
            int akbCount = (int)objAkbCount;
            List<AkbStatistic_Model> Statistics = new List<AkbStatistic_Model>();
            for (int i = 0; i < akbCount; i++)
            {
                // One statistics read per battery; the model is numbered from 1.
                byte[] bytes = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetStatistic(i);
                Statistics.Add(new AkbStatistic_Model(i + 1, bytes));
            }
            StringBuilder sb = new StringBuilder();

            // Header of the temperature table: the range column, then for two batteries the four
            // columns hours 1, percent 1, hours 2, percent 2.
            sb.Append("Диапазон °C" + ";");
            for (int i = 0; i < Statistics.Count; i++)
            {
                sb.Append("Акм №" + (i + 1).ToString() + ", ч" + ";");
                sb.Append("Акм №" + (i + 1).ToString() + ", %" + ";");
            }
            sb.AppendLine();
            // Row count comes from the first battery. With a battery count of zero there are no
            // rows, only the header.
            for (int i = 0; Statistics.Count > 0 && i < Statistics[0].Statistics.Count(); i++)
            {
                sb.Append(Statistics[0].StatisticsT[i].RangeString + ";");
                for (int j = 0; j < Statistics.Count; j++)
                {
                    sb.Append(Statistics[j].StatisticsT[i].HourCount.ToString() + ";");
                    sb.Append(Statistics[j].StatisticsT[i].PercentCount.ToString() + ";");
                }
                sb.AppendLine();
            }
            // The voltage table follows directly after the temperature rows with the same header
            // layout.
            sb.Append("Диапазон В" + ";");
            for (int i = 0; i < Statistics.Count; i++)
            {
                sb.Append("Акм №" + (i + 1).ToString() + ", ч" + ";");
                sb.Append("Акм №" + (i + 1).ToString() + ", %" + ";");
            }
            sb.AppendLine();
            for (int i = 0; Statistics.Count > 0 && i < Statistics[0].Statistics.Count(); i++)
            {
                sb.Append(Statistics[0].StatisticsU[i].RangeString + ";");
                for (int j = 0; j < Statistics.Count; j++)
                {
                    sb.Append(Statistics[j].StatisticsU[i].HourCount.ToString() + ";");
                    sb.Append(Statistics[j].StatisticsU[i].PercentCount.ToString() + ";");
                }
                sb.AppendLine();
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.UTF8))
                {
                    //запись данных
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the balancing statistics: a header of month labels taken from the first battery,
        /// then one row per battery with its counter per month. A battery count of zero leaves only
        /// the first header cell.
        /// </summary>
        private bool DownloadStatisticViravn(ref BackgroundWorker worker, string FileName,
            int offsetPercent = 0, int range = 100)
        {
            object objAkbCount = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetUstObj((int)Modbus.MemoryMap.MemoryMapDevice.RepeyIdUst.BFSW_SETID_NA);
            if (objAkbCount == null) return false;
            int akbCount = (int)objAkbCount;
            List<AkbViravnStatistic_Model> Statistics = new List<AkbViravnStatistic_Model>();
            for (int i = 0; i < akbCount; i++)
            {
                byte[] bytes = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetViravnivanieStatistic(i);
                Statistics.Add(new AkbViravnStatistic_Model(i + 1, bytes));
            }
            StringBuilder sb = new StringBuilder();
            // The month columns in the header come from battery 1 only; each battery row writes as
            // many counters as that battery's own list holds.
            sb.Append("АКК №" + ";");
            for (int i = 0; Statistics.Count > 0 && i < Statistics[0].Statistics.Count; i++)
            {
                sb.Append(Statistics[0].Statistics[i].MonthString + ";");
            }
            sb.AppendLine();
            for (int i = 0; i < Statistics.Count(); i++)
            {
                sb.Append((i + 1).ToString() + ";");
                for (int j = 0; j < Statistics[i].Statistics.Count; j++)
                {
                    sb.Append(Statistics[i].Statistics[j].ValueCounter.ToString() + ";");
                }
                sb.AppendLine();
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.UTF8))
                {
                    //запись данных
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies the device configuration file byte for byte. It opens the file by path, reads it
        /// in blocks, closes it on the device and saves the bytes locally. Returns false if the
        /// file cannot be opened, a block reply is empty, or the local file cannot be written.
        /// </summary>
        private bool DownloadFileConfiguration(ref BackgroundWorker worker, string FileName,
            int offsetPercent = 0, int range = 100)
        {
            // The file information gives the size and the id used for the block reads and
            // CloseFilePack.
            Modbus.MemoryMap.MemoryMapDevice.FileInfomations inf = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).OpenFileInf(2, NameFileConfig);
            if (inf == null) return false;
            int fileSize = (int)inf.sizeFile;
            // The whole file is buffered in memory before anything is written locally.
            byte[] dataFile = new byte[fileSize];
            bool Result = true;

            // Чтение файла.Блоками по 241 байт.
            int index_start = 0;
            // The loop ends exactly when every byte is copied, since each step adds the byte count
            // it asked for. A size of zero skips the loop and writes an empty file.
            while (index_start != fileSize)
            {
                int percent = index_start * 100 / fileSize;
                worker.ReportProgress((percent * range / 100 + offsetPercent));
                // Requests 241 bytes while at least that many remain, otherwise the remainder. For
                // 500 bytes the requests are 241, 241 and 18.
                byte count = ((fileSize - index_start) / 241 > 0) ? ((byte)241) : ((byte)((fileSize - index_start) % 241));
                byte[] arrdata = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetBlockFile(
                    inf.id,
                    index_start,
                    count);
                // An empty reply aborts the export at this point and returns false.
                if (arrdata == null || arrdata.Length == 0) 
                    return false;
                byte status_block = arrdata[0];
                uint check_sum = (uint)Modbus.Utility.Convert.GetDWord(arrdata, 1);
                // The data starts at offset 5 of the reply. A reply shorter than 5 + count bytes
                // makes Array.Copy throw, which ends the whole run with an error.
                Array.Copy(arrdata, 5, dataFile, index_start, count);
                index_start += count;
            }
            // Called only after every block has been read.
            Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).CloseFilePack(inf.id);

            try
            {
                // FileMode.Create overwrites an existing file.
                using (FileStream fs = new FileStream(FileName, FileMode.Create))
                {
                    fs.Write(dataFile, 0, dataFile.Length);
                    fs.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the device's current output values and writes them as CSV; nothing is transferred
        /// as a file. The method fills model lists from the signal dictionaries, overlays the
        /// values read over Modbus and writes two sections, analog then discrete, with only visible
        /// entries.
        /// </summary>
        private bool DownloadCurrentParams(ref BackgroundWorker worker, string FileName,
            int offsetPercent = 0, int range = 100)
        {
            List<AOS_Model> listAOS = new List<AOS_Model>();
            List<SignalDO_Model> listDO = new List<SignalDO_Model>();
            List<SignalDO_Model> List_DO_PO = new List<SignalDO_Model>();
            //Формирование списка дискретных выходных сигналов без кнопки <Сброшено>.
            for (int i = 0; i < RepeySignsDO.Instance.GetSignList().Length; i++)
                List_DO_PO.Add(new SignalDO_Model(i, false,
                    RepeySignsDO.Instance.GetSignList()[i].GetNameForView, false)
                { IsVisible = RepeySignsDO.Instance.GetSignList()[i].IsView });
            //Формирование списка "Предупредительная сигнализация".
            RepeySignPO[] SignListPO = RepeySignsPO.Instance.GetSignList();
            // PO entries go after all DO entries, so their list index is the DO count plus their
            // own index; startIndexPO below relies on this order.
            for (int i = 0; i < SignListPO.Length; i++)
                List_DO_PO.Add(new SignalDO_Model(i, false, SignListPO[i].GetNameForView, true) { IsVisible = SignListPO[i].IsView });
            //Формирование списка аналоговых выходных сиганлов.
            for (int i = 0; i < 22; i++) listAOS.Add(new AOS_Model("",
                RepeyDictionaryDefs.Instance.NameAosAB[(bfsw_AnalogOutputSignalID)i], i, false) {
                IsVisible = (((i == 19) || (i == 20) || (i == 21)) ? false : true) });
            // The 22 main analog signals come first (entries 19, 20 and 21 hidden), then 120
            // per-battery ones, matching the order of the concatenated value arrays below.
            for (int i = 0; i < 120; i++) listAOS.Add(new AOS_Model("",
                RepeyDictionaryDefs.Instance.NameAosAkk[(bfsw_AnalogOutputSignalIDAkk)i], i, true)
            {
                IsVisible = true
            });
            //Выходные дискртеные сигналы.
            bool[] DOS = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetDOS();
            // A failed DOS read fails the export before anything is written.
            if (DOS == null)
                return false;
            // Each DOS bit is placed through KiwiBosId, which maps the bit's signal id to its DO
            // list position. Bits with no entry in the map are skipped.
            for (int i = 0; i < DOS.Length; i++)
            {
                if (RepeySignsDO.KiwiBosId.ContainsKey((bfsw_BinaryOutputSignalID)i))
                {
                    int id = (int)RepeySignsDO.KiwiBosId[(bfsw_BinaryOutputSignalID)i];
                    List_DO_PO[id].Value = DOS[i];
                }
            }
            //Дискремтеные выходные сигналы предупредительной сигнализации.
            bool[] PO = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetPO();
            // The PO array must have at least as many entries as the PO signal list, because each
            // PO entry reads PO[i − startIndexPO].
            if (PO == null)
                return false;
            //Начальный индекс для выхоодных сигналов предупредительной сигнализации.
            int startIndexPO = RepeySignsDO.Instance.GetSignList().Length;
            for (int i = startIndexPO; i < List_DO_PO.Count; i++)
            {
                List_DO_PO[i].Value = PO[i - startIndexPO];
            }
            //Чтение Аналоговых входных сигналов.
            float[] valuesAOS = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetAOSSecondary();
            // Main values and per-battery values are joined in that order and matched to listAOS
            // by position.
            float[] valuesAOSAkk = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetAOSSecondaryAkk();
            var concatAOS = new List<float>(valuesAOS);
            concatAOS.AddRange(valuesAOSAkk);
            // Numbers are formatted with up to three decimals (12.34567 becomes 12.346); anything
            // Helpers.IsNumber rejects is written as "——".
            for (int i = 0; i < concatAOS.Count; i++)
                listAOS[i].Value = Helpers.Helpers.IsNumber(concatAOS[i]) ? concatAOS[i].ToString("0.###") : "——";
            // Output: an analog section, a blank line, then a discrete section with 1 or 0 per
            // signal.
            StringBuilder sb = new StringBuilder();
            sb.Append("Аналоговые выходные сигналы" + ";");
            sb.Append("Значение" + ";");
            sb.AppendLine();
            for (int i = 0; i < listAOS.Count; i++)
            {
                if (listAOS[i].IsVisible)
                {
                    sb.Append(listAOS[i].Name + ";");
                    sb.Append(listAOS[i].Value + ";");
                    sb.AppendLine();
                }
            }
            sb.AppendLine();
            sb.Append("Дискретные выходные сигналы" + ";");
            sb.Append("Значение" + ";");
            sb.AppendLine();
            for (int i = 0; i < List_DO_PO.Count; i++)
            {
                if (List_DO_PO[i].IsVisible)
                {
                    sb.Append(List_DO_PO[i].Name + ";");
                    sb.Append((List_DO_PO[i].Value ? "1" : "0") + ";");
                    sb.AppendLine();
                }
            }
            // Same write as the journals: UTF-8 with a byte-order mark, replacing any existing
            // file.
            try
            {
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.UTF8))
                {
                    //запись данных
                    sw.Write(sb.ToString());
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
