using Modbus.ModbusClient;
using Modbus.ModbusClient.MemoryMapDevice;
using System;
using System.IO;
using System.Text;
using Modbus.Utility;
using NLog;
using Convert = Modbus.Utility.Convert;

namespace Modbus.MemoryMap.MemoryMapDevice {
    public class MMLutik : MMBaseDevice {
        private const int StartAddrAosData = 0x1100;
        private const int LengthOneData = 96;
        private const int StartAddrAosSettings = 0x14E0;
        private const int LengthOneSetting = 0x80;

        public MMLutik() {
            idDevice_ = 0;
        }

        #region ustForMemoryMap

        public override IUst IvaUst {
            get {
                return Ust.Instance;
            }
        }

        #endregion

        #region getters
        public override string NAME_DEVICE {
            get {
                return "Лютик";
            }
        }
        /// <summary>
        /// количество  макстимальное мигалок 
        /// </summary>
        public override int COUNT_BLINKERS {
            get {
                return 7;
            }
        }

        /// <summary>
        /// количество макстимальное каналов аос
        /// </summary>
        public override int COUNT_ADC {
            get {
                return 12;
            }
        }

        /// <summary>
        /// количество макстимальное входных сигналов
        /// </summary>
        public override int COUNT_DI {
            get {
                return 4;
            }
        }

        /// <summary>
        /// количество макстимальное выходных сигналов
        /// </summary>
        public override int COUNT_DO {
            get {
                return 4;
            }
        }

        /// <summary>
        /// количество макстимальное ботов
        /// </summary>
        public override int COUNT_BOS {
            get {
                return 11;
            }
        }

        /// <summary>
        /// количество макстимальное диодов
        /// </summary>
        public override int COUNT_DIODS {
            get {
                return 6;
            }
        }

        public override int COUNT_BIS {
            get {
                return 24;
            }
        }

        public override int COUNT_SIGN_DIAG {
            get {
                return 17;
            }
        }
        #endregion getters

        #region данные с УСО

        #region информация о устройстве

        public override DateTime GetDateTime() {

            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0108, 8);
            if(res == null)
                return new DateTime();

            // The reply is read back to front: byte 15 down to byte 0 holds eight big-endian
            // words, year in bytes 14-15. The first data byte follows the byte count, so the
            // response here starts at the data.
            int offset = 15;
            int year = res[offset - 1] << 8 | res[offset];
            offset -= 2;
            int mounth = res[offset - 1] << 8 | res[offset];
            offset -= 2;
            int day = res[offset - 1] << 8 | res[offset];
            // This step is 4 rather than 2 because one word between day and hour is skipped. Hour
            // comes from bytes 4-5, minute from 2-3, second from 0-1, and the millisecond word
            // sits at bytes -2..-1.
            offset -= 4;
            int hour = res[offset - 1] << 8 | res[offset];
            offset -= 2;
            int minute = res[offset - 1] << 8 | res[offset];
            offset -= 2;
            int sec = res[offset - 1] << 8 | res[offset];
            offset -= 2;
            // With offset at 1 here, res[offset - 1] reads index 0. An unset clock reports a year,
            // month or day of zero, which the DateTime constructor refuses, so it reads as no time.
            int ms = res[offset - 1] << 8 | res[offset];
            if(year == 0 || mounth == 0 || day == 0)
                return new DateTime();
            return new DateTime(year, mounth, day, hour, minute, sec, ms);
        }
        #endregion информация о устройстве

        #region дискретные данные
        public override Boolean[] GetSignalssSelfDiagnostic() {

            ushort addr = 0x0390;
            byte[] res = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 2);
            if(res == null)
                return null;
            var ret = new Boolean[COUNT_SIGN_DIAG];
            int x = 0;// счетчик битов
            int y = 0;// счетчик реальных сигналов
            for(; y < COUNT_SIGN_DIAG; x++) {
                var numByte = x / 8;
                // This swaps the two bytes of each register, so bit 0..7 of a word is read from
                // the low byte, which comes second on the wire. For example, bit x = 2 sits in
                // byte 1 and bit x = 12 in byte 0.
                numByte = numByte % 2 == 1 ? (numByte - 1) : (numByte + 1);
                // Bits 3, 4, 9, 10 and 11 are not signals. They are skipped without advancing y,
                // so 22 bits cover the 17 outputs, and the two registers read (32 bits) are
                // enough.
                if(x == 3 || x == 4 || x == 9 || x == 10 || x == 11)
                    continue;
                else {
                    ret[y] = (res[numByte] & (1 << x % 8)) > 0;
                    y++;
                }
            }
            return ret;
        }

        /// <summary>
        /// получить состояние дискретных входов
        /// </summary> 
        public override bool[] GetDI() {
            bool[] res = new bool[COUNT_DI];
            int addr = 0x0130;
            byte[] response = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS,
                 (ushort)addr, (int)(Math.Ceiling((double)COUNT_DI / 16)));

            if(response == null)
                return null;
            for(int x = 0; x < COUNT_DI; x++) {
                // Only byte 1 is read, which is the low byte of the single big-endian register.
                // The four inputs are therefore bits 0..3 of the low byte.
                res[x] = (response[1] & (1 << x)) > 0;
            }
            return res;
        }
        /// <summary>
        /// получить состояние дискретных выходов
        /// </summary>
        public override bool[] GetDO() {
            bool[] res = new bool[COUNT_DO];
            int addr = 0x0134;
            byte[] response = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS,
                 (ushort)addr, (int)(Math.Ceiling((double)COUNT_DO / 16)));
            if(response == null)
                return null;
            // Bit x of the register, as SetDo writes it: the low byte comes second on the wire.
            response = Convert.GetByteModbus(response);
            for(int x = 0; x < COUNT_DO; x++) {
                int numByte = x / 8;
                res[x] = (response[numByte] & (1 << (x % 8))) > 0;
            }
            return res;
        }
        /// <summary>
        /// установить состояние дискретных выходов
        /// </summary>
        /// <param name="numDo">номер дискретного выхода</param>
        /// <param name="val">какое состояние выставить</param>
        public override void SetDo(int numDo, bool val) {
            // numDo / 16 is already integer division, so the floor has no effect. For numDo 0..15
            // the array has one word, and for numDo 16..31 it also has one word, indexed at numDo
            // / 16 = 1.
            double numWords = Math.Floor((double)(numDo / 16));
            ushort[] data = new ushort[(int)(numWords == 0 ? 1 : numWords)];
            // The register written is 0x0134, the same word that GetDO and GetBOS read. It is read
            // first and only this bit is changed, so the other outputs keep their state.
            byte[] cur = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x0134, 1);
            if(cur == null)
                return;
            data[numDo / 16] = (ushort)(cur[0] << 8 | cur[1]);
            if(val)
                data[numDo / 16] |= (ushort)(1 << (numDo % 16));
            else
                data[numDo / 16] &= (ushort)~(1 << (numDo % 16));
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER,
                   0x0134, data.Length, data);
        }
        #endregion дискретные данные

        #region аналоговые данные

        #region аос первичное

        public override float GetAOSAdc(int numAos) {
            // Each primary channel takes two registers (4 bytes), so the channel stride is 4 words
            // apart. For example, channel 3 is at 0x021C + 12 = 0x0228.
            int adr = 0x021C + numAos * 4;
            byte[] buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS,
                (ushort)adr, 2);
            if(buf == null)
                return 0;
            // This swaps the bytes inside each of the two registers, turning big-endian words into
            // the little-endian order that BitConverter expects on x86. The word order itself is
            // kept, so the low word comes first.
            for(int x = 0; x < 2; x++) {
                int indx = x * 2;
                byte tmp = buf[indx];
                buf[indx] = buf[indx + 1];
                buf[indx + 1] = tmp;
            }

            return BitConverter.ToSingle(buf, 0);

        }

        /// <summary>
        /// получить АЦП на текущий момент времени
        /// </summary>
        /// <returns></returns>
        public override float[] GetAOSAdc() {
            var ainfs = new float[COUNT_ADC];
            for(int x = 0; x < COUNT_ADC; x++)
                ainfs[x] = GetAOSAdc(x);
            return ainfs;
        }

        #endregion аос первичное

        #region аос вторичное

        public override float GetAOSSecondary(int numAos) {

            // This uses the same layout as the primary values, four registers per channel starting
            // at 0x0260. Channel 11 ends at 0x0260 + 44 + 2.
            int adr = 0x0260 + numAos * 4;
            byte[] buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS,
                (ushort)adr, 2);
            if(buf == null)
                return 0;
            for(int x = 0; x < 2; x++) {
                int indx = x * 2;
                byte tmp = buf[indx];
                buf[indx] = buf[indx + 1];
                buf[indx + 1] = tmp;
            }
            return BitConverter.ToSingle(buf, 0);
        }

        /// <summary>
        /// получить АЦП на текущий момент времени
        /// </summary>
        /// <returns></returns>
        public override float[] GetAOSSecondary() {
            var ainfs = new float[COUNT_ADC];
            for(int x = 0; x < COUNT_ADC; x++)
                ainfs[x] = GetAOSSecondary(x);
            return ainfs;
        }
        #endregion аос вторичное

        #region прочее

        /// <summary>
        /// получить сиголы бинарных выходов на текущий момент времени
        /// </summary>
        /// <returns></returns>
        public override bool[] GetBOS() {
            bool[] res = new bool[COUNT_BOS];
            int addr = 0x0134;
            byte[] response = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS,
                 (ushort)addr, (int)(Math.Ceiling((double)COUNT_BOS / 16)));
            if(response == null)
                return null;
            // The output word that SetDo writes: bit x of the register.
            response = Convert.GetByteModbus(response);
            for(int x = 0; x < COUNT_BOS; x++) {
                int numByte = x / 8;
                res[x] = (response[numByte] & (1 << (x % 8))) > 0;
            }
            return res;
        }

        /// <summary>
        /// получить сигналы диодов на текущий момент времени
        /// </summary>
        /// <returns></returns>
        public override bool[] GetDiods() {
            bool[] res = new bool[COUNT_DIODS];
            // The diode word follows right after the output word at 0x0134. 0x0136 lies between
            // the diodes and the inputs and is never read here.
            int addr = 0x0135;
            byte[] response = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS,
                 (ushort)addr, (int)(Math.Ceiling((double)COUNT_DIODS / 16)));
            if(response == null)
                return null;
            for(int x = 0; x < COUNT_DIODS; x++) {
                int numByte = x / 8;
                res[x] = (response[numByte] & (1 << (x % 8))) > 0;
            }
            return res;
        }

        /// <summary>
        /// получить бинарные входные сигналы на текущий момент времени
        /// </summary>
        /// <returns></returns>
        public override bool[] GetBIS() {
            bool[] res = new bool[COUNT_BIS];
            int addr = 0x0137;
            byte[] response = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS,
                 (ushort)addr, (int)(Math.Ceiling((double)COUNT_BIS / 16)));
            if(response == null)
                return null;
            for(int x = 0; x < COUNT_BIS; x++) {
                int numByte = x / 8;
                res[x] = (response[numByte] & (1 << (x % 8))) > 0;
            }
            return res;
        }

        #endregion
        #endregion аналоговые данные

        #endregion данные с УСО

        #region каналы аос
        #region получить

        public override AdcChanelsData[] GetAdcChanelsData() {
            var res = new AdcChanelsData[COUNT_ADC];
            for(int x = 0; x < COUNT_ADC; x++) {
                res[x] = new AdcChanelsData();
                // The AdcChanelsData created on the line above is replaced at once by the returned
                // instance.
                res[x] = GetAdcChanelData(x);
            }
            return res;
        }

        public override AdcChanelsData GetAdcChanelData(int numAos) {
            AdcChanelsData adcChanel = new AdcChanelsData();
            // Each channel's data block is 96 registers long. Channel 2 starts at 0x1100 + 192 =
            // 0x11C0.
            int adr = StartAddrAosData + numAos * LengthOneData;
            byte[] buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)adr, LengthOneData);
            if(buf == null)
                return null;
            adcChanel.constVal = Convert.GetFloat(buf, 0);
            Garmonica garm=new Garmonica();
            garm.curVal = Convert.GetFloat(buf, 4);
            garm.ugol = Convert.GetFloat(buf, 8);
            // Only the first harmonic slot is filled. garmonicas must already be allocated with at
            // least one element by AdcChanelsData.
            adcChanel.garmonicas[0]= garm;

            return adcChanel;
        }

        #endregion получить

        #region Записать

        public override bool SetKoef(int numAos, float val) {
            // This writes the first two registers of the channel's settings block, which are 128
            // registers per channel. The same float is read back as OffsetAdc in
            // GetAdcChanelSetting.
            ushort adr = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting);
            ushort[] koef = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, adr, koef.Length, koef) != null;
        }

        public override float GetKoefGarmonic(int numAos) {
            // This reads the float two registers into the settings block, the slot SetKoefGarmonic
            // writes when numGarmonic is 0.
            int adr = StartAddrAosSettings + numAos * LengthOneSetting + 2;
            byte[] buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)adr, 2);
            float res = 0;
            if(buf != null)
                res = Convert.GetFloat(buf, 0);
            return res;
        }

        public override bool SetKoefGarmonic(int numAos, float val, int numGarmonic = 0) {
            // Each harmonic coefficient takes two registers after the first float. Channel 1,
            // harmonic 2 is at 0x14E0 + 0x80 + 2 + 4 = 0x1566.
            ushort adr = (ushort)(StartAddrAosSettings + numAos * LengthOneSetting + 2 + numGarmonic * 2);
            ushort[] koef = Convert.GetDWord(val);
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, adr, koef.Length, koef) != null;
        }
        #endregion Записать

        #region каналы аос-УСТАВКИ

        public override AdcChanelsSettings[] GetAdcChanelsSettings() {
            var res = new AdcChanelsSettings[COUNT_ADC];
            for(int x = 0; x < COUNT_ADC; x++) {
                res[x] = new AdcChanelsSettings();
                res[x] = GetAdcChanelSetting(x);
            }
            return res;
        }

        public override AdcChanelsSettings GetAdcChanelSetting(int numAos) {
            AdcChanelsSettings adcChanel = new AdcChanelsSettings();
            int adr = StartAddrAosSettings + numAos * LengthOneSetting;
            // This reads all 128 registers of the block, but only the first 8 bytes are decoded.
            byte[] buf = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)adr, LengthOneSetting);
            if(buf == null)
                return null;
            // Floats in the order SetKoef/SetKoefGarmonic write them.
            adcChanel.OffsetAdc = Convert.GetFloat(buf, 0);
            adcChanel.Ku1 = Convert.GetFloat(buf, 4);
            return adcChanel;
        }

        public override float GetAdcChanelNumGarmonic(int numAos, int numGarmonic) {
            float res = 0;
            int adr = StartAddrAosData + numAos * LengthOneData;
            byte[] buf;
            // Harmonic 0 is the constant component at the start of the data block. Harmonic n is
            // at +2 + (n-1)*4, so each harmonic holds a value and an angle float. For example, n =
            // 1 gives +2 and n = 2 gives +6, matching curVal at byte offset 4.
            if(numGarmonic == 0)
                buf =
                modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)adr, 2);
            else {
                adr = adr + 2 + (numGarmonic - 1) * 4;
                buf =
                 modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)adr, 2);
            }
            if(buf != null)
                res = Convert.GetFloat(buf, 0);
            return res;
        }
        #endregion каналы аос-УСТАВКИ
        #endregion каналы аос

        #region общие настройки УСО
        /// <summary>
        /// получить настройки
        /// </summary>
        /// <returns></returns>
        public override byte[] GetSettingsRs485() {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_READ_RS485_PARAMETERS;
            byte[] address = new byte[1];
            // The one-byte argument picks the interface: 0 for RS-485 and 1 for USB, both under
            // command 0xFA.
            address[0] = 0;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65,
                command, 1, address);
        }

        public override byte[] GetSettingsUsb() {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_READ_RS485_PARAMETERS;
            byte[] address = new byte[1];
            address[0] = 1;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65,
                command, 1, address);
        }

        public override byte[] SetSettingsRs485Usb(byte[] settings) {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_WRITE_RS485_PARAMETERS;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65,
                command, settings.Length, settings);
        }
        #endregion общие настройки УСО

        #region методы не изменяющие состояние прибора
        /// <summary>
        /// Проверка наличия прошивки УСО
        /// </summary>
        /// <returns></returns>
        public override bool checkIsFirmware() {
            // Firmware is taken to be present if the unit answers this 64-register read at all.
            // The content is ignored.
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 64) != null;
        }
        /// <summary>
        /// Проверка наличия прошивки УСО
        /// </summary>
        /// <returns></returns>
        public override bool checkIsFirmwareForTest(int timeWaitResponse_ms) {
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 64, null, timeWaitResponse_ms) != null;
        }

        /// <summary>
        /// выдать сигнал диагностики WD
        /// </summary>
        public override bool SetTestWd() {
            // Bit 15 of register 0x0127 starts the watchdog test.
            var data = new ushort[1]; data[0] = 0x8000;
            ushort addr = 0x0127;
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }
        /// <summary>
        /// получить состояние сигнала диагностики WD
        /// 0 - нет сигнала 
        /// 1 - есть сигнал 
        /// </summary>
        /// <returns></returns>
        public override byte[] GetSostTestWd() {
            ushort addr = 0x0127;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1);
        }

        /// <summary>
        /// выдать сигнал диагностики клавиатуры
        /// </summary>
        /// <param name="timeoutTest">время до окончания теста клавиатуры (0 - время не устанавливать от 1 до 60) </param>
        public override bool SetTestKeyboard(byte timeoutTest = 0) {
            var data = new ushort[1]; data[0] = 1;
            // The low byte is the start flag 1 and the high byte is the timeout. For example,
            // timeoutTest 30 gives 0x1E01.
            data[0] |= (ushort)(timeoutTest << 8);
            ushort addr = 0x0125;
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }
        /// <summary>
        /// получить состояние сигнала диагностики Keyboard
        /// </summary>
        /// <returns></returns>
        public override byte[] GetSostTestKb() {
            // The status is read from 0x0124, while the test is started through 0x0125.
            ushort addr = 0x0124;

            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1);
        }

        /// <summary>
        /// Узнать версию устройства
        /// </summary>
        public override byte[] get4toto() {
            ushort addr = 0x1000;
            return modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, addr, 1);

        }
        /// <summary>
        /// Узнать информацию о устройствк
        /// </summary>
        /// <param name="listParam">
        /// бит 0 - версия и дата прошивки
        /// бит 1 - номер серии устройства
        /// бит 2 - тип модуля
        /// бит 3 - коды модуля 
        /// бит 4 - время работы
        /// 4 бит соответственно 4 параметр
        /// </param>
        /// <returns></returns>
        public override byte[] GetDevInfo(byte[] listParam) {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_GET_DEVICE_INFO;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, command, listParam.Length, listParam);
        }
        #endregion

        #region методы выдачи настройки изменяющие состояние прибора

        public override bool RebootToBootloader() {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_UPDATE_FIRMWARE;
            // The reply is ignored and true is always returned, because the unit may leave the
            // protocol before answering.
            modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, command, 0, null);
            return true;
        }

        /// <summary>
        /// установить все диоды в заданное состояние
        /// </summary>
        /// <param name="Sost">состояние 0 – выключить; 1 – зеленый; 2- красный; 3- красный + зелёный</param>
        public override bool SetSostDiods(int Sost) {
            ushort addr = 0x0122;
            var data = new ushort[1];
            // All three diode fields get the same two-bit state. For example, Sost 2 gives
            // 0b101010 = 0x2A. Sost must be between 0 and 3 or it spills into the next field.
            data[0] = (ushort)(Sost | (Sost << 2) | (Sost << 4));
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }


        /// <summary>
        /// установить диод в заданное состояние
        /// </summary>
        /// <param name="Sost">состояние 0 – выключить; 1 – зеленый; 2- красный; 3- красный + зелёный</param>
        public override bool SetSostDiod(int Sost, int numSign) {
            ushort addr = 0x0122;
            var data = new ushort[1];
            // This writes the whole register, so every other diode in it is switched off. numSign
            // 2 with Sost 3 gives 0x30.
            data[0] = ((ushort)(Sost << (numSign * 2)));
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }


        /// <summary>
        /// установить все световые сигналы в заданное состояние
        /// </summary>
        /// <param name="Sost">0 – выключить, 1 – включить</param>
        public override bool SetSostBlinkers(int Sost) {
            ushort addr = 0x0120;
            var data = new ushort[1];
            for(int x = 0; x < COUNT_BLINKERS; x++) {
                // With Sost 1 this sets bits 0..6, giving 0x7F. Other values of Sost overlap their
                // shifted copies.
                data[0] |= ((ushort)(Sost << x));
            }
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }


        /// <summary>
        /// установить световой сигнал в заданное состояние
        /// </summary>
        /// <param name="Sost">0 – выключить, 1 – включить</param>
        public override bool SetSostBlinkers(int numBlinker, int Sost) {
            ushort addr = 0x0120;
            var data = new ushort[1];
            // As with the diodes, the whole register is overwritten and the other blinkers are
            // cleared.
            data[0] |= ((ushort)(Sost << numBlinker));
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }
        #endregion методы выдачи настройки изменяющие состояние прибора

        #region работа с файлом индивидуальных настроек
        public override byte[] OpenFile(byte typeOpen, string pathFile) {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_OPEN_FILE;
            byte[] tArr = System.Text.Encoding.ASCII.GetBytes(pathFile);
            // The layout is the open-mode byte, then the ASCII path, then a terminating zero byte.
            var data = new byte[1 + tArr.Length + 1];
            data[0] = typeOpen;
            Array.Copy(tArr, 0, data, 1, tArr.Length);
            data[data.Length - 1] = 0;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, command, data.Length, data);
        }

        public override byte[] CloseFile(byte id) {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_CLOSE_FILE;
            var data = new byte[1];
            data[0] = id;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, command, data.Length, data);
        }

        public override byte[] SetBlockFile(byte id, int offset, byte[] data, int lenghtData) {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_WRITE_FILE;
            var txData = new byte[1 + 4 + lenghtData];
            txData[0] = id;
            // The offset takes four bytes after the file id, in the order Convert.GetByte
            // produces.
            Array.Copy(Convert.GetByte(offset), 0, txData, 1, 4);
            Array.Copy(data, 0, txData, 1 + 4, lenghtData);
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, command, txData.Length, txData);
        }

        public override bool SetFileConfiguration(FileStream fileFk) {
            // The first byte of the reply is used as the file id. If the open fails, nothing is sent.
            var fileId = OpenFile(0/*write*/, "/PRJ/project.bin");
            if(fileId == null)
                return false;
            var data = new byte[235];
            int offset = 0;
            while(offset < fileFk.Length) {
                // Blocks are at most 235 bytes, and only lenghtRead bytes are sent, so the last
                // partial block does not carry stale data.
                int lenghtRead = fileFk.Read(data, 0, 235);
                // Each block is tried up to three times. After the third failure the method
                // returns false without closing the file.
                for(int x = 1; x <= 3; x++) {
                    if(SetBlockFile(fileId[0], offset, data, lenghtRead) != null)
                        break;
                    else if(x == 3)
                        return false;
                }
                offset += lenghtRead;
            }
            CloseFile(fileId[0]);
            // The configuration is applied only after the file is closed, and the replies of both
            // calls are ignored.
            ApplyFileConfig();
            return true;
        }
        public override bool SetFileConfiguration(byte[] fileFk) {
            // This works the same way as the FileStream overload, but reads from the byte array,
            // and the loop ends on the array length.
            Stream stream = new MemoryStream(fileFk);
            var fileId = OpenFile(0/*write*/, "/PRJ/project.bin");
            if(fileId == null)
                return false;
            var data = new byte[235];
            int offset = 0;
            while(offset < fileFk.Length) {
                int lenghtRead = stream.Read(data, 0, 235);
                for(int x = 1; x <= 3; x++) {
                    if(SetBlockFile(fileId[0], offset, data, lenghtRead) != null)
                        break;
                    else if(x == 3)
                        return false;
                }
                offset += lenghtRead;
            }
            CloseFile(fileId[0]);
            ApplyFileConfig();
            return true;
        }
        public override byte[] ApplyFileConfig(byte typeApply = 0) {
            ushort command = (ushort)mbuf65_SubfunctionCode.MBUF65_SC_APPLY_PROJECT;
            var data = new byte[1];
            data[0] = typeApply;
            return modbusTransport.SendRequest_fun65(MB_Functions.MB_USER_FUNCTION_65, command, data.Length, data);
        }
        #endregion работа с файлом индивидуальных настроек

        #region тестовые функции
        public override bool SetModeTestCan() {
            var data = new ushort[1]; data[0] = (1);
            ushort addr = 0x2014;
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }

        public override bool SetSpeedTestCan(ushort numSpeed) {
            var data = new ushort[1]; data[0] = (numSpeed);
            ushort addr = 0x2020;
            return modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addr, 1, data) != null;
        }

        public override bool ResetModeTestCan() {
            var data = new ushort[1]; data[0] = (0x2015);
            // Test mode is left by writing 0x2015 into register 1, not by clearing 0x2014. The
            // reply is ignored.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x0001, 1, data);
            return true;

        }
        #endregion тестовые функции

        /// <summary>
        /// Класс, содержащий настройки для УСО "Лютик" (соответствующее меню программы ФК)
        /// </summary> 
        public class Ust : IUst {
            /// <summary>
            /// The instance is created eagerly, so the null check in Instance never runs and there
            /// is no locking.
            /// </summary>
            protected static Ust _model = new Ust();

            #region id устьавок

            public static IvaIdUst[] s_pSETTINGS_0x0300_0x030E ={
            IvaIdUst.IVA_ID_SET_SYS_RS485	,//		# 0х300
			IvaIdUst.IVA_ID_SET_SYS_COLOR,	//# 0х308
			IvaIdUst.IVA_ID_SET_SYS_OSC,	//#  период сохранения в перенежартсноую осциллографирования		(0.5 / 1.0 / 2.0 / 5.0 / 10.0 / 20.0 - в примерах / периодах)	# 0х309
			IvaIdUst.IVA_ID_SET_SYS_time_bt,	//# Время разрешения аварийного отключения кнопкой		(0.5...5 - в секундах)	# 0х30А
			IvaIdUst.IVA_ID_SET_SYS_time_2,	//# Время набора номера voip вызова		(0.5…5 – в секундах)	# 0х30В
			IvaIdUst.IVA_ID_SET_SYS_time_lpress,//# Время срабатывания функционального меню энкодера	(0... 165535)	# 0х30С

			IvaIdUst.IVA_ID_SET_SYS_time_dbl,	//# задержка выключения подсветки		(0…4800 - в минутах, сек * 60)	# 0х30D
			IvaIdUst.IVA_ID_SET_SYS_time_dbl2,//# задержка выключения подсветки при USB подключении	(0…4800 - в минутах)	# 0х30Е
			IvaIdUst.IVA_ID_SET_SYS_time_dvr,	//# задержка включения функции регистратор при авторизации		(0…4800 - в минутах)	# 0х30F
			IvaIdUst.IVA_ID_SET_SYS_time_r1,	//# таймаут неактивности для страниц вторичных 1		(0…4800 - в минутах) # 0х310
			IvaIdUst.IVA_ID_SET_SYS_time_r2,	//# таймаут неактивности для страниц вторичных 2		(0…4800 - в минутах) # 0х311
			IvaIdUst.IVA_ID_SET_SYS_DGs,	//# приоритетная настройка со счетчика sd_age		(0.. 65535 - в минутах)	# 0х312
			IvaIdUst.IVA_ID_SET_SYS_DGt,	//# приоритетная настройка со счетчика time_age		(0… 165535)	# 0х313
			IvaIdUst.IVA_ID_SET_tn,	//# температура нагревателя	(-40…85 - в градусах)	# 0х314
			IvaIdUst.IVA_ID_SET_tt	//# температура термопары		(500…15000 - в градусах)	# 0х315
			}; //0x031A 

            public static IvaIdUst[] s_pSETTINGS_0x0311_0x0328 ={
			IvaIdUst.IVA_ID_SET_U2n,	//# Uном1000= 2			(1… 40000)	# 0х316
			IvaIdUst.IVA_ID_SET_U2nd,	//# доп. U200				(0…1)	# 0х317

			IvaIdUst.IVA_ID_SET_I1n,	//# InomI=1, InomU=2			(0… 9999)	# 0х318
			IvaIdUst.IVA_ID_SET_I2n,	//# InomI=2, InomU=1			(0… 9999)	# 0х319

			IvaIdUst.IVA_ID_SET_pwd,	//# порог замера мощности		(0…3)	# 0х31A
			IvaIdUst.IVA_ID_SET_md,	//# входное приращение 3I0		(0…65536)	# 0х31B
			IvaIdUst.IVA_ID_SET_dP,	//# входное приращение P		(0…65536)	# 0х31C
			IvaIdUst.IVA_ID_SET_f,	//# выбор частоты для щита		(0…1)	# 0х31D
			IvaIdUst.IVA_ID_SET_m,	//# переход одна фаза — три фазы		(0…3)	# 0х31E
			IvaIdUst.IVA_ID_SET_k,	//# кол-во выводов на одну фазу		(0…2)	# 0х31F

			IvaIdUst.IVA_ID_SET_auto,	//# включить тестирование с автоматическим переключением		(0…1)	# 0х320
			//# ManualConstantTEST=0, AutoConstantTEST=1		
			IvaIdUst.IVA_ID_SET_dummy,	//# в тесте только сигналы без токов		(0…2)	# 0х321
            //# TestToSignal=0, TestToSignalAndI=1, Test2To2=2
			IvaIdUst.IVA_ID_SET_OSCt_a,	//# позиция энкодера авария		(0…65535)	# 0х322
			IvaIdUst.IVA_ID_SET_OSCt,	//# позиция энкодера предаварийная		(0…65535)	# 0х323

			IvaIdUst.IVA_ID_SET_DSP,	//# mzmin	(0…65535)	# 0х324
			IvaIdUst.IVA_ID_SET_zero,	//# нуль сравнения	(0…65535)	# 0х325
			IvaIdUst.IVA_ID_SET_update,	//# скорость изменения		(0…65535)	# 0х326
			IvaIdUst.IVA_ID_SET_hyst,	//# гистерезис		(0…65535)	# 0х327
			IvaIdUst.IVA_ID_SET_bright,	//# яркость подсветки		(0…65535)	# 0х328
			IvaIdUst.IVA_ID_SET_tau,	//# постоянная времени		(0…65535)	# 0х329
			IvaIdUst.IVA_ID_SET_OSCd,	//# Вид картинки		(0…65535)	# 0х32А
			IvaIdUst.IVA_ID_SET_OSCch,	//# Число каналов		(0…65535)	# 0х32В
			IvaIdUst.IVA_ID_SET_Iinv,	//# Инвертировать АЦП		(0…65535)	# 0х32C
			IvaIdUst.IVA_ID_SET_tn_type	//# тип датчика температуры		(0…65535)	# 0х32D


				}; //0x0328 

            public static IvaIdUst[] s_pSETTINGS_0x0330_0x0338 ={
			IvaIdUst.IVA_ID_SET_d_m,	// # режим прибора		(0… 65 535)	# 0х330

			IvaIdUst.IVA_ID_SET_d_c,	// # число измерений 		(0… 65 535)	# 0х331
			IvaIdUst.IVA_ID_SET_d_ic1,	// # добавка Iн.уск.		(0… 65 535)	# 0х332
			IvaIdUst.IVA_ID_SET_d_ic2,	//# добавка Iн.торм.		(0… 65 535)	# 0х333
			IvaIdUst.IVA_ID_SET_d_ic3,	//# добавка Iд.			(0… 65 535)	# 0х334
			IvaIdUst.IVA_ID_SET_dummy,	// # добавка Iопр		(0… 65 535)	# 0х335
			IvaIdUst.IVA_ID_SET_dummy,	//# --		(0… 65 535)	# 0х336

			IvaIdUst.IVA_ID_SET_i_stp1,	//# h1			(0… 65 535)	# 0х337
			IvaIdUst.IVA_ID_SET_i_stp2	//# h2		(0… 65 535)	# 0х338

			}; //0x0338 

            public static IvaIdUst[] s_pSETTINGS_0x033C_0x0344 ={

			IvaIdUst.IVA_ID_SET_u_stp1,	// # h1			(0… 65 535)	# 0х33C
			IvaIdUst.IVA_ID_SET_u_stp2,	// # h1			(0… 65 535)	# 0х33D
			IvaIdUst.IVA_ID_SET_u_stp3,	// # h1			(0… 65 535)	# 0х33E
			IvaIdUst.IVA_ID_SET_u_stp4,	// # h1			(0… 65 535)	# 0х33F

			IvaIdUst.IVA_ID_SET_d_uc1,	// # число опыту			(0… 65 535)	# 0х340
			IvaIdUst.IVA_ID_SET_d_uc2,	//# таймаут			(0… 65 535)	# 0х341
			IvaIdUst.IVA_ID_SET_d_uc3,	//# кол-во сбоев			(0… 65 535)	# 0х342
			IvaIdUst.IVA_ID_SET_d_uc4,	//# Скорость Общее			(0… 65 535)	# 0х343
			IvaIdUst.IVA_ID_SET_d_uc5	//# Скорость опыт			(0… 65 535)	# 0х344

			};

            public static IvaIdUst[] s_pSETTINGS_0x0345_0x034D ={
			IvaIdUst.IVA_ID_SET_prot_60870_5_101,   //# выбор протокола эксперт (0 extended, 1 standart)	(0, - - - 0xffff)	# 0х345
            IvaIdUst.IVA_ID_SET_chAd,   //# Адрес линии					(0x1, - - -0xfffe)	# 0х346
            IvaIdUst.IVA_ID_SET_asduAd,	//# Адрес ASDU					(0x1, - - -0xfffe)	# 0х347
            IvaIdUst.IVA_ID_SET_chL,   //# Размер адреса линии				(2,3)		# 0х348
            IvaIdUst.IVA_ID_SET_asduL,	//# Размер адреса ASDU				(1,2)		# 0х349
            IvaIdUst.IVA_ID_SET_cotL,	//# Размер причины передачи			(1,2)		# 0х34А
			IvaIdUst.IVA_ID_SET_ioaL,	//# Размер адреса объекта			(2,	3)		# 0х34В
            IvaIdUst.IVA_ID_SET_acceptTimeout,  //# Тайм-аут подтверждения			(50…2000)	# 0х34C
            IvaIdUst.IVA_ID_SET_repeatTimeout //# Тайм-аут повторения				(50..2000)	# 0х34D
				};

            public static IvaIdUst[] s_pSETTINGS_0x0360_0x0366 ={
				IvaIdUst.IVA_ID_SET_DOlogic,	// # Формирование ДО  или	(0…65535)	# 0х360
				IvaIdUst.IVA_ID_SET_DOttype,	// # Формирование ДО  сраб	(0…65535)	# 0х361
				IvaIdUst.IVA_ID_SET_DOrtype,	// # Формирование ДО  возвр	(0…65535)	# 0х362
				IvaIdUst.IVA_ID_SET_DOinv,	//# инверсия ДО			(0…65535)	# 0х363
				IvaIdUst.IVA_ID_SET_DOttime,	//# время включения ДО		(0… 65,535)	# 0х364
				IvaIdUst.IVA_ID_SET_DOrtime,	//# время выключения ДО		(0… 65,535)	# 0х365
				IvaIdUst.IVA_ID_SET_DIl,	//# входная логика DI		(0…65535)	# 0х366

				}; //0x0366 

            public static IvaIdUst[] s_pSETTINGS_0x0370_0x037F ={
			IvaIdUst.IVA_ID_SET_Imax,	//# Max I		(100 … 750 000)	# 0х370
			IvaIdUst.IVA_ID_SET_3I0max,	//# Max 3I0		(100 … 750 000)	# 0х371
			IvaIdUst.IVA_ID_SET_Imin,	//# Min I		(1 ... 40 000)	# 0х372
			IvaIdUst.IVA_ID_SET_Iu,	//# Уставка выдачи I	(100 … 750 000)	# 0х373
			IvaIdUst.IVA_ID_SET_Iuh,	//# Гистерезис выдачи I	(NNN | XXXXX )	# 0х374
			IvaIdUst.IVA_ID_SET_Umax,	//# Max U		(100 … 750 000)	# 0х375
			IvaIdUst.IVA_ID_SET_Umin,	//# Min U		(100 … 750 000)	# 0х376
			IvaIdUst.IVA_ID_SET_Uu,	//# Уставка выдачи U	(100 … 750 000)	# 0х377
			IvaIdUst.IVA_ID_SET_Uuh,	//# Гистерезис выдачи U	(NNN | XXXXX )	# 0х378
			IvaIdUst.IVA_ID_SET_Ulmax,	//# Max Ul		(100 … 750 000)	# 0х379
			IvaIdUst.IVA_ID_SET_3U0max,	//# Max 3U0		(100 … 750 000)	# 0х37A
			IvaIdUst.IVA_ID_SET_Ulmin,	//# Min Ul		(100 … 750 000)	# 0х37B
			IvaIdUst.IVA_ID_SET_Ulu,	//# Уставка выдачи Ul	(100 … 750 000)	# 0х37C
			IvaIdUst.IVA_ID_SET_Uluh,	//# Гистерезис выдачи Ul	(NNN | XXXXX )	# 0х37D
			IvaIdUst.IVA_ID_SET_SYS_Iconstmax, 	//# Max const I		(NNN | XXXXX )	# 0х37E
			IvaIdUst.IVA_ID_SET_SYS_Uconstmax	//# Max const U		(NNN | XXXXX )	# 0х37F
			}; //0x37F 

            public static IvaIdUst[] s_pSETTINGS_0x0390_0x039D ={
			IvaIdUst.IVA_ID_SET_osc_Imax,	//# Max I	(100 … 750 000)	# 0х390
			IvaIdUst.IVA_ID_SET_osc_3I0max,	//# Max 3I0	(100 … 750 000)	# 0х391
			IvaIdUst.IVA_ID_SET_osc_Imin,	//# Min I	(1 ... 40 000)	# 0х392
			IvaIdUst.IVA_ID_SET_osc_Iu,	//# Уставка выдачи I (100 … 750 000)	# 0х393
			IvaIdUst.IVA_ID_SET_osc_Iuh,	//# Гистерезис выдачи I	(NNN | XXXXX )	# 0х394
			IvaIdUst.IVA_ID_SET_osc_Umax,	//# Max U		(100 … 750 000)	# 0х395
			IvaIdUst.IVA_ID_SET_osc_Umin,	// # Min U		(100 … 750 000)	# 0х396
			IvaIdUst.IVA_ID_SET_osc_Uu,	// # Уставка выдачи U	(100 … 750 000)	# 0х397
			IvaIdUst.IVA_ID_SET_osc_Uuh,	// # Гистерезис выдачи U (NNN | XXXXX )	# 0х398
			IvaIdUst.IVA_ID_SET_osc_Ulmax,	//# Max Ul	(100 … 750 000)	# 0х399
			IvaIdUst.IVA_ID_SET_osc_3U0max,	//# Max 3U0	(100 … 750 000)	# 0х39А
			IvaIdUst.IVA_ID_SET_osc_Ulmin,	//# Min Ul	(100 … 750 000)	# 0х39В
			IvaIdUst.IVA_ID_SET_osc_Ulu,	//# Уставка выдачи Ul	(100 … 750 000)	# 0х39С
			IvaIdUst.IVA_ID_SET_osc_Uluh,	//# Гистерезис выдачи Ul	(NNN | XXXXX )	# 0х39D
			}; //0x39D


            public static IvaIdUst[] s_pSETTINGS_0x03A0_0x03A3 ={
			IvaIdUst.IVA_ID_SET_address,			// # Адрес протокола ИЭК 103		(БТА-ТЭ)	# 0х3A0
			IvaIdUst.IVA_ID_SET_speed, 		// # Скорость передачи данных		(БТА-ТЭ)	# 0х3A1
			IvaIdUst.IVA_ID_SET_parity,			// # Тип проверки данных		(БТА-ТЭ)	# 0х3A2
			IvaIdUst.IVA_ID_SET_stopbits			// # Количество стоп битов		(БТА-ТЭ)	# 0х3A3
			};//0х3A3
            public static IvaIdUst[] s_pSETTINGS_0x03B0_0x03BA ={
			IvaIdUst.IVA_ID_SET_SYS_size,	// # типоразмер			(0 – малый, 1 – средний, 2 – большой)	# 0х3B0
			IvaIdUst.IVA_ID_SET_SYS_power,	//# питание			(0 – переменный 220, 1 – переменный 48, 2 – постоянный 220, 3 – постоянный 48)# 0х3B1
			IvaIdUst.IVA_ID_SET_SYS_dinCount,	//# число входов		(0…7)замер входы		# 0х3B2
			IvaIdUst.IVA_ID_SET_SYS_doutCount,	//# число выходов		(0…11) 		# 0х3B3
			IvaIdUst.IVA_ID_SET_SYS_analogCount,	//# число каналов токов и напряжений	(0…12)		# 0х3B4
			IvaIdUst.IVA_ID_SET_SYS_special,	//# модификация с выходом ТУ	(0 – нет ТУ, 1 - есть ТУ)		# 0х3B5
			IvaIdUst.IVA_ID_SET_SYS_Tcomp,	//# компенсация температуры	(0 – нет, 1 - есть)		# 0х3B6
			IvaIdUst.IVA_ID_SET_SYS_sec_sign,	//# показ до/после обмотки	(0 – до, 1 – после)		# 0х3B7
			IvaIdUst.IVA_ID_SET_SYS_ADCcomp,	//# тип фильтра	(0 – слабый, 1 – сильный)		# 0х3B8
			IvaIdUst.IVA_ID_SET_SYS_Icount,	//# число аналоговых каналов для вторичных токов и 		# 0х3B9
			IvaIdUst.IVA_ID_SET_SYS_Ucount	//# число аналоговых каналов для вторичных напряжений		# 0х3BA
			}; //0x3BA

            public static IvaIdUst[] s_pSETTINGS_0x03D0_0x03D4 ={
			IvaIdUst.IVA_ID_SET_btname0,   //# Название устройства *1		(Hых… Hых)	# 0х3D0
			IvaIdUst.IVA_ID_SET_btname1,   //# Название устройства *2		(Hых… Hых)	# 0х3D1
			IvaIdUst.IVA_ID_SET_btname2    //# Название устройства *3		(Hых… Hых)	# 0х3D2
            }; //0x3D2


            /// <summary>
            /// Ассоциативный массив вв диапазон адресов имен 
            /// их типов и диапазонов знвчений
            /// </summary>
            private static Settings[] AddrToUst;

            static Ust() {
                // The slots are indexed by IvaIdUst values, not by address order. Indices
                // that are not assigned, such as 100 and 126..146, stay null.
                AddrToUst = new Settings[147];
                // The arguments are the Modbus address, then the minimum and maximum, then two
                // last values whose meaning is given by Settings.
                AddrToUst[0] = new Settings(0x0300, 0, 1, 1, 1);
                AddrToUst[1] = new Settings(0x0301, 0, 1, 1, 1);
                AddrToUst[2] = new Settings(0x0302, 0, 1, 1, 1);
                AddrToUst[3] = new Settings(0x0303, 1, 3600, 1, 1);
                AddrToUst[4] = new Settings(0x0304, 1, 180, 1, 1);
                AddrToUst[5] = new Settings(0x0305, 1, 180, 1, 1);
                AddrToUst[6] = new Settings(0x0306, 1, 180, 1, 1);
                AddrToUst[7] = new Settings(0x0307, 1, 180, 1, 1);
                AddrToUst[8] = new Settings(0x0308, 1, 180, 1, 1);
                AddrToUst[9] = new Settings(0x0309, 60, 200, 1, 1);
                AddrToUst[10] = new Settings(0x030A, 60, 1200, 1, 1);
                AddrToUst[11] = new Settings(0x030B, 50, 50, 1, 1);
                AddrToUst[12] = new Settings(0x030C, 10, 10, 1, 1);
                AddrToUst[13] = new Settings(0x030D, 0, 1, 1, 1);
                AddrToUst[14] = new Settings(0x030E, 0, 1, 1, 1);
                AddrToUst[16] = new Settings(0x030F, 100, 750000, 1, 1);
                AddrToUst[17] = new Settings(0x0311, 0, 2, 1, 1);
                AddrToUst[18] = new Settings(0x0312, 0, 2, 1, 1);
                AddrToUst[19] = new Settings(0x0313, 1, 40000, 1, 1);
                AddrToUst[20] = new Settings(0x0314, 0, 1, 1, 1);
                AddrToUst[21] = new Settings(0x0315, 0, 9999, 1, 1);
                AddrToUst[22] = new Settings(0x0316, 0, 5, 1, 1);
                AddrToUst[23] = new Settings(0x0317, 0, 3, 1, 1);
                AddrToUst[24] = new Settings(0x0318, 0, 1, 1, 1);
                AddrToUst[25] = new Settings(0x0319, 0, 1, 1, 1);
                AddrToUst[26] = new Settings(0x031A, 0, 1, 1, 1);
                AddrToUst[27] = new Settings(0x031B, 0, 1, 1, 1);
                // The entries skip around (34, 35, 37 and so on) because each index is the enum
                // value of its setting. The array position follows the identifier, not the
                // address.
                AddrToUst[34] = new Settings(0x031D, 1, 5, 1, 10);
                AddrToUst[35] = new Settings(0x031E, 5, 20, 1, 10);
                AddrToUst[37] = new Settings(0x031F, 0, 1, 1, 1);
                AddrToUst[38] = new Settings(0x0320, 0, 20, 1, 10);
                AddrToUst[39] = new Settings(0x0321, 1, 300, 1, 10);
                AddrToUst[40] = new Settings(0x0322, 0, 50, 1, 10);
                AddrToUst[41] = new Settings(0x0323, 25, 100, 25, 1);
                AddrToUst[42] = new Settings(0x0324, 0, 300, 1, 10);
                AddrToUst[33] = new Settings(0x0325, 0, 1, 1, 1);
                AddrToUst[36] = new Settings(0x0326, 0, 128, 1, 1);
                AddrToUst[114] = new Settings(0x0327, 0, 65535, 1, 1);
                AddrToUst[15] = new Settings(0x0328, 0, 1, 1, 1);
                AddrToUst[43] = new Settings(0x0330, 0, 1, 1, 1);
                AddrToUst[44] = new Settings(0x0331, 0, 2, 1, 1);
                AddrToUst[45] = new Settings(0x0332, 0, 2, 1, 1);
                AddrToUst[46] = new Settings(0x0333, 0, 2, 1, 1);
                AddrToUst[47] = new Settings(0x0334, 0, 2, 1, 1);
                AddrToUst[53] = new Settings(0x0337, 100, 5000, 1, 1000);
                AddrToUst[54] = new Settings(0x0338, 1000, 10000, 1, 1000);
                AddrToUst[55] = new Settings(0x033C, 10, 4800, 1, 10);
                AddrToUst[56] = new Settings(0x033D, 10, 4800, 1, 10);
                AddrToUst[57] = new Settings(0x033E, 10, 4800, 1, 10);
                AddrToUst[58] = new Settings(0x033F, 10, 4800, 1, 10);
                AddrToUst[48] = new Settings(0x0340, 0, 2, 1, 1);
                AddrToUst[49] = new Settings(0x0341, 0, 2, 1, 1);
                AddrToUst[50] = new Settings(0x0342, 0, 2, 1, 1);
                AddrToUst[51] = new Settings(0x0343, 0, 2, 1, 1);
                AddrToUst[52] = new Settings(0x0344, 0, 2, 1, 1);
                AddrToUst[101] = new Settings(0x0345, 0, 1, 1, 1);
                AddrToUst[106] = new Settings(0x0346, 1, 65534, 1, 1);
                AddrToUst[107] = new Settings(0x0347, 1, 65534, 1, 1);
                AddrToUst[108] = new Settings(0x0348, 1, 2, 1, 1);
                AddrToUst[109] = new Settings(0x0349, 1, 2, 1, 1);
                AddrToUst[110] = new Settings(0x034A, 1, 2, 1, 1);
                AddrToUst[111] = new Settings(0x034B, 2, 3, 1, 1);
                AddrToUst[112] = new Settings(0x034C, 50, 2000, 1, 1);
                AddrToUst[113] = new Settings(0x034D, 50, 2000, 1, 1);
                AddrToUst[59] = new Settings(0x0360, 0, 1, 1, 1);
                AddrToUst[60] = new Settings(0x0361, 0, 1, 1, 1);
                AddrToUst[61] = new Settings(0x0362, 0, 1, 1, 1);
                AddrToUst[62] = new Settings(0x0363, 0, 1, 1, 1);
                AddrToUst[63] = new Settings(0x0364, 0, 9999, 1, 100);
                AddrToUst[64] = new Settings(0x0365, 0, 9999, 1, 100);
                AddrToUst[69] = new Settings(0x0366, 0, 3, 1, 1);
                AddrToUst[70] = new Settings(0x0370, 10, 9900, 1, 100);
                AddrToUst[71] = new Settings(0x0371, 1, 9900, 1, 100);
                AddrToUst[72] = new Settings(0x0372, 10, 9900, 1, 100);
                AddrToUst[73] = new Settings(0x0373, 10, 9900, 1, 100);
                AddrToUst[74] = new Settings(0x0374, 0, 1000, 1, 10);
                AddrToUst[75] = new Settings(0x0375, 100, 999900, 1, 100);
                AddrToUst[76] = new Settings(0x0376, 100, 999900, 1, 100);
                AddrToUst[77] = new Settings(0x0377, 100, 999900, 1, 100);
                AddrToUst[78] = new Settings(0x0378, 0, 1000, 1, 10);
                AddrToUst[79] = new Settings(0x0379, 100, 999900, 1, 100);
                AddrToUst[80] = new Settings(0x037A, 100, 999900, 1, 100);
                AddrToUst[81] = new Settings(0x037B, 100, 999900, 1, 100);
                AddrToUst[82] = new Settings(0x037C, 100, 999900, 1, 100);
                AddrToUst[83] = new Settings(0x037D, 0, 1000, 1, 10);
                AddrToUst[98] = new Settings(0x037E, 10, 9900, 1, 100);
                AddrToUst[99] = new Settings(0x037F, 100, 999900, 1, 100);
                // These settings are two-register values, which is why the addresses step by 2 and
                // the maximum is above 65535.
                AddrToUst[31] = new Settings(0x0380, 0, 9999999, 1, 1);
                AddrToUst[32] = new Settings(0x0382, 0, 9999999, 1, 1);
                AddrToUst[65] = new Settings(0x0384, 0, 9999999, 1, 1);
                AddrToUst[66] = new Settings(0x0386, 0, 9999999, 1, 1);
                AddrToUst[84] = new Settings(0x0390, 10, 9900, 1, 100);
                AddrToUst[85] = new Settings(0x0391, 1, 9900, 1, 100);
                AddrToUst[86] = new Settings(0x0392, 10, 9900, 1, 100);
                AddrToUst[87] = new Settings(0x0393, 10, 9900, 1, 100);
                AddrToUst[88] = new Settings(0x0394, 0, 1000, 1, 10);
                AddrToUst[89] = new Settings(0x0395, 100, 999900, 1, 100);
                AddrToUst[90] = new Settings(0x0396, 100, 999900, 1, 100);
                AddrToUst[91] = new Settings(0x0397, 100, 999900, 1, 100);
                AddrToUst[92] = new Settings(0x0398, 0, 1000, 1, 10);
                AddrToUst[93] = new Settings(0x0399, 100, 999900, 1, 100);
                AddrToUst[94] = new Settings(0x039A, 100, 999900, 1, 100);
                AddrToUst[95] = new Settings(0x039B, 100, 999900, 1, 100);
                AddrToUst[96] = new Settings(0x039C, 100, 999900, 1, 100);
                AddrToUst[97] = new Settings(0x039D, 0, 1000, 1, 10);
                AddrToUst[102] = new Settings(0x03A0, 1, 246, 1, 1);
                AddrToUst[103] = new Settings(0x03A1, 0, 6, 1, 1);
                AddrToUst[104] = new Settings(0x03A2, 0, 2, 1, 1);
                AddrToUst[105] = new Settings(0x03A3, 0, 2, 1, 1);
                AddrToUst[115] = new Settings(0x03B0, 96, 120, 1, 1);
                AddrToUst[116] = new Settings(0x03B1, 24, 220, 1, 1);
                AddrToUst[117] = new Settings(0x03B2, 0, 1, 1, 1);
                AddrToUst[118] = new Settings(0x03B3, 0, 1, 1, 1);
                AddrToUst[119] = new Settings(0x03B4, 0, 0, 1, 1);
                AddrToUst[120] = new Settings(0x03B5, 0, 1, 1, 1);
                AddrToUst[28] = new Settings(0x03B6, 0, 1, 1, 1);
                AddrToUst[29] = new Settings(0x03B7, 0, 1, 1, 1);
                AddrToUst[30] = new Settings(0x03B8, 0, 1, 1, 1);
                AddrToUst[121] = new Settings(0x03B9, 0, 3, 1, 1);
                AddrToUst[122] = new Settings(0x03BA, 0, 3, 1, 1);
                // These are the three name words, each two registers wide. Their maximum,
                // 268435455, is 0x0FFFFFFF.
                AddrToUst[123] = new Settings(0x03D0, 0, 268435455, 1, 1);
                AddrToUst[124] = new Settings(0x03D2, 0, 268435455, 1, 1);
                AddrToUst[125] = new Settings(0x03D4, 0, 268435455, 1, 1);
            }
            #endregion
            public static Ust Instance {
                get {
                    if(_model == null) {
                        if(_model == null) {
                            _model = new Ust();
                        }
                    }
                    return _model;
                }
            }
            public Settings GetSetting(IvaIdUst dalverelId) {

                // An index that was never assigned returns null. An index of 147 or more throws
                // IndexOutOfRangeException.
                return AddrToUst[(int)dalverelId];
            }
            public Settings GetSetting(int dalverelId) {
                return AddrToUst[dalverelId];
            }

            public Settings[] GetSettings() { return AddrToUst; }

            public ushort GetAddrSetting(IvaIdUst dalverelId) {
                // Address 0 means "not mapped" to callers, so a real setting at address 0 could
                // not be told apart from a missing one.
                if(AddrToUst[(int)dalverelId] != null)
                    return AddrToUst[(int)dalverelId].AddrMb;
                return 0;
            }


            public ushort GetAddrSetting(int dalverelId) {
                if(AddrToUst[dalverelId] != null)
                    return AddrToUst[dalverelId].AddrMb;
                return 0;
            }
        }
    }
}
