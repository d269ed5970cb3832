/*
 * Holds the device information view state. UpdateSettings, when the serial link is open, reads the
 * device's production date, firmware versions, serial number and sensor count into a fresh
 * Info_Model. It also sets IsOk from two discrete output bits. IsOldVershion compares the three
 * firmware entries in Files with images found in a local Firmware folder to decide whether the
 * current versions are up to date. The class also owns the DownloadFiles_ModelView used for data
 * export.
 */
using Modbus.MemoryMap;
using Modbus.ModbusClient;
using NLog;
using REPEI.Dictionary;
using REPEI.Helpers;
using REPEI.Model;
using System;
using System.Management;
using System.Threading;
using System.Timers;
using System.Windows;

namespace REPEI.ModelView
{
    class Info_ModelView : BaseModelView
    {
        /// <summary>
        /// Unlike DownloadFiles_ModelView, these setters raise PropertyChanged on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public bool isOk_ = false;
        public bool IsOk
        {
            get { return isOk_; }
            set
            {
                isOk_ = value;
                NotifyPropertyChanged("IsOk");
            }
        }
        /// <summary>
        /// Replaced by a new Info_Model on each UpdateSettings pass while the serial link is open.
        /// </summary>
        public Info_Model InfoBasa_;
        public Info_Model InfoBasa
        {
            get { return InfoBasa_; }
            set
            {
                InfoBasa_ = value;
                NotifyPropertyChanged("InfoBasa");
            }
        }

        private int ProgressUpdate_;

        public int ProgressUpdate
        {
            get { return ProgressUpdate_; }
            set
            {
                ProgressUpdate_ = value;
                NotifyPropertyChanged("ProgressUpdate");
            }
        }

        private readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// Assigning Files_ directly raises no notification; only the Files setter does.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new System.Collections.ObjectModel.ObservableCollection<FirmwareInfo_Model>();

        DownloadFiles_ModelView downloadFiles_ModelView = new DownloadFiles_ModelView();

        /// <summary>
        /// The order of the three entries is fixed: IsOldVershion assigns versions to Files[0], [1]
        /// and [2] by position, with the BLE version going to the third.
        /// </summary>
        public Info_ModelView()
        {
            InfoBasa_ = new Info_Model();
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = "M7", StrIdenteficationFirmware = "imt_fw_arctium_base-cm7" });
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = "M4", StrIdenteficationFirmware = "imt_fw_arctium_base-cm4" });
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.img", Name = "ESP32", StrIdenteficationFirmware = "imt_fw_arctium_esp32" });
        }

        /// <summary>
        /// Does nothing while the serial port is closed. It always returns true.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            if (Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).modbusTransport.SerialIsOpen())
            {
                InfoBasa = new Info_Model
                {
                    NameDevice = (string)System.Windows.Application.Current.Resources["m_strRepey_B220_12"],
                };

                // The same production date feeds both DateProduction and Assurance.
                DateTime date = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetDateTimeProductionDevice();
                InfoBasa.DateProduction = date.ToString("dd.MM.yyyy");
                InfoBasa.VersionPO = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetVersionPOShort();
                // IsActualVersion is true when no firmware entry needs updating.
                InfoBasa.IsActualVersion = IsOldVershion();
                InfoBasa.SerialNum = Global.DeviceData?.SerialNum.ToString();
                InfoBasa.CountSensors = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetCountSensors() ?? 0;
                // Assurance is the production date moved ten years forward, shown as
                // day.month.year.
                InfoBasa.Assurance = date.AddYears(10).ToString("dd.MM.yyyy");

                bool[] dos = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetDOS();
                // IsOk follows bits 320 and 321 at each read (true only while both are clear); a
                // failed read (null or shorter array) leaves it unchanged.
                if (dos != null && dos.Length > 321) IsOk = !dos[320] && !dos[321];
            }

            return true;
        }

        public System.Collections.ObjectModel.ObservableCollection<FirmwareInfo_Model> Files
        {
            get { return Files_; }
            set
            {
                Files_ = value;
                NotifyPropertyChanged("Files");
            }
        }
        public DownloadFiles_ModelView DownloadFiles
        {
            get { return downloadFiles_ModelView; }
            set
            {
                downloadFiles_ModelView = value;
                NotifyPropertyChanged("DownloadFiles");
            }
        }

        /// <summary>
        /// Sets each entry's current version and, from the Firmware folder, its new file path. It
        /// returns true only when none of the entries reports IsNeedUpdate.
        /// </summary>
        public bool IsOldVershion()
        {
            // The main version is upper-cased and shared by the first two entries.
            string version = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetVersionPO().ToUpper();
            Files[0].CurrentVershion = version;
            Files[1].CurrentVershion = version;
            Files[2].CurrentVershion = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetVersionBLE();
            // A missing Firmware folder next to the working directory gives no new files. When
            // several files match one prefix, the last one listed wins.
            string dirFirmware = Environment.CurrentDirectory + "\\Firmware";
            foreach (var item in System.IO.Directory.Exists(dirFirmware) ? System.IO.Directory.GetFiles(dirFirmware) : new string[0])
            {
                // Files are matched on the name without extension against each entry's
                // identification prefix.
                string path = System.IO.Path.GetFileNameWithoutExtension(item);
                for (int i = 0; i < Files.Count; i++)
                {
                    if (path.StartsWith(Files[i].StrIdenteficationFirmware)) Files[i].PathToNewFIle = item;
                }
            }
            bool IsUpdates = false;
            for (int i = 0; i < Files.Count; i++)
            {
                IsUpdates |= Files[i].IsNeedUpdate;
            }
            // With no entries needing update IsUpdates stays false, so the method returns true.
            return !IsUpdates;
        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);
        }

    }
}
