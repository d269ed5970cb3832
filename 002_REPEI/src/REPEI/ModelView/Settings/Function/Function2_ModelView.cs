/*
 * Presents a second group of device settings as rows and refreshes their values from the Modbus
 * memory map. On the first UpdateSettings call the rows are created in ListEnumSettings order,
 * using each id's descriptor. Every call then reads the ALG_SETTINGS_2 values one address at a
 * time, followed by the boolean settings, without checking the serial port. All writes to Settings
 * happen inside the lock that WPF binding is told to share. UpdateCurrentModel handles a pending
 * save by applying settings to the device.
 */
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using Param = ModbusLib.ModbusClient.MemoryMapDevice.Param;
using Modbus.ModbusClient;
using NLog;
using REPEI.Model;
using REPEI.ModelView;
using REPEI.View.Settings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace REPEI.ModelView.Settings.Function
{
    class Function2_ModelView : BaseModelView
    {
        /// <summary>
        /// Settings[j] always describes ListEnumSettings[j], because rows are added in that order
        /// and never reordered here.
        /// </summary>
        public ObservableCollection<Setting_Model> Settings { get; set; } = new ObservableCollection<Setting_Model>();
        public bool IsHaveSign
        {
            // Defaults to true, and every set raises a notification even when the value does not
            // change.
            get { return IsHaveSign_; }
            set
            {
                IsHaveSign_ = value;
                NotifyPropertyChanged("IsHaveSign");
            }
        }

        private bool IsHaveSign_ = true;
        private readonly object _collectionOfObjectsSync = new object();

        public Function2_ModelView()
        {
            // Deferred to the UI dispatcher. Once it runs, bindings take _collectionOfObjectsSync
            // before reading Settings, so the locked changes in UpdateSettings can come from
            // another thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
            }));
        }


        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {
                // Rows are created only once, and later calls only overwrite Value.
                if (Settings.Count == 0)
                {
                    for (int i = 0; i < ListEnumSettings.Length; i++)
                    {

                        MemoryMapDevice.Settings settingsEdit = ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeyUst.Instance.GetSetting((int)ListEnumSettings[i]);
                        Settings.Add(new Setting_Model((int)ListEnumSettings[i], (int)settingsEdit.groupID, "", settingsEdit.LongName, 0, settingsEdit.Divider, (short)settingsEdit.AddrMb, settingsEdit.Dimension, (EnumUstType)settingsEdit.TypeUst, settingsEdit.NumBit)
                        {
                            min_ = settingsEdit.Min,
                            max_ = settingsEdit.Max
                        });
                    }
                }
                // Uses the per-address read, unlike the batched reads elsewhere. The result must
                // be no longer than ALG_SETTINGS_2, because it is indexed in step with it.
                int[] usts = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsConsReadEachAddr(Param.RepeyUst.ALG_SETTINGS_2);
                // A null result returns false before any row is touched.
                if (usts == null) return false;
                for (int i = 0; i < usts.Length; i++)
                {
                    for (int j = 0; j < ListEnumSettings.Length; j++)
                    {
                        // For example, if ALG_SETTINGS_2[2] equals ListEnumSettings[5], usts[2]
                        // becomes Settings[5].Value. Ids that match nothing are ignored.
                        if (Param.RepeyUst.ALG_SETTINGS_2[i] == ListEnumSettings[j])
                        {
                            Settings[j].Value = usts[i];
                        }
                    }
                }

                bool[] boolUsts = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsConsBool(Param.RepeyUst.ALG_SETTINGS_BOOL);
                // Returning false here leaves the integer values from this call already written.
                if (boolUsts == null) return false;
                for (int i = 0; i < boolUsts.Length; i++)
                {
                    for (int j = 0; j < ListEnumSettings.Length; j++)
                    {
                        if (Param.RepeyUst.ALG_SETTINGS_BOOL[i] == ListEnumSettings[j])
                        {
                            // Because this pass runs last, an id found in both lists keeps the
                            // boolean result as 1 or 0.
                            Settings[j].Value = boolUsts[i] ? 1 : 0;
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Changing this order changes which row each value lands in.
        /// </summary>
        public static RepeyIdUst[] ListEnumSettings = new RepeyIdUst[] {
            RepeyIdUst.BFSW_SETID_IRAZRIAD,
            RepeyIdUst.BFSW_SETID_IPODZ,
            RepeyIdUst.BFSW_SETID_TPODZ,
            RepeyIdUst.BFSW_SETID_TZAR,
            RepeyIdUst.BFSW_SETID_IZAR_MAKS,
            RepeyIdUst.BFSW_SETID_TZAR_MAKS,
            RepeyIdUst.BFSW_SETID_V805,
            RepeyIdUst.BFSW_SETID_KP_IAB_MAKS,
            RepeyIdUst.BFSW_SETID_TKP_IAB,
            RepeyIdUst.BFSW_SETID_V807,
            RepeyIdUst.BFSW_SETID_V401
        };

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);

            // The flag is reset before the apply, so one request triggers one ApplyUsts call here.
            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ApplyUsts();
                // Keeps IsWaitSetUst true for 2500 ms after ApplyUsts returns, and blocks this
                // thread meanwhile.
                System.Threading.Thread.Sleep(2500);
                Global.IsWaitSetUst = false;


            }
            // Ensures the flag is false on exit, which also discards a request set during the
            // wait.
            Settings_ModelView.IsNeedSaveSettings = false;
        }
    }
}
