/*
 * Handles firmware updates for three targets and saves the device's project file. Each
 * FirmwareInfo_Model row holds a target's installed version, read from the device, and a candidate
 * file that is either found in the Firmware folder or picked by hand. UpdateFiles first offers to
 * save the project file on one BackgroundWorker, then starts a second worker that uploads each row
 * needing an update in 235-byte blocks and asks the device to apply it. MutexSynch is an
 * AutoResetEvent that starts signalled and runs the two workers one after the other: each DoWork
 * takes it and each completion handler releases it.
 */
using IRIS.Controls;
using Modbus.MemoryMap;
using Modbus.ModbusClient;
using Modbus.Utility;
using REPEI.Model;
using REPEI.View;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using FileInfomations = Modbus.MemoryMap.MemoryMapDevice.FileInfomations;

namespace REPEI.ModelView
{
    class Update_ModelView : BaseModelView
    {
        public delegate bool dEvent(int percent);
        public event dEvent EventUpdateProgressBar;
        /// <summary>
        /// Set while an upload runs, so UpdateData leaves ButtonUpdateEnabled alone; it is written
        /// by both DoWork and completeWork.
        /// </summary>
        bool isStartUpdate = false;
        BackgroundWorker TaskUpdateSw;
        public ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<FirmwareInfo_Model>();
        public bool ButtonUpdateEnabled
        {
            get => ButtonUpdateEnabled_;
            set { ButtonUpdateEnabled_ = value; NotifyPropertyChanged("ButtonUpdateEnabled"); }
        }
        bool ButtonUpdateEnabled_ = true;


        BackgroundWorker TaskSaveJournal;
        AutoResetEvent MutexSynch = new AutoResetEvent(true);
        private string NameFileConfig = "/PRJ/project.bin";
        /// <summary>
        /// Set by SaveConfig_Click before DoWork1 starts; DoWork1 reads it on the worker thread.
        /// </summary>
        string FileName;

        public ObservableCollection<FirmwareInfo_Model> Files
        {
            get => Files_;
            set { Files_ = value; NotifyPropertyChanged("Files"); }
        }
        public Update_ModelView()
        {
            // The row order sets the indices used elsewhere: rows 0 and 1 both show the main
            // software version and row 2 shows the BLE version.
            Files.Add(new FirmwareInfo_Model()
            {
                FileFormat = "*.enc",
                Name = "M7",
                StrIdenteficationFirmware = "imt_fw_arctium_base-cm7"
            });
            Files.Add(new FirmwareInfo_Model()
            {
                FileFormat = "*.enc",
                Name = "M4",
                StrIdenteficationFirmware = "imt_fw_arctium_base-cm4"
            });
            Files.Add(new FirmwareInfo_Model()
            {
                FileFormat = "*.img",
                Name = "ESP32",
                StrIdenteficationFirmware = "imt_fw_arctium_esp32"
            });
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            // Rows 0 and 1 share the single upper-cased string from GetVersionPO; row 2 gets the
            // BLE version.
            var version = Global.modbusClient.GetMemMap().GetVersionPO().ToUpper();
            Files[0].CurrentVershion = version;
            Files[1].CurrentVershion = version;
            Files[2].CurrentVershion = Global.modbusClient.GetMemMap().GetVersionBLE();

            // Any file in the Firmware folder whose name starts with a known firmware id becomes
            // the new file for that slot; if several match, the last one found wins. A missing
            // folder gives no files (the file can still be chosen by hand).
            string dirFirmware = Environment.CurrentDirectory + "\\Firmware";
            var list = Directory.Exists(dirFirmware) ? Directory.GetFiles(dirFirmware) : new string[0];
            foreach (var item in list)
            {
                string nameitem = System.IO.Path.GetFileNameWithoutExtension(item);
                for (int k = 0; k < Files.Count; k++)
                {
                    if (nameitem.StartsWith(Files[k].StrIdenteficationFirmware))
                    {
                        Files[k].PathToNewFIle = item;
                    }
                }
            }
            NotifyPropertyChanged("Files");
            return true;
        }
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            // The versions are refreshed on every data cycle, before the reconnect check.
            string version = Global.modbusClient.GetMemMap().GetVersionPO().ToUpper();
            Files[0].CurrentVershion = version;
            Files[1].CurrentVershion = version;
            Files[2].CurrentVershion = Global.modbusClient.GetMemMap().GetVersionBLE();
            // After a reconnect, the version and file search in UpdateSettings runs again, and a
            // failure there stops this cycle.
            if (IsReconnectDevice)
            {
                if (!UpdateSettings(cancellationToken))
                {
                    return false;
                }
            }
            // While an upload runs the button is left as it is; otherwise it is enabled exactly
            // when at least one row needs an update.
            if (!isStartUpdate)
            {
                if ((!Files[0].IsNeedUpdate) && (!Files[1].IsNeedUpdate) && (!Files[2].IsNeedUpdate))
                {
                    ButtonUpdateEnabled = false;
                }
                else
                {
                    ButtonUpdateEnabled = true;
                }
            }
            return base.UpdateData(cancellationToken);
        }

        /// <summary>
        /// v is a row index from 0 to 2; any other value throws at Files[v].
        /// </summary>
        public void SelectFileForUpdate(int v)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            // The second filter entry uses the row's own extension, for example "Firmware
            // (*.enc)|*.enc" for row 0, and FilterIndex 2 selects it.
            openFileDialog1.Filter = "All files (*.*)|*.*|Firmware (" + Files[v].FileFormat + ")|" + Files[v].FileFormat;
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // A hand-picked file stays in place until UpdateSettings runs again and a matching
                // file in the folder overwrites it.
                Files[v].PathToNewFIle = openFileDialog1.FileName;
            }
        }

        public bool LoadFilesToRepeyBasa()
        {
            foreach (FirmwareInfo_Model el in Files)
            {
            }

            return true;
        }


        public void UpdateFiles()
        {
            // The save dialog is modal, so it closes before the upload worker starts. If a save
            // was started, the upload's DoWork waits on MutexSynch until completeWork1 releases
            // it.
            SaveConfig_Click();
            TaskUpdateSw = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            TaskUpdateSw.DoWork += new DoWorkEventHandler(DoWork);
            TaskUpdateSw.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            TaskUpdateSw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork);
            // RunWorkerAsync returns at once, and the result is handled in completeWork.
            TaskUpdateSw.RunWorkerAsync();
        }

        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            // Blocks until no other worker holds the event; isStartUpdate is set only after this
            // wait.
            MutexSynch.WaitOne();
            isStartUpdate = true;
            arg.Result = null;
            // The first pass totals the sizes of all files to be sent, so progress counts bytes
            // sent across every file. With files of 1000 and 3000 bytes, finishing the first file
            // reports 25.
            ulong Size = 0;
            ulong SizeSummary = 0;
            foreach (FirmwareInfo_Model el in Files)
            {
                if (!el.IsNeedUpdate)
                    continue;
                if (!File.Exists(el.PathToNewFIle))
                    continue;
                FileInfo f = new FileInfo(el.PathToNewFIle);
                SizeSummary += (ulong)f.Length;
            }
            foreach (FirmwareInfo_Model el in Files)
            {
                if (!el.IsNeedUpdate)
                    continue;
                // The file is sent under its own name into /FIRMWARE/ on the device. The first
                // byte of the reply is the handle used for every block and for the close.
                var stream = new FileStream(el.PathToNewFIle, FileMode.Open, FileAccess.Read);
                byte[] id = Global.modbusClient.GetMemMap().OpenFile(0, "/FIRMWARE/" + System.IO.Path.GetFileName(el.PathToNewFIle));

                // With 235 bytes per block, the last block carries whatever Read returns: 500
                // bytes go as 235, 235 and 30.
                const ushort NUM = 235;
                byte[] pkt = new byte[NUM];
                int Offset = 0;
                while (Offset < stream.Length)
                {
                    // Progress is reported before each block is sent, so it trails the transfer by
                    // one block.
                    TaskUpdateSw.ReportProgress((int)(100 * Size / SizeSummary));

                    int curLen = stream.Read(pkt, 0, NUM);
                    int iterCount = 3;
                    // Each block is tried up to three times, and any non-null reply counts as
                    // success. After the third failure DoWork returns with Result still null and
                    // skips UpdatePO, and completeWork shows the failure message.
                    for (int iter = 1; iter <= iterCount; iter++)
                    {
                        if (Global.modbusClient.GetMemMap().SetBlockFile(id[0], Offset, pkt, curLen) != null)
                            break;
                        if (iter == iterCount)
                            return;
                    }

                    Offset += curLen;
                    Size += (uint)curLen;
                }
                Global.modbusClient.GetMemMap().CloseFile(id[0]);

            }
            // Called once after all files are sent, even when no row needed an update.
            Global.modbusClient.GetMemMap().UpdatePO();
            arg.Result = true;
        }
        /// <summary>
        /// BackgroundWorker raises this on the synchronization context of the thread that started
        /// it, so when UpdateFiles is called from the UI thread the view can be updated directly.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ((Update_View)userControl).UpdatePercent(e.ProgressPercentage);
        }
        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            // Releasing the event lets the next worker's DoWork continue. This handler also runs
            // when DoWork threw, so the event is released in that case too.
            MutexSynch.Set();
            isStartUpdate = false;
            ((Update_View)userControl).PbCollapsed();
            // A DoWork that threw (e.Result must not be read then) or gave up after the retries
            // (Result null) is shown as a failure.
            if (e.Error != null || e.Result == null)
                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось обновить программное обеспечение.", "Предупреждение");
        }

        #region For_Journal


        private void DoWork1(object sender, DoWorkEventArgs arg)
        {
            MutexSynch.WaitOne();
            arg.Result = null;
            // Same block download as GetConfigWithoutDialog in Settings_ModelView (reads of up to
            // 241 bytes, data from offset 5), with progress reported before each block.
            FileInfomations temp = Global.modbusClient.GetMemMap().OpenFileInf(0x02, NameFileConfig);
            int size = (int)temp.sizeFile;
            byte[] fileContent = new byte[size];
            int cur = 0;
            while (cur < size)
            {

                TaskSaveJournal.ReportProgress(100 * cur / size);
                byte len = ((size - cur) / 241) > 0 ? (byte)241 : (byte)((size - cur) % 241);

                byte[] d = Global.modbusClient.GetMemMap().GetBlockFile(temp.id, cur, len);
                if ((d == null) || (d.Length == 0))
                    return;
                byte len_temp = d[0];
                UInt32 pkt_num = (uint)Modbus.Utility.Convert.GetDWord(d, 1);
                Array.Copy(d, 5, fileContent, cur, len);
                cur += len;
            }
            Global.modbusClient.GetMemMap().CloseFilePack(temp.id);

            // Only the local file write is caught, and a failure there sets Result to false.
            // Exceptions during the download reach completeWork1 as e.Error.
            try
            {
                FileStream fs = new FileStream(FileName, FileMode.Create);
                fs.Write(fileContent, 0, fileContent.Length);
                fs.Close();
                arg.Result = true;
            }
            catch (Exception er)
            {
                arg.Result = false;
            }
        }
        private void completeWork1(object sender, RunWorkerCompletedEventArgs e)
        {
            MutexSynch.Set();
            // A null Result means the download stopped before the file write, so no message is
            // shown. An exception in DoWork1 (e.g. no answer to the open) is shown as a failure;
            // e.Result must not be read then, it would throw.
            if (e.Error == null && e.Result == null)
                return;
            ResourceDictionary r = System.Windows.Application.Current.Resources;
            if (e.Error != null || !(bool)e.Result)
                IRIS.Controls.MessageWindow.ShowDialogMessage((string)r["m_strFailSaveFk"], "Предупреждение");
        }

        private void SaveConfig_Click()
        {
            // The chosen path is kept in FileName for DoWork1. Cancelling this dialog starts no
            // worker, so the upload's DoWork can take MutexSynch at once.
            SaveFileDialog openFileDialog1 = new SaveFileDialog();

            openFileDialog1.Filter = "All files (*.*)|*.*|Image (*.bin)|*.bin";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.Title = "Сохранение файла конфигурации";

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                FileName = openFileDialog1.FileName;
                TaskSaveJournal = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
                TaskSaveJournal.DoWork += new DoWorkEventHandler(DoWork1);
                TaskSaveJournal.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork1);
                TaskSaveJournal.RunWorkerAsync();
            }
        }
        #endregion



    }
}
