/*
 * Polls a device over Modbus for the system journal and the active diagnostic signals.
 * UpdateCurrentModel loops every two seconds. UpdateData rebuilds DiagnosticSignals from
 * self-diagnostic flags and sensor information when their summary changes. UpdateSettings then
 * reads new journal records into the sorted JournalList and shows them in Signals. The journal
 * state is static, so all instances share it until ResetData clears it. Both collections are
 * changed under _collectionOfObjectsSync, which the constructor registers with WPF binding.
 */
using Modbus.ModbusClient;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using REPEI.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Modbus.MemoryMap.MemoryMapDevice;
using System.Threading;
using System;
using System.Windows.Data;
using REPEI.Model;

namespace REPEI.ModelView.Calibration
{
    /// <summary>
    /// Вью модель для отображения системного журнала РЗА
    /// </summary>
    class SysJournal_ModelView : BaseModelView
    {
        /// <summary>
        /// Sum of the sensors' Diagnostic values at the last finished rebuild; UpdateData rebuilds
        /// when the new sum differs.
        /// </summary>
        private int crcSum;
        /// <summary>
        /// Length of the self-diagnostic flag array at the last finished rebuild; a new length also
        /// forces a rebuild.
        /// </summary>
        private int countSignBasa;

        /// <summary>
        /// Set while an UpdateSettings pass runs; a call that finds it set returns true at once
        /// without reading.
        /// </summary>
        private static bool isStartRead = false;

        /// <summary>
        /// Текущие события 
        /// </summary>
        public static ObservableCollection<SystemEvent_Model> Signals { get; set; } = new ObservableCollection<SystemEvent_Model>();

        public ObservableCollection<DiagnosticSign_Model> DiagnosticSignals { get; set; } = new ObservableCollection<DiagnosticSign_Model>();

        /// <summary>
        /// Null until the first UpdateSettings pass. Keys are record numbers in ascending order, so
        /// ElementAt(0) is the lowest-numbered record and the last element is the highest.
        /// </summary>
        private static SortedDictionary<ulong, RecordJournalSystem> _journalList = null;
        public static SortedDictionary<ulong, RecordJournalSystem> JournalList => _journalList;

        /// <summary>
        /// Record number of the highest record in JournalList after the last pass. A value of 0
        /// means none is known yet, which keeps the read loop from stopping on a match.
        /// </summary>
        private static ulong lastId = 0;

        /// <summary>
        /// количество событий в устройстве
        /// </summary>
        private static uint countLastEvents = 0;


        private readonly object _collectionOfObjectsSync = new object();
        private readonly object _collectionOfObjectsSync1 = new object();

        public SysJournal_ModelView()
        {
            // BeginInvoke queues the registration on the UI dispatcher and returns, so it runs
            // after the constructor, on the dispatcher's thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Signals, _collectionOfObjectsSync);
            }));

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The lock UpdateData holds while it changes DiagnosticSignals.
                BindingOperations.EnableCollectionSynchronization(DiagnosticSignals, _collectionOfObjectsSync);
            }));
        }

        /// <summary>
        /// Сброс данных
        /// </summary>
        public static void ResetData()
        {
            // Afterwards the next UpdateSettings pass finds JournalList empty and reloads it from
            // device index 0 through LoadData.
            if (_journalList != null && _journalList.Count() > 0)
            {
                _journalList.Clear();
            }

            if (Signals != null && Signals.Count() > 0)
            {
                Signals.Clear();
            }
            isStartRead = false;
            lastId = 0;
        }

        /// <summary>
        /// The || short-circuits, so UpdateSettings runs only when UpdateData succeeded. A failure
        /// ends the loop if the app is exiting, cancellation was requested or
        /// CheckConnectAndMessage returns false. Cancellation during the sleep is noticed only
        /// after the 2000 ms have passed.
        /// </summary>
        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                if (!UpdateData(cancellationToken) || !UpdateSettings(cancellationToken))
                {
                    if (Global.IsExit || cancellationToken.IsCancellationRequested || !CheckConnectAndMessage(cancellationToken))
                    {
                        return;
                    }
                }
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Returns false when an exception ended the pass or a record read came back empty. It
        /// returns true otherwise, including when a pass was already running or cancellation
        /// stopped it.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            bool is_update = true;

            if (isStartRead)
            {
                return true;
            }

            isStartRead = true;

            // True on the first pass and after ResetData; LoadData then reads up to 20 records
            // into both collections before the read below.
            if (JournalList == null || JournalList.Count == 0)
            {
                _journalList = new SortedDictionary<ulong, RecordJournalSystem>();
                LoadData();
            }

            try
            {
                JournalInformation jorInf = Global.modbusClient.GetMemMap().GetJournalInformation((byte)TypeJournal.TJ_SystemJournal);

                // Records are read from index 0 upward. The loop ends at the first record already
                // in JournalList (Add throws on a duplicate key), after a record numbered lastId,
                // on an empty read, or after countLastEvents reads. Example: with lastId 57 and
                // indices 0, 1 and 2 holding 59, 58 and 57, it adds 59 and 58 (created = 2), then
                // stops at 57.
                ulong idLastRec = 0;
                int created = 0;
                countLastEvents = jorInf.RecordCount;

                //прохожу по журналу событий
                for (int i = 0; i < countLastEvents && (idLastRec != lastId || lastId == 0); i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        isStartRead = false;
                        return true;
                    }

                    byte[] arr = Global.modbusClient.GetMemMap().GetRecordsJournalSystem(i, 1);

                    // The pass will return false, but the records added before this read are still
                    // trimmed and shown below.
                    if (arr == null || arr.Length == 0)
                    {
                        is_update = false;
                        break;
                    }

                    RecordJournalSystem rec = new RecordJournalSystem(arr);
                    try
                    {
                        JournalList.Add(rec.RecorderNumber, rec);
                    }
                    catch (Exception e)
                    {
                        break;
                    }
                    idLastRec = rec.RecorderNumber;
                    created++;
                }

                bool remove_records = false;

                // When the device reports fewer records than JournalList holds, the lowest keys go
                // first. Example: with 100 held and 98 reported, the two lowest record numbers are
                // removed.
                if (JournalList.Count() > countLastEvents)
                {
                    List<ulong> keys_list = new List<ulong>();

                    for (int i = 0; i < JournalList.Count() - countLastEvents; i++)
                    {
                        keys_list.Add(JournalList.ElementAt(i).Key);
                    }

                    for (int i = 0; i < keys_list.Count; i++)
                    {
                        JournalList.Remove(keys_list[i]);
                    }

                    remove_records = true;
                }

                //если есть изменения, дополняю данные
                int LastElement = 0;
                if (created > 0 || remove_records)
                {
                    // After a trim Signals is rebuilt from scratch: with lastId at 0, LastElement
                    // stays 0 below and every remaining record is inserted again.
                    if (remove_records)
                    {
                        lock (_collectionOfObjectsSync)
                            Signals.Clear();
                        lastId = 0;
                    }

                    // LastElement is the position just after lastId, found only when idLastRec is
                    // in the list; a lastId missing from the keys gives IndexOf -1 and so 0.
                    // Example: keys 55 to 59 with lastId 57 start at position 3, inserting 58 and
                    // then 59, which ends on top.
                    if (JournalList.Keys.ToList().IndexOf(idLastRec) + 1 > 0)
                    {
                        LastElement = JournalList.Keys.ToList().IndexOf(lastId) + 1;
                    }

                    for (int i = LastElement; i < JournalList.Count(); i++)
                    {
                        RecordJournalSystem rec = JournalList.ElementAt(i).Value;
                        // Inserting at 0 in ascending key order leaves the highest record number
                        // at the top. Signals is changed under the lock registered for it, as the
                        // bound view reads it.
                        lock (_collectionOfObjectsSync)
                            Signals.Insert(0, new SystemEvent_Model(rec.RecorderNumber, rec.TextMessage, rec.TimeStamp));
                    }
                }
            }
            catch (Exception e)
            {
                // The pass is reported failed and lastId stays at the last record shown, so
                // records this pass added are shown by the next pass that finds new ones.
                isStartRead = false;
                return false;
            }

            // lastId moves to the highest key even when the pass failed on an empty read; the
            // records read before it are shown above.
            if (JournalList.Count != 0)
            {
                lastId = JournalList.ElementAt(JournalList.Count - 1).Value.RecorderNumber;
            }

            isStartRead = false;

            return is_update;
        }

        /// <summary>
        /// Загрузка данных сначала
        /// </summary>
        internal void LoadData()
        {
            // Reads onward from device index JournalList.Count, at most 20 records, appending them
            // to Signals in read order. Example: an empty list and 8 device records give i_cont =
            // min(20, 8 - 0) = 8; a list longer than the device count gives a negative count and
            // no reads.
            int lastIndex = JournalList.Count();
            JournalInformation jorInf = Global.modbusClient.GetMemMap().GetJournalInformation((byte)TypeJournal.TJ_SystemJournal);

            if (jorInf == null)
            {
                return;
            }

            countLastEvents = jorInf.RecordCount;

            int start_Read = 20;
            int i_cont = Math.Min(start_Read, (int)countLastEvents - lastIndex);

            for (int i = 0; i < i_cont; i++)
            {
                byte[] arr = Global.modbusClient.GetMemMap().GetRecordsJournalSystem(lastIndex + i, 1);

                if (arr == null || arr.Length == 0)
                {
                    break;
                }

                RecordJournalSystem rec = new RecordJournalSystem(arr);
                try
                {
                    // A duplicate record number throws before Signals.Add, so that record is
                    // skipped and loading goes on with the next index.
                    JournalList.Add(rec.RecorderNumber, rec);
                    lock (_collectionOfObjectsSync)
                        Signals.Add( new SystemEvent_Model(rec.RecorderNumber, rec.TextMessage, rec.TimeStamp));
                }
                catch (Exception)
                {
                }                
            }
        }

        /// <summary>
        /// The whole poll, device reads included, runs under the lock binding uses for both
        /// collections, so views reading them wait for it. Any null read returns false, which also
        /// skips UpdateSettings that round.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {
                bool[] signalsSelfDiagnostic = Global.modbusClient.GetMemMap().GetSignalssSelfDiagnostic();

                if (signalsSelfDiagnostic == null)
                {
                    return false;
                }

                int countSign = 0;
                List<SensorInformation> sensorInformations = new List<SensorInformation>();

                // Sensors 0 to 21; a sensor whose read returns null is left out of both the list
                // and the sum.
                for (int i = 0; i < 22; i++)
                {
                    byte[] arrSensorInformation = Global.modbusClient.GetMemMap().GetInformationSetnsor(i);

                    if (arrSensorInformation != null)
                    {
                        SensorInformation sensorInformation = new SensorInformation(arrSensorInformation);
                        sensorInformations.Add(sensorInformation);
                        countSign += sensorInformation.Diagnostic;
                    }
                }

                bool newArrDiag = crcSum != countSign;
                bool newCount = countSignBasa != signalsSelfDiagnostic.Length;

                if (newCount || newArrDiag)
                {
                    // Cleared before the reads below, so a failed read returns with the list empty
                    // or partly filled.
                    DiagnosticSignals.Clear();
                    object numBlockObj = Global.modbusClient.GetMemMap().GetUstObj((int)RepeyIdUst.BFSW_SETID_NA);

                    if (numBlockObj == null)
                    {
                        return false;
                    }
                    int numBlock = (int)numBlockObj;
                    uint[] idsSensorsOnAkk = Global.modbusClient.GetMemMap().GetIdsSensorOnAkk(numBlock);

                    if (idsSensorsOnAkk == null)
                    {
                        return false;
                    }

                    for (int i = 0; i < signalsSelfDiagnostic.Length; i++)
                    {
                        if (signalsSelfDiagnostic[i])
                        {
                            // Flag i maps to DiagnosticEnum value i; a set flag without a table
                            // entry adds no row.
                            if (DiagnosticInfo.Instance.KeyDiagnostics.TryGetValue((Diagnostic.DiagnosticEnum)i, out DiagnosticSign_Model diagSign))
                            {
                                if (diagSign.IsNeedOgoAkk)
                                {
                                    // NumChannels1 is a 1-based battery position and the id stored
                                    // there is a 1-based sensor number, hence both - 1. Example:
                                    // NumChannels1 3 reads idsSensorsOnAkk[2]; if that holds 5,
                                    // the serial of sensor index 4 is read, and only arr[0] is
                                    // used.
                                    uint[] arr = Global.modbusClient.GetMemMap().GetSerialSensor(1, (int)idsSensorsOnAkk[diagSign.NumChannels1 - 1] - 1);

                                    if (arr == null)
                                    {
                                        return false;
                                    }

                                    diagSign.SerialNum = arr[0].ToString();
                                }
                                DiagnosticSignals.Add(diagSign);
                            }
                        }
                    }

                    //диагностика для термодатчиков
                    bool[] isFreeCellSensor = Global.modbusClient.GetMemMap().GetIsFreeCellSesor();

                    if (isFreeCellSensor == null)
                    {
                        return false;
                    }

                    ushort[] chanelsSensor = Global.modbusClient.GetMemMap().GetChanelsSensorOnAkk(numBlock);

                    if (chanelsSensor == null)
                    {
                        return false;
                    }

                    for (int i = 0; i < sensorInformations.Count; i++)
                    {
                        // Bits 0 to 9 of Diagnostic map to DiagnosticSensorsEnum value j. Example:
                        // Diagnostic 5 (binary 101) sets bits 0 and 2 and can give that sensor two
                        // rows.
                        for (int j = 0; j < 10; j++)
                        {
                            if ((sensorInformations[i].Diagnostic & (1 << j)) > 0)
                            {
                                if (DiagnosticInfo.Instance.KeyDiagnosticsSensors.TryGetValue((Diagnostic.DiagnosticSensorsEnum)j, out DiagnosticSign_Model diagSign))
                                {
                                    // Each sensor gets its own row: a copy of the table entry, so
                                    // rows of the same fault keep their own serial and batteries.
                                    diagSign = new DiagnosticSign_Model() { IsBasa = diagSign.IsBasa, IdTextDiagnostic = diagSign.IdTextDiagnostic, IdRecommendations = diagSign.IdRecommendations, IsAvarSign = diagSign.IsAvarSign };
                                    diagSign.SerialNum = sensorInformations[i].SerialNum.ToString();

                                    for (int k = 0; k < idsSensorsOnAkk.Length; k++)
                                    {
                                        // chanelsSensor must be at least as long as
                                        // idsSensorsOnAkk. Battery k matches when its sensor id,
                                        // 1-based as above, is sensor i + 1 and that sensor's
                                        // cell is in use (isFreeCellSensor is per sensor).
                                        if (isFreeCellSensor[i] && idsSensorsOnAkk[k] == i + 1)
                                        {
                                            // Channel value 1 fills NumChannels1 and value 2 fills
                                            // NumChannels2 with the 1-based battery number. Other
                                            // values are ignored, and a later matching k
                                            // overwrites an earlier one. Example: k = 4 with value
                                            // 2 gives NumChannels2 = 5.
                                            if (chanelsSensor[k] == 1)
                                            {
                                                diagSign.NumChannels1 = k + 1;
                                            }
                                            if (chanelsSensor[k] == 2)
                                            {
                                                diagSign.NumChannels2 = k + 1;
                                            }

                                        }
                                    }
                                    DiagnosticSignals.Add(diagSign);
                                }
                            }
                        }
                    }
                    // Both values are stored once the rebuild has finished, so a rebuild cut short
                    // by a failed read runs again on the next poll.
                    crcSum = countSign;
                    countSignBasa = signalsSelfDiagnostic.Length;
                }
            }
            return true;
        }
    }


}
