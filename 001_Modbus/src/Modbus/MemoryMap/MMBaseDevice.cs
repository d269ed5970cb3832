/*
 * Abstract base for a device memory map that talks to the device through a Modbus object created
 * in the constructor and kept in modbusTransport. A small group of instance methods sends real
 * requests through it: reading the device identifier, the status bit at 0x39A, the probe value
 * type at 0x1002, command words written to register 1, and a diode test at 0x123. The static GetId
 * does not use the instance transport; it builds a temporary Modbus on the transport passed in.
 * Every member in the overridable region returns a fixed placeholder (0, null, "", false, a
 * default DateTime or a one-element array) or does nothing. Callers of an instance that does not
 * override a member get these placeholders, so a one-element array does not mean the device
 * reported one value. The instance transport must be set up before any instance request is made.
 */
using IrisTransport;
using Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClient.MemoryMapDevice;
using Modbus.Utility;
using ModbusLib.ModbusClient.MemoryMapDevice.RepeyData;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;

namespace Modbus.MemoryMap
{
    /// <summary>
    /// Базовый класс карты памяти
    /// </summary>
    public abstract class MMBaseDevice
    {
        /// <summary>
        /// Backing value for IdDevice; nothing in this class assigns it, so IdDevice reads 0 unless
        /// a subclass sets this protected field or overrides the property.
        /// </summary>
        protected uint idDevice_ = 0;
        /// <summary>
        /// Static, so one logger is shared by every instance of this class and of all subclasses.
        /// </summary>
        internal static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        

        /// <summary>
        /// Имя устройства
        /// </summary>
        public virtual string NAME_DEVICE { get; set; }

        /// <summary>
        /// Абстрактное свойство для получения УСТов из МК
        /// </summary>
        public abstract MemoryMapDevice.IUst IvaUst { get; }

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        public virtual uint IdDevice
        {
            // Returns the cached field and does no Modbus request; to read the identifier from the
            // hardware use GetId instead.
            get { return idDevice_; }
        }
        
        /// <summary>
        /// Public field through which every instance request in this class is sent; replacing it
        /// redirects all later reads and writes, including the ResetSerial calls after the mode
        /// commands.
        /// </summary>
        public Modbus modbusTransport;

        /// <summary>
        /// Created signaled, so the first WaitOne returns at once, and each later Set releases
        /// exactly one waiter before the event resets itself.
        /// </summary>
        private AutoResetEvent Mutex_ = new AutoResetEvent(true);  //< Мьютекс для ресурса 

        /// <summary>
        /// Количество проблесковых маяков, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_BLINKERS { get; set; }

        /// <summary>
        /// Количество входов АЦП, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_ADC { get; set; }

        /// <summary>
        /// Количество выходов АЦП, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_AOS { get; set; }


        /// <summary>
        /// Количество входов цифровых, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_DI { get; set; }


        /// <summary>
        /// Количество выходов цифровых, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_DO { get; set; }


        /// <summary>
        /// Количество выходов ВОС, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_BOS { get; set; }


        /// <summary>
        /// Количество выходов Диодов, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_DIODS { get; set; }


        /// <summary>
        /// Количество входов сигнализация, устанавливаемое для устройства
        /// </summary>
        public virtual int COUNT_BIS { get; set; }


        /// <summary>
        /// Количество статус сигналов основного контроллера сигнализатора
        /// </summary>
        public virtual int COUNT_SIGN_DIAG { get; set; }

        
        /// <summary>
        /// Конструктор
        /// </summary>
        public MMBaseDevice()
        {
            // The parameterless Modbus constructor receives no port or slave address here, so
            // those must be configured on modbusTransport before any instance method sends a
            // request.
            modbusTransport = new Modbus();            
        }



        /// <summary>
        /// Получение идентификатора устройства
        /// </summary>
        /// <returns></returns>
        public static ushort? GetId(ITransport _Transport, uint addrMb)
        {
            // Remains null when the device gives no answer, letting the caller tell a missing
            // reply apart from an identifier of 0, which the instance GetId cannot do.
            ushort? retVal = null;
            // создаем временный эеъэкты modbus
            Modbus tempModbus = new Modbus(_Transport, addrMb);
            // Reads one holding register at ADDR_ID_DEVICE (0x100) through a temporary Modbus
            // bound to the given transport and address; passing _Transport by ref can change only
            // this method's parameter, never the caller's variable.
            byte[] buff = tempModbus.SendRequestToPort(ref _Transport, addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)ADDR_ID_DEVICE, 1);
            // A null buffer means no answer and leaves the result null; otherwise the first two
            // response bytes are joined into the 16-bit register value.
            if (buff != null)
                retVal = Utility.Convert.GetWord(buff[0], buff[1]);
            return retVal;
        }

        /// <summary>
        /// Считать идентификатор устройства
        /// </summary>
        /// <returns></returns>
        public virtual ushort GetId()
        {
            // Stays 0 when the active serial port is not connected or the device does not answer,
            // so a 0 result cannot be told apart from a device whose identifier is 0.
            int val = 0;
            // The request is sent only while the active serial port reports a connection, so no
            // traffic is attempted on a closed port.
            if (modbusTransport.SerialPortActive.IsConnected())
            {
                // Same single-register read at 0x100 as the static overload, but it goes through
                // the instance transport and its configured address.
                byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)ADDR_ID_DEVICE, 1);
                if (buff != null)
                    val = Utility.Convert.GetWord(buff[0], buff[1]);
            }
            // GetWord's result also converts to ushort? in the static overload, so it fits in 16
            // bits and this cast loses nothing.
            return (ushort)val;
        }

        /// <summary>
        /// Считывает значение с заданного входа АЦП контроллера сигнализатора
        /// </summary>
        /// <param name="numAos">Номер входа АЦП</param>
        /// <returns>Измеренное значение в кодах АЦП</returns>
        public virtual float GetAOSAdc(int numAos)
        {
            // Placeholder: without an override every channel number, even an invalid one, gives 0
            // and does no request.
            return 0;
        }





        /// <summary>
        /// Получение информации по АЦП каналам
        /// </summary>
        /// <returns></returns>
        public virtual AdcChanelsData[] GetAdcChanelsData()
        {
            // One-element array whose only element is the type's default value, not data read from
            // the device.
            return new AdcChanelsData[1];
        }


        /// <summary>
        /// Получение информации по АЦП каналу
        /// </summary>
        /// <returns></returns>
        public virtual AdcChanelsData GetAdcChanelData(int i)
        {
            // Returns a freshly built object with no values read from the device.
            return new AdcChanelsData();
        }


        /// <summary>
        /// Получение настроек АЦП каналов
        /// </summary>
        /// <returns></returns>
        public virtual AdcChanelsSettings[] GetAdcChanelsSettings()
        {
            return new AdcChanelsSettings[1];
        }


        /// <summary>
        /// Получение настроек i-го АЦП канала
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public virtual AdcChanelsSettings GetAdcChanelSetting(int i)
        {
            return new AdcChanelsSettings();
        }

        /// <summary>
        /// Опрос цифровых выходов фиксаторов
        /// </summary>
        /// <returns>Возвращает массив флагов битовых выходов контроллера</returns>
        public virtual ushort[] GetBO()
        {
            // One-element placeholder array; an override returns the real length, so callers
            // should not size loops from this result.
            return new ushort[1];
        }

        /// <summary>
        /// Опрос цифровых выходов фиксаторов основного контроллера сигнализатора
        /// </summary>
        /// <returns>Возвращает массив флагов битовых выходов контроллера</returns>
        public virtual bool[] GetBOS()
        {
            return new bool[1];
        }

        /// <summary>
        /// Опрос диодов на устройстве
        /// </summary>
        /// <returns>Возвращает маску диодов</returns>
        public virtual bool[] GetDiods()
        {
            return new bool[1];
        }


        /// <summary>
        /// Опрос цифровых входов контроллера
        /// </summary>
        /// <returns>Возвращает массив флагов битовых входов</returns>
        public virtual bool[] GetBI()
        {
            return new bool[1];
        }


        /// <summary>
        /// Опрос цифровых входов контроллера сигнализатора
        /// </summary>
        /// <returns>Возвращает массив флагов битовых входов</returns>
        public virtual bool[] GetBIS()
        {
            return new bool[1];
        }

        /// <summary>
        /// Считывание массива значений с входов АЦП контроллера сигнализатора
        /// </summary>
        /// <returns>измеренные значения структура AOS1..AOS4 - выходной сигнал каждого канала БАСы, AOS5 - выходной сигнал контроллера</returns>
        public virtual float[] GetAOSAdc()
        {
            return new float[1];
        }

        /// <summary>
        /// Считывание массива параметров сигнализатора РЭМИ-2
        /// </summary>
        public virtual float GetUtilityAOS5V()
        {
            // Without an override these utility measurements all return 0 and send nothing, so 0
            // cannot be told apart from a real zero reading.
            return 0;
        }
        public virtual float GetUtilityAOSVbat()
        {
            return 0;
        }
        public virtual float GetUtilityAOSVref()
        {
            return 0;
        }
        public virtual float GetUtilityAOSTmcu()
        {
            return 0;
        }
        public virtual float GetUtilityAOS12VMain()
        {
            return 0;
        }
        public virtual float GetUtilityAOS12V()
        {
            return 0;
        }
        public virtual float GetUtilityAOS3_3V()
        {
            return 0;
        }
        public virtual float GetUtilityAOSSpeedFan()
        {
            return 0;
        }
        /// <summary>
        /// The one-element results here and in the next overloads are placeholders, not one
        /// measured channel.
        /// </summary>
        public virtual float[] GetAOSPremier()
        {
            return new float[1];
        }
        public virtual float GetAOSSecondary(int numAos)
        {
            return 0;
        }
        public virtual float[] GetAOSSecondary()
        {
            return new float[1];
        }


        /// <summary>
        /// Получение строки версии ПО (устройства или ЦПУ, зависит от аппаратной поддержки)
        /// </summary>
        /// <returns></returns>
        public virtual string GetVersionPO()
        {
            // Empty string is the base result when no version can be read; callers can test for
            // "".
            return "";
        }

        public virtual string GetVersionPOShort()
        {
            return "";
        }


        /// <summary>
        /// Получение подтипа прибора
        /// </summary>
        /// <returns></returns>
        public virtual ushort GetSubTypeDevice()
        {
            // Base result 0 and no request; subclasses supply the real subtype.
            return 0;
        }



        public virtual bool? GetIsFCiC()
        {
            // Status register read for the mode flag; unlike GetId, this method does not check
            // IsConnected first.
            int addrSost = 0x39A;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSost, 1);
            if (buff != null)
                return (1 & (buff[1] >> 1)) != 0;
            // Null means no answer, as distinct from a definite false.
            return null;
        }


        
        

        /// <summary>
        /// Установить режим калиброки ФЦиО в МК
        /// </summary>
        /// <returns></returns>
        public virtual bool SetModeFCiC()
        {
            // Register 1 acts as a command register here; other methods write 0xA0A0, 0xA0A2,
            // 0xA0B2 and 0xA0B3 to the same address for other commands.
            ushort[] pData = { 0xA0A1 };

            // The response is discarded, and the method returns true whether or not the device
            // answered.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);

            // ResetSerial runs after the write, so the command is sent on the transport as it was;
            // every later request goes through the reset transport.
            modbusTransport.ResetSerial();
            return true;
        }

        /// <summary>
        /// Сбросить режим калиброки ФЦиО в МК
        /// </summary>
        /// <returns></returns>
        public virtual bool ResetModeFCiC()
        {
            // Same write-then-ResetSerial sequence as SetModeFCiC, with a different command word;
            // it also reports true regardless of the reply.
            ushort[] pData = { 0xA0A0 };

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);

            modbusTransport.ResetSerial();
            return true;
        }

        /// <summary>
        /// Установить тип значения зонда ФЦиО
        /// true - адц, false - физ величина
        /// </summary>
        /// <returns></returns>
        public virtual bool SetTypeValueFCiC(bool isAdcValue)
        {
            // The mapping is inverted: true (ADC codes) writes 0 and false (physical value) writes
            // 1 to register 0x1002, which IsAdcValFCiC reads back.
            ushort[] pData = { isAdcValue ? (ushort)0 : (ushort)1 };
            // The reply is ignored, so true is returned even if the write got no answer.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x1002, 1, pData);
            return true;
        }
        /// <summary>
        /// Запрос по зонду ФЦиО
        /// true - адц, false - физ величина
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAdcValFCiC()
        {
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x1002, 1);
            // A missing reply yields true, the same as a register holding 0, so a failed read
            // cannot be told apart from ADC mode.
            if (buff == null)
                return true;
            // Only a register value of 0, meaning both bytes are zero, counts as ADC mode; bytes
            // 0x00 0x01 (value 1, written for physical values) give false.
            return buff[0] == 0 && buff[1] == 0;
        }

        /// <summary>
        /// Запись таблицы в ППЗУ
        /// </summary>
        public virtual bool SaveCalibrationTable(int timeWaitResponse_ms = 1000)
        {
            // timeWaitResponse_ms is not forwarded here, so this request uses SendRequest's own
            // wait; SaveCalibrationTableToFactory passes its argument on.
            ushort[] pData = { 0xA0B3 };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);

            // Always true; whether the device acknowledged the save is not checked.
            return true;
        }
        /// <summary>
        /// Запись таблицы в ППЗУ
        /// </summary>
        public virtual bool SaveCalibrationTableToFactory(int timeWaitResponse_ms = 1000)
        {
            ushort[] pData = { 0xA0B2 };
            // Sends command 0xA0B2 with the caller's wait time; the result is true regardless of
            // the response.
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData, timeWaitResponse_ms);

            return true;
        }

        /// <summary>
        /// Запуск тестирования диодов
        /// </summary>
        /// <returns></returns>
        public virtual bool SetTestDiods()
        {
            ushort[] pData = { 0xA0A2 };

            // Success is judged only by whether any reply buffer came back; its content is not
            // checked.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);
            return buff != null;
        }
        public virtual bool SetTestDiodsManual()
        {
            // Manual diode test writes value 2 to register 0x123 instead of sending a command word
            // to register 1 like SetTestDiods.
            ushort addrTestDIodS = 0x123;
            ushort[] pData = { 0x2 };

            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addrTestDIodS, 1, pData);
            return buff != null;

        }
        #region Члены, переопределяемые картами памяти устройств

        /// <summary>
        /// Every member in this region is a placeholder that returns a fixed value or does nothing;
        /// device maps override the ones their hardware supports.
        /// </summary>
        public virtual byte[] GetMaskFlagPO()
        {
            return new byte[1];
        }

        /// <summary>
        /// The void setters in this region silently do nothing in the base class, so a caller gets
        /// no signal that the operation was not carried out.
        /// </summary>
        public virtual void SetPoFlag(int numDo, bool val)
        {
        }

        public virtual void SetPoFlags(bool[] maskEdit, bool[] maskVal)
        {
        }

        public virtual void SetOscPoFlag(int numDo, bool val)
        {
        }

        public virtual void SetOscPoFlags(bool[] maskEdit, bool[] maskVal)
        {
        }

        /// <summary>
        /// Object and list getters return null in the base, so callers must check for null before
        /// use.
        /// </summary>
        public virtual Maximetr GetMaximetr(int numMaxim)
        {
            return null;
        }

        public virtual List<Maximetr> GetMaximetrs()
        {
            return null;
        }

        public virtual float GetAOSSecondary(int numAos, int baseAddr)
        {
            return 0;
        }

        public virtual float[] GetAOSPowerSecondary()
        {
            return new float[1];
        }

        public virtual float GetAOSPrimary(int numAos, int baseAddr)
        {
            return 0;
        }

        public virtual float[] GetAOSPrimary()
        {
            return new float[1];
        }

        public virtual float[] GetAOSPowerPrimary()
        {
            return new float[1];
        }

        public virtual float GetAOSFreqPrimary()
        {
            return 0;
        }

        public virtual float GetKoef(int numAos)
        {
            return 0;
        }

        /// <summary>
        /// Setters returning bool report false in the base, which callers can read as not supported
        /// or not done.
        /// </summary>
        public virtual bool SetKoef(int numAos, float val)
        {
            return false;
        }

        public virtual bool SetKoefT(int numAos, float val)
        {
            return false;
        }

        public virtual bool SetKoefTransformT(int numAos, float val)
        {
            return false;
        }

        public virtual float GetKoefGarmonic(int numAos)
        {
            return 0;
        }

        public virtual bool SetKoefGarmonic(int numAos, float val, int numGarmonic = 0)
        {
            return false;
        }

        public virtual bool SetLeftGranRange(int numAos, int numRange, float val)
        {
            return false;
        }

        public virtual bool SetKoefKRange(int numAos, int numRange, float val)
        {
            return false;
        }

        public virtual bool SetKoefBRange(int numAos, int numRange, float val)
        {
            return false;
        }

        public virtual float GetAdcChanelNumGarmonic(int numAos, int numGarmonic)
        {
            return 0;
        }

        public virtual byte[] GetSettingsUsb()
        {
            return new byte[1];
        }

        /// <summary>
        /// The settings argument is ignored and a one-element placeholder is returned.
        /// </summary>
        public virtual byte[] SetSettingsRs485Usb(byte[] settings)
        {
            return new byte[1];
        }

        public virtual bool checkIsFirmware()
        {
            return false;
        }

        /// <summary>
        /// The wait time argument is ignored in the base version.
        /// </summary>
        public virtual bool checkIsFirmwareForTest(int timeWaitResponse_ms)
        {
            return false;
        }

        public virtual bool SetTestWd()
        {
            return false;
        }

        public virtual byte[] GetSostTestWd()
        {
            return new byte[1];
        }

        public virtual bool SetTestKeyboard(byte timeoutTest = 0)
        {
            return false;
        }

        public virtual byte[] GetSostTestKb()
        {
            return new byte[1];
        }

        public virtual byte[] get4toto()
        {
            return new byte[1];
        }

        public virtual byte[] GetDevInfo(byte[] listParam)
        {
            return new byte[1];
        }

        public virtual bool RebootToBootloader()
        {
            return false;
        }

        public virtual bool SetSostDiods(int Sost)
        {
            return false;
        }

        public virtual bool SetSostDiod(int Sost, int numSign)
        {
            return false;
        }

        public virtual bool SetSostBlinkers(int Sost)
        {
            return false;
        }

        public virtual bool SetSostBlinkers(int numBlinker, int Sost)
        {
            return false;
        }

        /// <summary>
        /// Null means no file information; the arguments are not used here.
        /// </summary>
        public virtual FileInfomations OpenFileInf(byte typeOpen, string pathFile)
        {
            return null;
        }

        public virtual bool PuskOscill()
        {
            return false;
        }

        public virtual bool ResetMaxim()
        {
            return false;
        }

        public virtual bool RestartDevice()
        {
            return false;
        }

        public virtual bool DeleteAllOscill()
        {
            return false;
        }

        public virtual bool SaveCurrTermoSnapshot()
        {
            return false;
        }

        public virtual bool EraseAllTermoSnapshot()
        {
            return false;
        }

        /// <summary>
        /// new DateTime() is DateTime.MinValue, the base result for every date getter here; callers
        /// can compare against it to detect that no value was read.
        /// </summary>
        public virtual DateTime GetDateTimeWarrningSet()
        {
            return new DateTime();
        }

        public virtual DateTime GetDateTimeWarrningReset()
        {
            return new DateTime();
        }

        public virtual int GetSerialNum()
        {
            return 0;
        }

        public virtual DateTime GetDateTimeAlertSet()
        {
            return new DateTime();
        }

        public virtual DateTime GetDateTimeAlertReset()
        {
            return new DateTime();
        }

        public virtual uint GetDeviceWorkHours()
        {
            return 0;
        }

        public virtual uint GetDeviceWorkSeconds()
        {
            return 0;
        }

        public virtual void SetSerialNum(uint SerialNum)
        {
        }

        public virtual JournalListInformation GetJournal(ushort typeJounal)
        {
            return null;
        }

        public virtual uint GetJournalMaxCount()
        {
            return 0;
        }

        public virtual bool RebootDevice()
        {
            return false;
        }

        public virtual void SetSerialNum(string SerialNum)
        {
        }

        public virtual bool SetFileCalib(FileStream fileFk)
        {
            return false;
        }

        /// <summary>
        /// The ref stream is left unchanged and false is returned.
        /// </summary>
        public virtual bool GetFileCalib(ref FileStream fileFk)
        {
            return false;
        }

        public virtual bool SaveSettings(bool isAccessSettings = true)
        {
            return false;
        }

        public virtual bool ApplyUst()
        {
            return false;
        }

        public virtual bool RestoreUst()
        {
            return false;
        }

        public virtual bool SaveTableCalibr()
        {
            return false;
        }

        public virtual bool RecoveryFactoryTableCalibr()
        {
            return false;
        }

        public virtual bool RecoveryDefaultUst()
        {
            return false;
        }

        public virtual ushort? ReadCountTermoSnapShot()
        {
            return null;
        }

        public virtual List<TermoSnapShotInfomations> GetListTermoSnapShot(ushort count, ushort idxBaseOscil)
        {
            return null;
        }

        public virtual byte[] OpenFile(byte typeOpen, string pathFile)
        {
            return new byte[1];
        }

        public virtual byte[] CloseFile(byte id)
        {
            return new byte[1];
        }

        public virtual byte[] GetBlockFile(byte id, int offset, byte lenghtData)
        {
            return new byte[1];
        }

        public virtual byte[] GetFile(FileInfomations inf)
        {
            return new byte[1];
        }

        public virtual byte[] SetBlockFile(byte id, int offset, byte[] data, int lenghtData)
        {
            return new byte[1];
        }

        public virtual bool SetFileConfiguration(FileStream fileFk)
        {
            return false;
        }

        public virtual bool SetFileConfiguration(byte[] fileFk)
        {
            return false;
        }

        public virtual byte[] ApplyFileConfig(byte typeApply = 0)
        {
            return new byte[1];
        }

        public virtual bool SetModeTestCan()
        {
            return false;
        }

        public virtual bool SetSpeedTestCan(ushort numSpeed)
        {
            return false;
        }

        public virtual bool ResetModeTestCan()
        {
            return false;
        }

        public virtual DateTime GetDateTimeProductionDevice()
        {
            return new DateTime();
        }

        /// <summary>
        /// Auto-property without initializer, so it stays null until a subclass or caller assigns a
        /// collection.
        /// </summary>
        public virtual ObservableCollection<uint> SettingsObservable { get; set; }

        public virtual ObservableCollection<uint> FastSettingsObservable { get; set; }

        public virtual string GetBluetothName()
        {
            return "";
        }

        public virtual DevData GetDeviceData()
        {
            return null;
        }

        public virtual bool[] GetPO_BT()
        {
            return new bool[1];
        }

        public virtual void SetDateTimeProductionDevice(DateTime dateTime)
        {
        }

        public virtual DateTime GetDateTimeProductionPO()
        {
            return new DateTime();
        }

        public virtual DateTime GetDateTime()
        {
            return new DateTime();
        }

        public virtual uint GetUst(IvaIdUst idUst)
        {
            return 0;
        }

        public virtual uint[] GetSettingsForService()
        {
            return new uint[1];
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless overload above, not to this one,
        /// because C# prefers the candidate that needs no omitted optional parameters; the same
        /// holds for GetSettings and GetFastSettings.
        /// </summary>
        public virtual uint[] GetSettingsForService(bool force = false)
        {
            return new uint[1];
        }

        public virtual void ReadSettingsForServiceFromDevice()
        {
        }

        public virtual uint[] GetSettings()
        {
            return new uint[1];
        }

        public virtual uint[] GetSettings(bool force = false)
        {
            return new uint[1];
        }

        public virtual void ReadSettingsFromDevice()
        {
        }

        public virtual bool SetSettings(uint[] data, bool isAccessSettings = true)
        {
            return false;
        }

        public virtual uint[] GetFastSettings()
        {
            return new uint[1];
        }

        public virtual uint[] GetFastSettings(bool force = false)
        {
            return new uint[1];
        }

        public virtual void ReadFastSettingsFromDevice()
        {
        }

        public virtual uint[] GetFastSettings(ref ITransport serialPort, uint addrMb)
        {
            return new uint[1];
        }

        /// <summary>
        /// Likewise, GetFastSettings(ref port, addr) without force binds to the two-parameter
        /// overload above, not to this one.
        /// </summary>
        public virtual uint[] GetFastSettings(ref ITransport serialPort, uint addrMb, bool force = false)
        {
            return new uint[1];
        }

        public virtual void ReadFastSettingsFromDevice(ref ITransport serialPort, uint addrMb)
        {
        }

        /// <summary>
        /// Ignores the buffer, transport and address and returns null.
        /// </summary>
        public virtual DevData GetDeviceDataFromBuff(byte[] buff, ITransport transport, uint addrMb)
        {
            return null;
        }

        public virtual bool SetUst(int idUstt, int val)
        {
            return false;
        }

        public virtual bool SetBluetothName(string val)
        {
            return false;
        }

        public virtual bool SetAccess(ushort Pass)
        {
            return false;
        }

        public virtual byte? GetAccess()
        {
            return null;
        }

        public virtual bool SynchTime(DateTime dateTime, TimeZoneInfo timeZone)
        {
            return false;
        }

        public virtual byte[] ReadTime()
        {
            return new byte[1];
        }

        public virtual bool[] GetSignalssSelfDiagnostic()
        {
            return new bool[1];
        }

        public virtual bool[] GetDI()
        {
            return new bool[1];
        }

        public virtual bool[] GetDO()
        {
            return new bool[1];
        }

        public virtual void SetDo(int numDo, bool val)
        {
        }

        public virtual bool GetProcessPuskOscill()
        {
            return false;
        }

        public virtual bool[] GetPO()
        {
            return new bool[1];
        }

        public virtual bool[] GetPOOsc()
        {
            return new bool[1];
        }

        public virtual bool[] GetFlagOscPO()
        {
            return new bool[1];
        }

        public virtual byte[] GetMaskFlagOscPO()
        {
            return new byte[1];
        }

        public virtual bool[] GetFlagPO()
        {
            return new bool[1];
        }

        /// <summary>
        /// Null rather than 0, so callers can tell an unknown count from an empty oscillogram list.
        /// </summary>
        public virtual ushort? ReadCountOscill()
        {
            return null;
        }

        public virtual List<OscillInfomations> GetOscillsList(ushort count, ushort idxBaseOscil)
        {
            return null;
        }

        public virtual byte[] GetSettingsRs485()
        {
            return new byte[1];
        }

        public virtual bool SetChanelsSensorPomesh(int idxAkk, uint val)
        {
            return false;
        }

        public virtual bool SetNameSensor(int idxSens, string val)
        {
            return false;
        }

        public virtual string GetNameSensor(int idxSens)
        {
            return "";
        }

        public virtual uint? GetCountSensors()
        {
            return null;
        }

        public virtual byte[] GetStatistic(int numAkk)
        {
            return new byte[1];
        }

        public virtual byte[] GetStatistics(int numAkk, int countAkk)
        {
            return new byte[1];
        }

        public virtual byte[] GetViravnivanieStatistic(int numAkk)
        {
            return new byte[1];
        }

        public virtual byte[] GetViravnivanieStatistics(int numAkk, int countAkk)
        {
            return new byte[1];
        }

        public virtual bool[] GetDI(int numWord)
        {
            return new bool[1];
        }

        /// <summary>
        /// Only explicit arguments reach this overload; GetDOS() with no arguments binds to the
        /// parameterless GetDOS below, not to this one with its default of 704 signals.
        /// </summary>
        public virtual bool[] GetDOS(int countSign = 704, int offset = 0)
        {
            return new bool[1];
        }

        public virtual bool[] GetBSS()
        {
            return new bool[1];
        }

        public virtual bool[] GetDOS()
        {
            return new bool[1];
        }

        public virtual float[] GetAOSSecondaryAkk()
        {
            return new float[1];
        }

        public virtual float GetAOSSecondaryAkk(int numSign)
        {
            return 0;
        }

        public virtual float[] GetAOSSecondarySensor()
        {
            return new float[1];
        }

        public virtual ChannelsData GetBasaChanelData(int idxChannels)
        {
            return null;
        }

        public virtual ChannelsSetting GetBasaChanelSettings(int idxChannels)
        {
            return null;
        }

        public virtual DateTime GetBasaDateCalibr()
        {
            return new DateTime();
        }

        public virtual byte[] GetInformationSetnsor(int numSensor)
        {
            return new byte[1];
        }

        public virtual DateTime GetSensorDateCalibr(int idxSens)
        {
            return new DateTime();
        }

        public virtual ChannelsData GetChanelData(int idxSensor, int idxChannels)
        {
            return null;
        }

        public virtual string GetVersionBLE()
        {
            return "";
        }

        public virtual ChannelsSetting GetChanelSettings(int idxSensor, int idxChannels)
        {
            return null;
        }

        public virtual bool SetBasaKoefOffset(int idxChannel, int idxInterval, float val)
        {
            return false;
        }

        public virtual bool SetBasaKoefTransform(int idxChannel, int idxInterval, float val)
        {
            return false;
        }

        public virtual bool SetCommandSens(ushort command)
        {
            return false;
        }

        public virtual bool SetIdxCurSens(ushort idxSens)
        {
            return false;
        }

        public virtual ushort? GetSostCommand()
        {
            return null;
        }

        public virtual bool SetSensKoefOffset(int idxSens, int idxChannel, int idxInterval, float val)
        {
            return false;
        }

        public virtual bool SetSensKoefTransform(int idxSens, int idxChannel, int idxInterval, float val)
        {
            return false;
        }

        public virtual bool UpdatePO()
        {
            return false;
        }

        public virtual FileInfomations OpenFileInfPack(byte typeOpen, string pathFile)
        {
            return null;
        }

        public virtual bool SjemAlarm()
        {
            return false;
        }

        public virtual bool ResetStatisctic()
        {
            return false;
        }

        public virtual bool ResetStatiscticAkk(ushort idxAkk)
        {
            return false;
        }

        public virtual bool ResetStatiscticVirav()
        {
            return false;
        }

        public virtual bool ResetStatiscticViravnAkk(ushort idxAkk)
        {
            return false;
        }

        public virtual byte[] OpenFilePack(byte typeOpen, string pathFile, byte typePack = 1)
        {
            return new byte[1];
        }

        public virtual byte[] CloseFilePack(byte id)
        {
            return new byte[1];
        }

        public virtual byte[] GetBlockFilePack(byte id, int offset, byte lenghtData)
        {
            return new byte[1];
        }

        public virtual byte[] GetFilePack(FileInfomations inf)
        {
            return new byte[1];
        }

        public virtual byte[] SetBlockFilePack(byte id, int offset, byte[] data, int lenghtData)
        {
            return new byte[1];
        }

        /// <summary>
        /// The ref journal list is not modified, and null is returned instead of the appended list.
        /// </summary>
        public virtual JournalListInformation GetJournalAppend(ref JournalListInformation journalList)
        {
            return null;
        }

        public virtual byte[] GetRecordsJournalSignalization(int NumRecord, int countRecord)
        {
            return new byte[1];
        }

        public virtual byte[] GetRecordsJournalAnalogMeas(int NumRecord, int countRecord)
        {
            return new byte[1];
        }

        public virtual byte[] GetRecordsJournalSystem(int NumRecord, int countRecord)
        {
            return new byte[1];
        }

        public virtual JournalInformation GetJournalInformation(byte typeJournal)
        {
            return null;
        }

        public virtual ushort GetCountActualEventsJSignalization()
        {
            return 0;
        }

        public virtual bool ViravnPuskAlgoritm()
        {
            return false;
        }

        public virtual object GetUstObj(int idUst)
        {
            return null;
        }

        public virtual int[] GetUstsCons(RepeyIdUst[] idUst)
        {
            return new int[1];
        }

        public virtual int[] GetUstsConsReadEachAddr(RepeyIdUst[] idUst)
        {
            return new int[1];
        }

        public virtual float[] GetUstsConsReadEachAddrFloat(RepeyIdUst[] idUst)
        {
            return new float[1];
        }

        public virtual bool[] GetUstsConsBool(RepeyIdUst[] idUst)
        {
            return new bool[1];
        }

        public virtual byte[] GetSettingsDO()
        {
            return new byte[1];
        }

        public virtual bool SetUst(int idUstt, bool val, int numBit)
        {
            return false;
        }

        public virtual bool SetUst(int idUstt, string val)
        {
            return false;
        }

        public virtual bool ApplyUsts()
        {
            return false;
        }

        /// <summary>
        /// No request is sent; unlike ApplyUsts there is no result to check.
        /// </summary>
        public virtual void ApplyUstsWithoutResponse()
        {
        }

        public virtual bool SetIdDo1(int NumSign, ushort value)
        {
            return false;
        }

        public virtual bool SetIdDo2(int NumSign, ushort value)
        {
            return false;
        }

        public virtual bool SetNameAkk(int idxAkk, string val)
        {
            return false;
        }

        public virtual string GetNameAkk(int idxAkk)
        {
            return "";
        }

        /// <summary>
        /// The given date is ignored and a default DateTime is returned, so the base never confirms
        /// a written value.
        /// </summary>
        public virtual DateTime SetDateTimeAkk(int idxAkk, DateTime dateTime)
        {
            return new DateTime();
        }

        public virtual DateTime GetDateTimeAkk(int idxAkk)
        {
            return new DateTime();
        }

        /// <summary>
        /// One-element placeholder whatever countAkks and offset are.
        /// </summary>
        public virtual DateTime[] GetDateTimeAkks(int countAkks, int offset = 0)
        {
            return new DateTime[1];
        }

        public virtual bool[] GetIsUseSensorsIdx()
        {
            return new bool[1];
        }

        public virtual bool[] GetIsFreeCellSesor()
        {
            return new bool[1];
        }

        public virtual bool SetIsUseSensorsIdx(int idxSensors, bool value)
        {
            return false;
        }

        public virtual uint[] GetIdsSensorOnAkk(int countAkks, int offset = 0)
        {
            return new uint[1];
        }

        public virtual uint GetIdSensorOnAkk(int idxAkk)
        {
            return 0;
        }

        public virtual bool SetIdSensorOnAkk(int idxAkk, uint val)
        {
            return false;
        }

        public virtual ushort[] GetChanelsSensorOnAkk(int countAkks, int offset = 0)
        {
            return new ushort[1];
        }

        public virtual uint GetChanelSensorOnAkk(int idxAkk)
        {
            return 0;
        }

        public virtual bool SetChanelsSensorOnAkk(int idxAkk, uint val)
        {
            return false;
        }

        public virtual uint[] GetSerialSensor(int countSensors, int offset = 0)
        {
            return new uint[1];
        }

        public virtual bool SetSerialSensor(int idxSensor, uint val)
        {
            return false;
        }

        public virtual string[] GetNumVersionSensor(int countSensors, int offset = 0)
        {
            return new string[1];
        }

        public virtual bool SetNumVersionSensor(int idxSensor, uint val)
        {
            return false;
        }

        public virtual uint GetIdSensorCabinet()
        {
            return 0;
        }

        public virtual bool SetIdSensorCabinet(int idxAkk, uint val)
        {
            return false;
        }

        public virtual uint GetChanelSensorCabinet()
        {
            return 0;
        }

        public virtual bool SetChanelsSensorCabinet(int idxAkk, uint val)
        {
            return false;
        }

        public virtual uint GetIdSensorPomesh()
        {
            return 0;
        }

        public virtual bool SetIdSensorPomesh(int idxAkk, uint val)
        {
            return false;
        }

        public virtual uint GetChanelSensorPomesh()
        {
            return 0;
        }

        #endregion

        #region Константы memory map
        /// <summary>
        /// A static property rather than a constant, so each use reads the value 0x100 (256) as an
        /// int, which the request calls cast to ushort.
        /// </summary>
        public static int ADDR_ID_DEVICE { get { return 0x100; } }


        #endregion Константы memory map
    }
}
