using Modbus.MemoryMap;
using Modbus.MemoryMap.MemoryMapDevice;
using REPEI.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace REPEI.ModelView.Settings
{
    internal class InfoAkbs_ModelView : BaseModelView
    {
        public static RepeyIdUst[] ListEnumSettings = {};

        public ObservableCollection<InfoAkbs_Model> Akbs { get; set; } = new ObservableCollection<InfoAkbs_Model>();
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

        public InfoAkbs_ModelView()
        {
#if !TEST_PROG && !EMUL_8_STATES
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Akbs, _collectionOfObjectsSync);
            });
#endif
        }

        public override void Preload()
        {
            Akbs.Clear();
            for (int i = 0; i < 17; i++)
            {
                Akbs.Add(new InfoAkbs_Model(i + 1));
            }
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {
                if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
                {
                    object? countAkbs = Global.modbusClient.GetMemMap().GetUstObj((int)RepeyIdUst.BFSW_SETID_NA);
                    if (countAkbs == null) return false;
                    int count = (int)countAkbs;

                    if (Akbs.Count != count)
                    {
                        Akbs.Clear();
                        for (int i = 0; i < count; i++)
                        {
                            Akbs.Add(new InfoAkbs_Model(i + 1));
                        }
                    }

                    for (int i = 0; i < count; i++)
                    {
                        Akbs[i].NameAkb = Global.modbusClient.GetMemMap().GetNameAkk(i);
                    }

                    DateTime[]? dates = Global.modbusClient.GetMemMap().GetDateTimeAkks(count);
                    if (dates == null) return false;

                    for (int i = 0; i < count; i++)
                    {
                        if (dates[i].Year >= 2000)
                            Akbs[i].DateTimeAkb = dates[i];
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

        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            if (!base.UpdateData(cancellationToken))
                return false;

            object? countAkbs = Global.modbusClient.GetMemMap().GetUstObj((int)RepeyIdUst.BFSW_SETID_NA);
            if (countAkbs == null)
                return false;
            int count = (int)countAkbs;

            bool IsSuccess = true;
            if (Akbs.Count != count)
            {
                IsSuccess = UpdateSettings(cancellationToken);
            }
            return IsSuccess;
        }

        public void CopyDataInAllAkb(int MainAkb)
        {
            int iMainAkb = MainAkb - 1;
            for (int i = 0; i < Akbs.Count(); i++)
            {
                if (i != iMainAkb)
                {
                    Akbs[i].DateTimeAkbView = Akbs[iMainAkb].DateTimeAkb.ToString("yyyy/MM/dd");
                    Akbs[i].NameAkbView = Akbs[iMainAkb].NameAkb;
                }
            }
        }
    }
}
