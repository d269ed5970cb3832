using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using IRIS.Controls;
using REPEI.Helpers;
using Modbus;
using Modbus.MemoryMap;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using NLog;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using REPEI.ModelView.Oscillograph;
using REPEI.Utilites;

namespace REPEI.ModelView.Oscillograph
{
  /// <see cref="https://oxyplot.codeplex.com/"/>
  internal sealed class OscGrafik_ModelView : BaseModelView
  {
    /// <summary>
    /// NLog logger used only for debug traces of download and export progress.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    #region Двойной буфер для рисования графика в переменной PlotModel
    /// <summary>
    /// Chart for the Uab values; it gets one series in the constructor, and every change of the
    /// property raises PropertyChanged for PlotModelU.
    /// </summary>
    private PlotModel plotModelU;
    public PlotModel PlotModelU
    {
      get { return plotModelU; }
      set
      {
        if (plotModelU != value)
        {
          plotModelU = value;
          NotifyPropertyChanged("PlotModelU");
        }
      }
    }

    /// <summary>
    /// Chart for the Iab values; it has one series, indexed in step with PlotModelU's series.
    /// </summary>
    private PlotModel plotModelI;
    public PlotModel PlotModelI
    {
      get { return plotModelI; }
      set
      {
        if (plotModelI != value)
        {
          plotModelI = value;
          NotifyPropertyChanged("PlotModelI");
        }
      }
    }
        /// <summary>
        /// Chart with three series, filled in the order TShkaf, TPomesh, Tasr by
        /// UpdateGrafiksToPoint through Series[i], Series[i + 1] and Series[i + 2].
        /// </summary>
        private PlotModel plotModelT;
        public PlotModel PlotModelT
        {
            get { return plotModelT; }
            set
            {
                if (plotModelT != value)
                {
                    plotModelT = value;
                    NotifyPropertyChanged("PlotModelT");
                }
            }
        }
        #endregion

    /// <summary>
    /// Width published to the view; it is set by the constructor and by ProcessMouseWheel to the
    /// doubled or halved width.
    /// </summary>
    private double plotWidth;
    public double PlotWidth
    {
      get { return plotWidth; }
      set
      {
        if (plotWidth != value)
        {
          plotWidth = value;
          NotifyPropertyChanged("PlotWidth");
        }
      }
    }
    /// <summary>
    /// Width tracked across wheel zoom steps; it is captured from actualWidth on the first wheel
    /// event after each show, then doubled or halved along with zoomCurrent.
    /// </summary>
    private double curWidth;

    #region Min-Max
    /// <summary>
    /// Range of numeric Uab values from the latest UpdateSettings load; that load restarts the pair
    /// from sentinels, so if no numeric value arrives the min stays at double.MaxValue and the max
    /// at double.MinValue.
    /// </summary>
    private double maxValueU = 0;
    public double MaxValueU
    {
      get { return maxValueU; }
      set
      {
        if (maxValueU != value)
        {
          maxValueU = value;
          NotifyPropertyChanged("MaxValueU");
        }
      }
    }
        /// <summary>
        /// Range of numeric TShkaf values from the latest load, kept by the same rules as the Uab
        /// pair.
        /// </summary>
        private double maxValueT = 0;
        public double MaxValueT
        {
            get { return maxValueT; }
            set
            {
                if (maxValueT != value)
                {
                    maxValueT = value;
                    NotifyPropertyChanged("MaxValueT");
                }
            }
        }
    private double minValueU = 0;
    public double MinValueU
    {
      get { return minValueU; }
      set
      {
        if (minValueU != value)
        {
          minValueU = value;
          NotifyPropertyChanged("MinValueU");
        }
      }
    }
        private double minValueT = 0;
        public double MinValueT
        {
            get { return minValueT; }
            set
            {
                if (minValueT != value)
                {
                    minValueT = value;
                    NotifyPropertyChanged("MinValueT");
                }
            }
        }
    /// <summary>
    /// Range of numeric Iab values from the latest load, kept by the same rules as the Uab pair.
    /// </summary>
    private double maxValueI = 0;
    public double MaxValueI
    {
      get { return maxValueI; }
      set
      {
        if (maxValueI != value)
        {
          maxValueI = value;
          NotifyPropertyChanged("MaxValueI");
        }
      }
    }
    private double minValueI = 0;
    public double MinValueI
    {
      get { return minValueI; }
      set
      {
        if (minValueI != value)
        {
          minValueI = value;
          NotifyPropertyChanged("MinValueI");
        }
      }
    }
    #endregion

    #region Скачивание журнала измерений
    /// <summary>
    /// Percentage from 0 to 100 reported by the export worker and copied here by
    /// LogExporter_ProgressChanged.
    /// </summary>
    public int LogExporterProgress
    {
      get { return logExporterProgress; }
      set
      {
        if (logExporterProgress != value)
        {
          logExporterProgress = value;
          NotifyPropertyChanged("LogExporterProgress");
        }
      }
    }
    private int logExporterProgress;

    /// <summary>
    /// Visible from ExportLogToFile until LogExporter_CompleteWork, which collapses it whatever the
    /// outcome.
    /// </summary>
    public Visibility VisibilityOfProgressBar
    {
      get { return visibilityOfProgressBar; }
      set
      {
        if(visibilityOfProgressBar != value)
        {
          visibilityOfProgressBar = value;
          NotifyPropertyChanged("VisibilityOfProgressBar");
        }
      }
    }
    private Visibility visibilityOfProgressBar = Visibility.Collapsed;

    /// <summary>
    /// Флаг доступности сохранения журнала аналоговых измерений в файл.
    /// </summary>
    public bool IsSavingEnabled
    {
      get { return isSavingEnabled; }
      set
      {
        if(isSavingEnabled != value)
        {
          isSavingEnabled = value;
          NotifyPropertyChanged("IsSavingEnabled");
        }
      }
    }
    /// <summary>
    /// Starts true; ExportLogToFile clears it and LogExporter_CompleteWork sets it back after
    /// success, failure or cancellation alike.
    /// </summary>
    private bool isSavingEnabled = true;

    /// <summary>
    /// Содержит всю информацию из журнала регистрации аналоговых измерений в физических величинах.
    /// </summary>
    private readonly AnalogMeasuresLog log = new AnalogMeasuresLog();

    /// <summary>
    /// Фоновая задача записи журнала журнала в файл.
    /// </summary>
    private BackgroundWorker logExporter;

    /// <summary>
    /// Имя файла для сохранения сжатого журнала аналоговых измерений.
    /// </summary>
    private string fileName;

    #endregion

    /// <summary>
    /// Number of points in the U chart's series after the last plotted record; it is set while the
    /// plot locks are held and only from inside this class.
    /// </summary>
    public int TotalNumberOfPoints
    {
      get { return totalNumberOfPoints; }
      private set
      {
        if (totalNumberOfPoints != value)
        {
          totalNumberOfPoints = value;
          NotifyPropertyChanged("TotalNumberOfPoints");
        }
      }
    }
    private int totalNumberOfPoints;

    /// <summary>
    /// Оболочка для потокобезопасной JournalAnalogMeasure.
    /// </summary>
    private sealed class AnalogMeasuresLog
    {
      /// <summary>
      /// Journal information, replaced through DeviceInfo and set to null by Clear; every read and
      /// write happens under lock(this).
      /// </summary>
      private MemoryMapDevice.JournalInformation deviceInfo;

      /// <summary>
      /// Информация о журнале регистрации аналоговых измерений.
      /// </summary>
      public MemoryMapDevice.JournalInformation DeviceInfo
      {
        set
        {
          // Every member of this class locks the same instance, so nested calls such as
          // GetNumberOfRecords reading DeviceNumberOfRecords re-enter the monitor on one thread
          // without blocking.
          lock (this)
          {
            // A new JournalInformation is built from value instead of keeping the caller's
            // reference; null clears it, so both record counts then read 0.
            deviceInfo = value == null ? null : new MemoryMapDevice.JournalInformation(value);
          }
        }
      }

      /// <summary>
      /// Количество записей в журнале на определённый момент.
      /// </summary>
      public int DeviceNumberOfRecords
      {
        get
        {
          lock (this)
          {
            // RecordCount is narrowed to int; 0 is returned while no journal information is held,
            // which the exporter does not divide by.
            return (int)(deviceInfo == null ? 0 : deviceInfo.RecordCount);
          }
        }
      }

      /// <summary>
      /// Максимальное количество записей в журнале на определённый момент.
      /// </summary>
      public int DeviceMaxNumberOfRecords
      {
        get
        {
          lock (this)
          {
            // Capacity used by AddRecord and PlaceRecord to trim the list; UpdateSettings treats 0
            // here as a failed load.
            return (int)(deviceInfo == null ? 0 : deviceInfo.RecordMaxCount);
          }
        }
      }

      /// <summary>
      /// Возвращает массив всех записей журнала.
      /// </summary>
      /// <returns>Массив записей журнала.</returns>
      public MemoryMapDevice.RecordJournalAnalogMeasure[] ToArrayOfRecords()
      {
        // The snapshot is taken under the lock, so the exporter can walk it without holding the
        // lock while UpdateSettings keeps placing records.
        MemoryMapDevice.RecordJournalAnalogMeasure[] allRecords = null;
        lock (this)
        {
          allRecords = records.ToArray();
        }
        return allRecords;
      }

      /// <summary>
      /// Определяет количество записей в журнале.
      /// </summary>
      /// <param name="total">Реальное количество записей в журнале.</param>
      /// <param name="downloaded">Количество загруженных записей журнала.</param>
      public void GetNumberOfRecords(out int total, out int downloaded)
      {
        // Both counts are read under one lock, so the device total and the downloaded count come
        // from the same moment.
        lock (this)
        {
          total = DeviceNumberOfRecords;
          downloaded = records.Count;
        }
      }

      /// <summary>
      /// Позволяет определить должна ли полученная запись добавится в журнал.
      /// </summary>
      /// <param name="record">Запись журнала регистрации аналоговых измерений.</param>
      /// <returns>True - запись должна добавится, false - запись должна отбрасыватся.</returns>
      public bool IsNewRecord(MemoryMapDevice.RecordJournalAnalogMeasure record)
      {
        // Example: with the last stored RecordNumber 41, a record numbered 42 gives true, and 41
        // or 40 gives false; an empty list gives true.
        bool newRecord = false;
        lock (this)
        {
          var last = records.LastOrDefault();
          newRecord = last == null || last.RecordNumber < record.RecordNumber;
        }
        return newRecord;
      }

      /// <summary>
      /// Добавляет новую запись журнала в конец списка.
      /// Учитывает ограниченность размера области памяти под журнал.
      /// </summary>
      /// <param name="newRecord">Запись журнала регистрации аналоговых измерений.</param>
      public void AddRecord(MemoryMapDevice.RecordJournalAnalogMeasure newRecord)
      {
        lock (this)
        {
          // Appends without checking order; when the count passes capacity, index 0 is dropped, so
          // with capacity 500 the 501st record pushes out the first one. The event is set on every
          // call.
          records.Add(newRecord);
          if (records.Count > DeviceMaxNumberOfRecords)
          {
            records.RemoveAt(0);
          }
          RecordsAddedEvent.Set();
        }
      }

      /// <summary>
      /// Размещает новую запись журнала в списке.
      /// Учитывает ограниченность размера области памяти под журнал.
      /// </summary>
      /// <param name="newRecord">Запись журнала регистрации аналоговых измерений.</param>
      public void PlaceRecord(MemoryMapDevice.RecordJournalAnalogMeasure newRecord)
      {
        lock (this)
        {
          // The index after the last record with a smaller RecordNumber keeps the list sorted
          // ascending: in [3, 5, 8], record 6 finds index 1 and goes in at 2, and record 1 finds
          // -1 and goes in at 0.
          int ind = 1 + records.FindLastIndex((record) => { return record.RecordNumber < newRecord.RecordNumber; });
          // A record whose number already sits at ind is a duplicate and is skipped: record 5 in
          // [3, 5, 8] gives ind 1, and records[1] is 5.
          if (records.Count == 0 || records.Count == ind ||
              (records.Count > ind && records[ind].RecordNumber != newRecord.RecordNumber))
          {
            records.Insert(ind, newRecord);
            // The exporter is woken only when a record was actually inserted, not for a skipped
            // duplicate.
            RecordsAddedEvent.Set();
          }
          // Trimming runs even when nothing was inserted; index 0 holds the lowest RecordNumber,
          // so the oldest record is the one removed.
          if (records.Count > DeviceMaxNumberOfRecords)
          {
            records.RemoveAt(0);
          }
        }
      }
      
      /// <summary>
      /// Очищает существующий журнал регистрации аналоговых измерений.
      /// </summary>
      public void Clear()
      {
        lock (this)
        {
          // Clearing the flag makes a running exporter keep waiting for a new complete download;
          // with deviceInfo null both device counts read 0.
          IsCompletelyDownloaded = false;
          records.Clear();
          deviceInfo = null;
        }
      }

      /// <summary>
      /// Признак полного скачивания журнала регистрации аналоговых измерений.
      /// </summary>
      public bool IsCompletelyDownloaded;

      /// <summary>
      /// Объект синхронизации события добавления новых записей.
      /// </summary>
      public AutoResetEvent RecordsAddedEvent = new AutoResetEvent(false);

      /// <summary>
      /// Контейнер для всех записей журнала регистрации аналоговых измерений.
      /// </summary>
      private readonly List<MemoryMapDevice.RecordJournalAnalogMeasure> records = new List<MemoryMapDevice.RecordJournalAnalogMeasure>();
    }

    /// <summary>
    /// Gradient rectangles added to the three canvases; HandleTransformChanged sizes and places
    /// them and clips each canvas to its own chart's plot area.
    /// </summary>
    private readonly Rectangle rectU;
    private readonly Canvas canvasU;
        private readonly Rectangle rectT;
        private readonly Canvas canvasT;
        private readonly Rectangle rectI;
        private readonly Canvas canvasI;
    /// <summary>
    /// The canvases are stored and given their rectangles before the plot models are built, because
    /// the models' axis events call HandleTransformChanged, which uses the rectangles and canvases.
    /// </summary>
    public OscGrafik_ModelView(Canvas canvasU, Canvas canvasI, Canvas canvasT, double plotWidth)
    {
      this.canvasU = canvasU;
      this.canvasI = canvasI;
            this.canvasT= canvasT;
      rectU = new Rectangle()
      {
        Fill = new RadialGradientBrush(Colors.Black, Colors.White)
      };
      this.canvasU.Children.Add(rectU);

      rectI = new Rectangle()
      {
        Fill = new RadialGradientBrush(Colors.Black, Colors.White)
      };
      this.canvasI.Children.Add(rectI);

            rectT = new Rectangle()
            {
                Fill = new RadialGradientBrush(Colors.Black, Colors.White)
            };
            this.canvasT.Children.Add(rectT);

            PlotModelU = Plot(1);
      PlotModelI = Plot(1);
      PlotModelT = Plot(3);
      NotifyPropertyChanged("PlotModelU");
      NotifyPropertyChanged("PlotModelI");
      NotifyPropertyChanged("PlotModelT");
      this.PlotWidth = plotWidth;
    }

    /// <summary>
    /// Определяет будет ли запускаться основная задача обработки событий.
    /// </summary>
    /// <param name="isVisible">Значение true для видимого состояния, false - для невидимого.</param>
    public void ProcessVisibilityChange(bool isVisible)
    {
      // Each show starts a new download task; each hide cancels that task and any running export.
      if (isVisible)
      {
        // A new token source is created for each show, because a source that has been cancelled
        // cannot be reset.
        updateDataTask_CancelSource = new CancellationTokenSource();
        // The lambda reads the field's Token when the task runs, so it uses the source stored by
        // this call unless another show replaces the field first.
        updateDataTask = new Task(() => { UpdateCurrentModel(updateDataTask_CancelSource.Token); });
        updateDataTask.Start();
        // Resetting the flag makes the next wheel event capture the current actual width again.
        isFirstWheel = true;
      }
      else
      {
        if (updateDataTask != null)
          updateDataTask_CancelSource.Cancel();
        // Cancelling the exporter ends its wait loop; CompleteWork then sees a cancelled run and
        // shows no message.
        logExporter?.CancelAsync();
      }
    }

    /// <summary>
    /// Power-of-two zoom factor, 1 when not zoomed; the unsigned value is halved only while it is
    /// above 1.
    /// </summary>
    private uint zoomCurrent = 1;
    /// <summary>
    /// An AutoResetEvent that starts signalled, used as a lock: WaitOne admits one wheel call at a
    /// time and Set at the end admits the next.
    /// </summary>
    private readonly AutoResetEvent syncEvent = new AutoResetEvent(true);
    private bool isFirstWheel = true;
    /// <summary>
    /// Example: the first call with actualWidth 800 captures curWidth 800; scrolling up gives zoom
    /// 2 and curWidth 1600, then 3200, 6400 and 12800, and then it stops because curWidth is no
    /// longer below 10000.
    /// </summary>
    public void ProcessMouseWheel(int delta, double actualWidth)
    {
      syncEvent.WaitOne();
      if (isFirstWheel)
      {
        curWidth = actualWidth;
        isFirstWheel = false;
      }
      if (delta > 0)
      {
        // The limit is on the tracked width, not on zoomCurrent, so the largest zoom depends on
        // the width captured on the first wheel event.
        if (curWidth < 10000)
        {
          zoomCurrent *= 2;
          curWidth *= 2;
          ((Oxyplot_DatetimeAxis)PlotModelU.GetAxis("Horizontal")).ZoomScale *= 2;
          ((Oxyplot_DatetimeAxis)PlotModelI.GetAxis("Horizontal")).ZoomScale *= 2;
                    ((Oxyplot_DatetimeAxis)PlotModelT.GetAxis("Horizontal")).ZoomScale *= 2;
          // The published width is twice the width passed in, not curWidth; each horizontal axis
          // ZoomScale is doubled in step.
          PlotWidth = actualWidth * 2;
        }
      }
      else if (delta < 0)
      {
        // Zooming out halves the zoom factor, curWidth, the published width and every axis
        // ZoomScale, but only above zoom 1.
        if (zoomCurrent > 1)
        {
          zoomCurrent /= 2;
          curWidth /= 2;
          PlotWidth = actualWidth / 2;
          ((Oxyplot_DatetimeAxis)PlotModelU.GetAxis("Horizontal")).ZoomScale /= 2;
          ((Oxyplot_DatetimeAxis)PlotModelI.GetAxis("Horizontal")).ZoomScale /= 2;
                    ((Oxyplot_DatetimeAxis)PlotModelT.GetAxis("Horizontal")).ZoomScale /= 2;
        }
        else
        {
          // At zoom 1, a wheel-down puts back the tracked width when the control's width differs
          // from it.
          if (curWidth != actualWidth)
            PlotWidth = curWidth;
        }
      }
      syncEvent.Set();
    }

    #region Логика события обновления модели

    private Task updateDataTask;
    private CancellationTokenSource updateDataTask_CancelSource;

    /// <summary>
    /// Runs on updateDataTask. After the base call returns, a pending cancellation also stops the
    /// exporter, and DataReset empties the log and the charts, so the next show starts from
    /// nothing.
    /// </summary>
    public override void UpdateCurrentModel(CancellationToken cancellationToken)
    {
      base.UpdateCurrentModel(cancellationToken);
      if (cancellationToken.IsCancellationRequested && logExporter != null)
      {
        logExporter.CancelAsync();
      }
      DataReset();
    }
    #endregion

    #region Логика экспорта журнала
    #region ивенты записи журнала в файл
    public void ExportLogToFile(string fileName)
    {
      // Saving stays disabled and the progress bar visible until LogExporter_CompleteWork runs.
      IsSavingEnabled = false;
      LogExporterProgress = 0;
      VisibilityOfProgressBar = Visibility.Visible;
      // The name is stored in a field because DoWork writes to it and CompleteWork opens its
      // folder.
      this.fileName = fileName;
      // A new worker with fresh handlers is made for each export; hiding the view cancels the
      // worker stored here.
      logExporter = new BackgroundWorker();
      logExporter.WorkerReportsProgress = true;
      logExporter.WorkerSupportsCancellation = true;
      logExporter.DoWork += LogExporter_DoWork;
      logExporter.ProgressChanged += LogExporter_ProgressChanged;
      logExporter.RunWorkerCompleted += LogExporter_CompleteWork;
      logExporter.RunWorkerAsync();
    }

    /// <summary>
    /// Returns "--" for values that Helpers.IsNumber rejects; other values use float.ToString, so
    /// the decimal separator follows the current culture.
    /// </summary>
    private string ConvertFloatToString(float value)
    {
      if (!Helpers.Helpers.IsNumber(value))
        return "--";
      else
        return value.ToString();
    }

    /// <summary>
    /// Waits until the journal download is flagged complete, reporting progress on the way, then
    /// writes a header row and one row per record; a cancel before the write leaves Result false.
    /// </summary>
    private void LogExporter_DoWork(object sender, DoWorkEventArgs arg)
    {
      BackgroundWorker worker = sender as BackgroundWorker;
      // The download runs elsewhere, so this loop only watches it: it exits when UpdateSettings
      // sets IsCompletelyDownloaded or when cancellation is requested.
      while (!log.IsCompletelyDownloaded && !worker.CancellationPending)
      {
        // The 100 ms timeout rechecks the loop conditions even when no record arrives, such as a
        // cancel during a stalled download.
        if (log.RecordsAddedEvent.WaitOne(100))
        {
          log.GetNumberOfRecords(out int total, out int downloaded);
          // Percentage of downloaded over device total, e.g. 250 of 1000 records reports 25. The
          // total comes from the device count read before download, so it is the denominator for
          // the whole run; while it is 0 (journal cleared) the progress reads 0.
          worker.ReportProgress(total > 0 ? downloaded * 100 / total : 0);
          Logger.Debug($"LogExporter_DoWork(): CancellationPending={worker.CancellationPending}, " +
            $"records downloaded / total = {downloaded} / {total}.");
        }
      }
      // Result stays false unless the whole file write below completes, and CompleteWork reports
      // false as a failed save.
      arg.Result = false;
      // Folding CancellationPending into arg.Cancel makes RunWorkerCompleted report the run as
      // cancelled, so no message is shown.
      arg.Cancel = worker.CancellationPending || arg.Cancel;
      if (!arg.Cancel)
      {
        try
        {
          StringBuilder strBuilder = new StringBuilder();
          // The file is overwritten (append is false) and written as UTF-8 through Encoding.UTF8,
          // which writes a byte order mark.
          using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
          {
            // The snapshot is sorted by ascending RecordNumber because PlaceRecord inserts records
            // in order.
            MemoryMapDevice.RecordJournalAnalogMeasure[] allRecords = log.ToArrayOfRecords();
            strBuilder.Clear();

            // Header columns follow the same order as the row fields below: date, time, Uab, Iab,
            // Tasr, TShkaf, TPomesh, then the per-element arrays.
            strBuilder.AppendFormat("{0};", Application.Current.Resources["m_StrDateColumn"]);
            strBuilder.AppendFormat("{0};", Application.Current.Resources["m_StrTimeColumn"]);
            strBuilder.AppendFormat("{0};", Application.Current.Resources["m_strUa"]);
            strBuilder.AppendFormat("{0};", Application.Current.Resources["m_strIab1"]);
            strBuilder.AppendFormat("{0};", Application.Current.Resources["m_strTasr"]);
            strBuilder.AppendFormat("{0};", Application.Current.Resources["m_strTCabinet"]);
            strBuilder.AppendFormat("{0};", Application.Current.Resources["m_strTPomesh"]);
            // The number of UaAkk and TaAkk columns comes from the first record; with an empty
            // snapshot this index throws, the catch leaves Result false, and the user sees the
            // failed-save message.
            for (int i = 0; i < allRecords[0].UaAkk.Length; i++)
            {
              strBuilder.AppendFormat("{0}{1};", Application.Current.Resources["m_strUaAkk"], i + 1);
            }
            for (int i = 0; i < allRecords[0].TaAkk.Length; i++)
            {
              strBuilder.AppendFormat("{0}{1};", Application.Current.Resources["m_strTaAkk"], i + 1);
            }
            sw.WriteLine(strBuilder.ToString());

            // A cancel during writing stops the row loop early.
            for (int ind = 0; ind < allRecords.Length && !worker.CancellationPending; ind++)
            {
              strBuilder.Clear();
              
              // Date and time are written as separate columns, each as a long string in the
              // current culture.
              strBuilder.AppendFormat("{0};", allRecords[ind].TimeStamp.ToLongDateString());
              strBuilder.AppendFormat("{0};", allRecords[ind].TimeStamp.ToLongTimeString());
              strBuilder.AppendFormat("{0};", ConvertFloatToString(allRecords[ind].Uab));
              strBuilder.AppendFormat("{0};", ConvertFloatToString(allRecords[ind].Iab));
              strBuilder.AppendFormat("{0};", ConvertFloatToString(allRecords[ind].Tasr));
              strBuilder.AppendFormat("{0};", ConvertFloatToString(allRecords[ind].TShkaf));
              strBuilder.AppendFormat("{0};", ConvertFloatToString(allRecords[ind].TPomesh));
              for (int i = 0; i < allRecords[ind].UaAkk.Length; i++)
              {
                strBuilder.AppendFormat("{0};", ConvertFloatToString(allRecords[ind].UaAkk[i]));
              }
              for (int i = 0; i < allRecords[ind].TaAkk.Length; i++)
              {
                strBuilder.AppendFormat("{0};", ConvertFloatToString(allRecords[ind].TaAkk[i]));
              }
              sw.WriteLine(strBuilder.ToString());
            }
          }
          arg.Result = true;
        }
        catch (Exception) { }
      }
    }

    /// <summary>
    /// Raised on the thread that started the worker, so the bound progress property changes there.
    /// </summary>
    private void LogExporter_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      LogExporterProgress = e.ProgressPercentage;
    }

    /// <summary>
    /// Reading e.Result when DoWork threw would itself throw, which is why e.Error is checked
    /// first.
    /// </summary>
    private void LogExporter_CompleteWork(object sender, RunWorkerCompletedEventArgs e)
    {
      VisibilityOfProgressBar = Visibility.Collapsed;
      // Result cannot be read when DoWork threw; the error is then shown as a failed save, and
      // saving is still re-enabled below.
      if (!e.Cancelled)
      {
        if (e.Error == null && (bool)e.Result)
        {
          // When ShowDialogMessageDown returns false, the folder that holds the saved file is
          // opened.
          if (!MessageWindow.ShowDialogMessageDown((string)Application.Current.Resources["m_strDownloadArhInformationSuccesful"],
            (string)Application.Current.Resources["m_strInformation"]))
          {
            // Process.Start is given a directory path, so the shell opens that folder.
            Process.Start(System.IO.Path.GetDirectoryName(fileName));
          }
        }
        else
        {
          MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFile"],
            (string)Application.Current.Resources["m_strWarning"]);
        }
      }
      // Saving is re-enabled in every outcome, including cancellation.
      IsSavingEnabled = true;
    }
    #endregion
    #endregion

    #region Скачивание журнала аналоговых измерений в оболочку потоковой безопасности
    /// <summary>
    /// Перезагружает журнал регистрации аналоговых измерений из памяти устройства.
    /// </summary>
    /// <returns>True - журнал перезагрузился из памяти, false - устройство не отвечает.</returns>
    protected override bool UpdateSettings(CancellationToken cancellationToken)
    {
      // Starts true, so when the serial port is closed the method returns true without touching
      // the log or the charts.
      bool isDataLoadedSuccessfully = true;
      var mm = Global.modbusClient.GetMemMap();
      if(mm.modbusTransport.SerialIsOpen())
      {
        // The journal information for the analog measurement journal sets both the record count
        // that bounds the loop and the capacity used for trimming.
        log.DeviceInfo = mm.GetJournalInformation((byte)MemoryMapDevice.TypeJournal.TJ_AnalogMeasure);
        // A capacity of 0, including when no information came back, counts as a failed load and
        // skips the download.
        isDataLoadedSuccessfully = log.DeviceMaxNumberOfRecords > 0;
        if (isDataLoadedSuccessfully)
        {
          // Minimums start at double.MaxValue and maximums at double.MinValue so the first numeric
          // value replaces them, and a reload does not keep extremes of the earlier load; the
          // fields are set directly to avoid a change notification for the sentinel.
          minValueI = double.MaxValue;
          minValueT = double.MaxValue;
          minValueU = double.MaxValue;
          maxValueI = double.MinValue;
          maxValueT = double.MinValue;
          maxValueU = double.MinValue;
          // The loop ends at the device record count, on the first failed read, or on
          // cancellation.
          for (int ind = 0; ind < log.DeviceNumberOfRecords && isDataLoadedSuccessfully && !cancellationToken.IsCancellationRequested; ind++)
          {
            // One record is requested per call, at journal index ind; a null reply ends the
            // download and the method returns false.
            byte[] registers = mm.GetRecordsJournalAnalogMeas(ind, 1);
            isDataLoadedSuccessfully = registers != null;
            if (isDataLoadedSuccessfully)
            {
              MemoryMapDevice.RecordJournalAnalogMeasure record = new MemoryMapDevice.RecordJournalAnalogMeasure(registers);
              Logger.Debug($"UpdateSettings(): record {ind}; {record.RecordNumber}; {record.TimeStamp} read.");
              // PlaceRecord keeps the log sorted and skips duplicates, so records can arrive in
              // any index order.
              log.PlaceRecord(record);

              // Values go through the public setters, so each new extreme raises a change
              // notification; values that Helpers.IsNumber rejects leave the ranges as they are.
              if (Helpers.Helpers.IsNumber(record.Iab))
              {
                MinValueI = Math.Min(MinValueI, record.Iab);
                MaxValueI = Math.Max(MaxValueI, record.Iab);
              }
              if (Helpers.Helpers.IsNumber(record.TShkaf))
              {
                MinValueT = Math.Min(MinValueT, record.TShkaf);
                MaxValueT = Math.Max(MaxValueT, record.TShkaf);
              }
              if (Helpers.Helpers.IsNumber(record.Uab))
              {
                MinValueU = Math.Min(MinValueU, record.Uab);
                MaxValueU = Math.Max(MaxValueU, record.Uab);
              }
                            // The timestamp of the record at index 0 is the reference for the
                            // three-day plotting window.
                            if (ind == 0)
                            {
                                TimeLastId = record.TimeStamp; // запомнить последнее событие
                            }
                            // Example: with the reference at 12:00 on day 10, a record from 18:00
                            // on day 7 is 2.75 days older and is plotted, while one from 06:00 on
                            // day 7 is 3.25 days older and is not. A record newer than the
                            // reference gives a negative delta and is plotted.
                            var delta= (TimeLastId - record.TimeStamp).TotalDays;
                            if (delta < 3)
                            {
                                UpdateGrafiksToPoint(record);
                            }
                        }
          }
          // The flag is set only after a full, uncancelled read; this releases the exporter's wait
          // loop.
          log.IsCompletelyDownloaded = isDataLoadedSuccessfully && !cancellationToken.IsCancellationRequested;
        }
      }
      return isDataLoadedSuccessfully;
    }
        #endregion
        /// <summary>
        /// Reference timestamp taken from the record at journal index 0 during the current load.
        /// </summary>
        private DateTime TimeLastId;

        /// <summary>
        /// Обновляет информацию на графиках журнала регистрации аналоговых измерений.
        /// </summary>
        /// <param name="record">Запись журнала регистрации аналоговых измерений.</param>
        private void UpdateGrafiksToPoint(MemoryMapDevice.RecordJournalAnalogMeasure record)
    {
      // All three SyncRoot locks are held while series points change, because OxyPlot uses
      // SyncRoot around the model updates it makes for rendering.
      lock(PlotModelU.SyncRoot)
      {
                lock (PlotModelT.SyncRoot)
                {
                    lock (PlotModelI.SyncRoot)
                    {
                        int totalPointsAmount = 0;
                        // Loops over the U chart's series, one in practice; the T chart's three
                        // series are reached through i, i + 1 and i + 2.
                        for (int i = 0; i < PlotModelU.Series.Count; i++)
                        {
                            var seriesU = (LineSeries)PlotModelU.Series[i];
                            var seriesI = (LineSeries)PlotModelI.Series[i];
                            var seriesT = (LineSeries)PlotModelT.Series[i];
                            var seriesT2 = (LineSeries)PlotModelT.Series[i+1];
                            var seriesT3 = (LineSeries)PlotModelT.Series[i+2];
                            // Series colours are set again on every point, replacing the colours
                            // given in Plot.
                            seriesU.Color = OxyColor.Parse("#FFD633");
                            seriesI.Color = OxyColor.Parse("#FF675C");
                            seriesT.Color = OxyColor.Parse("#FFD633");
                            seriesT2.Color = OxyColor.Parse("#A5D9A7");
                            seriesT3.Color = OxyColor.Parse("#FF675C");
                            // The timestamp becomes the axis's double value, a day count, so every
                            // series shares the same x value for this record.
                            var time = DateTimeAxis.ToDouble(record.TimeStamp);


                            // Caps every series (voltage, current and the three temperatures) at
                            // 1000 points by dropping the point at index 0, which is the one
                            // inserted last, so all curves cover the same time span.
                            if (seriesU.Points.Count >= 1000)
                            {
                                seriesU.Points.RemoveAt(0);
                                seriesI.Points.RemoveAt(0);
                                seriesT.Points.RemoveAt(0);
                                seriesT2.Points.RemoveAt(0);
                                seriesT3.Points.RemoveAt(0);
                            }

                            var valueU = record.Uab;
                            var valueI = record.Iab;
                            var valueT = record.TShkaf;

                            var valueT2 = record.TPomesh;
                            var valueT3 = record.Tasr;

                            // Each new point goes in at index 0 of every series, keeping the five
                            // series the same length.
                            seriesU.Points.Insert(0, new DataPoint(time, valueU));
                            seriesI.Points.Insert(0, new DataPoint(time, valueI));
                            seriesT.Points.Insert(0, new DataPoint(time, valueT));
                            seriesT2.Points.Insert(0, new DataPoint(time, valueT2));
                            seriesT3.Points.Insert(0, new DataPoint(time, valueT3));

                            // With one U series, the total equals that series' point count, which
                            // is capped near 1000 by the trim above.
                            totalPointsAmount += seriesU.Points.Count;
                        }
                        TotalNumberOfPoints = totalPointsAmount;
                    }
                }
            }

      // InvalidatePlot(true) is called after the locks are released and tells OxyPlot that the
      // series data changed.
      PlotModelU.InvalidatePlot(true);
      PlotModelI.InvalidatePlot(true);
            PlotModelT.InvalidatePlot(true);

        }

        /// <summary>
        /// Builds a model with a right-hand linear axis keyed "Vertical" and a bottom date axis
        /// keyed "Horizontal"; other methods look the axes up by these keys. countSeries sets how
        /// many line series are added.
        /// </summary>
        public PlotModel Plot(int countSeries)
        {
            PlotModel plotModel = new PlotModel();

            plotModel.LegendPlacement = LegendPlacement.Outside;
            //form format and location of legend
            System.Func<double, string> labF = x => string.Format("{0,6:0.00}", x);

            // Labels use labF, a width-6 two-decimal format: 3.14159 becomes "  3.14". Zooming
            // with the mouse is disabled on this axis.
            var linAxis = new LinearAxis
            {
                Key = "Vertical",
                Font = "Segoe UI Mono Regular",                                         //font family name
                MaximumPadding = 0.2,
                MinimumPadding = 0.05,
                LabelFormatter = labF,
                IsZoomEnabled = false,
                Position = AxisPosition.Right,
                MajorGridlineColor = OxyColor.Parse("#44CECECE"),
                MinorGridlineColor = OxyColor.Parse("#44CECECE"),
                MinorGridlineStyle = LineStyle.Automatic,
                MajorGridlineStyle = LineStyle.Automatic,
                MajorGridlineThickness = 1,
                MinorGridlineThickness = 1,
                MajorTickSize = 0,
                MinorTickSize = 0,
            };

            // The custom date axis carries the ZoomScale and Reset members used by
            // ProcessMouseWheel and DataReset; its built-in zoom is disabled.
            var dateAxis = new Oxyplot_DatetimeAxis
            {
                Key = "Horizontal",
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                MinorGridlineThickness = 1,
                MajorGridlineThickness = 1,
                MajorGridlineColor = OxyColor.Parse("#44CECECE"),
                MinorGridlineColor = OxyColor.Parse("#44CECECE"),
                MajorGridlineStyle = LineStyle.Automatic,
                MinorGridlineStyle = LineStyle.Automatic,
                MajorStep = 0.01,
                MajorTickSize = 0,
                MinorTickSize = 0,
            };

            plotModel.Axes.Add(linAxis);
            plotModel.Axes.Add(dateAxis);

            plotModel.TextColor = OxyColor.Parse("#ffffff");                        // Цвет текста на области форматированного текста
            plotModel.PlotAreaBorderColor = OxyColor.Parse("#44CECECE");           // Цвет прямоугольника - границы графика

            // Both axes of every model report transform changes to the same handler, which
            // realigns all three rectangles.
            dateAxis.TransformChanged += HandleTransformChanged;
            linAxis.TransformChanged += HandleTransformChanged;

                        // Series 0, 1 and 2 get their own colours; any further series keep the
                        // default blue.
                        for (int i = 0; i < countSeries; i++)
                        {
                          OxyColor col = OxyColor.FromRgb(17, 102, 153);
                          switch (i)
                          {
                            case 0:
                              col = OxyColor.FromRgb(200, 141, 0);
                              break;
                            case 1:
                              col = OxyColor.FromRgb(78, 154, 6);
                              break;
                            case 2:
                              col = OxyColor.FromRgb(204, 0, 0);
                              break;
                          }
                          plotModel.Series.Add(new LineSeries
                          {
                            LineStyle = LineStyle.Solid,
                            Color = col
                          });
                        }

                return plotModel;

        }

        /// <summary>
        /// Maps data points (0, 0) and (100, 100) through the U chart's axes to screen space and
        /// fits each rectangle to that span. Each canvas is clipped to its own chart's plot area,
        /// and any exception is swallowed.
        /// </summary>
        private void HandleTransformChanged(object sender, EventArgs e)
        {
            try
            {
                var horAxisU = PlotModelU.GetAxis("Horizontal");
                var verAxisU = PlotModelU.GetAxis("Vertical");
                var screenPointStart = new ScreenPoint();
                var screenPointEnd = new ScreenPoint();
                var skalePoint = new DataPoint();
                skalePoint = new DataPoint(0, 0);
                // Axis.Transform takes the vertical axis as a third argument and returns a screen
                // point; only the U chart's axes are used, for all three rectangles.
                screenPointStart = horAxisU.Transform(skalePoint.X, skalePoint.Y, verAxisU);
                skalePoint = new DataPoint(100, 100);
                screenPointEnd = horAxisU.Transform(skalePoint.X, skalePoint.Y, verAxisU);
                // Abs and Min are used because screen Y grows downward, so (100, 100) lies above
                // (0, 0) on screen.
                rectU.Width = Math.Abs(screenPointEnd.X - screenPointStart.X);
                rectU.Height = Math.Abs(screenPointEnd.Y - screenPointStart.Y);
                Canvas.SetLeft(rectU, Math.Min(screenPointStart.X, screenPointEnd.X));
                Canvas.SetTop(rectU, Math.Min(screenPointStart.Y, screenPointEnd.Y));
                // Clipping to the plot area keeps the rectangle from drawing over the axes and the
                // legend.
                var clipRectU = new Rect(PlotModelU.PlotArea.Left, PlotModelU.PlotArea.Top, PlotModelU.PlotArea.Width, PlotModelU.PlotArea.Height);
                canvasU.Clip = new RectangleGeometry(clipRectU);

                rectI.Width = Math.Abs(screenPointEnd.X - screenPointStart.X);
                rectI.Height = Math.Abs(screenPointEnd.Y - screenPointStart.Y);
                Canvas.SetLeft(rectI, Math.Min(screenPointStart.X, screenPointEnd.X));
                Canvas.SetTop(rectI, Math.Min(screenPointStart.Y, screenPointEnd.Y));
                var clipRectI = new Rect(PlotModelI.PlotArea.Left, PlotModelI.PlotArea.Top, PlotModelI.PlotArea.Width, PlotModelI.PlotArea.Height);
                canvasI.Clip = new RectangleGeometry(clipRectI);

                rectT.Width = Math.Abs(screenPointEnd.X - screenPointStart.X);
                rectT.Height = Math.Abs(screenPointEnd.Y - screenPointStart.Y);
                Canvas.SetLeft(rectT, Math.Min(screenPointStart.X, screenPointEnd.X));
                Canvas.SetTop(rectT, Math.Min(screenPointStart.Y, screenPointEnd.Y));
                var clipRectT = new Rect(PlotModelT.PlotArea.Left, PlotModelT.PlotArea.Top, PlotModelT.PlotArea.Width, PlotModelT.PlotArea.Height);
                canvasT.Clip = new RectangleGeometry(clipRectT);

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Empties the journal log and every series, redraws the charts and resets their horizontal
        /// axes; UpdateCurrentModel calls it after the base update returns.
        /// </summary>
        private void DataReset()
    {
      // log.Clear also clears IsCompletelyDownloaded and the journal information, so a later
      // export waits for a new download.
      log.Clear();
      lock (PlotModelU.SyncRoot)
      {
        lock (PlotModelI.SyncRoot)
        {
                    lock (PlotModelT.SyncRoot)
                    {
                        for (int i = 0; i < PlotModelU.Series.Count; i++)
                        {
                            ((LineSeries)PlotModelU.Series[i]).Points.Clear();
                            ((LineSeries)PlotModelI.Series[i]).Points.Clear();
                        }
                        for (int i = 0; i < PlotModelT.Series.Count; i++)
                        {
                            ((LineSeries)PlotModelT.Series[i]).Points.Clear();
                        }
                    }
        }
      }
      // The charts are redrawn after the locks are released, and the custom horizontal axes are
      // then reset through their Reset method.
      PlotModelU.InvalidatePlot(true);
      PlotModelI.InvalidatePlot(true);
            PlotModelT.InvalidatePlot(true);
            ((Oxyplot_DatetimeAxis)PlotModelU.GetAxis("Horizontal")).Reset();
      ((Oxyplot_DatetimeAxis)PlotModelI.GetAxis("Horizontal")).Reset();
            ((Oxyplot_DatetimeAxis)PlotModelT.GetAxis("Horizontal")).Reset();
        }


    }
}
