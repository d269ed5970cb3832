/*
 * Shows and saves device settings for the settings screen. Preload fills three groups of
 * Setting_Model rows and one comment row from the RepeyUst descriptor table. The UpdateSettings
 * override then reads the current values from the device, holding the lock that WPF also uses for
 * these collections. UpdateCurrentModel writes changes back when the static IsNeedSaveSettings
 * flag is set. Two exports run on a background Task after a save dialog: GetConfigWithoutDialog
 * copies the device's project file to disk in blocks, and SetSettingsToXmlWithoutDialog writes all
 * settings, battery names and battery install dates as XML.
 */
using IRIS.Controls;
using Modbus.MemoryMap;
using Modbus.ModbusClient;
using Modbus.Utility;
using ModbusLib.ModbusClient;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using REPEI.Model;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Xml;
// The alias is not named Settings: inside REPEI.ModelView that name is the namespace REPEI.ModelView.Settings
using UstSettings = Modbus.MemoryMap.MemoryMapDevice.Settings;
using FileInfomations = Modbus.MemoryMap.MemoryMapDevice.FileInfomations;
using RepeyIdUst = Modbus.MemoryMap.MemoryMapDevice.RepeyIdUst;

namespace REPEI.ModelView
{
    class Settings_ModelView : BaseModelView
    {
        /// <summary>
        /// Static, so a save request applies to whichever instance runs UpdateCurrentModel next.
        /// </summary>
        public static bool IsNeedSaveSettings = false;

        public ObservableCollection<Setting_Model> Settings1 { get; set; } = new ObservableCollection<Setting_Model>();
        public ObservableCollection<Setting_Model> Settings2 { get; set; } = new ObservableCollection<Setting_Model>();
        public ObservableCollection<Setting_Model> Settings3 { get; set; } = new ObservableCollection<Setting_Model>();
        public ObservableCollection<Setting_Model> SettingComment { get; set; } = new ObservableCollection<Setting_Model>();

        /// <summary>
        /// Queued on the application dispatcher because EnableCollectionSynchronization has to be
        /// called on the UI thread. After that, WPF takes _collectionOfObjectsSync before reading
        /// Settings1..3, so edits made under that lock may come from other threads.
        /// </summary>
        public Settings_ModelView()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(Settings1, _collectionOfObjectsSync);
                BindingOperations.EnableCollectionSynchronization(Settings2, _collectionOfObjectsSync);
                BindingOperations.EnableCollectionSynchronization(Settings3, _collectionOfObjectsSync);
            })
            );
        }


        public bool IsHaveSign
        {
            get => IsHaveSign_;
            set { IsHaveSign_ = value; NotifyPropertyChanged("IsHaveSign"); }
        }
        bool IsHaveSign_ = true;

        private readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// The order of each array sets the row order in Settings1..3. UpdateSettings finds rows by
        /// the same position, so each array and its rows must stay in step.
        /// </summary>
        public static RepeyIdUst[] ListEnumSettingsGroup1 =
        {
            RepeyIdUst.BFSW_SETID_NAME_ORGANIZATION,
            RepeyIdUst.BFSW_SETID_NAME_OBJECT,
            RepeyIdUst.BFSW_SETID_DESIGN_CABINET,
            RepeyIdUst.BFSW_SETID_MODEL_ZPU
        };
        public static RepeyIdUst[] ListEnumSettingsGroup2 =
        {
            RepeyIdUst.BFSW_SETID_C,
            RepeyIdUst.BFSW_SETID_NA,
            RepeyIdUst.BFSW_SETID_NE
        };
        public static RepeyIdUst[] ListEnumSettingsGroup3 =
        {
            RepeyIdUst.BFSW_SETID_UNOM,
            RepeyIdUst.BFSW_SETID_ISHUNT_NOM
        };

        /// <summary>
        /// Path of the project file on the device, opened by GetConfigWithoutDialog.
        /// </summary>
        private string NameFileConfig = "/PRJ/project.bin";
        public override void Preload()
        {
            // All three groups are rebuilt if any one of them is empty, so a partly filled state
            // is never kept. Once every group has rows, the method does nothing.
            if ((Settings1.Count == 0) || (Settings2.Count == 0) || (Settings3.Count == 0))
            {
                Settings1.Clear();
                Settings2.Clear();
                Settings3.Clear();
                for (int i = 0; i < ListEnumSettingsGroup1.Length; i++)
                {
                    // Each row takes its label, scale divider, Modbus address, unit and limits
                    // from the descriptor. Group 1 keeps the descriptor's own type, while groups 2
                    // and 3 below are forced to EUT_Dounble.
                    UstSettings setting = RepeyUst.Instance.GetSetting((int)ListEnumSettingsGroup1[i]);
                    Settings1.Add(new Setting_Model((int)ListEnumSettingsGroup1[i],
                        (int)setting.groupID, "", setting.LongName, 101,
                        setting.Divider, (short)setting.AddrMb, setting.Dimension, (EnumUstType)setting.TypeUst, 0, null)
                    { min_ = setting.Min, max_ = setting.Max });

                }
                for (int i = 0; i < ListEnumSettingsGroup2.Length; i++)
                {
                    UstSettings setting = RepeyUst.Instance.GetSetting((int)ListEnumSettingsGroup2[i]);
                    Settings2.Add(new Setting_Model((int)ListEnumSettingsGroup2[i], (int)setting.groupID, "", setting.LongName, 101,
                       setting.Divider, (short)setting.AddrMb, setting.Dimension, EnumUstType.EUT_Dounble, 0, null) { min_ = setting.Min, max_ = setting.Max });


                }
                for (int i = 0; i < ListEnumSettingsGroup3.Length; i++)
                {
                    UstSettings setting = RepeyUst.Instance.GetSetting((int)ListEnumSettingsGroup3[i]);
                    Settings3.Add(new Setting_Model((int)ListEnumSettingsGroup3[i], (int)setting.groupID, "", setting.LongName, 101,
                         setting.Divider, (short)setting.AddrMb, setting.Dimension, EnumUstType.EUT_Dounble, 0, null)
                    { min_ = setting.Min, max_ = setting.Max });
                }


                // The comment is a single row with the descriptor's own type; UpdateSettings
                // writes to it as SettingComment[0].
                UstSettings s = RepeyUst.Instance.GetSetting((int)RepeyIdUst.BFSW_SETID_COMENTS);
                SettingComment.Add(new Setting_Model((int)RepeyIdUst.BFSW_SETID_COMENTS, (int)s.groupID, "", s.LongName, 101,
                      s.Divider, (short)s.AddrMb, s.Dimension, (EnumUstType)s.TypeUst, 0, null));

            }

        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            // WPF takes the same lock before reading Settings1..3, so the view never reads those
            // rows while Preload or the loops below change them.
            lock (_collectionOfObjectsSync)
            {
                Preload();
                // While the serial port is closed, nothing is read and the method still returns
                // true, so the rows keep their previous values.
                if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
                {
                    for (int i = 0; i < ListEnumSettingsGroup1.Length; i++)
                    {
                        // Group 1 values are cast to string, so GetUstObj has to return a string
                        // (or null) for these ids, or the cast throws InvalidCastException.
                        Settings1[i].StringValue = (string)Global.modbusClient.GetMemMap().GetUstObj((int)ListEnumSettingsGroup1[i]);
                    }
                    // Reads the values for the ids in RepeyUst.COMMON_SETTINGS_1; the loops below
                    // treat usts[k] as the value of COMMON_SETTINGS_1[k].
                    int[] usts = Global.modbusClient.GetMemMap().GetUstsCons(RepeyUst.COMMON_SETTINGS_1);
                    // A failed read returns false before groups 2 and 3 and the comment row are
                    // touched; group 1 has already been refreshed by then.
                    if (usts == null)
                        return false;
                    // Each read id is matched against the group's ids and its value goes to the
                    // row at the same position. For example, if COMMON_SETTINGS_1[3] is
                    // BFSW_SETID_NA, usts[3] goes to Settings2[1]. Group ids missing from the read
                    // list keep their old values.
                    for (int k = 0; k < usts.Length; k++)
                    {
                        for (int c = 0; c < ListEnumSettingsGroup2.Length; c++)
                            if (RepeyUst.COMMON_SETTINGS_1[k] == ListEnumSettingsGroup2[c])
                                Settings2[c].Value = usts[k];
                    }
                    for (int k = 0; k < usts.Length; k++)
                    {
                        for (int c = 0; c < ListEnumSettingsGroup3.Length; c++)
                            if (RepeyUst.COMMON_SETTINGS_1[k] == ListEnumSettingsGroup3[c])
                                Settings3[c].Value = usts[k];
                    }

                    // The comment row is read separately, as a string.
                    SettingComment[0].StringValue = (string)Global.modbusClient.GetMemMap().GetUstObj((int)RepeyIdUst.BFSW_SETID_COMENTS);
                }
            }
            return true;
        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);
            // Global.IsWaitSetUst stays true while ApplyUsts runs and for the fixed 2.5-second
            // wait after it.
            if (IsNeedSaveSettings)
            {
                Global.IsWaitSetUst = true;
                Global.modbusClient.GetMemMap().ApplyUsts();
                Thread.Sleep(2500);
                Global.IsWaitSetUst = false;
            }
            // Cleared after every call whether or not a save ran, so a request made during the
            // wait is dropped as well.
            IsNeedSaveSettings = false;
        }

        /// <summary>
        /// The dialog runs on the calling thread and the download on a started Task that is never
        /// awaited. The method returns true whether the dialog is cancelled or the download has
        /// only just started.
        /// </summary>
        public bool SetConfigToPk(string initialDirectory = null)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = initialDirectory == null ? "c:\\" : initialDirectory,
                Filter = "All files (*.*)|*.*|Repey Settings (*.bin)|*.bin",
                FilterIndex = 2,
                RestoreDirectory = true
            };

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                Task t = new Task(delegate { GetConfigWithoutDialog(saveFileDialog.FileName); });
                t.Start();
            }
            else return true;
            return true;
        }

        public bool GetConfigWithoutDialog(string path)
        {
            FileInfomations fileInfo = Global.modbusClient.GetMemMap().OpenFileInf(0x02, NameFileConfig);
            // The size returned by the open call sets the buffer size; a size of 0 skips the loop
            // and produces an empty file.
            int size = (int)fileInfo.sizeFile;
            byte[] fileContent = new byte[size];
            int cur = 0;
            while (cur < size)
            {
                // Each request asks for at most 241 bytes. For a size of 500 the blocks are 241,
                // 241 and 18 (500 - 482 = 18).
                byte len = ((size - cur) / 241) > 0 ? (byte)241 : (byte)((size - cur) % 241);

                byte[] block = Global.modbusClient.GetMemMap().GetBlockFile(fileInfo.id, cur, len);
                // An empty or missing block returns false before CloseFilePack runs and before
                // anything is written to path.
                if ((block == null) || (block.Length == 0))
                    return false;
                // Each reply has a length byte and a 4-byte packet number before the data, which
                // is why the copy starts at offset 5. The number of bytes copied is the requested
                // len.
                byte len_temp = block[0];
                UInt32 pkt_num = (uint)Modbus.Utility.Convert.GetDWord(block, 1);
                Array.Copy(block, 5, fileContent, cur, len);
                cur += len;
            }
            Global.modbusClient.GetMemMap().CloseFilePack(fileInfo.id);

            // FileMode.Create replaces any existing file, and this happens only after the whole
            // file has been read from the device.
            FileStream fs = new FileStream(path, FileMode.Create);
            fs.Write(fileContent, 0, fileContent.Length);
            fs.Close();

            return true;
        }

        public bool SetSettingsToXml(string initialDirectory = null)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {

                InitialDirectory = initialDirectory==null? "c:\\": initialDirectory ,
                Filter = "All files (*.*)|*.*|Repey Settings (*.repey)|*.repey",
                FilterIndex = 2,
                RestoreDirectory = true
            };

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                Task t = new Task(delegate { SetSettingsToXmlWithoutDialog(saveFileDialog.FileName); });
                t.Start();
            }
            else return true;
            return true;
        }
        public bool SetSettingsToXmlWithoutDialog(string path)
        {
            // Each index k of the descriptor table is read with GetUstObj(k), so a setting's id is
            // taken to be its position in this array.
            UstSettings[] settings = RepeyUst.Instance.GetSettings();
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootNode = xmlDoc.CreateElement("SettingsRepey");
            xmlDoc.AppendChild(rootNode);
            // The file is opened without truncation and emptied only just before the save, so a
            // failed read below leaves an existing file as it was.
            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate))
            {
                // Settings
                for (int k = 0; k < settings.Length; k++)
                {
                    object value = Global.modbusClient.GetMemMap().GetUstObj(k);
                    // Any unreadable setting returns false before the file is emptied.
                    if (value == null)
                        return false;

                    XmlElement userEl = xmlDoc.CreateElement("Setting");
                    // A missing setting entry is written with the name EMPTY.
                    if (settings[k] != null)
                        userEl.SetAttribute("Name", settings[k].LongName.ToString());
                    else
                        userEl.SetAttribute("Name", "EMPTY");
                    userEl.SetAttribute("Value", value.ToString());
                    rootNode.AppendChild(userEl);
                }


                // Имена АКБ
                object countAkkObj = Global.modbusClient.GetMemMap().GetUstObj((int)RepeyIdUst.BFSW_SETID_NA);
                if (countAkkObj == null)
                    return false;
                // The battery count is the value of BFSW_SETID_NA. The unboxing cast throws
                // InvalidCastException if GetUstObj returns any type other than a boxed int.
                int count = (int)countAkkObj;

                // Names, then dates, are written one entry per battery after all settings, with
                // batteries numbered from 1.
                for (int k = 0; k < count; k++)
                {
                    XmlElement userEl = xmlDoc.CreateElement("Setting");
                    // Each battery is labelled with its own number.
                    userEl.SetAttribute("Name", "Имя аккумулятора " + (k + 1));
                    string nameAkk = Global.modbusClient.GetMemMap().GetNameAkk(k);
                    userEl.SetAttribute("Value", nameAkk);
                    rootNode.AppendChild(userEl);
                }


                // Даты АКБ
                DateTime[] dateTimeAkks = Global.modbusClient.GetMemMap().GetDateTimeAkks(count, 0);
                // The loop below reads dateTimeAkks up to index count - 1, so a shorter array
                // throws IndexOutOfRangeException.
                if (dateTimeAkks == null)
                    return false;

                for (int k = 0; k < count; k++)
                {
                    XmlElement userEl = xmlDoc.CreateElement("Setting");
                    // Dates are labelled as dates, with the battery number.
                    userEl.SetAttribute("Name", "Дата установки аккумулятора " + (k + 1));
                    // DateTime.ToString uses the current culture, so the date format in the file
                    // depends on the machine's regional settings.
                    userEl.SetAttribute("Value", dateTimeAkks[k].ToString());
                    rootNode.AppendChild(userEl);
                }

                fs.SetLength(0);
                xmlDoc.Save(fs);
            }
            return true;
        }
    }
}
