/*
 * Shows and polls the settings and states of two digital outputs. On its first run, UpdateSettings
 * builds six signal slots and seven Setting_Model entries per output from the setting
 * descriptions. It then reads one byte block from the device and fills both outputs from it.
 * UpdateData reads the two current output states into Do1 and Do2. UpdateCurrentModel also carries
 * out a pending apply raised through Settings_ModelView.IsNeedSaveSettings.
 */
using Modbus.MemoryMap;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using ModbusLib;
using REPEI.Model;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace REPEI.ModelView.Settings
{
    class DOut_ModelView : BaseModelView
    {
        /// <summary>
        /// Order matters because UpdateSettings fills Settings1 by position: indices 0 to 3 from
        /// the four flags, 4 and 5 from the two times, and 6 from the name.
        /// </summary>
        public static MemoryMapDevice.RepeyIdUst[] ListEnumSettings1 = { MemoryMapDevice.RepeyIdUst.SETID_DO1_LOG, MemoryMapDevice.RepeyIdUst.SETID_DO1_DELAY, MemoryMapDevice.RepeyIdUst.SETID_DO1_VOZVR, MemoryMapDevice.RepeyIdUst.SETID_DO1_INV, MemoryMapDevice.RepeyIdUst.SETID_DO1_T_DELAY, MemoryMapDevice.RepeyIdUst.SETID_DO1_T_VOZVR, MemoryMapDevice.RepeyIdUst.SETID_DO1_NAME };
        /// <summary>
        /// Same layout for the second output, feeding Settings2.
        /// </summary>
        public static MemoryMapDevice.RepeyIdUst[] ListEnumSettings2 = { MemoryMapDevice.RepeyIdUst.SETID_DO2_LOG, MemoryMapDevice.RepeyIdUst.SETID_DO2_DELAY, MemoryMapDevice.RepeyIdUst.SETID_DO2_VOZVR, MemoryMapDevice.RepeyIdUst.SETID_DO2_INV, MemoryMapDevice.RepeyIdUst.SETID_DO2_T_DELAY, MemoryMapDevice.RepeyIdUst.SETID_DO2_T_VOZVR, MemoryMapDevice.RepeyIdUst.SETID_DO2_NAME };
        public ObservableCollection<SignalForDo_Model> ListSignals { get; set; } = new ObservableCollection<SignalForDo_Model>();
        /// <summary>
        /// Six signal id slots per output, created on the first UpdateSettings call.
        /// </summary>
        public ObservableCollection<SignalForDo_Model> signalForDo1 { get; set; } = new ObservableCollection<SignalForDo_Model>();
        public ObservableCollection<SignalForDo_Model> signalForDo2 { get; set; } = new ObservableCollection<SignalForDo_Model>();
        public ObservableCollection<Setting_Model> Settings1 { get; set; } = new ObservableCollection<Setting_Model>();
        public ObservableCollection<Setting_Model> Settings2 { get; set; } = new ObservableCollection<Setting_Model>();
        private int sostSign_;
        private readonly object _collectionOfObjectsSync = new object();

        public int SostSign
        {
            get
            {
                return sostSign_;
            }
            set
            {
                sostSign_ = value;
                NotifyPropertyChanged("SostSign");
            }
        }
        private bool do1Val_;
        private bool do2Val_;


        public bool Do1
        {
            get
            {
                return do1Val_;
            }
            set
            {
                do1Val_ = value;
                NotifyPropertyChanged("Do1");
            }
        }

        public bool Do2
        {
            get
            {
                return do2Val_;
            }
            set
            {
                do2Val_ = value;
                NotifyPropertyChanged("Do2");
            }
        }

        /// <summary>
        /// Enables cross-thread binding for the four collections the polling thread fills, all
        /// sharing one lock; BeginInvoke queues the calls, so they run after the constructor
        /// returns.
        /// </summary>
        public DOut_ModelView()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(signalForDo1, _collectionOfObjectsSync);
            }));
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(signalForDo2, _collectionOfObjectsSync);
            }));
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Settings1, _collectionOfObjectsSync);
            }));
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Settings2, _collectionOfObjectsSync);
            }));
            SignalForDo_Model.LoadMainMenu();
        }
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {

            byte[] settingsDO_Byte;
            // Taking the same lock that binding synchronization uses keeps views from reading the
            // collections while they are built or filled.
            lock (_collectionOfObjectsSync)
            {
                // An empty signalForDo1 marks the first run; all four collections are built in
                // this one branch, so this single check covers them.
                if (signalForDo1.Count == 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        signalForDo1.Add(new SignalForDo_Model());
                        signalForDo2.Add(new SignalForDo_Model());
                    }
                    Settings1.Clear();
                    Settings2.Clear();
                    for (int i = 0; i < ListEnumSettings1.Length; i++)
                    {
                        var item = ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeyUst.Instance.GetSetting((int)ListEnumSettings1[i]);
                        // Each entry takes LongName, Divider, AddrMb, Dimension, TypeUst, NumBit,
                        // Min and Max from the RepeyUst description for its id.
                        Settings1.Add(new Setting_Model((int)ListEnumSettings1[i], (int)item.groupID, "", item.LongName, 101, item.Divider, (short)item.AddrMb, item.Dimension, (EnumUstType)item.TypeUst, item.NumBit) { min_ = item.Min, max_ = item.Max });
                    }
                    for (int i = 0; i < ListEnumSettings2.Length; i++)
                    {
                        var item = ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeyUst.Instance.GetSetting((int)ListEnumSettings2[i]);
                        Settings2.Add(new Setting_Model((int)ListEnumSettings2[i], (int)item.groupID, "", item.LongName, 101, item.Divider, (short)item.AddrMb, item.Dimension, (EnumUstType)item.TypeUst, item.NumBit) { min_ = item.Min, max_ = item.Max });
                    }
                }

                // With the port closed the current values stay as they are and the method still
                // reports success.
                if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
                {

                    settingsDO_Byte = Global.modbusClient.GetMemMap().GetSettingsDO();

                    // A failed read returns false before any value changes.
                    if (settingsDO_Byte == null)
                        return false;
                    // One block holds both outputs: the first is parsed from offset 0 and the
                    // second from offset 114.
                    settingsDO settings = new settingsDO(settingsDO_Byte, 0);
                    // Each flag becomes 1 or 0 for the numeric Setting_Model value.
                    Settings1[0].Value = (settings.flags[0] == true ? 1 : 0);
                    Settings1[1].Value = (settings.flags[1] == true ? 1 : 0);
                    Settings1[2].Value = (settings.flags[2] == true ? 1 : 0);
                    Settings1[3].Value = (settings.flags[3] == true ? 1 : 0);
                    Settings1[4].Value = (settings.timeDelay);
                    Settings1[5].Value = (settings.timeVozvr);
                    Settings1[6].StringValue = (settings.nameDo);
                    // Each signal id goes to the slot with the same index among the six created
                    // above.
                    for (int i = 0; i < settings.idSigns.Length; i++)
                    {
                        signalForDo1[i].IdSign = (int)settings.idSigns[i];
                    }
                    settingsDO settings2 = new settingsDO(settingsDO_Byte, 114);
                    Settings2[0].Value = (settings2.flags[0] == true ? 1 : 0);
                    Settings2[1].Value = (settings2.flags[1] == true ? 1 : 0);
                    Settings2[2].Value = (settings2.flags[2] == true ? 1 : 0);
                    Settings2[3].Value = (settings2.flags[3] == true ? 1 : 0);
                    Settings2[4].Value = (settings2.timeDelay);
                    Settings2[5].Value = (settings2.timeVozvr);
                    Settings2[6].StringValue = (settings2.nameDo);
                    for (int i = 0; i < settings2.idSigns.Length; i++)
                    {
                        signalForDo2[i].IdSign = (int)settings2.idSigns[i];
                    }
                }
            }
            return true;
        }
        protected override bool UpdateData(CancellationToken cancellationToken)
        {

            // Needs at least two states: element 0 is output 1 and element 1 is output 2. Null or
            // a shorter array gives false and leaves Do1 and Do2 unchanged.
            bool[] value = Global.modbusClient.GetMemMap().GetDO();
            if (value != null && value.Length >= 2)
            {
                Do1 = value[0];
                Do2 = value[1];
            }
            else
                return false;
            return true;
        }
        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);

            // A pending apply, e.g. from ConfigSensor_ModelView.ApplySettings, is handled here.
            // The flag is cleared first, then Global.IsWaitSetUst stays true during ApplyUsts and
            // a 2500 ms pause. That pause blocks this thread and ignores cancellationToken.
            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap().ApplyUsts();
                Thread.Sleep(2500);
                Global.IsWaitSetUst = false;
            }
            // The flag ends every cycle false, whether or not an apply ran.
            Settings_ModelView.IsNeedSaveSettings = false;
        }
    }
}
