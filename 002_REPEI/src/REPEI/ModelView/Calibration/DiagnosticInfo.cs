/*
 * Builds two fixed lookup tables that turn fault codes read from the device into display
 * descriptors: a text resource id, a recommendation resource id and flags for severity and origin.
 * The constructor fills both tables in one pass, and callers reach them through the static
 * Instance. Faults of the unit and its twenty measurement channels share one table. Codes from
 * wireless sensors use their own enum and table, so the two key sets never collide. ReInit
 * discards the cached instance so that the next Instance access runs the constructor again.
 */
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using REPEI.Model;
using System.Collections.Generic;
using static ModbusLib.ModbusClient.MemoryMapDevice.Param.Diagnostic;

namespace REPEI.ModelView.Calibration
{
    /// <summary>
    /// Maps device fault codes to resource string ids for the message and the recommendation.
    /// IsBasa marks faults of the unit itself. Sensor faults are kept in a separate table.
    /// </summary>
    public class DiagnosticInfo
    {
        /// <summary>
        /// Built eagerly when the type is first used, so Instance normally returns this object, and
        /// its null branch matters only after ReInit.
        /// </summary>
        protected static DiagnosticInfo _model = new DiagnosticInfo();
        /// <summary>
        /// Returns the cached object and creates a new one only when the field is null. Tables are
        /// rebuilt only through this path, because nothing else assigns the field.
        /// </summary>
        public static DiagnosticInfo Instance
        {
            get
            {
                if (_model == null)
                {
                    _model = new DiagnosticInfo();
                }
                return _model;
            }
        }
        /// <summary>
        /// Dropping the instance makes the next Instance access build fresh tables.
        /// </summary>
        public static void ReInit()
        {
            // Code that already holds the old instance, or one of its dictionaries, keeps using
            // those tables. Only later Instance reads see the rebuilt ones.
            _model = null;
        }

        /// <summary>
        /// Keyed by DiagnosticEnum. It holds the unit's own faults (IsBasa true) and also the
        /// per-channel measurement faults added in the loop below (IsBasa false), so IsBasa, not
        /// the table, tells them apart.
        /// </summary>
        public Dictionary<DiagnosticEnum, DiagnosticSign_Model> KeyDiagnostics = new Dictionary<DiagnosticEnum, DiagnosticSign_Model>();
        /// <summary>
        /// Keyed by DiagnosticSensorsEnum. The sensor entries set no channel number, so the enum
        /// value alone tells U1, U2, T1 and T2 apart.
        /// </summary>
        public Dictionary<DiagnosticSensorsEnum, DiagnosticSign_Model> KeyDiagnosticsSensors = new Dictionary<DiagnosticSensorsEnum, DiagnosticSign_Model>();

        public DiagnosticInfo()
        {
            // Dictionary.Add throws on a duplicate key, so each code may appear only once. Because
            // the static field builds an instance, a duplicate fails on first use of the type.
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_ADC_1_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_adc1", IdRecommendations= "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_ADC_2_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_adc2", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_ADC_3_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_adc3", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_IS_FAULT_MEASUREMENT_IN_CURRENT, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_iab", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_IS_FAULT_MEASUREMENT_IN_VOLTAGE, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_uab", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_BLE_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_ble", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_NAND_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_nand", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_FLASH_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_flash", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            // Clock, date-time CRC and calibration faults carry IsAvarSign false, unlike the other
            // unit faults in this table.
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_WATCH_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_watch", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            // Besides contacting support, the recommendation asks the user to set the date and
            // time first, since a failed date-time checksum can be cleared that way.
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_ERR_CRC_DATA_TIME, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_data_time", IdRecommendations = "m_str_instal_data_and_time_contact_support", IsAvarSign = false });
            // The only unit fault whose recommendation points to recalibrating the measuring
            // channels rather than to support.
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_CALIBR, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_neispravnost_calibr", IdRecommendations = "m_str_need_calibr_channels_measure", IsAvarSign = false });
            // Configuration faults are marked as an alarm sign (IsAvarSign true), together with
            // the hardware faults around them.
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_CFG, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_de_configuration", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            
            // Power supply, supercapacitor and crystal oscillator faults follow the hardware
            // pattern: IsAvarSign true and a support-only recommendation.
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_POWER_SUPPLY_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_de_power_supply", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_SUPER_CAPACITORS_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_de_supercapacitor", IdRecommendations = "m_str_contact_support", IsAvarSign = true });
            KeyDiagnostics.Add(DiagnosticEnum.DE_OGO_CRYSTAL_OSCILLATOR_IS_OUT_OF_ORDER, new DiagnosticSign_Model() { IsBasa = true, IdTextDiagnostic = "m_str_crystal_oscillator", IdRecommendations = "m_str_contact_support", IsAvarSign = true });


            // Adds 20 consecutive enum values starting at DE_IS_FAULT_MEASUREMENT_1, which must
            // stay contiguous in the enum. For example, i = 0 maps to channel 1 and i = 19 to
            // channel 20. All share one text id, and NumChannels1 tells them apart.
            for (int i = 0; i < 20; i++)
            {
                // NumChannels1 and IsNeedOgoAkk are set only in these entries, and all other
                // entries keep the model's defaults. A reader that formats the text with a channel
                // number must take NumChannels1 from the entry, because the shared text id is the
                // same for all twenty.
                KeyDiagnostics.Add(DiagnosticEnum.DE_IS_FAULT_MEASUREMENT_1 + i, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_u", IdRecommendations = "m_str_check_connect_channel_measure_u2", IsAvarSign = false, NumChannels1 = i + 1, IsNeedOgoAkk = true });
            }

            // Codes reported by wireless sensors. Every entry here has IsAvarSign false.
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_IS_OUT_OF_ORDER_BLE, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_module_ble", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_IS_OUT_OF_ORDER_ADC, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_adc", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_IS_FAULT_MEASUREMENT_U1, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_meas_u1", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_IS_FAULT_MEASUREMENT_U2, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_meas_u2", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            // The temperature channels T1 and T2 recommend checking the sensor's connection,
            // unlike U1 and U2, which point to support.
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_IS_FAULT_MEASUREMENT_T1, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_meas_t1", IdRecommendations = "m_str_check_connect_sensor_t1", IsAvarSign = false });
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_IS_FAULT_MEASUREMENT_T2, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_meas_t2", IdRecommendations = "m_str_check_connect_sensor_t2", IsAvarSign = false });
            // Flash faults, configuration checksum errors and configuration version mismatches in
            // the sensor all lead only to contacting support.
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_IS_OUT_OF_ORDER_FLASH_MCU, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_flash_mcu", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_ERR_CRC_CONFIG_FLASH_MCU, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_err_crc_config", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_NOT_VERSION_CONFIG_FLASH_MCU, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_nesootv_version_config", IdRecommendations = "m_str_contact_support", IsAvarSign = false });
            // A broken calibration table in a sensor recommends recalibrating the sensors'
            // measuring channels, in parallel with DE_OGO_CALIBR for the unit.
            KeyDiagnosticsSensors.Add(DiagnosticSensorsEnum.DSE_ERR_CRC_CALIBR, new DiagnosticSign_Model() { IsBasa = false, IdTextDiagnostic = "m_str_neispravnost_calibr_table", IdRecommendations = "m_str_need_calibr_channels_measure_sensors", IsAvarSign = false });
        }
    }
}
