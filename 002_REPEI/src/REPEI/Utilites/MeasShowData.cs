namespace REPEI.Utilites
{
    /// <summary> Текущие измерения </summary>
    public enum Meas
    {
        /// <summary>
        /// Members carry no explicit values, so each identifier's number is its position; inserting
        /// or reordering entries shifts every later value.
        /// </summary>
        IVA_ID_MEASURE_ia_av,   // Iа сист.
        IVA_ID_MEASURE_ic_av,   // Iс сист.
        IVA_ID_MEASURE_3u0_av,  // 3Uo сист.
        IVA_ID_MEASURE_uab_av,  // Uab сист.
        IVA_ID_MEASURE_ubc_av,  // Ubc сист.
        // Моментальные
        IVA_ID_MEASURE_p,       // Pпрм 
        IVA_ID_MEASURE_q,       // Qпрм
        IVA_ID_MEASURE_s,       // Sпрм
        // Усредненные
        IVA_ID_MEASURE_p_av,
        IVA_ID_MEASURE_q_av,
        IVA_ID_MEASURE_s_av,

        /// <summary>
        /// Differs from the lowercase members above only by case; C# names are case-sensitive, so
        /// both sets coexist as distinct values.
        /// </summary>
        IVA_ID_MEASURE_Ia_av,    // Iа сист.
        IVA_ID_MEASURE_Ic_av,    // Iс сист.
        IVA_ID_MEASURE_3U0_av,   // 3Uo сист.
        IVA_ID_MEASURE_Uab_av,   // Uab сист.
        IVA_ID_MEASURE_Ubc_av,   // Ubc сист.
        IVA_ID_MEASURE_f_av,     // Fc сист.                 

        IVA_ID_MEASURE_P,       // Pпрм 
        IVA_ID_MEASURE_Q,       // Qпрм
        IVA_ID_MEASURE_S,       // Sпрм
        /// <summary>
        /// Power factor has only uppercase members; the lowercase group has no cosFi entry.
        /// </summary>
        IVA_ID_MEASURE_cosFi,
        // Усредненные
        IVA_ID_MEASURE_P_av,
        IVA_ID_MEASURE_Q_av,
        IVA_ID_MEASURE_S_av,
        IVA_ID_MEASURE_cosFi_av,
    }

    /// <summary> Значение измерения </summary>
    public struct MeasShowData
    {
        /// <summary> Дробное значение измерения </summary>
        public float val;
        /// <summary> Десятичные разряды в значении </summary>
        public uint dp;
        /// <summary>Флаг переполнения АЦП</summary>
        public bool isAdcHi;
        /// <summary>Флаг "Не вычисляется" </summary>
        public bool isNotValid;
    }

}
