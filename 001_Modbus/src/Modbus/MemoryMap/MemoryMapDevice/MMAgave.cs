/*
 * Drives one device model over Modbus, turning its holding-register map into settings, signals,
 * clock values, calibration data and file operations. Every exchange goes through the inherited
 * modbusTransport: mostly SendRequest with a function code, a start register, a register count,
 * optional words, a 500 ms response wait and 2. File and snapshot work uses SendRequest_fun65
 * subfunctions instead. The nested Ust class holds a static table from setting id to register
 * address and size, plus three ordered id arrays. Their order must match consecutive registers,
 * because group reads and writes map word N of a reply to array element N. Three uint arrays cache
 * setting values by setting id; readers fill them lazily and SetUst, GetUst and SetSettings keep
 * them in step, while several write methods treat a reply starting FF FF 80 as a refusal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Modbus.Utility;
using IrisTransport;
using Modbus.ModbusClient.MemoryMapDevice;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Apart from the three cached arrays this class keeps no state between calls, so most methods
    /// are independent exchanges. The methods that read a cache need it loaded first:
    /// GetBluetothName, GetJournalMaxCount, SaveSettings and the two observable properties.
    /// </summary>
    public class MMAgave : MMBaseDevice
    {
        /// <summary>
        /// Measurement data for analog channel n starts at 0x1100 + n * 96 registers, so channel 2
        /// starts at 0x11C0.
        /// </summary>
        private const int StartAddrAosData = 0x1100;
        /// <summary>
        /// Also used as a register count: GetMaximetrs reads 96 registers, which is 192 bytes or
        /// twelve 16-byte Maximetr records.
        /// </summary>
        private const int LengthOneData = 96;

        /// <summary>
        /// Calibration settings for channel n start at 0x14E0 + n * 256 registers. Within a block,
        /// register +0 is what GetKoef reads, +2 what GetKoefGarmonic reads, and the range tables
        /// start at +4.
        /// </summary>
        private const int StartAddrAosSettings = 0x14E0;
        /// <summary>
        /// checkIsFirmware also uses this value, 256, as a plain register address (0x0100).
        /// </summary>
        private const int LengthOneSetting = 256;

        /// <summary>
        /// Service copy of the group 0 and group 1 setting values, indexed by setting id and sized
        /// to the 147-entry table; only ReadSettingsForServiceFromDevice fills it.
        /// </summary>
        private uint[] settingsForSevice;
        /// <summary>
        /// Main settings cache indexed by setting id. GetSettings fills it, GetUst and SetUst
        /// update single slots when it exists, and SetSettings replaces it with the caller's array,
        /// so later edits to that array also change this cache.
        /// </summary>
        private uint[] settings;
        /// <summary>
        /// Cache for quick-read values; the readers in this class write only the usbType slot of
        /// it.
        /// </summary>
        private uint[] fastsettings;

        /// <summary>
        /// The COUNT member equals the number of entries before it, so PO_COUNT is 1 here.
        /// </summary>
        public enum IdPo
        {
            PO_DO = 0,

            PO_COUNT
        }

        /// <summary>
        /// Same pattern: one entry, so PO_COUNT is 1.
        /// </summary>
        public enum IdBt
        {
            PO_BT = 0,

            PO_COUNT
        }

        /// <summary>
        /// Three temperature measure ids, 0 to 2, followed by their count, 3.
        /// </summary>
        public enum IdReadSign
        {
            IVA_ID_MEASURE_temperatureMin = 0,
            IVA_ID_MEASURE_temperatureMax ,
            IVA_ID_MEASURE_temperatureAvg ,
            IVA_ID_MEASURE_COUNT
        }

        /// <summary>
        /// Every IvaUst lookup in this class goes to the one shared Ust table, so addresses and
        /// sizes are fixed for the device type rather than per instance.
        /// </summary>
        public override IUst IvaUst => Ust.Instance;

        public override string NAME_DEVICE => "Кактус";
        /// <summary>
        /// These counts size the result arrays and loops of the signal readers. COUNT_SIGN_DIAG
        /// (17) ends the bit walk in GetSignalssSelfDiagnostic, and COUNT_ADC (6) bounds the
        /// per-channel loops.
        /// </summary>
        public override int COUNT_BLINKERS => 7;
        public override int COUNT_ADC => 6;
        public override int COUNT_AOS => 12;
        public override int COUNT_DI => 1;
        public override int COUNT_DO => 2;
        public override int COUNT_BOS => 11;
        public override int COUNT_DIODS => 6;
        public override int COUNT_BIS => 24;
        public override int COUNT_SIGN_DIAG => 17;

        /// <summary>
        /// Lookup table from setting id to its register description. Entries are created once in
        /// the static constructor. Ids with no entry give null from GetSetting and 0 from
        /// GetAddrSetting.
        /// </summary>
        public class Ust : IUst
        {
            protected static Ust _model;
            /// <summary>
            /// Indexed by the numeric IvaIdUst value, so every id used with it must be below 147.
            /// </summary>
            private static Settings[] AddrToUst;
            //Адреса уставок для чтения отдельными группами
            public static IvaIdUst[] s_pSETTINGS_0x0300_0x030C = { IvaIdUst.IVA_ID_SET_SYS_RS485, IvaIdUst.AVE_ID_SET_SYS_matrixFreq, IvaIdUst.AVE_ID_SET_SYS_matrixType, IvaIdUst.IVA_ID_SET_SYS_dinCount, IvaIdUst.IVA_ID_SET_SYS_doutCount, IvaIdUst.IVA_ID_SET_SYS_analogCount, IvaIdUst.IVA_ID_SET_SYS_time_r1, IvaIdUst.IVA_ID_SET_SYS_time_r2, IvaIdUst.IVA_ID_SET_SYS_power, IvaIdUst.AVE_ID_SET_SYS_microphoneCount, IvaIdUst.AVE_ID_SET_SYS_warringReturnProcent, IvaIdUst.AVE_ID_SET_SYS_alertReturnProcent, IvaIdUst.AVE_ID_SET_SYS_jounalMaxCount };
            /// <summary>
            /// Fifteen ids for registers 0x0330 to 0x033E, in register order: element N is read
            /// from and written to 0x0330 + N.
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0330_0x033E = { IvaIdUst.AVE_ID_SET_materlalDistance, IvaIdUst.AVE_ID_SET_materlalType, IvaIdUst.AVE_ID_SET_warrningLevel, IvaIdUst.AVE_ID_SET_alertLevel, IvaIdUst.AVE_ID_SET_relayWorkMode, IvaIdUst.AVE_ID_SET_jounalTempoDelta, IvaIdUst.AVE_ID_SET_jounalTempoTime, IvaIdUst.AVE_ID_SET_reserved03, IvaIdUst.AVE_ID_SET_compensationAlgoritm, IvaIdUst.IVA_ID_SET_address, IvaIdUst.IVA_ID_SET_speed , IvaIdUst.IVA_ID_SET_parity ,IvaIdUst.IVA_ID_SET_stopbits ,IvaIdUst.AVE_ID_SET_pwd1, IvaIdUst.AVE_ID_SET_measureUnit };
            /// <summary>
            /// Seven 32-bit ids from 0x0360 to 0x036D. Element N occupies registers 0x0360 + 2N and
            /// 0x0361 + 2N, which is why reads and writes of this group use twice the array length
            /// as the register count.
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0360_0x036D = { IvaIdUst.AVE_ID_SET_warrningDelay, IvaIdUst.AVE_ID_SET_alertDelay, IvaIdUst.AVE_ID_SET_warrningReturn, IvaIdUst.AVE_ID_SET_alertRetun , IvaIdUst.IVA_ID_SET_btname0 , IvaIdUst.IVA_ID_SET_btname1 , IvaIdUst.IVA_ID_SET_btname2 };
            /// <summary>
            /// Builds the table, passing each Settings its register address as the first argument.
            /// groupID names which of the three arrays holds the id, and accessWriteLevel is 3 for
            /// group 0 and 1 for the others. Group 2 entries set byteSize to 4, so GetUst and
            /// SetUst move two registers for them.
            /// </summary>
            static Ust()
            {
                _model = new Ust();
                // 147 slots, one per possible id value; slots never assigned stay null.
                AddrToUst = new Settings[147];
                // Group 0: registers 0x0300 to 0x030C, in the same order as
                // s_pSETTINGS_0x0300_0x030C.
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_SYS_RS485] = new Settings(0x0300 + 0x0000, 0, 1, 1, 1) { groupID = 0, accessWriteLevel = 3};
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_SYS_matrixFreq] = new Settings(0x0300 + 0x0001, 0,   7, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_SYS_matrixType] = new Settings(0x0300 + 0x0002, 0, 1, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_SYS_dinCount] = new Settings(0x0300 + 0x0003, 0, 1, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_SYS_doutCount] = new Settings(0x0300 + 0x0004, 0, 1, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_SYS_analogCount] = new Settings(0x0300 + 0x0005, 0, 1, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_SYS_time_r1] = new Settings(0x0300 + 0x0006, 60, 200, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_SYS_time_r2] = new Settings(0x0300 + 0x0007, 60, 1200, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_SYS_power] = new Settings(0x0300 + 0x0008, 24, 220, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_SYS_microphoneCount] = new Settings(0x0300 + 0x0009, 0, 1, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_SYS_warringReturnProcent] = new Settings(0x0300 + 0x000A, 0, 100, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_SYS_alertReturnProcent] = new Settings(0x0300 + 0x000B, 0, 100, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_SYS_jounalMaxCount] = new Settings(0x0300 + 0x000C, 0, 1, 1, 1) { groupID = 0, accessWriteLevel = 3 };
                // Group 1 starts at 0x0330. Offsets 0x0000 to 0x000E follow the array order, and
                // reordering one side without the other would put reply words into the wrong ids.
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_materlalDistance] = new Settings(0x0330 + 0x0000, 10, 1500, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_materlalType] = new Settings(0x0330 + 0x0001, 0,   5, 1, 1) { groupID =1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_warrningLevel] = new Settings(0x0330 + 0x0002, 0,   300, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_alertLevel] = new Settings(0x0330 + 0x0003, 0,   300, 1, 1) { groupID= 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_relayWorkMode] = new Settings(0x0330 + 0x0004, 0,   1, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_jounalTempoDelta] = new Settings(0x0330 + 0x0005, 1, 3400, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_jounalTempoTime] = new Settings(0x0330 + 0x0006, 1,   65535, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_reserved03] = new Settings(0x0330 + 0x0007, 0, 0, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_compensationAlgoritm] = new Settings(0x0330 + 0x0008, 0, 1, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_address] = new Settings(0x0330 + 0x0009, 1, 247, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_speed] = new Settings(0x0330 + 0x000A, 0, 6, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_parity] = new Settings(0x0330 + 0x000B, 0, 2, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_stopbits] = new Settings(0x0330 + 0x000C, 0, 2, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_pwd1] = new Settings(0x0330 + 0x000D, 0, 65535, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_measureUnit] = new Settings(0x0330 + 0x000E, 0, 65535, 1, 1) { groupID = 1, accessWriteLevel = 1 };
                // Group 2 offsets step by 2 because each value spans two registers. btname0 to
                // btname2 at 0x0368, 0x036A and 0x036C are the six registers SetBluetothName
                // writes in one request.
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_warrningDelay] = new Settings(0x0360 + 0x0000, 1000, 65535, 1, 1) { groupID = 2, accessWriteLevel = 1, byteSize = 4 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_alertDelay] = new Settings(0x0360 + 0x0002, 1000, 65535, 1, 1) { groupID = 2, accessWriteLevel = 1, byteSize = 4 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_warrningReturn] = new Settings(0x0360 + 0x0004, 1000, 65535, 1, 1) { groupID = 2, accessWriteLevel = 1, byteSize = 4 };
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_alertRetun] = new Settings(0x0360 + 0x0006, 1000, 65535, 1, 1) { groupID = 2, accessWriteLevel = 1, byteSize = 4 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_btname0] = new Settings(0x0360 + 0x0008, 0, 268435455, 1, 1) { groupID = 2, accessWriteLevel = 1, byteSize = 4 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_btname1] = new Settings(0x0360 + 0x000A, 0, 268435455, 1, 1) { groupID = 2, accessWriteLevel = 1, byteSize = 4 };
                AddrToUst[(int)IvaIdUst.IVA_ID_SET_btname2] = new Settings(0x0360 + 0x000C, 0, 268435455, 1, 1) { groupID = 2, accessWriteLevel = 1, byteSize = 4 };
                // This entry shares address 0x0300 with IVA_ID_SET_SYS_RS485 and belongs to none
                // of the group arrays, so only single-setting calls reach it.
                AddrToUst[(int)IvaIdUst.AVE_ID_SET_SYS_ContBufFifo] = new Settings(0x0300, 0, 1, 1, 1);
            }
            /// <summary>
            /// The static constructor already assigns _model, so the getter normally just returns
            /// that instance; the null branch only runs if _model has been cleared.
            /// </summary>
            public static Ust Instance
            {
                get
                {
                    if (_model == null)
                    {
                        if (_model == null)
                        {
                            _model = new Ust();
                        }
                    }
                    return _model;
                }
            }

            /// <summary>
            /// Returns 0 for ids without a table entry rather than throwing.
            /// </summary>
            public ushort GetAddrSetting(IvaIdUst ivaId)
            {
                if (AddrToUst[(int)ivaId] != null)
                {
                    return AddrToUst[(int)ivaId].AddrMb;
                }
                return 0;
            }


            /// <summary>
            /// Returns null for ids without an entry. GetUst and SetUst read byteSize from the
            /// result, so they need a registered id.
            /// </summary>
            public Settings GetSetting(IvaIdUst ivaId)
            {
                return AddrToUst[(int)ivaId];
            }

            /// <summary>
            /// Same lookup by raw index; indexes of 147 or more throw IndexOutOfRangeException.
            /// </summary>
            public Settings GetSetting(int ivaId)
            {
                return AddrToUst[ivaId];
            }

            public ushort GetAddrSetting(int ivaId)
            {
                return GetAddrSetting((IvaIdUst)ivaId);
            }

            /// <summary>
            /// Returns the table array itself, not a copy; callers here use only its Length (147)
            /// to size their caches.
            /// </summary>
            public Settings[] GetSettings()
            {
                return AddrToUst;
            }
        }


        /// <summary>
        /// The device type number is stored in the inherited idDevice_ field.
        /// </summary>
        public MMAgave():base()
        {
            idDevice_ = 27;
        }

        public override int GetSerialNum()
        {
            // Reads two registers starting one past ADDR_ID_DEVICE and combines them with
            // Convert.GetDWord. With no reply, 0 is returned.
            byte[] buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)(ADDR_ID_DEVICE + 1), 2, null, 500, 2);
            if (buf == null)
            {
                return 0;
            }
            return Convert.GetDWord(buf, 0);
        }

        public override void SetSerialNum(UInt32 SerialNum)
        {
            // Splits the 32-bit number into registers and writes them to the same two registers
            // GetSerialNum reads; the reply is not checked.
            ushort[] bits = Convert.GetWords(SerialNum);
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)(ADDR_ID_DEVICE + 1), bits.Length, bits, 500, 2);
        }

        public override void SetSerialNum(string SerialNum)
        {
            UInt32 temp;
            // Text that does not parse as an unsigned 32-bit number, such as "12a" or "-5", is
            // ignored and nothing is written.
            if (UInt32.TryParse(SerialNum, out temp))
                SetSerialNum(temp);
        }


        public override string GetVersionPO()
        {
            string res = "";
            int idx = 0;
            // Reads three registers at 0x0105 and decodes the first two; a short or missing reply
            // gives an empty string.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0105, 3, null, 500, 2);
            if (buff != null && buff.Length >= 6)
            {
                // The first word holds the year in 5 bits, the month in 4 bits and the day in 6
                // bits, and the month takes its lowest bit from bit 7 of byte 1. Bytes 0x2A, 0xC5
                // give year 5, month ((84|1)&15) = 5 and day 197&63 = 5. The second word is the
                // revision, giving "5.5.5.rev".
                int year = (buff[idx] >> 3);
                int month = ((buff[idx] << 1) | (buff[idx + 1] >> 7)) & 0x0F;
                int day = (buff[idx + 1] & 0x3F);
                int revision = Convert.GetWord(buff[2], buff[3]);
                res = year.ToString() + "." + month.ToString() + "." + day.ToString() + "." + revision.ToString();
            }
            return res;
        }

        public override DateTime GetDateTimeProductionDevice()
        {
            DateTime result = new DateTime();
            // Two registers at 0x0103 hold the production stamp. Day is in the top 5 bits of byte
            // 0, the month is split across the low 3 bits of byte 0 and the top bit of byte 1,
            // year minus 2000 is in the low 7 bits of byte 1, then come a minute byte and an hour
            // byte. SetDateTimeProductionDevice writes the same layout.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0103, 2, null, 500, 2); //2 слова

            if (buff == null)
            {
                return result;
            }
            int idx = 0;
            int day = (buff[idx] >> 3);
            int month = ((buff[idx] << 1) | (buff[idx + 1] >> 7)) & 0x0F;
            // For bytes 0x79 and 0x95: day is 121 >> 3 = 15, month is (242 | 1) & 15 = 3, and year
            // is 2000 + (149 & 127) = 2021.
            int year = 2000 + (buff[idx + 1] & 0x7F);
            idx += 2;
            int minute = buff[idx++];
            int hour = buff[idx];

            try
            {
                // An impossible combination, such as month 0 or 31 April, makes the constructor
                // throw; the catch leaves result as the default DateTime (year 1).
                result = new DateTime(year, month, day, hour, minute, 0);
            }
            catch { }    // проверяем корректность даты                    

            return result;
        }

        public override void SetDateTimeProductionDevice(DateTime dateTime)
        {
            byte[] buf = new byte[4];
            int idx = 0;
            // Inverse of GetDateTimeProductionDevice. For 15 March 2021 10:30, byte 0 is (15 << 3)
            // | (3 >> 1) = 0x79, byte 1 is ((3 & 1) << 7) | 21 = 0x95, byte 2 is 30 and byte 3 is
            // 10.
            buf[idx] = (byte)(dateTime.Day << 3);
            buf[idx] = (byte)((buf[idx] & 0xF8) | (byte)(dateTime.Month >> 1));
            idx++;
            buf[idx] = (byte)((dateTime.Month & 0x01) << 7);
            // Only years 2000 to 2127 fit the 7 bits and round-trip through the reader.
            buf[idx] = (byte)((buf[idx] & 0x80) | (byte)(dateTime.Year - 2000));
            idx++;
            buf[idx] = (byte)dateTime.Minute;
            idx++;
            buf[idx] = (byte)dateTime.Hour;
            // The four bytes become two registers written to 0x0103 in one request; the reply is
            // not checked.
            ushort[] regs = new ushort[2];
            regs[0] = global::Modbus.Utility.Convert.GetWord(buf, 0);
            regs[1] = global::Modbus.Utility.Convert.GetWord(buf, 2);
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 0x0103, 2, regs, 500, 2); //2 слова
        }

        public override DateTime GetDateTimeProductionPO()
        {
            DateTime result = new DateTime();
            // One register at 0x0107 uses the day, month and year bit layout of the production
            // date, but the decoded month is incremented, so bytes 0x79, 0x95 give 15 April 2021.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0107, 1, null, 500, 2); //1 слово
            if (buff == null)
            {
                return result;
            }
            int idx = 0;
            int day = (buff[idx] >> 3);
            int month = (((buff[idx] << 1) | (buff[idx + 1] >> 7)) & 0x0F) + 1;
            int year = 2000 + (buff[idx + 1] & 0x7F);
            try
            {
                // An invalid date is caught here and the default DateTime is returned.
                result = new DateTime(year, month, day);
            }
            catch { }

            return result;
        }

        public override DateTime GetDateTime()
        {
            // Reads the eight clock registers that SynchTime writes at 0x0108 (16 bytes); no reply
            // gives the default DateTime.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0108, 8, null, 500, 2); //8 слов
            if (buff == null)
            {
                return new DateTime();
            }
            // Decoding runs backwards from the last byte, each field being (buff[idx-1] << 8) |
            // buff[idx]. Bytes 14-15 hold the year, 12-13 the month, 10-11 the day, 8-9 the
            // weekday (skipped), then hour, minute and second, down to the millisecond in bytes
            // 0-1.
            int idx = 15;
            int Year = (buff[idx - 1] << 8) | buff[idx];
            idx -= 2;
            int Month = (buff[idx - 1] << 8) | buff[idx];
            idx -= 2;
            int Day = (buff[idx - 1] << 8) | buff[idx];
            idx -= 2;
            // день недели не используется
            idx -= 2;
            int Hour = (buff[idx - 1] << 8) | buff[idx];
            idx -= 2;
            int Minute = (buff[idx - 1] << 8) | buff[idx];
            idx -= 2;
            int Second = (buff[idx - 1] << 8) | buff[idx];
            idx -= 2;
            int Millisecond = (buff[idx - 1] << 8) | buff[idx];
            DateTime temptime = new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
            Logger.Debug($"Получено имя дата/время:{temptime}");
            return temptime;
        }

        public bool SetTestDiods(int numBit)
        {
            // Writes one register at 0x011F with a single bit set, so numBit 3 writes 0x0008. The
            // result is true for any reply, refusal included.
            ushort addr = 0x011F;
            ushort[] data = new ushort[1];
            data[0] = (ushort)(1 << numBit);

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, data.Length, data, 500, 2);
            return resp != null;
        }

        public override uint GetUst(IvaIdUst idUst)
        {
            uint result = 0;
            // Reads byteSize / 2 registers at the table address, so group 2 ids read two
            // registers.
            ushort addr = IvaUst.GetAddrSetting(idUst);
            uint countRegs = IvaUst.GetSetting(idUst).byteSize / 2;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, (int)countRegs, null, 500, 2);
            // No reply returns 0, the same as a stored zero.
            if (resp == null)
            {
                return 0;
            }
            // A 2-byte reply is one 16-bit word and a 4-byte reply one 32-bit value via GetWord32;
            // any other length leaves 0.
            if (resp.Length == 2)
            {
                result = Convert.GetWord(resp[0], resp[1]);
            }
            else if (resp.Length == 4)
            {
                result = Convert.GetWord32(resp, 0);
            }
            // The value also goes into the main cache when that cache exists, but never into
            // settingsForSevice.
            if (settings != null)
            {
                settings[(int)idUst] = result;
            }
            return result;
        }

        public uint? GetIsUst(IvaIdUst idUst)
        {
            return 0;
        }

        public override uint[] GetSettingsForService()
        {
            return GetSettingsForService(false);
        }

        /// <summary>
        /// Lazy service read: the first call allocates and reads. Later calls return the same array
        /// unless force is true, in which case the device is read again and the field receives a
        /// new array.
        /// </summary>
        public override uint[] GetSettingsForService(bool force = false)
        {
            if (settingsForSevice == null)
            {
                settingsForSevice = new uint[Ust.Instance.GetSettings().Length];
                ReadSettingsForServiceFromDevice();
            }
            else if (force)
            {
                ReadSettingsForServiceFromDevice();
            }
            return settingsForSevice;
        }


        public override void ReadSettingsForServiceFromDevice()
        {
            // Reads group 0 (13 registers from 0x0300) and group 1 (15 registers from 0x0330) into
            // a fresh array, then publishes it in one assignment. If either read gets no reply an
            // exception is thrown and the previous array stays in place; group 2 slots of the new
            // array stay 0.
            uint[] sttingsService = new uint[Ust.Instance.GetSettings().Length];
            int countBytes = 0;
            int countSettings;

            countSettings = Ust.s_pSETTINGS_0x0300_0x030C.Length;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0300, countSettings, null, 500, 2);
            if (resp == null)
            {
                throw new System.Exception("recive group s_pSETTINGS_0x0300_0x030E error");
            }
            // Word idx of the reply belongs to element idx of the group array, which is why those
            // arrays must follow register order.
            for (int idx = 0; idx < resp.Length / 2; idx++)
            {
                sttingsService[(int)Ust.s_pSETTINGS_0x0300_0x030C[idx]] = Convert.GetWord(resp, idx * 2);
            }

            countBytes += countSettings;

            countSettings = Ust.s_pSETTINGS_0x0330_0x033E.Length;
            resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0330, countSettings, null, 500, 2);
            if (resp == null)
            {
                throw new System.Exception("recive group s_pSETTINGS_0x0330_0x033E error");
            }
            for (int idx = 0; idx < resp.Length / 2; idx++)
            {
                sttingsService[(int)Ust.s_pSETTINGS_0x0330_0x033E[idx]] = Convert.GetWord(resp, idx * 2);
            }
            countBytes += countSettings;

            settingsForSevice = sttingsService;
        }


        public override uint[] GetSettings()
        {
            return GetSettings(false);
        }

        /// <summary>
        /// A null cache forces the first read. With force, the same array is refilled in place, so
        /// references obtained earlier see the new values.
        /// </summary>
        public override uint[] GetSettings(bool force = false)
        {
            if (settings == null)
            {
                settings = new uint[Ust.Instance.GetSettings().Length];
                force = true;
            }
            if (force)
            {
                ReadSettingsFromDevice();
            }
            return settings;
        }

        /// <summary>
        /// Reads all three groups into the existing settings array, which GetSettings must already
        /// have allocated. Each read without a reply throws, and groups read before it keep their
        /// new values.
        /// </summary>
        public override void ReadSettingsFromDevice()
        {
            Logger.Info("Чтение уставок начато");
            int countBytes = 0;
            int countSettings;

            countSettings = Ust.s_pSETTINGS_0x0300_0x030C.Length;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0300, countSettings, null, 500, 2);
            if (resp == null)
            {
                throw new System.Exception("recive group s_pSETTINGS_0x0300_0x030E error");
            }
            for (int idx = 0; idx < resp.Length / 2; idx++)
            {
                settings[(int)Ust.s_pSETTINGS_0x0300_0x030C[idx]] = Convert.GetWord(resp, idx * 2);
            }
            countBytes += countSettings;

            countSettings = Ust.s_pSETTINGS_0x0330_0x033E.Length;
            resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0330, countSettings, null, 500, 2);
            if (resp == null)
            {
                throw new System.Exception("recive group s_pSETTINGS_0x0330_0x033E error");
            }
            for (int idx = 0; idx < resp.Length / 2; idx++)
            {
                // The bound check skips ids that would fall outside the 147-entry table.
                if ((int)Ust.s_pSETTINGS_0x0330_0x033E[idx] < Ust.Instance.GetSettings().Length)
                    settings[(int)Ust.s_pSETTINGS_0x0330_0x033E[idx]] = Convert.GetWord(resp, idx * 2);
            }
            countBytes += countSettings;
            // Group 2 needs two registers per id: 7 ids give 14 registers and 28 bytes, decoded as
            // seven 32-bit values at byte offsets 0, 4 and so on up to 24.
            countSettings = Ust.s_pSETTINGS_0x0360_0x036D.Length * 2;

            resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0360, countSettings, null, 500, 2);
            if (resp == null)
            {
                throw new System.Exception("recive group s_pSETTINGS_0x03D0_0x03D4 error");
            }
            for (int idx = 0; idx < resp.Length / 4; idx++)
            {
                if ((int)Ust.s_pSETTINGS_0x0360_0x036D[idx] < Ust.Instance.GetSettings().Length)
                    settings[(int)Ust.s_pSETTINGS_0x0360_0x036D[idx]] = Convert.GetWord32(resp, 0 + idx * 4);
            }

            countBytes += countSettings;

            Logger.Info("Чтение уставок окончено");
        }

        public override bool SetSettings(UInt32[] data, bool isAccessSettings = true)
        {
            // data becomes the new settings cache before any write, whatever the outcome. The
            // first missing reply returns false and stops the sequence, so earlier groups may
            // already be written.
            this.settings = data;
            int countBytes = 0;
            int LEN_CONTER_1 = 2;
            int countSettings;

            // Only the last LEN_CONTER_1 = 2 ids of group 0 are sent. With 13 ids countSettings is
            // 11, so elements 11 and 12 go to 0x030B and 0x030C, and registers 0x0300 to 0x030A
            // are not written.
            countSettings = Ust.s_pSETTINGS_0x0300_0x030C.Length - LEN_CONTER_1;
            ushort[] usdat = new ushort[LEN_CONTER_1];
            for (int idx = 0; idx < usdat.Length; idx++)
            {
                usdat[idx] = (ushort)data[(int)Ust.s_pSETTINGS_0x0300_0x030C[idx + countSettings]];
            }
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)(0x0300 + countSettings), LEN_CONTER_1, usdat, 500, 2) == null)
            {
                return false;
            }
            countBytes+= Ust.s_pSETTINGS_0x0300_0x030C.Length;

            countSettings = Ust.s_pSETTINGS_0x0330_0x033E.Length;
            usdat = new ushort[countSettings];
            for (int idx = 0; idx < usdat.Length; idx++)
            {
                // An id outside the table leaves a 0 word in its slot of the request.
                if ((int)Ust.s_pSETTINGS_0x0330_0x033E[idx] < Ust.Instance.GetSettings().Length)
                {
                    usdat[idx] = (ushort)data[(int)Ust.s_pSETTINGS_0x0330_0x033E[idx]];
                }
            }
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 0x0330, countSettings, usdat, 500, 2) == null)
            {
                return false;
            }
            countBytes += Ust.s_pSETTINGS_0x0330_0x033E.Length;

            // Each 32-bit value is split by Convert.GetWords into two adjacent words, giving 14
            // registers written from 0x0360.
            countSettings = Ust.s_pSETTINGS_0x0360_0x036D.Length * 2;
            usdat = new ushort[countSettings];
            for (int idx = 0; idx < usdat.Length / 2; idx++)
            {
                ushort[] words = Convert.GetWords(data[(int)Ust.s_pSETTINGS_0x0360_0x036D[idx]]);
                usdat[idx * 2] = words[0];
                usdat[idx * 2 + 1] = words[1];
            }
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 0x0360, countSettings, usdat, 500, 2) == null)
            {
                return false;
            }
            countBytes += Ust.s_pSETTINGS_0x0360_0x036D.Length;

            return true;
        }

        public override uint[] GetFastSettings()
        {
            return GetFastSettings(false);
        }

        public override uint[] GetFastSettings(bool force = false)
        {
            // Allocates a new array and reads the device whenever the cache is empty or force is
            // true; otherwise the cached array is returned.
            if (fastsettings == null || force == true)
            {
                fastsettings = new uint[Ust.Instance.GetSettings().Length];

                ReadFastSettingsFromDevice();
            }
            else if (force)
            {
                ReadFastSettingsFromDevice();
            }
            return fastsettings;
        }

        public override void ReadFastSettingsFromDevice()
        {
            // One register is read at 0x0316 and decoded as one word into the USB-type slot.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0316, 1, null, 500, 2);
            if (resp == null)
            {
                // No reply throws. The array must already exist, which GetFastSettings ensures.
                throw new System.Exception("recive group 0x030F error");
            }
            fastsettings[(int)IvaIdUst.IVA_ID_SET_SYS_UP_usbType] = Convert.GetWord(resp, 0);
        }

        public override uint[] GetFastSettings(ref IrisTransport.ITransport serialPort, uint addrMb)
        {
            return GetFastSettings(ref serialPort, addrMb, false);
        }

        public override uint[] GetFastSettings(ref IrisTransport.ITransport serialPort, uint addrMb, bool force = false)
        {
            // Variant that goes through a caller-supplied transport and Modbus address instead of
            // the instance's own link. The read happens on the first call, or again only when
            // force is set, and then refills the cached array in place.
            if (fastsettings == null)
            {
                fastsettings = new uint[Ust.Instance.GetSettings().Length];
                ReadFastSettingsFromDevice(ref serialPort, addrMb);
            }
            else if (force)
            {
                ReadFastSettingsFromDevice(ref serialPort, addrMb);
            }
            return fastsettings;
        }

        public override void ReadFastSettingsFromDevice(ref IrisTransport.ITransport serialPort, uint addrMb)
        {
            // Reads two registers at 0x030F with a 1000 ms wait and 3, and stores them as one
            // 32-bit value in the usbType slot, unlike the one-register read of the parameterless
            // version.
            byte[] resp = modbusTransport.SendRequestToPort(ref serialPort, addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x030F, 2, null, 1000, 3);
            if (resp == null)
            {
                throw new System.Exception("recive group 0x0311 error");
            }
            fastsettings[(int)IvaIdUst.IVA_ID_SET_SYS_UP_usbType] = (uint)Convert.GetDWord(resp, 0);         
        }

        /// <summary>
        /// Запись уставки
        /// </summary>
        /// <param name="idUstt">id Уставки</param>
        /// <param name="val">значение уставки</param>
        public override bool SetUst(int idUstt, int val)
        {
            IvaIdUst ucstId = (IvaIdUst)idUstt;
            // The request takes byteSize / 2 registers at the id's address from the words
            // Convert.GetDWord produces for val, so group 2 ids get a two-register write.
            ushort[] usb = Convert.GetDWord(val);
            ushort adrs = IvaUst.GetAddrSetting(ucstId);
            uint byteSize = IvaUst.GetSetting(ucstId).byteSize / 2;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, adrs, (int)byteSize, usb, 500, 2);
            // A reply starting FF FF 80 is a refusal: false is returned before the cache is
            // touched.
            if (resp != null && resp.Length >= 3 && resp[0] == 0xFF && resp[1] == 0xFF && resp[2] == 0x80)
            {
                return false;
            }
            if (settings != null) settings[(int)ucstId] = (uint)val;
            return resp != null;
        }

        public override bool SetBluetothName(string val)
        {
            byte[] buf = new byte[12];
            // Encoding.Default fills a zeroed 12-byte buffer, so shorter names are padded with
            // zero bytes, which GetBluetothName strips. A name whose encoding exceeds 12 bytes
            // makes GetBytes throw.
            System.Text.Encoding.Default.GetBytes(val, 0, val.Length, buf, 0);
            ushort[] name = new ushort[6];
            // The bytes are swapped within each register, so character 0 is the low byte of
            // register 0x0368, the first register of btname0.
            name[0] = Convert.GetWord(buf[1], buf[0]);
            name[1] = Convert.GetWord(buf[3], buf[2]);
            name[2] = Convert.GetWord(buf[5], buf[4]);
            name[3] = Convert.GetWord(buf[7], buf[6]);
            name[4] = Convert.GetWord(buf[9], buf[8]);
            name[5] = Convert.GetWord(buf[11], buf[10]);

            // 0x0368 is the address of btname0 in the Ust table, and six registers cover btname0
            // to btname2. The settings cache is not updated, so GetBluetothName shows the new name
            // only after a forced GetSettings.
            ushort offsetSetting = 0x0368;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, offsetSetting, name.Length, name, 500, 2);
            if (resp != null && resp.Length >= 3 && resp[0] == 0xFF && resp[1] == 0xFF && resp[2] == 0x80)
            {
                return false;
            }

            return resp != null;
        }

        public bool SetAccessAll()
        {
            // Writes a fixed value to the access register 0x012A and returns true without looking
            // at the reply.
            ushort idAccess = (ushort)0x012A;
            ushort[] data = new ushort[1];
            data[0] = (ushort)0x80F7;

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, idAccess, 1, data, 500, 2);
            return true;
        }

        public override bool SetAccess(ushort Pass)
        {
            ushort idAccess = (ushort)0x012A;
            ushort[] data = new ushort[1];
            data[0] = Pass;

            // Only the FF FF 80 refusal gives false; a missing reply still returns true.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, idAccess, 1, data, 500, 2);
            if (resp != null && resp.Length >= 3 && resp[0] == 0xFF && resp[1] == 0xFF && resp[2] == 0x80)
            {
                return false;
            }
            Logger.Debug("Отправлен пароль на доступ");
            return true;
        }

        public override byte? GetAccess()
        {
            Logger.Debug("Запрос доступа");
            ushort idAccess = (ushort)0x0129;
            // Reads one register at 0x0129 and returns its second byte, the low byte under the
            // big-endian reading used elsewhere here. null means no reply or a refusal.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, idAccess, 1, null, 500, 2);
            if (resp != null && resp.Length >= 3 && resp[0] == 0xFF && resp[1] == 0xFF && resp[2] == 0x80)
            {
                return null;
            }
            if (resp == null)
            {
                return null;
            }
            Logger.Debug($"получен уровнь доступа{resp?[1]}");

            return resp[1];
        }

        public override bool SynchTime(DateTime dateTime, TimeZoneInfo timeZone)
        {
            ushort addrId = 0x0108;
            // Nine registers from 0x0108 in the order GetDateTime decodes them, plus the UTC
            // offset in minutes as the ninth.
            ushort[] data = new ushort[9];
            int idx = 0;
            data[idx++] = (ushort)dateTime.Millisecond;
            data[idx++] = (ushort)dateTime.Second;
            data[idx++] = (ushort)dateTime.Minute;
            data[idx++] = (ushort)dateTime.Hour;
            // DayOfWeek.Sunday is 0, so Sunday is sent as 1 and Saturday as 7.
            data[idx++] = (ushort)(1 + (int)dateTime.DayOfWeek);
            data[idx++] = (ushort)dateTime.Day;
            data[idx++] = (ushort)dateTime.Month;
            data[idx++] = (ushort)dateTime.Year;
            // BaseUtcOffset excludes daylight saving. Negative offsets wrap in the ushort cast, so
            // -180 minutes becomes 65356.
            data[idx++] = (ushort)timeZone.BaseUtcOffset.TotalMinutes;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrId, data.Length, data, 500, 2);
            // Only the refusal pattern gives false; a missing reply still returns true.
            if (resp != null && resp.Length >= 3 && resp[0] == 0xFF && resp[1] == 0xFF && resp[2] == 0x80)
            {
                return false;
            }
            return true;
        }

        public override byte[] ReadTime()
        {
            ushort startIdx = 0x0108;
            // Returns the raw 18 bytes of the nine clock registers, or null on refusal or no
            // reply.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, startIdx, 9, null, 500, 2);
            if (resp != null && resp.Length >= 3 && resp[0] == 0xFF && resp[1] == 0xFF && resp[2] == 0x80)
            {
                return null;
            }

            return resp;
        }

        #region Сигналы (уставки с другими адресами)
        /// <summary>
        /// Чтение информации о сигналах самодиагностики, в том числе ошибках интерфейсов, датчиков, питания.
        /// 1 - событие произошло и не происходило более 10 минут
        /// 0 - Обнаружено повторно не ранее 10 минуты события
        /// </summary>
        public override bool[] GetSignalssSelfDiagnostic()
        {
            ushort startIdx = 0x0390;  //912
            // Two registers, four bytes, hold the flag bits; no reply gives null.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, startIdx, 2, null, 500, 2);
            if (resp == null)
            {
                return null;
            }

            bool[] result = new bool[COUNT_SIGN_DIAG];
            int idx = 0;
            int count = 0;
            while (idx < COUNT_SIGN_DIAG)
            {
                // Bit number count selects byte count / 8 with each pair of bytes swapped (0 with
                // 1, 2 with 3), because each register's high byte comes first. Bits 0-7 are in
                // resp[1], 8-15 in resp[0] and 16-23 in resp[3].
                int ii = count / 8;
                ii = (ii % 2 == 1) ? ii - 1 : ii + 1;
                // Bits 3, 4, 9, 10 and 11 produce no entry, so the 17 results come from bits 0-2,
                // 5-8 and 12-21. For example, result[3] is bit 5 and result[7] is bit 12.
                if (count == 3 || count == 4 || count == 9 || count == 10 || count == 11)
                {
                    count++;
                    continue;
                }
                else
                {
                    result[idx] = (resp[ii] & (1 << (count % 8))) > 0;
                    count++;
                    idx++;
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// Чтенеи ДИ
        /// </summary>
        public override bool[] GetDI()
        {
            bool[] result = new bool[COUNT_DI];
            int AddressSignal = 0x0130;
            // One register (ceil(1/16) = 1) at 0x0130 is passed through Convert.GetByteModbus
            // before the bit test; with COUNT_DI of 1 only bit 0 of byte 0 is read.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling((double)COUNT_DI / 16), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            resp = Convert.GetByteModbus(resp);
            for (int idx = 0; idx < COUNT_DI; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << idx)) > 0;
            }
            return result;
        }
        /// <summary>
        /// Чтенеи ДО
        /// </summary>
        public override bool[] GetDO()
        {
            bool[] result = new bool[COUNT_DO];
            int AddressSignal = 0x0131;
            // Reads the output register 0x0131, the one SetDo writes; the two outputs are bits 0
            // and 1 of the first converted byte.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling((double)COUNT_DO / 16), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            resp = Convert.GetByteModbus(resp);
            for (int idx = 0; idx < COUNT_DO; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << (idx % 8))) > 0;
            }
            return result;
        }
        #endregion


        #region Задание реле
        /// <summary>
        /// Установка состояния Дискрентных выходов <param name="numDo">Номер ДО</param>
        /// <param name="val">Значение ДО</param>
        /// </summary>
        public override void SetDo(int numDo, bool val)
        {
            int AddressSignal = 0x0131;
            // For the outputs here (numDo 0 or 1) the buffer is one register with only the
            // requested bit set when val is true. The write replaces the whole register: setting
            // output 1 sends 0x0002 and clears output 0, and val false sends 0, clearing both.
            ushort[] buff = new ushort[(byte)Math.Floor((double)(numDo / 16)) == 0 ? 1 : (byte)Math.Floor((double)(numDo / 16))];
            if (val)
            {
                buff[(byte)(numDo / 16)] = (ushort)(1 << (numDo % 16));
            }
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)AddressSignal, buff.Length, buff, 500, 2);
        }

        /// <summary>
        /// Начало записи Осциллограммы
        /// </summary>
        public override bool GetProcessPuskOscill()
        {
            int AddressSignal = 512;
            // Only the second byte of the register decides the result; no reply counts as false.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, 1, null, 500, 2);
            if (resp == null)
            {
                return false;
            }
            return resp[1] != 0;
        }
        /// <summary>
        /// Чтенеи ПО
        /// </summary>
        public override bool[] GetPO()
        {
            bool[] result = new bool[1];
            int AddressSignal = 320; // 0x0140;
            // Math.Ceiling(0.0625) is 1, since 0.0625 is one flag over 16 bits per register, so
            // one register is read. Only bit 0 of the first converted byte becomes the single
            // result.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling(0.0625), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            resp = Convert.GetByteModbus(resp);
            for (int idx = 0; idx < 1; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << (idx % 8))) > 0;
            }
            return result;
        }
        /// <summary>
        /// Чтенеи ПО для осциллограм
        /// </summary>
        public override bool[] GetPOOsc()
        {
            bool[] result = new bool[1];
            int AddressSignal = 321;
            // Same single-flag read as GetPO, at the next register, 321 (0x0141).
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling(0.0625), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            resp = Convert.GetByteModbus(resp);
            for (int idx = 0; idx < 1; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << (idx % 8))) > 0;
            }
            return result;
        }


        /// <summary>
        /// Чтенеи FLAG для ПО осциллограм
        /// </summary>
        public override bool[] GetFlagOscPO()
        {
            bool[] result = new bool[1];
            int AddressSignal = 896;
            // Reads register 896 (0x0380) and tests bit 0 of the converted bytes.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling(0.0625), null, 500, 2);
            resp = Convert.GetByteModbus(resp);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < 1; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << (idx % 8))) > 0;
            }
            return result;
        }

        public override byte[] GetMaskFlagOscPO()
        {
            int AddressSignal = 896;
            // Returns the raw bytes of register 896 so SetOscPoFlags can change single bits and
            // write the rest back unchanged.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling(0.0625), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            return resp;
        }
        /// <summary>
        /// Чтенеи FLAG для ПО
        /// </summary>
        public override bool[] GetFlagPO()
        {
            bool[] result = new bool[1];
            int AddressSignal = 900;
            // Same single-flag read as GetFlagOscPO, for register 900 (0x0384).
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling(0.0625), null, 500, 2);
            resp = Convert.GetByteModbus(resp);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < 1; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << (idx % 8))) > 0;
            }
            return result;
        }

        public override byte[] GetMaskFlagPO()
        {
            int AddressSignal = 900;
            // Raw bytes of register 900 for the read-modify-write in SetPoFlags.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling(0.0625), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            return resp;
        }
        /// <summary>
        /// Установка состояния FLAG для ПО <param name="numDo">Номер ДО</param>
        /// <param name="val">Значение ДО</param>
        /// </summary>
        public override void SetPoFlag(int numDo, bool val)
        {
            int AddressSignal = 900;
            // Same one-register write as SetDo: the register is replaced by a value with at most
            // the numDo bit set, so other flag bits in it are cleared. SetPoFlags keeps them.
            ushort[] buff = new ushort[(byte)Math.Floor((double)(numDo / 16)) == 0 ? 1 : (byte)Math.Floor((double)(numDo / 16))];
            if (val)
            {
                buff[(byte)(numDo / 16)] = (ushort)(1 << (numDo % 16));
            }
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)AddressSignal, buff.Length, buff, 500, 2);
        }
        /// <summary>
        /// Установка состояния FLAG для ПО по массиву редактирования
        /// </summary>
        public override void SetPoFlags(bool[] maskEdit, bool[] maskVal)
        {
            int AddressSignal = 900;
            // Read-modify-write of register 900; a failed read returns without writing anything.
            byte[] resp = GetMaskFlagPO();
            if (resp == null)
            {
                return;
            }
            int val = Convert.GetWord(resp, 0);
            // Only index 0 is processed, so both arrays need at least one element. A current
            // 0x0006 with maskEdit[0] and maskVal[0] true becomes 0x0007; with maskVal[0] false it
            // stays 0x0006.
            for (int i = 0; i < 1; i++)
            {
                if (maskEdit[i])
                {
                    if (!maskVal[i])
                    {
                        val &= ~(1 << i);
                    }
                    else
                    {
                        val |= (1 << i);
                    }
                }
            }
            // The mask is written back to the one register it was read from.
            ushort[] buff = { (ushort)val };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)AddressSignal, buff.Length, buff, 500, 2);
        }
        /// <summary>
        /// Установка состояния FLAG для ПО осциллограм <param name="numDo">Номер ДО</param>
        /// <param name="val">Значение ДО</param>
        /// </summary>
        public override void SetOscPoFlag(int numDo, bool val)
        {
            int AddressSignal = 896;
            ushort[] buff = new ushort[(byte)Math.Floor((double)(numDo / 16)) == 0 ? 1 : (byte)Math.Floor((double)(numDo / 16))];
            if (val)
            {
                buff[(byte)(numDo / 16)] = (ushort)(1 << (numDo % 16));
            }
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)AddressSignal, buff.Length, buff, 500, 2);
        }
        /// <summary>
        /// Установка состояния FLAG для ПО осциллограм по массиву редактирования
        /// </summary>
        public override void SetOscPoFlags(bool[] maskEdit, bool[] maskVal)
        {
            int AddressSignal = 896;
            // Oscillogram counterpart of SetPoFlags on register 896, with the same bit-0 loop and
            // the same return when the mask cannot be read.
            byte[] resp = GetMaskFlagOscPO();
            if (resp == null)
            {
                return;
            }
            int val = Convert.GetWord(resp, 0);
            for (int i = 0; i < 1; i++)
            {
                if (maskEdit[i])
                {
                    if (!maskVal[i])
                    {
                        val &= ~(1 << i);
                    }
                    else
                    {
                        val |= (1 << i);
                    }
                }
            }
            ushort[] buff = { (ushort)val };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)AddressSignal, buff.Length, buff, 500, 2);
        }

        public override Maximetr GetMaximetr(int numMaxim)
        {
            // Each record is 16 bytes, or 8 registers, from 360. numMaxim * 16 / 2 evaluates left
            // to right, so record 2 starts at 376.
            int addrSignal = 360 + numMaxim * 16 / 2;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSignal, 8, null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            return new Maximetr(resp, 0);
        }

        public override List<Maximetr> GetMaximetrs()
        {
            List<Maximetr> result = new List<Maximetr>();
            int addrSignal = 360;
            int countRegs = LengthOneData;
            // One bulk read of 96 registers from 360 covers 12 records at the offsets GetMaximetr
            // uses. No reply returns null rather than a partial list.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSignal, countRegs, null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < 12; idx++)
            {
                Maximetr maximetr = new Maximetr(resp, idx * 16);
                result.Add(maximetr);
            }
            return result;
        }

        public override float GetAOSAdc(int numAos)
        {
            // Each channel value is a float in two registers from 512, so channel 3 is at 518.
            int addrSignal = 512 + numAos * 4 / 2;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSignal, 2, null, 500, 2);
            if (resp == null)
            {
                return 0;
            }
            // The two bytes of each register are swapped before BitConverter.ToSingle, which reads
            // in the machine's byte order; the other float readers here use Convert.GetFloat
            // instead.
            for (int idx = 0; idx < 2; idx++)
            {
                int pos = idx * 2;
                byte temp = resp[pos];
                resp[pos] = resp[pos + 1];
                resp[pos + 1] = temp;
            }
            return BitConverter.ToSingle(resp, 0);
        }

        public override float[] GetAOSAdc()
        {
            // Six separate requests. A channel with no reply contributes 0, which looks the same
            // as a measured 0.
            float[] result = new float[COUNT_ADC];
            for (int idx = 0; idx < COUNT_ADC; idx++)
            {
                result[idx] = GetAOSAdc(idx);
            }
            return result;
        }

        public override float GetAOSSecondary(int numAos, int baseAddr)
        {
            // Float at baseAddr + 2 * numAos; a missing reply gives 0.
            int addrSignal = baseAddr + numAos * 4 / 2;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSignal, 2, null, 500, 2);
            if (resp == null)
            {
                return 0;
            }
            return Convert.GetFloat(resp, 0);
        }

        public override float[] GetAOSSecondary()
        {
            int addrSignal = 1792;
            float[] result = new float[3];
            // Three floats in six registers from 1792 (0x0700), read in one request; no reply
            // gives null.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSignal, 6, null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < 3; idx++)
            {
                result[idx] = Convert.GetFloat(resp, idx * 4);
            }
            return result;
        }

        public override float[] GetAOSPowerSecondary()
        {
            // Three floats at 1862, 1864 and 1866, one request each; a failed read leaves 0 in its
            // slot.
            int addrSignal = 1862;
            float[] result = new float[3];
            for (int idx = 0; idx < 3; idx++)
            {
                result[idx] = GetAOSSecondary(idx, addrSignal);
            }
            return result;
        }

        public override float GetAOSPrimary(int numAos, int baseAddr)
        {
            int addrSignal = baseAddr + numAos * 4 / 2;
            // Same two-register float read as GetAOSSecondary(int, int).
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSignal, 2, null, 500, 2);
            if (resp == null)
            {
                return 0;
            }
            return Convert.GetFloat(resp, 0);
        }

        public override float[] GetAOSPrimary()
        {
            int addrSignal = 1664; // 0x680, the primary block (GetAOSFreqPrimary, GetAOSPowerPrimary)
            float[] result = new float[3];
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSignal, 6, null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < 3; idx++)
            {
                result[idx] = Convert.GetFloat(resp, idx * 4);
            }
            return result;
        }

        public override float[] GetAOSPowerPrimary()
        {
            // Four floats at 1734, 1736, 1738 and 1740, one request each.
            int addrSignal = 1734;
            float[] result = new float[4];
            for (int idx = 0; idx < 4; idx++)
            {
                result[idx] = GetAOSPrimary(idx, addrSignal);
            }
            return result;
        }

        public override float GetAOSFreqPrimary()
        {
            // 1676 is 12 registers past 1664, the base of GetAOSPrimary(); one float is read
            // there.
            int addrSignal = 1676;
            return GetAOSPrimary(0, addrSignal);
        }

        /// <summary>
        /// Чтенеи БОС
        /// </summary>
        public override bool[] GetBOS()
        {
            bool[] result = new bool[COUNT_BOS];
            int AddressSignal = 0x0134;
            // COUNT_BOS of 11 needs ceil(11/16) = 1 register from 0x0134. Unlike GetDI, the reply
            // bytes are used as received: bits of byte 0 give entries 0-7 and bits 0-2 of byte 1
            // give entries 8-10.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling((double)COUNT_BOS / 16), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < COUNT_BOS; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << (idx % 8))) > 0;
            }
            return result;
        }
        /// <summary>
        /// Чтенеи Переменных состояний
        /// </summary>
        public override bool[] GetDiods()
        {
            bool[] result = new bool[COUNT_DIODS];
            int AddressSignal = 0x0135;
            // Six flags from one register at 0x0135, bits 0-5 of the first reply byte.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling((double)COUNT_DIODS / 16), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < COUNT_DIODS; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << (idx % 8))) > 0;
            }
            return result;
        }
        /// <summary>
        /// Чтенеи ДискретныйИндикаторов
        /// </summary>
        public override bool[] GetBIS()
        {
            bool[] result = new bool[COUNT_BIS];
            int AddressSignal = 0x0137;
            // 24 flags need ceil(24/16) = 2 registers from 0x0137; entries 0-7, 8-15 and 16-23
            // come from reply bytes 0, 1 and 2.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling((double)COUNT_BIS / 16), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            for (int idx = 0; idx < COUNT_BIS; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = ((resp[byteIdx] & (1 << (idx % 8))) > 0);
            }
            return result;
        }
        #endregion
        #region Сигналы

        /// <summary>
        /// Чтение значений всех АЦПов, БОС, ПОС, ПО
        /// </summary>
        public override AdcChanelsData[] GetAdcChanelsData()
        {
            AdcChanelsData[] result = new AdcChanelsData[COUNT_ADC];
            for (int idxAdc = 0; idxAdc < COUNT_ADC; idxAdc++)
            {
                result[idxAdc] = new AdcChanelsData();
                // One request per channel. A channel with no reply is stored as null, replacing
                // the placeholder made just before.
                result[idxAdc] = GetAdcChanelData(idxAdc);
            }
            return result;
        }
        /// <summary>
        /// Чтение значений одного АЦПов,
        /// </summary>
        public override AdcChanelsData GetAdcChanelData(int numAos)
        {
            AdcChanelsData result = new AdcChanelsData();

            int addrSiglans = StartAddrAosData + numAos * LengthOneData;
            // The whole 96-register block (192 bytes) is read, but only bytes 0-19 are decoded:
            // constant part, first harmonic value and angle, minimum and maximum.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSiglans, LengthOneData, null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            result.constVal = Convert.GetFloat(resp, 0);
            Garmonica garmonic = new Garmonica();
            garmonic.curVal = Convert.GetFloat(resp, 4);
            garmonic.ugol = Convert.GetFloat(resp, 8);
            // Only entry 0 of garmonicas is filled here.
            result.garmonicas[0] = garmonic;
            result.AdcMinVal = Convert.GetFloat(resp, 12);
            result.AdcMaxVal = Convert.GetFloat(resp, 16);

            return result;
        }



        /// <summary>
        /// кэф преобразования преобразования АЦП(равно коэф по умолчанию) Не устанавливаются на приборе
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <returns></returns>
        public override float GetKoef(int numAos)
        {
            // Register +0 of the channel block, the float GetAdcChanelSetting decodes as
            // OffsetAdc; no reply gives 0.
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting);
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addrSiglan, 2, null, 500, 2);
            float curKoef = 0;
            if (resp != null)
            {
                curKoef = Convert.GetFloat(resp, 0);
            }
            return curKoef;
        }
        /// <summary>
        /// установка кэф преобразования преобразования АЦП
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="val">значение кэф</param>
        /// <returns></returns>
        public override bool SetKoef(int numAos, float val)
        {
            // Writes the words of Convert.GetDWord(val) to register +0 of the block, the float
            // GetKoef reads back.
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting);
            ushort[] buff = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrSiglan, buff.Length, buff, 500, 2) != null;
        }
        /// <summary>
        /// установка кэф преобразования температуры АЦП
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="val">значение кэф</param>
        /// <returns></returns>
        public override bool SetKoefT(int numAos, float val)
        {
            // The channel argument is replaced by 5, so every call writes 0x14E0 + 5 * 256 + 52 =
            // 0x1A14.
            numAos = 5;
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 4 + 3 * 16);
            ushort[] buff = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrSiglan, buff.Length, buff, 500, 2) != null;
        }
        /// <summary>
        /// установка кэф преобразования температуры АЦП
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="val">значение кэф</param>
        /// <returns></returns>
        public override bool SetKoefTransformT(int numAos, float val)
        {
            numAos = 5;
            // Also fixed to channel 5: two registers after SetKoefT, at 0x1A16.
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 4 + 3 * 16 + 2);
            ushort[] buff = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrSiglan, buff.Length, buff, 500, 2) != null;
        }
        /// <summary>
        /// чтение коэф преобразования кэф преобразования АЦП(равно коэф по умолчанию) Не устанавливаются на приборе
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <returns></returns>
        public override float GetKoefGarmonic(int numAos)
        {
            // Register +2 of the block, the float GetAdcChanelSetting decodes as Ku1.
            int addrSiglan = StartAddrAosSettings + numAos * LengthOneSetting + 2;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSiglan, 2, null, 500, 2);
            float curKoef = 0;
            if (resp != null)
            {
                curKoef = Convert.GetFloat(resp, 0);
            }
            return curKoef;
        }
        /// <summary>
        /// установка кэф преобразования кэф преобразования АЦП
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="val">значение кэф</param>
        /// <returns></returns>
        public override bool SetKoefGarmonic(int numAos, float val, int numGarmonic = 0)
        {
            // Harmonic n's coefficient is at +2 + 2n, so numGarmonic 0 writes the register
            // GetKoefGarmonic reads.
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 2 + numGarmonic * 2);
            ushort[] buff = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrSiglan, buff.Length, buff, 500, 2) != null;
        }
        /// <summary>
        /// установка границ шкалы преобразования кэф преобразования АЦП
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="numRange">номер шкалы</param>
        /// <param name="val">левая граница</param>
        /// <returns></returns>
        public override bool SetLeftGranRange(int numAos, int numRange, float val)
        {
            // Range tables start at +4 (left borders), +44 (K) and +84 (B), two registers per
            // range, so range 3's left border is at +10.
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 4 + numRange * 2);
            ushort[] buff = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrSiglan, buff.Length, buff, 500, 2) != null;
        }
        /// <summary>
        /// установка Коэффициент преобразования кода АЦП КоэффициентK -  А-Х
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="numRange">номер шкалы</param>
        /// <param name="val">значение К</param>
        /// <returns></returns>
        public override bool SetKoefKRange(int numAos, int numRange, float val)
        {
            // K for range r is at +44 + 2r. The 40-register step equals 20 ranges, which matches
            // the offsets GetAdcChanelSetting reads only when Ranges has 20 entries.
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 4 + 40 + numRange * 2);
            ushort[] buff = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrSiglan, buff.Length, buff, 500, 2) != null;
        }
        /// <summary>
        /// установка Коэффициент преобразования кода АЦП B - А-Х
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="numRange">номер шкалы</param>
        /// <param name="val">значение B</param>
        /// <returns></returns>
        public override bool SetKoefBRange(int numAos, int numRange, float val)
        {
            // B for range r is at +84 + 2r, 40 registers after the K table.
            ushort addrSiglan = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 4 + 80 + numRange * 2);
            ushort[] buff = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addrSiglan, buff.Length, buff, 500, 2) != null;
        }
        /// <summary>
        /// чтение настроек АЦП
        /// </summary>
        public override AdcChanelsSettings[] GetAdcChanelsSettings()
        {
            AdcChanelsSettings[] result = new AdcChanelsSettings[COUNT_ADC];
            for (int idxAdc = 0; idxAdc < COUNT_ADC; idxAdc++)
            {
                result[idxAdc] = new AdcChanelsSettings();
                // One settings read per channel; a channel without a reply is stored as null.
                result[idxAdc] = GetAdcChanelSetting(idxAdc);
            }
            return result;
        }
        /// <summary>
        /// чтение настроек одного AДЦ
        /// </summary>
        public override AdcChanelsSettings GetAdcChanelSetting(int numAos)
        {
            AdcChanelsSettings result = new AdcChanelsSettings();

            int addrSiglans = StartAddrAosSettings + numAos * LengthOneSetting;
            // The block is fetched as two 64-register requests, +0 to +63 and +64 to +127, and
            // joined into 256 bytes; either request failing gives null.
            byte[] respFirst = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSiglans, 64, null, 500, 2);
            byte[] respSecond = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)(addrSiglans + 64), 64, null, 500, 2);
            if (respFirst == null || respSecond == null)
            {
                return null;
            }
            byte[] resp = new byte[respFirst.Length + respSecond.Length];
            for (int i = 0; i < respFirst.Length; i++)
            {
                resp[i] = respFirst[i];
            }
            for (int i = 0; i < respSecond.Length; i++)
            {
                resp[respFirst.Length + i] = respSecond[i];
            }
            result.OffsetAdc = Convert.GetFloat(resp, 0);
            result.Ku1 = Convert.GetFloat(resp, 4);
            // Byte 8 (register +4) starts three tables of Ranges.Length floats each: left borders,
            // then K, then B. With 20 ranges, range i's K is at byte 8 + 4i + 80 and its B at 8 +
            // 4i + 160.
            int offsetRange = 8;
            int lenthRange = result.Ranges.Length;
            for (int i = 0; i < lenthRange; i++)
            {
                result.Ranges[i].LeftGran = Convert.GetFloat(resp, offsetRange + i * 4);
                result.Ranges[i].KoefK = Convert.GetFloat(resp, offsetRange + i * 4 + lenthRange * 4);
                result.Ranges[i].KoefB = Convert.GetFloat(resp, offsetRange + i * 4 + lenthRange * 4 * 2);
            }
            // OffsetAdcT and KuT follow the tables; with 20 ranges they sit at bytes 248 and 252,
            // registers +124 and +126.
            offsetRange += lenthRange * 12;
            result.OffsetAdcT = Convert.GetFloat(resp, offsetRange);
            offsetRange += 4;
            result.KuT = Convert.GetFloat(resp, offsetRange);
            return result;
        }
        /// <summary>
        /// номер АЦП
        /// </summary>
        /// <param name="numAos">номер АЦП</param>
        /// <param name="numGarmonic">номер Гармоники</param>
        /// <returns></returns>
        public override float GetAdcChanelNumGarmonic(int numAos, int numGarmonic)
        {
            float result = 0;
            int addrSiglan = StartAddrAosData + numAos * LengthOneData;
            byte[] resp;
            // numGarmonic 0 reads the constant part at +0. Harmonic n is at +2 + 4(n - 1), four
            // registers per harmonic holding value and angle as in GetAdcChanelData, so n = 1
            // reads +2 and n = 2 reads +6. No reply gives 0.
            if (numGarmonic == 0)
            {
                resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSiglan, 2, null, 500, 2);
            }
            else
            {
                addrSiglan += 2 + (numGarmonic - 1) * 4;
                resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSiglan, 2, null, 500, 2);
            }
            if (resp != null)
            {
                result = Convert.GetFloat(resp, 0);
            }
            return result;

        }
        #endregion


        #region методы для работы с настройками RS485 R485
        public override byte[] GetSettingsUsb()
        {
            return null;
        }

        public override byte[] SetSettingsRs485Usb(byte[] settings)
        {
            return null;
        }

        #region Переферия
        public override bool checkIsFirmware()
        {
            // A 64-register read at 0x0100 serves as a presence probe: any reply gives true.
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, MMAgave.LengthOneSetting, 64, null, 500, 2) != null;
        }

        public override bool checkIsFirmwareForTest(int timeWaitResponse_ms)
        {
            // Same probe, with the response wait in milliseconds chosen by the caller.
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, MMAgave.LengthOneSetting, 64, null, timeWaitResponse_ms, 2) != null;
        }

        /// <summary>
        /// Переключение устройства В тестовый режим Watch-Dog
        /// </summary>
        public override bool SetTestWd()
        {
            ushort[] buff = new ushort[1];
            // Bit 15 (0x8000) of register 0x0127 requests the watchdog test; GetSostTestWd reads
            // that same register back.
            buff[0] = 1 << 15;
            ushort addrSiglan = 0x0127;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addrSiglan, 1, buff, 500, 2);
            return resp != null;
        }
        /// <summary>
        /// Чтение состояния тестового режима Watch-Dog
        /// </summary>
        public override byte[] GetSostTestWd()
        {
            ushort addrSiglan = 0x0127;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addrSiglan, 1, null, 500, 2);
        }
        /// <summary>
        /// Переключение устройства в тестовый режим клавиатуры
        /// </summary>
        public override bool SetTestKeyboard(byte timeoutTest = 0)
        {
            ushort[] buff = new ushort[1];
            buff[0] = 1;
            // Bit 0 starts the test and the high byte holds the timeout, so timeoutTest 30 gives
            // 0x1E01. Status is read by GetSostTestKb from 0x0124, the register before this write
            // address.
            buff[0] |= (ushort)(timeoutTest << 8); //значение таймера тайм-аута
            ushort addrSiglan = 0x0125;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addrSiglan, 1, buff, 500, 2);
            return resp != null;
        }
        /// <summary>
        /// Чтение состояния теста клавиатуры
        /// </summary>
        public override byte[] GetSostTestKb()
        {
            ushort addrSiglan = 0x0124;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addrSiglan, 1, null, 500, 2);
        }

        public override byte[] get4toto()
        {
            ushort addrSiglan = 0x1000;
            // Returns the raw bytes of the single register at 0x1000.
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addrSiglan, 1, null, 500, 2);
        }

        public override byte[] GetDevInfo(byte[] listParam)
        {
            return null;
        }

        public override bool RebootToBootloader()
        {
            return false;
        }

        public override bool SetSostDiods(int Sost)
        {
            return false;
        }

        public override bool SetSostDiod(int Sost, int numSign)
        {
            return false;
        }

        public override bool SetSostBlinkers(int Sost)
        {
            return false;
        }

        public override bool SetSostBlinkers(int numBlinker, int Sost)
        {
            return false;
        }
        public override FileInfomations OpenFileInf(byte typeOpen, string pathFile)
        {
            // Returns null when OpenFile gets no reply; otherwise FileInfomations parses the
            // reply, and GetFileCalib then uses its id and sizeFile.
            byte[] bytes = OpenFile(typeOpen, pathFile);
            if (bytes == null)
            {
                return null;
            }
            return new FileInfomations(bytes);
        }

        public override bool PuskOscill()
        {
            return false;
        }




        #endregion


        #region ЗАДАНИЕ КОМАНД
        public override bool ResetMaxim()
        {
            return false;
        }

        public override bool RestartDevice()
        {
            ushort addrSiglan = 0x0001;
            ushort[] buff = new ushort[1];
            // Same code that RebootDevice sends through CommandExec, written to the same register,
            // but without the refusal check.
            buff[0] = 5;   //перезагрузка
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addrSiglan, buff.Length, buff, 500, 2);
            return resp != null;
        }

        public override bool DeleteAllOscill()
        {
            return false;
        }
        #endregion


        #region Работа с журнлом

        /// <summary>
        /// Сохранение текущего снепшота в журнал
        /// </summary>
        public override bool SaveCurrTermoSnapshot()
        {
            ushort buff = 1;
            return CommandExec(buff);
        }

        /// <summary>
        /// Удаление всех Термоснапшотов из журнала
        /// </summary>
        public override bool EraseAllTermoSnapshot()
        {
            ushort buff = 6;
            return CommandExec(buff);
        }


        /// <summary>
        /// Получение значения установки времени даты предупредительной сигнализации из прибора
        /// </summary>
        public override DateTime GetDateTimeWarrningSet()
        {
            DateTime temptime = new DateTime(0);
            // The four alarm timestamps sit in consecutive 4-register slots at 0x0160, 0x0164,
            // 0x0168 and 0x016C. Each 8-byte reply is reordered by GetByteModbusInvert, read as
            // one 64-bit value and converted from Unix time. No reply logs an error and returns
            // DateTime(0).
            ushort idSig = 0x0160;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, idSig, 4, null, 500, 2);
            if (resp == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return temptime;
            }

            temptime = Convert.FromUnixTime(Convert.GetDDWordInd(Convert.GetByteModbusInvert(resp), 0));
            Logger.Debug("Получено установки предупедительной тревоги дата/время:" + temptime);
            return temptime;
        }
        /// <summary>
        /// Получение значения cброса времени даты предупредительной сигнализации из прибора
        /// </summary>
        public override DateTime GetDateTimeWarrningReset()
        {
            DateTime temptime = new DateTime(0);
            // Slot 0x0164, decoded as in GetDateTimeWarrningSet.
            ushort idSig = 0x0164;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, idSig, 4, null, 500, 2);
            if (resp == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return temptime;
            }

            temptime = Convert.FromUnixTime(Convert.GetDDWordInd(Convert.GetByteModbusInvert(resp), 0));
            Logger.Debug("Получено сброса предупедительной тревоги дата/время:" + temptime);
            return temptime;
        }
        /// <summary>
        /// Получение значения установки времени даты аварийной сигнализации из прибора
        /// </summary>
        public override DateTime GetDateTimeAlertSet()
        {
            DateTime temptime = new DateTime(0);
            // Slot 0x0168, decoded the same way.
            ushort idSig = 0x0168;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, idSig, 4, null, 500, 2);
            if (resp == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return temptime;
            }

            temptime = Convert.FromUnixTime(Convert.GetDDWordInd(Convert.GetByteModbusInvert(resp), 0));
            Logger.Debug("Получено установки авариной тревоги дата/время:" + temptime);
            return temptime;
        }
        /// <summary>
        /// Получение значения cброса времени даты аварийной сигнализации из прибора
        /// </summary>
        public override DateTime GetDateTimeAlertReset()
        {
            DateTime temptime = new DateTime(0);
            // Slot 0x016C, the last of the four, decoded the same way.
            ushort idSig = 0x016C;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, idSig, 4, null, 500, 2);
            if (resp == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return temptime;
            }

            temptime = Convert.FromUnixTime(Convert.GetDDWordInd(Convert.GetByteModbusInvert(resp), 0));
            Logger.Debug("Получено сброса  аварийной тревоги дата/время:" + temptime);
            return temptime;
        }

        /// <summary>
        /// Получение значения кол часов работы устройства сейчас
        /// </summary>
        public override UInt32 GetDeviceWorkHours()
        {
            uint result = 0;

            // The hour counter is a 32-bit value in registers 512-513 read with GetWord32; no
            // reply logs an error and returns 0.
            ushort idSig = 512;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, idSig, 2, null, 500, 2);
            if (resp == null)
            {
                Logger.Error("Не получено значение 'часы работы'");
                return result;
            }

            result = Convert.GetWord32(resp, 0);
            Logger.Debug($"Получено значение 'часы работы':{result}");
            return result;
        }


        /// <summary>
        /// Получение значения кол секунд работы устройства
        /// </summary>
        public override UInt32 GetDeviceWorkSeconds()
        {
            uint result = 0;

            // The second counter is in registers 514-515, read the same way.
            ushort idSig = 514;

            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, idSig, 2, null, 500, 2);
            if (resp == null)
            {
                Logger.Error("Не получено значение 'секунды работы'");
                return result;
            }

            result = Convert.GetWord32(resp, 0);
            Logger.Debug($"Получено значение 'секунды работы':{result}");
            return result;
        }
        #endregion

        /// <summary>
        /// Получить содержимое журнала 
        /// </summary>
        /// <param name="typeJounal"></param>
        /// <returns></returns>
        public override JournalListInformation GetJournal(UInt16 typeJounal)
        {
            // No device request is made; the object is built from the journal type alone.
            return new JournalListInformation((JournalListInformation.TypeJournal)typeJounal);
        }

        /// <summary>
        /// Получение значения количество ячеек журнала
        /// </summary>
        public override uint GetJournalMaxCount()
        {
            uint resp = 0;
            // The cached value is preferred. Only when the cache was never loaded is the single
            // setting read from the device, and then nothing is cached, because GetUst writes only
            // into an existing array.
            if (settings == null)
            {
                resp = this.GetUst(IvaIdUst.AVE_ID_SET_SYS_jounalMaxCount);
            }
            else
            {
                resp = settings[(int)IvaIdUst.AVE_ID_SET_SYS_jounalMaxCount];
            }
            return resp;
        }


        /// <summary>
        /// Перезагрузить устройство
        /// </summary>
        /// <returns></returns>
        public override bool RebootDevice()
        {
            ushort command = 5;   //перезагрузка
            // Results and exceptions from CommandExec are discarded, and true is returned in every
            // case.
            try
            {
                CommandExec(command);
            }
            catch { };
            return true;
        }
        #region РАБОТА С ФАЙЛОВОЙ СИСТЕМОЙ
        public override bool SetFileCalib(System.IO.FileStream fileFk)
        {
            // Open mode 0x01 is used here for writing and 0x02 in GetFileCalib for reading. The
            // first reply byte is the file descriptor used for every block and for CloseFile.
            byte[] infFile = OpenFile(0x01, "/s/calib");
            if (infFile == null)
            {
                return false;
            }
            // Blocks of 235 bytes: a 500-byte file goes out as 235, 235 and 30 bytes at offsets 0,
            // 235 and 470.
            int lenthBuff = 235;
            byte[] buff = new byte[lenthBuff];
            int count = 0;
            while (count < fileFk.Length)
            {
                // The last chunk may be shorter; bytesRead bytes are sent and the offset advances by
                // bytesRead.
                int bytesRead = fileFk.Read(buff, 0, lenthBuff);
                // Each block gets up to three attempts, and the third failure returns false at
                // once.
                for (int trys = 0x03, idx = 0x01; idx <= trys; idx++)
                {
                    if (SetBlockFile(infFile[0], count, buff, bytesRead) != null)
                    {
                        break;
                    }
                    if (idx == trys)
                    {
                        return false;
                    }
                }
                count += bytesRead;
            }
            CloseFile(infFile[0]);
            return true;
        }

        /// <summary>
        /// Скачать файл таблицы калибровок
        /// </summary>
        /// <param name="fileFk"></param>
        /// <returns></returns>
        public override bool GetFileCalib(ref System.IO.FileStream fileFk)
        {
            if (fileFk == null)
            {
                return false;
            }
            // The whole file is read into memory, the descriptor is closed whether or not the read
            // worked, and only then is the stream written at its current position.
            FileInfomations inf = OpenFileInf(0x02, "/s/calib");
            if (inf == null)
            {
                return false;
            }
            byte[] bytes = GetFile(inf);
            CloseFile(inf.id);
            if (bytes == null)
            {
                return false;
            }
            fileFk.Write(bytes, 0, bytes.Length);
            return bytes != null;
        }




        #endregion





        /// <summary>
        /// Сохранение настроек на устройство
        /// </summary>
        public override bool SaveSettings(bool isAccessSettings = true)
        {
            // Writes back whatever the settings cache holds, so a prior GetSettings or SetSettings
            // is needed.
            return SetSettings(settings, isAccessSettings);
        }

        public override bool ApplyUst()
        {
            ushort val = 12;
            return CommandExec(val);
        }

        public override bool RestoreUst()
        {
            ushort val = 11;
            return CommandExec(val);
        }

        public override bool SaveTableCalibr() { return false; }
        public override bool RecoveryFactoryTableCalibr() { return false; }
        public override bool RecoveryDefaultUst()
        {
            ushort val = 9;
            return CommandExec(val);
        }
        public override Nullable<ushort> ReadCountTermoSnapShot()
        {
            // Subfunction-65 query with no payload; the count is the first 16-bit word of the
            // reply, or null without a reply.
            ushort addrSiglan = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_NUMBER_OF_OSCILLOGRAMS;

            byte[] resp = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrSiglan, 0, null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            return global::Modbus.Utility.Convert.GetWord(resp, 0);
        }
        public override List<TermoSnapShotInfomations> GetListTermoSnapShot(ushort count, ushort idxBaseOscil)
        {
            List<TermoSnapShotInfomations> result = new List<TermoSnapShotInfomations>();

            ushort addrSiglan = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_OSCILLOGRAM_INFO; //чтение Заголовоков осциллограмм

            ushort count2 = 0;
            // Each request carries the start index and batch size as two 2-byte fields, and
            // headers come back as 18-byte records. count2 advances by the number of records
            // received, so the next request starts after the last header read. An empty or missing
            // reply discards the whole list and returns null.
            while (count > count2)
            {
                ushort startIdx = (ushort)(idxBaseOscil + count2);
                ushort batchSize = (ushort)(((count - count2) / 10) < 0 ? count % 10 : 10);
                byte[] bytes1 = global::Modbus.Utility.Convert.GetByte(startIdx);
                byte[] bytes2 = global::Modbus.Utility.Convert.GetByte(batchSize);

                byte[] buff1 = new byte[4];
                buff1[0] = bytes1[0];
                buff1[1] = bytes1[1];
                buff1[2] = bytes2[0];
                buff1[3] = bytes2[1];

                byte[] resp = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrSiglan, buff1.Length, buff1, 500, 2);
                if (resp == null || resp.Length == 0)
                {
                    return null;
                }

                for (int i = 0; i < (resp.Length / 18); i++)
                {
                    count2++;
                    result.Add(new TermoSnapShotInfomations(resp, i * 18));
                }
            }
            return result;
        }



        /// <summary>
        /// Открывает файл
        /// </summary>
        /// <param name="typeOpen">Признак темп файл создавать, Если существует/перезаписывать если существует</param>
        /// <param name="pathFile">Ассциивный путь к файлу</param>
        /// <returns>Файловый дескриптор</returns>
        public override byte[] OpenFile(byte typeOpen, string pathFile)
        {
            ushort addrSiglan = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_OPEN_FILE;
            // Request layout: open-mode byte, ASCII path, terminating zero, so "/s/calib" gives 10
            // bytes. The raw reply is returned so callers can take the descriptor from byte 0.
            byte[] buff1 = System.Text.Encoding.ASCII.GetBytes(pathFile);
            byte[] buff = new byte[1 + buff1.Length + 1];
            Array.Copy(buff1, 0, buff, 1, buff1.Length);
            buff[0] = typeOpen;
            buff[buff.Length - 1] = 0;

            byte[] resp = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrSiglan, buff.Length, buff, 500, 2);

            return resp;
        }

        /// <summary>
        /// Закрывает файл по файловому дескриптору
        /// </summary>
        /// <param name="id">Файловый дескриптор</param>
        /// <returns>Файловый дескриптор</returns>
        public override byte[] CloseFile(byte id)
        {
            ushort addrSiglan = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_CLOSE_FILE;
            byte[] buff = new byte[1];
            buff[0] = id;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrSiglan, buff.Length, buff, 500, 2);
        }

        /// <summary>
        /// Получения блока данных файла
        /// </summary>
        /// <param name="id">Файловый дескриптор</param>
        /// <param name="offset">Смещение чтения</param>
        /// <param name="lenghtData">Размер данных</param>
        /// <returns>Файловый дескриптор(1) + смещение(4) + данные(0-241)</returns>
        public override byte[] GetBlockFile(byte id, int offset, byte lenghtData)
        {
            ushort addrSiglan = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_READ_FILE;
            // A 6-byte request: descriptor, 4-byte offset from Convert.GetByte, then the requested
            // length.
            byte[] buff = new byte[1 + 4 + 1];
            buff[0] = id;
            byte[] bytes = global::Modbus.Utility.Convert.GetByte(offset);
            Array.Copy(bytes, 0, buff, 1, bytes.Length);
            buff[5] = lenghtData;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrSiglan, buff.Length, buff, 500, 2);
        }

        public override byte[] GetFile(FileInfomations inf)
        {
            int lneghtFile = (int)inf.sizeFile;
            byte[] buffAllFile = new byte[lneghtFile];
            int offset = 0;
            while (offset < lneghtFile)
            {
                // Blocks of 241 bytes, the largest data size per reply: a 500-byte file takes 241,
                // 241 and then 500 - 482 = 18 bytes.
                byte lenghtCur = ((lneghtFile - offset) / 241) > 0 ? (byte)241 : (byte)((lneghtFile - offset) % 241);
                byte[] buffBlockOsc = GetBlockFile(inf.id, offset, lenghtCur);
                if (buffBlockOsc == null || buffBlockOsc.Length == 0)
                {
                    return null;
                }
                // The first 5 reply bytes are descriptor and offset, so copying starts at index 5.
                // A missing or empty reply aborts with null.
                Array.Copy(buffBlockOsc, 5, buffAllFile, offset, lenghtCur);
                offset += lenghtCur;
            }
            return buffAllFile;
        }

        public override byte[] SetBlockFile(byte id, int offset, byte[] data, int lenghtData)
        {
            ushort addrSiglan = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_WRITE_FILE;
            // The request is the descriptor, the 4-byte offset, then only the first lenghtData
            // bytes of data, so data may be larger than what is sent.
            byte[] buff = new byte[1 + 4 + lenghtData];
            buff[0] = id;
            Array.Copy(global::Modbus.Utility.Convert.GetByte(offset), 0, buff, 1, 4);
            Array.Copy(data, 0, buff, 1 + 4, lenghtData);

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrSiglan, buff.Length, buff, 500, 2);
        }


        #region работа с конфигурациями



        public override bool SetFileConfiguration(System.IO.FileStream fileFk)
        {
            return false;
        }

        public override bool SetFileConfiguration(Byte[] fileFk)
        {
            return false;
        }

        public override byte[] ApplyFileConfig(byte typeApply = 0)
        {
            return null;
        }

        #endregion

        #region методы для работы с сервисным пином CAN-шины
        public override bool SetModeTestCan()
        {
            // Writing 1 to 0x2014 enters the CAN test mode; SetSpeedTestCan sends its speed number
            // to 0x2020 unchanged.
            ushort addrSignalCan = 0x2014;
            ushort[] buff = new ushort[1];
            buff[0] = 0x0001; //Включение тестового режима
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addrSignalCan, buff.Length, buff, 500, 2);
            return resp != null;
        }

        public override  bool SetSpeedTestCan(UInt16 numSpeed)
        {
            ushort addrSignalCan = 0x2020;
            ushort[] buff = new ushort[1];
            buff[0] = numSpeed;
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addrSignalCan, buff.Length, buff, 500, 2);
            return resp != null;
        }

        public override bool ResetModeTestCan()
        {
            return false;
        }


        #endregion
        #endregion

        public override ObservableCollection<uint> SettingsObservable
        {
            get
            {
                // Both properties copy in each direction. The getter wraps a copy of the cache, so
                // edits to the collection reach the cache only when the collection is assigned
                // back through the setter. The getter needs a loaded cache, because the
                // ObservableCollection constructor throws on null.
                return new ObservableCollection<uint>(settings);
            }
            set
            {
                settings = value.ToArray();
            }
        }

        public override ObservableCollection<uint> FastSettingsObservable
        {
            get
            {
                return new ObservableCollection<uint>(fastsettings);
            }
            set
            {
                fastsettings = value.ToArray();
            }
        }

        public override string GetBluetothName()
        {
            string name = "";
            // The name comes from the cached settings, not a fresh read. Each 32-bit btname value
            // becomes 4 bytes by BitConverter in machine byte order, the 12 bytes are joined in
            // btname0 to btname2 order and decoded with Encoding.Default, and the zero padding is
            // removed.
            byte[] bytesName0 = BitConverter.GetBytes(GetSettings()[(int)IvaIdUst.IVA_ID_SET_btname0]);
            byte[] bytesName1 = BitConverter.GetBytes(GetSettings()[(int)IvaIdUst.IVA_ID_SET_btname1]);
            byte[] bytesName2 = BitConverter.GetBytes(GetSettings()[(int)IvaIdUst.IVA_ID_SET_btname2]);
            byte[] bytesName = new byte[bytesName0.Length + bytesName1.Length + bytesName2.Length];
            Array.Copy(bytesName0, 0, bytesName, 0, bytesName0.Length);
            Array.Copy(bytesName1, 0, bytesName, bytesName0.Length, bytesName1.Length);
            Array.Copy(bytesName2, 0, bytesName, bytesName0.Length + bytesName1.Length, bytesName2.Length);
            name = System.Text.Encoding.Default.GetString(bytesName);
            name = name.Replace("\0", "");
            Logger.Debug("Получено имя bt:" + name);
            return name;
        }

        public override DevData GetDeviceData()
        {
            // Reads 64 registers from ADDR_ID_DEVICE with a 1000 ms wait, then decodes them using
            // the current transport and Modbus address.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)ADDR_ID_DEVICE, 64, null, 1000, 2);
            return GetDeviceDataFromBuff(buff, modbusTransport.SerialPortActive, modbusTransport.AddrMb);
        }

        public override DevData GetDeviceDataFromBuff(byte[] buff, IrisTransport.ITransport transport, uint addrMb)
        {
            DevData devData = null;
            // Needs at least 40 reply bytes and a transport; otherwise null is returned and no
            // further request is made.
            if (buff != null && transport != null && buff.Length >= 40)
            {
                devData = new AgaveDevData();
                devData.Id = IdDevice;
                devData.Name = NAME_DEVICE;
                devData.AddrMb = addrMb;
                // Port name, baud rate, parity and stop bits are filled only for serial
                // transports; other transport types leave them at their defaults.
                if (transport.Type == IrisTransport.TransportType.Serial)
                {
                    IrisTransport.SerialTransport serialTransport = transport as IrisTransport.SerialTransport;
                    devData.PortName = serialTransport.serialPort.PortName;
                    devData.Baudrate = serialTransport.serialPort.BaudRate;
                    devData.Parity = (int)serialTransport.serialPort.Parity;
                    devData.StopBit = (int)serialTransport.serialPort.StopBits;
                }
                // Bytes 2-5 are registers ADDR_ID_DEVICE+1 and +2, the same serial number
                // GetSerialNum reads.
                devData.SerialNum = Convert.GetDWord(buff, 2);
                // On the first call this makes another request through the given transport; later
                // calls reuse the cached fast settings. The exception thrown when that read gets
                // no reply reaches the caller.
                uint[] fast = GetFastSettings(ref transport, addrMb);
                devData.ModeView = fast[(int)IvaIdUst.IVA_ID_SET_SYS_UP_usbType];
            }
            return devData;
        }

        #region Команды




        public bool CommandExec(uint command)
        {
            Logger.Debug($"Отправка комманды {command}");
            ushort addr = 0x0001;
            // Every command is one value written to register 0x0001. The codes used here are 1
            // (snapshot save), 5 (reboot), 6 (snapshot erase), 9 (default settings), 11 (restore)
            // and 12 (apply).
            ushort[] buff = Convert.GetDWord(command);

            // The value goes out as a single-register write; a missing reply or the refusal
            // pattern gives false.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, buff, 500, 2);
            if (resp == null || (resp.Length >= 3 && resp[0] == 0xFF && resp[1] == 0xFF && resp[2] == 0x80))
            {
                return false;
            }
            return true;
        }

        public override bool[] GetPO_BT()
        {
            bool[] result = new bool[1];
            int AddressSignal = 0x0150;

            // Same single-flag read as GetPO, for register 0x0150.
            byte[] resp = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)AddressSignal, (int)Math.Ceiling(0.0625), null, 500, 2);
            if (resp == null)
            {
                return null;
            }
            resp = Convert.GetByteModbus(resp);
            for (int idx = 0; idx < 1; idx++)
            {
                int byteIdx = idx / 8;
                result[idx] = (resp[byteIdx] & (1 << idx % 8)) > 0;
            }
            return result;
        }


        #endregion
    }
}
