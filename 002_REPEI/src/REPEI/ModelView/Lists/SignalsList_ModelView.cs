/*
 * Reads the device's signalization journal through Global.modbusClient and turns each record into
 * display rows, one per signal id that has a table entry. Records are kept in a static sorted
 * dictionary keyed by record number, and rows in the static Signals_ collection with the newest
 * first. lastId holds the largest record number already turned into rows, so later passes only
 * make rows for higher numbers. UpdateData drives each pass: on an empty journal it first loads up
 * to ten records through LoadData, then reads from index 0 until a read fails or a record already
 * held is met, trims records beyond the device's count and rebuilds the rows when it trims. Static
 * change events make bound views re-read the NumAkk-filtered properties.
 */
using Modbus.MemoryMap;
using REPEI.Model;
using ModbusLib;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Modbus.MemoryMap.MemoryMapDevice;
using System.Threading;
using static Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization;
using REPEI.Helpers;
using System.ComponentModel;

namespace REPEI.ModelView.Lists
{
    public class SignalsList_ModelView : BaseModelView
    {
        /// <summary>
        /// Static properties cannot use the instance NotifyPropertyChanged, so they raise this
        /// event with a null sender; WPF binds to static properties through an event of this name
        /// and signature.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            if (StaticPropertyChanged != null)
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Filter on NumAkb for Signals and SignalsView; zero or below, as the initial -1, shows
        /// every row. Only a write through NumAkk raises the events; a direct write to this field
        /// does not.
        /// </summary>
        public static int numAkk = -1;
        public static int NumAkk
        {
            get
            {
                return numAkk;
            }

            set
            {
                numAkk = value;
                NotifyStaticPropertyChanged("NumAkk");
                NotifyStaticPropertyChanged("Signals");
                NotifyStaticPropertyChanged("SignalsView");
            }
        }

        /// <summary>
        /// With a filter set, each get builds a new collection, so later changes to Signals_ show
        /// up only when the property is read again after a change event; without a filter the live
        /// Signals_ is returned. The setter keeps no value and only raises the events.
        /// </summary>
        public static ObservableCollection<Signal_Model> Signals
        {
            get
            {
                if (numAkk > 0)
                    return new ObservableCollection<Signal_Model>(Signals_.Where(x => x.NumAkb == numAkk));
                else
                    return Signals_;
            }

            set
            {
                NotifyStaticPropertyChanged("Signals");
                NotifyStaticPropertyChanged("SignalsView");
            }
        }

        /// <summary>
        /// Filters Signals, which is already filtered by the same number, so it gives the same rows
        /// as Signals, in a new collection on each get.
        /// </summary>
        public static ObservableCollection<Signal_Model> SignalsView
        {
            get
            {
                if (numAkk > 0)
                    return new ObservableCollection<Signal_Model>(Signals.Where(x => x.NumAkb == numAkk));
                else
                    return Signals_;
            }

            set
            {
                NotifyStaticPropertyChanged("Signals");
                NotifyStaticPropertyChanged("SignalsView");
            }
        }

        /// <summary>
        /// Always the whole, unfiltered Signals_, whatever NumAkk is.
        /// </summary>
        public static ObservableCollection<Signal_Model> SignalsAkkView
        {
            get
            {
                return Signals_;
            }

            set
            {
                NotifyStaticPropertyChanged("Signals");
                NotifyStaticPropertyChanged("SignalsView");
            }
        }

        /// <summary>
        /// Created by UpdateData on its first pass; LoadData reads its Count, so it must exist
        /// first. Keys are kept ascending, so ElementAt(Count - 1) is the largest record number and
        /// ElementAt(0) the smallest.
        /// </summary>
        static SortedDictionary<ulong, RecordJournalSignalization> _journalList = null;

        public static SortedDictionary<ulong, RecordJournalSignalization> JournalList
        {
            get
            {
                return _journalList;
            }

            // The assigned value is discarded; only the event is raised.
            set
            {
                NotifyStaticPropertyChanged("JournalList");
            }
        }

        /// <summary>
        /// Every row of every record, shared by all instances; the NumAkk-filtered views are built
        /// from it.
        /// </summary>
        public static ObservableCollection<Signal_Model> Signals_ { get; set; } = new ObservableCollection<Signal_Model>();
        /// <summary>
        /// Shared by all instances: while a pass of UpdateData runs, further calls return true at
        /// once without reading.
        /// </summary>
        static bool isStartRead = false;
        bool IsHaveSign_ = true;
        public bool IsHaveSign
        {
            get
            {
                return IsHaveSign_;
            }

            set
            {
                IsHaveSign_ = value;
                NotifyPropertyChanged("IsHaveSign");
            }
        }
        /// <summary>
        /// Largest record number already turned into rows; rows of records numbered above it go to
        /// the top of Signals_. Zero means none yet.
        /// </summary>
        static ulong lastId = 0;
        // Static like Signals_: every instance locks the one object registered for it.
        static readonly object _collectionOfObjectsSync = new object();
        public SignalsList_ModelView()
        {
            TimeDelaRequesDelay = 5000;
            // The call is queued to the UI thread through the dispatcher. Once it has run, WPF
            // bindings read the collection under _collectionOfObjectsSync, which the loading code
            // takes before each change.
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Signals, _collectionOfObjectsSync);
            }));
        }

        /// <summary>
        /// Loads at most ten records from journal index JournalList.Count onward and makes their
        /// rows. Example: with 25 reported and none held, indices 0 to 9 are read; a later call
        /// with 10 held reads 10 to 19.
        /// </summary>
        internal void LoadData(bool isFirstAdd=false)
        {
            int countLoaded = JournalList.Count();
            JournalInformation journalInformation = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetJournalInformation((byte)TypeJournal.TJ_Signalization);
            // Without journal information nothing is loaded; the pass in UpdateData then reports the failure.
            if (journalInformation == null)
                return;
            countLastEvents = journalInformation.RecordCount;

            ushort countActualEvents = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetCountActualEventsJSignalization();

            // RecordCount is uint and countLoaded int, so the difference is computed as long; when
            // more are held than reported, it is negative and no record is read.
            for (int j = 0; j < Math.Min(10, countLastEvents- countLoaded); j++)
            {
                var bytes = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetRecordsJournalSignalization(countLoaded + j, 1);
                if (bytes == null|| bytes.Length==0)
                {
                    break;
                }
                // The first countActualEvents journal indices are flagged as new; with 3 actual
                // events, indices 0 to 2 are new.
                var addingRec = new RecordJournalSignalization(bytes)
                {
                    IsNewEvent = ((countLoaded + j) < countActualEvents)
                };
                try
                {
                    // A record number already held makes Add throw; the empty catch then skips
                    // that record's rows and the loop goes on with the next index.
                    JournalList.Add(addingRec.RecordNumber, addingRec);
                    for (int i = 0; i < addingRec.ListSignalIds.Count(); i++)
                    {
                        var dataSign = ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal.JournalSignalization.Instance.GetSignList(addingRec.ListSignalIds[i].SignalId);
                        if (dataSign != null)
                        {
                            // Where the resources give no name, the row shows the name of the signal's table entry.
                            string sigName = addingRec.ListSignalIds[i].SignalId.IdxToNameJS();
                            if (sigName == null || sigName.Length == 0)
                            {
                                sigName = dataSign.GetNameForViewSignalization;
                            }
                            // Signals_ is changed under the lock registered for it, as the bound view reads it.
                            lock (_collectionOfObjectsSync)
                            {
                                // Rows of records numbered above lastId go to the top, others to
                                // the end; each signal of a record gets its own row.
                                if (addingRec.RecordNumber > lastId)
                                {
                                    Signals_.Insert(0, new Signal_Model(0, dataSign.NumGroup, dataSign.NumAkk, addingRec.TimeStamp, sigName)
                                    {
                                        IsNewEvent = addingRec.IsNewEvent,
                                        NumRecorder = addingRec.RecordNumber
                                    });
                                }
                                else
                                {
                                    Signals_.Add(new Signal_Model(0, dataSign.NumGroup, dataSign.NumAkk, addingRec.TimeStamp, sigName)
                                    {
                                        IsNewEvent = addingRec.IsNewEvent,
                                        NumRecorder = addingRec.RecordNumber
                                    });
                                }
                            }

                            NotifyStaticPropertyChanged("Signals");
                        }
                    }
                    // Moving lastId to the largest held number after each record keeps the newest
                    // on top whichever order records arrive in: 1, 2, 3 each exceed the last and
                    // are inserted at the top, giving 3, 2, 1; 105 then 104 puts 105 on top and
                    // appends 104.
                    if(isFirstAdd) lastId = JournalList.ElementAt(JournalList.Count - 1).Value.RecordNumber;
                }
                catch (Exception)
                {
                }
            }

            // Leaves lastId at the largest held number, so the next pass of UpdateData only makes
            // rows for higher numbers.
            if (JournalList.Count != 0)
            {
                lastId = JournalList.ElementAt(JournalList.Count - 1).Value.RecordNumber;
            }
        }

        public int AddRecord()
        {
            return 0;
        }

        /// <summary>
        /// With both stores empty and lastId zero, the next UpdateData starts again through
        /// LoadData; setting NumAkk through the property clears the filter and raises the change
        /// events.
        /// </summary>
        public static void ResetData()
        {
            if (_journalList!=null)
                if (_journalList.Count() > 0)
                {
                    _journalList.Clear();
                }
            if (Signals_!=null)
                if (Signals_.Count() > 0)
                {
                    Signals_.Clear();
                }

            lastId = 0;
            NumAkk = -1;
        }
        
        /// <summary>
        /// Clears the flag on every row, filtered or not. The records in JournalList keep theirs,
        /// so rows made again on a rebuild take the records' flags.
        /// </summary>
        public static void ResetAllSostNew()
        {
            foreach (var item in Signals_)
            {
                item.IsNewEvent = false;
            }
        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);
            // Clearing the guard after the base call keeps the next UpdateData from being skipped
            // if a pass left it set.
            isStartRead = false;
        }
        /// <summary>
        /// Record count last reported by the device; LoadData and UpdateData both overwrite it, and
        /// the trim step compares against it.
        /// </summary>
        static uint countLastEvents=0;
        /// <summary>
        /// Returns false when the journal information or a record cannot be read, and true
        /// otherwise, including when cancelled, skipped by the guard or stopped by a caught
        /// exception.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            bool isReadOk = true;
            if (isStartRead) return true;
            isStartRead = true;

            if (JournalList == null)
            {
                _journalList = new SortedDictionary<ulong, RecordJournalSignalization>();
            }

            // An empty journal, at start or after ResetData, is first filled with up to ten
            // records and their rows; the loop below then stops at the first of them it meets
            // again.
            if (JournalList.Count() == 0)
            {
                LoadData(true);
            }

            try
            {
                JournalInformation journalInformation = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetJournalInformation((byte)TypeJournal.TJ_Signalization);

                ushort countActualEvents = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetCountActualEventsJSignalization();

                ulong maxId = 0;
                int count = 0;

                if (journalInformation == null)
                {
                    // The guard is cleared here too, or no later pass would read again.
                    isStartRead = false;
                    return false;
                }
                countLastEvents = journalInformation.RecordCount;
                // Reads one record at a time from index 0. It stops when a read fails, when a held
                // record number makes Add throw, or when the last added number equals lastId.
                // maxId is the last number added and count how many were added.
                for (int i = 0; i < countLastEvents; i++)
                {
                    if (maxId == lastId && lastId != 0)
                    {
                        break;
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        isStartRead = false;
                        return true;
                    }
                    var bytes = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN).GetRecordsJournalSignalization(i, 1);
                    if (bytes == null || bytes.Length == 0)
                    {
                        isReadOk = false;
                        break;
                    }
                    var newRec = new RecordJournalSignalization(bytes)
                    {
                        IsNewEvent = i< countActualEvents
                    };
                    try
                    {
                        JournalList.Add(newRec.RecordNumber, newRec);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    maxId = newRec.RecordNumber; count++;
                }
                bool isRebuild = false;
                // When more records are held than the device reports, the lowest numbers are
                // dropped: with 27 held and 25 reported, the keys at positions 0 and 1 are
                // removed. Keys are collected first because removing inside the loop would shift
                // ElementAt positions and shrink the bound while it runs.
                if (JournalList.Count() > countLastEvents)
                {
                    List<ulong> keysToRemove = new List<ulong>();
                    for (int z=0;z<JournalList.Count()- countLastEvents;z++)
                    {
                        keysToRemove.Add(JournalList.ElementAt(z).Key);
                    }
                    for (int z = 0; z < keysToRemove.Count(); z++)
                    {
                        JournalList.Remove(keysToRemove[z]);
                    }
                    isRebuild = true;
                }

                int indOld = 0;
                if (count > 0 | isRebuild)
                {
                    if (isRebuild)
                    {
                        // The rows themselves (Signals_): with a battery filter Signals is only a
                        // filtered copy, and clearing it would leave the old rows to be doubled.
                        lock (_collectionOfObjectsSync)
                            Signals_.Clear();
                        // With lastId at zero every held record is above it, so every record gets
                        // its rows again, each inserted at the top.
                        lastId = 0;
                    }

                    // indOld is the position after the previous lastId, so only records with
                    // larger numbers get rows: keys 100 to 105 with lastId 103 give indOld 4 and
                    // rows for 104 and 105. If maxId is not a key, or lastId is not (zero after a
                    // rebuild gives IndexOf -1), indOld is 0 and every record is walked.
                    if (JournalList.Keys.ToList().IndexOf(maxId) + 1 > 0)
                    {
                        indOld = JournalList.Keys.ToList().IndexOf(lastId) + 1;
                    }

                    // Walking keys upwards and inserting each above the last leaves the highest
                    // number on top: 104 then 105 puts 105 first.
                    for (int i = indOld; i < JournalList.Count(); i++)
                    {
                        var rec = JournalList.ElementAt(i).Value;
                        for (int j = 0; j < rec.ListSignalIds.Count(); j++)
                        {
                            var dataSign = ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal.JournalSignalization.Instance.GetSignList(rec.ListSignalIds[j].SignalId);
                            if (dataSign != null)
                            {
                                // Unlike LoadData, only a null name falls back to the table
                                // entry's name; an empty name is kept.
                                string sigName = rec.ListSignalIds[j].SignalId.IdxToNameJS() ?? dataSign.GetNameForViewSignalization;
                                // Signals_ is changed under the lock registered for it, as the bound view reads it.
                                lock (_collectionOfObjectsSync)
                                {
                                    if (rec.RecordNumber > lastId)
                                    {
                                        Signals_.Insert(0, new Signal_Model(0, dataSign.NumGroup, dataSign.NumAkk, rec.TimeStamp, sigName)
                                        {
                                            IsNewEvent = rec.IsNewEvent,
                                            NumRecorder= rec.RecordNumber
                                        });
                                    }
                                    else
                                    {
                                        Signals_.Add(new Signal_Model(0, dataSign.NumGroup, dataSign.NumAkk, rec.TimeStamp, sigName)
                                        {
                                            IsNewEvent = rec.IsNewEvent,
                                            NumRecorder = rec.RecordNumber
                                        });
                                    }
                                }
                                NotifyStaticPropertyChanged("Signals");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            // lastId moves only here, after the rows are made, so the comparisons above use the
            // value from the previous pass.
            if (JournalList.Count() != 0)
            {
                lastId = JournalList.ElementAt(JournalList.Count - 1).Value.RecordNumber;
            }
            isStartRead = false;
            return isReadOk;
        }
    }
}
