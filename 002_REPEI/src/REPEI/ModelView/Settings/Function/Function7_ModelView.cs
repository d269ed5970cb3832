using Modbus.MemoryMap.MemoryMapDevice;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using REPEI.Model;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace REPEI.ModelView.Settings.Function
{
    internal class Function7_ModelView : BaseModelView
    {
        public static RepeyIdUst[] ListEnumSettings =
        {
        RepeyIdUst.BFSW_SETID_V701,
        RepeyIdUst.BFSW_SETID_DTA_TEPL_RAZGON,
        RepeyIdUst.BFSW_SETID_TTEPL_RAZGON,
        RepeyIdUst.BFSW_SETID_V816
        };

        public ObservableCollection<Setting_Model> Settings { get; set; } = new ObservableCollection<Setting_Model>();

        public bool IsHaveSign
        {
            get { return IsHaveSign_; }
            set
            {
                IsHaveSign_= value;
                NotifyPropertyChanged("IsHaveSign");
            }
        }
        private bool IsHaveSign_ = true;

        private readonly object _collectionOfObjectsSync = new object();

        public Function7_ModelView()
        {
#if !TEST_PROG && !EMUL_8_STATES
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
            });
#endif
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {
                if (Settings.Count == 0)
                {
                    for (int i = 0; i < ListEnumSettings.Length; i++)
                    {
                        Modbus.MemoryMap.MemoryMapDevice.Settings settings = RepeyUst.Instance.GetSetting((int)ListEnumSettings[i]);
                        Settings.Add(new Setting_Model((int)ListEnumSettings[i], (int)settings.groupID, "",
                            settings.LongName,
                            0, settings.Divider,
                            (short)settings.AddrMb, settings.Dimension, (EnumUstType)settings.TypeUst, settings.NumBit)
                        { min_ = settings.Min, max_ = settings.Max }
                        );
                    }
                }

                int[]? usts = Global.modbusClient.GetMemMap().GetUstsCons(RepeyUst.ALG_SETTINGS_7);
                if (usts == null)
                {
                    return false;
                }

                for (int i = 0; i < usts.Length; i++)
                {
                    for (int s = 0; s < ListEnumSettings.Length; s++)
                    {
                        if (RepeyUst.ALG_SETTINGS_7[i] == ListEnumSettings[s])
                        {
                            Settings[s].Value = usts[i];
                        }
                    }
                }

                bool[]? boolUsts = Global.modbusClient.GetMemMap().GetUstsConsBool(RepeyUst.ALG_SETTINGS_BOOL);
                if (boolUsts == null)
                {
                    return false;
                }

                for (int i = 0; i < boolUsts.Length; i++)
                {
                    for (int s = 0; s < ListEnumSettings.Length; s++)
                    {
                        if (RepeyUst.ALG_SETTINGS_BOOL[i] == ListEnumSettings[s])
                        {
                            Settings[s].Value = boolUsts[i] ? 1 : 0;
                        }
                    }
                }
            }
            return true;
        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
#if TEST_PROG && !TEST_200STATE && !TEST_200STATE
            Thread.Sleep(200);
#endif
#if !TEST_PROG || TEST_200STATE
            base.UpdateCurrentModel(cancellationToken);

            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap().ApplyUsts();
                Thread.Sleep(2500);
                Global.IsWaitSetUst = false;
            }
            Settings_ModelView.IsNeedSaveSettings = false;
#endif
        }
    }
}
