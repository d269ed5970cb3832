/*
 * Keeps one statistics entry for each unit the device reports, in a collection that both the UI
 * thread and a polling thread touch. The constructor sets a 10-second polling delay and registers
 * a lock with WPF. UpdateSettings holds that lock while it reads the unit count and the per-unit
 * statistics. It then rebuilds the collection when the count changed, or updates the existing
 * entries in place. UpdateCurrentModel runs its own polling loop, which calls UpdateSettings only
 * when IsNeedUpdate is set. IsUStat switches every entry, the range labels and the unit label
 * together between the two label sets.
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
    class MonStatistic_ModelView : BaseModelView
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

        private bool IsUStat_ = true;
        /// <summary>
        /// Pushes the mode to every current entry, then notifies RangeString and Dimenshion so the
        /// column labels and the unit switch in the same step as the data.
        /// </summary>
        public bool IsUStat
        {
            get { return IsUStat_; }
            set
            {
                IsUStat_ = value;
                for (int i = 0; i < AkbStatics.Count; i++)
                {
                    AkbStatics[i].IsUStat = IsUStat_;
                }
                
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(RangeString));
                NotifyPropertyChanged(nameof(Dimenshion));
            }
        }

        /// <summary>
        /// Both label arrays hold 15 labels, so switching modes keeps the same number of rows. The
        /// first and last labels are open-ended.
        /// </summary>
        public string[] RangeStringT = new string[]
        {
            " < -20",
            "-20...-10",
            "-10...-5",
            "-5...0",
            " 0...5",
            " 5...10",
            "10...15",
            "15...20",
            "20...25",
            "25...30",
            "30...35",
            "35...40",
            "40...45",
            "45...50",
            " > 50"
        };
        public string[] RangeStringU = new string[]
        {
            " < 8.5",
            "8.5...9",
            "9...9.5",
            "9.5...10",
            "10...10.5",
            "10.5...11",
            "11..11.5",
            "11.5...12",
            "12..12.5",
            "12.5...13",
            "13..13.5",
            "13.5...14",
            "14..14.5",
            "14.5...15",
            " > 15"
        };

        /// <summary>
        /// Chosen on each get from IsUStat. The setter ignores the value and only notifies.
        /// </summary>
        public string[] RangeString
        {
            get
            {
                if (IsUStat)
                    return RangeStringU;
                return RangeStringT;
            }
            set
            {
                NotifyPropertyChanged();
            }
        }

        public string Dimenshion
        {
            get
            {
                if (IsUStat)
                    return (String)Application.Current.Resources["m_strVolt"];
                return (String)Application.Current.Resources["m_strCelsii"];
            }
            set
            {
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<AkbStatistic_Model> AkbStatics { get; set; } = new ObservableCollection<AkbStatistic_Model>();
        /// <summary>
        /// When true, the next pass of the polling loop re-reads the unit count and the statistics.
        /// It is cleared after a successful read and set again when the loop ends.
        /// </summary>
        public bool IsNeedUpdate = true;
        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// The delay is 10000 ms. EnableCollectionSynchronization is queued on the UI dispatcher
        /// with the same lock that UpdateSettings holds. WPF then takes that lock when it reads the
        /// collection, while the polling thread changes it.
        /// </summary>
        public MonStatistic_ModelView()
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

                    // A different count means rebuilding. For example, after Preload leaves 20
                    // entries and the device reports 8, the collection is cleared and refilled
                    // with entries numbered 1 to 8. An equal count refreshes each existing entry
                    // in place, so bound rows stay the same objects.
                    if (AkbStatics.Count() != akb_count)
                    {
                        AkbStatics.Clear();

                        for (int i = 0; i < akb_count; i++)
                        {
                            var statBytes = Global.modbusClient.GetMemMap().GetStatistic(i);
                            AkbStatics.Add(new AkbStatistic_Model((i + 1), statBytes, 0));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < akb_count; i++)
                        {
                            var statBytes = Global.modbusClient.GetMemMap().GetStatistic(i);
                            AkbStatics[i].SetParamStatistic((i + 1), statBytes, 0);
                        }
                    }
                }
                else
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Fills 20 numbered placeholder entries. The first successful UpdateSettings replaces them
        /// if the device reports a different count.
        /// </summary>
        public override void Preload()
        {
            AkbStatics.Clear();
            for (int i = 0; i < 20; i++)
            {
                AkbStatics.Add(new AkbStatistic_Model((i + 1)));
            }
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
            foreach (AkbStatistic_Model akb in AkbStatics)
            {
                akb.Reset();
            }
        }

        public override void UpdateCurrentModel(System.Threading.CancellationToken cancellationToken)
        {
            NotifyPropertyChanged(nameof(Dimenshion));
            // Settings are read on the first pass and again only when IsNeedUpdate is set; the
            // flag is cleared only after a successful read, so a failed read is repeated. The
            // loop polls until the run is cancelled, or until CheckConnectAndMessage reports
            // false.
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
                // UpdateData is not overridden in this class, so the base version runs on every
                // pass.
                if (!UpdateData(cancellationToken))
                {
                    if (Global.IsExit || cancellationToken.IsCancellationRequested)
                        return;
                    
                    if (!CheckConnectAndMessage(cancellationToken))
                        return;
                }
                // Blocks this thread for the full delay, so a cancellation is noticed only when
                // the sleep ends.
                System.Threading.Thread.Sleep(TimeDelaRequesDelay);
            }
            // Reached only when the loop ends by the cancellation check, so the next run re-reads
            // the settings. The early returns above leave the flag as it was.
            IsNeedUpdate = true;
        }

    }
}
