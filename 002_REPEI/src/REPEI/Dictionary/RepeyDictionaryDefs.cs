/*
 * Builds lookup tables from analog output signal ids to display names taken from the application's
 * resources, and shares one instance of them. The resources are read only while the instance is
 * built: field initializers fill NameAosAB, then the constructor generates the numbered names of
 * NameAosAkk. ReInit drops the instance, so the next Instance call builds a new one from the
 * resources as they are then.
 */
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using System.Collections.Generic;
using System.Windows;

namespace REPEI.Dictionary
{
    public class RepeyDictionaryDefs
    {
        /// <summary>
        /// Creates an instance only when _model is null, which happens after ReInit, since the
        /// static initializer already builds one when the type is first used.
        /// </summary>
        public static RepeyDictionaryDefs Instance
        {
            get
            {
                if (_model == null)
                {
                    _model = new RepeyDictionaryDefs();
                }
                return _model;
            }
        }

        /// <summary>
        /// Later readers of Instance get a new object, while references taken earlier keep the old
        /// tables.
        /// </summary>
        public static void ReInit()
        {
            _model = null;
        }

        /// <summary>
        /// Twenty-two fixed pairs; a resource that is missing or is not a string gives a null name.
        /// </summary>
        public Dictionary<bfsw_AnalogOutputSignalID, string> NameAosAB =
            new Dictionary<bfsw_AnalogOutputSignalID, string>()
            {
                { bfsw_AnalogOutputSignalID.aosUab, Application.Current.Resources["m_strAos_uab"] as string},
                { bfsw_AnalogOutputSignalID.aosIab, Application.Current.Resources["m_strAos_iab"] as string},
                { bfsw_AnalogOutputSignalID.aosMax_U, Application.Current.Resources["m_strAos_max_u"] as string},
                { bfsw_AnalogOutputSignalID.aosMin_U,Application.Current.Resources["m_strAos_min_u"] as string},
                { bfsw_AnalogOutputSignalID.aosMax_I,Application.Current.Resources["m_strAos_max_i"] as string},
                { bfsw_AnalogOutputSignalID.aosMin_I, Application.Current.Resources["m_strAos_min_i"] as string},
                { bfsw_AnalogOutputSignalID.aosKp_Uab,Application.Current.Resources["m_strAos_kp_uab"] as string},
                { bfsw_AnalogOutputSignalID.aosKp_Iab, Application.Current.Resources["m_strAos_kp_iab"] as string},
                { bfsw_AnalogOutputSignalID.aosDUk_Temp, Application.Current.Resources["m_strAos_dukomp_temp"] as string},
                { bfsw_AnalogOutputSignalID.aosUBat, Application.Current.Resources["m_strAos_upod"] as string},
                { bfsw_AnalogOutputSignalID.aosDU_Ba, Application.Current.Resources["m_strAos_du_ab"] as string},
                { bfsw_AnalogOutputSignalID.aosUa_sr, Application.Current.Resources["m_strAos_ua_sr"] as string},
                { bfsw_AnalogOutputSignalID.aosUa_max, Application.Current.Resources["m_strAos_ua_max"] as string},
                { bfsw_AnalogOutputSignalID.aosUa_min, Application.Current.Resources["m_strAos_ua_min"] as string},
                { bfsw_AnalogOutputSignalID.aosTa_sr, Application.Current.Resources["m_strAos_ta_sr"] as string},
                { bfsw_AnalogOutputSignalID.aosTa_max, Application.Current.Resources["m_strAos_ta_max"] as string},
                { bfsw_AnalogOutputSignalID.aosTa_min, Application.Current.Resources["m_strAos_ta_min"] as string},
                { bfsw_AnalogOutputSignalID.aosTshkaf, Application.Current.Resources["m_strAos_tshkaf"] as string},
                { bfsw_AnalogOutputSignalID.aosTpomeshch, Application.Current.Resources["m_strAos_tpomeshch"] as string},
                { bfsw_AnalogOutputSignalID.aosRa_sr, Application.Current.Resources["m_strAos_ra_sr"] as string},
                { bfsw_AnalogOutputSignalID.aosRa_max, Application.Current.Resources["m_strAos_ra_max"] as string},
                { bfsw_AnalogOutputSignalID.aosRa_min, Application.Current.Resources["m_strAos_ra_min"] as string}
            };

        /// <summary>
        /// Filled by the constructor with 120 entries, six for each of the groups 1 to 20.
        /// </summary>
        public Dictionary<bfsw_AnalogOutputSignalIDAkk, string> NameAosAkk =
            new Dictionary<bfsw_AnalogOutputSignalIDAkk, string>();

        /// <summary>
        /// Stays empty, since neither its initializer nor the constructor adds to it.
        /// </summary>
        public Dictionary<bfsw_AnalogOutputSignalIDSensor, string> NameAosSens =
            new Dictionary<bfsw_AnalogOutputSignalIDSensor, string>();

        private RepeyDictionaryDefs()
        {
            // The stride between groups: entry k (0 to 5) of group i gets key i * 6 + k.
            int CountParam = 6;

            for (int i = 0; i < 20; i++)
            {
                // Example: i = 2 gives keys 12 to 17, each name being its resource string followed
                // by "3", the 1-based group number. A null resource leaves just the number,
                // because concatenation treats null as empty. Keys never repeat, so Add does not
                // throw.
                NameAosAkk.Add((bfsw_AnalogOutputSignalIDAkk)(i * CountParam + 0),
                    Application.Current.Resources["m_strAos_ua"] as string + (i + 1).ToString());
                NameAosAkk.Add((bfsw_AnalogOutputSignalIDAkk)(i * CountParam + 1),
                    Application.Current.Resources["m_strAos_ta"] as string + (i + 1).ToString());
                NameAosAkk.Add((bfsw_AnalogOutputSignalIDAkk)(i * CountParam + 2),
                    Application.Current.Resources["m_strAos_dua_tk"] as string + (i + 1).ToString());
                NameAosAkk.Add((bfsw_AnalogOutputSignalIDAkk)(i * CountParam + 3),
                    Application.Current.Resources["m_strAos_dua"] as string + (i + 1).ToString());
                NameAosAkk.Add((bfsw_AnalogOutputSignalIDAkk)(i * CountParam + 4),
                    Application.Current.Resources["m_strAos_dta"] as string + (i + 1).ToString());
                NameAosAkk.Add((bfsw_AnalogOutputSignalIDAkk)(i * CountParam + 5),
                    Application.Current.Resources["m_strAos_n_viravn"] as string + (i + 1).ToString());
            }
        }

        /// <summary>
        /// Runs when the type is first used, so Application.Current must exist by then, because the
        /// constructor reads its resources.
        /// </summary>
        protected static RepeyDictionaryDefs _model = new RepeyDictionaryDefs();
    }
}
