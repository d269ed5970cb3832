/*
 * Holds a journal's header information, decoded from a byte buffer or copied from another
 * instance. The buffer constructor reads six 4-byte unsigned values and then an 8-byte Unix time,
 * 32 bytes in all from offset, in the order the fields are declared.
 */
using Modbus.Utility;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class JournalInformation
    {
        public uint StructVersion;
        public uint SoftwareVersion;
        public uint RecordSize;
        public uint RecordMaxCount;
        public uint RecordCount;
        public uint LastRecordID;
        public System.DateTime LastRecordTime;

        /// <summary>
        /// Each field takes the next slot: with offset 10, RecordCount is read at 26 and the time
        /// at 34.
        /// </summary>
        public JournalInformation(byte[] data, int offset = 0)
        {
            int i = offset;
            StructVersion = (uint)Convert.GetDWordInd(data, i);
            i += 4;
            SoftwareVersion = (uint)Convert.GetDWordInd(data, i);
            i += 4;
            RecordSize = (uint)Convert.GetDWordInd(data, i);
            i += 4;
            RecordMaxCount = (uint)Convert.GetDWordInd(data, i);
            i += 4;
            RecordCount = (uint)Convert.GetDWordInd(data, i);
            i += 4;
            LastRecordID = (uint)Convert.GetDWordInd(data, i);
            i += 4;
            ulong s = Convert.GetDDWordInd(data, i);
            LastRecordTime = Convert.FromUnixTime(s);
            i += 8;
        }

        public JournalInformation(JournalInformation info)
        {
            StructVersion = info.StructVersion;
            SoftwareVersion = info.SoftwareVersion;
            RecordSize = info.RecordSize;
            RecordMaxCount = info.RecordMaxCount;
            RecordCount = info.RecordCount;
            LastRecordID = info.LastRecordID;
            // Rebuilds the time from its ticks and Kind, so the copy keeps the same instant and
            // the same UTC or local kind.
            LastRecordTime = new System.DateTime(info.LastRecordTime.Ticks, info.LastRecordTime.Kind);
        }

    }
}
