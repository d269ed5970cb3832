/*
 * Presents a third group of device settings as rows and keeps their values in step with the Modbus
 * memory map. UpdateSettings first creates one row per id in ListEnumSettings, using the
 * descriptor looked up for that id. It then does a batched integer read of ALG_SETTINGS_3 and a
 * boolean read, matching each value to its row by id. The open state of the serial port is not
 * checked. Collection changes are made under the lock that the constructor hands to WPF binding,
 * and UpdateCurrentModel applies settings when a save is pending.
 */
using Modbus;
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using Param = ModbusLib.ModbusClient.MemoryMapDevice.Param;
using Modbus.ModbusClient;
using NLog;
using REPEI;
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
    class Function3_ModelView : BaseModelView
    {
        /// <summary>
        /// Row order equals ListEnumSettings order, and the value matching in UpdateSettings
        /// indexes rows by that position.
        /// </summary>
        public ObservableCollection<Setting_Model> Settings { get; set; } = new ObservableCollection<Setting_Model>();
        public bool IsHaveSign
        {
            // The initial value is true, and the setter notifies on every write, including writes
            // of the same value.
            get { return IsHaveSign_; }
            set
            {
                IsHaveSign_ = value;
                NotifyPropertyChanged("IsHaveSign");
            }
        }

        private bool IsHaveSign_ = true;
        private readonly object _collectionOfObjectsSync = new object();

        public Function3_ModelView()
        {
            // Queued onto the UI dispatcher, after which WPF reads Settings only while holding
            // _collectionOfObjectsSync. That is what allows UpdateSettings to mutate the
            // collection away from the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
            }));
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {
                // Only the first call builds rows, and subsequent calls just update their values.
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
                // The returned array is walked alongside ALG_SETTINGS_3, so its length must not
                // exceed that list's.
                int[] usts = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(Param.RepeyUst.ALG_SETTINGS_3);
                // On a null read, false is returned before any value changes.
                if (usts == null) return false;
                for (int i = 0; i < usts.Length; i++)
                {
                    for (int j = 0; j < ListEnumSettings.Length; j++)
                    {
                        // For example, ALG_SETTINGS_3[1] equal to ListEnumSettings[3] puts usts[1]
                        // into Settings[3]. Ids without a match are skipped.
                        if (Param.RepeyUst.ALG_SETTINGS_3[i] == ListEnumSettings[j])
                        {
                            Settings[j].Value = usts[i];
                        }
                    }
                }

                bool[] boolUsts = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsConsBool(Param.RepeyUst.ALG_SETTINGS_BOOL);
                // A failure at this point returns false with this call's integer values already
                // stored.
                if (boolUsts == null) return false;
                for (int i = 0; i < boolUsts.Length; i++)
                {
                    for (int j = 0; j < ListEnumSettings.Length; j++)
                    {
                        if (Param.RepeyUst.ALG_SETTINGS_BOOL[i] == ListEnumSettings[j])
                        {
                            // Runs after the integer pass, so for an id present in both lists the
                            // 1 or 0 from the flag read wins.
                            Settings[j].Value = boolUsts[i] ? 1 : 0;
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// This order defines the row positions, so moving or inserting an id shifts where its
        /// value is stored.
        /// </summary>
        public static RepeyIdUst[] ListEnumSettings = new RepeyIdUst[] {
            RepeyIdUst.BFSW_SETID_V301,
            RepeyIdUst.BFSW_SETID_TSHKAF_MIN,
            RepeyIdUst.BFSW_SETID_V808,
            RepeyIdUst.BFSW_SETID_TSHKAF_MAKS_1,
            RepeyIdUst.BFSW_SETID_TSHKAF_SIGN,
            RepeyIdUst.BFSW_SETID_V809,
            RepeyIdUst.BFSW_SETID_V302,
            RepeyIdUst.BFSW_SETID_TSHKAF_MAKS_2,
            RepeyIdUst.BFSW_SETID_V810,
            RepeyIdUst.BFSW_SETID_V303,
            RepeyIdUst.BFSW_SETID_TPOMESHCH_MIN,
            RepeyIdUst.BFSW_SETID_TPOMESHCH_MAKS,
            RepeyIdUst.BFSW_SETID_TPOMESHCH_SIGN,
            RepeyIdUst.BFSW_SETID_V811,
            RepeyIdUst.BFSW_SETID_V812
        };


        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);

            // The flag is cleared first, so a single request produces a single ApplyUsts call
            // here.
            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ApplyUsts();
                // The calling thread sleeps 2500 ms while IsWaitSetUst remains true, so anything
                // polling that flag sees the wait for that span.
                System.Threading.Thread.Sleep(2500);
                Global.IsWaitSetUst = false;


            }
            // The flag is false on exit either way, and a request raised during the sleep is
            // dropped.
            Settings_ModelView.IsNeedSaveSettings = false;
        }
    }
}
