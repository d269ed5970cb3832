/*
 * Represents a system journal entry, built either from explicit values or from a byte buffer. The
 * buffer form reads an 8-byte record number, an 8-byte Unix time and three single-byte access
 * level ids. It then reads a message that runs up to the next zero byte.
 */
using System;
using System.Text;
using Modbus.Utility;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class RecordJournalSystem
    {
        public ulong RecorderNumber;
        public DateTime TimeStamp;
        public byte SCADAAccessLevelID;
        public byte KIWIAccessLevelID;
        public byte CPAccessLevelID;
        public string TextMessage;

        public RecordJournalSystem(ulong recorderNumber, DateTime timeStamp,
            byte sCADAAccessLevelID, byte kIWIAccessLevelID,
            byte cPAccessLevelID, string textMessage)
        {
            RecorderNumber = recorderNumber;
            TimeStamp = timeStamp;
            SCADAAccessLevelID = sCADAAccessLevelID;
            KIWIAccessLevelID = kIWIAccessLevelID;
            CPAccessLevelID = cPAccessLevelID;
            TextMessage = textMessage;
        }

        public RecordJournalSystem(byte[] data, int offset = 0)
        {
            int i = offset;
            RecorderNumber = Convert.GetDDWordInd(data, i);
            i += 8;
            ulong s = Convert.GetDDWordInd(data, i);
            TimeStamp = Convert.FromUnixTime(s);
            i += 8;
            SCADAAccessLevelID = data[i];
            i++;
            KIWIAccessLevelID = data[i];
            i++;
            CPAccessLevelID = data[i];
            i++;
            // If no zero byte follows, IndexOf returns -1 and TextMessage stays null, as it does
            // when a zero comes at once; a zero at i+5 gives a 5-byte message.
            int i_nul = Array.IndexOf(data, (byte)0, i, data.Length - i);
            if ((i_nul - i) > 0)
                TextMessage = Convert.GetString(data, i, i_nul - i);
            i += 0x13;
        }

        public RecordJournalSystem()
        {

        }
    }
}
