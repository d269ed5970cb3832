using Modbus.ModbusClient;
using NLog;
using Modbus.Utility;

namespace Modbus.MemoryMap.MemoryMapDevice

{
    /// <summary>
    /// Основные сигналы блока реле Рэй
    /// </summary>
    public enum IdReadSign
    {
        /// <summary>
        /// действующее напряжения поля тока канала I1
        /// </summary>
        IVA_ID_MEASURE_id1 = 0,
        /// <summary>
        /// действующее напряжения поля тока канала I2
        /// </summary>
        IVA_ID_MEASURE_id2,
        /// <summary>
        /// действующее напряжения поля тока канала I3
        /// </summary>
        IVA_ID_MEASURE_id3,
        /// <summary>
        /// действующее напряжения поля напряжения канала U1 
        /// </summary>
        IVA_ID_MEASURE_ud1,
        /// <summary>
        /// действующее напряжения поля напряжения канала U2 
        /// </summary>
        IVA_ID_MEASURE_ud2,
        /// <summary>
        /// действующее напряжения поля напряжения канала U3 
        /// </summary>
        IVA_ID_MEASURE_ud3,
        /// <summary>
        /// Частота активного входного сигнала
        /// </summary>
        IVA_ID_MEASURE_f,

        /// <summary>
        /// действующее напряжения фазы A тока основной гармоники
        /// </summary>
        IVA_ID_MEASURE_ia_f,
        /// <summary>
        /// действующее напряжения фазы B тока основной гармоники
        /// </summary>
        IVA_ID_MEASURE_ib_f,
        /// <summary>
        /// действующее напряжения фазы C тока основной гармоники
        /// </summary>
        IVA_ID_MEASURE_ic_f,

        /// <summary>
        /// действующее напряжения фазы A напряжения основной гармоники
        /// </summary>
        IVA_ID_MEASURE_ua_f,
        /// <summary>
        /// действующее напряжения фазы B напряжения основной гармоники
        /// </summary>
        IVA_ID_MEASURE_ub_f,
        /// <summary>
        /// действующее напряжения фазы C напряжения основной гармоники
        /// </summary>
        IVA_ID_MEASURE_uc_f,

        /// <summary>
        /// действующее напряжения линейное фаззы A-B напряжения основной гармоники
        /// </summary>
        IVA_ID_MEASURE_uab_f,
        /// <summary>
        /// действующее напряжения линейное фаззы B-C напряжения основной гармоники
        /// </summary>
        IVA_ID_MEASURE_ubc_f,
        /// <summary>
        /// действующее напряжения линейное фаззы C-A напряжения основной гармоники
        /// </summary>
        IVA_ID_MEASURE_uca_f,
        /// <summary>
        /// действующее напряжения нулевая последовательность основной гармоники напряжения основной гармоники
        /// </summary>
        IVA_ID_MEASURE_3u0_f,

        /// <summary>
        /// действующее значение фазы А тока
        /// </summary>
        IVA_ID_MEASURE_ia,
        /// <summary>
        /// действующее значение фазы В тока
        /// </summary>
        IVA_ID_MEASURE_ib,
        /// <summary>
        /// действующее значение фазы В тока с учетом ТТ и группы соединения
        /// </summary>
        IVA_ID_MEASURE_ib_r,
        /// <summary>
        /// действующее значение фазы С тока
        /// </summary>
        IVA_ID_MEASURE_ic,

        /// <summary>
        /// действующее значение фазы A напряжения
        /// </summary>
        IVA_ID_MEASURE_ua,
        /// <summary>
        /// действующее значение фазы B напряжения
        /// </summary>
        IVA_ID_MEASURE_ub,
        /// <summary>
        /// действующее значение фазы C напряжения
        /// </summary>
        IVA_ID_MEASURE_uc,

        /// <summary>
        /// действующее значение линейное напряжения фазы A-B
        /// </summary>
        IVA_ID_MEASURE_uab,
        /// <summary>
        /// действующее значение линейное напряжения фазы B-C
        /// </summary>
        IVA_ID_MEASURE_ubc,
        /// <summary>
        /// действующее значение линейное напряжения фазы C-A
        /// </summary>
        IVA_ID_MEASURE_uca,

        /// <summary>
        /// действующее значение напряжения нулевой последовательности
        /// </summary>
        IVA_ID_MEASURE_3u0,
        /// <summary>
        /// действующее значение тока нулевой последовательности
        /// </summary>
        IVA_ID_MEASURE_3i0,

        /// <summary>
        /// действующее значение фазы А тока среднее
        /// </summary>
        IVA_ID_MEASURE_ia_av,
        /// <summary>
        /// действующее значение фазы С тока среднее
        /// </summary>
        IVA_ID_MEASURE_ic_av,
        /// <summary>
        /// действующее значение тока нулевой последовательности среднее
        /// </summary>
        IVA_ID_MEASURE_3u0_av,
        /// <summary>
        /// действующее значение линейного напряжения фаза A-B среднее
        /// </summary>
        IVA_ID_MEASURE_uab_av,
        /// <summary>
        /// действующее значение линейного напряжения фаза B-C среднее
        /// </summary>
        IVA_ID_MEASURE_ubc_av,
        /// <summary>
        /// Частота среднее
        /// </summary>
        IVA_ID_MEASURE_f_av,
        /// <summary>
        /// Активная мощность
        /// </summary>
        IVA_ID_MEASURE_p,
        /// <summary>
        /// Реактивная мощность
        /// </summary>
        IVA_ID_MEASURE_q,
        /// <summary>
        /// Полная мощность
        /// </summary>
        IVA_ID_MEASURE_s,
        /// <summary>
        /// Коэффициент мощности
        /// </summary>
        IVA_ID_MEASURE_cosFi,
        /// <summary>
        /// Активная мощность среднее
        /// </summary>
        IVA_ID_MEASURE_p_av,
        /// <summary>
        /// Реактивная мощность среднее
        /// </summary>
        IVA_ID_MEASURE_q_av,
        /// <summary>
        /// Полная мощность  среднее
        /// </summary>
        IVA_ID_MEASURE_s_av,
        /// <summary>
        /// Коэффициент мощности среднее
        /// </summary>
        IVA_ID_MEASURE_cosFi_av,

        /// <summary>
        /// действующее значение фазы В тока среднее
        /// </summary>
        IVA_ID_MEASURE_ib_av,
        /// <summary>
        /// действующее значение фазы В тока с учетом ТТ и группы соединения среднее
        /// </summary>
        IVA_ID_MEASURE_ib_r_av,

        /// <summary>
        /// действующее значение фазы A напряжения среднее
        /// </summary>
        IVA_ID_MEASURE_ua_av,
        /// <summary>
        /// действующее значение фазы B напряжения среднее
        /// </summary>
        IVA_ID_MEASURE_ub_av,
        /// <summary>
        /// действующее значение фазы C напряжения среднее
        /// </summary>
        IVA_ID_MEASURE_uc_av,

        /// <summary>
        /// действующее значение линейное напряжения фазы C-A среднее
        /// </summary>
        IVA_ID_MEASURE_uca_av,

        /// <summary>
        /// действующее напряжения поля тока канала I1 среднее
        /// </summary>
        IVA_ID_MEASURE_id1_av,
        /// <summary>
        /// действующее напряжения поля тока канала I2 среднее
        /// </summary>
        IVA_ID_MEASURE_id2_av,
        /// <summary>
        /// действующее напряжения поля тока канала I3 среднее
        /// </summary>
        IVA_ID_MEASURE_id3_av,

        /// <summary>
        /// действующее напряжения поля напряжения канала U1 среднее
        /// </summary>
        IVA_ID_MEASURE_ud1_av,
        /// <summary>
        /// действующее напряжения поля напряжения канала U2 среднее
        /// </summary>
        IVA_ID_MEASURE_ud2_av,
        /// <summary>
        /// действующее напряжения поля напряжения канала U3 среднее
        /// </summary>
        IVA_ID_MEASURE_ud3_av,

        /// <summary>
        /// Count of measurement ids; it stays correct only while it is the last member and no
        /// values are assigned explicitly above it.
        /// </summary>
        IVA_ID_MEASURE_COUNT
    };

    /// <summary>
    /// Setting ids are sequential from zero; inserting a member shifts every following value.
    /// </summary>
    public enum IvaIdUst
    {
        IVA_ID_SET_SYS_RS485 = 0,
        IVA_ID_SET_SYS_COLOR,
        IVA_ID_SET_SYS_OSC,
        IVA_ID_SET_SYS_time_bt,
        IVA_ID_SET_SYS_time_2,
        IVA_ID_SET_SYS_time_lpress,
        IVA_ID_SET_SYS_time_dbl,
        IVA_ID_SET_SYS_time_dbl2,
        IVA_ID_SET_SYS_time_dvr,
        IVA_ID_SET_SYS_time_r1,
        IVA_ID_SET_SYS_time_r2,
        IVA_ID_SET_SYS_DGs,
        IVA_ID_SET_SYS_DGt,
        IVA_ID_SET_tn,
        IVA_ID_SET_tt,
        IVA_ID_SET_tn_type,
        IVA_ID_SET_U1n,
        IVA_ID_SET_U2n,
        IVA_ID_SET_U2nd,
        IVA_ID_SET_I1n,
        IVA_ID_SET_I2n,
        IVA_ID_SET_pwd,
        IVA_ID_SET_md,
        IVA_ID_SET_dP,
        IVA_ID_SET_f,
        IVA_ID_SET_m,
        IVA_ID_SET_k,
        IVA_ID_SET_auto,
        IVA_ID_SET_SYS_Tcomp,
        IVA_ID_SET_SYS_sec_sign,
        IVA_ID_SET_SYS_ADCcomp,
        IVA_ID_SET_PO_OSCmat_1,
        IVA_ID_SET_PO_OSCmat_2,
        IVA_ID_SET_OSCd,
        IVA_ID_SET_OSCt_a,
        IVA_ID_SET_OSCt,
        IVA_ID_SET_OSCch,
        IVA_ID_SET_DSP,
        IVA_ID_SET_zero,
        IVA_ID_SET_update,
        IVA_ID_SET_hyst,
        IVA_ID_SET_bright,
        IVA_ID_SET_tau,
        IVA_ID_SET_d_m,
        IVA_ID_SET_d_c,
        IVA_ID_SET_d_ic1,
        IVA_ID_SET_d_ic2,
        IVA_ID_SET_d_ic3,
        IVA_ID_SET_d_uc1,
        IVA_ID_SET_d_uc2,
        IVA_ID_SET_d_uc3,
        IVA_ID_SET_d_uc4,
        IVA_ID_SET_d_uc5,
        IVA_ID_SET_i_stp1,
        IVA_ID_SET_i_stp2,
        IVA_ID_SET_u_stp1,
        IVA_ID_SET_u_stp2,
        IVA_ID_SET_u_stp3,
        IVA_ID_SET_u_stp4,
        IVA_ID_SET_DOlogic,
        IVA_ID_SET_DOttype,
        IVA_ID_SET_DOrtype,
        IVA_ID_SET_DOinv,
        IVA_ID_SET_DOttime,
        IVA_ID_SET_DOrtime,
        IVA_ID_SET_PO_DOmat_1,
        IVA_ID_SET_PO_DOmat_2,
        IVA_ID_SET_PO_DOmatInv_1,
        IVA_ID_SET_PO_DOmatInv_2,
        IVA_ID_SET_DIl,
        IVA_ID_SET_Imax,
        IVA_ID_SET_3I0max,
        IVA_ID_SET_Imin,
        IVA_ID_SET_Iu,
        IVA_ID_SET_Iuh,
        IVA_ID_SET_Umax,
        IVA_ID_SET_Umin,
        IVA_ID_SET_Uu,
        IVA_ID_SET_Uuh,
        IVA_ID_SET_Ulmax,
        IVA_ID_SET_3U0max,
        IVA_ID_SET_Ulmin,
        IVA_ID_SET_Ulu,
        IVA_ID_SET_Uluh,
        IVA_ID_SET_osc_Imax,
        IVA_ID_SET_osc_3I0max,
        IVA_ID_SET_osc_Imin,
        IVA_ID_SET_osc_Iu,
        IVA_ID_SET_osc_Iuh,
        IVA_ID_SET_osc_Umax,
        IVA_ID_SET_osc_Umin,
        IVA_ID_SET_osc_Uu,
        IVA_ID_SET_osc_Uuh,
        IVA_ID_SET_osc_Ulmax,
        IVA_ID_SET_osc_3U0max,
        IVA_ID_SET_osc_Ulmin,
        IVA_ID_SET_osc_Ulu,
        IVA_ID_SET_osc_Uluh,
        IVA_ID_SET_SYS_Iconstmax,
        IVA_ID_SET_SYS_Uconstmax,
        IVA_ID_SET_SYS_kh,
        IVA_ID_SET_prot_60870_5_101,
        IVA_ID_SET_address,
        IVA_ID_SET_speed,
        IVA_ID_SET_parity,
        IVA_ID_SET_stopbits,
        IVA_ID_SET_chAd,
        IVA_ID_SET_asduAd,
        IVA_ID_SET_chL,
        IVA_ID_SET_asduL,
        IVA_ID_SET_cotL,
        IVA_ID_SET_ioaL,
        IVA_ID_SET_acceptTimeout,
        IVA_ID_SET_repeatTimeout,
        IVA_ID_SET_Iinv,
        IVA_ID_SET_SYS_size,
        IVA_ID_SET_SYS_power,
        IVA_ID_SET_SYS_dinCount,
        IVA_ID_SET_SYS_doutCount,
        IVA_ID_SET_SYS_analogCount,
        IVA_ID_SET_SYS_special,
        IVA_ID_SET_SYS_Icount,
        IVA_ID_SET_SYS_Ucount,
        IVA_ID_SET_btname0,
        IVA_ID_SET_btname1,
        /// <summary>
        /// Members up to here must keep their indices; the block below continues numbering from
        /// here.
        /// </summary>
        IVA_ID_SET_btname2, // не менять индексацию
        // Тангент
        AVE_ID_SET_SYS_matrixFreq,
        AVE_ID_SET_SYS_matrixType,
        AVE_ID_SET_SYS_microphoneCount,
        AVE_ID_SET_materlalDistance,
        AVE_ID_SET_materlalType,
        AVE_ID_SET_warrningLevel,
        AVE_ID_SET_alertLevel,
        AVE_ID_SET_warrningDelay,
        AVE_ID_SET_alertDelay,
        AVE_ID_SET_warrningReturn,
        AVE_ID_SET_alertRetun,
        AVE_ID_SET_compensationAlgoritm,
        AVE_ID_SET_pwd1,
        AVE_ID_SET_measureUnit,
        AVE_ID_SET_jounalTempoDelta,
        AVE_ID_SET_jounalTempoTime,
        AVE_ID_SET_reserved03,
        AVE_ID_SET_relayWorkMode,
        AVE_ID_SET_SYS_warringReturnProcent,
        AVE_ID_SET_SYS_alertReturnProcent,
        AVE_ID_SET_SYS_jounalMaxCount,

        /// <summary>
        /// Count of setting ids; the members after it lie past the count and are outside the
        /// counted range.
        /// </summary>
        IVA_ID_COUNT,
        /// <summary>
        /// Ids from here are beyond IVA_ID_COUNT, so anything sized by the count does not include
        /// them.
        /// </summary>
        IVA_ID_SET_btname,
        IVA_ID_SET_Ktn,
        IVA_ID_SET_Ktnd,
        IVA_ID_SET_Ktt,
        /// <summary>
        /// Last member, after every other id.
        /// </summary>
        IVA_ID_SET_dummy,

        // Другие имена уставок, лежащих в тех же ячейках (значения внутри IVA_ID_COUNT)
        /// <summary>Число осциллограмм ПО, 0x0380</summary>
        IVA_ID_SET_OSC_COUNT_1 = IVA_ID_SET_PO_OSCmat_1,
        /// <summary>Число осциллограмм ПО, 0x0384</summary>
        IVA_ID_SET_OSC_COUNT_2 = IVA_ID_SET_PO_DOmat_1,
        /// <summary>Тип USB (Агава, 0x030F: ячейка, которую Агава не занимает)</summary>
        IVA_ID_SET_SYS_UP_usbType = IVA_ID_SET_U1n,
        /// <summary>Буфер FIFO (Агава, 0x0300: ячейка, которую Агава не занимает)</summary>
        AVE_ID_SET_SYS_ContBufFifo = IVA_ID_SET_SYS_COLOR
    };

    /// <summary>
    /// Коды уставок Рэй
    /// </summary>
    public enum RepeyIdUst
    {
        /// <summary>
        /// Numbered implicitly from zero; order fixes each id's value.
        /// </summary>
        BFSW_SETID_TOSC,
        BFSW_SETID_TOSC_DOAV,
        BFSW_SETID_TPOTERI_SVIAZI,
        BFSW_SETID_DETEKTOR_VYBROSOV,
        BFSW_SETID_KALIBROVKA,
        BFSW_SETID_KOMP_POGR,
        BFSW_SETID_C,
        BFSW_SETID_NA,
        BFSW_SETID_NE,
        BFSW_SETID_UNOM,
        BFSW_SETID_ISHUNT_NOM,
        BFSW_SETID_NAME_ORGANIZATION,
        BFSW_SETID_NAME_OBJECT,
        BFSW_SETID_DESIGN_CABINET,
        BFSW_SETID_COMENTS,
        BFSW_SETID_MODEL_ZPU,
        BFSW_SETID_UAB_MIN,
        BFSW_SETID_TAB_GLUB_RAZRIAD,
        BFSW_SETID_UAB_MAKS,
        BFSW_SETID_UAB_MAKS_ZAR,
        BFSW_SETID_TAB_PERENAPR,
        BFSW_SETID_KP_UAB_MAKS,
        BFSW_SETID_TKP_UAB,
        BFSW_SETID_V101,
        BFSW_SETID_UPODZ,
        BFSW_SETID_DUAB_MAKS,
        BFSW_SETID_TTK_SIGN,
        BFSW_SETID_KTEMP_KOMP,
        BFSW_SETID_TKOMP_NIZ_STOP,
        BFSW_SETID_TKOMP_NIZ,
        BFSW_SETID_TKOMP_VERH,
        BFSW_SETID_TKOMP_VERH_STOP,
        BFSW_SETID_IRAZRIAD,
        BFSW_SETID_IPODZ,
        BFSW_SETID_TPODZ,
        BFSW_SETID_IZAR_MAKS,
        BFSW_SETID_TZAR_MAKS,
        BFSW_SETID_IZAR_MIN,
        BFSW_SETID_TZAR_MIN,
        BFSW_SETID_KP_IAB_MAKS,
        BFSW_SETID_TKP_IAB,
        BFSW_SETID_TZAR,
        BFSW_SETID_V301,
        BFSW_SETID_TSHKAF_MIN,
        BFSW_SETID_TSHKAF_MAKS_1,
        BFSW_SETID_TSHKAF_SIGN,
        BFSW_SETID_V302,
        BFSW_SETID_TSHKAF_MAKS_2,
        BFSW_SETID_V303,
        BFSW_SETID_TPOMESHCH_MIN,
        BFSW_SETID_TPOMESHCH_MAKS,
        BFSW_SETID_TPOMESHCH_SIGN,
        BFSW_SETID_V401,
        BFSW_SETID_UA_MIN,
        BFSW_SETID_TA_GLUB_RAZRIAD,
        BFSW_SETID_UA_MAKS,
        BFSW_SETID_UA_MAKS_ZAR,
        BFSW_SETID_TA_PERENAPR,
        BFSW_SETID_TVOZVR_U,
        BFSW_SETID_TA_MIN,
        BFSW_SETID_TA_NIZKAIA_T,
        BFSW_SETID_TA_MAKS,
        BFSW_SETID_TA_MAKS_ZAR,
        BFSW_SETID_TA_VYSOKAIA_T,
        BFSW_SETID_TVOZVR_T,
        BFSW_SETID_V501,
        BFSW_SETID_I1,
        BFSW_SETID_DUA_MAKS_1,
        BFSW_SETID_I2,
        BFSW_SETID_DUA_MAKS_2,
        BFSW_SETID_I3,
        BFSW_SETID_DUA_MAKS_3,
        BFSW_SETID_TRE,
        BFSW_SETID_DUA_NORM,
        BFSW_SETID_TGOTOVNOST,
        BFSW_SETID_DUA_KZ,
        BFSW_SETID_TKZ,
        BFSW_SETID_V701,
        BFSW_SETID_DTA_TEPL_RAZGON,
        BFSW_SETID_TTEPL_RAZGON,
        BFSW_SETID_V1001,
        BFSW_SETID_DU_VIRAVN,
        BFSW_SETID_T_VIRAVN,
        BFSW_SETID_T_VIRAVN_DLIT,
        BFSW_SETID_T_VIRAVN_PAUSA,
        BFSW_SETID_N_VIRAVN_MAX,
        BFSW_SETID_UAB_VIRAVN_BLOK,
        BFSW_SETID_V801,
        BFSW_SETID_V802,
        BFSW_SETID_V803,
        BFSW_SETID_V804,
        BFSW_SETID_V805,
        BFSW_SETID_V806,
        BFSW_SETID_V807,
        BFSW_SETID_V808,
        BFSW_SETID_V809,
        BFSW_SETID_V810,
        BFSW_SETID_V811,
        BFSW_SETID_V812,
        BFSW_SETID_V813,
        BFSW_SETID_V814,
        BFSW_SETID_V815,
        BFSW_SETID_V816,
        /// <summary>
        /// Output-channel and link settings continue the same numbering after the BFSW ids.
        /// </summary>
        SETID_DO1_LOG,
        SETID_DO1_DELAY,
        SETID_DO1_VOZVR,
        SETID_DO1_INV,
        SETID_DO1_T_DELAY,
        SETID_DO1_T_VOZVR,
        SETID_DO1_SIGN_1,
        SETID_DO1_SIGN_2,
        SETID_DO1_SIGN_3,
        SETID_DO1_SIGN_4,
        SETID_DO1_SIGN_5,
        SETID_DO1_SIGN_6,
        /// <summary>
        /// Each output block has 13 entries, from LOG to NAME.
        /// </summary>
        SETID_DO1_NAME,
        SETID_DO2_LOG,
        SETID_DO2_DELAY,
        SETID_DO2_VOZVR,
        SETID_DO2_INV,
        SETID_DO2_T_DELAY,
        SETID_DO2_T_VOZVR,
        SETID_DO2_SIGN_1,
        SETID_DO2_SIGN_2,
        SETID_DO2_SIGN_3,
        SETID_DO2_SIGN_4,
        SETID_DO2_SIGN_5,
        SETID_DO2_SIGN_6,
        SETID_DO2_NAME,
        /// <summary>
        /// The link settings follow the second output block directly.
        /// </summary>
        SETID_address,
        SETID_speed,
        SETID_parity,
        SETID_stopbits,

        /// <summary>
        /// Must stay last so it equals the number of settings.
        /// </summary>
        BFSW_SETID_COUNT                        // Количество уставок
    };

    /// <summary>
    /// Уставки для сопростивления
    /// </summary>
    public enum IdPo
    {
        /// <summary>
        /// Max ток 
        /// </summary>
        PO_MAX_I,
        /// <summary>
        /// Min ток 
        /// </summary>
        PO_MIN_I,
        /// <summary>
        /// Max 3Iо 
        /// </summary>
        PO_MAX_3I0,
        /// <summary>
        /// Max U напряжение 
        /// </summary>
        PO_MAX_U,
        /// <summary>
        /// Min U напряжение 
        /// </summary>
        PO_MIN_U,
        /// <summary>
        /// Max 3Uо 
        /// </summary>
        PO_MAX_3U0,
        /// <summary>
        /// MAX_ID_PO
        /// </summary>
        PO_COUNT
    };

    /// <summary>
    /// Keys of the reason table in OscillInfomations; manual start is 0 and the discrete output is
    /// 7.
    /// </summary>
    internal enum ReasonPuskOsc
    {
        /// <summary>
        /// The order matches the table, though the table is keyed by member, not by position.
        /// </summary>
        REASON_manual_start,
        REASON_max_i,
        REASON_min_i,
        REASON_max_3i0,
        REASON_max_u,
        REASON_min_u,
        REASON_max_3u0,
        REASON_do
    }


    /// <summary>
    /// Journal kinds numbered from zero in the order listed.
    /// </summary>
    public enum TypeJournal
    {
        /// <summary>
        /// The first value, 0, stands for the full journal view.
        /// </summary>
        TJ_AllInforamation,
        TJ_Signalization,
        TJ_SystemJournal,
        TJ_EditSettings,
        TJ_InfOsc,
        TJ_PushFlash,
        TJ_AnalogMeasure
    }
}
