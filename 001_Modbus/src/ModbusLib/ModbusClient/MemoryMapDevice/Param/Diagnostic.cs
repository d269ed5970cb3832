namespace ModbusLib.ModbusClient.MemoryMapDevice.Param
{
    /// <summary>
    /// Коды самодиагностики прибора и датчиков
    /// </summary>
    public static class Diagnostic
    {
        /// <summary>
        /// Позиция флага в массиве GetSignalssSelfDiagnostic (55 флагов: группы 15, 16, 4, 16, 4).
        /// 0..14 - неисправности самого прибора (первая группа, 15 флагов) в порядке
        /// DiagnosticInfo; 15..34 - неисправность измерения канала 1..20 (вторая и третья
        /// группы, 16 + 4 флага).
        /// </summary>
        public enum DiagnosticEnum
        {
            DE_OGO_ADC_1_IS_OUT_OF_ORDER = 0,
            DE_OGO_ADC_2_IS_OUT_OF_ORDER,
            DE_OGO_ADC_3_IS_OUT_OF_ORDER,
            DE_OGO_IS_FAULT_MEASUREMENT_IN_CURRENT,
            DE_OGO_IS_FAULT_MEASUREMENT_IN_VOLTAGE,
            DE_OGO_BLE_IS_OUT_OF_ORDER,
            DE_OGO_NAND_IS_OUT_OF_ORDER,
            DE_OGO_FLASH_IS_OUT_OF_ORDER,
            DE_OGO_WATCH_IS_OUT_OF_ORDER,
            DE_OGO_ERR_CRC_DATA_TIME,
            DE_OGO_CALIBR,
            DE_OGO_CFG,
            DE_OGO_POWER_SUPPLY_IS_OUT_OF_ORDER,
            DE_OGO_SUPER_CAPACITORS_IS_OUT_OF_ORDER,
            DE_OGO_CRYSTAL_OSCILLATOR_IS_OUT_OF_ORDER,

            /// <summary>
            /// Неисправность измерения канала 1; каналы 2..20 - следующие значения подряд
            /// (DE_IS_FAULT_MEASUREMENT_1 + i)
            /// </summary>
            DE_IS_FAULT_MEASUREMENT_1 = 15,
        }

        /// <summary>
        /// Номер бита в слове диагностики датчика (SensorInformation.Diagnostic, биты 0..9)
        /// </summary>
        public enum DiagnosticSensorsEnum
        {
            DSE_IS_OUT_OF_ORDER_BLE = 0,
            DSE_IS_OUT_OF_ORDER_ADC,
            DSE_IS_FAULT_MEASUREMENT_U1,
            DSE_IS_FAULT_MEASUREMENT_U2,
            DSE_IS_FAULT_MEASUREMENT_T1,
            DSE_IS_FAULT_MEASUREMENT_T2,
            DSE_IS_OUT_OF_ORDER_FLASH_MCU,
            DSE_ERR_CRC_CONFIG_FLASH_MCU,
            DSE_NOT_VERSION_CONFIG_FLASH_MCU,
            DSE_ERR_CRC_CALIBR,
        }
    }
}
