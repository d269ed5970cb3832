/*
 * Collects signalization journal records parsed from device buffers into an observable concurrent
 * dictionary keyed by record number. AddData reads a header of two 4-byte values, a stack index
 * and a record count. It then parses that many RecordJournalSignalization entries in sequence and
 * skips record numbers it already holds. The outcome of the latest AddData call is left in the
 * newRecond* properties and isNewRecondError, so callers read them after each call.
 * CountByteJournalList derives a byte size from how many records are held.
 */
using Modbus.Utility;
using System;
using System.Collections.Concurrent;
using NLog;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class JournalListInformation
    {
        /// <summary>
        /// размер сструкруты в байтах
        /// </summary>
        public const uint CountByteJournalHead = sizeof(uint) + sizeof(uint);

        /// <summary>
        /// Byte size of the held records at 236 bytes each, but never less than one record: 3
        /// records give 708, and an empty or null list gives 236.
        /// </summary>
        public long CountByteJournalList
        {
            get
            {
                long res = sizeof(uint) + sizeof(uint);
                if (_journalList == null || _journalList.Keys.Count == 0)
                {
                    res = global::Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization.COUNT_BYTE;
                }
                else
                {
                    res = global::Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization.COUNT_BYTE * _journalList.Keys.Count;
                }
                return res;
            }
        }

        /// <summary>
        /// AddData adds to this without replacing: when a record number is already present, the
        /// first record is kept and the new one is dropped.
        /// </summary>
        private global::Modbus.Utility.ObservableConcurrentDictionary<ulong, global::Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization> _journalList;
        public global::Modbus.Utility.ObservableConcurrentDictionary<ulong, global::Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization> JournalList
        {
            get { return _journalList; }
        }

        public enum TypeJournal
        {
            Termo,
            Event
        }
        /// <summary>
        /// Describe the latest AddData call: the header's stack index and record count, how many
        /// records were added, and the read position reached.
        /// </summary>
        public uint newRecondIdStackIndex { get; internal set; }
        public uint newRecondCont { get; internal set; }
        public uint newRecondContAdd { get; internal set; }
        public int newRecondOffset { get; internal set; }
        public bool isNewRecondError { get; internal set; }
        public TypeJournal JournalType { get; internal set; }

        public JournalListInformation()
        {
            _journalList = new global::Modbus.Utility.ObservableConcurrentDictionary<ulong, RecordJournalSignalization>();
        }

        public JournalListInformation(TypeJournal journalType) : this()
        {
            JournalType = journalType;
        }

        /// <summary>
        /// Добавление записи из буфера
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public int AddData(byte[] data, int offset)
        {
            // An offset equal to the length passes this check; a null buffer or a larger offset
            // sets the error flag and returns 0.
            if (data == null || data.Length < offset)
            {
                Logger.Error($"Данные для добавления пустые или смещение {offset} больше длины {data?.Length}");
                isNewRecondError = true;
                return 0;
            }

            // Measured over the whole array length: it must hold at least 244 bytes, the 8-byte
            // header plus one 236-byte record.
            if (data.Length < (CountByteJournalHead + global::Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization.COUNT_BYTE))
            {
                Logger.Error($"Данные для добавления {data.Length} меньше длины {(CountByteJournalHead + global::Modbus.MemoryMap.MemoryMapDevice.RecordJournalSignalization.COUNT_BYTE)}");
                isNewRecondError = true;
                return 0;
            }
            isNewRecondError = false;

            newRecondOffset = offset;
            newRecondIdStackIndex = (uint)Convert.GetDWordInd(data, newRecondOffset);
            newRecondOffset += sizeof(uint);
            newRecondCont = (uint)Convert.GetDWordInd(data, newRecondOffset);
            newRecondOffset += sizeof(uint);
            newRecondContAdd = 0;
            // Runs once per entry named in the header; newRecondContAdd counts only entries whose
            // record number was new.
            for (UInt32 k = newRecondCont; k > 0; k--)
            {
                try
                {
                    RecordJournalSignalization rec = new RecordJournalSignalization(data, newRecondOffset);
                    if (JournalList.ContainsKey(rec.RecordNumber) == false)
                    {
                        _journalList.Add(rec.RecordNumber, rec);
                        newRecondContAdd++;
                    }
                    // Steps a fixed 221 bytes per entry whether or not it was added: with offset 0
                    // and a count of 2, records are read at 8 and 229, and 450 is returned.
                    newRecondOffset += 221;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Ошибка добавдения элемента журнала:{ex}");
                    isNewRecondError = true;
                    break;
                }
            }

            return newRecondOffset;
        }

        #region Loger
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion
    }
}
