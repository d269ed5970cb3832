/*
 * Keeps one alignment-statistics entry for each unit the device reports, in a collection shared
 * between the UI thread and a polling thread. The constructor sets a 10-second polling delay and
 * registers a lock with WPF. UpdateSettings holds that lock while it reads the unit count and each
 * unit's statistics. It then rebuilds the collection when the count changed, or updates the
 * entries in place. UpdateCurrentModel polls on its own loop and calls UpdateSettings only while
 * IsNeedUpdate is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using REPEI.Model;

namespace REPEI.ModelView.Monitor
{
    class MonViravnStatistic_ModelView : BaseModelView
    {
        /// <summary>
        /// Наличие меток для статистики
        /// </summary>
        private bool IsHaveSign_ = true;
        public bool IsHaveSign
        {
            get { return IsHaveSign_; }
            set
            {
                IsHaveSign_ = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Entries are numbered from 1 in read order. This is the collection the registered lock
        /// protects.
        /// </summary>
        public ObservableCollection<AkbViravnStatistic_Model> AkbStatics { get; set; } = new ObservableCollection<AkbViravnStatistic_Model>();
        /// <summary>
        /// True makes the next pass re-read the count and the statistics. It is cleared after a
        /// successful read.
        /// </summary>
        public bool IsNeedUpdate = true;
        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// Registering the lock on the UI dispatcher lets WPF read the collection while
        /// UpdateSettings changes it from the polling thread under the same lock.
        /// </summary>
        public MonViravnStatistic_ModelView()
        {
            TimeDelaRequesDelay = 10000;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(AkbStatics, _collectionOfObjectsSync);
            }));
        }


        protected override bool UpdateSettings(System.Threading.CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {
                if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
                {
                    var akbCountObj = Global.modbusClient.GetMemMap().GetUstObj((int)Modbus.MemoryMap.MemoryMapDevice.RepeyIdUst.BFSW_SETID_NA);
                    if (akbCountObj == null)
                    {
                        return false;
                    }
                    int akb_count = (int)akbCountObj;

                    // A changed count clears and refills the collection with entries numbered 1 to
                    // the count. An equal count calls SetParamsStatistic on each existing entry.
                    if (AkbStatics.Count() != akb_count)
                    {
                        AkbStatics.Clear();

                        for (int i = 0; i < akb_count; i++)
                        {
                            var statBytes = Global.modbusClient.GetMemMap().GetViravnivanieStatistic(i);
                            AkbStatics.Add(new AkbViravnStatistic_Model((i + 1), statBytes, 0));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < akb_count; i++)
                        {
                            var statBytes = Global.modbusClient.GetMemMap().GetViravnivanieStatistic(i);
                            AkbStatics[i].SetParamsStatistic((i + 1), statBytes, 0);
                        }
                    }
                }
                else
                    return false;
            }
            return true;
        }
        /// <summary>
        /// idxAkb is a zero-based position, so 0 resets the entry numbered 1.
        /// </summary>
        internal void RestStatistic(ushort idxAkb)
        {
            AkbStatics[idxAkb].Reset();
        }

        internal void ResetAllStatistic()
        {
            // Как у MonStatistic_ModelView: после сброса в приборе строки обнуляются сразу, а не через 10 с опроса
            foreach (AkbViravnStatistic_Model akb in AkbStatics)
            {
                akb.Reset();
            }
        }

        public override void UpdateCurrentModel(System.Threading.CancellationToken cancellationToken)
        {
            NotifyPropertyChanged("Dimenshion");
            // Settings are read once per run, on the first pass, and on later passes only after an
            // update is requested or a failed read. After a failure the loop waits on
            // CheckConnectAndMessage and continues, or returns when it reports false or when the
            // run is cancelled.
            while (!cancellationToken.IsCancellationRequested)
            {
                if (IsNeedUpdate)
                {
                    if (!UpdateSettings(cancellationToken))
                    {
                        if (Global.IsExit || cancellationToken.IsCancellationRequested)
                            return;
                        if (!CheckConnectAndMessage(cancellationToken))
                            return;
                    }
                    else
                        IsNeedUpdate = false;
                }
                // The base UpdateData runs here, because this class does not override it.
                if (!UpdateData(cancellationToken))
                {
                    if (Global.IsExit || cancellationToken.IsCancellationRequested)
                        return;
                    
                    if (!CheckConnectAndMessage(cancellationToken))
                        return;
                }
                // Blocks for the 10000 ms delay set in the constructor, so a cancellation is seen
                // only after the sleep.
                System.Threading.Thread.Sleep(TimeDelaRequesDelay);
            }
            // Only the normal loop exit sets the flag, so the next run reads the settings again.
            // The early returns leave it unchanged.
            IsNeedUpdate = true;
        }

    }
}
