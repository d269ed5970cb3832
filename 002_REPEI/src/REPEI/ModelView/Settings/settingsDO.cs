/*
 * Decodes one settings record from a byte buffer, starting at a given offset, into four flags, two
 * 32-bit time values, six ids and a name of up to 40 bytes.
 */
using Modbus.MemoryMap;
using Modbus.ModbusClient;
using Modbus.Utility;
using ModbusLib.ModbusClient;
using REPEI.Model;
using System;
using System.Text;
using System.Windows;
using Convert = Modbus.Utility.Convert;

namespace REPEI.ModelView.Settings
{
    class settingsDO : Notifier
    {
        public int timeDelay;
        public int timeVozvr;
        public string nameDo;
        public bool[] flags = new bool[4];
        public uint[] idSigns = new uint[6];

        /// <summary>
        /// Layout from offset: flags in the first two bytes, timeDelay at +2, timeVozvr at +6, ids
        /// at +10, +14 and so on to +30 (a word each, 4 bytes apart), and the name at +74 with NUL
        /// characters removed.
        /// </summary>
        public settingsDO(byte[] data, int offset)
        {
            for (int b = 0; b < 4; b++)
            {
                // For b below 8, i is 1, so all four flags come from bits 0 to 3 of the second
                // byte; for example, flag 2 tests data[offset+1] & 4.
                int i = (b / 8 + 1) % 2;
                flags[b] = ((data[i + offset] & (1 << (b % 8))) > 0);
            }
            offset += 2;
            timeDelay = Convert.GetDWord(data, offset); offset += 4;
            timeVozvr = Convert.GetDWord(data, offset); offset += 4;
            for (int i = 0; i < idSigns.Length; i++)
            {
                idSigns[i] = Convert.GetWord(data, offset + i * 4);
            }
            offset += 64;
            nameDo = Convert.GetString(data, offset, 40); nameDo = nameDo.Replace("\0", "");
        }
    }
}
