/*
 * Translates the base class's device operations into Modbus requests on the inherited
 * modbusTransport, then decodes the raw reply bytes into integers, floats, bit flags, dates,
 * strings and record objects. Most methods read or write holding registers at fixed addresses.
 * File, oscillogram, firmware and port-setting operations go through user function 65 instead,
 * with a subfunction code in the address field. The nested Ust class keeps a static table from
 * setting id to register, which single-setting reads and writes consult; its ordered id lists let
 * GetSettings, SetSettings and the fast readers walk the setting blocks in rising address order,
 * filling or reading a 147-slot array indexed by setting id. A missing reply comes back as null,
 * 0, false, an empty string or a default DateTime depending on the method, and the bulk setting
 * readers and writers stop at the first missing reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IrisTransport;
using Microsoft.Win32.SafeHandles;
using Modbus.ModbusClient.MemoryMapDevice;
using Modbus.Utility;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice
{
    /// <summary>
    /// Описывает структуру памяти устройства
    /// </summary>
    public class MMIris : MMBaseDevice
    {
        #region Const
        /// <summary>
        /// Base register of the per-channel ADC data blocks. GetAdcChanelData and
        /// GetAdcChanelNumGarmonic add numAos × LengthOneData to it, so channel 2 starts at 0x1100
        /// + 0xC0 = 0x11C0.
        /// </summary>
        private const int StartAddrAosData = 0x1100;
        /// <summary>
        /// Register stride between channel data blocks, and also the number of registers
        /// GetAdcChanelData requests. GetMaximetrs reads this many registers too: 0x60 = 96
        /// registers = 192 bytes = twelve 16-byte maximeter records.
        /// </summary>
        private const int LengthOneData = 0x60;
        /// <summary>
        /// Base register of the per-channel settings blocks used by the coefficient getters and
        /// setters and by GetAdcChanelSetting; channel 1 starts at 0x14E0 + 0x100 = 0x15E0.
        /// </summary>
        private const int StartAddrAosSettings = 0x14e0;
        /// <summary>
        /// Register stride between channel settings blocks. GetAdcChanelSetting reads a quarter of
        /// it twice, and checkIsFirmware uses the same value, 0x100, as a register address.
        /// </summary>
        private const int LengthOneSetting = 0x100;
        #endregion


        #region Базовые параметры
        /// <summary>
        /// Every instance returns the one shared Ust object, and its lookups go to a static array,
        /// so register addresses do not depend on which MMIris object asks.
        /// </summary>
        public override IUst IvaUst
        {
            get { return Ust.Instance; }
        }

        /// <summary>Название устройства</summary>
        public override string NAME_DEVICE
        {
            get { return "Ирис"; }
        }

        /// <summary>Кол-во светодиодов</summary>
        public override int COUNT_BLINKERS
        {
            // SetSostBlinkers(int) sets one bit per blinker for this many blinkers, bits 0 to 6 of
            // register 0x120.
            get { return 7; }
        }

        /// <summary>Кол-во аналоговых входов</summary>
        public override int COUNT_ADC
        {
            // GetAOSAdc(), GetAdcChanelsData and GetAdcChanelsSettings loop over this many
            // channels, making one or two requests per channel.
            get { return 6; }
        }

        /// <summary>Кол-во аналоговых выходов</summary>
        public override int COUNT_AOS
        {
            get { return 12; }
        }

        /// <summary>кол-во дискретных входов</summary>
        public override int COUNT_DI
        {
            get { return 1; }
        }

        /// <summary>кол-во дискретных выходов</summary>
        public override int COUNT_DO
        {
            get { return 1; }
        }

        /// <summary>кол-во бинарных выходов</summary>
        public override int COUNT_BOS
        {
            // GetBOS covers these 11 bits with ceil(11 / 16) = 1 register, taking bits 0–7 from
            // its first byte and bits 8–10 from its second.
            get { return 11; }
        }

        /// <summary>кол-во индикаторов на корпусе</summary>
        public override int COUNT_DIODS
        {
            get { return 6; }
        }

        /// <summary>
        /// GetBIS covers these 24 bits with ceil(24 / 16) = 2 registers read from 0x137.
        /// </summary>
        public override int COUNT_BIS
        {
            get { return 24; }
        }

        /// <summary>Количество сигналов самодиагностики</summary>
        public override int COUNT_SIGN_DIAG
        {
            // GetSignalssSelfDiagnostic keeps walking device bits, skipping five fixed positions,
            // until it has collected this many signals.
            get { return 17; }
        }

        #endregion

        /// <summary>
        /// Устанавливает MemoryMap с id = 26
        /// </summary>
        public MMIris()
        {
            idDevice_ = 0x1A;
        }

        #region Serial number

        /// <summary>
        /// Чтение серийного номера
        /// </summary>
        /// <returns></returns>
        public override int GetSerialNum()
        {
            // Reads the two registers right after ADDR_ID_DEVICE and combines their four bytes
            // into one 32-bit number. GetDeviceDataFromBuff takes the serial number from byte
            // offset 2 of a read that starts at ADDR_ID_DEVICE, which is the same register.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)(ADDR_ID_DEVICE + 1), 2, null);
            // A missing reply gives 0, so a serial number of 0 cannot be told apart from a failed
            // read.
            if (buff == null)
                return 0;
            return Convert.GetDWord(buff, 0);
        }

        /// <summary>
        /// Установка серийного номера
        /// </summary>
        /// <param name="SerialNum"></param>
        public override void SetSerialNum(uint SerialNum)
        {
            // The 32-bit value is split into two register words and written to the same two
            // registers GetSerialNum reads; the reply is not checked.
            var buff = Convert.GetWords(SerialNum);
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)(ADDR_ID_DEVICE+1), buff.Length, buff);
        }
        public override void SetSerialNum(String SerialNum)
        {
            uint val;
            // Text that is not a valid unsigned 32-bit decimal (empty, negative, or larger than
            // uint allows) is dropped silently and nothing is sent.
            if (uint.TryParse(SerialNum,out val))
            {
                SetSerialNum(val);
            }
        }
        #endregion

        #region Версия ПО

        public override string GetVersionPO()
        {
            var res = "";
            var i = 0;
            // Reads three registers (six bytes) from 0x105. Bytes 0–1 hold three packed version
            // fields, bytes 2–3 a 16-bit build number, and bytes 4–5 are not used.
            byte[] arData = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x105, 3, null);
            if (arData != null)
            {
                // A reply shorter than six bytes leaves the result as the empty string, the same
                // as no reply at all.
                if (arData.Length >= 6)
                {
                    // y is the top five bits of byte 0, d takes byte 0's low three bits plus byte
                    // 1's top bit, and t is byte 1's low six bits. For bytes 0x0A, 0x05: y = 1, d
                    // = (0x14 | 0) & 0xF = 4, t = 5, so the string starts "1.4.5.".
                    int y = (arData[i] >> 3);
                    // Bit 6 of byte 1 belongs to neither d nor the 6-bit field t.
                    int d = ((arData[i] << 1 | arData[i + 1] >> 7) & 0xf);
                    int t = arData[i + 1] & 0x3f;
                    int r = Convert.GetWord(arData[2], arData[3]);
                    res = y + "." + d + "." + t + "." + r;
                }
            }
            return res;
        }

        #endregion

        #region Datetime

        /// <summary>
        /// Получение даты производства МВА
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDateTimeProductionDevice()
        {
            // Register 259 is 0x103. The first register packs the date: day in the top five bits
            // of byte 0, month across bytes 0–1, and the year offset from 2000 in byte 1's low
            // seven bits. The second register holds minute and hour bytes.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 259, 2, null);
            if (buff == null)
            {
                // No reply gives the default DateTime (1 January of year 1) rather than null, so
                // callers must compare against that value.
                return new DateTime();
            }

            var i = 0;
            // Reverses SetDateTimeProductionDevice. For bytes 0x79, 0x95 the day is 0x79 >> 3 =
            // 15, the month is (0xF2 | 1) & 0xF = 3, and the year is 2000 + 0x15 = 2021.
            var day = buff[i] >> 3;
            var month = ((buff[i] << 1 | buff[i + 1] >> 7) & 0xf);
            var year = 2000 + (buff[i + 1] & 0x7f);

            i += 2;
            // Bytes 2 and 3 are taken as minute and hour; the seconds of the result are always
            // zero.
            var minute = buff[i];
            i++;
            var hour = buff[i];

            // Fields out of range, such as day 0 or hour 24, make the DateTime constructor throw
            // ArgumentOutOfRangeException.
            return new DateTime(year, month, day, hour, minute, 0);
        }

        /// <summary>
        /// Установка даты производства МВА
        /// </summary>
        /// <param name="dateTime"></param>
        public override void SetDateTimeProductionDevice(DateTime dateTime)
        {
            byte[] buff = new byte[4];
            var i = 0;
            // The day goes into the top five bits of byte 0 and the month's upper three bits into
            // its low three; the month's lowest bit goes into bit 7 of byte 1 further down. For 15
            // March: 15 << 3 = 0x78 and 3 >> 1 = 1, so byte 0 = 0x79.
            buff[i] = (byte) (dateTime.Day << 3);
            buff[i] = (byte) ((buff[i] & 0xF8) | (dateTime.Month >> 1));

            i++;
            // The byte cast keeps only bit 7 of Month << 7 (3 << 7 = 0x180 becomes 0x80). The year
            // offset fills bits 0–6, so 2021 gives 0x80 | 21 = 0x95; only years 2000–2127 fit in
            // those seven bits.
            buff[i] = (byte) (dateTime.Month << 7);
            buff[i] = (byte) ((buff[i] & 0x80) | (dateTime.Year - 2000));
            i++;
            // Minute and hour go into bytes 2 and 3; seconds and smaller parts of dateTime are not
            // stored.
            buff[i] = (byte) dateTime.Minute;
            i++;
            buff[i] = (byte) dateTime.Hour;

            // Convert.GetWord turns the four bytes into two register words, and
            // GetDateTimeProductionDevice decodes the same registers byte by byte.
            var buffInit = new ushort[2]
            {
                Convert.GetWord(buff, 0),
                Convert.GetWord(buff, 2)
            };

            // Register 259 (0x103) again. The reply is ignored, so the caller learns nothing about
            // a failed write.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 259, 2, buffInit);
        }

        /// <summary>
        /// Получение даты производства ПО
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDateTimeProductionPO()
        {
            // Register 263 is 0x107. Its single register holds a date packed like the production
            // date, with no time of day.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 263, 1, null);
            if (buff == null)
            {
                return new DateTime();
            }
            var i = 0;
            var day = buff[i] >> 3;
            var month = (((buff[i] << 1 | buff[i + 1] >> 7) & 0xf) + 1);
            var year = 2000 + (buff[i + 1] & 0x7f);

            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Получение даты устройства
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDateTime()
        {
            // Reads eight registers from 0x108, the block SynchTime writes. Word 0 holds
            // milliseconds and word 7 the year, in the same order SynchTime fills them.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x108, 8, null);
            if (buff == null)
            {
                return new DateTime();
            }
            // Walks backwards from the last byte. Each field is one big-endian word, with the high
            // byte at i − 1 and the low byte at i; for bytes 14–15 = 0x07, 0xE5 the year is 0x07E5
            // = 2021.
            var i = 15;

            var year = (buff[i - 1] << 8) + buff[i];
            i -= 2;
            var month = (buff[i - 1] << 8) + buff[i];
            i -= 2;
            var day = (buff[i - 1] << 8) + buff[i];
            i -= 2;
            // This word carries two separate bytes. The high byte (here named dw) is not used;
            // only the low byte is taken as the weekday.
            var dw = buff[i - 1];
            var weekday = buff[i];
            i -= 2;
            var hour = (buff[i - 1] << 8) + buff[i];
            i -= 2;
            var min = (buff[i - 1] << 8) + buff[i];
            i -= 2;
            var sec = (buff[i - 1] << 8) + buff[i];
            i -= 2;
            var mls = (buff[i - 1] << 8) + buff[i];

            // Neither the weekday nor the ninth register (the time zone) goes into the result. An
            // invalid field from the device makes the constructor throw.
            return new DateTime(year, month, day, hour, min, sec, mls);
        }

        #endregion

        #region Тестирование

        /// <summary>
        /// Задание циклических тестов на светодиоды <see cref="SetTestDiods(Int32)"/>
        /// </summary>
        /// <param name="numBit"></param>
        /// <returns></returns>
        public bool SetTestDiods(int numBit)
        {
            // Register 0x11F receives a one-hot mask, so numBit 3 writes 0x0008. Only numBit 0–15
            // fits in the 16-bit register.
            var addr = 0x11F;
            var dataTest = new ushort[1] { (ushort)(1 << numBit) };
            // True means only that some reply arrived; its contents are not inspected.
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, dataTest.Length, dataTest) != null;
        }

        #endregion

        #region Настройки

        public override uint GetUst(IvaIdUst idUst)
        {
            uint val = 0;
            // An id with no entry in the Ust table gives address 0, so the read then targets
            // register 0.
            var addr = IvaUst.GetAddrSetting(idUst);
            // Exactly one register, two bytes, is requested whatever the setting's size.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1, null);
            if (buff == null)
            {
                // A failed read and a stored zero both give 0; GetIsUst returns null on failure so
                // the two can be told apart.
                return 0;
            }

            if (buff.Length == 2)
            {
                // A two-byte reply becomes the register's 16-bit value.
                val = Convert.GetWord(buff[0], buff[1]);
            }
            else if (buff.Length == 2)
            {
                val = (uint)Convert.GetDWord(buff, 0);
            }

            return val;
        }


        public uint? GetIsUst(IvaIdUst idUst)
        {
            uint val = 0;
            var addr = IvaUst.GetAddrSetting(idUst);
            // Same read as GetUst, but it passes 150 where checkIsFirmwareForTest passes its
            // response wait in milliseconds, plus a further argument of 5.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1, null, 150, 5);
            if (buff == null)
            {
                // Null, unlike GetUst's 0, marks that no reply came back.
                return null;
            }

            if (buff.Length == 2)
            {
                val = Convert.GetWord(buff[0], buff[1]);
            }
            else if (buff.Length == 2)
            {
                val = (uint)Convert.GetDWord(buff, 0);

            }

            return val;
        }

        #region Ust

        /// <summary>
        /// Setting-address table for this device: a static array indexed by setting id maps each id
        /// to a Settings record, whose AddrMb is the register. The static id lists name, for each
        /// contiguous register block, which id sits at each register: entry i belongs to the
        /// block's first register + i. GetSettings and SetSettings rely on that order, so editing a
        /// list changes which register each value travels to.
        /// </summary>
        public class Ust : IUst
        {
            /// <summary>
            /// Built by the field initializer the first time Ust is used; Instance hands out this
            /// object.
            /// </summary>
            protected static Ust _model = new Ust();

            /// <summary>
            /// 0x0300 - 0x030E
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0300_0x030E =
            {
                IvaIdUst.IVA_ID_SET_SYS_RS485,
                IvaIdUst.IVA_ID_SET_SYS_COLOR,
                IvaIdUst.IVA_ID_SET_SYS_OSC,
                IvaIdUst.IVA_ID_SET_SYS_time_bt,
                IvaIdUst.IVA_ID_SET_SYS_time_2,
                IvaIdUst.IVA_ID_SET_SYS_time_lpress,
                IvaIdUst.IVA_ID_SET_SYS_time_dbl,
                IvaIdUst.IVA_ID_SET_SYS_time_dbl2,
                IvaIdUst.IVA_ID_SET_SYS_time_dvr,
                IvaIdUst.IVA_ID_SET_SYS_time_r1,
                IvaIdUst.IVA_ID_SET_SYS_time_r2,
                IvaIdUst.IVA_ID_SET_SYS_DGs,
                IvaIdUst.IVA_ID_SET_SYS_DGt,
                IvaIdUst.IVA_ID_SET_tn,
                IvaIdUst.IVA_ID_SET_tt
            };
            /// <summary>
            ///  0x0311 - 0x0328
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0311_0x0328 =
            {
                IvaIdUst.IVA_ID_SET_U2n,
                IvaIdUst.IVA_ID_SET_U2nd,
                IvaIdUst.IVA_ID_SET_I1n,
                IvaIdUst.IVA_ID_SET_I2n,
                IvaIdUst.IVA_ID_SET_pwd,
                IvaIdUst.IVA_ID_SET_md,
                IvaIdUst.IVA_ID_SET_dP,
                IvaIdUst.IVA_ID_SET_f,
                IvaIdUst.IVA_ID_SET_m,
                IvaIdUst.IVA_ID_SET_k,
                IvaIdUst.IVA_ID_SET_auto,
                IvaIdUst.IVA_ID_SET_dummy,
                IvaIdUst.IVA_ID_SET_OSCt_a,
                IvaIdUst.IVA_ID_SET_OSCt,
                IvaIdUst.IVA_ID_SET_DSP,
                IvaIdUst.IVA_ID_SET_zero,
                IvaIdUst.IVA_ID_SET_update,
                IvaIdUst.IVA_ID_SET_hyst,
                IvaIdUst.IVA_ID_SET_bright,
                IvaIdUst.IVA_ID_SET_tau,
                IvaIdUst.IVA_ID_SET_OSCd,
                IvaIdUst.IVA_ID_SET_OSCch,
                IvaIdUst.IVA_ID_SET_Iinv,
                IvaIdUst.IVA_ID_SET_tn_type
            };

            /// <summary>
            /// 0x0330 - 0x0338
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0330_0x0338 =
            {
                IvaIdUst.IVA_ID_SET_d_m,
                IvaIdUst.IVA_ID_SET_d_c,
                IvaIdUst.IVA_ID_SET_d_ic1,
                IvaIdUst.IVA_ID_SET_d_ic2,
                IvaIdUst.IVA_ID_SET_d_ic3,
                IvaIdUst.IVA_ID_SET_dummy,
                IvaIdUst.IVA_ID_SET_dummy,
                IvaIdUst.IVA_ID_SET_i_stp1,
                IvaIdUst.IVA_ID_SET_i_stp2,
            };

            /// <summary>
            /// 0x033C - 0x0344
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x033C_0x0344 =
            {
                IvaIdUst.IVA_ID_SET_u_stp1,
                IvaIdUst.IVA_ID_SET_u_stp2,
                IvaIdUst.IVA_ID_SET_u_stp3,
                IvaIdUst.IVA_ID_SET_u_stp4,
                IvaIdUst.IVA_ID_SET_d_uc1,
                IvaIdUst.IVA_ID_SET_d_uc2,
                IvaIdUst.IVA_ID_SET_d_uc3,
                IvaIdUst.IVA_ID_SET_d_uc4,
                IvaIdUst.IVA_ID_SET_d_uc5
            };

            /// <summary>
            /// 0x0345 - 0x034D
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0345_0x034D =
            {
                IvaIdUst.IVA_ID_SET_prot_60870_5_101,
                IvaIdUst.IVA_ID_SET_chAd,
                IvaIdUst.IVA_ID_SET_asduAd,
                IvaIdUst.IVA_ID_SET_chL,
                IvaIdUst.IVA_ID_SET_asduL,
                IvaIdUst.IVA_ID_SET_cotL,
                IvaIdUst.IVA_ID_SET_ioaL,
                IvaIdUst.IVA_ID_SET_acceptTimeout,
                IvaIdUst.IVA_ID_SET_repeatTimeout
            };

            /// <summary>
            /// 0x0360 - 0x0366
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0360_0x0366 =
            {
                IvaIdUst.IVA_ID_SET_DOlogic,
                IvaIdUst.IVA_ID_SET_DOttype,
                IvaIdUst.IVA_ID_SET_DOrtype,
                IvaIdUst.IVA_ID_SET_DOinv,
                IvaIdUst.IVA_ID_SET_DOttime,
                IvaIdUst.IVA_ID_SET_DOrtime,
                IvaIdUst.IVA_ID_SET_DIl
            };

            /// <summary>
            /// 0x0370 - 0x037F
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0370_0x037F =
            {
                IvaIdUst.IVA_ID_SET_Imax,
                IvaIdUst.IVA_ID_SET_3I0max,
                IvaIdUst.IVA_ID_SET_Imin,
                IvaIdUst.IVA_ID_SET_Iu,
                IvaIdUst.IVA_ID_SET_Iuh,
                IvaIdUst.IVA_ID_SET_Umax,
                IvaIdUst.IVA_ID_SET_Umin,
                IvaIdUst.IVA_ID_SET_Uu,
                IvaIdUst.IVA_ID_SET_Uuh,
                IvaIdUst.IVA_ID_SET_Ulmax,
                IvaIdUst.IVA_ID_SET_3U0max,
                IvaIdUst.IVA_ID_SET_Ulmin,
                IvaIdUst.IVA_ID_SET_Ulu,
                IvaIdUst.IVA_ID_SET_Uluh,
                IvaIdUst.IVA_ID_SET_SYS_Iconstmax,
                IvaIdUst.IVA_ID_SET_SYS_Uconstmax
            };

            /// <summary>
            /// 0x0390 - 0x039D
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x0390_0x039D =
            {
                IvaIdUst.IVA_ID_SET_osc_Imax,
                IvaIdUst.IVA_ID_SET_osc_3I0max,
                IvaIdUst.IVA_ID_SET_osc_Imin,
                IvaIdUst.IVA_ID_SET_osc_Iu,
                IvaIdUst.IVA_ID_SET_osc_Iuh,
                IvaIdUst.IVA_ID_SET_osc_Umax,
                IvaIdUst.IVA_ID_SET_osc_Umin,
                IvaIdUst.IVA_ID_SET_osc_Uu,
                IvaIdUst.IVA_ID_SET_osc_Uuh,
                IvaIdUst.IVA_ID_SET_osc_Ulmax,
                IvaIdUst.IVA_ID_SET_osc_3U0max,
                IvaIdUst.IVA_ID_SET_osc_Ulmin,
                IvaIdUst.IVA_ID_SET_osc_Ulu,
                IvaIdUst.IVA_ID_SET_osc_Uluh
            };

            /// <summary>
            /// 0x03A0 - 0x03A3
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x03A0_0x03A3 =
            {
                IvaIdUst.IVA_ID_SET_address,
                IvaIdUst.IVA_ID_SET_speed,
                IvaIdUst.IVA_ID_SET_parity,
                IvaIdUst.IVA_ID_SET_stopbits
            };

            /// <summary>
            /// 0x03B0 - 0x03BA
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x03B0_0x03BA =
            {
                IvaIdUst.IVA_ID_SET_SYS_size,
                IvaIdUst.IVA_ID_SET_SYS_power,
                IvaIdUst.IVA_ID_SET_SYS_dinCount,
                IvaIdUst.IVA_ID_SET_SYS_doutCount,
                IvaIdUst.IVA_ID_SET_SYS_analogCount,
                IvaIdUst.IVA_ID_SET_SYS_special,
                IvaIdUst.IVA_ID_SET_SYS_Tcomp,
                IvaIdUst.IVA_ID_SET_SYS_sec_sign,
                IvaIdUst.IVA_ID_SET_SYS_ADCcomp,
                IvaIdUst.IVA_ID_SET_SYS_Icount,
                IvaIdUst.IVA_ID_SET_SYS_Ucount
            };

            /// <summary>
            /// 0x03D0 - 0x03D4
            /// </summary>
            public static IvaIdUst[] s_pSETTINGS_0x03D0_0x03D4 =
            {
                IvaIdUst.IVA_ID_SET_btname0,
                IvaIdUst.IVA_ID_SET_btname1,
                IvaIdUst.IVA_ID_SET_btname2
            };

            /// <summary>
            /// 147 slots, one per setting id; ids the static constructor does not assign stay null.
            /// GetSettings, GetFastSettings and GetSettingsForService size their result arrays to
            /// the same 147.
            /// </summary>
            private static Settings[] AddrToUst = new Settings[147];

            public static Ust Instance
            {
                get
                {
                    if (_model == null && _model== null)
                    {
                        _model = new Ust();
                    }

                    return _model;
                }
            }

            /// <summary>
            /// The id, cast to int, indexes the array directly. An id of 147 or more throws
            /// IndexOutOfRangeException, and an unmapped id returns null.
            /// </summary>
            public Settings GetSetting(IvaIdUst ivaId)
            {
                return AddrToUst[(int)ivaId];
            }

            public Settings GetSetting(int ivaId)
            {
                return AddrToUst[ivaId];
            }

            /// <summary>
            /// Forwards to the IvaIdUst overload so both forms share its null handling.
            /// </summary>
            public ushort GetAddrSetting(int ivaId)
            {
                return GetAddrSetting((IvaIdUst)ivaId);
            }

            /// <summary>
            /// Returns the live static array itself, so any change a caller makes to it affects
            /// every later lookup.
            /// </summary>
            public Settings[] GetSettings()
            {
                return AddrToUst;
            }

            public ushort GetAddrSetting(IvaIdUst ivaId)
            {
                // Unmapped ids yield 0 instead of throwing, and callers such as GetUst and SetUst
                // then address register 0.
                if (AddrToUst[(int)ivaId] != null)
                {
                    return AddrToUst[(int)ivaId].AddrMb;
                }
                return 0;
            }

            /// <summary>
            /// Runs once, before the first use of Ust. The first argument of each Settings is the
            /// register that GetAddrSetting returns. In the first block, index 0x00–0x0D maps to
            /// 0x300 + index; later entries follow the device's own order rather than the index.
            /// </summary>
            static Ust()
            {
                #region 0x0300 - 0x030E

                AddrToUst[0x00] = new Settings(0x300, 0, 1, 1, 1);
                AddrToUst[0x01] = new Settings(0x301, 0, 1, 1, 1);
                AddrToUst[0x02] = new Settings(0x302, 0, 1, 1, 1);
                AddrToUst[0x03] = new Settings(0x303, 1, 3600, 1, 1);
                AddrToUst[0x04] = new Settings(0x304, 1, 180, 1, 1);
                AddrToUst[0x05] = new Settings(0x305, 1, 180, 1, 1);
                AddrToUst[0x06] = new Settings(0x306, 1, 180, 1, 1);
                AddrToUst[0x07] = new Settings(0x307, 1, 180, 1, 1);
                AddrToUst[0x08] = new Settings(0x308, 1, 180, 1, 1);
                AddrToUst[0x09] = new Settings(0x309, 60, 200, 1, 1);
                AddrToUst[0x0A] = new Settings(0x30A, 60, 1200, 1, 1);
                AddrToUst[0x15] = new Settings(0x315, 0, 9999, 1, 1);
                AddrToUst[0x0B] = new Settings(0x30B, 50, 50, 1, 1);
                AddrToUst[0x0C] = new Settings(0x30C, 10, 10, 1, 1);
                AddrToUst[0x0D] = new Settings(0x30D, 0, 1, 1, 1);
                AddrToUst[0x0E] = new Settings(0x328, 0, 1, 1, 1);
                AddrToUst[0x0E] = new Settings(0x30E, 0, 1, 1, 1);

                #endregion

                #region 0x030F - 0x03BA
                // Register 0x30F is read and written as two registers (0x30F–0x310) by
                // GetSettings, SetSettings and both GetFastSettings overloads, which is why the
                // next block starts at 0x311.
                AddrToUst[0x10] = new Settings(0x30F, 100, 750000, 1, 1);
                AddrToUst[0x11] = new Settings(0x311, 0, 2, 1, 1);
                AddrToUst[0x12] = new Settings(0x312, 0, 2, 1, 1);
                AddrToUst[0x13] = new Settings(0x313, 1, 40000, 1, 1);
                AddrToUst[0x14] = new Settings(0x314, 0, 1, 1, 1);
                AddrToUst[0x15] = new Settings(0x315, 0, 9999, 1, 1);
                AddrToUst[0x16] = new Settings(0x316, 0, 5, 1, 1);
                AddrToUst[0x17] = new Settings(0x317, 0, 3, 1, 1);
                AddrToUst[0x18] = new Settings(0x318, 0, 1, 1, 1);
                AddrToUst[0x19] = new Settings(0x319, 0, 1, 1, 1);
                AddrToUst[0x1A] = new Settings(0x31A, 0, 1, 1, 1);
                AddrToUst[0x1B] = new Settings(0x31B, 0, 1, 1, 1);
                AddrToUst[0x22] = new Settings(0x31D, 1, 5, 1, 10);
                AddrToUst[0x23] = new Settings(0x31E, 5, 20, 1, 10);
                AddrToUst[0x25] = new Settings(0x31F, 0, 1, 1, 1);
                AddrToUst[0x26] = new Settings(0x320, 0, 20, 1, 10);
                AddrToUst[0x27] = new Settings(0x321, 1, 300, 1, 10);
                AddrToUst[0x28] = new Settings(0x322, 0, 50, 1, 10);
                AddrToUst[0x29] = new Settings(0x323, 25, 100, 25, 1);
                AddrToUst[0x2A] = new Settings(0x324, 0, 300, 1, 10);
                AddrToUst[0x21] = new Settings(0x325, 0, 1, 1, 1);
                AddrToUst[0x24] = new Settings(0x326, 0, 128, 1, 1);
                AddrToUst[0x72] = new Settings(0x327, 0, 65535, 1, 1);
                AddrToUst[0x0F] = new Settings(0x328, 0, 1, 1, 1);
                AddrToUst[0x2B] = new Settings(0x330, 0, 1, 1, 1);
                AddrToUst[0x2C] = new Settings(0x331, 0, 2, 1, 1);
                AddrToUst[0x2D] = new Settings(0x332, 0, 2, 1, 1);
                AddrToUst[0x2E] = new Settings(0x333, 0, 2, 1, 1);
                AddrToUst[0x2F] = new Settings(0x334, 0, 2, 1, 1);
                AddrToUst[0x35] = new Settings(0x337, 100, 5000, 1, 1000);
                AddrToUst[0x36] = new Settings(0x338, 1000, 10000, 1, 1000);
                AddrToUst[0x37] = new Settings(0x33C, 10, 4800, 1, 10);
                AddrToUst[0x38] = new Settings(0x33D, 10, 4800, 1, 10);
                AddrToUst[0x39] = new Settings(0x33E, 10, 4800, 1, 10);
                AddrToUst[0x3A] = new Settings(0x33F, 10, 4800, 1, 10);
                AddrToUst[0x30] = new Settings(0x340, 0, 2, 1, 1);
                AddrToUst[0x31] = new Settings(0x341, 0, 2, 1, 1);
                AddrToUst[0x32] = new Settings(0x342, 0, 2, 1, 1);
                AddrToUst[0x33] = new Settings(0x343, 0, 2, 1, 1);
                AddrToUst[0x34] = new Settings(0x344, 0, 2, 1, 1);
                AddrToUst[0x65] = new Settings(0x345, 0, 1, 1, 1);
                AddrToUst[0x6A] = new Settings(0x346, 1, 65534, 1, 1);
                AddrToUst[0x6B] = new Settings(0x347, 1, 65534, 1, 1);
                AddrToUst[0x6C] = new Settings(0x348, 1, 2, 1, 1);
                AddrToUst[0x6D] = new Settings(0x349, 1, 2, 1, 1);
                AddrToUst[0x6E] = new Settings(0x34A, 1, 2, 1, 1);
                AddrToUst[0x6F] = new Settings(0x34B, 2, 3, 1, 1);
                AddrToUst[0x70] = new Settings(0x34C, 50, 2000, 1, 1);
                AddrToUst[0x71] = new Settings(0x34D, 50, 2000, 1, 1);
                AddrToUst[0x3B] = new Settings(0x360, 0, 1, 1, 1);
                AddrToUst[0x3C] = new Settings(0x361, 0, 1, 1, 1);
                AddrToUst[0x3D] = new Settings(0x362, 0, 1, 1, 1);
                AddrToUst[0x3E] = new Settings(0x363, 0, 1, 1, 1);
                AddrToUst[0x3F] = new Settings(0x364, 0, 9999, 1, 100);
                AddrToUst[0x40] = new Settings(0x365, 0, 9999, 1, 100);
                AddrToUst[0x45] = new Settings(0x366, 0, 3, 1, 1);
                AddrToUst[0x46] = new Settings(0x370, 10, 9900, 1, 100);
                AddrToUst[0x47] = new Settings(0x371, 1, 9900, 1, 100);
                AddrToUst[0x48] = new Settings(0x372, 10, 9900, 1, 100);
                AddrToUst[0x49] = new Settings(0x373, 10, 9900, 1, 100);
                AddrToUst[0x4A] = new Settings(0x374, 0, 1000, 1, 10);
                AddrToUst[0x4B] = new Settings(0x375, 100, 999900, 1, 100);
                AddrToUst[0x4C] = new Settings(0x376, 100, 999900, 1, 100);
                AddrToUst[0x4D] = new Settings(0x377, 100, 999900, 1, 100);
                AddrToUst[0x4E] = new Settings(0x378, 0, 1000, 1, 10);
                AddrToUst[0x4F] = new Settings(0x379, 100, 999900, 1, 100);
                AddrToUst[0x50] = new Settings(0x37A, 100, 999900, 1, 100);
                AddrToUst[0x51] = new Settings(0x37B, 100, 999900, 1, 100);
                AddrToUst[0x52] = new Settings(0x37C, 100, 999900, 1, 100);
                AddrToUst[0x53] = new Settings(0x37D, 0, 1000, 1, 10);
                AddrToUst[0x62] = new Settings(0x37E, 10, 9900, 1, 100);
                AddrToUst[0x63] = new Settings(0x37F, 100, 999900, 1, 100);
                // These four entries sit two registers apart (0x380, 0x382, 0x384, 0x386), and
                // SetUst writes any address in 0x380–0x386 as two registers.
                AddrToUst[0x1F] = new Settings(0x380, 0, 100000, 1, 1);
                AddrToUst[0x20] = new Settings(0x382, 0, 100000, 1, 1);
                AddrToUst[0x41] = new Settings(0x384, 0, 100000, 1, 1);
                AddrToUst[0x42] = new Settings(0x386, 0, 100000, 1, 1);
                AddrToUst[0x54] = new Settings(0x390, 10, 9900, 1, 100);
                AddrToUst[0x55] = new Settings(0x391, 1, 9900, 1, 100);
                AddrToUst[0x56] = new Settings(0x392, 10, 9900, 1, 100);
                AddrToUst[0x57] = new Settings(0x393, 10, 9900, 1, 100);
                AddrToUst[0x58] = new Settings(0x394, 0, 1000, 1, 10);
                AddrToUst[0x59] = new Settings(0x395, 100, 999900, 1, 100);
                AddrToUst[0x5A] = new Settings(0x396, 100, 999900, 1, 100);
                AddrToUst[0x5B] = new Settings(0x397, 100, 999900, 1, 100);
                AddrToUst[0x5C] = new Settings(0x398, 0, 1000, 1, 10);
                AddrToUst[0x5D] = new Settings(0x399, 100, 999900, 1, 100);
                AddrToUst[0x5E] = new Settings(0x39A, 100, 999900, 1, 100);
                AddrToUst[0x5F] = new Settings(0x39B, 100, 999900, 1, 100);
                AddrToUst[0x60] = new Settings(0x39C, 100, 999900, 1, 100);
                AddrToUst[0x61] = new Settings(0x39D, 0, 1000, 1, 10);
                AddrToUst[0x66] = new Settings(0x3A0, 1, 246, 1, 1);
                AddrToUst[0x67] = new Settings(0x3A1, 0, 6, 1, 1);
                AddrToUst[0x68] = new Settings(0x3A2, 0, 2, 1, 1);
                AddrToUst[0x69] = new Settings(0x3A3, 0, 2, 1, 1);
                AddrToUst[0x73] = new Settings(0x3B0, 96, 120, 1, 1);
                AddrToUst[0x74] = new Settings(0x3B1, 24, 220, 1, 1);
                AddrToUst[0x75] = new Settings(0x3B2, 0, 1, 1, 1);
                AddrToUst[0x76] = new Settings(0x3B3, 0, 1, 1, 1);
                AddrToUst[0x77] = new Settings(0x3B4, 0, 0, 1, 1);
                AddrToUst[0x78] = new Settings(0x3B5, 0, 1, 1, 1);
                AddrToUst[0x1C] = new Settings(0x3B6, 0, 1, 1, 1);
                AddrToUst[0x1D] = new Settings(0x3B7, 0, 1, 1, 1);
                AddrToUst[0x1E] = new Settings(0x3B8, 0, 1, 1, 1);
                AddrToUst[0x79] = new Settings(0x3B9, 0, 3, 1, 1);
                AddrToUst[0x7A] = new Settings(0x3BA, 0, 3, 1, 1);
                #endregion

                // Three entries two registers apart, at 0x3D0, 0x3D2 and 0x3D4. SetUst writes them
                // as two registers and GetSettings reads them as 32-bit values. Together they span
                // the same twelve bytes that SetBluetothName and GetBluetothName transfer.
                AddrToUst[0x7B] = new Settings(0x3D0, 0, 268435455, 1, 1);
                AddrToUst[0x7C] = new Settings(0x3D2, 0, 268435455, 1, 1);
                AddrToUst[0x7D] = new Settings(0x3D4, 0, 268435455, 1, 1);
            }
        }
        #endregion
        #endregion

        #region Получение значений

        /// <summary>
        /// Получение настроек, необходимых сервису
        /// </summary>
        public override uint[] GetSettingsForService()
        {
            var launchNum = 0;
            var countDate = Ust.s_pSETTINGS_0x0300_0x030E.Length;
            // Register 768 is 0x300, and one request reads the whole 15-register first block.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 768, countDate, null);
            // A failed block returns null and discards any blocks already read.
            if (buff == null)
                return null;

            // Sized to the 147-slot id space; slots of blocks not read here stay 0.
            var res = new uint[147];
            for (var i = 0; i < buff.Length / 2; i++)
            {
                // The word is stored by position i rather than through the id list. This matches
                // the table, where indices 0x00–0x0D map to 0x300–0x30D.
                res[i] = Convert.GetWord(buff, i * 2);
            }
            launchNum += countDate;


            // 0x0311 - 0x0328
            countDate = Ust.s_pSETTINGS_0x0311_0x0328.Length;
            // 785 is 0x311, the first register after the two-register value at 0x30F.
            var buff2 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 785, countDate, null);
            if (buff2 == null)
                return null;

            for (var i = 0; i < buff2.Length / 2; i++)
            {
                // Ids at or beyond 147 have no slot in the result, so their register words are
                // dropped.
                if ((int)Ust.s_pSETTINGS_0x0311_0x0328[i] < 147)
                {
                    res[(int)Ust.s_pSETTINGS_0x0311_0x0328[i]] = Convert.GetWord(buff2, i * 2);
                }
            }
            launchNum += countDate;


            // 0x03B0 - 0x03BA
            countDate = Ust.s_pSETTINGS_0x03B0_0x03BA.Length;
            // 944 is 0x3B0. Here each word lands in the slot named by the block's id list.
            var buff3 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 944, countDate, null);
            if (buff3 == null)
                return null;
            for (var i = 0; i < buff3.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x03B0_0x03BA[i]] = Convert.GetWord(buff3, i * 2);
            }
            launchNum += countDate;

            return res;
        }

        /// <summary>
        /// Получение настроек устройства <see cref="MMBaseDevice.GetSettings"/>
        /// </summary>
        public override uint[] GetSettings()
        {
            var launchNum = 0;
            var countDate = Ust.s_pSETTINGS_0x0300_0x030E.Length;
            // Reads the settings block by block in rising address order, one request per block,
            // into a 147-slot array indexed by setting id. Single-register settings go through the
            // id lists, and two-register ones are placed in their named slots. Any failed request
            // returns null.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 768, countDate, null);
            if (buff == null)
                return null;

            var res = new uint[147];
            for (var i = 0; i < buff.Length / 2; i++)
            {
                // Stored by position, as in GetSettingsForService.
                res[i] = Convert.GetWord(buff, i * 2);
            }
            launchNum += countDate;


            // 0x030F
            var buffU1n = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 783, 2, null);
            if (buffU1n == null)
                return null;
            // The two registers at 783 (0x30F) form one 32-bit value, since U1n can exceed 16
            // bits.
            res[(int)IvaIdUst.IVA_ID_SET_U1n] = (uint)Convert.GetDWord(buffU1n, 0);


            countDate = Ust.s_pSETTINGS_0x0311_0x0328.Length;
            var buff2 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 785, countDate, null);
            if (buff2 == null)
                return null;

            for (var i = 0; i < buff2.Length / 2; i++)
            {
                if ((int)Ust.s_pSETTINGS_0x0311_0x0328[i] < 147)
                {
                    // Ids at or beyond 147 have no slot, so their words are skipped.
                    res[(int)Ust.s_pSETTINGS_0x0311_0x0328[i]] = Convert.GetWord(buff2, i * 2);
                }
            }
            launchNum += countDate;


            //0x0330 - 0x0338
            countDate = Ust.s_pSETTINGS_0x0330_0x0338.Length;
            // 816 is 0x330, nine registers up to 0x338.
            var buff3 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 816, countDate, null);
            if (buff3 == null)
                return null;
            for (var i = 0; i < buff3.Length / 2; i++)
            {
                if ((int)Ust.s_pSETTINGS_0x0330_0x0338[i] < 147)
                {
                    res[(int)Ust.s_pSETTINGS_0x0330_0x0338[i]] = Convert.GetWord(buff3, i * 2);
                }
            }
            launchNum += countDate;


            // 0x033C - 0x0344
            countDate = Ust.s_pSETTINGS_0x033C_0x0344.Length;
            // 828 is 0x33C; registers 0x339–0x33B between the two blocks are not read.
            var buff4 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 828, countDate, null);
            if (buff4 == null)
                return null;
            for (var i = 0; i < buff4.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x033C_0x0344[i]] = Convert.GetWord(buff4, i * 2);
            }
            launchNum += countDate;



            // 0x0345 - 0x034D
            countDate = Ust.s_pSETTINGS_0x0345_0x034D.Length;
            // 837 is 0x345, directly after the previous block ends at 0x344.
            var buff5 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 837, countDate, null);
            if (buff5 == null)
                return null;
            for (var i = 0; i < buff5.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x0345_0x034D[i]] = Convert.GetWord(buff5, i * 2);
            }
            launchNum += countDate;



            // 0x0360 - 0x0366
            countDate = Ust.s_pSETTINGS_0x0360_0x0366.Length;
            // 864 is 0x360, seven registers up to 0x366.
            var buff7 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 864, countDate, null);
            if (buff7 == null)
                return null;
            for (var i = 0; i < buff7.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x0360_0x0366[i]] = Convert.GetWord(buff7, i * 2);
            }
            launchNum += countDate;


            // 0x0370 - 0x037F
            countDate = Ust.s_pSETTINGS_0x0370_0x037F.Length;
            // 880 is 0x370, sixteen registers up to 0x37F.
            var buff8 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 880, countDate, null);
            if (buff8 == null)
                return null;
            for (var i = 0; i < buff8.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x0370_0x037F[i]] = Convert.GetWord(buff8, i * 2);
            }
            launchNum += countDate;


            // IVA_ID_SET_OSC_COUNT_1 0x0380
            var buff9 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 896, 2, null);
            if (buff9 == null)
                return null;
            // 896 is 0x380; its two registers form one 32-bit value.
            res[(int)IvaIdUst.IVA_ID_SET_OSC_COUNT_1] = (uint)Convert.GetDWord(buff9, 0);


            // IVA_ID_SET_OSC_COUNT_2 0x0384
            var buff10 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 900, 2, null);
            if (buff10 == null)
                return null;
            // 900 is 0x384, again read as two registers. Of the two-register entries the Ust table
            // lists at 0x380–0x386, this method reads only 0x380 and 0x384.
            res[(int)IvaIdUst.IVA_ID_SET_OSC_COUNT_2] = (uint)Convert.GetDWord(buff10, 0);

            // 0x0390 - 0x039D
            countDate = Ust.s_pSETTINGS_0x0390_0x039D.Length;
            // 912 is 0x390, fourteen registers up to 0x39D.
            var buff11 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 912, countDate, null);
            if (buff11 == null)
                return null;
            for (var i = 0; i < buff11.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x0390_0x039D[i]] = Convert.GetWord(buff11, i * 2);
            }
            launchNum += countDate;
            launchNum++; //пропуск


            //8 0x03A0 - 0x03A3
            countDate = Ust.s_pSETTINGS_0x03A0_0x03A3.Length;
            // 928 is 0x3A0, four registers up to 0x3A3.
            var buff13 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 928, countDate, null);
            if (buff13 == null)
                return null;
            for (var i = 0; i < buff13.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x03A0_0x03A3[i]] = Convert.GetWord(buff13, i * 2);
            }
            launchNum += countDate;


            // 9 0x03B0 - 0x03BA
            countDate = Ust.s_pSETTINGS_0x03B0_0x03BA.Length;
            // 944 is 0x3B0, eleven registers up to 0x3BA.
            var buff14 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 944, countDate, null);
            if (buff14 == null)
                return null;
            for (var i = 0; i < buff14.Length / 2; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x03B0_0x03BA[i]] = Convert.GetWord(buff14, i * 2);
            }
            launchNum += countDate;


            // 10 0x03D0 - 0x03D4
            countDate = Ust.s_pSETTINGS_0x03D0_0x03D4.Length;
            // 976 is 0x3D0. The three ids take two registers each, so six registers are requested
            // and each group of four bytes becomes one 32-bit value.
            var buff15 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 976, countDate * 2, null);
            if (buff15 == null)
                return null;
            for (var i = 0; i < buff15.Length / 4; i++)
            {
                res[(int)Ust.s_pSETTINGS_0x03D0_0x03D4[i]] = (uint)Convert.GetDWord(buff15, i * 4);
            }
            launchNum += countDate;



            return res;
        }


        /// <summary>
        /// Записывает уставки
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isAccessSettings"></param>
        /// <returns></returns>
        public override bool SetSettings(uint[] data, bool isAccessSettings = true)
        {
            // Writes the array back block by block in the same address order GetSettings reads it,
            // so an array returned by GetSettings can be edited and passed in. data must have a
            // slot for every id used; 147 entries suffice. The first failed write returns false,
            // and blocks already written stay changed on the device.
            var launchNum = 0;

            // 0x0300 - 0x030E
            if (isAccessSettings == false)
            {
                // With isAccessSettings false, all fifteen registers 0x300–0x30E are written.
                int countDate = Ust.s_pSETTINGS_0x0300_0x030E.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    // The ushort cast keeps only the low 16 bits of each value, so 70000 becomes
                    // 4464.
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0300_0x030E[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 768, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }
            else
            {
                // With isAccessSettings true (the default), only the last two entries are written:
                // startFrom = 15 − 2 = 13, which targets registers 781 and 782 (0x30D and 0x30E).
                int countDate = 2;
                int startFrom = Ust.s_pSETTINGS_0x0300_0x030E.Length - countDate;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0300_0x030E[startFrom + i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)(768 + startFrom), countDate, setting) == null)
                    return false;
                launchNum += Ust.s_pSETTINGS_0x0300_0x030E.Length;
            }

            // 0x030F
            var dateSetting = Convert.GetWords(data[(int)IvaIdUst.IVA_ID_SET_U1n]);
            // U1n is split into two words and written to 0x30F–0x310 whatever isAccessSettings is.
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 783, 2, dateSetting) == null)
                return false;
            launchNum++;

            //0x0311 - 0x0328
            {
                int countDate = Ust.s_pSETTINGS_0x0311_0x0328.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    // Ids at or beyond 147 are skipped, which leaves 0 in that position, so their
                    // register is written as 0.
                    if ((int)Ust.s_pSETTINGS_0x0311_0x0328[i] < 147)
                    {
                        setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0311_0x0328[i]]);
                    }
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 785, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }

            // 0x0330 - 0x0338
            {
                int countDate = Ust.s_pSETTINGS_0x0330_0x0338.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    if ((int)Ust.s_pSETTINGS_0x0330_0x0338[i] < 147)
                    {
                        setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0330_0x0338[i]]);
                    }
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 816, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }

            // 0x033C - 0x0344
            {
                // The 0x33C block is written in full under both access modes.
                int countDate = Ust.s_pSETTINGS_0x033C_0x0344.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x033C_0x0344[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 828, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }

            // 0x0345 - 0x034D
            {
                int countDate = Ust.s_pSETTINGS_0x0345_0x034D.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0345_0x034D[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 837, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }

            // 6 0x0360 - 0x0366
            {
                int countDate = Ust.s_pSETTINGS_0x0360_0x0366.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0360_0x0366[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 864, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }

            // 7 0x0370 - 0x037F
            if (isAccessSettings == false)
            {
                // With access off, all sixteen registers 0x370–0x37F are written.
                int countDate = Ust.s_pSETTINGS_0x0370_0x037F.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0370_0x037F[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 880, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }
            else
            {
                // With access on, 16 − 2 = 14 registers are written from 0x370, leaving the
                // registers of the last two ids (0x37E and 0x37F) untouched.
                int countDate = Ust.s_pSETTINGS_0x0370_0x037F.Length - 2;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0370_0x037F[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 880, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }


            // 0x0380
            dateSetting = Convert.GetWords(data[(int)IvaIdUst.IVA_ID_SET_OSC_COUNT_1]);
            // 896 is 0x380; the 32-bit value goes out as two words.
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 896, 2, dateSetting) == null)
                return false;
            launchNum++;


            // 0x0384
            dateSetting = Convert.GetWords(data[(int)IvaIdUst.IVA_ID_SET_OSC_COUNT_2]);
            // 900 is 0x384, written as two words in the same way.
            if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 900, 2, dateSetting) == null)
                return false;
            launchNum++;


            //0x0390 - 0x039D
            {
                int countDate = Ust.s_pSETTINGS_0x0390_0x039D.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x0390_0x039D[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 912, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }

            // 8 0x03A0 - 0x03A3
            {
                int countDate = Ust.s_pSETTINGS_0x03A0_0x03A3.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x03A0_0x03A3[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 928, countDate, setting) == null)
                    return false;
                launchNum += countDate;
            }

            // 9 0x03B0 - 0x03BA
            if (isAccessSettings == false)
            {
                // The 0x3B0–0x3BA block is written only when isAccessSettings is false; with the
                // default it is left as it is.
                int countDate = Ust.s_pSETTINGS_0x03B0_0x03BA.Length;
                var setting = new ushort[countDate];
                for (var i = 0; i < setting.Length; i++)
                {
                    setting[i] = (ushort)(data[(int)Ust.s_pSETTINGS_0x03B0_0x03BA[i]]);
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 944, countDate, setting) == null)
                    return false;
            }


            // 0x03D0 - 0x03D4
            {
                int countDate = Ust.s_pSETTINGS_0x03D0_0x03D4.Length;
                // The three 32-bit values become six words, in the order Convert.GetWords gives,
                // and one request writes them from 0x3D0.
                var setting = new ushort[countDate * 2];
                for (var i = 0; i < countDate; i++)
                {
                    var words = Convert.GetWords(data[(int)Ust.s_pSETTINGS_0x03D0_0x03D4[i]]);
                    setting[i * 2] = words[0];
                    setting[i * 2 + 1] = words[1];
                }

                if (modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 976, setting.Length, setting) == null)
                    return false;
                launchNum += countDate;
            }


            // True only after every block write got a reply.
            return true;
        }

        /// <summary>
        /// Считывает уставки необходимые для работы сервиса по передаче данных
        /// </summary>
        /// <returns></returns>
        public override uint[] GetFastSettings()
        {

            // Reads only U1n and the 0x311–0x328 block, two requests instead of the many
            // GetSettings makes. Every other slot stays 0.
            var res = new uint[147];

            // 0x030F
            var buff9 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 783, 2, null);
            if (buff9 == null)
                return null;
            // 783 is 0x30F; the two registers form one 32-bit value.
            res[(int)IvaIdUst.IVA_ID_SET_U1n] = (uint)Convert.GetDWord(buff9, 0);


            // 0x0311 - 0x0328
            var countDate = Ust.s_pSETTINGS_0x0311_0x0328.Length;
            var buff2 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 785, countDate, null);
            if (buff2 == null)
                return null;
            for (var i = 0; i < buff2.Length / 2; i++)
            {
                if ((int)Ust.s_pSETTINGS_0x0311_0x0328[i] < 147)
                {
                    res[(int)Ust.s_pSETTINGS_0x0311_0x0328[i]] = Convert.GetWord(buff2, i * 2);
                }
            }


            return res;
        }

        /// <summary>
        /// Получает уставки для сервиса без засорения
        /// </summary>
        /// <param name="serialPort"></param>
        /// <param name="addrMb"></param>
        /// <returns></returns>
        public override uint[] GetFastSettings(ref ITransport serialPort, uint addrMb)
        {

            // Same two reads as GetFastSettings(), but sent through SendRequestToPort on the given
            // transport and Modbus address, with 1000 and 3 after the data. GetDeviceDataFromBuff
            // calls it so the values come from the device it is describing.
            var res = new uint[147];

            // 0x030F
            var buff9 = modbusTransport.SendRequestToPort(ref serialPort, addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 783, 2, null, 1000, 3);
            if (buff9 == null)
                return null;
            res[(int)IvaIdUst.IVA_ID_SET_U1n] = (uint)Convert.GetDWord(buff9, 0);


            // 0x0311 - 0x0328
            var countDate = Ust.s_pSETTINGS_0x0311_0x0328.Length;
            var buff2 = modbusTransport.SendRequestToPort(ref serialPort, addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, 785, countDate, null, 1000, 3);
            if (buff2 == null)
                return null;
            for (var i = 0; i < buff2.Length / 2; i++)
            {
                if ((int)Ust.s_pSETTINGS_0x0311_0x0328[i] < 147)
                {
                    res[(int)Ust.s_pSETTINGS_0x0311_0x0328[i]] = Convert.GetWord(buff2, i * 2);
                }
            }


            return res;
        }

        public override bool SetUst(int idUstt, int val)
        {
            var idUst = (IvaIdUst)idUstt;

            // Convert.GetDWord turns the int into the words to send, and size then tells the
            // request how many registers to write.
            var toSave = Convert.GetDWord(val);
            // An unmapped id gives address 0, and the write then targets register 0.
            var addr = IvaUst.GetAddrSetting(idUst);
            int size = 1;
            // U1n and the table's two-register entries (0x380-0x386, 0x3D0-0x3D4) are written as
            // two registers.
            if (idUst == IvaIdUst.IVA_ID_SET_U1n ||
                (addr >= 0x380 && addr <= 0x386) || (addr >= 0x3D0 && addr <= 0x3D4))
            {
                size = 2;
            }

            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, size, toSave);
            if (res != null)
            {
                if (res.Length >= 3)
                {
                    // A reply that begins 0xFF, 0xFF, 0x80 counts as a failure and gives false;
                    // any other non-null reply gives true.
                    if (res[0] == 0xff && res[1] == 0xff && res[2] == 0x80)
                        return false;
                }
            }
            return (res != null);
        }

        public override bool SetBluetothName(string val)
        {
            // Twelve bytes hold the name. A shorter name is padded with zeros, which
            // GetBluetothName strips. A name whose encoded form exceeds 12 bytes makes GetBytes
            // throw ArgumentException, and a null name throws at val.Length.
            byte[] nameBt = new byte[12];
            System.Text.Encoding.Default.GetBytes(val, 0, val.Length, nameBt, 0);
            ushort[] toSave = new ushort[6];
            // Bytes are swapped within each register, so the first character goes into the low
            // byte. GetBluetothName swaps them back.
            toSave[0] = Convert.GetWord(nameBt[1], nameBt[0]);
            toSave[1] = Convert.GetWord(nameBt[3], nameBt[2]);
            toSave[2] = Convert.GetWord(nameBt[5], nameBt[4]);
            toSave[3] = Convert.GetWord(nameBt[7], nameBt[6]);
            toSave[4] = Convert.GetWord(nameBt[9], nameBt[8]);
            toSave[5] = Convert.GetWord(nameBt[11], nameBt[10]);
            // 0x3D0 is where the Ust table's three two-register ids start, so writing the name
            // overwrites those settings, and SetUst on them changes the name.
            ushort addr = 0x3d0;
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            if (res != null)
            {
                if (res.Length >= 3)
                {
                    if (res[0] == 0xff && res[1] == 0xff && res[2] == 0x80)
                        return false;
                }
            }
            // Same reply test as SetUst: the 0xFF, 0xFF, 0x80 prefix or no reply gives false.
            return (res != null);
        }
        #endregion

        #region Доступ

        public bool SetAccessAll()
        {
            // Writes the fixed value 0x80F7 into register 298 (0x12A), the same register SetAccess
            // writes. The reply is ignored, and true is always returned.
            ushort[] toSave = new ushort[1] { 0x80F7 };
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 298, 1, toSave);
            return true;
        }


        /// <summary>
        /// Необходимо для того, чтоб разрешить записывать ВСЕ настройки
        /// </summary>
        /// <param name="Pass"></param>
        /// <returns></returns>
        public override bool SetAccess(ushort Pass)
        {
            // Register 298 (0x12A) receives the caller's value unchanged.
            ushort[] toSave = new ushort[1] { Pass };
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 298, 1, toSave);
            // Only the 0xFF, 0xFF, 0x80 reply gives false; no reply at all still returns true.
            if (res != null)
            {
                if (res.Length >= 3)
                {
                    if (res[0] == 0xff && res[1] == 0xff && res[2] == 0x80)
                        return false;
                }
            }
            return true;
        }

        public override byte? GetAccess()
        {
            // Reads register 297 (0x129), one below the register SetAccess writes, and returns
            // only its second byte.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 297, 1, null);
            if (buff == null)
            {
                return null;
            }

            return buff[1];
        }

        /// <summary>
        /// Синхронизация времени
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="timeZone"></param>
        /// <returns></returns>
        public override bool SynchTime(DateTime dateTime, TimeZoneInfo timeZone)
        {
            // Writes nine registers from 0x108: the eight fields GetDateTime reads back, in the
            // same order, followed by the time zone.
            var numberElmentFromStart = 0x108;

            var toSave = new ushort[9];
            var pos = 0;
            toSave[pos++] = (ushort)(dateTime.Millisecond);
            toSave[pos++] = (ushort)(dateTime.Second);
            toSave[pos++] = (ushort)(dateTime.Minute);
            toSave[pos++] = (ushort)(dateTime.Hour);
            // DayOfWeek counts Sunday as 0, so Sunday is sent as 1 and Saturday as 7.
            toSave[pos++] = (ushort)(((int)dateTime.DayOfWeek) + 1);
            toSave[pos++] = (ushort)(dateTime.Day);
            toSave[pos++] = (ushort)(dateTime.Month);
            toSave[pos++] = (ushort)(dateTime.Year);
            // BaseUtcOffset leaves out daylight saving, so a UTC+3 zone is sent as 180 in every
            // season.
            toSave[pos++] = (ushort)(timeZone.BaseUtcOffset.TotalMinutes);
            // The reply is ignored, and the method returns true once the request has been made.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)numberElmentFromStart, toSave.Length, toSave);

            return true;
        }

        /// <summary>
        /// Считывает время устройства
        /// </summary>
        /// <returns></returns>
        public override byte[] ReadTime()
        {
            var numberElmentFromStart = 0x108;
            // Returns the raw 18 bytes of the nine registers SynchTime writes, or null; nothing is
            // decoded here.
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)numberElmentFromStart, 9, null);
        }

        #endregion

        #region Seignals

        #region Сигналы самодиагностики
        public override bool[] GetSignalssSelfDiagnostic()
        {
            // Reads two registers (four bytes) from 0x390.
            var addr = 0x0390;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 2, null);
            if (buff == null)
                return null;

            var signalsArray = new Boolean[COUNT_SIGN_DIAG];
            var count = 0;
            var j = 0;

            // j runs from 0 to 21: 22 bit positions minus the 5 skipped ones give the 17 signals.
            while (count < COUNT_SIGN_DIAG)
            {
                var i = j / 8; // 0 - 0; 1 - 0; 2 - 0; 3 - 0; 4 - 0; 5 - 0; 6 - 0; 7 - 0; 8 - 1; 9 - 1; ...
                // Swaps the byte index within each pair (0↔1, 2↔3), so bits 0–7 come from buff[1],
                // bits 8–15 from buff[0], and bits 16–21 from buff[3].
                i = ((i % 2) == 1) ? i - 1 : i + 1;
                // Bit positions 3, 4, 9, 10 and 11 carry no signal and are passed over without
                // advancing count. For example, j = 12 puts bit 4 of buff[0] into signal 7,
                // because only j = 0, 1, 2, 5, 6, 7 and 8 were kept before it.
                if (j != 3 && j != 4 && j != 9 && j != 10 && j != 11)
                {
                    signalsArray[count] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
                    count++;
                }
                j++;
            }

            return signalsArray;
        }
        #endregion

        #region Дискретные входы

        public override bool[] GetDI()
        {
            var signalsArray = new Boolean[COUNT_DI];
            int addr = 0x0130; //с 304 адреса

            // ceil(COUNT_DI / 16) registers cover the inputs, which is one register for the single
            // input.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)COUNT_DI / 16), null);
            if (buff == null)
                return null;

            // Convert.GetByteModbus reorders the reply before the bits are taken. GetBOS, GetDiods
            // and GetBIS instead test the raw reply.
            buff = Convert.GetByteModbus(buff);
            for (var j = 0; j < COUNT_DI; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << j)) > 0) ? true : false;
            }

            return signalsArray;
        }
        #endregion

        #region Дискретный выход

        public override bool[] GetDO()
        {
            var signalsArray = new Boolean[COUNT_DO];
            int addr = 0x131; //с 305 адреса

            // Register 0x131, the same register SetDo writes, read and converted like GetDI.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)COUNT_DO / 16), null);
            if (buff == null)
                return null;

            buff = Convert.GetByteModbus(buff);
            for (var j = 0; j < COUNT_DO; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }

        public override void SetDo(int numDo, bool val)
        {
            int addr = 0x131; //с 305 адреса

            var div = Math.Floor((double)(numDo / 16));
            var buff = new ushort[(div == 0) ? 1 : (int)div];
            // The whole register is written: val true sends only bit numDo and val false sends 0,
            // so any other bits in 0x131 end up cleared. For numDo 0 that is 0x0001 or 0x0000.
            if (val)
            {
                buff[(numDo / 16)] = (ushort)(1 << (numDo % 16));
            }

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, buff.Length, buff);
        }

        #endregion

        #region Результат пуска осциллограммы

        public override bool GetProcessPuskOscill()
        {
            // Register 0x200 counts as started when its second byte is non-zero. The first byte is
            // ignored, and no reply counts as not started.
            int addr = 0x200;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null);
            if (buff == null)
            {
                return false;
            }

            return buff[1] != 0;
        }
        #endregion

        #region Сигналы ПО и сигналы осцилограмм ПО

        public override bool[] GetPO()
        {
            var signalsArray = new Boolean[6];
            // Six bits from register 0x140 after Convert.GetByteModbus; GetPOOsc reads 0x141 in
            // the same way.
            int addr = 0x140; //с 320 адреса

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)6 / 16), null);
            if (buff == null)
                return null;

            buff = Convert.GetByteModbus(buff);
            for (var j = 0; j < 6; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }

        public override bool[] GetPOOsc()
        {
            var signalsArray = new Boolean[6];
            int addr = 0x141; //с 321 адреса

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)6 / 16), null);
            if (buff == null)
                return null;

            buff = Convert.GetByteModbus(buff);
            for (var j = 0; j < 6; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }
        #endregion

        #region Флаги осцилограмм ПО

        public override bool[] GetFlagOscPO()
        {
            var signalsArray = new Boolean[6];
            int addr = 0x0380; //с 896 адреса

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)6 / 16), null);
            buff = Convert.GetByteModbus(buff);
            if (buff == null)
                return null;

            for (var j = 0; j < 6; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }

        public override byte[] GetMaskFlagOscPO()
        {
            var signalsArray = new Boolean[6];
            int addr = 0x0380; //с 896 адреса

            // Returns the two raw bytes of register 0x380 unconverted, which SetOscPoFlags turns
            // back into a word.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)6 / 16), null);
            if (buff == null)
                return null;

            return buff;
        }

        public override bool[] GetFlagPO()
        {
            var signalsArray = new Boolean[6];
            int addr = 0x0384; //с 900 адреса

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)6 / 16), null);
            buff = Convert.GetByteModbus(buff);
            if (buff == null)
                return null;

            for (var j = 0; j < 6; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }

        public override byte[] GetMaskFlagPO()
        {
            var signalsArray = new Boolean[6];
            int addr = 0x0384; //с 900 адреса

            // Returns the two raw bytes of register 0x384 for SetPoFlags' read-modify-write.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)6 / 16), null);
            if (buff == null)
                return null;

            return buff;
        }

        public override void SetPoFlag(int numDo, bool val)
        {
            int addr = 0x0384; //с 900 адреса

            var div = Math.Floor((double)(numDo / 16));
            var buff = new ushort[(div == 0) ? 1 : (int)div];
            // The whole register is written, so setting one flag this way clears every other flag
            // in 0x384; SetPoFlags keeps the others.
            if (val)
            {
                buff[(numDo / 16)] = (ushort)(1 << (numDo % 16));
            }

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, buff.Length, buff);
        }

        public override void SetPoFlags(bool[] maskEdit, bool[] maskVal)
        {
            int addr = 0x0384; //с 900 адреса
            // Reads the current register first; if there is no reply, nothing is written.
            var vall3 = GetMaskFlagPO();
            if (vall3 == null)
            {
                return;
            }

            // One register (two bytes) is read and written back.
            int Old = Convert.GetWord(vall3, 0);
            // Only bits 0–5 whose maskEdit entry is true change, each to its maskVal, so both
            // arrays need at least six entries. For example, a current value of 0b000101 with bit
            // 0 → false and bit 1 → true gives 0b000110.
            for (var k = 0; k < 6; k++)
            {
                if (maskEdit[k])
                {
                    if (maskVal[k] == false)
                    {
                        Old &= ~(1 << k);
                    }
                    else
                    {
                        Old |= (1 << k);
                    }
                }
            }
            var buff = new ushort[] { (ushort)Old };

            // The read and the write are separate requests, so a change the device makes between
            // them is overwritten.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, buff.Length, buff);
            return;
        }

        public override void SetOscPoFlag(int numDo, bool val)
        {
            // Same whole-register write as SetPoFlag, on register 0x380.
            int addr = 0x0380; //с 896 адреса

            var div = Math.Floor((double)(numDo / 16));
            var buff = new ushort[(div == 0) ? 1 : (int)div];
            if (val)
            {
                buff[(numDo / 16)] = (ushort)(1 << (numDo % 16));
            }

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, buff.Length, buff);
        }

        public override void SetOscPoFlags(bool[] maskEdit, bool[] maskVal)
        {
            int addr = 0x0380; //с 896 адреса
            var vall3 = GetMaskFlagOscPO();

            if (vall3 == null)
            {
                return;
            }

            // Same read-modify-write as SetPoFlags, on register 0x380, through GetMaskFlagOscPO.
            int Old = Convert.GetWord(vall3, 0);
            for (var k = 0; k < 6; k++)
            {
                if (maskEdit[k])
                {
                    if (maskVal[k] == false)
                    {
                        Old &= ~(1 << k);
                    }
                    else
                    {
                        Old |= (1 << k);
                    }
                }
            }
            var buff = new ushort[] { (ushort)Old };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, (ushort)addr, buff.Length, buff);
            return;
        }
        #endregion

        #endregion

        #region Maximetrs

        public override Maximetr GetMaximetr(int numMaxim)
        {


            // Each maximeter record is 16 bytes (eight registers), so record n starts at 0x168 +
            // 8n; record 2 is at 0x178.
            int addr = 0x168 + ((numMaxim * 16) / 2);

            var buff3 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 8, null);
            if (buff3 == null)
            {
                return null;
            }

            // The record is parsed from byte 0 of the eight-register reply.
            return new Maximetr(buff3, 0);
        }

        public override List<Maximetr> GetMaximetrs()
        {
            var res = new List<Maximetr>();
            int addr = 0x168;
            // LengthOneData (96 registers) covers exactly twelve eight-register records in one
            // request.
            int count = LengthOneData;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, count, null);
            if (buff == null)
            {
                return null;
            }


            for (var j = 0; j < 12; j++)
            {
                // Record j starts at byte 16j of the 192-byte reply.
                var man = new Maximetr(buff, (j * 0x10));
                res.Add(man);
            }

            return res;
        }

        #endregion

        #region Значения на вход

        #region Адрес данных аналоговых входов

        public override float GetAOSAdc(int numAos)
        {

            // Two registers per channel, so channel 3 is at 0x200 + 6 = 0x206.
            int addr = 0x200 + ((numAos * 4) / 2); //адрес начала + шаг по каналу

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 2, null);
            // No reply gives 0.0, which cannot be told apart from a real zero reading.
            if (buff == null)
                return 0;

            // Reverses the two bytes inside each register before BitConverter, which follows the
            // machine's byte order. On a little-endian machine this makes register 0 the low half
            // of the float and register 1 the high half.
            for (var i = 0; i < 2; i++)
            {
                int byteIdx = i * 2;

                // поменять местами
                var buf = buff[byteIdx];
                buff[byteIdx] = buff[byteIdx + 1];
                buff[byteIdx + 1] = buf;
            }

            return BitConverter.ToSingle(buff, 0);
        }

        public override Single[] GetAOSAdc()
        {


            var res = new Single[COUNT_ADC];
            // One request per channel, six in all; a failed channel reads as 0.
            for (var i = 0; i < COUNT_ADC; i++)
            {
                res[i] = GetAOSAdc(i);
            }
            return res;
        }

        #endregion

        #region AosX...

        public override Single GetAOSSecondary(int numAos, int baseAddr)
        {

            // Two registers per value, so value n sits at baseAddr + 2n.
            int addr = baseAddr + ((numAos * 4) / 2);

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 2, null);
            if (buff == null)
                return 0;

            // Decodes with Convert.GetFloat, not the manual byte swap GetAOSAdc uses.
            return Convert.GetFloat(buff, 0);
        }

        public override Single[] GetAOSSecondary()
        {

            int addr = 0x700;
            var res = new Single[55];
            // 110 registers from 0x700 hold 55 floats of two registers each, all in one request.
            var buff4 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 110, null);
            if (buff4 == null)
                return null;
            for (var i = 0; i < 55; i++)
            {
                // Float i starts at byte 4i.
                res[i] = Convert.GetFloat(buff4, i * 4);
            }


            return res;
        }

        public override Single[] GetAOSPowerSecondary()
        {
            // 0x746 is 0x46 = 70 registers past 0x700, so these three values are floats 35–37 of
            // GetAOSSecondary(), fetched here as three separate requests.
            int addr = 0x746;

            var res = new Single[3];

            for (var i = 0; i < 3; i++)
            {
                // A failed read leaves 0 in its slot rather than failing the array.
                res[i] = GetAOSSecondary(i, addr);
            }


            return res;
        }

        #endregion

        #region AOSP

        public override Single GetAOSPrimary(int numAos, int baseAddr)
        {

            int addr = baseAddr + ((numAos * 4) / 2);

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 2, null);
            if (buff == null)
                return 0;

            return Convert.GetFloat(buff, 0);
        }

        public override Single[] GetAOSPrimary()
        {

            int addr = 0x680;
            var res = new Single[55];
            // Same 55-float layout as GetAOSSecondary(), but from 0x680.
            var buff4 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 110, null);
            if (buff4 == null)
                return null;
            for (var i = 0; i < 55; i++)
            {
                res[i] = Convert.GetFloat(buff4, i * 4);
            }

            return res;
        }

        public override Single[] GetAOSPowerPrimary()
        {
            // 0x6C6 is 70 registers past 0x680, so the four values are floats 35–38 of
            // GetAOSPrimary().
            int addr = 0x6c6;

            var res = new Single[4];

            for (var i = 0; i < 4; i++)
            {
                res[i] = GetAOSPrimary(i, addr);
            }

            return res;
        }

        public override Single GetAOSFreqPrimary()
        {
            // 0x68C is 12 registers past 0x680, which makes this float 6 of GetAOSPrimary().
            int addr = 0x68c;
            return GetAOSPrimary(0, addr);
        }
        #endregion

        #endregion

        #region Coils

        #region Бинарный выход

        public override bool[] GetBOS()
        {
            var signalsArray = new Boolean[COUNT_BOS];
            int addr = 0x134; //с 308 адреса

            // One register holds all 11 bits and is used without GetByteModbus: bits 0–7 come from
            // buff[0] and bits 8–10 from buff[1].
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)COUNT_BOS / 16), null);
            if (buff == null)
                return null;
            for (var j = 0; j < COUNT_BOS; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }
        #endregion

        #region Индикаторы на корпусе

        public override bool[] GetDiods()
        {
            var signalsArray = new Boolean[COUNT_DIODS];
            int addr = 0x135; //с 309 адреса

            // One register from 0x135; the six bits come from buff[0] as it arrives.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)COUNT_DIODS / 16), null);
            if (buff == null)
                return null;
            for (var j = 0; j < COUNT_DIODS; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }
        #endregion

        #region Бинарные сигналы

        public override bool[] GetBIS()
        {
            var signalsArray = new Boolean[COUNT_BIS];
            int addr = 0x137; //с 311 адреса

            // ceil(24 / 16) = 2 registers from 0x137 give four bytes. Bit j comes from buff[j /
            // 8], so buff[3] is not used.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, (int)Math.Ceiling((double)COUNT_BIS / 16), null);
            if (buff == null)
                return null;
            for (var j = 0; j < COUNT_BIS; j++)
            {
                int i = j / 8;
                signalsArray[j] = ((buff[i] & (1 << (j % 8))) > 0) ? true : false;
            }

            return signalsArray;
        }
        #endregion

        #endregion

        #region Analog

        #region Сигналы АЦП

        public override global::Modbus.ModbusClient.MemoryMapDevice.AdcChanelsData[] GetAdcChanelsData()
        {
            var res = new ModbusClient.MemoryMapDevice.AdcChanelsData[COUNT_ADC];
            // One GetAdcChanelData request per channel. A channel with no reply leaves null in its
            // slot instead of failing the whole array.
            for (var i = 0; i < COUNT_ADC; i++)
            {
                res[i] = new global::Modbus.ModbusClient.MemoryMapDevice.AdcChanelsData();
                res[i] = GetAdcChanelData(i);
            }

            return res;
        }



        public override global::Modbus.ModbusClient.MemoryMapDevice.AdcChanelsData GetAdcChanelData(int numAos)
        {


            var res = new global::Modbus.ModbusClient.MemoryMapDevice.AdcChanelsData();

            // All 96 registers of the channel's data block are requested, but only the first 20
            // bytes are decoded.
            int addr = StartAddrAosData + (numAos * LengthOneData);

            var buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, LengthOneData, null);
            if (buf == null)
                return null;

            // постоянная составляющая
            res.constVal = Convert.GetFloat(buf, 0);

            // гармоника: значение и угол
            var garm = new Garmonica();
            // Only the first harmonic is kept, with its value at byte 4 and its angle at byte 8,
            // and it goes into slot 0.
            garm.curVal = Convert.GetFloat(buf, 4);
            garm.ugol = Convert.GetFloat(buf, 8);
            res.garmonicas[0] = garm;

            // Minimum and maximum follow at bytes 12 and 16.
            res.AdcMinVal = Convert.GetFloat(buf, 12);
            res.AdcMaxVal = Convert.GetFloat(buf, 16);

            return res;
        }

        #endregion

        #endregion

        #region Settings

        #region Kanal settngs


        /// Ku - *
        public override float GetKoef(int numAos)
        {

            // Reads the first two registers of the channel's settings block, the float
            // GetAdcChanelSetting stores as OffsetAdc; SetKoef writes the same address.
            ushort addr = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting);

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 2, null);
            Single val = 0;
            if (buff != null)
            {
                val = Convert.GetFloat(buff, 0);
            }
            // No reply gives 0.
            return val;
        }

        public override bool SetKoef(int numAos, float val)
        {

            ushort addr = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting);

            // Convert.GetDWord(float) produces the words to send, and its length sets the register
            // count.
            var toSave = Convert.GetDWord(val);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            return (buff != null);
        }

        public override bool SetKoefT(int numAos, float val)
        {
            numAos = 5;

            ushort addr = (ushort)(StartAddrAosSettings + (numAos) * LengthOneSetting + 4 + 48);

            var toSave = Convert.GetDWord(val);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            return (buff != null);
        }

        public override bool SetKoefTransformT(int numAos, float val)
        {
            numAos = 5;

            ushort addr = (ushort)(StartAddrAosSettings + (numAos) * LengthOneSetting + 4 + 48 + 2);

            var toSave = Convert.GetDWord(val);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            return (buff != null);
        }

        public override float GetKoefGarmonic(int numAos)
        {

            // Register offset 2 is byte 4 of the block, the float GetAdcChanelSetting stores as
            // Ku1.
            int addr = StartAddrAosSettings + (numAos * LengthOneSetting) + 2;

            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 2, null);
            Single val = 0;
            if (buff != null)
            {
                val = Convert.GetFloat(buff, 0);
            }
            return val;
        }

        public override bool SetKoefGarmonic(int numAos, float val, int numGarmonic = 0)
        {

            // numGarmonic steps two registers at a time from offset 2. The default 0 writes the
            // float GetKoefGarmonic reads, and 1 writes the next one at offset 4.
            ushort addr = (ushort)(StartAddrAosSettings + (numAos * LengthOneSetting) + 2 + (numGarmonic * 2));

            var toSave = Convert.GetDWord(val);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            return (buff != null);
        }

        public override bool SetLeftGranRange(int numAos, int numRange, float val)
        {

            // Range boundaries start at register offset 4 of the channel block, two registers per
            // range; channel 0, range 3 is 0x14E0 + 4 + 6 = 0x14EA.
            ushort addr = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 4 + numRange * 2);
            var toSave = Convert.GetDWord(val);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            return (buff != null);
        }

        // методы работы с коэффициентами масштабирования диапазонов

        public override bool SetKoefKRange(int numAos, int numRange, float val)
        {

            // The K table starts 40 registers (20 floats) after the boundaries, at offset 44.
            ushort addr = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 4 + 40 + numRange * 2);
            var toSave = Convert.GetDWord(val);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            return (buff != null);
        }

        public override bool SetKoefBRange(int numAos, int numRange, float val)
        {

            // The B table starts another 40 registers later, at offset 84.
            ushort addr = (ushort)(StartAddrAosSettings + (numAos) * LengthOneSetting + 4 + 80 + numRange * 2);
            var toSave = Convert.GetDWord(val);
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, addr, toSave.Length, toSave);
            return (buff != null);
        }

        #endregion

        #region AdcChanelsSettings

        public override AdcChanelsSettings[] GetAdcChanelsSettings()
        {
            // One GetAdcChanelSetting call per channel; a channel that fails leaves null in its
            // slot.
            var res = new global::Modbus.ModbusClient.MemoryMapDevice.AdcChanelsSettings[COUNT_ADC];
            for (var i = 0; i < COUNT_ADC; i++)
            {
                res[i] = new global::Modbus.ModbusClient.MemoryMapDevice.AdcChanelsSettings();
                res[i] = GetAdcChanelSetting(i);
            }

            return res;
        }

        public override AdcChanelsSettings GetAdcChanelSetting(int numAos)
        {
            var res = new AdcChanelsSettings();

            int addr = StartAddrAosSettings + (numAos * LengthOneSetting);

            // Reads the first 128 registers of the channel block as two 64-register requests,
            // since Modbus function 3 allows at most 125 registers per request. Both replies must
            // arrive.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, LengthOneSetting / 4, null);
            var buff2 = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)(addr + LengthOneSetting / 4), LengthOneSetting / 4, null);
            if (buff == null || buff2 == null)
            {
                return null;
            }
            // The two replies are joined, first then second, so the byte offsets below can run
            // across the boundary between them.
            var buff3 = new byte[buff.Length + buff2.Length];

            for (var i = 0; i < buff.Length; i++)
            {
                buff3[i] = buff[i];
            }
            for (var i = 0; i < buff2.Length; i++)
            {
                buff3[buff.Length + i] = buff2[i];
            }

            // Bytes 0 and 4 hold the floats that GetKoef and GetKoefGarmonic read singly.
            res.OffsetAdc = Convert.GetFloat(buff3, 0);
            res.Ku1 = Convert.GetFloat(buff3, 4);

            var pos = 0x8;
            var count = res.Ranges.Length;
            // From byte 8 come three tables of count floats each, one after another: boundaries,
            // then K, then B. Range i's B value is at 8 + 4i + 8·count.
            for (var i = 0; i < count; i++)
            {
                res.Ranges[i].LeftGran = Convert.GetFloat(buff3, (pos + i * 4));
                res.Ranges[i].KoefK = Convert.GetFloat(buff3, (pos + i * 4 + (count * 4 * 1)));
                res.Ranges[i].KoefB = Convert.GetFloat(buff3, (pos + i * 4 + (count * 4 * 2)));
            }
            // Skips past the three tables, 12 bytes per range, to the two floats that follow.
            pos += count * 12;


            res.OffsetAdcT = Convert.GetFloat(buff3, (pos));
            pos += 4;

            res.KuT = Convert.GetFloat(buff3, (pos));

            return res;
        }

        public override float GetAdcChanelNumGarmonic(int numAos, int numGarmonic)
        {
            float res = 0;

            int addr = StartAddrAosData + (numAos * LengthOneData);

            byte[] buff;
            // Index 0 reads the float at the very start of the data block, the one
            // GetAdcChanelData stores as constVal.
            if (numGarmonic == 0) //actual value
            {
                buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 2, null);
            }
            else
            {
                // Harmonic n starts 2 + 4(n − 1) registers into the block, so harmonic 1 is at
                // offset 2 (byte 4), the value GetAdcChanelData reads as the first harmonic.
                addr = addr + 2 + (numGarmonic - 1) * 4;
                buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 2, null);
            }
            if (buff != null)
            {
                res = Convert.GetFloat(buff, 0);
            }
            // No reply gives 0.
            return res;
        }

        #endregion

        #region Other settings

        // -- Команда 65 ---------------------------------------
        /// С ее помощью изменяются скорость работы и адрес 
        /// подключения модуля по интерфейсу последовательной
        public override byte[] GetSettingsUsb()
        {
            // User function 65 with the subfunction code in the address field and a one-byte
            // payload of 1; the raw reply is returned.
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_READ_RS485_PARAMETERS;
            var data = new byte[] { 1 };
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, 1, data);
        }

        public override byte[] SetSettingsRs485Usb(byte[] settings)
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_WRITE_RS485_PARAMETERS;
            // The settings bytes pass through unchanged, and the raw reply, or null, goes back to
            // the caller.
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, settings.Length, settings);
        }

        /// <summary>
        /// Проверяет, отвечает ли прошивка устройства
        /// </summary>
        /// <returns></returns>
        public override bool checkIsFirmware()
        {
            uint addr = LengthOneSetting;
            // Any reply to a 64-register read at register 0x100 counts as a responding firmware;
            // the content is not checked.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)(addr), 64, null);
            return buff != null;
        }

        public override bool checkIsFirmwareForTest(int timeWaitResponse_ms)
        {
            uint addr = LengthOneSetting;
            // Same probe, passing the caller's response wait.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)(addr), 64, null, timeWaitResponse_ms);
            return buff != null;
        }

        #endregion

        #endregion

        #region Testing

        /// <summary>
        /// Push the button to start the watchdog test. there is not test state. 
        /// The device will reset in a minute
        /// </summary>
        /// <returns></returns>
        public override bool SetTestWd()
        {
            // 0x8000 sets only the top bit of register 0x127; GetSostTestWd reads that register
            // back raw.
            var dataTest = new ushort[1] { 0x8000 };
            ushort addr = 0x0127;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, dataTest);
            return buff != null;
        }

        public override byte[] GetSostTestWd()
        {
            uint addr = 0x127;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null);
        }


        public override bool SetTestKeyboard(byte timeoutTest = 0x00)
        {
            var dataTest = new ushort[1] { 1 };

            // The low byte is fixed at 1 and the high byte carries timeoutTest, so a timeout of 10
            // gives 0x0A01.
            dataTest[0] |= (ushort)(timeoutTest << 8);

            ushort addr = 0x0125;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, dataTest);
            return buff != null;
        }


        public override byte[] GetSostTestKb()
        {
            // Reads 0x124, one register below the 0x125 that SetTestKeyboard writes, and returns
            // the raw bytes.
            uint addr = 0x124;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null);
        }

        public override byte[] get4toto()
        {
            // Returns the two raw bytes of register 0x1000, or null.
            uint addr = 0x1000;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addr, 1, null);
        }


        /// Чтение твердотельного накопителя --------------------------
        public override byte[] GetDevInfo(byte[] listParam)
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_GET_DEVICE_INFO;
            // listParam is the whole function 65 payload, and its length sets the request size.
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, listParam.Length, listParam);
        }

        /// включает загрузчик процессора!
        public override bool RebootToBootloader()
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_UPDATE_FIRMWARE;
            // Sent with no payload; the reply is not checked, and true is returned.
            modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, 0, null);
            return true;
        }


        /// <summary>
        /// Устанавливает состояние светодиодов при SetVisibility _USER_0 
        /// </summary>
        /// <param name="Sost"></param>
        /// <returns></returns>
        public override bool SetSostDiods(int Sost)
        {
            var dataTest = new ushort[1];
            // Copies Sost into three two-bit fields at bits 0–1, 2–3 and 4–5: Sost 2 gives 2 | 8 |
            // 32 = 0x2A. Values above 3 spill into the next field.
            dataTest[0] = (ushort)(Sost | (Sost << 2) | (Sost << 4));
            ushort addr = 0x0122;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, dataTest);
            return buff != null;
        }

        /// <summary>
        /// Устанавливает состояние определенного светодиода при SetVisibility _COMMON
        /// </summary>
        /// <param name="Sost">новое состояние светодиода</param>
        /// <param name="numSign">номер светодиода</param>
        /// <returns></returns>
        public override bool SetSostDiod(int Sost, int numSign)
        {
            var dataTest = new ushort[1];
            // Only indicator numSign's two-bit field is set, and every other field of 0x122 is
            // written as 0; Sost 1 at numSign 2 gives 0x10.
            dataTest[0] = (ushort)(Sost << (numSign * 2));
            ushort addr = 0x0122;

            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, dataTest);
            return buff != null;
        }

        public override bool SetSostBlinkers(int Sost)
        {
            var dataTest = new ushort[1];
            for (var i = 0; i < COUNT_BLINKERS; i++)
            {
                // Sets the same Sost in bits 0 to COUNT_BLINKERS − 1, so Sost 1 gives 0x7F and
                // Sost 0 clears them all.
                dataTest[0] |= (ushort)(Sost << i);
            }
            ushort addr = 0x0120;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, dataTest);
            return buff != null;
        }

        public override bool SetSostBlinkers(int numBlinker, int Sost)
        {
            var dataTest = new ushort[1];
            // Only bit numBlinker carries Sost. The register is written whole, so the other
            // blinkers get 0.
            dataTest[0] |= (ushort)(Sost << numBlinker);
            ushort addr = 0x0120;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, dataTest);
            return buff != null;
        }
        #endregion

        #region Oscillogramm

        public override FileInfomations OpenFileInf(byte typeOpen, string pathFile)
        {
            // Opens the file through OpenFile and parses the reply as FileInfomations; no reply
            // gives null.
            var buff = OpenFile(typeOpen, pathFile);
            if (buff == null)
                return null;

            return new FileInfomations(buff);
        }

        /// Пуск осциллографа
        public override bool PuskOscill()
        {
            // Register 1 takes command codes, and this method and the command methods below each
            // write one code there.
            uint addr = 0x01;
            var data = new ushort[1];
            data[0] = 0x0001;
            // Any reply counts as success.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data);
            return buff != null;
        }

        public override bool ResetMaxim()
        {
            uint addr = 0x01;
            var data = new ushort[1];
            data[0] = 0x0004;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data);
            return buff != null;
        }

        public override bool RestartDevice()
        {
            uint addr = 0x01;
            var data = new ushort[1];
            data[0] = 0x0005;
            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data);
            return buff != null;
        }

        public override bool DeleteAllOscill()
        {
            uint addr = 0x01;
            var data = new ushort[1];
            data[0] = 6;
            // The reply is not checked, and the method always returns true.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data);
            return true;
        }

        public override bool SaveTableCalibr()
        {
            uint addr = 0x01;
            var data = new ushort[1];
            data[0] = 7;
            // Passes 1500 where checkIsFirmwareForTest passes its response wait in milliseconds.
            // The reply is not checked, and true is returned.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data, 1500);
            return true;
        }

        public override bool RecoveryFactoryTableCalibr()
        {
            uint addr = 0x01;
            var data = new ushort[1];
            data[0] = 8;
            // Same longer wait as SaveTableCalibr, and the reply is likewise not checked.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data, 1500);
            return true;
        }

        public override bool RecoveryDefaultUst()
        {
            uint addr = 0x01;
            var data = new ushort[1];
            data[0] = 9;
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)addr, data.Length, data);
            return true;
        }


        public override ushort? ReadCountOscill()
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_GET_NUMBER_OF_OSCILLOGRAMS;
            // Function 65 with no payload; the first two bytes of the reply form the count.
            var buff = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, 0, null);
            if (buff == null)
                return null;

            return Convert.GetWord(buff, 0);
        }

        public override List<OscillInfomations> GetOscillsList(ushort count, ushort idxBaseOscil)
        {
            var retAr = new List<OscillInfomations>();
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_GET_OSCILLOGRAM_INFO;
            ushort progress = 0;
            // Requests records in batches from idxBaseOscil onward until count records have been
            // parsed. progress advances once per record actually received, so after a short reply
            // the next request starts where the last one stopped.
            while (count > progress)
            {
                ushort startIdx = (ushort)(idxBaseOscil + progress);
                ushort countInf = (ushort)((count - progress) / 10 < 0 ? count % 10 : 10);

                // The payload is four bytes: the start index from Convert.GetByte, then the batch
                // size.
                var buf1 = Convert.GetByte(startIdx);
                var buf2 = Convert.GetByte(countInf);
                var data = new byte[4];
                data[0] = buf1[0];
                data[1] = buf1[1];
                data[2] = buf2[0];
                data[3] = buf2[1];
                var buff = modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, data.Length, data);

                // An empty or missing reply discards everything collected so far and returns null.
                if (buff == null || buff.Length == 0)
                {
                    return null;
                }
                // Each record is 19 bytes, and a trailing partial record is ignored.
                for (var i = 0; i < buff.Length / 19; i++)
                {
                    progress++;
                    retAr.Add(new OscillInfomations(buff, (i * 19)));
                }
            }
            return retAr;
        }

        //FUNKTION65
        public override byte[] OpenFile(byte typeOpen, string pathFile)
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_OPEN_FILE;

            // The payload is the open-type byte, the path in ASCII and a closing zero byte, so
            // "/PRJ/project.bin" (16 characters) gives 18 bytes. Encoding.ASCII sends any
            // non-ASCII character as '?'.
            var fileNameAr = System.Text.Encoding.ASCII.GetBytes(pathFile);
            var openBuff = new byte[1 + fileNameAr.Length + 1];
            openBuff[0] = typeOpen;
            Array.Copy(fileNameAr, 0, openBuff, 1, fileNameAr.Length);
            openBuff[openBuff.Length - 1] = 0;

            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, (ushort)openBuff.Length, openBuff);
        }

        //FUNKTION65
        public override byte[] CloseFile(byte id)
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_CLOSE_FILE;
            // The only payload is the file id taken from the open reply.
            var closeBuff = new byte[1] { id };
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, closeBuff.Length, closeBuff);
        }

        //FUNKTION65
        public override byte[] GetBlockFile(byte id, int offset, byte lenghtData)
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_READ_FILE;
            // A six-byte payload: id, the 4-byte offset from Convert.GetByte, then the byte count.
            var getFileBlockBuff = new byte[6];
            getFileBlockBuff[0] = id; //0 -  READ; 1 - WRITE
            var buf = Convert.GetByte(offset);
            Array.Copy(buf, 0, getFileBlockBuff, 1, buf.Length);
            getFileBlockBuff[5] = lenghtData;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, getFileBlockBuff.Length, getFileBlockBuff);
        }

        public override byte[] GetFile(FileInfomations inf)
        {
            int sizeFile = (int)inf.sizeFile;
            var file = new byte[sizeFile];
            int pos = 0;
            while (pos < sizeFile)
            {
                // Asks for at most 0xF1 = 241 bytes per block, so a 500-byte file is read as 241,
                // 241 and 18 bytes.
                byte dataLength = (sizeFile - pos) / 0xF1 > 0 ? (byte)0xF1 : (byte)((sizeFile - pos) % 0xF1);
                var buff = GetBlockFile(inf.id, pos, dataLength);
                // Any failed block abandons the transfer and returns null.
                if (buff == null || buff.Length == 0)
                    return null;

                var idFile = buff[0];
                var offsetFile = Convert.GetDWord(buff, 1);

                var ost = buff.Length - 5;

                // Data starts at byte 5 of the reply, after the id and the 4-byte offset. pos
                // moves by the requested length, and a reply shorter than 5 + dataLength makes
                // Array.Copy throw.
                Array.Copy(buff, 5, file, pos, dataLength);
                pos += dataLength;
            }
            return file;
        }

        //FUNKTION65
        public override byte[] SetBlockFile(byte id, int offset, byte[] data, int lenghtData)
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_WRITE_FILE;
            // A five-byte header (id, then the 4-byte offset) followed by lenghtData bytes from
            // data.
            var setFileBlockBuff = new byte[5 + lenghtData];
            setFileBlockBuff[0] = id; //0 -  READ; 1 - WRITE
            Array.Copy(Convert.GetByte(offset), 0, setFileBlockBuff, 1, 4);
            Array.Copy(data, 0, setFileBlockBuff, 5, lenghtData);
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, setFileBlockBuff.Length, setFileBlockBuff);
        }


        /// ЗАписывает конфигурацию
        /// 
        public override bool SetFileConfiguration(FileStream fileFk)
        {
            // Opens /PRJ/project.bin with open type 0 and uses the first reply byte as the file id
            // for every later block write and for the close.
            var inf1 = OpenFile(0x00, "/PRJ/project.bin");
            var buff = new byte[235];
            int pos = 0;
            while (pos < fileFk.Length)
            {
                // Sends the stream in 235-byte chunks, each at the offset pos has reached; a
                // 500-byte file goes as 235, 235 and 30 bytes.
                int dataLength = fileFk.Read(buff, 0, 235);
                // Each chunk gets up to three attempts, and a third failure returns false at once.
                for (int i = 3, j = 1; j <= i; j++)
                {
                    if (SetBlockFile(inf1[0], pos, buff, dataLength) != null)
                    {
                        break;
                    }

                    if (j == i)
                    {
                        return false;
                    }
                }

                pos += dataLength;
            }
            // After the last chunk the file is closed and ApplyFileConfig(0) is sent; neither
            // reply is checked.
            CloseFile(inf1[0]);
            ApplyFileConfig();
            return true;
        }

        public override bool SetFileConfiguration(byte[] fileFk)
        {
            // Wraps the array in a stream so the same chunked upload as the FileStream overload
            // applies.
            Stream stream = new MemoryStream(fileFk);
            var inf1 = OpenFile(0x00, "/PRJ/project.bin");
            var buff = new byte[235];
            int pos = 0;
            while (pos < fileFk.Length)
            {
                int dataLength = stream.Read(buff, 0, 235);
                for (int i = 3, j = 1; j <= i; j++)
                {
                    if (SetBlockFile(inf1[0], pos, buff, dataLength) != null)
                    {
                        break;
                    }

                    if (j == i)
                    {
                        return false;
                    }
                }

                pos += dataLength;
            }
            CloseFile(inf1[0]);
            ApplyFileConfig();
            return true;
        }

        public override byte[] ApplyFileConfig(byte typeApply = 0)
        {
            uint addr = (uint)mbuf65_SubfunctionCode.MBUF65_SC_APPLY_PROJECT;
            // A one-byte payload holding the apply type; the default 0 is what
            // SetFileConfiguration sends.
            var data = new byte[] { typeApply };
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, (ushort)addr, data.Length, data);
        }

        #endregion

        #region Test Can

        public override bool SetModeTestCan()
        {
            int reg = 0x2014;
            var data = new ushort[1] { 1 };

            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)reg, 1, data);
            return buff != null;
        }


        public override bool SetSpeedTestCan(ushort numSpeed)
        {
            // numSpeed is written unchanged into register 0x2020.
            int reg = 0x2020;
            var data = new ushort[1];
            data[0] = numSpeed;

            var buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)reg, 1, data);
            return buff != null;
        }

        public override bool ResetModeTestCan()
        {
            // 0x2015 goes to register 1 as a command code, the same register PuskOscill uses. The
            // reply is ignored, and true is returned.
            var data = new ushort[1] { 0x2015 };

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, data);

            return true;
        }


        #endregion

        public override string GetBluetothName()
        {
            var res = "";
            ushort addr = 0x3d0;
            // Reads the six registers SetBluetothName writes; no reply gives the empty string.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 6, null);
            if (buff != null)
            {
                // Swaps the bytes of each register back, as SetBluetothName laid them out, and
                // drops the padding zeros.
                buff = Convert.GetByteModbus(buff);
                // Decodes with Encoding.Default, the encoding SetBluetothName uses.
                res = System.Text.Encoding.Default.GetString(buff, 0, buff.Length).Replace("\0", "");
            }
            return res;
        }

        #region Данные устройства

        public override DevData GetDeviceData()
        {
            // Reads 64 registers from ADDR_ID_DEVICE, passing 1000 and 2 after the data, then
            // hands the bytes, the active port and the Modbus address to GetDeviceDataFromBuff.
            var buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)ADDR_ID_DEVICE, 64, null, 1000, 2);
            return GetDeviceDataFromBuff(buff, modbusTransport.SerialPortActive, modbusTransport.AddrMb);
        }

        public override DevData GetDeviceDataFromBuff(byte[] buff, ITransport transport, uint addrMb)
        {
            IrisDevData res = null;
            // Needs a reply of at least 40 bytes and a transport; otherwise null is returned.
            if (buff != null && transport != null && buff.Length >= 40)
            {
                res = new IrisDevData();
                res.Id = IdDevice;
                res.Name = NAME_DEVICE;
                res.AddrMb = addrMb;
                // Port details are filled only for serial transports; other transports leave them
                // at their defaults.
                if (transport.Type == TransportType.Serial)
                {
                    var serialTransport = transport as SerialTransport;
                    res.PortName = serialTransport.serialPort.PortName;
                    res.Baudrate = serialTransport.serialPort.BaudRate;
                    res.Parity = (int)serialTransport.serialPort.Parity;
                    res.StopBit = (int)serialTransport.serialPort.StopBits;
                }
                // Bytes 2–5 come from register ADDR_ID_DEVICE + 1, the same register GetSerialNum
                // reads.
                res.SerialNum = Convert.GetDWord(buff, 2);
                // A second round of requests on the same transport and address fetches the nominal
                // values. If it fails, the record is still returned with those fields at their
                // defaults.
                var settings = GetFastSettings(ref transport, addrMb);
                if (settings != null)
                {
                    res.U1n = settings[(int)IvaIdUst.IVA_ID_SET_U1n];
                    res.U2n = settings[(int)IvaIdUst.IVA_ID_SET_U2n];
                    res.I1n = settings[(int)IvaIdUst.IVA_ID_SET_I1n];
                    res.I2n = settings[(int)IvaIdUst.IVA_ID_SET_I2n];
                    res.ModeView = settings[(int)IvaIdUst.IVA_ID_SET_md];
                }
            }
            return res;
        }

        #endregion
    };

}
