/*
 * Holds a fixed table of 133 device settings, each a Settings object stored at a small integer
 * slot, and answers lookups into it by slot number or by IvaIdUst value. A static constructor
 * fills the table once, before any static member is first used, so every lookup sees the same
 * complete table; the instance methods only read it. Several entries share one register address
 * and differ only by NumBit, which packs on/off flags into single registers. Public static arrays
 * of RepeyIdUst and IvaIdUst values sit beside the table as named id sets; nothing in this class
 * reads them.
 */
using Modbus.MemoryMap.MemoryMapDevice;

namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Implements IUst by reading a shared static table; because the table is static, every
    /// instance returns identical results, whether it came from Instance or from the public
    /// constructor.
    /// </summary>
    public class RepeyUst : IUst
    {
        /// <summary>
        /// Created by the static field initializer, which runs before the static constructor body
        /// fills AddrToUst; the order does no harm because the instance constructor touches no
        /// static state.
        /// </summary>
        protected static RepeyUst _model = new RepeyUst();
        public static RepeyUst Instance
        {
            get
            {
                // The check has no lock, so it gives no thread protection. Whichever thread
                // assigns last wins.
                if (_model == null) { _model = new RepeyUst(); }
                // _model is assigned during type initialization, so the null branch above runs
                // only if some code later sets this protected field to null.
                return _model;
            }
        }

        #region Конструктор
        /// <summary>
        /// Slots 0 to 132 of this table are all assigned except 37, 38 and 92, which stay null;
        /// GetAddrSetting reports those three as address 0 and GetSetting returns null for them.
        /// </summary>
        private static Settings[] AddrToUst = new Settings[133];

        /// <summary>
        /// These id arrays are public, and this class only declares them, so callers decide how
        /// they are used and what their order means.
        /// </summary>
        public static RepeyIdUst[] COMMON_SETTINGS_1 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_TOSC,
            RepeyIdUst.BFSW_SETID_TOSC_DOAV,
            RepeyIdUst.BFSW_SETID_TPOTERI_SVIAZI,
            RepeyIdUst.BFSW_SETID_DETEKTOR_VYBROSOV,
            RepeyIdUst.BFSW_SETID_KALIBROVKA,
            RepeyIdUst.BFSW_SETID_KOMP_POGR,
            RepeyIdUst.BFSW_SETID_C,
            RepeyIdUst.BFSW_SETID_NA,
            RepeyIdUst.BFSW_SETID_NE,
            RepeyIdUst.BFSW_SETID_UNOM,
            RepeyIdUst.BFSW_SETID_ISHUNT_NOM,

        };

        public static RepeyIdUst[] ALG_SETTINGS_BOOL = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_V101,
            RepeyIdUst.BFSW_SETID_V301,
            RepeyIdUst.BFSW_SETID_V302,
            RepeyIdUst.BFSW_SETID_V303,
            RepeyIdUst.BFSW_SETID_V701,
            RepeyIdUst.BFSW_SETID_V801,
            RepeyIdUst.BFSW_SETID_V802,
            RepeyIdUst.BFSW_SETID_V803,
            RepeyIdUst.BFSW_SETID_V804,
            RepeyIdUst.BFSW_SETID_V805,
            RepeyIdUst.BFSW_SETID_V401,
            RepeyIdUst.BFSW_SETID_V807,
            RepeyIdUst.BFSW_SETID_V808,
            RepeyIdUst.BFSW_SETID_V809,
            RepeyIdUst.BFSW_SETID_V810,
            RepeyIdUst.BFSW_SETID_V811,
            RepeyIdUst.BFSW_SETID_V812,
            RepeyIdUst.BFSW_SETID_V813,
            RepeyIdUst.BFSW_SETID_V814,
            RepeyIdUst.BFSW_SETID_V815,
            RepeyIdUst.BFSW_SETID_V816,
            RepeyIdUst.BFSW_SETID_V501,
            RepeyIdUst.BFSW_SETID_V1001,

        };



        public static RepeyIdUst[] ALG_SETTINGS_1 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_UAB_MIN,
            RepeyIdUst.BFSW_SETID_TAB_GLUB_RAZRIAD,
            RepeyIdUst.BFSW_SETID_UAB_MAKS,
            RepeyIdUst.BFSW_SETID_UAB_MAKS_ZAR,
            RepeyIdUst.BFSW_SETID_TAB_PERENAPR,
            RepeyIdUst.BFSW_SETID_KP_UAB_MAKS,
            RepeyIdUst.BFSW_SETID_TKP_UAB,
            RepeyIdUst.BFSW_SETID_UPODZ,
            RepeyIdUst.BFSW_SETID_DUAB_MAKS,
            RepeyIdUst.BFSW_SETID_TTK_SIGN,
            RepeyIdUst.BFSW_SETID_KTEMP_KOMP,
            RepeyIdUst.BFSW_SETID_TKOMP_NIZ_STOP,
            RepeyIdUst.BFSW_SETID_TKOMP_NIZ,
            RepeyIdUst.BFSW_SETID_TKOMP_VERH,
            RepeyIdUst.BFSW_SETID_TKOMP_VERH_STOP
        };

        public static RepeyIdUst[] ALG_SETTINGS_2 = new RepeyIdUst[]
       {
            RepeyIdUst.BFSW_SETID_IRAZRIAD,
            RepeyIdUst.BFSW_SETID_IPODZ,
            RepeyIdUst.BFSW_SETID_TPODZ,
            RepeyIdUst.BFSW_SETID_IZAR_MAKS,
            RepeyIdUst.BFSW_SETID_TZAR_MAKS,
            RepeyIdUst.BFSW_SETID_KP_IAB_MAKS,
            RepeyIdUst.BFSW_SETID_TKP_IAB,
            RepeyIdUst.BFSW_SETID_TZAR
        };

        public static RepeyIdUst[] ALG_SETTINGS_3 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_TSHKAF_MIN,
            RepeyIdUst.BFSW_SETID_TSHKAF_MAKS_1,
            RepeyIdUst.BFSW_SETID_TSHKAF_SIGN,
            RepeyIdUst.BFSW_SETID_TSHKAF_MAKS_2,
            RepeyIdUst.BFSW_SETID_TPOMESHCH_MIN,
            RepeyIdUst.BFSW_SETID_TPOMESHCH_MAKS,
            RepeyIdUst.BFSW_SETID_TPOMESHCH_SIGN
        };

        public static RepeyIdUst[] ALG_SETTINGS_4 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_UA_MIN,
            RepeyIdUst.BFSW_SETID_TA_GLUB_RAZRIAD,
            RepeyIdUst.BFSW_SETID_UA_MAKS,
            RepeyIdUst.BFSW_SETID_UA_MAKS_ZAR,
            RepeyIdUst.BFSW_SETID_TA_PERENAPR,
            RepeyIdUst.BFSW_SETID_TVOZVR_U,
            RepeyIdUst.BFSW_SETID_TA_MIN,
            RepeyIdUst.BFSW_SETID_TA_NIZKAIA_T,
            RepeyIdUst.BFSW_SETID_TA_MAKS,
            RepeyIdUst.BFSW_SETID_TA_MAKS_ZAR,
            RepeyIdUst.BFSW_SETID_TA_VYSOKAIA_T,
            RepeyIdUst.BFSW_SETID_TVOZVR_T
        };

        public static RepeyIdUst[] ALG_SETTINGS_5 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_I1,
            RepeyIdUst.BFSW_SETID_DUA_MAKS_1,
            RepeyIdUst.BFSW_SETID_I2,
            RepeyIdUst.BFSW_SETID_DUA_MAKS_2,
            RepeyIdUst.BFSW_SETID_I3,
            RepeyIdUst.BFSW_SETID_DUA_MAKS_3,
            RepeyIdUst.BFSW_SETID_TRE
        };

        public static RepeyIdUst[] ALG_SETTINGS_6 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_DUA_NORM,
            RepeyIdUst.BFSW_SETID_TGOTOVNOST,
            RepeyIdUst.BFSW_SETID_DUA_KZ,
            RepeyIdUst.BFSW_SETID_TKZ
        };

        public static RepeyIdUst[] ALG_SETTINGS_7 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_DTA_TEPL_RAZGON,
            RepeyIdUst.BFSW_SETID_TTEPL_RAZGON
        };

       

        public static RepeyIdUst[] ALG_SETTINGS_10 = new RepeyIdUst[]
        {
            RepeyIdUst.BFSW_SETID_DU_VIRAVN,
            RepeyIdUst.BFSW_SETID_T_VIRAVN,
            RepeyIdUst.BFSW_SETID_T_VIRAVN_DLIT,
            RepeyIdUst.BFSW_SETID_T_VIRAVN_PAUSA,
            RepeyIdUst.BFSW_SETID_N_VIRAVN_MAX,
            RepeyIdUst.BFSW_SETID_UAB_VIRAVN_BLOK
        };

        public static RepeyIdUst[] COMMUN_SETTINGS_7 = new RepeyIdUst[]
        {
            RepeyIdUst.SETID_address,
            RepeyIdUst.SETID_speed,
            RepeyIdUst.SETID_parity,
            RepeyIdUst.SETID_stopbits
        };

        /// <summary>
        /// Declared with no elements, so any loop over it runs zero times.
        /// </summary>
        public static IvaIdUst[] s_pSETTINGS_0x0330_0x033E = new IvaIdUst[]
       {
       };
        public static IvaIdUst[] s_pSETTINGS_0x0360_0x036D = new IvaIdUst[]
        {
            IvaIdUst.AVE_ID_SET_warrningDelay,
            IvaIdUst.AVE_ID_SET_warrningReturn,
            IvaIdUst.AVE_ID_SET_alertDelay,
            IvaIdUst.AVE_ID_SET_alertRetun,
            IvaIdUst.IVA_ID_SET_btname0,
            IvaIdUst.IVA_ID_SET_btname1,
            IvaIdUst.IVA_ID_SET_btname2
        };
        /// <summary>
        /// Fills the table in one pass at type initialization. Slots are assigned out of ascending
        /// order and grouped by function, so the slot index decides which id a setting answers to,
        /// not the position of its line.
        /// </summary>
        static RepeyUst()
        {

            // Slots 0 to 10 take consecutive registers 512 to 522, one register each.
            AddrToUst[0] = new Settings(512, 10, 50, 1, 10) { accessWriteLevel = 3, LongName = "Tосц, длительность записи осциллографа.", Dimension = "с" };
            AddrToUst[1] = new Settings(513, 1, 1, 1, 10) { accessWriteLevel = 3, LongName = "Tосц доав, длительность предаварийной записи осциллографа.", Dimension = "с" };
            AddrToUst[2] = new Settings(514, 600, 600, 1, 1) { accessWriteLevel = 3, LongName = "Tпотери связи, задержка срабатывания сигнализации при потере связи с датчиком.", Dimension = "с" };
            AddrToUst[3] = new Settings(515, 0, 1, 1, 1) { accessWriteLevel = 3, LongName = "Детектор одиночных выбросов", TypeUst = 1, };
            AddrToUst[4] = new Settings(516, 0, 1, 1, 1) { accessWriteLevel = 3, LongName = "Учёт калибровочных коэффициентов", TypeUst = 1, };
            AddrToUst[5] = new Settings(517, 0, 1, 1, 1) { accessWriteLevel = 3, LongName = "Компенсация погрешностей", TypeUst = 1, };
            // Unlike its neighbours, this entry sets no accessWriteLevel, which leaves that
            // property as Settings initializes it.
            AddrToUst[6] = new Settings(518, 10, 500, 1, 1) { LongName = "Ёмкость АБ (С10)", Dimension = "А*ч" };
            AddrToUst[7] = new Settings(519, 2, 20, 1, 1) { LongName = "Аккумуляторов в АБ" };
            AddrToUst[8] = new Settings(520, 6, 6, 1, 1) { accessWriteLevel = 3, LongName = "Количество элементов в аккумуляторе" };
            AddrToUst[9] = new Settings(521, 12, 14, 1, 10) { LongName = "Номинальное напряжение аккумуляторов", Dimension = "В" };
            AddrToUst[10] = new Settings(522, 1, 150, 1, 1) { LongName = "Номинальный ток шунта", Dimension = "А" };
            // Text entries with TypeUst 3 and a byteSize of 64. Each spans 32 sixteen-bit Modbus
            // registers, which is why 523, 555, 587 and 619 are 32 apart.
            AddrToUst[11] = new Settings(523, 50, 50, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Организации", byteSize = 64, TypeUst = 3 };
            AddrToUst[12] = new Settings(555, 50, 50, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Объект", byteSize = 64, TypeUst = 3 };
            AddrToUst[13] = new Settings(587, 50, 50, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Шкаф", byteSize = 64, TypeUst = 3 };
            AddrToUst[14] = new Settings(619, 50, 50, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Комментарий", byteSize = 64, TypeUst = 3 };
            AddrToUst[15] = new Settings(683, 50, 50, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Модель ЗПУ", byteSize = 64, TypeUst = 3 };

            // From here on, entries come in runs that share a groupID. The same groupID values
            // come back in unrelated runs further down, so a groupID alone does not pick out one
            // run.
            AddrToUst[16] = new Settings(1796, 15, 230, 1, 10) { groupID = 0, accessWriteLevel = 1, LongName = "Напряжение глубокого разряда АБ ", Dimension = "В" };
            AddrToUst[17] = new Settings(1797, 1, 10, 1, 1) { groupID = 0, accessWriteLevel = 1, LongName = "Задержка срабатывания сигнализации глубокого разряда АБ", Dimension = "мин" };
            // Register 1792 holds sixteen one-bit entries, one for each NumBit from 0 to 15, with
            // no bit used twice. Bits 0 to 4 and 10 use TypeUst 1, and the other ten use TypeUst
            // 2. All of them have bounds 0 and 1.
            AddrToUst[87] = new Settings(1792, 0, 1, 1, 1) { groupID = 0, LongName = "Сигнализация глубокого разряда АБ", NumBit = 5, TypeUst = 2 };

            AddrToUst[18] = new Settings(1798, 24, 290, 1, 10) { groupID = 1, accessWriteLevel = 1, LongName = "Максимально допустимое напряжение на АБ", Dimension = "В" };
            AddrToUst[19] = new Settings(1799, 24, 290, 1, 10) { groupID = 1, accessWriteLevel = 1, LongName = "Максимально допустимое напряжение на АБ в режиме заряда", Dimension = "В" };
            AddrToUst[20] = new Settings(1800, 1, 10, 1, 1) { groupID = 1, accessWriteLevel = 1, LongName = "Задержка срабатывания сигнализации по превышению напряжения АБ", Dimension = "мин" };
            AddrToUst[88] = new Settings(1792, 0, 1, 1, 1) { groupID = 1, LongName = "Сигнализация высокого напряжения на АБ", NumBit = 6, TypeUst = 2 };

            AddrToUst[21] = new Settings(1801, 1, 10, 1, 10) { groupID = 2, accessWriteLevel = 1, LongName = "Максимально допустимые пульсации напряжения АБ", Dimension = "%" };
            AddrToUst[22] = new Settings(1802, 1, 1800, 1, 1) { groupID = 2, accessWriteLevel = 1, LongName = "Задержка срабатывания сигнализации повышенных пульсаций напряжение АБ", Dimension = "с" };
            AddrToUst[89] = new Settings(1792, 0, 1, 1, 1) { groupID = 2, LongName = "Сигнализация высоких пульсаций напряжения заряда АБ", NumBit = 7, TypeUst = 2 };

            AddrToUst[23] = new Settings(1792, 0, 1, 1, 1) { groupID = 3, LongName = "Контроль выполнения термокомпенсации зарядным устройством", NumBit = 0, TypeUst = 1 };
            AddrToUst[24] = new Settings(1803, 24, 290, 1, 10) { groupID = 3, accessWriteLevel = 1, LongName = "Уставка напряжения АБ в режиме подзаряда", Dimension = "В" };
            AddrToUst[25] = new Settings(1804, 0.5, 10, 1, 10) { groupID = 3, accessWriteLevel = 1, LongName = "Максимально допустимое отклонение напряжения АБ от уставки с учётом термокомпенсации", Dimension = "%" };
            AddrToUst[26] = new Settings(1805, 1, 60, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Задержка срабатывания сигнализации при отсутствии термокомпенсации", Dimension = "мин" };
            AddrToUst[27] = new Settings(1806, 0.1, 10, 1, 10) { groupID = 3, accessWriteLevel = 1, LongName = "Коэффициент температурной компенсации", Dimension = "мВ/°C" };
            AddrToUst[28] = new Settings(1807, -40, 0, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Нижняя граница прекращения температурной компенсации", Dimension = "°C" };
            AddrToUst[29] = new Settings(1808, 0, 25, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Нижняя граница нормального диапазона", Dimension = "°C" };
            AddrToUst[30] = new Settings(1809, 10, 50, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Верхняя граница нормального диапазона", Dimension = "°C" };
            AddrToUst[31] = new Settings(1810, 50, 50, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Верхняя граница прекращения температурной компенсации", Dimension = "°C" };
            AddrToUst[90] = new Settings(1792, 0, 1, 1, 1) { groupID = 3, LongName = "Сигнализация отсутствия термокомпенсации напряжения заряда АБ", NumBit = 8, TypeUst = 2 };

            // Both bounds here are zero or negative, as at slot 28 (-40 to 0) and slot 75 (-30 to
            // -10).
            AddrToUst[32] = new Settings(1811, -20, 0, 1, 1) { groupID = 1, accessWriteLevel = 3, LongName = "Соответствующий переходу АБ в режим разряда", Dimension = "ед.АЦП" };
            AddrToUst[33] = new Settings(1812, 0.05, 10, 1, 100) { groupID = 2, accessWriteLevel = 1, LongName = "Соответствующий переходу АБ в режим подзаряда", Dimension = "А" };
            AddrToUst[34] = new Settings(1813, 1, 60, 1, 1) { groupID = 2, accessWriteLevel = 3, LongName = "Задержка перехода в режим подзаряда", Dimension = "с" };
            // Slot 41 is assigned in the middle of slots 32 to 36, and its address, 1852, lies
            // outside the run 1811 to 1815 around it.
            AddrToUst[41] = new Settings(1852, 1, 60, 1, 1) { groupID = 2, LongName = "Задержка перехода в режим заряд", Dimension = "c" };
            AddrToUst[35] = new Settings(1814, 1, 125, 1, 10) { groupID = 3, accessWriteLevel = 1, LongName = "Максимально допустимый ток заряда", Dimension = "А" };
            AddrToUst[36] = new Settings(1815, 1, 60, 1, 1) { groupID = 3, accessWriteLevel = 1, LongName = "Задержка срабатывания сигнализации при превышении тока заряда", Dimension = "мин" };
            AddrToUst[91] = new Settings(1792, 0, 1, 1, 1) { groupID = 3, LongName = "Сигнализация высокого тока заряда АБ", NumBit = 9, TypeUst = 2 };

            AddrToUst[52] = new Settings(1792, 0, 1, 1, 1) { groupID = 5, LongName = "Учет работы функции термокомпенсации в режиме заряда аккумулятора", NumBit = 10, TypeUst = 1  };

            AddrToUst[39] = new Settings(1818, 1, 10, 1, 10) { groupID = 4, accessWriteLevel = 1, LongName = "Максимально допустимые пульсации тока АБ", Dimension = "%" };
            AddrToUst[40] = new Settings(1819, 1, 1800, 1, 1) { groupID = 4, accessWriteLevel = 1, LongName = "Задержка срабатывания сигнализации повышенных пульсаций тока АБ", Dimension = "с" };
            AddrToUst[93] = new Settings(1792, 0, 1, 1, 1) { groupID = 4, LongName = "Сигнализация высоких пульсаций тока заряда АБ", NumBit = 11, TypeUst = 2 };

            AddrToUst[42] = new Settings(1792, 0, 1, 1, 1) { groupID = 1, LongName = "Ввод контроля температуры шкафа\t", NumBit = 1, TypeUst = 1 };
            AddrToUst[43] = new Settings(1820, 0, 20, 1, 1) { groupID = 1, LongName = "Минимально допустимая температура в шкафу", Dimension = "°C" };
            AddrToUst[94] = new Settings(1792, 0, 1, 1, 1) { groupID = 1, LongName = "Сигнализация низкой температуры внутри шкафа", NumBit = 12, TypeUst = 2 };
            AddrToUst[44] = new Settings(1821, 25, 45, 1, 1) { groupID = 1, LongName = "Максимально допустимая температуры в шкафу – 1 ступень", Dimension = "°C" };
            AddrToUst[45] = new Settings(1822, 1, 30, 1, 1) { groupID = 1, LongName = "Задержка срабатывания  сигнализации недопустимого отклонения температуры в шкафу", Dimension = "мин" };
            AddrToUst[95] = new Settings(1792, 0, 1, 1, 1) { groupID = 1, LongName = "Сигнализация первой ступени высокой температуры внутри шкафа", NumBit = 13, TypeUst = 2 };

            AddrToUst[46] = new Settings(1792, 0, 1, 1, 1) { groupID = 2, LongName = "Ввод второй ступени сигнализации превышения температуры в шкафу", NumBit = 2, TypeUst = 1 };
            AddrToUst[47] = new Settings(1823, 30, 50, 1, 1) { groupID = 2, LongName = "Максимально допустимая температуры в шкафу – 2 ступень", Dimension = "°C" };
            AddrToUst[96] = new Settings(1792, 0, 1, 1, 1) { groupID = 2, LongName = "Сигнализация второй ступени высокой температуры внутри шкафа", NumBit = 14, TypeUst = 2 };

            AddrToUst[48] = new Settings(1792, 0, 1, 1, 1) { groupID = 3, LongName = "Ввод контроля температуры в помещении", NumBit = 3, TypeUst = 1 };
            AddrToUst[49] = new Settings(1824, 0, 20, 1, 1) { groupID = 3, LongName = "Минимально допустимая температура в помещении", Dimension = "°C" };
            AddrToUst[50] = new Settings(1825, 25, 45, 1, 1) { groupID = 3, LongName = "Максимально допустимая температуры в помещении", Dimension = "°C" };
            AddrToUst[51] = new Settings(1826, 1, 30, 1, 1) { groupID = 3, LongName = "Задержка срабатывания сигнализации недопустимого отклонения температуры в помещении", Dimension = "мин" };
            AddrToUst[97] = new Settings(1792, 0, 1, 1, 1) { groupID = 3, LongName = "Сигнализация низкой температуры внутри помещения", NumBit = 15, TypeUst = 2 };
            // Register 1793 continues the flags. Bits 0 to 4 are TypeUst 2 entries in slots 98 to
            // 102, and bits 5 and 6 are TypeUst 1 entries in slots 65 and 80, spread through the
            // blocks below.
            AddrToUst[98] = new Settings(1793, 0, 1, 1, 1) { groupID = 3, LongName = "Сигнализация высокой температуры внутри помещения", NumBit = 0, TypeUst = 2 };

            // Fractional lower bounds, such as 8.5 and 13.5 here or 0.5 and 0.1 above, appear only
            // where the last argument is 10, and 0.05 only where it is 100. Entries with
            // whole-number bounds use 1, 10 or 100.
            AddrToUst[53] = new Settings(1827, 8.5, 14, 1, 10) { groupID = 1, LongName = "Минимальное допустимое напряжение на аккумуляторе", Dimension = "В" };
            AddrToUst[54] = new Settings(1828, 1, 10, 1, 1) { groupID = 1, LongName = "Задержка срабатывания сигнализации глубокого разряда аккумулятора", Dimension = "мин" };
            AddrToUst[55] = new Settings(1829, 12, 15, 1, 10) { groupID = 2, LongName = "Максимально допустимое напряжение на аккумуляторе", Dimension = "В" };
            AddrToUst[56] = new Settings(1830, 13.5, 15, 1, 10) { groupID = 2, LongName = "Максимально допустимое напряжение на аккумуляторе в режиме заряда", Dimension = "В" };
            AddrToUst[57] = new Settings(1831, 1, 10, 1, 1) { groupID = 2, LongName = "Задержка срабатывания сигнализации по превышению напряжения на аккумуляторе", Dimension = "мин" };
            AddrToUst[58] = new Settings(1832, 1, 3600, 1, 1) { groupID = 3, accessWriteLevel = 3, LongName = "Задержка смены уставки напряжения при завершении режима заряда", Dimension = "с" };
            AddrToUst[59] = new Settings(1833, 0, 20, 1, 1) { groupID = 3, LongName = "Минимально допустимая температура на аккумуляторе", Dimension = "°C" };
            AddrToUst[60] = new Settings(1834, 1, 10, 1, 1) { groupID = 3, LongName = "Задержка срабатывания сигнализации понижения температуры аккумулятора", Dimension = "мин" };
            AddrToUst[61] = new Settings(1835, 25, 50, 1, 1) { groupID = 4, LongName = "Максимально допустимая температура на аккумуляторе", Dimension = "°C" };
            AddrToUst[62] = new Settings(1836, 25, 50, 1, 1) { groupID = 4, LongName = "Максимально допустимая температура на аккумуляторе в режиме заряда", Dimension = "°C" };
            AddrToUst[63] = new Settings(1837, 1, 10, 1, 1) { groupID = 4, LongName = "Задержка срабатывания сигнализации повышения температуры аккумулятора", Dimension = "мин" };
            AddrToUst[64] = new Settings(1838, 1, 3600, 1, 1) { groupID = 4, accessWriteLevel = 3, LongName = "Задержка смены уставки температуры при переходе в режим подзаряда", Dimension = "с" };
            AddrToUst[99] = new Settings(1793, 0, 1, 1, 1) { groupID = 5, LongName = "Сигнализация ускоренного износа аккумулятора", NumBit = 1, TypeUst = 2 };
            AddrToUst[65] = new Settings(1793, 0, 1, 1, 1) { groupID = 1, LongName = "Ввод диагностики разрушающих элементов", NumBit = 5, TypeUst = 1 };
            AddrToUst[66] = new Settings(1839, 0.3, 50, 1, 10) { groupID = 1, LongName = "Первая граница по току характеристики алгоритма", Dimension = "А" };
            AddrToUst[67] = new Settings(1840, 0.5, 15, 1, 10) { groupID = 1, LongName = "Уставка срабатывания защиты на первом участке", Dimension = "%" };
            AddrToUst[68] = new Settings(1841, 0.3, 50, 1, 10) { groupID = 1, LongName = "Вторая граница по току характеристики алгоритма", Dimension = "А" };
            AddrToUst[69] = new Settings(1842, 0.5, 15, 1, 10) { groupID = 1, LongName = "Уставка срабатывания защиты на втором участке", Dimension = "%" };
            AddrToUst[70] = new Settings(1843, 0.3, 50, 1, 10) { groupID = 1, LongName = "Третья граница по току характеристики алгоритма", Dimension = "А" };
            AddrToUst[71] = new Settings(1844, 0.5, 15, 1, 10) { groupID = 1, LongName = "Уставка срабатывания защиты на третьем участке", Dimension = "%" };
            AddrToUst[72] = new Settings(1845, 1, 10, 1, 1) { groupID = 1, LongName = "Задержка срабатывания защиты от разрушающих элементов", Dimension = "мин" };
            AddrToUst[100] = new Settings(1793, 0, 1, 1, 1) { groupID = 1, LongName = "Сигнализация деградации аккумулятора", NumBit = 2, TypeUst = 2 };
            AddrToUst[73] = new Settings(1846, 0.5, 5, 1, 10) { groupID = 1, accessWriteLevel = 3, LongName = "Уставка допустимого отклонения напряжения в нормальном режиме", Dimension = "%" };
            AddrToUst[74] = new Settings(1847, 1, 60, 1, 1) { groupID = 1, accessWriteLevel = 3, LongName = "Задержка формирования сигнала готовности алгоритма", Dimension = "с" };
            AddrToUst[75] = new Settings(1848, -30, -10, 1, 10) { groupID = 1, accessWriteLevel = 3, LongName = "Уставка срабатывания защиты от внутреннего КЗ", Dimension = "%" };
            AddrToUst[76] = new Settings(1849, 1, 6000, 1, 1) { groupID = 1, accessWriteLevel = 3, LongName = "Задержка срабатывания защиты от внутреннего КЗ", Dimension = "с" };
            AddrToUst[101] = new Settings(1793, 0, 1, 1, 1) { groupID = 1, LongName = "Сигнализация короткого замыкания в аккумуляторе", NumBit = 3, TypeUst = 2 };
            AddrToUst[77] = new Settings(1792, 0, 1, 1, 1) { groupID = 1, LongName = "Ввод диагностики теплового разгона аккумуляторов", NumBit = 4, TypeUst = 1 };
            AddrToUst[78] = new Settings(1850, 5, 15, 1, 1) { groupID = 1, LongName = "Уставка срабатывания защиты от теплового разгона АБ", Dimension = "°C" };
            AddrToUst[79] = new Settings(1851, 1, 60, 1, 1) { groupID = 1, LongName = "Задержка срабатывания защиты от теплового разгона аккумулятора", Dimension = "мин" };
            AddrToUst[102] = new Settings(1793, 0, 1, 1, 1) { groupID = 1, LongName = "Сигнализация теплового разгона аккумулятора", NumBit = 4, TypeUst = 2 };
            AddrToUst[80] = new Settings(1793, 0, 1, 1, 1) { groupID = 1, LongName = "Ввод автоматического выравнивания wнапряжения на аккумуляторах", NumBit = 6, TypeUst = 1 };
            // Addresses 1816 and 1817 fill the gap between 1815 and 1818 left by the earlier
            // current block.
            AddrToUst[81] = new Settings(1816, 0, 10, 1, 10) { groupID = 1, LongName = "Уставка отклонения напряжения аккумулятора для запуска выравнивания", Dimension = "%" };
            AddrToUst[82] = new Settings(1817, 1, 60, 1, 1) { groupID = 1, LongName = "Задержка запуска режима выравнивания напряжения на аккумуляторе", Dimension = "мин" };
            AddrToUst[83] = new Settings(1853, 1, 60, 1, 1) { groupID = 1, LongName = "Длительность выравнивания напряжения на аккумуляторе", Dimension = "мин" };
            AddrToUst[84] = new Settings(1854, 1, 60, 1, 1) { groupID = 1, LongName = "Пауза между запусками режима выравнивания", Dimension = "мин" };
            AddrToUst[85] = new Settings(1855, 1, 720, 1, 1) { groupID = 1, LongName = "Максимальное количество запусков режима выравнивания в сутки", Dimension = "" };
            AddrToUst[86] = new Settings(1856, 15, 270, 1, 10) { groupID = 1, LongName = "Напряжение на АБ, при снижении ниже которого выравнивание запрещено", Dimension = "В" };

            // Four flag entries share register 1872 as bits 0 to 3, each with TypeUst 1. The DV2
            // block below repeats this layout at register 1929.
            AddrToUst[103] = new Settings(1872, 0, 1, 1, 1) { LongName = "Выбор типа логической операции ДВ1: 0 – ИЛИ, 1 – И", NumBit = 0, TypeUst = 1 };
            AddrToUst[104] = new Settings(1872, 0, 1, 1, 1) { LongName = "Выбор типа элемента времени ДВ1: 0 – задержка срабатывания, 1 – импульс по фронту", NumBit = 1, TypeUst = 1 };
            AddrToUst[105] = new Settings(1872, 0, 1, 1, 1) { LongName = "Выбор типа возврата ДВ1: 0 – выдержка времени на возврат, 1 - триггер с памятью", NumBit = 2, TypeUst = 1 };
            AddrToUst[106] = new Settings(1872, 0, 1, 1, 1) { LongName = "Выбор состояния выходного сигнала ДВ1: 0 – прямой, 1 - инверсный", NumBit = 3, TypeUst = 1 };
            // A byteSize of 4 spans two 16-bit registers, so this entry covers 1873 and 1874 and
            // the next one starts at 1875.
            AddrToUst[107] = new Settings(1873, 0, 3600, 1, 100) { LongName = "Задержка срабатывания логического выхода или длительность импульса по фронту ДВ1", byteSize = 4 };
            AddrToUst[108] = new Settings(1875, 0, 3600, 1, 100) { LongName = "Задержка возврата выходного реле ДВ1", byteSize = 4 };
            // Fills slots 109 to 114 with six four-byte entries, stepping the address by 2 each
            // time: i = 0 gives 1876 and i = 5 gives 1886.
            for (int i = 0; i < 6; i++)
            {
                // 1876 + i * 2 is computed as an int and narrowed to ushort; with i at most 5, the
                // largest value, 1886, fits. The label number i + 1 runs from 1 to 6.
                AddrToUst[109 + i] = new Settings((ushort)(1876 + (i * 2)), 0, 3600, 1, 100) { LongName = "ДВ2 Описание сигнала " + (i + 1), byteSize = 4 };
            }
            // A 40-byte text entry covering 20 registers, 1909 to 1928, so the DV2 flag register
            // at 1929 follows directly after it.
            AddrToUst[115] = new Settings(1909, 0, 1, 1, 1) { LongName = "Имя сигнала ДВ1", TypeUst = 3, byteSize = 40 };

            AddrToUst[116] = new Settings(1929, 0, 1, 1, 1) { LongName = "Выбор типа логической операции ДВ2: 0 – ИЛИ, 1 – И", NumBit = 0, TypeUst = 1 };
            AddrToUst[117] = new Settings(1929, 0, 1, 1, 1) { LongName = "Выбор типа элемента времени ДВ2: 0 – задержка срабатывания, 1 – импульс по фронту", NumBit = 1, TypeUst = 1 };
            AddrToUst[118] = new Settings(1929, 0, 1, 1, 1) { LongName = "Выбор типа возврата ДВ2: 0 – выдержка времени на возврат, 1 - триггер с памятью", NumBit = 2, TypeUst = 1 };
            AddrToUst[119] = new Settings(1929, 0, 1, 1, 1) { LongName = "Выбор состояния выходного сигнала ДВ2: 0 – прямой, 1 - инверсный", NumBit = 3, TypeUst = 1 };
            AddrToUst[120] = new Settings(1930, 0, 3600, 1, 100) { LongName = "Задержка срабатывания логического выхода или длительность импульса по фронту ДВ2", byteSize = 4 };
            AddrToUst[121] = new Settings(1932, 0, 3600, 1, 100) { LongName = "Задержка возврата выходного реле ДВ2", byteSize = 4 };
            // The same loop as for DV1, moved to slots 122 to 127 and addresses 1933 to 1943 (i =
            // 0 gives 1933, i = 5 gives 1943).
            for (int i = 0; i < 6; i++)
            {
                AddrToUst[122 + i] = new Settings((ushort)(1933 + (i * 2)), 0, 3600, 1, 100) { LongName = "ДВ2 Описание сигнала " + (i + 1), byteSize = 4 };
            }
            AddrToUst[128] = new Settings(1966, 0, 1, 1, 1) { LongName = "Имя сигнала ДВ2", TypeUst = 3, byteSize = 40 };

            // Four entries at consecutive registers 2032 to 2035 fill the last slots, 129 to 132,
            // using the full declared length of 133.
            AddrToUst[129] = new Settings(2032, 1, 240, 1, 1) { LongName = "Адрес" };              
            // TypeUst 4 entries carry their choices in ParamForCB; here the six choices are the
            // listed rates as strings, at indices 0 to 5.
            AddrToUst[130] = new Settings(2033, 0, 6, 1, 1) { LongName = "Скорость", TypeUst = 4, ParamForCB = new string[6] { "9600", "14400", "19200", "38400", "57600", "115200" } };
            // Three choice strings, one for each value from 0 to 2, passed as they stand.
            AddrToUst[131] = new Settings(2034, 0, 2, 1, 1) { LongName = "Четность", TypeUst = 4, ParamForCB = new string[3] { "m_strParityNet", "m_strParityNechet", "m_strParityChet" } };
            // Two choices, one for each value from 0 to 1.
            AddrToUst[132] = new Settings(2035, 0, 1, 1, 1) { LongName = "Стоп-бит", TypeUst = 4, ParamForCB = new string[2] { "1", "2" } };
            
            
            
        }

        /// <summary>
        /// Sets nothing, so extra instances created this way read the same static table as
        /// Instance.
        /// </summary>
        public RepeyUst()
        {
        }

        #endregion

        //Пока что реле отдают только общие настройки
        public ushort GetAddrSetting(int ivaId)
        {
            // The array is indexed before the null check, so an ivaId below 0 or above 132 throws
            // IndexOutOfRangeException rather than returning 0. Only the unassigned slots 37, 38
            // and 92 return 0. Every assigned address is at least 512, so a result of 0 can only
            // mean one of those empty slots.
            if (AddrToUst[ivaId] != null)
                return AddrToUst[ivaId].AddrMb;
            else return 0;
        }

        public Settings GetSetting(int ivaId)
        {
            // Returns the shared Settings object itself, so a change a caller makes to it is seen
            // by every later lookup. Ids out of range throw, as in GetAddrSetting.
            return AddrToUst[ivaId];
        }

        public ushort GetAddrSetting(IvaIdUst ivaId)
        {
            // Casts the enum to its integer value and uses that as the slot number. An IvaIdUst
            // value therefore reaches the right entry only if its numeric value equals that slot,
            // and it must lie between 0 and 132 to avoid an exception.
            return GetAddrSetting((int)ivaId);
        }

        public Settings GetSetting(IvaIdUst ivaId)
        {
            // Uses the same mapping as the overload above: the numeric value of the enum is the
            // slot number.
            return GetSetting((int)ivaId);
        }

        public Settings[] GetSettings()
        {
            // Returns the table's own array rather than a copy. Callers see null in slots 37, 38
            // and 92, and any slot they overwrite changes the table for every instance.
            return AddrToUst;
        }
    }
}
