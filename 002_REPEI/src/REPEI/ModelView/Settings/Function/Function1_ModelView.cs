/*
 * Shows a fixed set of device settings as rows and fills their values from the Modbus memory map.
 * UpdateSettings builds the rows once from the descriptor looked up for each id in
 * ListEnumSettings. Then, only while the serial transport is open, it copies one batch of integer
 * values and one batch of boolean values into the matching rows. Every change to Settings happens
 * under _collectionOfObjectsSync, the lock the constructor registers with WPF binding.
 * UpdateCurrentModel pushes pending settings to the device when the save flag is raised.
 */
using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using Param = ModbusLib.ModbusClient.MemoryMapDevice.Param;
using Modbus.ModbusClient;
using NLog;
using REPEI.Model;
using REPEI.ModelView;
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
    class Function1_ModelView : BaseModelView
    {
        /// <summary>
        /// Rows follow the order of ListEnumSettings, and UpdateSettings relies on it by writing
        /// the value for ListEnumSettings[j] into Settings[j].
        /// </summary>
        public ObservableCollection<Setting_Model> Settings { get; set; } = new ObservableCollection<Setting_Model>();

        /// <summary>
        /// Starts as true, and the setter raises a change notification on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsHaveSign
        {
            get { return IsHaveSign_; }
            set
            {
                IsHaveSign_ = value;
                NotifyPropertyChanged("IsHaveSign");
            }
        }

        private bool IsHaveSign_ = true;
        private readonly object _collectionOfObjectsSync = new object();


        /// <summary>
        /// The registration is queued on the UI dispatcher, so bindings do not take the lock until
        /// it runs. After that, WPF locks _collectionOfObjectsSync when it reads Settings, which
        /// lets UpdateSettings change the collection off the UI thread.
        /// </summary>
        public Function1_ModelView()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
            }));
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {
                // Rows are built only on the first call, and later calls only refresh values.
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
                // When the port is closed, nothing is read and the method still returns true, so
                // the rows keep their previous values.
                if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.SerialIsOpen())
                {
                    // The result is indexed in step with ALG_SETTINGS_1, so it must be no longer
                    // than that list.
                    int[] usts = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(Param.RepeyUst.ALG_SETTINGS_1);
                    // A failed read returns false before any row is changed.
                    if (usts == null) return false;
                    for (int i = 0; i < usts.Length; i++)
                    {
                        for (int j = 0; j < ListEnumSettings.Length; j++)
                        {
                            // Ids that are absent from ListEnumSettings are skipped. For example,
                            // if ALG_SETTINGS_1[4] equals ListEnumSettings[7], usts[4] is stored
                            // in Settings[7].
                            if (Param.RepeyUst.ALG_SETTINGS_1[i] == ListEnumSettings[j])
                            {
                                Settings[j].Value = usts[i];
                            }
                        }
                    }

                    bool[] boolUsts = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsConsBool(Param.RepeyUst.ALG_SETTINGS_BOOL);
                    // Returning false here comes after the integer values were already written, so
                    // the rows can hold a partial refresh.
                    if (boolUsts == null) return false;
                    for (int i = 0; i < boolUsts.Length; i++)
                    {
                        for (int j = 0; j < ListEnumSettings.Length; j++)
                        {
                            if (Param.RepeyUst.ALG_SETTINGS_BOOL[i] == ListEnumSettings[j])
                            {
                                // The boolean pass runs second, so an id that is in both lists
                                // ends up with 1 or 0 from the flag read.
                                Settings[j].Value = boolUsts[i] ? 1 : 0;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The order sets both the row order and the index used for matching, so inserting or
        /// moving an id moves its row.
        /// </summary>
        public static RepeyIdUst[] ListEnumSettings = new RepeyIdUst[] {
            RepeyIdUst.BFSW_SETID_UAB_MIN,
            RepeyIdUst.BFSW_SETID_TAB_GLUB_RAZRIAD,
            RepeyIdUst.BFSW_SETID_V801,
            RepeyIdUst.BFSW_SETID_UAB_MAKS,
            RepeyIdUst.BFSW_SETID_UAB_MAKS_ZAR,
            RepeyIdUst.BFSW_SETID_TAB_PERENAPR,
            RepeyIdUst.BFSW_SETID_V802,
            RepeyIdUst.BFSW_SETID_KP_UAB_MAKS,
            RepeyIdUst.BFSW_SETID_TKP_UAB,
            RepeyIdUst.BFSW_SETID_V803,
            RepeyIdUst.BFSW_SETID_V101,
            RepeyIdUst.BFSW_SETID_UPODZ,
            RepeyIdUst.BFSW_SETID_DUAB_MAKS,
            RepeyIdUst.BFSW_SETID_TTK_SIGN,
            RepeyIdUst.BFSW_SETID_KTEMP_KOMP,
            RepeyIdUst.BFSW_SETID_TKOMP_NIZ_STOP,
            RepeyIdUst.BFSW_SETID_TKOMP_NIZ,
            RepeyIdUst.BFSW_SETID_TKOMP_VERH,
            RepeyIdUst.BFSW_SETID_TKOMP_VERH_STOP,
            RepeyIdUst.BFSW_SETID_V804
        };

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);

            // The flag is cleared before the apply, so one request leads to one ApplyUsts call
            // here.
            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ApplyUsts();
                // Blocks the calling thread for 2500 ms while IsWaitSetUst stays raised, so code
                // checking that flag sees the wait for the whole period.
                System.Threading.Thread.Sleep(2500);
                Global.IsWaitSetUst = false;
            }
            // Leaves the flag cleared whichever branch ran, which also drops a request raised
            // during the 2500 ms wait.
            Settings_ModelView.IsNeedSaveSettings = false;
        }

    }
}
