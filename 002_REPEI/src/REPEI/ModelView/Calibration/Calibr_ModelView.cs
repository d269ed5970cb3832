/*
 * Drives a calibration screen for a base unit with two channels (Uab, Iab) and a variable list of
 * sensors with four channels each. All reads and commands go through the UNKNOWN memory map of
 * Global.modbusClient. UpdateSettings rebuilds the sensor list from the device's in-use flags and
 * loads the stored coefficients. UpdateData refreshes ADC values, dates and signal levels, then
 * runs at most one pending CommandProtocol request held in CommandData. Choosing a sensor through
 * CurrentSensor writes its index on a background task and queues a coefficient reread for the next
 * UpdateData pass. Device commands pass through SetCommand, which holds Mutex_ for the whole
 * exchange so they run one at a time.
 */
using Modbus;
using Modbus.MemoryMap;
using REPEI.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace REPEI.ModelView.Calibration
{
    internal class Calibr_ModelView : BaseModelView
    {
        /// <summary>
        /// Base unit's model, built with number -1 rather than a sensor number; its two channels
        /// are added in the constructor and read by position 0 and 1.
        /// </summary>
        public CalibrSensor_Model CalibrBasa_Model { get; set; } = new CalibrSensor_Model(-1);

        /// <summary>
        /// The constructor registers this list with _collectionOfObjectsSync, so WPF bindings lock
        /// on that object while they read it.
        /// </summary>
        public ObservableCollection<CalibrSensor_Model> CalibrSensors { get; set; } = new ObservableCollection<CalibrSensor_Model>();

        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// Pending request consumed at the end of UpdateData: any non-default value runs once, then
        /// the field goes back to CP_GetDataCalibr.
        /// </summary>
        public CommandProtocol CommandData;

        /// <summary>
        /// Position in CalibrSensors of the selected sensor, kept in step by the CurrentSensor
        /// setter; if no sensor matches, it keeps its previous value.
        /// </summary>
        public int CurrentIdxSensor;
        /// <summary>
        /// Zero-based device sensor number (NumSensor - 1), or -1 when nothing is selected.
        /// UpdateSettings writes this field directly, which skips the setter's lookup and device
        /// write.
        /// </summary>
        public int CurrentSensor_ = -1;
        public int CurrentSensor
        {
            get
            {
                return CurrentSensor_;
            }
            set
            {
                CurrentSensor_ = value;

                // Example: with in-use flags at device positions 0 and 3 the list holds NumSensor
                // 1 and 4, so value 3 gives CurrentIdxSensor 1.
                for (var i = 0; i < CalibrSensors.Count(); i++)
                {
                    if (CalibrSensors[i].NumSensor - 1 == value)
                    {
                        CurrentIdxSensor = i;
                        break;
                    }
                }

                // The device write runs on a task that waits for Mutex_, so it cannot interleave
                // with a command already running.
                SetCurrentIdxSensorThread();
                NotifyPropertyChanged(nameof(CurrentSensor));
            }
        }
        private bool IsFKiK_;
        public bool IsFKiK
        {
            get
            {
                return IsFKiK_;
            }
            set
            {
                IsFKiK_ = value;
                NotifyPropertyChanged(nameof(IsFKiK));
                // IsFKiKView reads the same backing field, so it is notified here too.
                NotifyPropertyChanged("IsFKiKView");
            }
        }
        /// <summary>
        /// Mirror of IsFKiK for binding; its setter only raises a notification and leaves IsFKiK_
        /// unchanged.
        /// </summary>
        public bool IsFKiKView
        {
            get
            {
                return IsFKiK_;
            }
            set
            {
                NotifyPropertyChanged(nameof(IsFKiKView));
            }
        }
        /// <summary>
        /// ReadCalibSensAllSens returns at its next check once this is true; UpdateSettings clears
        /// it.
        /// </summary>
        public bool IsStartReadDataSens = false;

        /// <summary>
        /// Used as a binary lock: created signaled so the first WaitOne passes, and each Set lets
        /// one waiter through. Every holder must call Set, or later commands block forever.
        /// </summary>
        AutoResetEvent Mutex_ = new AutoResetEvent(true);

        /// <summary>
        /// Request to reread base-channel coefficients on the next UpdateData pass; that pass
        /// clears it.
        /// </summary>
        public bool IsNeedUpdateSettingsBasa;

        public Calibr_ModelView()
        {
            // Registration is posted to the application dispatcher, so it runs on the UI thread
            // after the constructor returns.
            Application.Current.Dispatcher.BeginInvoke(
            new Action(() => { BindingOperations.EnableCollectionSynchronization(CalibrSensors, _collectionOfObjectsSync); }));
            // Channel order matters: position i is read with GetBasaChanelData(i) and
            // GetBasaChanelSettings(i).
            CalibrBasa_Model.CalibrSensors.Add(new CalibrChanel_Model("Uab",-1,0));
            CalibrBasa_Model.CalibrSensors.Add(new CalibrChanel_Model("Iab", -1, 1));
        }

        public void SetCurrentSetnsor(int numSens)
        {
            // Blocks until no command or sensor switch holds Mutex_, then releases it at once.
            Mutex_.WaitOne();
            Mutex_.Set();
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            IsStartReadDataSens = false;
            // Nothing is read unless the serial port is open; otherwise the result is false.
            if (Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).modbusTransport.SerialIsOpen() == true)
            {
                // FCiC mode is set to false before the flag is read back; a null read ends the
                // update with false.
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetTypeValueFCiC(false);
                var isFCiC = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetIsFCiC();
                if (isFCiC == null)
                {
                    return false;
                }
                IsFKiK = isFCiC.Value;

                // One flag per device sensor slot; slot index i becomes NumSensor i + 1 below.
                var sensIds = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetIsUseSensorsIdx();
                if (sensIds == null)
                {
                    return false;
                }

                // A null here ends the settings read with false.
                var cntSensVal = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetSerialSensor(22, 0);
                if (cntSensVal == null)
                {
                    return false;
                }

                // The list is rebuilt from scratch, so the old selection is dropped without a
                // notification or a device write.
                CurrentSensor_ = -1;
                CalibrSensors.Clear();
                for (int i = 0; i < sensIds.Length; i++)
                {
                    if (sensIds[i])
                    {
                        var numSens = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetNameSensor(i);
                        // Trim strips any of these characters from both ends in any order, then
                        // leading zeros go. Example: "MTRB-0012" becomes "0012", then "12".
                        numSens = numSens.Trim(new char[]{'M', 'T', 'R', 'B', '-', ' '});
                        numSens = numSens.TrimStart(new char[] {'0'});
                        var sen = new CalibrSensor_Model(i + 1,numSens);
                        // Channel positions 0 to 3 match the channel index passed to GetChanelData
                        // and GetChanelSettings.
                        sen.CalibrSensors.Add(new CalibrChanel_Model("U1", i, 0));
                        sen.CalibrSensors.Add(new CalibrChanel_Model("U2", i, 1));
                        sen.CalibrSensors.Add(new CalibrChanel_Model("T1", i, 2));
                        sen.CalibrSensors.Add(new CalibrChanel_Model("T2", i, 3));

                        
                        
                        CalibrSensors.Add(sen);
                    }
                }

                // Base coefficients load here once per settings read; UpdateData reloads them only
                // when IsNeedUpdateSettingsBasa is set.
                ReadCalibBasa();
                for (int i = 0; i < CalibrSensors.Count; i++)
                {
                }
                // CurrentSensor is -1 after the reset above, so this returns without reading until
                // a sensor is chosen.
                ReadCalibSens();
                // Чтение прошло: true, иначе базовый цикл считал бы связь потерянной (CheckConnectAndMessage)
                return true;
            }
            return false;
        }

        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            // If the base class update fails, none of the calibration data is read.
            if (base.UpdateData(cancellationToken) == false)
            {
                return false;
            }
            var date = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetBasaDateCalibr();
            // Years before 2000 count as no calibration date and are shown empty.
            if(date.Year < 2000)
            {
                CalibrBasa_Model.DateTimeCalibr = "";
            }
            else
            {
                    CalibrBasa_Model.DateTimeCalibr = date.ToLongDateString() + " " + date.ToLongTimeString();
            }

            
            // The flag is read once: if a request arrives during this pass while the snapshot was
            // false, it survives for the next pass.
            bool bIsUpdateSit = IsNeedUpdateSettingsBasa;
            for (int i = 0; i < CalibrBasa_Model.CalibrSensors.Count; i++)
            {
                var dataSens = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetBasaChanelData(i);
                if (dataSens == null)
                    return false;
                CalibrBasa_Model.CalibrSensors[i].Amax = dataSens.AdcMaxVal;
                CalibrBasa_Model.CalibrSensors[i].Amin = dataSens.AdcMinVal;
                // A value that IsNumber rejects is shown as a dash instead of its text.
                CalibrBasa_Model.CalibrSensors[i].Measure = Helpers.Helpers.IsNumber(dataSens.constVal) ? dataSens.constVal.ToString() : "——";
                if(bIsUpdateSit)
                {
                    var settings = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetBasaChanelSettings(i);
                    if (settings == null)
                        return false;
                    // Garmonic_Models must hold at least as many entries as the device returns
                    // interval settings.
                    for (int j = 0; j < settings.intervalSettings.Length; j++)
                    {
                        CalibrBasa_Model.CalibrSensors[i].Garmonic_Models[j].KoefB = settings.intervalSettings[j].offset;
                        CalibrBasa_Model.CalibrSensors[i].Garmonic_Models[j].KoefK = settings.intervalSettings[j].koefT;
                    }
                }
            }
            if(bIsUpdateSit)
            {
                IsNeedUpdateSettingsBasa = false;
            }
            for (int i = 0; i < CalibrSensors.Count; i++)
            {
                // A failed signal-level read skips only that sensor, unlike the channel reads,
                // which fail the whole pass.
                var infSens = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetInformationSetnsor(CalibrSensors[i].NumSensor-1);
                if (infSens == null)
                {
                    continue;
                }
                var inf = new Modbus.MemoryMap.MemoryMapDevice.SensorInformation(infSens, 0);
                CalibrSensors[i].LevelSignal = inf.SignalLevel;
            }

            // With no sensors or no selection, only base data and signal levels are refreshed.
            if (CalibrSensors.Count == 0)
            {
                return true;
            }

            if(CurrentSensor < 0)
            {
                return true;
            }

            // Local copies give the rest of the pass one consistent sensor number and list index,
            // even if the selection changes meanwhile.
            var curSens = CurrentSensor;
            var idxCurSens = CurrentIdxSensor;
            // An explicit false from command 5 ends the pass as a success. A null result compares
            // unequal to false, so the reads below still run.
            if (SetCommand(5) == false)
            {
                return true;
            }
            var date1 = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetSensorDateCalibr(curSens);
            if (date1.Year < 2000)
            {
                CalibrSensors[idxCurSens].DateTimeCalibr = "";
            }
            else
            {
                CalibrSensors[idxCurSens].DateTimeCalibr = date1.ToLongDateString() + " " + date1.ToLongTimeString();
            }
            
            for (int i = 0; i < CalibrSensors[idxCurSens].CalibrSensors.Count; i++)
            {
                // A null channel read fails the pass; channels read before it keep their new
                // values.
                var dataSens = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetChanelData(curSens, i);
                if (dataSens == null)
                    return false;
                CalibrSensors[idxCurSens].CalibrSensors[i].Amax = dataSens.AdcMaxVal;
                CalibrSensors[idxCurSens].CalibrSensors[i].Amin = dataSens.AdcMinVal;
                CalibrSensors[idxCurSens].CalibrSensors[i].Measure = dataSens.constVal.ToString();
            }
            // At most one queued request runs per pass, after the data reads, and the queue then
            // returns to CP_GetDataCalibr whatever the command's result.
            switch (CommandData)
            {
                case CommandProtocol.CP_GetParamAndDataCalibr:
                    {
                        // Queued by SetCurrentIdxSensorThread, so a newly selected sensor gets its
                        // coefficients reread.
                        ReadCalibSens();
                        CommandData = CommandProtocol.CP_GetDataCalibr;
                        break;
                    }
                case CommandProtocol.CP_PutParam:
                    {
                        // Requests CP_PutParam, CP_WriteParams, CP_RecoveryLastWrite and
                        // CP_RecoveryFactory map to device commands 1 to 4 in that order.
                        SetCommand(1);
                        CommandData = CommandProtocol.CP_GetDataCalibr;
                        break;
                    }
                case CommandProtocol.CP_WriteParams:
                    {
                        SetCommand(2);
                        CommandData = CommandProtocol.CP_GetDataCalibr;
                        break;
                    }
                case CommandProtocol.CP_RecoveryLastWrite:
                    {
                        SetCommand(3);
                        CommandData = CommandProtocol.CP_GetDataCalibr;
                        break;
                    }
                case CommandProtocol.CP_RecoveryFactory:
                    {
                        SetCommand(4);
                        CommandData = CommandProtocol.CP_GetDataCalibr;
                        break;
                    }
            }

            return true;
        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);
            // FCiC mode is reset on the device after the base update.
            Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).ResetModeFCiC();
        }

        /// <summary>
        /// Loads date, ADC limits, value and per-interval coefficients for both base channels. It
        /// stops at the first channel whose data or settings read is null, leaving earlier channels
        /// updated. The date is shown without the time here, while UpdateData adds the time.
        /// </summary>
        public void ReadCalibBasa()
        {
            var date = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetBasaDateCalibr();
            if (date.Year < 2000)
            {
                CalibrBasa_Model.DateTimeCalibr = "";
            }
            else
            {
                    CalibrBasa_Model.DateTimeCalibr = date.ToLongDateString();
            }
            
            for (int i = 0; i < CalibrBasa_Model.CalibrSensors.Count; i++)
            {
                var dataSens = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetBasaChanelData(i);
                var settings = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetBasaChanelSettings(i);
                if (dataSens == null || settings == null)
                    return;
                CalibrBasa_Model.CalibrSensors[i].Amax = dataSens.AdcMaxVal;
                CalibrBasa_Model.CalibrSensors[i].Amin = dataSens.AdcMinVal;
                CalibrBasa_Model.CalibrSensors[i].Measure = dataSens.constVal.ToString();
                for (int j = 0; j < settings.intervalSettings.Length; j++)
                {
                    CalibrBasa_Model.CalibrSensors[i].Garmonic_Models[j].KoefB = settings.intervalSettings[j].offset;
                    CalibrBasa_Model.CalibrSensors[i].Garmonic_Models[j].KoefK = settings.intervalSettings[j].koefT;
                }
            }

            
        }

        /// <summary>
        /// Walks every listed sensor: selects it on the device, runs command 0, then reads its date
        /// and channel coefficients. IsStartReadDataSens is checked before each step so the walk
        /// can be cut short. A null settings read ends the whole walk, while an explicit false from
        /// command 0 only skips that sensor.
        /// </summary>
        public void ReadCalibSensAllSens()
        {
            
            for (int i = 0; i < CalibrSensors.Count; i++)
            {
                if (IsStartReadDataSens == true)
                {
                    return;
                }
                var numSens = CalibrSensors[i].NumSensor - 1;
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetIdxCurSens((ushort)numSens);
                if (SetCommand(0) == false)
                {
                    continue;
                }
                if (IsStartReadDataSens == true)
                {
                    return;
                }
                var date = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetSensorDateCalibr(numSens);
                if (date.Year < 2000)
                {
                    CalibrSensors[i].DateTimeCalibr = "";
                }
                else
                {
                    CalibrSensors[i].DateTimeCalibr = date.ToLongDateString();
                }

                for (int j = 0; j < CalibrSensors[i].CalibrSensors.Count; j++)
                {
                    if (IsStartReadDataSens == true)
                    {
                        return;
                    }
                    var settings = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetChanelSettings(numSens, j);
                    if (settings == null)
                        return;
                    for (int k = 0; k < settings.intervalSettings.Length; k++)
                    {
                        CalibrSensors[i].CalibrSensors[j].Garmonic_Models[k].KoefB = settings.intervalSettings[k].offset;
                        CalibrSensors[i].CalibrSensors[j].Garmonic_Models[k].KoefK = settings.intervalSettings[k].koefT;
                    }
                }
            }

        }

        /// <summary>
        /// Does the same load as one step of ReadCalibSensAllSens, for the selected sensor only and
        /// without the stop checks. It returns at once when nothing is selected or when command 0
        /// reports false.
        /// </summary>
        public void ReadCalibSens()
        {
            if (CurrentSensor < 0)
            {
                return;
            }
            var curSens = CurrentSensor;
            var idxCurSens = CurrentIdxSensor;
            // The index written comes from the list entry, which equals curSens whenever the
            // CurrentSensor setter found a match.
            Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetIdxCurSens((ushort)(CalibrSensors[idxCurSens].NumSensor - 1));
            if (SetCommand(0) == false)
            {
                return;
            }
            var date = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetSensorDateCalibr(curSens);
            if (date.Year < 2000)
            {
                CalibrSensors[idxCurSens].DateTimeCalibr = "";
            }
            else
            {
                CalibrSensors[idxCurSens].DateTimeCalibr = date.ToLongDateString();
            }
            
            for (int i = 0; i < CalibrSensors[idxCurSens].CalibrSensors.Count; i++)
            {
                var settings = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetChanelSettings(curSens, i);
                if (settings == null)
                    return;
                for (int j = 0; j < settings.intervalSettings.Length; j++)
                {
                    CalibrSensors[idxCurSens].CalibrSensors[i].Garmonic_Models[j].KoefB = settings.intervalSettings[j].offset;
                    CalibrSensors[idxCurSens].CalibrSensors[i].Garmonic_Models[j].KoefK = settings.intervalSettings[j].koefT;
                }
            }
        }

        /// <summary>
        /// Reads the command status until it is not 65535: null if a read fails, true for status 0
        /// and false for any other status. Example: reads of 65535, 65535, 0 give true on the third
        /// read.
        /// </summary>
        public bool? GetResultCommand()
        {
            bool goodCommand = false;
            while (!goodCommand)
            {
                var res = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetSostCommand();
                if (res == null)
                {
                    return null;
                }
                if (res != 65535)
                {
                    return res == 0;
                }
            }
            return false;
        }
        /// <summary>
        /// Holds Mutex_ from writing the command until its status is read. Returns false when the
        /// write fails, otherwise the value from GetResultCommand; Set is reached on both paths.
        /// </summary>
        public bool? SetCommand(ushort command)
        {
            Mutex_.WaitOne();
            bool? res = true;
            if(Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetCommandSens(command) == false)
            {
                res = false;
            }

            if (res == true)
            {
                res = GetResultCommand();
            }
            Mutex_.Set();
            return res;
        }
        /// <summary>
        /// Fire-and-forget: the caller does not wait and the result of SetCommand is discarded.
        /// </summary>
        public void SetCommandThread(ushort command)
        {
            Task t = new Task(() => {
                SetCommand(command);
            });
            t.Start();
        }

        /// <summary>
        /// Runs ReadCalibSensAllSens on a started task without waiting for it.
        /// </summary>
        public void ReadCalibSensAllSensThread()
        {
            Task t = new Task(() =>
            {
                ReadCalibSensAllSens();
            });

            t.Start();
        }
        /// <summary>
        /// Reads CurrentSensor_ when the task runs, not when it is queued. Under Mutex_ it selects
        /// that sensor on the device and queues CP_GetParamAndDataCalibr for the next UpdateData
        /// pass.
        /// </summary>
        public void SetCurrentIdxSensorThread()
        {
            Task t = new Task(() =>
            {
                Mutex_.WaitOne();
                Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).SetIdxCurSens((ushort)CurrentSensor_);
                CommandData = CommandProtocol.CP_GetParamAndDataCalibr;
                Mutex_.Set();
            });

            t.Start();
        }
    }
}
