using IrisTransport;
using Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClient.MemoryMapDevice;
using Modbus.Utility;
using NLog;
using System;
using System.Threading;

namespace Modbus.MemoryMap
{
    /// <summary>
    /// Базовый класс карты памяти
    /// </summary>
    public abstract class MMBaseDevice
    {
        /// <summary>
        /// Backing field for IdDevice; 0 until a derived class assigns it.
        /// </summary>
        protected uint idDevice_ = 0;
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
            get { return idDevice_; }
        }
        
        public Modbus modbusTransport;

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
            // The parameterless transport is created here; GetId and the mode commands call
            // through it, so derived classes must configure it before use.
            modbusTransport = new Modbus();            
        }



        /// <summary>
        /// Получение идентификатора устройства
        /// </summary>
        /// <returns></returns>
        public static ushort? GetId(ITransport _Transport, uint addrMb)
        {
            ushort? retVal = null;
            // создаем временный эеъэкты modbus
            Modbus tempModbus = new Modbus(_Transport, addrMb);
            // Reads one holding register at ADDR_ID_DEVICE (0x100); the first two returned bytes
            // form the identifier word.
            byte[] buff = tempModbus.SendRequestToPort(ref _Transport, addrMb, MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)ADDR_ID_DEVICE, 1);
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
            // Stays 0 when the active serial port is not connected, so a 0 result cannot be told
            // apart from a device whose identifier is 0.
            int val = 0;
            if (modbusTransport.SerialPortActive.IsConnected())
            {
                // The buffer is indexed without a null check, unlike the static overload.
                byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)ADDR_ID_DEVICE, 1);
                val = Utility.Convert.GetWord(buff[0], buff[1]);
            }
            return (ushort)val;
        }

        /// <summary>
        /// Считывает значение с заданного входа АЦП контроллера сигнализатора
        /// </summary>
        /// <param name="numAos">Номер входа АЦП</param>
        /// <returns>Измеренное значение в кодах АЦП</returns>
        public virtual float GetAOSAdc(int numAos)
        {
            return 0;
        }





        /// <summary>
        /// Получение информации по АЦП каналам
        /// </summary>
        /// <returns></returns>
        public virtual AdcChanelsData[] GetAdcChanelsData()
        {
            // The placeholder getters return one-element default arrays, not empty ones, so
            // callers always get length 1 from the base class.
            return new AdcChanelsData[1];
        }


        /// <summary>
        /// Получение информации по АЦП каналу
        /// </summary>
        /// <returns></returns>
        public virtual AdcChanelsData GetAdcChanelData(int i)
        {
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
            return 0;
        }



        /// <summary>
        /// Reads the state register at 0x39A and takes bit 1 of its second byte. For example, a
        /// second byte of 0x02 gives true and 0x01 gives false. Returns null when no response comes
        /// back.
        /// </summary>
        public virtual bool? GetIsFCiC()
        {
            int addrSost = 0x39A;
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, (ushort)addrSost, 1);
            if (buff != null)
                return (1 & (buff[1] >> 1)) != 0;
            return null;
        }


        
        

        /// <summary>
        /// Установить режим калиброки ФЦиО в МК
        /// </summary>
        /// <returns></returns>
        public virtual bool SetModeFCiC()
        {
            // Command word 0xA0A1 goes to register 1; the same register takes 0xA0A0, 0xA0B2,
            // 0xA0B3 and 0xA0A2 as other commands.
            ushort[] pData = { 0xA0A1 };

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);

            // The serial link is reset right after the mode command, and true is returned whatever
            // the device answered.
            modbusTransport.ResetSerial();
            return true;
        }

        /// <summary>
        /// Сбросить режим калиброки ФЦиО в МК
        /// </summary>
        /// <returns></returns>
        public virtual bool ResetModeFCiC()
        {
            ushort[] pData = { 0xA0A0 };

            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);

            // Resets the serial link the same way as after entering the mode.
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
            // The register holds the inverse of the flag: 0 selects ADC codes and 1 selects
            // physical values.
            ushort[] pData = { isAdcValue ? (ushort)0 : (ushort)1 };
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
            // A missing response is reported as ADC mode, so a silent device and a device set to
            // ADC read the same.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, 0x1002, 1);
            if (buff == null)
                return true;
            // True only when both bytes of register 0x1002 are zero, which matches the value
            // written for ADC mode.
            return buff[0] == 0 && buff[1] == 0;
        }

        /// <summary>
        /// Запись таблицы в ППЗУ
        /// </summary>
        public virtual bool SaveCalibrationTable(int timeWaitResponse_ms = 1000)
        {
            ushort[] pData = { 0xA0B3 };
            modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);

            return true;
        }
        /// <summary>
        /// Запись таблицы в ППЗУ
        /// </summary>
        public virtual bool SaveCalibrationTableToFactory(int timeWaitResponse_ms = 1000)
        {
            ushort[] pData = { 0xA0B2 };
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

            // Success means only that a response buffer came back.
            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, 1, 1, pData);
            return buff != null;
        }
        public virtual bool SetTestDiodsManual()
        {
            // Manual test goes to its own register 0x123 with value 2, not to the command register
            // 1.
            ushort addrTestDIodS = 0x123;
            ushort[] pData = { 0x2 };

            byte[] buff = modbusTransport.SendRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, addrTestDIodS, 1, pData);
            return buff != null;

        }
        #region Константы memory map
        /// <summary>
        /// Register address of the device identifier, shared by both GetId overloads.
        /// </summary>
        public static int ADDR_ID_DEVICE { get { return 0x100; } }


        #endregion Константы memory map
    }
}
