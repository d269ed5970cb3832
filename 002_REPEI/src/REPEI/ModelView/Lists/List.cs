/*
 * Two view-models poll the Modbus memory map through Global.modbusClient and keep WPF-bound
 * observable collections of battery rows and sensor rows up to date. In each one, UpdateSettings
 * reads the battery-count setting and sizes the collection with placeholder rows. For batteries,
 * UpdateData then fills those rows in place from analog readings, discrete output signals, block
 * status bits and boolean algorithm settings. Every step runs only while the serial transport is
 * open, and any read that comes back null makes the method return false. Each constructor
 * registers its collection with BindingOperations, so later changes made under the same private
 * lock can come from a non-UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using REPEI.Model;
using NLog;
using Modbus.MemoryMap.MemoryMapDevice;
using System.Windows;
using Modbus.MemoryMap;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace REPEI.ModelView.Lists
{
    /// <summary>
    /// Keeps one Akb_model per battery, numbered from 1, and derives each battery's state,
    /// signalization level, short-circuit flag, voltage, temperature and alarm flags from the
    /// memory map.
    /// </summary>
    class AkbsList_ModelView : BaseModelView
    {

        /// <summary>
        /// Rows are added or removed only in UpdateSettings and Preload. UpdateData never changes
        /// the row count and only sets properties on existing rows.
        /// </summary>
        public ObservableCollection<Akb_model> Akbs { get; set; } = new ObservableCollection<Akb_model>();

        // Mapa pierwszy dla bool
        private Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst> MapBosToUstBool = new Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst>
        {
            {bfsw_BinaryOutputSignalID.SIGN_ALARM_1, RepeyIdUst.BFSW_SETID_V813},
            {bfsw_BinaryOutputSignalID.SIGN_ALARM_2, RepeyIdUst.BFSW_SETID_V813},
            {bfsw_BinaryOutputSignalID.SIGN_ALARM_3, RepeyIdUst.BFSW_SETID_V813},
            {bfsw_BinaryOutputSignalID.SIGN_ALARM_4, RepeyIdUst.BFSW_SETID_V813},
            {bfsw_BinaryOutputSignalID.SIGN_ALARM_5, RepeyIdUst.BFSW_SETID_V813},
            {bfsw_BinaryOutputSignalID.SIGN_WARN_2, RepeyIdUst.BFSW_SETID_V814},
            {bfsw_BinaryOutputSignalID.SIGN_WARN_3, RepeyIdUst.BFSW_SETID_V815},
            {bfsw_BinaryOutputSignalID.SIGN_WARN_4, RepeyIdUst.BFSW_SETID_V816},
        };

        // Mapa dla bool drugi
        private Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst> MapBosSignToUstBool = new Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst>
        {
            {bfsw_BinaryOutputSignalID.SIGN_WarnT_1, RepeyIdUst.BFSW_SETID_V813},
            {bfsw_BinaryOutputSignalID.SIGN_WarnT_2, RepeyIdUst.BFSW_SETID_V814},
            {bfsw_BinaryOutputSignalID.SIGN_WarnT_3, RepeyIdUst.BFSW_SETID_V815},
            {bfsw_BinaryOutputSignalID.SIGN_WarnT_4, RepeyIdUst.BFSW_SETID_V816},
        };

        // Tablica sygnałów aktywnych matematycznie dla Ust
        public static bfsw_BinaryOutputSignalID[] ListBaseSign = new bfsw_BinaryOutputSignalID[]
            {
                bfsw_BinaryOutputSignalID.SIGN_ALARM_1,
                bfsw_BinaryOutputSignalID.SIGN_ALARM_2,
                bfsw_BinaryOutputSignalID.SIGN_ALARM_3,
                bfsw_BinaryOutputSignalID.SIGN_ALARM_4,
                bfsw_BinaryOutputSignalID.SIGN_ALARM_5,
                bfsw_BinaryOutputSignalID.SIGN_WARN_1,
                bfsw_BinaryOutputSignalID.SIGN_WARN_2,
                bfsw_BinaryOutputSignalID.SIGN_WARN_3,
                bfsw_BinaryOutputSignalID.SIGN_WARN_4,

                bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON,
            };

        // Tablica sygnałów aktywnych matematycznie dla USt SIGNALIZATION
        public static bfsw_BinaryOutputSignalID[] ListBaseAvarSign = new bfsw_BinaryOutputSignalID[]
        {
                bfsw_BinaryOutputSignalID.SIGN_WarnT_1,
                bfsw_BinaryOutputSignalID.SIGN_WarnT_2,
                bfsw_BinaryOutputSignalID.SIGN_WarnT_3,
                bfsw_BinaryOutputSignalID.SIGN_WarnT_4,

                bfsw_BinaryOutputSignalID.SIGN_Z_WARN_BAC,
        };


        /// <summary>
        /// Lock object handed to EnableCollectionSynchronization. UpdateSettings takes it while
        /// clearing and refilling Akbs.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();
        public AkbsList_ModelView()
        {
            // Sets the inherited TimeDelaRequesDelay to 1000 for this view-model; the sensor list
            // leaves it at its inherited value.
            TimeDelaRequesDelay = 1000;

            // BeginInvoke queues the registration on the UI dispatcher and returns at once, so it
            // takes effect some time after the constructor finishes.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Akbs, _collectionOfObjectsSync);
            }));
        }

        /// <summary>
        /// Returns false only when the battery-count setting is missing. It returns true when the
        /// port is closed, and also when nothing changed.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
            {
                //количество АКБ
                object value_kol_akb = Global.modbusClient.GetMemMap().GetUstObj((int)RepeyIdUst.BFSW_SETID_NA);
                if (value_kol_akb == null) return false;

                // The setting is unboxed straight to int, so it must be stored as a boxed int or
                // this cast throws.
                int number = (int)value_kol_akb;

                // The list is rebuilt only when the battery count changes. Rebuilding replaces
                // every model with placeholders until the next data update. The list is changed
                // under the lock registered with the binding system.
                lock (_collectionOfObjectsSync)
                {
                    // Example: after Preload there are 20 rows; if the setting reads 16, the rows
                    // are cleared and 16 placeholders numbered 1 to 16 are added. A later pass
                    // that still reads 16 leaves them untouched.
                    if (Akbs.Count != number)
                    {
                        Akbs.Clear();
                        for (int i = 0; i < number; i++)
                        {
                            Akbs.Add(new Akb_model(i + 1, "——","——", SostAkb.SA_Normal));
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For each battery, works out a main state and a separate signalization level, then copies
        /// readings into the row. It returns false if any of the five memory-map reads comes back
        /// null.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
            {
                // Number of analog values stored per battery. Battery i's voltage sits at
                // i*kolDate and its temperature at i*kolDate + 1.
                int kolDate = (int)AnalogSignalSecondaryAkk.ANALOG_SIGNAL_SEC_AKK_Count;

                //Analog
                float[]? aosAkk = Global.modbusClient.GetMemMap().GetAOSSecondaryAkk();
                if (aosAkk == null) return false;

                //Discrete
                bool[]? dos = Global.modbusClient.GetMemMap().GetDOS();
                if (dos == null) return false;

                //Состояние блоков
                bool[]? bss = Global.modbusClient.GetMemMap().GetBSS();
                if (bss == null) return false;

                // ustBool runs parallel to RepeyUst.ALG_SETTINGS_BOOL: ustBool[y] holds the value
                // of the setting whose id is ALG_SETTINGS_BOOL[y].
                bool[] ustBool = Global.modbusClient.GetMemMap().GetUstsConsBool(RepeyUst.ALG_SETTINGS_BOOL);
                if (ustBool == null) return false;


                //Chanels
                int sizeAkbsToUpdate = Math.Min(aosAkk.Length / kolDate, Akbs.Count);

                // Only batteries that have both a full analog record and a row are updated.
                // Example: with 40 analog values, 2 per battery and 16 rows, the minimum is 16;
                // any further rows keep their old values.
                ushort[]? chanelsSensorOnAkk = Global.modbusClient.GetMemMap().GetChanelsSensorOnAkk(sizeAkbsToUpdate);
                if (chanelsSensorOnAkk == null) return false;

                for (int i = 0; i < sizeAkbsToUpdate; i++)
                {
                    //Проверка на привязанность
                    if (chanelsSensorOnAkk[i] != (int)itypeChanelsSensorOnAkk.Chanel_Inet && chanelsSensorOnAkk[i] != (int)itypeChanelsSensorOnAkk.Chanel_Ble)
                    {
                        // A battery whose channel is neither Inet nor Ble is reset and skipped, so
                        // none of its signals are evaluated.
                        Akbs[i].Reset();
                        continue;
                    }

                    //состояние АКБ
                    bool algAlignment = false;
                    // Warning and error flags for the main state; the error flag wins over the
                    // warning flag when both end up set.
                    bool isAlarmWarning = false;
                    bool isAlarmWarningError = false;

                    // Основная логика  сигнализации
                    for (int k = 0; k < ListBaseSign.Length; k++)
                    {
                        // Each signal id is the base index of a block in dos, and battery i's bit
                        // is at id + i. Example: for the third battery (i = 2), SIGN_ALARM_1 is
                        // read at (int)SIGN_ALARM_1 + 2.
                        if (dos[(int)ListBaseSign[k] + i] == true)
                        {
                            // The balancing signal only sets its own flag and never feeds the
                            // warning or error result.
                            if (ListBaseSign[k] == bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON)
                            {
                                algAlignment = true;
                                continue;
                            }

                            // Once an error is found, later signals can no longer change warning
                            // or error. The balancing check above still runs for them.
                            if (isAlarmWarningError == false)
                            {
                                // SIGN_WARN_1 always counts as a warning; it has no entry in
                                // MapBosToUstBool.
                                if (ListBaseSign[k] == bfsw_BinaryOutputSignalID.SIGN_WARN_1)
                                {
                                    isAlarmWarning = true;
                                }
                                else
                                {
                                    if (MapBosToUstBool.TryGetValue(ListBaseSign[k], out RepeyIdUst ustId))
                                    {
                                        for (int y = 0; y < ustBool.Length; y++)
                                        {
                                            // Linear search for the mapped setting. If it is true
                                            // the signal counts as an error, otherwise as a
                                            // warning. If the setting id is missing from
                                            // ALG_SETTINGS_BOOL, the signal adds nothing.
                                            if (RepeyUst.ALG_SETTINGS_BOOL[y] == ustId)
                                            {
                                                if (ustBool[y] == true)
                                                {
                                                    isAlarmWarningError = true;
                                                }
                                                else
                                                {
                                                    isAlarmWarning = true;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //Сигнализация

                    bool isWarningSignal = false;
                    // Second pass, over the signalization signals. It uses MapBosSignToUstBool
                    // with the same true-means-error rule.
                    bool isAlarmSignal = false;

                    for (int k = 0; k < ListBaseAvarSign.Length; k++)
                    {
                        // Stops at the first error, since an error already decides the
                        // signalization level.
                        if (isAlarmSignal) break;  // Если уже найдена ошибка, выходим из цикла

                        // Основная логика
                        if (dos[(int)ListBaseAvarSign[k] + i] == true)
                        {
                            // SIGN_Z_WARN_BAC always counts as a warning, whatever the settings
                            // say.
                            if (ListBaseAvarSign[k] == bfsw_BinaryOutputSignalID.SIGN_Z_WARN_BAC)
                            {
                                isWarningSignal = true;
                            }
                            else
                            {
                                if (MapBosSignToUstBool.TryGetValue(ListBaseAvarSign[k], out RepeyIdUst ustId))
                                {
                                    for (int y = 0; y < ustBool.Length; y++)
                                    {
                                        if (RepeyUst.ALG_SETTINGS_BOOL[y] == ustId)
                                        {
                                            if (ustBool[y] == true)
                                            {
                                                isAlarmSignal = true;
                                            }
                                            else
                                            {
                                                isWarningSignal = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A set CONNECT_SIGN bit marks the battery as disconnected. In that case the
                    // signalization level, voltage and temperature are not written, and the row
                    // keeps its previous values.
                    if (bss[(int)TypeBitArrayBSS_Sign.CONNECT_SIGN + i] == true)
                    {
                         Akbs[i].SostValue = SostAkb.SA_Disconnect;
                         Akbs[i].IsNotConnectBle = true;
                         Akbs[i].IsKz = false;  
                    }
                    else
                    {
                        // Priority for the main state: disconnected, then balancing, then error,
                        // then warning, then normal. Balancing hides an error found in the same
                        // pass.
                        if(algAlignment==true) Akbs[i].SostValue = SostAkb.SA_AlgViravnivanie;
                        else  Akbs[i].SostValue = (isAlarmWarningError == true) ? SostAkb.SA_Error : (isAlarmWarning == true) ? SostAkb.SA_Warning : SostAkb.SA_Normal;

                        // Example: a WarnT signal whose setting is true gives SA_Error here, even
                        // when the main state is SA_Normal.
                        Akbs[i].SostValueSignalization = (isAlarmSignal == true) ? SostAkb.SA_Error : (isWarningSignal == true) ? SostAkb.SA_Warning : SostAkb.SA_Normal;

                        //Kz
                        Akbs[i].IsKz = dos[(int)bfsw_BinaryOutputSignalID.SIGN_WARN_3 + i];
                        // IsKz, set on the line above, follows this battery's SIGN_WARN_3 bit
                        // directly.
                        Akbs[i].IsNotConnectBle=false;

                        //Datas
                        Akbs[i].VoltValue = aosAkk[i*kolDate + 0];
                        Akbs[i].TempValue = aosAkk[i*kolDate + 1];
                    }

                    // Voltage alarm flag: ALARM_2 or ALARM_3. It is computed for disconnected
                    // batteries too.
                    if (dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_3 + i] == true || dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_2 + i] == true)
                    {
                        Akbs[i].isAlarmU = true;
                    }
                    else
                    {
                        Akbs[i].isAlarmU = false;
                    }

                    // Temperature alarm flag: ALARM_4, ALARM_5 or WARN_4, also computed whatever
                    // the connection state.
                    if (dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_4 + i] == true ||
                        dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_5 + i] == true ||
                        dos[(int)bfsw_BinaryOutputSignalID.SIGN_WARN_4 + i] == true)
                    {
                        Akbs[i].isAlarmT = true;
                    }
                    else
                    {
                        Akbs[i].isAlarmT = false;
                    }
                }
            }
            // Also returns true when the port is closed and no row was touched.
            return true;
        }

        /// <summary>
        /// Adds 20 placeholder rows, without taking the lock. The first UpdateSettings pass whose
        /// count differs from the row count replaces them.
        /// </summary>
        public override void Preload()
        {
            for (int i = 0; i < 20; i++)
            {
                Akbs.Add(new Akb_model(i + 1, "——", "——", SostAkb.SA_Normal));
            }
        }

    }


    /// <summary>
    /// Keeps one Sensor_Model row per battery plus two extra rows, and fills in each row that has a
    /// bound sensor: serial number, software version, binding flag, state and sensor index.
    /// </summary>
    class SensorsList_ModelView : BaseModelView
    {
        public ObservableCollection<Sensor_Model> Sensors { get; set; } = new ObservableCollection<Sensor_Model>();

        /// <summary>
        /// Lock shared with the binding system for changes to Sensors.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();

        public SensorsList_ModelView()
        {
            // Queued on the UI dispatcher, as in the battery list, so registration happens after
            // construction.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Sensors, _collectionOfObjectsSync);
            }));
        }

        /// <summary>
        /// Rebuilds the whole row set on every call and then fills in the bound sensors. Everything
        /// happens within UpdateSettings; this class has no UpdateData override.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
            {
                //количество АКБ
                object value_kol_akb = Global.modbusClient.GetMemMap().GetUstObj((int)RepeyIdUst.BFSW_SETID_NA);
                if (value_kol_akb == null) return false;
                int number = (int)value_kol_akb;
                // A negative count is rejected here before any rows are touched.
                if (number < 0) return false;

                // The sensor list is rebuilt on every settings pass. It holds one row per battery,
                // followed by two extra rows for the cabinet and room sensors. It is changed under
                // the lock registered with the binding system.
                lock (_collectionOfObjectsSync)
                {
                    // Example: with 3 batteries, rows 1 to 3 start as SS_Disconnect, and rows 4
                    // and 5 are the extra rows, starting as SS_IsNotAkkDisconnect. i carries on
                    // from the first loop into the second.
                    Sensors.Clear();
                    int i = 0;
                    for (; i < number; i++)
                    {
                        Sensors.Add(new Sensor_Model(i+1, "  ——","——", SostSensor.SS_Disconnect));
                    }
                    for (; i < number + 2; i++)
                    {
                        Sensors.Add(new Sensor_Model(i + 1, "  ——", "——", SostSensor.SS_IsNotAkkDisconnect));
                    }
                }

                //Датчик
                bool[]? typeCanal = Global.modbusClient.GetMemMap().GetIsUseSensorsIdx();
                // Rows are already rebuilt at this point, so a failed read returns false and
                // leaves only placeholders.
                if (typeCanal == null)
                {
                    return false;
                }

                //IdsSensorOnAkk
                ushort[]? chanelsOnAkk = Global.modbusClient.GetMemMap().GetChanelsSensorOnAkk(number);
                if (chanelsOnAkk == null)
                {
                    return false;
                }
                // chanels and Ids are built parallel to Sensors: index y below number is battery
                // y, number is the cabinet sensor and number + 1 is the GetChanelSensorPomesh
                // sensor.
                List<ushort> chanels = new List<ushort>(chanelsOnAkk);
                //GetIdsSensorOnAkk
                uint[]? idsOnAkk = Global.modbusClient.GetMemMap().GetIdsSensorOnAkk(number);
                if (idsOnAkk == null)
                {
                    return false;
                }
                List<uint> Ids = new List<uint>(idsOnAkk);

                // The two extra entries are appended in the same order as the two extra rows.
                chanels.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorCabinet());
                Ids.Add(Global.modbusClient.GetMemMap().GetIdSensorCabinet());

                chanels.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorPomesh());
                Ids.Add(Global.modbusClient.GetMemMap().GetIdSensorPomesh());

                //Версии
                string[]? versions = Global.modbusClient.GetMemMap().GetNumVersionSensor((int)IdsSens_NumVersion.ID_INFO_NUM_VERSION, 0);
                // versions is indexed by sensor index j, the same index used for typeCanal.
                if (versions == null)
                {
                    return false;
                }

                // For each sensor index j in use, every row whose id equals j + 1 gets that
                // sensor's data. Example: if typeCanal[4] is true and Ids[1] is 5, row 2 shows
                // sensor 4's name and version.
                for (int j = 0; j < typeCanal.Length; j++)
                {
                    if (typeCanal[j] == false) continue;
                    for (int y = 0; y < Ids.Count; y++)
                    {
                        if (Ids[y] == j + 1)
                        {
                            // Channel 0 means the row has no assigned channel, so it stays a
                            // placeholder even when the id matches.
                            if (chanels[y] == 0) continue;

                            string numSerial = Global.modbusClient.GetMemMap().GetNameSensor((int)Ids[y] - 1);
                            // A missing name ends the pass with false, and rows filled so far keep
                            // their new values.
                            if (numSerial == null) return false;
                            // Example: "MTR-00123" loses M, T, R and - from both ends, giving
                            // "00123", and TrimStart then gives "123".
                            numSerial = numSerial.Trim(new char[] { 'M', 'T', 'R', 'B', '-', ' ' });
                            numSerial = numSerial.TrimStart(new char[] { '0' });

                            Sensors[y].SerialNum = numSerial;
                            Sensors[y].VersionPo = versions[j];
                            Sensors[y].IsBinding = true;
                            // The extra rows become SS_IsNotAkkNormal and battery rows become
                            // SS_Normal. This depends on each row still holding the state it was
                            // created with.
                            Sensors[y].SostValue = (Sensors[y].SostValue == SostSensor.SS_IsNotAkkDisconnect) ? SostSensor.SS_IsNotAkkNormal : SostSensor.SS_Normal;
                            // Stores the zero-based sensor index; the ids in Ids are one-based.
                            Sensors[y].IdxSensInList = Ids[y] - 1;
                            
                        }
                    }
                }
            }
            // Returns true even when the port is closed, in which case the rows are not rebuilt.
            return true;
        }
    }
}
