/*
 * A settings page with no settings of its own, since Settings is never filled here and
 * ListEnumSettings is empty; its polling step runs the base update and then, like DOut_ModelView,
 * performs any pending apply raised through Settings_ModelView.IsNeedSaveSettings.
 */
using Modbus.MemoryMap;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using ModbusLib;
using REPEI.Model;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;

namespace REPEI.ModelView.Settings
{
    class Functions_ModelView : BaseModelView
    {
        public static MemoryMapDevice.RepeyIdUst[] ListEnumSettings =  { };

        public bool IsHaveSign
        {
            get { return IsHaveSign_; }
            set { IsHaveSign_ = value; NotifyPropertyChanged("IsHaveSign"); }
        }
        private bool IsHaveSign_ = true;
        public ObservableCollection<Setting_Model> Settings { get; set; } = new ObservableCollection<Setting_Model>();
        private readonly object _collectionOfObjectsSync = new object();
        public Functions_ModelView()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
            }));
        }
        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);

            // The request is cleared before ApplyUsts, and Global.IsWaitSetUst stays true for the
            // call plus a blocking 2500 ms pause; the flag is cleared again afterwards in every
            // case.
            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap().ApplyUsts();
                Thread.Sleep(2500);
                Global.IsWaitSetUst = false;
            }
            Settings_ModelView.IsNeedSaveSettings = false;
        }
    }
}
