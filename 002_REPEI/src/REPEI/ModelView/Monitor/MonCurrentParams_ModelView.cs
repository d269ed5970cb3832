/*
 * Keeps two flat lists for the current-parameters screen: binary signals (PO) and analog values
 * (AOS). The constructor builds both lists once, in a fixed layout. Each UpdateData call then
 * overwrites their values from the device memory map by position, so the build order and the read
 * order must stay in step.
 */
using Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClient;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using REPEI.Dictionary;
using REPEI.Helpers;
using REPEI.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace REPEI.ModelView.Monitor
{
    internal class MonCurrentParams_ModelView : BaseModelView
    {
        public MonCurrentParams_ModelView()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(DOS, _collectionOfObjectsSync);
            }), new object[0]);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(PO, _collectionOfObjectsSync);
            }), new object[0]);
            InitSignalLists();
        }

        /// <summary>
        /// PO holds every RepeySignsDO entry first, at indices 0 to n-1, then the RepeySignsPO
        /// entries, and UpdateData depends on that split. AOS holds 22 general values, with 19 to
        /// 21 hidden, followed by 120 per-battery values.
        /// </summary>
        private void InitSignalLists()
        {
            var signList = RepeySignsDO.Instance.GetSignList();
            for (var i = 0; i < signList.Length; i++)
            {
                PO.Add(new SignalDO_Model(i, false, signList[i].GetNameForView, false)
                {
                    IsVisible = signList[i].IsView
                });
            }

            var poSignList = RepeySignsPO.Instance.GetSignList();
            for (var i = 0; i < poSignList.Length; i++)
            {
                PO.Add(new SignalDO_Model(i, false, poSignList[i].GetNameForView, true)
                {
                    IsVisible = poSignList[i].IsView
                });
            }

            for (var i = 0; i < 22; i++)
            {
                var isVisible = i != 19 && i != 20 && i != 21;
                AOS.Add(new AOS_Model("", RepeyDictionaryDefs.Instance.NameAosAB[(bfsw_AnalogOutputSignalID)i], i, false)
                {
                    IsVisible = isVisible
                });
            }

            for (var i = 0; i < 120; i++)
            {
                AOS.Add(new AOS_Model("", RepeyDictionaryDefs.Instance.NameAosAkk[(bfsw_AnalogOutputSignalIDAkk)i], i, true)
                {
                    IsVisible = true
                });
            }
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            return base.UpdateSettings(cancellationToken);
        }

        /// <summary>
        /// Each DO bit is written only when KiwiBosId maps its signal ID to a PO index, and bits
        /// without a mapping are skipped. For example, if bit i maps to 5, then PO[5] takes dos[i].
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            var dos = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDOS();
            if (dos == null)
            {
                return false;
            }

            for (var i = 0; i < dos.Length; i++)
            {
                var signalId =
                    (bfsw_BinaryOutputSignalID)i;
                if (!RepeySignsDO.KiwiBosId.ContainsKey(signalId))
                {
                    continue;
                }

                var id = (int)RepeySignsDO.KiwiBosId[signalId];
                PO[id].Value = dos[i];
            }

            var poList = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetPO();
            if (poList == null)
            {
                return false;
            }

            var length = RepeySignsDO.Instance.GetSignList().Length;
            // PO entries past the DO block take poList in order, so PO[length + k] takes
            // poList[k].
            for (var j = length; j < PO.Count; j++)
            {
                PO[j].Value = poList[j - length];
            }

            var aosSecondary = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();
            var aosSecondaryAkk = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondaryAkk();
            // Нет ответа прибора: как при прочих чтениях - false (AddRange(null) бросал исключение и обрывал опрос)
            if (aosSecondary == null || aosSecondaryAkk == null)
            {
                return false;
            }
            // The general values come first and the per-battery values after them, which matches
            // the AOS layout. Values are shown with up to three decimals, so 12.34567 becomes
            // "12.346", and a non-number is shown as a dash.
            List<float> list = new();
            list.AddRange(aosSecondary);
            list.AddRange(aosSecondaryAkk);

            for (var l = 0; l < list.Count; l++)
            {
                AOS[l].Value = Helpers.Helpers.IsNumber(list[l]) ? list[l].ToString("0.###") : "——";
            }

            return true;
        }

        public ObservableCollection<AOS_Model> AOS { get; set; } = new();

        public ObservableCollection<SignalDO_Model> DOS { get; set; } = new();

        public ObservableCollection<SignalDO_Model> PO { get; set; } = new();

        private readonly object _collectionOfObjectsSync = new object();
    }
}
