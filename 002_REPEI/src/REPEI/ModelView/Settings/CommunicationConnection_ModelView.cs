/*
 * Two view models for a settings page read device configuration through the shared Modbus memory
 * map and expose it as bound collections. Communication_ModelView rebuilds four serial-link
 * setting rows from the parameter table and, when the serial port is open, fills their values from
 * one block read. Connection_ModelView polls the cell count, the sensor slot flags, and each
 * cell's sensor id and channel. It splits the sensors into rows bound to cells, the cabinet and
 * the Pomesh entry, plus a list of in-use sensors bound nowhere. Bind, unbind, add and delete
 * calls write ids, channels, names and serials into the memory map. Binding raises
 * Settings_ModelView.IsNeedSaveSettings, which the update methods check in order to apply pending
 * settings. Both classes change their collections under lock objects that are registered with WPF
 * collection synchronization.
 */
using IRIS.Controls;
using Modbus.MemoryMap;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClient;
using ModbusLib.ModbusClient;
using OxyPlot.Annotations;
using REPEI.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace REPEI.ModelView.Settings
{
    class Communication_ModelView : BaseModelView
    {
        /// <summary>
        /// Order matters: row c of Settings is built from entry c. Values read from the device are
        /// placed by matching ids against this array, so adding an id here adds a row, and its
        /// value is filled only if COMMUN_SETTINGS_7 contains it.
        /// </summary>
        public static MemoryMapDevice.RepeyIdUst[] ListEnumSettings = new MemoryMapDevice.RepeyIdUst[]
        {
            MemoryMapDevice.RepeyIdUst.SETID_address,
            MemoryMapDevice.RepeyIdUst.SETID_speed,
            MemoryMapDevice.RepeyIdUst.SETID_parity,
            MemoryMapDevice.RepeyIdUst.SETID_stopbits
        };
        #region Свойства, поля
        public ObservableCollection<Setting_Model> Settings { get; set; } = new ObservableCollection<Setting_Model>();

        bool IsHaveSign_ = true;

        public bool IsHaveSign
        {
            get { return IsHaveSign_; }
            set
            {
                IsHaveSign_ = value;
                NotifyPropertyChanged("IsHaveSign");
            }
        }

        /// <summary>
        /// Lock held by UpdateSettings and registered for Settings, so the binding engine reads the
        /// collection under the same lock that the rebuild holds.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();


        #endregion
        public Communication_ModelView()
        {
            // BeginInvoke queues the registration on the UI dispatcher and returns at once, so it
            // runs after the constructor; the registration is done on the UI thread, as WPF
            // expects.
            Application.Current.Dispatcher.BeginInvoke(
                      new Action(() =>
                      {
                          BindingOperations.EnableCollectionSynchronization(Settings, _collectionOfObjectsSync);
                      }));
        }
        /// <summary>
        /// Rebuilds the rows from the parameter table on each call, so any row values not yet
        /// applied are replaced. Returns false only when the port is open and the block read gives
        /// null; with the port closed, the rows keep what the Setting_Model constructor gave them
        /// and true is returned.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            lock (_collectionOfObjectsSync)
            {

                Settings.Clear();

                for (int a = 0; a < ListEnumSettings.Length; a++)
                {
                    // Each row takes its name, divider, Modbus address, dimension, type and list
                    // items from the parameter descriptor, with min_ and max_ copied from it as
                    // well.
                    var st = ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeyUst.Instance.GetSetting((int)ListEnumSettings[a]);
                    Settings.Add(
                        new Setting_Model((int)ListEnumSettings[a], (int)st.groupID, "", st.LongName, 101, st.Divider, (short)st.AddrMb, st.Dimension, (EnumUstType)st.TypeUst, 0, st.ParamForCB)
                        { min_ = st.Min, max_ = st.Max });

                }

                var memMap = Global.modbusClient.GetMemMap();
                // Values are requested only while the serial port is open, so offline the rows are
                // shown with their descriptors alone.
                if (memMap.modbusTransport.SerialIsOpen())
                {
                    var commValues = memMap.GetUstsCons(ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeyUst.COMMUN_SETTINGS_7);
                    if (commValues == null)
                        return false;

                    // commValues[b] belongs to COMMUN_SETTINGS_7[b], and the inner loop finds the
                    // row with that id. For example, if entry 1 of that array is SETID_speed,
                    // commValues[1] goes to Settings[1], the speed row. Ids in the block that have
                    // no row are ignored.
                    for (int b = 0; b < commValues.Length; b++)
                    {
                        for (int c = 0; c < ListEnumSettings.Length; c++)
                        {
                            if (ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeyUst.COMMUN_SETTINGS_7[b] == ListEnumSettings[c])
                            {
                                Settings[c].Value = commValues[b];
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Runs the base update first. Then, if the shared save flag is set, it writes pending
        /// settings to the device with ApplyUst and ApplyUsts, keeping Global.IsWaitSetUst raised
        /// through a fixed 2500 ms blocking pause.
        /// </summary>
        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);
            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;

                var memMap = Global.modbusClient.GetMemMap();
                memMap.ApplyUst();
                memMap.ApplyUsts();
                System.Threading.Thread.Sleep(2500);
                Global.IsWaitSetUst = false;
            }
            // Cleared on both paths, so a save request is handled at most once per call and is
            // never carried into the next update.
            Settings_ModelView.IsNeedSaveSettings = false;
        }
    }


    class Connection_ModelView : BaseModelView
    {
        /// <summary>
        /// Entries 0 to Count-3 stand for cells in order, Count-2 is the cabinet sensor and Count-1
        /// is the Pomesh sensor. Methods that index device arrays rely on this layout matching id
        /// and channel lists that have the cabinet and then the Pomesh value appended.
        /// </summary>
        public ObservableCollection<SensorByAkk_Model> Sensors { get; set; } = new ObservableCollection<SensorByAkk_Model>();
        /// <summary>
        /// Sensor slots that are in use on the device but bound to no cell, cabinet or Pomesh
        /// entry. UpdateSettings refills it, and the add, bind and unbind calls edit it.
        /// </summary>
        public ObservableCollection<Sensor_Model> SensorsToNetwork { get; set; } = new ObservableCollection<Sensor_Model>();

        /// <summary>
        /// Starts true so the first pass of the polling loop reads the layout. It is cleared after
        /// a successful read and set again when the loop ends on cancellation.
        /// </summary>
        public bool isNeedUpdateSettings = true;
        private readonly object _collectionOfObjectsSync = new object();
        private readonly object _sensorsToNetworkSync = new object();
        public static MemoryMapDevice.RepeyIdUst[] ListEnumSettings = new MemoryMapDevice.RepeyIdUst[]
        {
        };
        public Connection_ModelView()
        {
            // Each collection is registered with its own lock on the UI thread through the
            // dispatcher, after the constructor has returned.
            Application.Current.Dispatcher.BeginInvoke(
              new Action(() =>
              {
                  BindingOperations.EnableCollectionSynchronization(Sensors, _collectionOfObjectsSync);
              }));
            Application.Current.Dispatcher.BeginInvoke(
              new Action(() =>
              {
                  BindingOperations.EnableCollectionSynchronization(SensorsToNetwork, _sensorsToNetworkSync);
              }));
        }

        /// <summary>
        /// Fills a default layout of 19 cell entries plus the two tail entries, both created with
        /// IsBinding true and only the cabinet one connected, so the page has rows before the
        /// device count is read. UpdateSettings replaces this layout when the device count is not
        /// 19, since 19+2 is 21.
        /// </summary>
        public override void Preload()
        {
            Sensors.Clear();
            for (int a = 1; a <= 19; a++)
            {
                Sensors.Add(new SensorByAkk_Model(a, "", "——", SostSensor.SS_Disconnect));
            }
            Sensors.Add(new BindSensoCabinet_Model(Sensors.Count + 1, "", "", SostSensor.SS_IsConnect) { IsBinding = true });
            Sensors.Add(new BindSensorPomesh_Model(Sensors.Count + 1, "", "", SostSensor.SS_Disconnect) { IsBinding = true });
        }
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            // Number of cells, taken from the device setting BFSW_SETID_NA; null makes the pass
            // return false before anything changes.
            var countAkkObj = Global.modbusClient.GetMemMap().GetUstObj((int)MemoryMapDevice.RepeyIdUst.BFSW_SETID_NA);
            if (countAkkObj == null)
                return false;
            int countAkk = (int)countAkkObj;


            // The list is rebuilt only when the cell count from the device changes. Rebuilding on
            // every poll would reset the bindings the user sees between reads. The lists are
            // changed under the locks registered with the binding system.
            lock (_collectionOfObjectsSync)
            {
                if (Sensors.Count != countAkk + 2)
                {
                    Sensors.Clear();
                    for (int a = 1; a <= countAkk; a++)
                    {
                        Sensors.Add(new SensorByAkk_Model(a, "", "——", SostSensor.SS_Disconnect));
                    }
                    Sensors.Add(new BindSensoCabinet_Model(Sensors.Count + 1, "", "", SostSensor.SS_IsConnect) { IsBinding = true });
                    Sensors.Add(new BindSensorPomesh_Model(Sensors.Count + 1, "", "", SostSensor.SS_Disconnect) { IsBinding = true });

                }
            }

            // Reads the in-use flags for all sensor slots and each cell's sensor id and channel.
            // Any null read ends the pass with false, after the layout rebuild but before any
            // binding or network row changes.
            bool[] slotInUse = Global.modbusClient.GetMemMap().GetIsFreeCellSesor();
            if (slotInUse == null) return false;
            var chanelArray = Global.modbusClient.GetMemMap().GetChanelsSensorOnAkk(countAkk);
            if (chanelArray == null) return false;
            var chanelArrayList = new List<ushort>(chanelArray);

            var idsArray = Global.modbusClient.GetMemMap().GetIdsSensorOnAkk(countAkk);
            if (idsArray == null) return false;
            var idsArrayList = new List<uint>(idsArray);

            // The cabinet and then the Pomesh values are appended so that index b in these lists
            // matches Sensors[b]; with 19 cells, the cabinet is at 19 and Pomesh at 20.
            chanelArrayList.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorCabinet());
            idsArrayList.Add(Global.modbusClient.GetMemMap().GetIdSensorCabinet());

            chanelArrayList.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorPomesh());
            idsArrayList.Add(Global.modbusClient.GetMemMap().GetIdSensorPomesh());
            // SensorsToNetwork is emptied and rebuilt from scratch on each pass.
            lock (_sensorsToNetworkSync)
                SensorsToNetwork.Clear();
            // slotInUse[a] is true when sensor slot a is in use. A slot stores id a+1, so id
            // 0 never refers to a sensor.
            for (int a = 0; a < slotInUse.Length; a++)
            {

                bool IsFindBindSensor = false;
                if (slotInUse[a])
                {
                    for (int b = 0; b < idsArrayList.Count; b++)
                    {
                        // Every entry holding this slot's id is visited, so a slot bound to
                        // several entries updates each of them.
                        if (idsArrayList[b] == a + 1)
                        {
                            // A zero channel means the entry names the slot but is not active. It
                            // is shown disconnected with no serial and does not count as a
                            // binding.
                            if (chanelArrayList[b] != 0)
                            {
                                string numName = Global.modbusClient.GetMemMap().GetNameSensor((int)idsArrayList[b] - 1);
                                if (numName == null) return false;
                                // Trim drops the listed characters from both ends and TrimStart
                                // drops leading zeros, so a stored name "MTBR-000012345" is shown
                                // as "12345".
                                numName = numName.Trim(new char[] { 'M', 'T', 'R', 'B', '-', ' ' });
                                numName = numName.TrimStart('0');
                                Sensors[b].SerialNum = numName;
                                Sensors[b].IsBinding = true;
                                Sensors[b].SostValue = SostSensor.SS_IsConnect;
                                // IdxSensInList keeps the slot index, which is the id minus 1; the
                                // unbind calls and UpdateViewBySensorIdx use it to find the slot
                                // again.
                                Sensors[b].IdxSensInList = idsArrayList[b] - 1;
                                Sensors[b].NumChannel = chanelArrayList[b];
                                IsFindBindSensor = true;
                            }
                            else
                            {
                                Sensors[b].IsBinding = false;
                                Sensors[b].SostValue = SostSensor.SS_Disconnect;
                                Sensors[b].SerialNum = "";
                            }
                        }
                    }
                    // An in-use slot that no entry binds with a nonzero channel is listed as
                    // available for binding. Its row number is a+1, and its name is read by slot
                    // index a.
                    if (!IsFindBindSensor)
                    {
                        string numName = Global.modbusClient.GetMemMap().GetNameSensor(a);
                        if (numName == null) return false;
                        numName = numName.Trim(new char[] { 'M', 'T', 'R', 'B', '-', ' ' });
                        numName = numName.TrimStart('0');
                        lock (_sensorsToNetworkSync)
                            SensorsToNetwork.Add(new Sensor_Model(a + 1, numName, "——", SostSensor.SS_IsConnect) { IsBinding = false });
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Re-reads the device layout and marks as disconnected any entry whose IdxSensInList is
        /// idx while the device no longer stores id idx+1 at that entry's position. Entries that
        /// point at other slots are left alone, and any failed read returns without changes.
        /// </summary>
        internal void UpdateViewBySensorIdx(int idx)
        {
            var countAkkObj = Global.modbusClient.GetMemMap().GetUstObj((int)MemoryMapDevice.RepeyIdUst.BFSW_SETID_NA);
            if (countAkkObj == null)
                return;
            int countAkk = (int)countAkkObj;

            bool[] slotInUse = Global.modbusClient.GetMemMap().GetIsFreeCellSesor();
            if (slotInUse == null) return;
            var chanelArray = Global.modbusClient.GetMemMap().GetChanelsSensorOnAkk(countAkk);
            if (chanelArray == null) return;
            var chanelArrayList = new List<ushort>(chanelArray);

            var idsArray = Global.modbusClient.GetMemMap().GetIdsSensorOnAkk(countAkk);
            if (idsArray == null) return;
            var idsArrayList = new List<uint>(idsArray);

            chanelArrayList.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorCabinet());
            idsArrayList.Add(Global.modbusClient.GetMemMap().GetIdSensorCabinet());

            chanelArrayList.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorPomesh());
            idsArrayList.Add(Global.modbusClient.GetMemMap().GetIdSensorPomesh());
            for (int a = 0; a < Sensors.Count; a++)
            {
                if (Sensors[a].IdxSensInList == idx)
                {
                    if (idsArrayList[a] != idx + 1)
                    {
                        Sensors[a].IsBinding = false;
                        Sensors[a].SostValue = SostSensor.SS_Disconnect;
                        Sensors[a].SerialNum = "";
                    }
                }
            }
        }
        /// <summary>
        /// Polls until cancelled. The layout is read through UpdateSettings once per run, then
        /// UpdateData runs on every pass with a TimeDelaRequesDelay pause. After a failed read,
        /// CheckConnectAndMessage decides whether to go on; if it says no, or cancellation was
        /// requested, the method returns at once and skips the block after the loop.
        /// </summary>
        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                if (isNeedUpdateSettings)
                {
                    // On failure the flag stays set, so the layout read is tried again on the next
                    // pass.
                    var result = UpdateSettings(cancellationToken);
                    if (!result)
                    {
                        if (cancellationToken.IsCancellationRequested || !CheckConnectAndMessage(cancellationToken))
                            return;
                    }
                    else
                        isNeedUpdateSettings = false;
                }

                var dataRead = UpdateData(cancellationToken);

                if (!dataRead)
                {
                    if (cancellationToken.IsCancellationRequested || !CheckConnectAndMessage(cancellationToken))
                        return;
                }
                Thread.Sleep(TimeDelaRequesDelay);
            }
            // Reached only when the loop ends on cancellation. The next run re-reads the layout,
            // and bindings changed on this page are sent with ApplyUsts while IsWaitSetUst is
            // raised for the 2500 ms pause.
            isNeedUpdateSettings = true;
            if (Settings_ModelView.IsNeedSaveSettings)
            {
                Settings_ModelView.IsNeedSaveSettings = false;
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap().ApplyUsts();
                System.Threading.Thread.Sleep(2500);
                Global.IsWaitSetUst = false;
            }
            Settings_ModelView.IsNeedSaveSettings = false;
        }
        /// <summary>
        /// Binds sensor slot idxSensors to Sensors entry idxAkk. The device gets id idxSensors+1
        /// and channel 1 in the cell, cabinet or Pomesh registers, and the slot is marked in use.
        /// The matching row leaves SensorsToNetwork, and the save flag is raised. Example: binding
        /// slot 4 to cell 2 writes id 5 and channel 1 for cell 2 and sets IdxSensInList to 4.
        /// </summary>
        public void BindSensorsToAkk(int idxAkk, int idxSensors)
        {
            // The last two entries map to the single cabinet and Pomesh registers at index 0; any
            // other index is used as a cell index.
            if (idxAkk == Sensors.Count - 2)
            {
                Global.modbusClient.GetMemMap().SetIdSensorCabinet(0, (uint)(idxSensors + 1));
                Global.modbusClient.GetMemMap().SetChanelsSensorCabinet(0, 1);
            }
            else if (idxAkk == Sensors.Count - 1)
            {
                Global.modbusClient.GetMemMap().SetIdSensorPomesh(0, (uint)(idxSensors + 1));
                Global.modbusClient.GetMemMap().SetChanelsSensorPomesh(0, 1);
            }
            else
            {
                Global.modbusClient.GetMemMap().SetIdSensorOnAkk(idxAkk, (uint)(idxSensors + 1));
                Global.modbusClient.GetMemMap().SetChanelsSensorOnAkk(idxAkk, 1);
            }

            Global.modbusClient.GetMemMap().SetIsUseSensorsIdx(idxSensors, true);
            Sensors[idxAkk].IsBinding = true;
            lock (_sensorsToNetworkSync)
                for (int a = 0; a < SensorsToNetwork.Count; a++)
                {
                    // Removes the first network row whose serial equals this entry's
                    // SerialNumForConnect, so the match is by serial and not by slot number.
                    if (SensorsToNetwork[a].SerialNumForConnect == Sensors[idxAkk].SerialNumForConnect)
                    {
                        SensorsToNetwork.RemoveAt(a);
                        break;
                    }
                }
            Sensors[idxAkk].IdxSensInList = (uint)(idxSensors);
            Sensors[idxAkk].NumChannel = 1;
            Sensors[idxAkk].SostValue = SostSensor.SS_IsConnect;
            Settings_ModelView.IsNeedSaveSettings = true;
        }

        /// <summary>
        /// Removes the row and writes serial 0 to slot sensor.Idx in the device map; in-use flags
        /// and bindings are not touched.
        /// </summary>
        internal void DeleteSensorInList(Sensor_Model sensor)
        {
            lock (_sensorsToNetworkSync)
                SensorsToNetwork.Remove(sensor);
            Global.modbusClient.GetMemMap().SetSerialSensor(sensor.Idx, 0);
        }

        /// <summary>
        /// Returns the device slot used, or -1 when the in-use read fails, the serial is already
        /// present or no slot is free. The serial is padded to 9 digits for the stored name; for
        /// example, "12345" becomes "MTBR-000012345".
        /// </summary>
        internal int AddSerialToList(string text)
        {
            // serial is used for the duplicate checks and for parsing. The zero-padded
            // serialFileName is used only for the stored name, and PadLeft leaves strings of 9 or
            // more characters unchanged.
            string serial = text;
            string serialFileName = text.PadLeft(9, '0');
            var slotInUse = Global.modbusClient.GetMemMap().GetIsFreeCellSesor();
            if (slotInUse == null)
                return -1;
            // A serial counts as a duplicate only while its slot is still in use, so rows left
            // over from freed slots do not block adding it again.
            for (int a = 0; a < SensorsToNetwork.Count(); a++)
            {
                if (serial == SensorsToNetwork[a].SerialNumForConnect && slotInUse[SensorsToNetwork[a].Idx])
                {
                    MessageWindow.ShowDialogMessage((string)System.Windows.Application.Current.Resources["m_strSensorHasBeenAdded"],
                        (string)System.Windows.Application.Current.Resources["m_strWarning"]);
                    return -1;
                }
            }
            for (int a = 0; a < Sensors.Count(); a++)
            {
                if (serial == Sensors[a].SerialNumForConnect && slotInUse[(int)Sensors[a].IdxSensInList])
                {
                    MessageWindow.ShowDialogMessage((string)System.Windows.Application.Current.Resources["m_strSensorHasBeenAdded"],
                        (string)System.Windows.Application.Current.Resources["m_strWarning"]);
                    return -1;
                }
            }

            // Takes the lowest-numbered free slot; idxSens stays -1 when every slot is in use.
            int idxSens = -1;
            for (int a = 0; a < slotInUse.Length; a++)
            {
                if (!slotInUse[a])
                {
                    idxSens = a;
                    break;
                }
            }
            if (idxSens < 0)
                return idxSens;
            // uint.Parse throws on text that is not an unsigned decimal number in range, and by
            // then the name has already been written.
            Global.modbusClient.GetMemMap().SetNameSensor(idxSens, "MTBR-" + serialFileName);
            Global.modbusClient.GetMemMap().SetSerialSensor(idxSens, uint.Parse(serial));
            lock (_sensorsToNetworkSync)
                SensorsToNetwork.Add(new Sensor_Model(idxSens + 1, serial, "", SostSensor.SS_IsConnect));
            return idxSens;
        }

        /// <summary>
        /// Clears a cell's binding in the device with channel 0 and id uint.MaxValue, which no slot
        /// id a+1 in UpdateSettings can equal. It then resets the version text and runs the shared
        /// unbind logic.
        /// </summary>
        public void UnBindSensorsOfAkk(int idxAkk, bool IsUseOff = true)
        {
            Global.modbusClient.GetMemMap().SetChanelsSensorOnAkk(idxAkk, 0);
            Global.modbusClient.GetMemMap().SetIdSensorOnAkk(idxAkk, uint.MaxValue);
            Sensors[idxAkk].VersionPo = "——";

            UnBindSensors(idxAkk, IsUseOff);
        }
        /// <summary>
        /// Shared tail of the unbind calls, run after the caller has cleared the device registers
        /// for idxAkk. It clears the entry, then frees the slot only if no other entry still binds
        /// it with a nonzero channel. IsUseOff true also zeroes the slot's serial; false keeps the
        /// serial and returns the sensor to SensorsToNetwork so it can be bound again.
        /// </summary>
        public void UnBindSensors(int idxAkk, bool IsUseOff)
        {

            // The serial is captured before the entry is cleared because the network row built
            // below needs it.
            string serialNum = Sensors[idxAkk].SerialNumForConnect;
            Sensors[idxAkk].SostValue = SostSensor.SS_Disconnect;
            Sensors[idxAkk].SerialNumForConnect = "";
            Sensors[idxAkk].IsBinding = false;

            // The lists are rebuilt with Sensors.Count-2 cells plus the cabinet and Pomesh values
            // so their indices match Sensors. A null read returns with the entry already cleared
            // and the slot flags unchanged.
            var idsArray = Global.modbusClient.GetMemMap().GetIdsSensorOnAkk(Sensors.Count - 2);
            if (idsArray == null) return;
            var idsArrayList = new List<uint>(idsArray);
            idsArrayList.Add(Global.modbusClient.GetMemMap().GetIdSensorCabinet());
            idsArrayList.Add(Global.modbusClient.GetMemMap().GetIdSensorPomesh());

            var chanelArray = Global.modbusClient.GetMemMap().GetChanelsSensorOnAkk(Sensors.Count - 2);
            if (chanelArray == null) return;
            var chanelArrayList = new List<ushort>(chanelArray);
            chanelArrayList.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorCabinet());
            chanelArrayList.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorPomesh());


            // Example: slot 3 is bound to cell 0 and to the cabinet. Unbinding cell 0 finds the
            // cabinet still holding id 4 with a nonzero channel, so the slot stays in use.
            bool IsBindInAkk = true;
            for (int a = 0; a < idsArrayList.Count; a++)
            {
                if (idxAkk != a && idsArrayList[a] == Sensors[idxAkk].IdxSensInList + 1 && chanelArrayList[a] != 0)
                {
                    IsBindInAkk = false;
                    break;
                }
            }
            if (IsBindInAkk)
            {
                if (IsUseOff)
                {
                    Global.modbusClient.GetMemMap().SetIsUseSensorsIdx((int)Sensors[idxAkk].IdxSensInList, false);
                    Global.modbusClient.GetMemMap().SetSerialSensor((int)Sensors[idxAkk].IdxSensInList, 0);
                }
                else
                {
                    Global.modbusClient.GetMemMap().SetIsUseSensorsIdx((int)Sensors[idxAkk].IdxSensInList, false);
                    // The copy keeps the entry's other fields; NumSensor becomes the slot id and
                    // SerialNum the serial captured above.
                    Sensor_Model sensorForList = new Sensor_Model(Sensors[idxAkk]);
                    sensorForList.NumSensor = (int)Sensors[idxAkk].IdxSensInList + 1;
                    sensorForList.SerialNum = serialNum;
                    lock (_sensorsToNetworkSync)
                        SensorsToNetwork.Add(sensorForList);
                }
            }

        }

        /// <summary>
        /// Cabinet variant: clears the cabinet registers, then unbinds the entry at Count-2.
        /// </summary>
        public void UnBindSensorsOfCab(bool IsUseOff = true)
        {
            Global.modbusClient.GetMemMap().SetChanelsSensorCabinet(0, 0);
            Global.modbusClient.GetMemMap().SetIdSensorCabinet(0, uint.MaxValue);

            int idxAkk = Sensors.Count - 2;
            UnBindSensors(idxAkk, IsUseOff);
        }
        /// <summary>
        /// Pomesh variant: clears the Pomesh registers, then unbinds the last entry.
        /// </summary>
        public void UnBindSensorsOfPomesh(bool IsUseOff = true)
        {
            Global.modbusClient.GetMemMap().SetChanelsSensorPomesh(0, 0);
            Global.modbusClient.GetMemMap().SetIdSensorPomesh(0, uint.MaxValue);

            int idxAkk = Sensors.Count - 1;
            UnBindSensors(idxAkk, IsUseOff);
        }
    }
}
