using Modbus.MemoryMap.MemoryMapDevice;
using REPEI.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace REPEI.ModelView.Oscillograph
{
    /// <summary>
    /// Список осциллограмм устройства (Oscillograms_View): количество и список читаются из
    /// устройства, пока вкладка видна; на время скачивания опрос приостанавливается.
    /// </summary>
    internal class Oscillograms_ModelView : BaseModelView
    {
        /// <summary>
        /// Осциллограммы в порядке списка устройства. IdxOsc - позиция в списке с 1 (по ней
        /// Oscillograms_View берёт элемент), IdOsc - индекс в устройстве с 0 (имя файла /OSC/nnnn.cff).
        /// </summary>
        public ObservableCollection<Oscillogramm_Model> Oscillograms { get; } = new ObservableCollection<Oscillogramm_Model>();

        /// <summary>
        /// Пока идёт скачивание, список не перечитывается, чтобы позиции в нём не сдвинулись.
        /// </summary>
        public bool IsPauseUpdate { get; set; }

        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// Количество осциллограмм при последнем чтении списка; -1 - список ещё не читался.
        /// </summary>
        private int lastCount = -1;

        public Oscillograms_ModelView()
        {
            TimeDelaRequesDelay = 1000;
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Oscillograms, _collectionOfObjectsSync);
            }));
        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            // Каждый показ вкладки перечитывает список заново.
            lastCount = -1;
            base.UpdateCurrentModel(cancellationToken);
        }

        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            if (IsPauseUpdate)
                return true;

            var mm = Global.modbusClient.GetMemMap();
            ushort? count = mm.ReadCountOscill();
            if (count == null)
                return false;
            // Список перечитывается, только когда изменилось количество.
            if (count.Value == lastCount)
                return true;

            List<OscillInfomations> list = mm.GetOscillsList(count.Value, 0);
            if (list == null)
                return false;
            if (IsPauseUpdate || cancellationToken.IsCancellationRequested)
                return true;

            lock (_collectionOfObjectsSync)
            {
                Oscillograms.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    OscillInfomations inf = list[i];
                    Oscillograms.Add(new Oscillogramm_Model((uint)(i + 1), (uint)i, i.ToString("0000") + ".cff",
                        inf.durationOsc, inf.dateTimeFile, inf.reasonStr));
                }
            }
            lastCount = count.Value;
            return true;
        }

        /// <summary>
        /// После скачивания: сбросить прогресс и отметку скачивания у всех осциллограмм.
        /// </summary>
        public void ResetOscillInfoPercentDown()
        {
            lock (_collectionOfObjectsSync)
            {
                foreach (Oscillogramm_Model osc in Oscillograms)
                {
                    osc.PercentDownload = 0;
                    osc.IsStartDonwloadOsc = false;
                }
            }
        }
    }
}
