/*
 * Implements MMBaseDevice for one device model by turning each call into Modbus requests through
 * the inherited modbusTransport. Holding-register reads and writes go to fixed addresses, and the
 * user function 65 subfunctions cover files, oscillogram lists, logs, firmware and device info.
 * Many commands are single words written to register 1, and settings are looked up in RepeyUst for
 * their address, size, type and divider. The Akk and sensor tables from 1355 to about 1790 sit
 * back to back, so their bases and strides must stay in step, and the sensor calibration area
 * mirrors the base one 512 registers higher. Reads that get no reply usually fall back to null, 0,
 * false or a default DateTime, and several setters read a register first so that only one bit
 * changes.
 */
using ModbusLib.ModbusClient.MemoryMapDevice;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using ModbusLib.ModbusClient.MemoryMapDevice.RepeyData;
using Modbus.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IrisTransport;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Карта регистров модбас прибора Репей
    /// </summary>
    public class MMRepey : MMBaseDevice
    {

        //адрес серийного номера
        private const int ADDR_SERIAL_NUM = 284;
        //максимально возможное количетсов датчиков
        private const int MAX_COUNT_SENSORS = 22;
        //Адрес лог сигналов
        private const int ADDR_LOG_SIGN = 320;
        /// <summary>
        /// Register 304 holds the DI bits read by both GetDI overloads; GetDO reads the register
        /// after it, 305.
        /// </summary>
        private const int ADDR_DO = 304;

        /// <summary>
        /// Start of the Akk name table, SIZE_NAME_AKK_WORD (32) registers per entry, so entry 2
        /// starts at 715 + 64 = 779.
        /// </summary>
        private const int ADDR_NAME_AKKS = 715;

        /// <summary>
        /// Serial numbers of up to MAX_COUNT_SENSORS sensors, two registers each: 22 × 2 = 44
        /// registers, ending at 1524 just before ADDR_NAME_SENSORS.
        /// </summary>
        private const int ADDR_SERIALNUM_SENSORS = 1481;
        /// <summary>
        /// Sensor names, SIZE_NAME_SENS_WORD (10) registers each; 22 names fill 220 registers, 1525
        /// to 1744, ending just before ADDR_VERSHIONS_SENSORS.
        /// </summary>
        private const int ADDR_NAME_SENSORS = 1525;
        /// <summary>
        /// Sensor versions, two registers per sensor, shown as "word.word" strings by
        /// GetNumVersionSensor.
        /// </summary>
        private const int ADDR_VERSHIONS_SENSORS = 1745;


        /// <summary>
        /// Base calibration data, LengthOneData registers per channel, read by GetBasaChanelData.
        /// </summary>
        private const int BASA_DATA_CALIBR = 8448;

        /// <summary>
        /// Base calibration settings: four registers holding the calibration date
        /// (GetBasaDateCalibr), then LengthOneSetting registers per channel. Inside a channel,
        /// interval n has its offset at +4n and its transform at +4n+2, two registers each.
        /// </summary>
        private const int BASA_SETTINGS_CALIBR = 8208;

        /// <summary>
        /// Same data layout as BASA_DATA_CALIBR, 512 registers higher, read by GetChanelData.
        /// </summary>
        private const int SENSOR_DATA_CALIBR = 8960;

        /// <summary>
        /// Same settings layout as BASA_SETTINGS_CALIBR (date first, then per-channel blocks), 512
        /// registers higher.
        /// </summary>
        private const int SENSOR_SETTINGS_CALIBR = 8720;

        //Размер блока данных 
        private const int LengthOneData = 6;

        /// <summary>
        /// Per-channel blocks of LengthOneSetting registers; GetKoefGarmonic reads the float two
        /// registers into block numAos.
        /// </summary>
        private const int StartAddrAosSettings = 5344;
        //Размер блока данных уставок
        private const int LengthOneSetting = 44;

        /// <summary>
        /// 32 registers = 64 bytes per Akk name, and SetNameAkk pads to 64 characters. GetPO also
        /// uses this value, as the 32-bit period of its bit layout.
        /// </summary>
        private const int SIZE_NAME_AKK_WORD = 32;

        /// <summary>
        /// 10 registers = 20 characters per sensor name.
        /// </summary>
        private const int SIZE_NAME_SENS_WORD = 10;

        //ADDRESS FOR Repey
        // Калибровка  =======================
        // базового прибора и датчиков ========
        private const int ADDR_BASE_SENSOR_INFORMATION = 5376;

        /// <summary>
        /// The read and write methods look up each setting's address, size, type and divider
        /// through this.
        /// </summary>
        public override IUst IvaUst => RepeyUst.Instance;

        public override string NAME_DEVICE => "Репей";
        /// <summary>
        /// With COUNT_BLINKERS at 0, the all-blinkers loop in SetSostBlinkers adds no bits.
        /// </summary>
        public override int COUNT_BLINKERS => 0;
        /// <summary>
        /// Sets how many separate requests GetAOSAdc() makes.
        /// </summary>
        public override int COUNT_ADC => 6;
        public override int COUNT_AOS => 12;
        public override int COUNT_DI => 1;

        /// <summary>
        /// Sizes the result and the register count in GetDO: ceil(2 / 16) = 1 register.
        /// </summary>
        public override int COUNT_DO
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// GetBOS reads ceil(11 / 16) = 1 register and takes bits 0..10.
        /// </summary>
        public override int COUNT_BOS => 11;

        public override int COUNT_DIODS => 6;

        /// <summary>
        /// GetBIS reads ceil(24 / 16) = 2 registers for these 24 bits.
        /// </summary>
        public override int COUNT_BIS
        {
            get
            {
                return 24;
            }
        }

        public override int COUNT_SIGN_DIAG => 17;
        #region Конструктор

        /// <summary>
        /// Добавление ID устройства репей
        /// </summary>
        public MMRepey() : base()
        {
            // Sets the base class's device id field to this model's value; this constructor sets
            // nothing else.
            this.idDevice_ = 0xA000;
        }

        #endregion

        #region Методы модбас

        /// <summary>
        /// Reads register 311: any nonzero byte means true, both bytes zero mean false, and no
        /// reply gives null, so callers must handle three states.
        /// </summary>
        public override bool? GetIsFCiC()
        {
            int protocolVersionRegAdd = 311;
            byte[] dRes;
            dRes = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)protocolVersionRegAdd, 1, null, 500, 2);
            if (dRes != null)
                return dRes[1] != 0 || dRes[0] != 0;
            return null;
        }

        /// <summary>
        /// Включить режим ФСиС (заблокировать изменение уставок)
        /// температуры
        /// </summary>
        /// <returns>True - Ок, False - Таймаут, Null - ошибка</returns>
        public override bool SetModeFCiC()
        {
            // Writes one fixed word to register 1, the command register that ResetModeFCiC,
            // ApplyUsts and the reset commands also use. The reply is discarded and true is
            // returned in any case.
            ushort[] data = new ushort[1];
            data[0] = 41121;
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, data, 500, 2);
            return true;
        }

        /// <summary>
        /// Выключить режим ФСиС (разблокирует изменение уставок)
        /// температуры
        /// </summary>
        /// <returns>True - Ок, False - Таймаут, Null - ошибка</returns>
        public override bool ResetModeFCiC()
        {
            // Same command register as SetModeFCiC with a different word; the reply is discarded
            // and true is returned in any case.
            ushort[] data = new ushort[1];
            data[0] = 41120;
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, data, 500, 2);
            return true;
        }

        public override int GetSerialNum()
        {
            // Two registers from 284 give one dword; no reply gives 0, so a serial number of 0
            // also stands for a failed read.
            byte[] buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, ADDR_SERIAL_NUM, 2, null, 500, 2);
            if (buf == null) return 0;
            return Convert.GetDWord(buf, 0);
        }

        public override void SetSerialNum(uint SerialNum)
        {
            // Convert.GetWords splits the uint into words, and as many registers are written as it
            // returns; the reply is not checked.
            ushort[] data = Convert.GetWords(SerialNum);
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, ADDR_SERIAL_NUM, data.Length, data, 500, 2);

        }

        public override void SetSerialNum(string SerialNum)
        {
            uint SerialNumNew;
            // Text that isn't a valid uint (empty, negative, letters or above 4294967295) is
            // ignored and nothing is sent.
            if (uint.TryParse(SerialNum, out SerialNumNew))
                SetSerialNum(SerialNumNew);
        }

        /// <summary>
        /// Получение версии ПО
        /// </summary>
        /// <returns></returns>
        public override string GetVersionPO()
        {
            string res = "";
            // Eight registers from 290 hold four dwords read in order: major, minor, build,
            // revision. For example 1, 2, 30 and 0x1A2B give "1.2.30(#1a2b)". No reply gives an
            // empty string.
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 290, 8, null, 500, 2);
            if (dres != null && dres.Length >= 8)
            {
                int posShift = 0;
                uint major = (uint)Convert.GetDWord(dres, 0);
                posShift += 4;
                uint minor = (uint)Convert.GetDWord(dres, posShift);
                posShift += 4;
                uint build = (uint)Convert.GetDWord(dres, posShift);
                posShift += 4;
                uint revision = (uint)Convert.GetDWord(dres, posShift);
                // System.Convert is spelled out because Convert names Modbus.Utility.Convert in
                // this file; ToString(revision, 16) writes lowercase hex without a prefix.
                res = major.ToString() + "." + minor.ToString() + "." + build.ToString() + "(#" + System.Convert.ToString(revision, 16) + ")";
            }
            return res;
        }

        /// <summary>
        /// Получение версии ПО
        /// </summary>
        /// <returns></returns>
        public override string GetVersionBLE()
        {
            string res = "";
            // Two registers from 298 give two words, shown as "major.minor.0", so 4 and 2 give
            // "4.2.0"; no reply gives an empty string.
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 298, 2, null, 500, 2);
            if (dres != null && dres.Length >= 4)
            {
                int posShift = 0;
                uint major = Convert.GetWord(dres, 0);
                posShift += 2;
                uint minor = Convert.GetWord(dres, posShift);
                posShift += 4;

                res = major.ToString() + "." + minor.ToString() + "." + "0";
            }
            return res;
        }

        /// <summary>
        /// Получение версии ПО
        /// </summary>
        /// <returns></returns>
        public override string GetVersionPOShort()
        {
            string res = "";
            // Same read as GetVersionPO but without the revision, so 1, 2, 30 and 0x1A2B give
            // "1.2.30".
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 290, 8, null, 500, 2);
            if (dres != null && dres.Length >= 8)
            {
                int posShift = 0;
                uint major = (uint)Convert.GetDWord(dres, 0);
                posShift += 4;
                uint minor = (uint)Convert.GetDWord(dres, posShift);
                posShift += 4;
                uint build = (uint)Convert.GetDWord(dres, posShift);
                posShift += 4;
                uint revision = (uint)Convert.GetDWord(dres, posShift);
                res = major.ToString() + "." + minor.ToString() + "." + build.ToString();
            }
            return res;
        }

        /// <summary>
        /// Example: bytes 0x79, 0x97, 5, 14 decode to 15 March 2023 14:05. A missing reply or any
        /// field out of range (month 1..12, day within the month, hour at most 23, minute at most
        /// 59) gives default(DateTime).
        /// </summary>
        public override DateTime GetDateTimeProductionDevice()
        {
            // Read as SetDateTimeProductionDevice writes it: two registers at 259, day, month and
            // year as the setter packs them, then the minute and the hour.
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 259, 2, null, 500, 2);
            if (dres == null) return new DateTime();
            int posShift = 0;
            int day = dres[posShift] >> 3;
            int month = ((dres[posShift] << 1) | (dres[posShift + 1] >> 7)) & 0x0F;
            int year = 2000 + (dres[posShift + 1] & 0x7F);
            int minute = dres[posShift + 2];
            int hour = dres[posShift + 3];
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month) || hour > 23 || minute > 59)
                return new DateTime();
            return new DateTime(year, month, day, hour, minute, 0);
        }

        /// <summary>
        /// Packs four bytes: day in the top five bits of byte 0 and the month's upper three bits in
        /// its low bits; the month's lowest bit in the top bit of byte 1 and year - 2000 in its low
        /// seven bits; then minute and hour. For 15 March 2023 14:05 the bytes are 0x79, 0x97, 5,
        /// 14. Years outside 2000..2127 don't fit the seven bits.
        /// </summary>
        public override void SetDateTimeProductionDevice(DateTime dateTime)
        {
            byte[] dateBytes = new byte[4];
            int posShift = 0;
            dateBytes[posShift] = (byte)(dateTime.Day << 3);
            dateBytes[posShift] = (byte)((dateBytes[posShift] & 0xF8) | (dateTime.Month >> 1));
            posShift++;
            dateBytes[posShift] = (byte)((dateTime.Month & 0x01) << 7);
            dateBytes[posShift] = (byte)((dateBytes[posShift] & 0x80) | (dateTime.Year - 2000));
            posShift++;
            dateBytes[posShift] = (byte)dateTime.Minute;
            posShift++;
            dateBytes[posShift] = (byte)dateTime.Hour;
            ushort[] data = new ushort[2];
            data[0] = Convert.GetWord(dateBytes, 0);
            data[1] = Convert.GetWord(dateBytes, 2);
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 259, 2, data, 500, 2);
        }

        /// <summary>
        /// Получение даты производства ПО
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDateTimeProductionPO()
        {
            // One register holds only the date, in the same bit layout as the production date,
            // except that the 4-bit month field is counted from zero here and 1 is added: field 2
            // gives March. Fields outside DateTime's ranges, such as day 0, make the constructor
            // throw ArgumentOutOfRangeException.
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 263, 1, null, 500, 2);
            if (dres == null) return new DateTime();

            int posShift = 0;
            int day = dres[posShift] >> 3;
            int monthL4 = (((dres[posShift] << 1) | (dres[posShift + 1] >> 7)) & 0x0F);
            int month = monthL4 + 1;
            int year = 2000 + (dres[posShift + 1] & 0x7F);
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Получение даты время прибора
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDateTime()
        {
            // Eight registers from 264, the block SynchTime writes: millisecond, second, minute,
            // hour, weekday, day, month, year. Each word is rebuilt big-endian, walking from the
            // last register back, so bytes 14 and 15 are the year. The weekday (UnDay) is read but
            // not used, and the ninth register, the UTC offset, is not requested.
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 264, 8, null, 500, 2);
            if (dres == null) return new DateTime();

            int posBuff = 15;
            int year = (dres[posBuff - 1] << 8) | dres[posBuff];
            posBuff -= 2;
            int month = (dres[posBuff - 1] << 8) | dres[posBuff];
            posBuff -= 2;
            int day = (dres[posBuff - 1] << 8) | dres[posBuff];
            posBuff -= 2;
            int UnDay = (dres[posBuff - 1] << 8) | dres[posBuff];
            posBuff -= 2;
            int hour = (dres[posBuff - 1] << 8) | dres[posBuff];
            posBuff -= 2;
            int minute = (dres[posBuff - 1] << 8) | dres[posBuff];
            posBuff -= 2;
            int second = (dres[posBuff - 1] << 8) | dres[posBuff];
            posBuff -= 2;
            int millisecond = (dres[posBuff - 1] << 8) | dres[posBuff];
            // Out-of-range values, such as month 0, make the constructor throw
            // ArgumentOutOfRangeException; only a missing reply gives default(DateTime).
            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }
        #endregion

        /// <summary>
        /// Writes a word with only bit numBit set to register 287 (numBit 3 writes 0x0008); true
        /// means a reply arrived.
        /// </summary>
        public bool SetTestDiods(int numBit)
        {
            ushort addr = 287;
            ushort[] data = new ushort[1];
            data[0] = (ushort)(1 << numBit);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, data.Length, data, 500, 2) != null;
        }

        /// <summary>
        /// Получение значения уставки
        /// </summary>
        /// <param name="idUst">ИД уставки</param>
        public override object GetUstObj(int idUst)
        {
            uint dres = 0;
            Settings setting = RepeyUst.Instance.GetSetting(idUst);
            // An id unknown to RepeyUst returns 0 without any request, while a missing reply
            // returns null, so callers see the two cases differently.
            if (setting == null) return 0;

            // byteSize / 2 registers are read: two for a 4-byte setting, one for a 2-byte one.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, setting.AddrMb, (int)setting.byteSize / 2, null, 500, 2);
            if (buff == null) return null;
            // Types 0 and 4 read a word or a dword by byteSize; a one-register number of type 0 is
            // sign-extended, as in GetUstsCons (ranges such as -20..0). Types 1 and 2 return the masked
            // bit value rather than 0/1, so bit 3 set returns 8. Type 3 returns a string with NULs
            // removed.
            if (setting.TypeUst == 0) return setting.byteSize == 4 ? Convert.GetDWord(buff, 0) : (short)Convert.GetWord(buff[0], buff[1]);
            if (setting.TypeUst == 1 || setting.TypeUst == 2) return (1 << setting.NumBit) & Convert.GetWord(buff[0], buff[1]);
            if (setting.TypeUst == 3) return Convert.GetString(buff).Replace("\0", "");
            if (setting.TypeUst == 4) return setting.byteSize == 4 ? Convert.GetDWord(buff, 0) : Convert.GetWord(buff[0], buff[1]);
            // A TypeUst outside 0..4 falls through to the boxed uint 0.
            return dres;
        }

        /// <summary>
        /// Получение значения уставки
        /// </summary>
        /// <param name="idUst">ИД уставки</param>
        public override int[] GetUstsCons(RepeyIdUst[] idUst)
        {
            // Reads idUst.Length consecutive registers from the first id's address, so the ids
            // must be in register order with no gaps. Each word becomes a signed value, so 0xFFEC
            // gives -20. An empty array throws IndexOutOfRangeException at idUst[0].
            int[] res = new int[idUst.Length];
            ushort Addr = IvaUst.GetAddrSetting((int)idUst[0]);
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, idUst.Length, null, 500, 2);
            if (dres == null)
                return null;

            // The loop runs over the words actually returned; if the reply is shorter than
            // requested, the remaining entries stay 0.
            for (int i = 0; i < dres.Length / 2; i++)
            {
                res[i] = (short)Convert.GetWord(dres[i * 2], dres[i * 2 + 1]);
            }
            return res;
        }

        public override int[] GetUstsConsReadEachAddr(RepeyIdUst[] idUst)
        {
            int[] res = new int[idUst.Length];

            // One request is made per id, so the ids need not be contiguous.
            // A failed read gives null, as the other reads do.
            for (int idxUst = 0; idxUst < idUst.Length; idxUst++)
            {
                object val = GetUstObj((int)idUst[idxUst]);
                if (val == null) return null;
                res[idxUst] = (int)val;
            }

            return res;
        }

        public override float[] GetUstsConsReadEachAddrFloat(RepeyIdUst[] idUst)
        {
            float[] res = new float[idUst.Length];

            for (int idxUst = 0; idxUst < idUst.Length; idxUst++)
            {
                Settings ust = this.IvaUst.GetSetting((int)idUst[idxUst]);
                // The raw value is scaled by the setting's Divider. For example, a raw value of
                // 125 with divider 10 gives 12.5. A failed read gives null, as the other reads do.
                object val = this.GetUstObj((int)idUst[idxUst]);
                if (val == null) return null;
                res[idxUst] = ((float)(int)val) / ust.Divider;
            }

            return res;
        }

        /// <summary>
        /// Получение значения уставки
        /// </summary>
        /// <param name="idUst">ИД уставки</param>
        public override  bool[] GetUstsConsBool(RepeyIdUst[] idUst)
        {
            bool[] res = new bool[idUst.Length];

            ushort Addr = IvaUst.GetAddrSetting((int)idUst[0]);
            // One bit per id, rounded up to whole registers: 20 ids need 20 / 16 = 1 plus 1 for
            // the remainder, so 2 registers. Bit i is taken from byte i / 8, bit i % 8 of the
            // buffer after Convert.GetByteModbus, so the ids must be consecutive bits from the
            // first id's address.
            ushort len = (ushort)((idUst.Length / 16) + (idUst.Length % 16 > 0 ? 1 : 0));
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, len, null, 500, 2);
            if (dres == null)
                return null;
            dres = Convert.GetByteModbus(dres);
            for (int i = 0; i < idUst.Length; i++)
            {
                int idx = i / 8;
                res[i] = (dres[idx] & (1 << (i % 8))) > 0;
            }

            return res;
        }

        public override byte[] GetSettingsDO()
        {
            // Reads 114 registers from 1872 in one request, a span (1872..1985) that holds the
            // SetIdDo1 pairs from 1877 and the SetIdDo2 pairs from 1934. The raw bytes are
            // returned for the caller to decode.
            ushort Addr = 1872;
            int lenBuff = 114;
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, lenBuff, null, 500, 2);
            if (dres == null)
                return null;

            return dres;
        }

        /// <summary>
        /// Получиеть уставку для отображения в окне ИВ
        /// </summary>
        /// <param name="idUst">Id уставки</param>
        /// <returns>Значение уставки в строковом предсдтавлении</returns>
        public uint? GetIsUst(IvaIdUst idUst)
        {

            uint val = 0;
            // One register is read with a wait of 150 and a last argument of 5 instead of the
            // usual 500 and 2; a two-byte reply is returned as its unsigned word.
            ushort Addr = IvaUst.GetAddrSetting(idUst);
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, 1, null, 150, 5);
            if (dres == null) return null;
            if (dres.Length == 2)
                val = Convert.GetWord(dres[0], dres[1]);
            else if (dres.Length == 2)
                val = (uint)Convert.GetDWord(dres, 0);
            return val;
        }

        /// <summary>
        /// Установка уставки
        /// </summary>
        /// <param name="idUstt"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public override bool SetUst(int idUstt, int val)
        {
            RepeyIdUst idUst = (RepeyIdUst)idUstt;
            // Convert.GetDWord(val) gives the words, and the setting's byteSize decides how many
            // registers are written: two for byteSize 4, one for byteSize 2. If GetSetting returns
            // null for an unknown id, reading settings.AddrMb throws NullReferenceException.
            ushort[] data = Convert.GetDWord(val);
            Settings settings = RepeyUst.Instance.GetSetting((int)idUst);
            ushort addr = settings.AddrMb;
            int countRegisters = (int)settings.byteSize / 2;
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, countRegisters, data, 500, 2);
            // A reply starting FF FF 80 is taken as a refusal and gives false; no reply also gives
            // false.
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null;
        }

        public override bool SetUst(int idUstt, bool val, int numBit)
        {
            //Получим старое значение
            ushort addr = RepeyUst.Instance.GetAddrSetting(idUstt);
            // Read-modify-write of one register: the current word is read, only bit numBit is set
            // or cleared, and the word is written back. For example old 0x0005 with numBit 3 and
            // val true writes 0x000D; with numBit 0 and val false it writes 0x0004.
            int countRegisters = 1;
            var resOld = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, countRegisters, null, 500, 2);
            ushort oldVal = 0;
            // No answer, like a refusal, gives false.
            if (resOld == null || resOld.Length >= 3 && resOld[0] == 0xFF && resOld[1] == 0xFF && resOld[2] == 0x80)
                return false;
            oldVal = Convert.GetWord(resOld, 0);
            ushort newVal = 0;
            if (val)
                newVal = (ushort)(oldVal | (1 << numBit));
            else
                newVal = (ushort)(oldVal & ~(1 << numBit));
            // Convert.GetDWord(newVal) builds the word array, but countRegisters stays 1, so one
            // register is written.
            ushort[] data = Convert.GetDWord(newVal);
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, countRegisters, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null;
        }

        public override bool SetUst(int idUstt, string val)
        {

            // The string is padded with NULs to byteSize characters before Convert.GetDWords packs
            // it, so shorter text clears the rest of the field, and GetUstObj strips those NULs
            // again on read. Text longer than byteSize is not cut here.
            Settings settings = RepeyUst.Instance.GetSetting(idUstt);
            int countRegisters = (int)settings.byteSize / 2;
            ushort[] data = Convert.GetDWords(val.PadRight((int)settings.byteSize, '\0'));
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, settings.AddrMb, countRegisters, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null;
        }

        /// <summary>
        /// Применение уставкок прибора
        /// </summary>
        /// <returns></returns>
        public override bool ApplyUst()
        {
            // Writes 1 to register 0x07F4 (2036); true means a reply arrived.
            ushort addr = 0x07F4;
            ushort[] data = new ushort[1];
            data[0] = 0x01;
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, data.Length, data, 500, 2) != null;
        }

        /// <summary>
        /// Применение уставкок прибора
        /// </summary>
        /// <returns></returns>
        public override bool ApplyUsts()
        {
            // Writes 0x1111 to command register 1; ApplyUstsWithoutResponse sends the same word.
            ushort[] data = new ushort[1];
            data[0] = 0x1111;
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2) != null;
        }

        public override void ApplyUstsWithoutResponse()
        {
            // Same command as ApplyUsts, but SIZE_NAME_SENS_WORD (10) is passed where the other
            // calls pass 500, so the call returns after a much shorter wait, and the reply is
            // ignored.
            ushort[] data = new ushort[1];
            data[0] = 0x1111;
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, SIZE_NAME_SENS_WORD, 2);
        }


        public override bool SetIdDo1(int NumSign, ushort value)
        {
            //Адрес подтверждения команд от внешнего устройства
            ushort addr = (ushort)(1877 + (NumSign * 2));

            //Значения уровня "Сигнал исправен"
            ushort[] data = new ushort[] { value, 0x02 };
            // Each signal owns two registers from 1877: NumSign 3 writes value to 1883 and 2 to
            // 1884. A reply starting FF FF 80 is a refusal and gives false.
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, data.Length, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null;
        }

        public override bool SetIdDo2(int NumSign, ushort value)
        {
            //Адрес подтверждения команд от внешнего устройства
            ushort addr = (ushort)(1934 + (NumSign * 2));

            //Значения уровня "Сигнал исправен"
            ushort[] data = new ushort[] { value, 0x02 };
            // Same pair layout as SetIdDo1 from base 1934, so NumSign 0 writes 1934 and 1935.
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, data.Length, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null;
        }

        /// <summary>
        /// Установка имени акк
        /// </summary>
        /// <param name="idxAkk">Idx сигнала 0-11</param>
        /// <param name="val">Значение уставки 0-1 </param>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool SetNameAkk(int idxAkk, string val)
        {
            // Entry idxAkk starts at 715 + 32 × idxAkk (779 for idxAkk 2). The name is padded with
            // NULs to 64 characters and all 32 registers are written, so a shorter name clears the
            // old tail.
            ushort Addr = (ushort)(ADDR_NAME_AKKS + SIZE_NAME_AKK_WORD * idxAkk);
            ushort[] data = Convert.GetDWords(val.PadRight(SIZE_NAME_AKK_WORD * 2, '\0'));
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, SIZE_NAME_AKK_WORD, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null; ;
        }

        public override string GetNameAkk(int idxAkk)
        {
            // Reads the same 32-register slot and drops the NUL padding; no reply gives null.
            ushort Addr = (ushort)(ADDR_NAME_AKKS + SIZE_NAME_AKK_WORD * idxAkk);
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, SIZE_NAME_AKK_WORD, null, 500, 2);
            if (buff == null) return null;

            return Convert.GetString(buff).Replace("\0", "");
        }

        public override DateTime SetDateTimeAkk(int idxAkk, DateTime dateTime)
        {
            // Each Akk date takes four registers from 1355 (idxAkk 5 starts at 1375) and holds the
            // value from Convert.ToEpochTime split into words. The result is DateTime(0) either
            // way; the outcome shows only in the log.
            ushort Addr = (ushort)(1355 + idxAkk * 4);
            ushort sizeWord = 4;
            DateTime res = new DateTime(0);
            ushort[] data = Convert.GetWords(Convert.ToEpochTime(dateTime));
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, data, 500, 2);
            if (dres == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }
            Logger.Debug("Получено установки предупедительной тревоги дата/время:" + res.ToString());
            return res;
        }

        public override DateTime GetDateTimeAkk(int idxAkk)
        {
            // Reads the same four registers and decodes them through GetByteModbusInvert and
            // GetDDWordInd into seconds for FromUnixTimeSec; no reply gives DateTime(0).
            ushort Addr = (ushort)(1355 + idxAkk * 4);
            ushort sizeWord = 4;
            DateTime res = new DateTime(0);
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (dres == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }
            res = Convert.FromUnixTimeSec(Convert.GetDDWordInd(Convert.GetByteModbusInvert(dres)));
            Logger.Debug("Получено установки предупедительной тревоги дата/время:" + res.ToString());
            return res;
        }

        public override DateTime[] GetDateTimeAkks(int countAkks, int offset = 0)
        {
            // Reads countAkks four-register entries in one request, starting at entry offset, so
            // offset 2 and countAkks 3 read 12 registers from 1363. Entries stay DateTime(0) when
            // there's no reply, so the array is never null.
            ushort Addr = (ushort)(1355 + offset * 4);
            ushort sizeWord = (ushort)(4 * countAkks);
            DateTime[] res = new DateTime[countAkks];
            for (int i = 0; i < res.Length; i++)
                res[i] = new DateTime(0);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }
            for (int i = 0; i < countAkks; i++)
            {
                // Each entry is one 8-byte slice of the reply, decoded the same way as
                // GetDateTimeAkk.
                byte[] dateByte = new byte[sizeof(UInt64)];
                Array.Copy(buff, i * sizeof(UInt64), dateByte, 0, dateByte.Length);
                UInt64 uintSec = Convert.GetDDWordInd(Convert.GetByteModbusInvert(dateByte));
                res[i] = Convert.FromUnixTimeSec(uintSec);

            }
            Logger.Debug("Получено установки предупедительной тревоги дата/время:" + res.ToString());
            return res;
        }

        public override bool[] GetIsUseSensorsIdx()
        {
            // The sensor-use mask spans registers 1479 and 1480, one bit per sensor. Bit i is
            // taken from byte i / 8, bit i % 8 of the buffer after Convert.GetByteModbus, for the
            // first 22 bits. No reply gives null.
            ushort Addr = 1479;
            bool[] res = new bool[MAX_COUNT_SENSORS];
            var dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, 2, null, 500, 2);
            if (dres == null) return null;

            dres = Convert.GetByteModbus(dres);
            for (int i = 0; i < MAX_COUNT_SENSORS; i++)
            {
                int idx = i / 8;
                res[i] = (dres[idx] & (1 << (i % 8))) > 0;
            }
            return res;
        }

        public override bool[] GetIsFreeCellSesor()
        {
            // Reads all 22 serial numbers and marks a slot true where its serial number is
            // nonzero, so true means the slot holds a sensor serial; no reply gives null.
            uint[] idsUses = GetSerialSensor(MAX_COUNT_SENSORS);
            if (idsUses == null) return null;
            bool[] isSenseorsConfigUses = new bool[MAX_COUNT_SENSORS];
            for(int i = 0; i < MAX_COUNT_SENSORS; i++)
            {
                isSenseorsConfigUses[i] = idsUses[i] != 0;
            }
            return isSenseorsConfigUses;
        }


        /// <summary>
        /// Установка конфигурации датчика вдоль интерфейса
        /// </summary>
        /// <param name="idxSensors">(idx+3)Порядковый номер датчика вдоль звезды</param>
        /// <param name="value">Valid</param>
        /// <returns></returns>
        public override bool SetIsUseSensorsIdx(int idxSensors, bool value)
        {
            // Sensors 0..15 live in register 1479 and 16 and up in 1480, at bit idxSensors % 16,
            // so idxSensors 18 is bit 2 of 1480. The register is read, the one bit changed and the
            // word written back, which keeps the other sensors' bits.
            ushort Addr = (ushort)(1479 + (idxSensors >= 16 ? 1 : 0));
            int bitAddr = idxSensors % 16;
            int sizeWord = 1;
            //Получим старое значение
            var resOld = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            ushort oldVal = 0;
            // No answer, like a refusal, gives false.
            if (resOld == null || resOld.Length >= 3 && resOld[0] == 0xFF && resOld[1] == 0xFF && resOld[2] == 0x80)
                return false;
            oldVal = Convert.GetWord(resOld, 0);
            ushort newVal = 0;
            if (value)
                newVal = (ushort)(oldVal | (1 << bitAddr));
            else
                newVal = (ushort)(oldVal & ~(1 << bitAddr));
            ushort[] data = Convert.GetDWord(newVal);
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null;

        }

        #region Серийники датчика привязаные к акк.

        public override uint[] GetIdsSensorOnAkk(int countAkks, int offset = 0)
        {
            // One register per Akk from 1435. The next table starts at 1455, which leaves room for
            // 20 entries. Each word is read at i × 2 and widened to uint; no reply gives null.
            ushort Addr = (ushort)(1435 + offset);
            ushort sizeWord = (ushort)(countAkks);
            uint[] res = new uint[countAkks];
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return null;
            }
            for (int i = 0; i < countAkks; i++)
            {
                res[i] = Convert.GetWord(buff, i * 2);
            }
            return res;
        }

        public override uint GetIdSensorOnAkk(int idxAkk)
        {
            // Single-entry form of GetIdsSensorOnAkk, at register 1435 + idxAkk. No reply gives 0,
            // the same as a stored 0.
            ushort Addr = (ushort)(1435 + idxAkk);
            ushort sizeWord = 1;
            uint res = 0;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }
          
            res = Convert.GetWord(buff, 0);
               
            return res;
        }

        public override bool SetIdSensorOnAkk(int idxAkk, uint val)
        {
            ushort sizeWord = 1;
            // Writes one register at 1435 + idxAkk from the words of Convert.GetWords(val). The
            // refusal pattern is not checked here, so only a missing reply gives false.
            ushort Addr = (ushort)(1435 + idxAkk*sizeWord);
            ushort[] Id = Convert.GetWords(val);
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }

        #endregion Серийники датчика привязаные к акк.

        #region Канал датчика привязанного к Акк

        public override ushort[] GetChanelsSensorOnAkk(int countAkks, int offset = 0)
        {
            // Channel table, one register per Akk from 1455 up to 1474, just before the cabinet
            // registers at 1475.
            ushort Addr = (ushort)(1455 + offset);
            ushort sizeWord = (ushort)(countAkks);
            ushort[] res = new ushort[countAkks];
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return null;
            }
            for (int i = 0; i < countAkks; i++)
            {
                res[i] = Convert.GetWord(buff, i * 2);
            }
            return res;
        }

        public override uint GetChanelSensorOnAkk(int idxAkk)
        {
            // Register 1455 + idxAkk; no reply gives 0.
            ushort Addr = (ushort)(1455 + idxAkk);
            ushort sizeWord = 1;
            uint res = 0;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }

            res = Convert.GetWord(buff, 0);

            return res;
        }

        public override bool SetChanelsSensorOnAkk(int idxAkk, uint val)
        {
            ushort sizeWord = 1;
            // The ushort cast keeps the low 16 bits, so 70000 is written as 4464.
            ushort Addr = (ushort)(1455 + idxAkk * sizeWord);
            ushort[] Id = new ushort[] { (ushort)val };
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }

        #endregion Канал подключения датчика к Акк

        #region Серийные номера датчиков
        public override uint[] GetSerialSensor(int countSensors, int offset = 0)
        {
            // Two registers per sensor, and offset counts sensors: offset 3 starts at 1487, and
            // countSensors 22 reads 44 registers. Each dword is taken at i × 4 in the reply. No
            // reply gives null.
            ushort Addr = (ushort)(ADDR_SERIALNUM_SENSORS + offset*2);
            ushort sizeWord = (ushort)(countSensors * 2);
            uint[] res = new uint[countSensors];
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return null;
            }
            for (int i = 0; i < countSensors; i++)
            {
                res[i] = (uint)Convert.GetDWord(buff, i * 4);
            }
            return res;
        }

        public override bool SetSerialSensor(int idxSensor, uint val)
        {
            ushort sizeWord = 2;
            // Sensor idxSensor's two registers start at 1481 + 2 × idxSensor, so sensor 2 uses
            // 1485 and 1486.
            ushort Addr = (ushort)(ADDR_SERIALNUM_SENSORS + idxSensor*sizeWord);
            ushort[] Id = Convert.GetWords(val);
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }
        #endregion серийные номера датчиков
        #region Номера версий датчиков
        public override string[] GetNumVersionSensor(int countSensors, int offset = 0)
        {
            // Each sensor's two words form "first.second", so 3 and 14 give "3.14". No reply
            // returns the array of nulls rather than null.
            ushort Addr = (ushort)(ADDR_VERSHIONS_SENSORS + offset * 2);
            ushort sizeWord = (ushort)(countSensors * 2);
            string[] res = new string[countSensors];
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }
            for (int i = 0; i < countSensors; i++)
            {
                res[i] = Convert.GetWord(buff, i * 4).ToString() + "." +Convert.GetWord(buff, i * 4+2).ToString();
            }
            return res;
        }

        public override bool SetNumVersionSensor(int idxSensor, uint val)
        {
            ushort sizeWord = 2;
            // Writes the two words of val to the sensor's version slot, 1745 + 2 × idxSensor;
            // GetNumVersionSensor shows them as "first.second".
            ushort Addr = (ushort)(ADDR_VERSHIONS_SENSORS + idxSensor * sizeWord);
            ushort[] Id = Convert.GetWords(val);
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }
        #endregion Номера версий датчиков
        #region Серийник датчика которого подключили к шалфею
        public override uint GetIdSensorCabinet()
        {
            // Single register 1475; no reply gives 0.
            ushort Addr = 1475;
            ushort sizeWord = 1;
            uint res = 0;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }

            res = Convert.GetWord(buff, 0);

            return res;
        }

        public override bool SetIdSensorCabinet(int idxAkk, uint val)
        {
            ushort sizeWord = 1;
            // The address is 1475 + idxAkk, so idxAkk 0 reaches this register and idxAkk 1 would
            // write 1476, the cabinet channel.
            ushort Addr = (ushort)(1475 + idxAkk * sizeWord);
            ushort[] Id = new ushort[] { (ushort)val };
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }
        #endregion
        #region Канал на котором подключили датчик к шалфею
        public override uint GetChanelSensorCabinet()
        {
            // Single register 1476, next to the cabinet id; no reply gives 0.
            ushort Addr = 1476;
            ushort sizeWord = 1;
            uint res = 0;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }

            res = Convert.GetWord(buff, 0);

            return res;
        }

        public override bool SetChanelsSensorCabinet(int idxAkk, uint val)
        {
            ushort sizeWord = 1;
            // 1476 + idxAkk; the ushort cast keeps the low 16 bits of val.
            ushort Addr = (ushort)(1476 + idxAkk * sizeWord);
            ushort[] Id = new ushort[] { (ushort)val };
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }
        #endregion
        #region Серийник датчика которого подключили к помехозащите
        public override uint GetIdSensorPomesh()
        {
            // Register 1477; no reply gives 0.
            ushort Addr = 1477;
            ushort sizeWord = 1;
            uint res = 0;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }

            res = Convert.GetWord(buff, 0);

            return res;
        }

        public override bool SetIdSensorPomesh(int idxAkk, uint val)
        {
            ushort sizeWord = 1;
            // 1477 + idxAkk, the same addressing as the cabinet setters.
            ushort Addr = (ushort)(1477 + idxAkk * sizeWord);
            ushort[] Id = new ushort[] { (ushort)val };
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }
        #endregion
        #region Канала подключения датчика к помехозащите
        public override uint GetChanelSensorPomesh()
        {
            // Register 1478, the last before the sensor-use mask at 1479; no reply gives 0.
            ushort Addr = 1478;
            ushort sizeWord = 1;
            uint res = 0;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, sizeWord, null, 500, 2);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return res;
            }

            res = Convert.GetWord(buff, 0);

            return res;
        }

        public override bool SetChanelsSensorPomesh(int idxAkk, uint val)
        {
            ushort sizeWord = 1;
            ushort Addr = (ushort)(1478 + idxAkk * sizeWord);
            // Here val goes through Convert.GetWords rather than a ushort cast, while one register
            // is written at 1478 + idxAkk.
            ushort[] Id = Convert.GetWords(val);
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, sizeWord, Id, 500, 2) == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return false;
            }
            return true;
        }
        #endregion

        public override bool SetNameSensor(int idxSens, string val)
        {
            // Sensor idxSens's name takes 10 registers from 1525 + 10 × idxSens (1545 for sensor
            // 2). The text is padded with NULs to 20 characters, so a shorter name clears the
            // rest.
            ushort Addr = (ushort)(ADDR_NAME_SENSORS + SIZE_NAME_SENS_WORD * idxSens);
            ushort[] data = Convert.GetDWords(val.PadRight(SIZE_NAME_SENS_WORD * 2, '\0'));
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, SIZE_NAME_SENS_WORD, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
            return res != null;
        }

        public override string GetNameSensor(int idxSens)
        {
            // Reads the 10-register slot and drops NULs; no reply gives null.
            ushort Addr = (ushort)(ADDR_NAME_SENSORS + SIZE_NAME_SENS_WORD * idxSens);
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, SIZE_NAME_SENS_WORD, null, 500, 2);
            if (buff == null) return null;

            return Convert.GetString(buff).Replace("\0", "");
        }

        public override uint? GetCountSensors()
        {
            // Counts set bits in the 22-entry use mask, so sensors 0, 1 and 17 in use give 3; a
            // failed read gives null, not 0.
            bool[] mask = GetIsUseSensorsIdx();
            if (mask == null)
                return null;
            uint count = 0;
            foreach(bool i in mask)
            {
                if (i)
                    count++;
            }
            return count;
        }

        public bool SetAccessAll()
        {
            // Writes a fixed word to register 513 and returns true without looking at the reply.
            ushort[] data = new ushort[1];
            data[0] = 0x80F7;
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 513, 1, data, 500, 2);
            return true;
        }

        public override bool SetAccess(ushort Pass)
        {
            ushort[] data = new ushort[1];
            data[0] = Pass;
            // The password word goes to register 513. Only the FF FF 80 refusal gives false, so a
            // missing reply still returns true.
            var res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 513, 1, data, 500, 2);
            if (res != null && res.Length >= 3 && res[0] == 0xFF && res[1] == 0xFF && res[2] == 0x80)
                return false;
                return true;
        }

        public override byte? GetAccess()
        {
            // Returns the second byte of register 512's reply; no reply gives null.
            ushort Addr = 512;
            int lenBuff = 1;
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, lenBuff, null, 500, 2);
            if (dres == null)
                return null;

            return dres[1];
        }

        public override bool SynchTime(DateTime dateTime, TimeZoneInfo timeZone)
        {
            //Текущее дата и время
            ushort Addr = 264;

            // Nine registers from 264, in the order GetDateTime reads them back: millisecond,
            // second, minute, hour, weekday, day, month, year, UTC offset.
            ushort[] data = new ushort[9];
            int idxNext = 0;
            data[idxNext++] = (ushort)(dateTime.Millisecond);
            data[idxNext++] = (ushort)(dateTime.Second);
            data[idxNext++] = (ushort)(dateTime.Minute);
            data[idxNext++] = (ushort)(dateTime.Hour);
            // DayOfWeek counts Sunday as 0, so the device gets Sunday = 1 through Saturday = 7.
            data[idxNext++] = (ushort)((int)(dateTime.DayOfWeek) + 1);
            data[idxNext++] = (ushort)(dateTime.Day);
            data[idxNext++] = (ushort)(dateTime.Month);
            data[idxNext++] = (ushort)(dateTime.Year);
            // BaseUtcOffset leaves out daylight saving. A negative offset wraps in the ushort
            // cast, so -300 minutes is sent as 65236.
            data[idxNext++] = (ushort)(timeZone.BaseUtcOffset.TotalMinutes);

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, Addr, data.Length, data, 500, 2);
            // The reply is not checked; true is returned in any case.
            return true;
        }

        public override byte[] ReadTime()
        {
            //Текущее дата и время
            ushort addr = 264;

            // Returns the raw bytes of all nine clock registers, including the UTC offset that
            // GetDateTime skips; null on no reply.
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 9, null, 500, 2);
        }

        public override byte[] GetStatistic(int numAkk)
        {
            // 62 registers per Akk from 3072, so numAkk 2 starts at 3196.
            ushort addr = (ushort)(3072 + (62 * numAkk));
            ushort len = 62;
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, len, null, 500, 2);
            if (dres == null)
                return null;

            return dres;
        }

        public override byte[] GetStatistics(int numAkk, int countAkk)
        {
            // countAkk blocks in one request: numAkk 1 and countAkk 3 read 186 registers from
            // 3134.
            ushort addr = (ushort)(3072 + (62 * numAkk));
            ushort len = (ushort)(countAkk * 62);
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, len, null, 500, 2);
            if (dres == null)
                return null;

            return dres;
        }

        public override byte[] GetViravnivanieStatistic(int numAkk)
        {
            int addrBase = 7168;
            ushort addrOffset = 24;
            // 24 registers per Akk from 7168, so numAkk 2 starts at 7216.
            ushort addr = (ushort)(addrBase + (addrOffset * numAkk));
            ushort len = 24;
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, len, null, 500, 2);
            if (dres == null)
                return null;

            return dres;
        }

        public override byte[] GetViravnivanieStatistics(int numAkk, int countAkk)
        {
            int addrBase = 7168;
            ushort addrOffset = 24;
            ushort addr = (ushort)(addrBase + (addrOffset * numAkk));
            // countAkk × 24 registers in one request, e.g. 72 for three Akk.
            ushort len = (ushort)(countAkk * 24);
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, len, null, 500, 2);
            if (dres == null)
                return null;

            return dres;
        }

        public override bool[] GetSignalssSelfDiagnostic()
        {
            // Five registers from 2310 hold five bit groups, each starting at its own register
            // (bytes 0, 2, 4, 6 and 8 after Convert.GetByteModbus). The groups have 15, 16, 4, 16
            // and 4 bits, 55 flags in all, packed end to end in the result, so group three starts
            // at index 31.
            ushort addr = 2310;
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 5, null, 500, 2);
            if (dres == null)
                return null;

            bool[] res = new bool[15 + 16 + 4 + 16 + 4];
            dres = Convert.GetByteModbus(dres);
            int shift = 0;
            for (int i = 0; i < 15; i++)
            {
                int xi = i / 8;
                res[shift + i] = (dres[xi] & (1 << i % 8)) > 0;
            }
            shift += 15;

            for (int i = 0; i < 16; i++)
            {
                // Group two fills result indexes 15..30 from bytes 2 and 3.
                int xi = 2 + i / 8;
                res[shift + i] = (dres[xi] & (1 << i % 8)) > 0;
            }
            shift += 16;

            for (int i = 0; i < 4; i++)
            {
                int xi = 4 + i / 8;
                res[shift + i] = (dres[xi] & (1 << i % 8)) > 0;
            }
            shift += 4;

            for (int i = 0; i < 16; i++)
            {
                int xi = 6 + i / 8;
                res[shift + i] = (dres[xi] & (1 << i % 8)) > 0;
            }
            shift += 16;

            for (int i = 0; i < 4; i++)
            {
                int xi = 8 + i / 8;
                res[shift + i] = (dres[xi] & (1 << i % 8)) > 0;
            }

            return res;
        }

        public override bool[] GetDI()
        {
            // Reads ceil(COUNT_DI / 16) = 1 register at 304 and fills only index 0 of a 704-entry
            // array; the other entries stay false.
            bool[] dres = new bool[704];
            int addr = ADDR_DO;
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(COUNT_DI / 16f), null, 500, 2);
            if (res == null) return null;

            res = Convert.GetByteModbus(res);

            dres[0] = (res[0] & (1 << 0)) > 0;
            return dres;
        }

        public override bool[] GetDI(int numWord)
        {
            bool[] dres = new bool[16];
            // Register 304 + numWord gives 16 flags, bit i from byte i / 8, bit i % 8.
            int addr = (ADDR_DO + numWord);
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null, 500, 2);
            if (res == null) return null;

            res = Convert.GetByteModbus(res);

            for (int i = 0; i < 16; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }
            return dres;
        }

        public override bool[] GetDO()
        {
            bool[] dres = new bool[COUNT_DO];
            // DO states are in 0x131, where SetDo writes; ADDR_DO (0x130) holds the DI.
            int addr = ADDR_DO + 1;
            // ceil(2 / 16) gives one register, and bits 0 and 1 become the two outputs.
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(COUNT_DO / 16f), null, 500, 2);
            if (res == null) return null;

            res = Convert.GetByteModbus(res);

            for (int i = 0; i < COUNT_DO; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }
            return dres;

        }

        /// <summary>
        /// Установка состояния ДО тестового прибора
        /// </summary>
        /// <param name="numDo">Номер ДО</param>
        /// <param name="val">Значение</param>
        public override void SetDo(int numDo, bool val)
        {
            int addr = 0x0131;

            // For numDo below 16 this writes one word to 0x0131: only bit numDo set when val is
            // true (numDo 1 gives 0x0002), or 0 when false. The other outputs in that register are
            // written as 0 too. GetDO reads the same register.
            double numReg = Math.Floor((double)(numDo / 16));

            ushort[] data = new ushort[numReg == 0 ? 1 : (int)numReg];
            if (val)
            {
                data[numDo / 16] = (ushort)(1 << (numDo % 16));
            }
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data, 500, 2);
        }

        /// <summary>
        /// Получение состояния пуска осциллограмирования
        /// </summary>
        /// <returns></returns>
        public override bool GetProcessPuskOscill()
        {
            // Register 0x0905: bit 0 of the second reply byte is the flag, and no reply also gives
            // false.
            int addr = 0x0905;

            byte[] values = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null, 500, 2);
            if (values == null) return false;
            return (values[1] & 0x01) != 0 ? true : false;
        }

        /// <summary>
        /// Получение состояния ЛС и ДО
        /// </summary>
        /// <returns></returns>
        public override bool[] GetDOS(int countSign = 704, int offset = 0)
        {
            bool[] dres = new bool[countSign];
            //Адрес с которого читать данные
            int addr = ADDR_LOG_SIGN + offset / 16;

            //Отправка функции запроса матрицы активной неиспр робы и состояния сигналов неиспр
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(countSign / 16f) + (offset % 16 > 0 ? 1 : 0), null, 500, 2);

            if (res == null) return null;

            res = Convert.GetByteModbus(res);

            //Расчет 
            for (int i = 0; i < countSign; i++)
            {
                // Bits are counted from the start of the first register read, so the shift is
                // offset % 16. Example: offset 35 and countSign 20 read from 322 (320 + 35 / 16),
                // ceil(20 / 16) + 1 = 3 registers, and result i comes from bit i + 3.
                int bit = i + offset % 16;
                int xi = bit / 8;
                dres[i] = (res[xi] & (1 << (bit % 8))) > 0;
            }



            return dres;
        }

        public override bool[] GetBSS()
        {
            // Reads ceil(SignBssForMb.Length / 16) registers from 0x01D0. Bit i goes to result
            // index SignBssForMb[i], so the table reorders the bits, and entries of 72 or more are
            // dropped.
            bool[] dres = new bool[72];
            int addr = 0x01D0;

            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(RepeySignsDO.SignBssForMb.Length / 16f), null, 500, 2);
            if (res == null) return null;
            res = Convert.GetByteModbus(res);

            for (int i = 0; i < RepeySignsDO.SignBssForMb.Length; i++)
            {
                int x8 = i / 8;
                if ((int)RepeySignsDO.SignBssForMb[i] < 72)
                    dres[(int)RepeySignsDO.SignBssForMb[i]] = (res[x8] & (1 << (i % 8))) > 0;
            }
            return dres;
        }

        public override bool[] GetDOS()
        {
            bool[] dres = new bool[704];
            int addr = ADDR_LOG_SIGN;
            // 44 registers = 704 bits from 320, bit i from byte i / 8, bit i % 8.
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(44f), null, 500, 2);
            if (res == null) return null;

            res = Convert.GetByteModbus(res);

            for (int i = 0; i < 704; i++)
            {
                int x8 = i / 8;
                dres[i] = (res[x8] & (1 << (i % 8))) > 0;
            }

            return dres;
        }
        /// <summary>
        /// Получение сигналов ПО и ВС
        /// </summary>
        /// <returns></returns>
        public override bool[] GetPO()
        {
            //Адрес с которого читать данные
            int addr;
            addr = 0x0170;

            bool[] dres = new bool[335];

            //Отправка функции запроса матрицы активной неиспр робы и состояния сигналов неиспр
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 68, null, 500, 2);
            if (res == null) return null;

            res = Convert.GetByteModbus(res);

            //Расчет активной неиспр робы
            for (int i = 0; i < 15; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }

            // The first 15 bits come from the start of the block. After that, from bit 32 to bit
            // 543, only the first 20 bits of every 32 are kept: 16 spans × 20 = 320 bits, and 15 +
            // 320 = 335 fills the result exactly. SIZE_NAME_AKK_WORD is used here only for its
            // value, 32.
            int countPoBit = 15;   
            // pos 
            for (int i = countPoBit + 16 + 1; i < 34 * 16; i++)
            {
                if (i % SIZE_NAME_AKK_WORD < 20)
                {
                    int xi = i / 8;
                    dres[countPoBit] = (res[xi] & (1 << (i % 8))) > 0;
                    countPoBit++;
                }
            }

            return dres;
        }

      public override bool[] GetPOOsc()
        {
            //Адрес с которого читать данные
            int addr;
            // One register at 321 gives six flags from bits 0..5.
            addr = 321;

            bool[] dres = new bool[6];

            //Отправка функции запроса матрицы активной неиспр робы и состояния сигналов неиспр
            var res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((6d / 16)), null, 500, 2);
            if (res == null) return null;

            res = Convert.GetByteModbus(res);

            //Расчет активной неиспр робы
            for (int i = 0; i < 6; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }

  
            return dres;
        }

        /// <summary>
        /// Получение маски ПО 
        /// </summary>
        /// <returns></returns>
        public override bool[] GetFlagOscPO()
        {
            //Адрес с которого читать данные
            int addr;
            // Register 0x0380 gives six flags, bits 0..5.
            addr = 0x0380;

            bool[] dres = new bool[6];

            //Отправка функции запроса матрицы активной неиспр робы и состояния сигналов неиспр
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(6d / 16), null, 500, 2);

            res = Convert.GetByteModbus(res);

            if (res == null) return null;

            for (int i = 0; i < 6; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }

            return dres;
        }
        /// <summary>
        /// Получение маски ПО 
        /// </summary>
        /// <returns></returns>
        public override byte[] GetMaskFlagOscPO()
        {
            //Адрес с которого читать данные
            int addr;
            // Same register as GetFlagOscPO, returned as raw bytes so that SetOscPoFlags can keep
            // the bits it doesn't edit.
            addr = 0x0380;

            bool[] dres = new bool[6];

            //Отправка функции запроса матрицы активной неиспр робы и состояния сигналов неиспр
            var res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(6d / 16), null, 500, 2);
            if (res == null) return null;

            return res;
        }

        /// <summary>
        /// Получение маски ПО 
        /// </summary>
        /// <returns></returns>
        public override bool[] GetFlagPO()
        {
            //Адрес с которого читать данные
            int addr;
            // Register 0x0384, six flags in bits 0..5.
            addr = 0x0384;

            bool[] dres = new bool[6];

            //Отправка функции запроса матрицы активной неиспр робы и состояния сигналов неиспр
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(6d / 16), null, 500, 2);

            res = Convert.GetByteModbus(res);

            if (res == null) return null;

            for (int i = 0; i < 6; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }

            return dres;
        }

        public override byte[] GetMaskFlagPO()
        {
            //Адрес с которого читать данные
            int addr;
            // Raw bytes of 0x0384, read by SetPoFlags before it edits them.
            addr = 0x0384;
 
            bool[] dres = new bool[6];

            //Отправка функции запроса матрицы активной неиспр робы и состояния сигналов неиспр
            var res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(6d / 16), null, 500, 2);

            if (res == null) return null;

            return res;
        }

        /// <summary>
        /// Установка состояния ДО тестового прибора
        /// </summary>
        /// <param name="numDo">Номер ДО</param>
        /// <param name="val">Значение</param>
        public override void SetPoFlag(int numDo, bool val)
        {
            //Адрес с которого читать данные
            int addr;

            addr = 0x0384;

            // As in SetDo, for numDo below 16 one word is written with only bit numDo set, or 0.
            // All other flags in 0x0384 are cleared; SetPoFlags keeps them instead.
            double numReg = Math.Floor((double)(numDo / 16));

            ushort[] data = new ushort[numReg == 0 ? 1 : (int)numReg];
            if (val)
            {
                data[numDo / 16] = (ushort)(1 << (numDo % 16));
            }
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data, 500, 2);
        }

        public override void SetPoFlags(bool[] maskEdit, bool[] maskVal)
        {
            //Адрес с которого читать данные
            int addr;

            addr = 0x0384;

            // Read-modify-write over the first six entries: a flag with maskEdit true takes
            // maskVal, and the rest keep their value. Example: old 0b000101, with maskEdit[0] and
            // [1] true and maskVal false and true, gives 0b000110. If the read fails nothing is
            // written. Both arrays need at least six entries.
            byte[] old = GetMaskFlagPO();
            if (old == null)
                return;

            int mask = Convert.GetWord(old, 0);

            ushort[] data;
            for (int i = 0; i < 6; i++)
            {
                if (maskEdit[i])
                {
                    if (maskVal[i] == false)
                        mask &= ~(1 << i);
                    else
                        mask |= (1 << i);
                }
            }
            data = new ushort[] { (ushort)mask };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
        }

        public override void SetOscPoFlag(int numDo, bool val)
        {
            //Адрес с которого читать данные
            int addr;
            addr = 0x0380;

            double numReg = Math.Floor((double)(numDo / 16));

            // Same single-word write as SetPoFlag, at 0x0380.
            ushort[] data = new ushort[numReg == 0 ? 1 : (int)numReg];
            if (val)
            {
                data[numDo / 16] = (ushort)(1 << (numDo % 16));
            }
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data, 500, 2);
        }

        public override void SetOscPoFlags(bool[] maskEdit, bool[] maskVal)
        {
            //Адрес с которого читать данные
            int addr;
            addr = 0x0380;
            // Same read-modify-write as SetPoFlags, at 0x0380.
            byte[] old = GetMaskFlagOscPO();
            if (old == null)
                return;

            int mask = Convert.GetWord(old, 0);

            ushort[] data;
            for (int i = 0; i < 6; i++)
            {
                if (maskEdit[i])
                {
                    if (maskVal[i] == false)
                        mask &= ~(1 << i);
                    else
                        mask |= (1 << i);
                }
            }
            data = new ushort[] { (ushort)mask };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
        }

        public override Maximetr GetMaximetr(int numMaxim)
        {
            // Eight registers (16 bytes) per entry from 360, so numMaxim 2 starts at 376.
            int startAddr = 360 + (16 * numMaxim / 2);
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, 8, null, 500, 2);
            if (res == null) return null;

            return new Maximetr(res, 0);
        }

        public override List<Maximetr> GetMaximetrs()
        {
            List<Maximetr> maximetrs = new List<Maximetr>();

            int startAddr = 360;
            // 12 entries × 16 bytes = 96 registers in one request; entry i is parsed from byte i ×
            // 16.
            int countReg = 16 * 12 / 2;

            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, countReg, null, 500, 2);

            if (res == null) return null;

            for (int i = 0; i < 12; i++)
            {
                Maximetr maximetr = new Maximetr(res, i * 16);
                maximetrs.Add(maximetr);
            }

            return maximetrs;
        }

        /// <summary>
        /// Запрос АЦП текущего
        /// </summary>
        /// <param name="numAos">Номер АОС</param>
        /// <returns></returns>
        public override float GetAOSAdc(int numAos)
        {
            // Two registers per channel from 0x0200, so numAos 3 starts at 0x0206.
            int startAddr = 0x0200 + numAos * 4 / 2;
            byte[] bres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, 2, null, 500, 2);
            if (bres == null) return 0;

            // Each register's two bytes are swapped before BitConverter.ToSingle, which uses the
            // machine's byte order; on a little-endian machine the first register becomes the low
            // half. Registers 0x0000 and 0x3F80 arrive as 00 00 3F 80, become 00 00 80 3F and read
            // as 1.0. No reply gives 0.
            for (int i = 0; i < 2; i++)
            {
                int p = i * 2;
                byte buffByte = bres[p];
                bres[p] = bres[p + 1];
                bres[p + 1] = buffByte;
            }

            return BitConverter.ToSingle(bres, 0);
        }

        /// <summary>
        /// Запрос всех АЦП
        /// </summary>
        /// <returns></returns>
        public override float[] GetAOSAdc()
        {
            float[] values = new float[COUNT_ADC];

            // One request per channel, COUNT_ADC (6) in all. A failed channel reads as 0 and the
            // others are still read.
            for (int i = 0; i < COUNT_ADC; i++)
            {
                values[i] = GetAOSAdc(i);
            }

            return values;
        }

        /// <summary>
        /// Получение вторички АОС
        /// </summary>
        /// <param name="numAos">Номер датчика</param>
        /// <returns></returns>
        public override float GetAOSSecondary(int numAos, int baseAddr)
        {
            // Reads baseAddr + 2 × numAos as a float through Convert.GetFloat; no reply gives 0.
            int startAddr = baseAddr + numAos * 4 / 2;
            byte[] bres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, 2, null, 500, 2);

            if (bres == null) return 0;

            return Convert.GetFloat(bres, 0);
        }

        /// <summary>
        /// Получение вторички АОС
        /// </summary>
        /// <returns></returns>
        public override float[] GetAOSSecondary()
        {
            int startAddr = 0x0980;

            float[] values = new float[MAX_COUNT_SENSORS];

            // LengthOneSetting (44) serves as the register count: 22 floats × 2 registers, one per
            // possible sensor, from 0x0980.
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, LengthOneSetting, null, 500, 2);
            if (dres == null) return null;

            for (int i = 0; i < MAX_COUNT_SENSORS; i++)
            {
                values[i] = Convert.GetFloat(dres, i * 4);
            }

            return values;
        }

        /// <summary>
        /// Получение вторички Акк
        /// </summary>
        /// <returns></returns>
        public override float[] GetAOSSecondaryAkk()
        {
            int startAddr = 0x09C0;

            // 120 floats = 240 registers from 0x09C0 in one request.
            int sizeData = 120;
            float[] values = new float[sizeData];

            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, 2 * sizeData, null, 500, 2);
            if (dres == null) return null;

            for (int i = 0; i < sizeData; i++)
            {
                values[i] = Convert.GetFloat(dres, i * 4);
            }

            return values;
        }

        public override float GetAOSSecondaryAkk(int numSign)
        {
            // Single value at 0x09C0 + 2 × numSign; no reply gives 0.
            int startAddr = 0x09C0 + numSign * 4 / 2;
            byte[] bres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, 2, null, 500, 2);

            if (bres == null) return 0;

            return Convert.GetFloat(bres, 0);
        }


        public override float[] GetAOSSecondarySensor()
        {
            int startAddr = 0x0B00;
            // 105 floats = 210 registers from 0x0B00.
            int sizeData = 105;
            float[] values = new float[sizeData];

            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, 2 * sizeData, null, 500, 2);
            if (dres == null) return null;

            for (int i = 0; i < sizeData; i++)
            {
                values[i] = Convert.GetFloat(dres, i * 4);
            }

            return values;
        }

        public override bool[] GetBOS()
        {
            bool[] dres = new bool[COUNT_BOS];
            // Bits come from the raw reply without Convert.GetByteModbus, so bit i is bit i % 8 of
            // reply byte i / 8 as received.
            int addr = 0x134;
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(COUNT_BOS / 16f), null, 500, 2);
            if (res == null) return null;

            for (int i = 0; i < COUNT_BOS; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }
            return dres;
        }

        public override bool[] GetBIS()
        {
            bool[] dres = new bool[COUNT_BIS];
            // Two registers from 0x0137, read raw like GetBOS.
            int addr = 0x0137;
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling(COUNT_BIS / 16f), null, 500, 2);
            if (res == null) return null;

            for (int i = 0; i < COUNT_BIS; i++)
            {
                int xi = i / 8;
                dres[i] = (res[xi] & (1 << (i % 8))) > 0;
            }
            return dres;
        }

        public override ChannelsData GetBasaChanelData(int idxChannels)
        {
            ChannelsData dres = new ChannelsData();
            // LengthOneData (6) registers per channel from 8448, so channel 2 starts at 8460. The
            // three values are dwords when IsAdcValFCiC reports raw ADC mode and floats otherwise.
            // That check is a separate request, and without a reply it gives false, so floats are
            // used.
            int addrData = BASA_DATA_CALIBR + idxChannels * LengthOneData;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrData, LengthOneData, null, 500, 2);
            if (buff == null) return null;

            if (IsAdcValFCiC())
            {
                dres.constVal = Convert.GetDWord(buff, 0);
                dres.AdcMinVal = Convert.GetDWord(buff, 4);
                dres.AdcMaxVal = Convert.GetDWord(buff, 8);
            }
            else
            {
                dres.constVal = Convert.GetFloat(buff, 0);
                dres.AdcMinVal = Convert.GetFloat(buff, 4);
                dres.AdcMaxVal = Convert.GetFloat(buff, 8);
            }
            return dres;
        }


        public override ChannelsSetting GetBasaChanelSettings(int idxChannels)
        {
            // Skips the four date registers at the start of the settings area, so channel 1 starts
            // at 8208 + 44 + 4 = 8256. The mode from IsAdcValFCiC tells ChannelsSetting how to
            // read the values.
            int addrSettings = BASA_SETTINGS_CALIBR + idxChannels * LengthOneSetting + 4;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSettings, LengthOneSetting, null, 500, 2);
            if (buff == null) return null;

            bool IsAdcValue = IsAdcValFCiC();

            return new ChannelsSetting(buff, 0, IsAdcValue);
        }

#pragma warning disable 0108
        public override DateTime GetBasaDateCalibr()
        {
            // The first four registers of the base settings area, 8 bytes decoded to Unix seconds
            // as for the Akk dates; no reply gives DateTime(0).
            int settingsAddr = BASA_SETTINGS_CALIBR;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)settingsAddr, 4, null, 500, 2);
            DateTime dres = new DateTime(0);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return dres;
            }
            dres = Convert.FromUnixTimeSec(Convert.GetDDWordInd(Convert.GetByteModbusInvert(buff)));
            return dres;
        }

        /// <summary>
        /// Запросить информационные данные
        /// </summary>
        /// <param name="numSensor">Номер сенсора</param>
        /// <returns></returns>
        public override byte[] GetInformationSetnsor(int numSensor)
        {
            // Starts at 5376 + 12 × numSensor (numSensor 2 gives 5400) and reads 24 registers;
            // returns the raw bytes, or null.
            int addr = ADDR_BASE_SENSOR_INFORMATION + (numSensor * 24 / 2);
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 24, null, 500, 2);
        }

        public override DateTime GetSensorDateCalibr(int idxSens)
        {
            // Reads the date registers at the start of the sensor settings area; the address does
            // not depend on idxSens.
            int settingsAddr = SENSOR_SETTINGS_CALIBR;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)settingsAddr, 4, null, 500, 2);
            DateTime dres = new DateTime(0);
            if (buff == null)
            {
                Logger.Error("Не получено значение 'сброса теревоги' дата/время");
                return dres;
            }
            dres = Convert.FromUnixTimeSec(Convert.GetDDWordInd(Convert.GetByteModbusInvert(buff)));
            return dres;
        }

        //Получение информации о датчике
        public override ChannelsData GetChanelData(int idxSensor, int idxChannels)
        {
            ChannelsData dres = new ChannelsData();
            // The address depends only on idxChannels (8960 + 6 × channel), and the values are
            // always read as floats here.
            int addr = SENSOR_DATA_CALIBR + idxChannels * 6;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 6, null, 500, 2);
            if (buff == null) return null;
            dres.constVal = Convert.GetFloat(buff, 0);
            dres.AdcMinVal = Convert.GetFloat(buff, 4);
            dres.AdcMaxVal = Convert.GetFloat(buff, 8);
            return dres;
        }

        //Получение заводских настроек сенсоров
        public override ChannelsSetting GetChanelSettings(int idxSensor, int idxChannels)
        {
            //Добавляем смещение для снимка с учетом настроек текущего датчика
            int addr = SENSOR_SETTINGS_CALIBR + idxChannels * LengthOneSetting + 4;

            //Получение первых 5 калибровочных коэффициенты смещения и трансформации
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, LengthOneSetting, null, 500, 2);
            if (buff == null) return null;

            // false: sensor settings are always parsed as physical units, without the IsAdcValFCiC
            // request.
            return new ChannelsSetting(buff, 0, false);
        }
#pragma warning restore 0108

        /// <summary>
        /// Получение признака значения в АЦП
        /// </summary>
        /// <returns></returns>
        public override bool IsAdcValFCiC()
        {
            // Register 8192 holds the mode word: exactly 1 means raw ADC values, while anything
            // else, or no reply, gives false.
            int addr = 8192;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null, 500, 2);

            if (buff == null) return false;

            return Convert.GetWord(buff, 0) == 1;
        }

        /// <summary>
        /// Установить признак значений в АЦО
        /// </summary>
        /// <param name="isAdcValue">True - АЦП, false - в физ ед</param>
        /// <returns></returns>
        public override bool SetTypeValueFCiC(bool isAdcValue)
        {
            int addr = 8192;
            // Writes 1 or 0 to register 8192; the reply is not checked.
            ushort[] data = new ushort[] { (ushort)(isAdcValue ? 1 : 0) };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data, 500, 2);

            return true;
        }

        /// <summary>
        /// Установить Коэфициент пересчёта сенсоров
        /// </summary>
        /// <param name="idxSens">Idx сенсора</param>
        /// <param name="idxChannel">Idx канала</param>
        /// <param name="idxInterval">Idx диапазона</param>
        /// <returns></returns>
        public override bool SetBasaKoefOffset(int idxChannel, int idxInterval, float val)
        {
            // Interval n of a channel sits at 8208 + 44 × channel + 4 + 4n, so channel 1, interval
            // 2 gives 8264. In ADC mode the offset is written as a truncated integer ((int)12.7 =
            // 12), otherwise as a float; IsAdcValFCiC adds one request.
            int addr = BASA_SETTINGS_CALIBR + idxChannel * LengthOneSetting + 4 + idxInterval * 4;
            ushort[] data = IsAdcValFCiC() ? Convert.GetDWord((int)val) : Convert.GetDWord(val);
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
            if (dres == null) return false;
            return true;
        }

        /// <summary>
        /// Установить Коэфициент пересчёта сенсоров
        /// </summary>
        /// <param name="idxSens">Idx сенсора</param>
        /// <param name="idxChannel">Idx канала</param>
        /// <param name="idxInterval">Idx диапазона</param>
        /// <returns></returns>
        public override bool SetBasaKoefTransform(int idxChannel, int idxInterval, float val)
        {
            // The transform sits two registers after its offset and is always written as a float.
            int addr = BASA_SETTINGS_CALIBR + idxChannel * LengthOneSetting + 4 + idxInterval * 4 + 2;
            ushort[] data = Convert.GetDWord(val);
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
            if (dres == null) return false;
            return true;
        }

        /// <summary>
        /// Установка команды компоенту
        /// </summary>
        /// <param name="command">Команда</param>
        /// <returns></returns>
        public override bool SetCommandSens(ushort command)
        {
            // Register 8706 (8194 + 512), the command word. GetSostCommand reads 8707 and
            // SetIdxCurSens writes 8705.
            int addr = 8194 + 512;
            ushort[] data = new ushort[] { command };
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
            if (dres == null) return false;
            return true;
        }

        /// <summary>
        /// Установка Idx текущего датчика
        /// </summary>
        /// <param name="ins">Idx</param>
        /// <returns></returns>
        public override bool SetIdxCurSens(ushort idxSens)
        {
            // Register 8705, between the mode word area and the command word at 8706.
            int addr = 8193 + 512;
            ushort[] data = new ushort[] { idxSens };
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
            if (dres == null) return false;
            return true;
        }

        public override ushort? GetSostCommand()
        {
            ushort? dres = null;
            // Register 8707; null when there's no reply.
            int addr = 8195 + 512;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null, 500, 2);
            if (buff == null) return dres;

            dres = Convert.GetWord(buff, 0);

            return dres;
        }

        /// <summary>
        /// Установить Коэфициент пересчёта сенсоров
        /// </summary>
        /// <param name="idxSens">Idx сенсора</param>
        /// <param name="idxChannel">Idx канала</param>
        /// <param name="idxInterval">Idx диапазона</param>
        /// <returns></returns>
        public override bool SetSensKoefOffset(int idxSens, int idxChannel, int idxInterval, float val)
        {
            // Same layout as SetBasaKoefOffset in the sensor area (8720), always a float; idxSens
            // does not change the address.
            int addr = SENSOR_SETTINGS_CALIBR + idxChannel * LengthOneSetting + idxInterval * 4 + 4;
            ushort[] data = Convert.GetDWord(val);
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
            if (dres == null) return false;
            return true;
        }

        /// <summary>
        /// Установить Коэфициент пересчёта датчика
        /// </summary>
        /// <param name="idxSens">Idx сенсора</param>
        /// <param name="idxChannel">Idx канала</param>
        /// <param name="idxInterval">Idx диапазона</param>
        /// <returns></returns>
        public override bool SetSensKoefTransform(int idxSens, int idxChannel, int idxInterval, float val)
        {
            // Two registers after the matching offset, always a float.
            int addr = SENSOR_SETTINGS_CALIBR + idxChannel * LengthOneSetting + idxInterval * 4 + 4 + 2;
            ushort[] data = Convert.GetDWord(val);
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, data.Length, data, 500, 2);
            if (dres == null) return false;
            return true;
        }
        #region Методы функция 65

        public override float GetKoefGarmonic(int numAos)
        {
            // StartAddrAosSettings + 44 × numAos + 2, so channel 1 gives 5390. No reply gives 0.
            int startAddr = StartAddrAosSettings + (numAos * LengthOneSetting) + 2;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)startAddr, 2, null, 500, 2);

            float val = 0f;
            if (buff != null)
                val = Convert.GetFloat(buff, 0);

            return val;
        }

        /// <summary>
        /// Обновление вторичных значений датчика
        /// </summary>
        /// <returns>true - Ок; false - сбой</returns>
        public override bool UpdatePO()
        {
            // Function 65 with the firmware-update subfunction and one data byte 0x00;
            // RebootToBootloader sends the same subfunction without data.
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_UPDATE_FIRMWARE;

            byte[] data = new byte[1];
            data[0] = 0x00;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, 1, data, 500, 2) != null;
        }

        /// <summary>
        /// Запрос текущей конфигурации USB и RS485 
        /// </summary>
        /// <returns>Текущие настройки</returns>
        public override byte[] GetSettingsUsb()
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_READ_RS485_PARAMETERS;

            byte[] data = new byte[1];
            // One data byte 0x01 with the read-RS485-parameters subfunction; returns the raw
            // reply, or null.
            data[0] = 0x01;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, 1, data, 500, 2);
        }

        //Установка режима интерфейсов RS485 и USB с возвратом ответа
        public override byte[] SetSettingsRs485Usb(byte[] settings)
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_WRITE_RS485_PARAMETERS;
            // settings go out unchanged as the data, and the raw reply comes back.
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, settings.Length, settings, 500, 2);
        }

        //Проверка паспорта прибора на предмет устройства
        public override bool checkIsFirmware()
        {
            ushort addr = 0x0100;
            // Reads 64 registers from 0x0100; any reply counts as true.
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 64, null, 500, 2) != null;

        }

        public override bool checkIsFirmwareForTest(int timeWaitResponse_ms)
        {
            // Same read as checkIsFirmware, with a wait the caller chooses.
            ushort addr = 0x0100;
            // пров версии прошивки
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 64, null, timeWaitResponse_ms , 2) != null;

        }

        public override bool SetTestWd()
        {
            ushort[] data = new ushort[1];

            // Writes 0x8000 to 0x0127; GetSostTestWd reads the same register back.
            data[0] = 0x8000;
            ushort addr = 0x0127;
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data, 500, 2);
            return dres != null;
        }

        public override byte[] GetSostTestWd()
        {
            ushort addr = 0x0127;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1, null, 500, 2);
        }

        /// <summary>
        /// Запуск теста 
        /// </summary>
        /// <param name="timeoutTest">Таймаут, с</param>
        /// <returns></returns>
        public override bool SetTestKeyboard(byte timeoutTest = 0)
        {
            ushort[] data = new ushort[1];

            data[0] = 1;
            // The low byte is 1 and the high byte carries timeoutTest, so 10 gives 0x0A01.
            data[0] = (ushort)(data[0] | (timeoutTest << 8));
            ushort addr = 0x0125;
            var dres = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data, 500, 2);
            return dres != null;
        }

        public override byte[] GetSostTestKb()
        {
            // Reads 0x0124, one register below the 0x0125 that SetTestKeyboard writes.
            ushort addr = 0x0124;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1, null, 500, 2);

        }

        public override byte[] get4toto()
        {
            // Raw single register at 0x1000, or null.
            ushort addr = 0x1000;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1, null, 500, 2);
        }

        /// <summary>
        /// Запрос информациионных параметров прибора
        /// </summary>
        /// <param name="listParam">Список запрашиваемых параметров - idx</param>
        /// <returns>Полученный список параметров</returns>
        public override byte[] GetDevInfo(byte[] listParam)
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_DEVICE_INFO;

            // listParam bytes go out unchanged as the data of the device-info subfunction.
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, listParam.Length, listParam, 500, 2);
        }

        /// <summary>
        /// Перезагрузка прибора в режим Bootloader
        /// </summary>
        /// <returns>true - Ок; false - сбой</returns>
        public override bool RebootToBootloader()
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_UPDATE_FIRMWARE;

            //Отправка сообщения без проверки ответа!!!
            modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, 0, null, 500, 2);

            return true;
        }

        /// <summary>
        /// Перезагрузка прибора
        /// </summary>
        /// <returns>true - Ок; false - сбой</returns>
        public override bool RestartDevice()
        {
            ushort[] data = new ushort[1];
            // Writes 0x0005 to command register 1; true means a reply came back.
            data[0] = 0x0005;
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2) != null;
        }
        #endregion

        #region Тестирование

        /// <summary>
        /// Отправка запроса на установку состояния индикации прибора
        /// </summary>
        /// <param name="Sost">Состояние, 0 - выключено, 1 - включено, 2 - миргание</param>
        /// <returns></returns>
        public override bool SetSostDiods(int Sost)
        {
            ushort addr = 0x0122;

            ushort[] data = new ushort[1];
            // Sost is copied into three two-bit fields at bits 0, 2 and 4, so Sost 2 gives
            // 0b101010 = 0x2A. Values above 3 spill into the next field.
            data[0] = (ushort)(Sost | (Sost << 2) | (Sost << 4));

            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data, 500, 2) != null;
        }

        public override bool SetSostDiod(int Sost, int numSign)
        {
            ushort addr = 0x0122;

            ushort[] data = new ushort[1];
            // Only field numSign is set, so the other diodes' fields are written as 0; numSign 1
            // with Sost 2 gives 0x0008.
            data[0] = (ushort)(Sost << (numSign * 2));

            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data, 500, 2) != null;
        }


        /// <summary>
        /// Отправка запроса на установку состояния Блинкеров
        /// </summary>
        /// <param name="Sost">Состояние, 0 - выключено, 1 - включено, 2 - миргание</param>
        /// <returns></returns>
        public override bool SetSostBlinkers(int Sost)
        {
            ushort addr = 0x0120;

            ushort[] data = new ushort[1];
            // COUNT_BLINKERS is 0, so this loop adds nothing and the register is written 0
            // whatever Sost is.
            for (int i = 0; i < COUNT_BLINKERS; i++)
            {
                data[0] |= (ushort)(Sost << (i));
            }

            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data, 500, 2) != null;
        }

        public override bool SetSostBlinkers(int numBlinker, int Sost)
        {
            ushort addr = 0x0120;

            ushort[] data = new ushort[1];
            // Sost is shifted by numBlinker bits, not two bits per blinker as for the diodes, and
            // all other bits are written 0.
            data[0] |= (ushort)(Sost << (numBlinker));

            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data, 500, 2) != null;
        }

        #endregion Тестирование

        #region Файловый менеджер устройства

        public override FileInfomations OpenFileInf(byte typeOpen, string pathFile)
        {
            // Wraps OpenFile's raw reply in FileInfomations; null when there's no reply.
            byte[] dres = OpenFile(typeOpen, pathFile);
            if (dres == null)
                return null;

            return new FileInfomations(dres);
        }

        public override FileInfomations OpenFileInfPack(byte typeOpen, string pathFile)
        {
            // Same as OpenFileInf, through the packed open with pack type 1.
            byte[] dres = OpenFilePack(typeOpen, pathFile, 1);
            if (dres == null)
                return null;

            return new FileInfomations(dres);
        }
        #endregion Файловый менеджер устройства

        #region Sjem
        /// <summary>
        /// Установка состояния Sjem alarm на вход ДИ
        /// </summary>
        /// <returns></returns>
        public override bool SjemAlarm()
        {
            ushort[] data = new ushort[1];
            data[0] = 0xA081;
            // Writes 0xA081 to command register 1; true means a reply came back.
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x01, data.Length, data, 500, 2) != null;
        }

        public override bool PuskOscill()
        {
            ushort[] data = new ushort[1];
            data[0] = 0x01;
            // Writes 1 to register 2; GetProcessPuskOscill reads the state at 0x0905.
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0002, data.Length, data, 500, 2) != null;
        }
        #endregion Sjem

        #region Функции сброса
        /// <summary>
        /// Сброс статистики
        /// </summary>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool ResetStatisctic()
        {
            // The reset words all go to command register 1; true means a reply came back.
            ushort[] data = new ushort[] { 0x1FFF };
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2) != null;
        }

        public override bool ResetStatiscticAkk(ushort idxAkk)
        {
            // The word is 0x2000 + idxAkk, so idxAkk 3 sends 0x2003.
            ushort[] data = new ushort[] { (ushort)(0x2000 + idxAkk) };
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2) != null;
        }

        /// <summary>
        /// Сброс статистики виравнивания
        /// </summary>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool ResetStatiscticVirav()
        {
            ushort[] data = new ushort[] { 0x20FF };
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2) != null;
        }

        /// <summary>
        /// Сброс статистики виравнивания
        /// </summary>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool ResetStatiscticViravnAkk(ushort idxAkk)
        {
            // The word is BASA_DATA_CALIBR + idxAkk, that is 8448 + idxAkk = 0x2100 + idxAkk, so
            // idxAkk 3 sends 0x2103.
            ushort[] data = new ushort[] { (ushort)(BASA_DATA_CALIBR + idxAkk ) };
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2) != null;
        }

        /// <summary>
        /// Сброс на заводские уставки
        /// </summary>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool RecoveryFactoryTableCalibr()
        {
            ushort[] data = new ushort[] { 0xA0B2 };
            // Waits 1500 instead of 500; the reply is not checked and true is returned in any
            // case.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 1500, 2);
            return true;
        }

        /// <summary>
        /// Сброс на заводские уставки
        /// </summary>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool RecoveryDefaultUst()
        {
            ushort[] data = new ushort[] { 0x0009 };
            // 0x0009 to command register 1; the reply is not checked.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2);
            return true;
        }

        /// <summary>
        /// Сохранить новые значения калибровочной таблиц
        /// </summary>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool SaveTableCalibr()
        {
            ushort[] data = new ushort[] { 0xA0B3 };
            // Same longer wait as RecoveryFactoryTableCalibr; the result is always true.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 1500, 2);
            return true;
        }

        /// <summary>
        /// Удаление всех осциллограмм
        /// </summary>
        /// <returns>true - Ок, false - сбой</returns>
        public override bool DeleteAllOscill()
        {
            ushort[] data = new ushort[] { 0x0006 };
            // 0x0006 to command register 1; the result is always true.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2);
            return true;
        }
        #endregion Функции сброса

        #region Запрос на список осциллограмм устройства

        /// <summary>
        /// Запрос количества осциллограмм
        /// </summary>
        /// <returns>Количество осциллограмм, если null, то ошибка</returns>
        public override ushort? ReadCountOscill()
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_NUMBER_OF_OSCILLOGRAMS;

            // The count is the first word of the function 65 reply; null on no reply.
            byte[] res = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, 0, null, 500, 2);
            if (res == null) return null;

            return Convert.GetWord(res, 0);
        }

        /// <summary>
        /// Запрос списка осциллограмм
        /// </summary>
        /// <param name="count">Количество осциллограмм</param>
        /// <param name="idxBaseOscil">0..MAX: Индекс 1й осциллограммы</param>
        /// <returns></returns>
        public override List<OscillInfomations> GetOscillsList(ushort count, ushort idxBaseOscil)
        {
            List<OscillInfomations> listOscill = new List<OscillInfomations>();

            // 22 (MAX_COUNT_SENSORS) is passed in the subfunction position of SendRequest_fun65.
            ushort cntSize = MAX_COUNT_SENSORS;
            ushort idxOscill = 0;

            while (count > idxOscill)
            {
                // Each request asks for records from idxBaseOscil plus the records already read,
                // with count as the second value: count 5 and base 10 send 10, then 5, as 2-byte
                // values. The loop ends once count records are parsed.
                ushort idxMinOscill = (ushort)(idxBaseOscil + idxOscill);
                ushort cntMaxOscill = count;

                byte[] buffMinOscill = Convert.GetByte(idxMinOscill);
                byte[] buffMaxOscill = Convert.GetByte(cntMaxOscill);
                byte[] data = new byte[4];
                data[0] = buffMinOscill[0];
                data[1] = buffMinOscill[1];
                data[2] = buffMaxOscill[0];
                data[3] = buffMaxOscill[1];

                byte[] buff = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, cntSize, data.Length, data, 500, 2);
                if (buff == null || buff.Length == 0)
                    return null;

                // The reply is a run of 19-byte records, and a trailing partial record is ignored.
                // An empty or missing reply drops everything read so far and returns null.
                for (int i = 0; i < buff.Length / 19; i++)
                {
                    idxOscill += 1;
                    listOscill.Add(new OscillInfomations(buff, i * 19));
                }
            }

            return listOscill;
        }

        #endregion Запрос списка осциллограмм

        #region Запрос файлов устройства
        /// <summary>
        /// Запрос файла
        /// </summary>
        /// <param name="typeOpen">Тип открытия файла</param>
        /// <param name="pathFile">Путь файла</param>
        /// <returns></returns>
        public override byte[] OpenFile(byte typeOpen, string pathFile)
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_OPEN_FILE;

            // The request is typeOpen, the ASCII path and a terminating 0, so "/PRJ/project.bin"
            // (16 characters) gives 18 bytes. Characters outside ASCII become '?'.
            byte[] dres = Encoding.ASCII.GetBytes(pathFile);

            byte[] req = new byte[1 + dres.Length + 1];
            req[0] = typeOpen;
            Array.Copy(dres, 0, req, 1, dres.Length);
            req[req.Length - 1] = 0;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, req.Length, req, 500, 2);
        }

        public override byte[] CloseFile(byte id)
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_CLOSE_FILE;

            // A single byte: the file id taken from the open reply.
            byte[] data = new byte[1];
            data[0] = id;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);
        }

        public override byte[] GetBlockFile(byte id, int offset, byte lenghtData)
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_READ_FILE;

            // Six bytes: the id, the 4-byte offset from Convert.GetByte(offset) and the block
            // length, at most 255.
            byte[] data = new byte[6];
            data[0] = id;
            byte[] dataOffset = Convert.GetByte(offset);
            Array.Copy(dataOffset, 0, data, 1, dataOffset.Length);
            data[5] = lenghtData;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);
        }

        /// <summary>
        /// Запрос всего файла
        /// </summary>
        /// <param name="id"></param>
        /// <param name="offset"></param>
        /// <param name="lenghtData"></param>
        /// <returns></returns>
        public override byte[] GetFile(FileInfomations inf)
        {
            // Reads the file in blocks of 241 bytes, so a 500-byte file takes 241, 241 and 18.
            // Each reply holds the id, a 4-byte position and the data from byte 5. Any missing or
            // empty reply returns null and discards what was read.
            int size = (int)inf.sizeFile;
            byte[] res = new byte[size];

            int addrOffset = 0;
            while (addrOffset < size)
            {
                byte lenghtData = (byte)((size - addrOffset) / (241) > 0 ? 241 : (size - addrOffset) % 241);
                byte[] buff = GetBlockFile(inf.id, addrOffset, lenghtData);
                if (buff == null || buff.Length == 0)
                    return null;

                byte id = buff[0];
                uint filePosition = (uint)Convert.GetDWord(buff, 1);
                Array.Copy(buff, 5, res, addrOffset, lenghtData);

                addrOffset += lenghtData;
            }

            return res;
        }

        public override byte[] SetBlockFile(byte id, int offset, byte[] data, int lenghtData)
        {
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_WRITE_FILE;

            // The packet is id, 4-byte offset, then lenghtData bytes of data; returns the raw
            // reply, or null.
            byte[] pack = new byte[5 + lenghtData];
            pack[0] = id;

            Array.Copy(Convert.GetByte(offset), 0, pack, 1, 4);
            Array.Copy(data, 0, pack, 5, lenghtData);

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, pack.Length, pack, 500, 2); ;
        }
        #endregion

        #region Запрос файлов необходимых для работы устройства в пакетном виде
        public override byte[] OpenFilePack(byte typeOpen, string pathFile, byte typePack = 1)
        {
            // The packed-file subfunctions use literal codes 0x2A (open), 0x2B (write), 0x2C
            // (read) and 0x2D (close). This request adds the pack type after typeOpen, so
            // "/PRJ/project.bin" gives 1 + 1 + 16 + 1 = 19 bytes.
            ushort addrDevice = 0x002A;

            byte[] dres = Encoding.ASCII.GetBytes(pathFile);

            byte[] req = new byte[2 + dres.Length + 1];
            req[0] = typeOpen;
            req[1] = typePack;
            Array.Copy(dres, 0, req, 2, dres.Length);
            req[req.Length - 1] = 0;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, req.Length, req, 500, 2);
        }

        public override byte[] CloseFilePack(byte id)
        {
            // Closes a file opened with OpenFilePack, by the id from its reply.
            ushort addrDevice = 0x002D;

            byte[] data = new byte[1];
            data[0] = id;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);
        }

        public override byte[] GetBlockFilePack(byte id, int offset, byte lenghtData)
        {
            ushort addrDevice = 0x002C;
 
            // Five bytes: the id and the 4-byte offset; no length byte is sent, unlike
            // GetBlockFile.
            byte[] data = new byte[5];
            data[0] = id;
            byte[] dataOffset = Convert.GetByte(offset);
            Array.Copy(dataOffset, 0, data, 1, dataOffset.Length);

            // байта сегда выкидывает  неправильный ответ
             // возможно есть повторное сообщение, которое не успела обработать микросхема
            byte[] res = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 1000, 30);
            // The first try uses the larger arguments 1000 and 30. If it still gets no reply, one
            // more request with the usual 500 and 2 is made, and its result, or null, is returned.
            if (res == null)
            {
                  res = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);
            }

            return res;
        }

        /// <summary>
        /// Запрос всего файла в пакетном режиме
        /// </summary>
        /// <param name="id">ID файла, получается при открытии</param>
        /// <param name="offset">Смещение в файле</param>
        /// <param name="lenghtData">Количество данных</param>
        /// <returns></returns>
        public override byte[] GetFilePack(FileInfomations inf)
        {
            // Blocks are requested at the running offset, and each reply's data follows a 9-byte
            // header (id and two 4-byte positions). A missing or empty reply returns null.
            int size = (int)inf.sizeFile;
            byte[] res = new byte[size];

            int addrOffset = 0;

            bool isEnd = false;
            while (!isEnd && addrOffset < size)
            {
                byte lenghtData = (byte)((size - addrOffset) / (241) > 0 ? 241 : (size - addrOffset) % 241);
                byte[] buff = GetBlockFilePack(inf.id, addrOffset, lenghtData);
                if (buff == null || buff.Length == 0)
                    return null;

                byte id = buff[0];
                uint filePosition = (uint)Convert.GetDWord(buff, 1);
                uint fileParkedPosition = (uint)Convert.GetDWord(buff, 5);
                // A reply of exactly 9 bytes (id plus two 4-byte positions) carries no data and
                // marks the end of the file, so the loop stops after this pass. The data follows
                // the 9-byte header; no more than the reply holds is copied.
                if (buff.Length == 4 + 1 + 4 )
                {
                    isEnd = true;
                }
                int countData = Math.Min(lenghtData, buff.Length - 9);
                Array.Copy(buff, 9, res, addrOffset, countData);

                // The offset advances by the bytes actually copied, so after a short reply the
                // next request continues where it stopped.
                addrOffset += countData;
            }

            return res;
        }

        /// <summary>
        /// Запись пакета данных устройства
        /// </summary>
        /// <param name="id"></param>
        /// <param name="offset"></param>
        /// <param name="data"></param>
        /// <param name="lenghtData"></param>
        /// <returns></returns>
        public override byte[] SetBlockFilePack(byte id, int offset, byte[] data, int lenghtData)
        {
            ushort addrDevice = 0x002B;

            // Same packet layout as SetBlockFile: id, 4-byte offset, data.
            byte[] pack = new byte[5 + lenghtData];
            pack[0] = id;

            Array.Copy(Convert.GetByte(offset), 0, pack, 1, 4);
            Array.Copy(data, 0, pack, 5, lenghtData);

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, pack.Length, pack, 500, 2); ;

        }
        #endregion

        #region Запрос файла конфигурации прибора
        /// <summary>
        /// Запись файла конфигурации
        /// </summary>
        /// <param name="fileFk">Файл конфигурации</param>
        /// <returns>Ошибка</returns>
        public override bool SetFileConfiguration(FileStream fileFk)
        {
            // Opens "/PRJ/project.bin" with type 0 and uses byte 0 of the reply as the file id; a
            // null reply makes descr[0] throw.
            byte[] descr = OpenFile(0, "/PRJ/project.bin");

            // 235-byte blocks: a 600-byte file goes as 235, 235 and 130 at offsets 0, 235 and 470.
            byte[] buff = new byte[235];
            int x = 0;
            while (x < (fileFk.Length))
            {
                int i = fileFk.Read(buff, 0, 235);
                // Each block gets up to three tries; if none gets a reply, the method returns
                // false without closing the file.
                for (int c = 3, j = 1; j <= c; j++)
                {
                    if (SetBlockFile(descr[0], x, buff, i) != null)
                    {
                        break;
                    }
                    if (j == c)
                    {
                        return false;
                    }
                }

                x += i;
            }

            // The file is closed and applied with ApplyFileConfig's default type 0 only after
            // every block is written; their replies are not checked.
            CloseFile(descr[0]);
            ApplyFileConfig();
            return true;
        }

        public override bool SetFileConfiguration(byte[] fileFk)
        {
            // Same upload as the FileStream overload, reading the byte array through a
            // MemoryStream.
            Stream fs = new MemoryStream(fileFk);

            byte[] descr = OpenFile(0, "/PRJ/project.bin");
           
            byte[] buff = new byte[235];
            int x = 0;
            while (x < (fileFk.Length))
            {
                int i = fs.Read(buff, 0, 235);
                for (int c = 3, j = 1; j <= c; j++)
                {
                    if (SetBlockFile(descr[0], x, buff, i) != null)
                    {
                        break;
                    }
                    if (j == c)
                    {
                        return false;
                    }
                }

                x += i;
            }

            CloseFile(descr[0]);
            ApplyFileConfig();
            return true;
        }


        /// <summary>
        /// Установка указаннных уставок прибора и возврат признака ошибки
        /// </summary>
        /// <param name="numPrj">Набор уставок</param>
        /// <returns>true - Ок, false - ошибка</returns>
        public override byte[] ApplyFileConfig(byte typeApply = 0)
        {
            // Sends typeApply as a single byte to the apply-project subfunction; returns the raw
            // reply, or null.
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_APPLY_PROJECT;
            byte[] data = new byte[1];
            data[0] = typeApply;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);
        }
        #endregion

        #region Журналы
        public override JournalListInformation GetJournal(ushort typeJounal)
        {
            // No request is made: typeJounal is ignored and a new, empty Event journal is
            // returned.
            return new JournalListInformation(JournalListInformation.TypeJournal.Event);
        }

        public override JournalListInformation GetJournalAppend(ref JournalListInformation journalList)
        {
            // Тип журнала
            JournalListInformation dres = journalList;
            int journalType = (int)dres.JournalType;

            //Последняя запись в журнале
            JournalInformation journalInformation = GetJournalInformation(1);
            // Journal information for type 1 gives the device's total record count; no reply gives
            // null.
            if (journalInformation == null)
                return null;
            //Получаем количество, которые осталось дополнить
            UInt32 countOfRecordToReadRemaining = journalInformation.RecordCount - (UInt32)dres.JournalList.Count();
            //Номер записи
            UInt32 NumRecord = (UInt32)dres.JournalList.Count();
            // Циклическое чтение журнала, пока не прочитаны все записи
            try
            {
                // Starts at the number of records already held and asks for all the remaining
                // ones; after each reply the remaining count drops by the records added. The loop
                // also ends when AddData reports an error, an index below the start, or nothing
                // added. Example: 100 records on the device and 40 held, a reply adding 25 leaves
                // 35 and moves NumRecord from 40 to 64.
                while (countOfRecordToReadRemaining > 0)
                {
                    byte[] JournalData = GetRecordsJournalSignalization((int)NumRecord, (int)countOfRecordToReadRemaining);
                    if (JournalData == null || JournalData.Length == 0)
                        return null;
                    //Добавим и определим количество добавленных записей
                    dres.AddData(JournalData, 0);

                    if (dres.newRecondCont > countOfRecordToReadRemaining)
                        countOfRecordToReadRemaining = 0;
                    else
                        countOfRecordToReadRemaining -= dres.newRecondCont;


                    if (dres.isNewRecondError)
                        countOfRecordToReadRemaining = 0;

                    if (dres.newRecondIdStackIndex < NumRecord)
                        countOfRecordToReadRemaining = 0;

                    if (dres.newRecondContAdd == 0)
                        countOfRecordToReadRemaining = 0;

                    // NumRecord moves by newRecondCont - 1, or by 1 when one record or none came
                    // back.
                    NumRecord = NumRecord + ((dres.newRecondCont > 1) ? (dres.newRecondCont - 1) : 1);
                }
            }
            catch (Exception)
            {
            }

            // Any exception while reading ends the loop, and the journal comes back with the
            // records added so far.
            return dres;
        } 
        public override byte[] GetRecordsJournalSignalization(int NumRecord, int countRecord)
        {
            // The request is 9 bytes: log type 1, a 4-byte start record and a 4-byte count. The
            // first 8 bytes of the reply are dropped and the rest returned; a reply under 5 bytes
            // gives null.
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_FULL_LOG_RECORDS;

            byte[] data = new byte[9];
            int shiftData = 0;
            data[shiftData] = 0x01;
            shiftData += 1;

            byte[] dataNum = Convert.GetByte(NumRecord);
            Buffer.BlockCopy(dataNum, 0, data, shiftData, dataNum.Length);
            shiftData += 4;

            byte[] dataNumRecord = Convert.GetByte(countRecord);
            Buffer.BlockCopy(dataNumRecord, 0, data, shiftData, dataNumRecord.Length);
            shiftData += 4;

            byte[] buff = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);

            if (buff == null || buff.Length < 5)
                return null;

            byte[] dres = new byte[buff.Length - 8];
            Buffer.BlockCopy(buff, 8, dres, 0, dres.Length);
            return dres;
        }

        public override byte[] GetRecordsJournalAnalogMeas(int NumRecord, int countRecord)
        {
            // Same request and reply handling with log type 6.
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_FULL_LOG_RECORDS;

            byte[] data = new byte[9];
            int shiftData = 0;
            data[shiftData] = 0x06;
            shiftData += 1;

            byte[] dataNum = Convert.GetByte(NumRecord);
            Buffer.BlockCopy(dataNum, 0, data, shiftData, dataNum.Length);
            shiftData += 4;

            byte[] dataNumRecord = Convert.GetByte(countRecord);
            Buffer.BlockCopy(dataNumRecord, 0, data, shiftData, dataNumRecord.Length);
            shiftData += 4;

            byte[] buff = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);

            if (buff == null || buff.Length < 5)
                return null;

            byte[] dres = new byte[buff.Length - 8];
            Buffer.BlockCopy(buff, 8, dres, 0, dres.Length);
            return dres;
        }

        public override byte[] GetRecordsJournalSystem(int NumRecord, int countRecord)
        {
            // Same request and reply handling with log type 2.
            ushort addrDevice = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_FULL_LOG_RECORDS;

            byte[] data = new byte[9];
            int shiftData = 0;
            data[shiftData] = 0x02;
            shiftData += 1;

            byte[] dataNum = Convert.GetByte(NumRecord);
            Buffer.BlockCopy(dataNum, 0, data, shiftData, dataNum.Length);
            shiftData += 4;

            byte[] dataNumRecord = Convert.GetByte(countRecord);
            Buffer.BlockCopy(dataNumRecord, 0, data, shiftData, dataNumRecord.Length);
            shiftData += 4;

            byte[] buff = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);

            if (buff == null || buff.Length < 5)
                return null;

            byte[] dres = new byte[buff.Length - 8];
            Buffer.BlockCopy(buff, 8, dres, 0, dres.Length);
            return dres;
        }

        public override JournalInformation GetJournalInformation(byte typeJournal)
        {
            // Function 65 subfunction 0x0017 with the journal type byte; JournalInformation parses
            // the reply from byte 0.
            ushort addrDevice = 0x0017;

            byte[] data = new byte[1];
            data[0] = typeJournal;

            byte[] dres = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, addrDevice, data.Length, data, 500, 2);

            if (dres == null) return null;

            return new JournalInformation(dres, 0);
        }
        #endregion Журналы
        /// <summary>
        /// Количество новых сообщений
        /// </summary>
        /// <returns></returns>
        public override UInt16 GetCountActualEventsJSignalization()
        {
            UInt16 count = 0;
            // Returns the second byte of register 0x0119; no reply gives 0, the same as no new
            // events.
            UInt16 Addr = 0x0119;
            int lenBuff = 1;
            byte[] dres = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, Addr, lenBuff, null, 500, 2);
            if (dres == null)
                return 0;

            return dres[1];
        }

        /// <summary>
        /// Глобальный метод получения данных устройства
        /// </summary>
        /// <returns></returns>
        public override DevData GetDeviceData()
        {
            // 64 registers from ADDR_ID_DEVICE with a wait of 1000, parsed together with the
            // transport's port settings and Modbus address.
            byte[] buffer = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)ADDR_ID_DEVICE, 64, null, 1000, 2);

            return GetDeviceDataFromBuff(buffer, modbusTransport.SerialPortActive, modbusTransport.AddrMb);
        }
        public override DevData GetDeviceDataFromBuff(byte[] buff, ITransport transport, uint addrMb)
        {
            RepeyDevData res = null;
            // Needs a transport and a reply of at least 40 bytes, otherwise null. Port name, baud
            // rate, parity and stop bits are copied only for a serial transport, and the serial
            // number is the dword at byte 56.
            if (buff != null && transport != null && buff.Length >= 40)
            {
                res = new RepeyDevData();
                res.Id = this.IdDevice;
                res.Name = this.NAME_DEVICE;
                res.AddrMb = addrMb;

                if (transport.Type == TransportType.Serial)
                {
                    res.PortName = (transport as SerialTransport).serialPort.PortName;
                    res.Baudrate = (transport as SerialTransport).serialPort.BaudRate;
                    res.Parity = (int)(transport as SerialTransport).serialPort.Parity;
                    res.StopBit = (int)(transport as SerialTransport).serialPort.StopBits;
                }
                res.SerialNum = Convert.GetDWord(buff, 56);
            }

            return res;
        }

        public override bool ViravnPuskAlgoritm()
        {
            ushort[] data = new ushort[1];
            data[0] = 0x2200;

            // Writes 0x2200 to command register 1; true means a reply came back.
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, data.Length, data, 500, 2) != null;
        }

    }
}
