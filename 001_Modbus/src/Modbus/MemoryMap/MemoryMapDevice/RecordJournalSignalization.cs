/*
 * Decodes one signalization journal record and formats its readings as text. A record holds a
 * record number, a Unix timestamp, the set of active signals and a block of float readings. The
 * constructor walks the buffer from offset in a fixed layout: 8 + 8 bytes, a 30-byte signal
 * bitmask, seven floats and two runs of 20 floats, 234 bytes in all. Any exception silently ends
 * decoding, so fields not yet reached keep their default values.
 */
using System;
using System.Collections.Generic;
using Modbus.Utility;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    public class RecordJournalSignalization
    {
        public bool IsNewEvent;
        public ulong RecordNumber;
        public DateTime TimeStamp;
        /// <summary>
        /// The constructor adds one entry per set bit in the signal mask, in ascending id order.
        /// </summary>
        public List<SignData> ListSignalIds = new List<SignData>();

        public class SignData
        {
            public int SignalId;
            public byte SignType;
            public SignData(int signalId, byte signType)
            {
                SignalId = signalId;
                SignType = signType;
            }
        }
        public float Uab;
        public float Iab;
        public float kpUab;
        public float kpIab;
        public float Upod;
        public float TShkaf;
        public float TPomesh;

        public float[] UaAkk = new float[20];
        public float[] TaAkk = new float[20];

        public const int COUNT_BYTE = 236;
        public RecordJournalSignalization(byte[] data, int offset = 0)
        {
            try
            {
                int i = offset;
                RecordNumber = Convert.GetDDWordInd(data, i);
                i += 8;
                ulong s = Convert.GetDDWordInd(data, i);
                TimeStamp = Convert.FromUnixTime(s);
                i += 8;
                // список сигналов
                for (int buf_ind = 0; buf_ind < 30; buf_ind++)
                {
                    // Bit sig_ind of byte buf_ind, lowest bit first, maps to signal id
                    // buf_ind*8+sig_ind with type 1; for example, a mask byte 2 equal to 0x05
                    // yields ids 16 and 18.
                    for (int sig_ind = 0; sig_ind < 8; sig_ind++)
                    {
                        if ((data[i + buf_ind] & (1 << sig_ind)) > 0)
                        {
                            try
                            {
                                ListSignalIds.Add(new SignData(buf_ind * 8 + sig_ind, 1));
                            }
                            catch (Exception) { }
                        }
                    }
                }
                // Skips the whole 30-byte mask, so the first float is read at offset+46.
                i += 30;
                // параметры
                Uab = Convert.GetFloatInd(data, i);
                i += 4;
                Iab = Convert.GetFloatInd(data, i);
                i += 4;
                kpUab = Convert.GetFloatInd(data, i);
                i += 4;
                kpIab = Convert.GetFloatInd(data, i);
                i += 4;
                Upod = Convert.GetFloatInd(data, i);
                i += 4;
                TShkaf = Convert.GetFloatInd(data, i);
                i += 4;
                TPomesh = Convert.GetFloatInd(data, i);
                i += 4;
                for (int x = 0; x < 20; x++)
                {
                    UaAkk[x] = Convert.GetFloatInd(data, i);
                    i += 4;
                }
                for (int x = 0; x < 20; x++)
                {
                    TaAkk[x] = Convert.GetFloatInd(data, i);
                    i += 4;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lists the seven readings with up to three decimals, one per line. Then 20 lines pair
        /// UaAkk and TaAkk by 1-based index in the default float format. The last line has no
        /// trailing newline because the loop checks ind &lt; 19, which ties the output to 20-entry
        /// arrays.
        /// </summary>
        public string GetStingDataParams()
        {
            string res = "";
            res += "Uаб = " + Uab.ToString("0.###") + "\n";
            res += "Iаб = " + Iab.ToString("0.###") + "\n";
            res += "kп Uаб = " + kpUab.ToString("0.###") + "\n";
            res += "kп Iаб = " + kpIab.ToString("0.###") + "\n";
            res += "Uпод = " + Upod.ToString("0.###") + "\n";
            res += "Tшкаф = " + TShkaf.ToString("0.###") + "\n";
            res += "Tпомещ = " + TPomesh.ToString("0.###") + "\n";
            for (int ind = 0; ind < UaAkk.Length; ind++)
            {
                res += "Uа[" + (ind + 1).ToString() + "] = " + UaAkk[ind].ToString() + "    ";
                res += "Tа[" + (ind + 1).ToString() + "] = " + TaAkk[ind].ToString() + ((ind < 19) ? "\n" : "");
            }
            return res;
        }
    }
}
