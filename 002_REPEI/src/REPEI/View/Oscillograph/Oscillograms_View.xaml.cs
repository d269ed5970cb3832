/*
 * Lists oscillograms, starts the oscillograph and downloads oscillogram files from the device
 * through Modbus file packs into a folder the user picks. The model view's update routine runs on
 * a task while the control is visible, as in the other monitor views. DownloadOsc_Click (one row)
 * or DownloadAllOsc_Click (all rows) asks for a path, stores its folder in the registry and calls
 * StartDownOscills. That method runs DoWork on a BackgroundWorker, which reads each file block by
 * block, decompresses it and writes it out. worker_ProgressChanged reports progress per row, and
 * completeWork releases isLockmutexOscil and IsPauseUpdate and shows the result.
 */
using IRIS.Controls;
using Microsoft.Win32;
using Modbus.ModbusClient;
using Modbus.Utility;
using REPEI.Controls;
using REPEI.Helpers;
using REPEI.ModelView.Oscillograph;
using REPEI.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.IO;
using Modbus;
using Win = System.Windows.Forms;

namespace REPEI.View.Oscillograph
{
    /// <summary>
    /// Interaction logic for Oscillograms_View.xaml
    /// </summary>
    public partial class Oscillograms_View : UserControl
    {
        private Oscillograms_ModelView modelView;
        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;

        /// <summary>
        /// A new worker is made for each download; it is kept here so that unchecking a download
        /// button can call CancelAsync on it.
        /// </summary>
        private BackgroundWorker workerDownloadOscills;

        /// <summary>
        /// Set to true at the start of DoWork and back to false in completeWork; while it is true,
        /// the download buttons cancel the running download instead of starting a new one.
        /// </summary>
        private bool isLockmutexOscil = false;
        private uint curOsc;

        public Oscillograms_View()
        {
            InitializeComponent();

            modelView = (Oscillograms_ModelView)DataContext;
            modelView.userControl = this;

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
                    if (UpdateDataTask_ != null)
                    {
                        UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }

        /// <summary>
        /// Calls PuskOscill on the memory map for DeviceId.UNKNOWN and does not check any result.
        /// </summary>
        private void PuskOscillograph_Click(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).PuskOscill();
        }

        /// <summary>
        /// Boxed into RunWorkerAsync, so DoWork works on its own copy and hands out copies through
        /// ReportProgress and arg.Result. offset is the 1-based position in Oscillograms (DoWork
        /// reads ElementAt(offset - 1)), and count is how many rows follow from there. An empty
        /// nameOscill makes each file take the row's NameOscForPk as its name.
        /// </summary>
        private struct structWorkParam
        {
            public UInt32 countDownOscill;
            public UInt32 offset;
            public int count;
            public string pathFolder;
            public string nameOscill;
        }

        /// <summary>
        /// Reads the value Path under HKCU\MT\KIWI and returns null when either key or the value is
        /// missing; callers then fall back to c:\.
        /// </summary>
        private string GetPathReg()
        {
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("MT")?.OpenSubKey("KIWI");

			if (reg == null)
				return null;

			var path = reg.GetValue("Path");

			if (path == null)
				return null;

			return path.ToString();
		}

        /// <summary>
        /// Opens MT and KIWI under HKCU for writing, creates whichever is missing, and stores the
        /// folder as the value Path, which GetPathReg reads back.
        /// </summary>
        private void SetPathToReg(string path)
        {
            RegistryKey ourKey = Registry.CurrentUser;
            RegistryKey keyMt = ourKey.OpenSubKey("MT", true);

			if (keyMt == null)
				keyMt = ourKey.CreateSubKey("MT");

			var keyKiwi = keyMt.OpenSubKey("KIWI", true);

			// Создать подключ
			if (keyKiwi == null)
				keyKiwi = keyMt.CreateSubKey("KIWI");

			keyKiwi.SetValue("Path", path);
		}

        /// <summary>
        /// countDownOscill starts at 0 and counts the files DoWork has finished, so completeWork
        /// can pick its dialog.
        /// </summary>
        public void StartDownOscills(UInt32 offset, int count, string pathFolder, string nameOscill = "")
        {
            structWorkParam workParam = new structWorkParam();
            workParam.offset = offset;
            workParam.count = count;
            workParam.pathFolder = pathFolder;
            workParam.nameOscill = nameOscill;
            workParam.countDownOscill = 0;
            workerDownloadOscills = new BackgroundWorker();

            workerDownloadOscills.WorkerReportsProgress = true;
            workerDownloadOscills.WorkerSupportsCancellation = true;

            workerDownloadOscills.DoWork += new DoWorkEventHandler(DoWork);
            workerDownloadOscills.ProgressChanged +=
                new ProgressChangedEventHandler(worker_ProgressChanged);
            workerDownloadOscills.RunWorkerCompleted += completeWork;

            workerDownloadOscills.RunWorkerAsync(workParam);
        }

        /// <summary>
        /// Both flags are set before any reading, so the model view pauses its updates and the
        /// buttons switch to cancel mode for the whole download.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            modelView.IsPauseUpdate = true;

            if (arg.Argument == null)
                return;

            structWorkParam work = (structWorkParam)arg.Argument;
            // Result is set before the loop so that completeWork can still unbox a value when the
            // loop returns early on cancellation.
            arg.Result = work;

            bool compress = true;

            // offset moves on after every row, whether the row succeeded or failed, so each
            // iteration handles the next row.
            for (uint i = 0; i < work.count; i++)
            {
                curOsc = i;
                modelView.Oscillograms.ElementAt<Oscillogramm_Model>((int)work.offset - 1).IsStartDonwloadOsc = true;
                uint idOsc = modelView.Oscillograms.ElementAt<Oscillogramm_Model>((int)work.offset - 1).IdOsc;
                // For example, IdOsc 7 gives "/OSC/0007.cff".
                string fname = "/OSC/" + idOsc.ToString("0000") + ".cff";

                var file = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFileInfPack(2, fname);

                if ((file == null) || (file.sizeFile == 0))
                {
                    // DoWork runs on a pool thread: the dialog window is made on the UI thread.
                    Dispatcher.Invoke(() => MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFileOsc"] + fname, (string)Application.Current.Resources["m_strWarning"]));
                    modelView.Oscillograms.ElementAt<Oscillogramm_Model>((int)work.offset - 1).IsStartDonwloadOsc = false;
                    // The next iteration goes on with the next oscillogram, not this one again.
                    work.offset++;
                    arg.Result = work;
                }
                else
                {

                    // The buffer is sized to the file size the device reported; the reading loop
                    // below never copies past it, because of the bounds check.
                    int count = (int)file.sizeFile;
                    byte[] dataOsc = new byte[count];
                    int offsetBuf = 0;
                    bool bufferFull = false;
                    int sizeSignalMass = 0;

                    while ((offsetBuf < count) && (bufferFull == false))
                    {
                        // Cancellation is checked once per block; the file pack is closed and
                        // DoWork returns without writing this row's file.
                        if (workerDownloadOscills.CancellationPending)
                        {
                            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFilePack(file.id);
                            return;
                        }

                        // Asks for 241 bytes while at least that many remain, then for the
                        // remainder. For example, with count 500, requests at offsets 0, 241 and
                        // 482 ask for 241, 241 and 18 bytes.
                        byte len = ((count - offsetBuf) / 241) > 0 ? (byte)241 : (byte)((count - offsetBuf) % 241);

                        byte[] dataRead = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetBlockFilePack(file.id, offsetBuf, len);

                        if ((dataRead == null) || (dataRead.Length < 9))
                        {
                            break;
                        }

                        // Reply layout: byte 0, a double word at 1, a double word at 5 that is the
                        // buffer position where this block's data ends, then the data from byte 9.
                        byte id = dataRead[0];
                        uint offsetRec = (uint)Modbus.Utility.Convert.GetDWord(dataRead, 1);
                        int blockSize = Modbus.Utility.Convert.GetDWordInd(dataRead, 5);

                        // The end position must not move backwards, must not pass the file size,
                        // and must cover no more bytes than follow the 9-byte header. Otherwise
                        // reading stops and keeps what was received. For example, offsetBuf 241,
                        // blockSize 482 and a 250-byte reply pass the check.
                        if ((blockSize < offsetBuf) || (blockSize > count) || (blockSize - offsetBuf > dataRead.Length - 9))
                        {
                            break;
                        }

                        // Reported before this block is copied, with the current copy of work so
                        // the handler can find the row by its offset.
                        workerDownloadOscills?.ReportProgress((int)((double)offsetBuf * 6 / count * 100), work);
   
                        // A header-only reply marks the end of the data; the bounds check then
                        // forces blockSize to equal offsetBuf, so the copy below moves nothing.
                        if (dataRead.Length == 9)
                        {
                            sizeSignalMass = offsetBuf;
                            bufferFull = true;
                        }

                        Array.Copy(dataRead, 9, dataOsc, offsetBuf, blockSize - offsetBuf);

                        offsetBuf = blockSize;
                    }

                    // Without a header-only reply (the whole file read, or a bad reply) the bytes
                    // received so far become the length passed to decompression.
                    if (!bufferFull)
                        sizeSignalMass = offsetBuf;

                    MemoryStream ms = null;

                    try
                    {
                        if (compress)
                        {
                            // Only the first sizeSignalMass bytes, the bytes received, are
                            // decompressed.
                            ms = new MemoryStream(StreamHelpers.DecompressData(dataOsc, sizeSignalMass));
                        }
                        else
                        {
                            ms = new MemoryStream(dataOsc);
                        }
                    }
                    catch (Exception ex)
                    {
                        Dispatcher.Invoke(() => MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFileOsc"] + fname, (string)Application.Current.Resources["m_strWarning"]));
                    }
                    // When decompression threw, no file is written, but the pack is still closed
                    // and the row still counts in countDownOscill.
                    if (ms != null)
                    {
                        // The file goes to pathFolder\name, where name is the chosen name or, if
                        // that is empty, the row's NameOscForPk; FileMode.Create overwrites an
                        // existing file.
                        using (FileStream outFile = new FileStream(work.pathFolder + "\\" + (work.nameOscill?.Length > 0 ? work.nameOscill : modelView.Oscillograms.ElementAt<Oscillogramm_Model>((int)work.offset - 1).NameOscForPk), FileMode.Create))
                        {
                            ms.CopyTo(outFile);
                            outFile.Close();
                        }
                    }

                    Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFilePack(file.id);

                    modelView.Oscillograms.ElementAt<Oscillogramm_Model>((int)work.offset - 1).IsStartDonwloadOsc = false;
                    
                    work.offset++;
                    work.countDownOscill++;
                    arg.Result = work;
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread because the worker was created there; the snapshot's offset
        /// selects the row whose percentage is shown.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            structWorkParam param = (structWorkParam)e.UserState;
            modelView.Oscillograms.ElementAt<Oscillogramm_Model>((int)param.offset - 1).PercentDownload = e.ProgressPercentage;
        }


        /// <summary>
        /// Every exception raised here is swallowed by the empty catch.
        /// </summary>
        private void completeWork(Object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Result cannot be read when DoWork threw: the buttons and the model update are
                // released and the failure is shown.
                if (e.Error != null)
                {
                    modelView.ResetOscillInfoPercentDown();
                    isLockmutexOscil = false;
                    modelView.IsPauseUpdate = false;
                    TBut_DownloadAllOsc.IsChecked = false;
                    MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strCouldntSaveFile"], (string)Application.Current.Resources["m_strWarning"]);
                    return;
                }

                structWorkParam workParam = (structWorkParam)e.Result;

                modelView.ResetOscillInfoPercentDown();

                isLockmutexOscil = false;
                modelView.IsPauseUpdate = false;

                TBut_DownloadAllOsc.IsChecked = false;

                // One file gives a dialog whose result 1 opens the folder and result 2 opens the
                // file in KIWI-Viewer. Any other count gives a dialog where false opens the
                // folder.
                if (workParam.countDownOscill == 1)
                {
                    int resultat = MessageWindow1.ShowDialogMessage((string)Application.Current.Resources["m_strDownloadOscilEnd"] + workParam.countDownOscill, (string)Application.Current.Resources["m_strInformation"]);

                    if (resultat == 1)
                    {
                        Process.Start(workParam.pathFolder);
                    }
                    if (resultat == 2)
                    {
                        // A relative name, so File.Exists and Process.Start look for it in the
                        // current working directory.
                        string fname = "KIWI-Viewer.exe";
                        if (File.Exists(fname))
                        {
                            Process.Start(fname, workParam.pathFolder + "\\" + workParam.nameOscill);
                        }
                        else
                        {
                            MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strcouldntFindAppForOpenOscil"], (string)Application.Current.Resources["m_strWarning"]);
                        }
                    }
                }
                else
                {
                    bool resultat = MessageWindow.ShowDialogMessageDown((string)Application.Current.Resources["m_strDownloadOscilEnd"] + workParam.countDownOscill, (string)Application.Current.Resources["m_strInformation"]);

                    if (resultat == false)
                    {
                        Process.Start(workParam.pathFolder);
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// The button's IsChecked has already flipped when this runs. During a download, unchecking
        /// cancels the running download, whichever button started it, and checking is undone.
        /// </summary>
        private void DownloadOsc_Click(object sender, RoutedEventArgs e)
        {
            if (isLockmutexOscil == true)
            {
                if ((sender as ToggleButton).IsChecked == false)
                {
                    workerDownloadOscills?.CancelAsync();
                    return;
                }
            }
            if (isLockmutexOscil == true)
            {
                if ((sender as ToggleButton).IsChecked == true)
                {
                    (sender as ToggleButton).IsChecked = false;
                }
            }
            if (isLockmutexOscil == true)
            {
                return;
            }

            Win.SaveFileDialog sfd = new Win.SaveFileDialog();

            string path = GetPathReg();
            sfd.InitialDirectory = path == null ? @"c:\" : path;
            sfd.FileName = ((Oscillogramm_Model)(sender as ToggleButton).DataContext).NameOscForPk;
            sfd.Filter = "All files (*.*)|*.*|Osc file (*.cff)|*.cff";
            // FilterIndex is 1-based, so 2 preselects the .cff filter.
            sfd.FilterIndex = 2;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() == Win.DialogResult.OK)
            {

                string filename = Path.GetFileName(sfd.FileName);
                string pathFolder = Path.GetDirectoryName(sfd.FileName);
                SetPathToReg(pathFolder);
                // IdxOsc is passed as the 1-based offset, with count 1 and the chosen file name,
                // so only this row is downloaded under that name.
                StartDownOscills(((Oscillogramm_Model)(sender as ToggleButton).DataContext).IdxOsc, 1, pathFolder, filename);
            }
            else
            {
                (sender as ToggleButton).IsChecked = false;
            }
        }

        //Master - кнопка TBut_DownloadAllOsc
        private void DownloadAllOsc_Click(object sender, RoutedEventArgs e)
        {
            // Same cancel-or-start logic as DownloadOsc_Click, but for the master toggle, which
            // completeWork also unchecks when a download ends.
            if (isLockmutexOscil == true)
            {
                if (TBut_DownloadAllOsc.IsChecked == false)
                {
                    workerDownloadOscills?.CancelAsync();
                    return;
                }
            }

            if (isLockmutexOscil == true)
            {
                if (TBut_DownloadAllOsc.IsChecked == true)
                {
                    TBut_DownloadAllOsc.IsChecked = false;
                }
            }

            if (isLockmutexOscil == true)
            {
                return;
            }

            var saveFile = new Win.FolderBrowserDialog();

            string path = GetPathReg();
            saveFile.SelectedPath = path == null ? @"c:\" : path;

            if (saveFile.ShowDialog() == Win.DialogResult.OK)
            {
                string pathFolder = saveFile.SelectedPath;
                SetPathToReg(pathFolder);
                // Starts at offset 1 with every row and an empty name, so each file is named by
                // its row's NameOscForPk.
                StartDownOscills(1, modelView.Oscillograms.Count, pathFolder);
            }
            else
            {
                TBut_DownloadAllOsc.IsChecked = false;
            }
        }

        /// <summary>
        /// Starts the viewer from the current working directory if it is there; otherwise shows a
        /// warning.
        /// </summary>
        private void OpenKiwiViewer_Click(object sender, RoutedEventArgs e)
        {
            string fname = "KIWI-Viewer.exe";

            if (File.Exists(fname))
            {
                Process.Start(fname);
            }
            else
            {
                MessageWindow.ShowDialogMessage((string)Application.Current.Resources["m_strcouldntFindAppForOpenOscil"], (string)Application.Current.Resources["m_strWarning"]);
            }
        }
    }
}
