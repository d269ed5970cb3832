namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Номер бита в массиве логических сигналов прибора (GetDOS, 704 бита = 44 регистра).
    /// Сигналы аккумуляторов идут блоками по 32 бита: бит аккумулятора n (с 0) = начало блока + n.
    /// Названы только начала блоков, которые называет вызывающий код; значения взяты из
    /// MonAkbInfo_ModelView, где те же списки записаны числами.
    /// </summary>
    public enum bfsw_BinaryOutputSignalID
    {
        SIGN_ALARM_1 = 32,
        SIGN_ALARM_2 = 64,
        SIGN_ALARM_3 = 96,
        SIGN_ALARM_4 = 128,
        SIGN_ALARM_5 = 160,
        SIGN_WARN_1 = 192,
        SIGN_WARN_2 = 224,
        SIGN_WARN_3 = 256,
        SIGN_WARN_4 = 288,
        SIGN_WarnT_1 = 352,
        SIGN_WarnT_2 = 384,
        SIGN_WarnT_3 = 416,
        SIGN_WarnT_4 = 448,
        SIGN_Z_WARN_BAC = 512,
        SIGN_Z_ALG_BALANS_ON = 672,

        // Имена, которыми пользуется MonDiagram_ModelView (перенесены с другого прибора).
        // Своих блоков у них нет; это синонимы блоков выше, подобранные по уставкам, с которыми
        // их связывает MonDiagram (как в List.cs: SIGN_ALARM_* - V813, SIGN_WARN_2..4 - V814..V816)
        // и по признакам isAlarmU (блоки 64, 96) / isAlarmT (блоки 128, 160, 288).
        // В каждом из двух словарей MonDiagram значения ключей различны.
        AK_AVARIYNYY_OSTATOCHNYY_RESURS = SIGN_ALARM_2,
        AK_VYSOKOE_ZNACHENIE_VNUTRENNEGO_SOPROTIVLENIYA = SIGN_ALARM_3,
        AK_PONIZHENNOE_ZNACHENIE_NAPR = SIGN_WARN_2,
        AK_AVARIINOE_ZNACHENIE_NAPR = SIGN_WARN_3,
        AK_VYSOKOE_ZNACHENIE_TEMPERATURY = SIGN_ALARM_4,
        AK_NEGATIVNOE_ZNACHENIE_TEMPERATURY = SIGN_ALARM_5,
        CH_PROGREV_AKB_NEVOZMOZEN_IZ_ZA_NEZNACHITELNOY_YOMKOSTI = SIGN_WARN_4,
    }
}
