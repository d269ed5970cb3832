/*
 * Backs the settings page that links one sensor, chosen by IdxSensors, to up to two channels, each
 * tied to a battery, the cabinet or the room. UpdateSettings polls the device over Modbus. It
 * rebuilds Akbs as one entry per battery followed by a cabinet entry and a room entry, and marks
 * each entry busy when a used sensor is wired to it. It also loads SelectAkb1 and SelectAkb2 with
 * the objects this sensor feeds on channels 1 and 2, recording them in CurrentDevice.
 * ApplySettings later uses CurrentDevice to unlink those old objects, writes the panels' new
 * choices, then raises Settings_ModelView.IsNeedSaveSettings so a polling view model applies them.
 */
using Modbus.MemoryMap;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using REPEI.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace REPEI.ModelView.Settings
{
    /// <summary>
    /// Remembers which object a channel was linked to when last read from the device. TypeDev uses
    /// 0 for a battery, 1 for the cabinet and 2 for the room. NumDevv is the 1-based position in
    /// Akbs, and -1 means nothing is recorded, so ApplySettings unlinks nothing.
    /// </summary>
    class DopParamAkb
    {
        public int TypeDev;
        private int NumDev_ = -1;

        public int NumDevv
        {
            get
            {
                return NumDev_;
            }
            set
            {
                NumDev_ = value;
            }
        }
    }
    /// <summary>
    /// One selectable object (battery, cabinet or room) as shown in the view. TypeDev picks its
    /// kind and display name, and IsNotBusy tells whether a used sensor already occupies it.
    /// CurrentDevice is only filled in for the two channel panels of ConfigSensor_ModelView.
    /// </summary>
    class InfoAkbs_ModelForView : InfoAkbs_Model
    {
        /// <summary>
        /// Starts at -1, which the TypeDev setter treats as not connected; the field is public, so
        /// writing it directly skips every change notification.
        /// </summary>
        public int TypeDev_ = -1;
        private bool IsNotConnect_ = true;
        private bool IsNotBusy_ = true;

        public DopParamAkb CurrentDevice = new DopParamAkb();

        public InfoAkbs_ModelForView(int numAkb, string nameAkb, string dateTimeAkb) : base(numAkb, nameAkb, dateTimeAkb)
        {
        }

        public InfoAkbs_ModelForView(int numAkb) : base(numAkb)
        {
        }

        /// <summary>
        /// Copies number, name, time and kind from another entry into this one, so a panel instance
        /// keeps its place in the bindings while showing another object; IsNotBusy and
        /// CurrentDevice are not copied.
        /// </summary>
        public void LoadData(InfoAkbs_ModelForView copy)
        {
            NumAkb = copy.NumAkb;
            NameAkb = copy.NameAkb;
            DateTimeAkb = copy.DateTimeAkb;
            TypeDev = copy.TypeDev;
        }

        public int TypeDev
        {
            get
            {
                return TypeDev_;
            }
            set
            {
                TypeDev_ = value;
                // Negative kinds count as not connected, e.g. -1 gives IsNotConnect true, while 0
                // gives false.
                IsNotConnect = TypeDev < 0;
                NotifyPropertyChanged("TypeDev");
                // NameDevice is derived from TypeDev, so it has to be re-announced whenever the
                // kind changes.
                NotifyPropertyChanged("NameDevice");
                NotifyPropertyChanged("IsNotConnect");
            }
        }

        public string NameDevice
        {
            get {
                // A battery entry shows its number, e.g. NumAkb 3 shows "3"; cabinet, room and any
                // other kind show localized strings taken from the application resources.
                if (TypeDev == 0)
                    return NumAkb.ToString();
                else if (TypeDev == 1)
                    return (string)Application.Current.Resources["m_strCabinet"];
                else if (TypeDev == 2)
                    return (string)Application.Current.Resources["m_strPomesh"];
                else
                    return (string)Application.Current.Resources["m_strNotConn"];
            }
            // The assigned value is ignored; a set only makes bindings re-read the derived getter.
            set
            {
                NotifyPropertyChanged("NameDevice");
            }
        }

        public bool IsNotConnect
        {
            get
            {
                return IsNotConnect_;
            }
            set
            {
                IsNotConnect_ = value;
                NotifyPropertyChanged("IsNotConnect");
            }
        }
        public bool IsNotBusy
        {
            get
            {
                return IsNotBusy_;
            }
            set
            {
                IsNotBusy_ = value;
                NotifyPropertyChanged("IsNotBusy");
                // The brush depends on IsNotBusy, so both are announced together.
                NotifyPropertyChanged("BrushBackgroundBusy");
            }
        }
        public SolidColorBrush BrushBackgroundBusy
        {
            get
            {
                // An occupied entry gets the NoActiveColor resource brush, and a free one gets the
                // Transparent resource.
                if (IsNotBusy== false)
                    return (SolidColorBrush)Application.Current.Resources["NoActiveColor"];
                else
                    return (SolidColorBrush)Application.Current.Resources["Transparent"];
            }
            // Like NameDevice, a set only raises the notification and stores nothing.
            set
            {
                NotifyPropertyChanged("BrushBackgroundBusy");
            }
        }
    }
    class ConfigSensor_ModelView : BaseModelView
    {
        public static MemoryMapDevice.RepeyIdUst[] ListEnumSettings = { };
        /// <summary>
        /// 0-based index of the sensor this page configures; sensor ids on the device are 1-based,
        /// so the code compares and writes IdxSensors + 1.
        /// </summary>
        public int IdxSensors;
        public ObservableCollection<InfoAkbs_ModelForView> AkbsView
        {
            get
            {
                if (Akbs.Count() == 0)
                {
                    return Akbs;
                }
                else
                {
                    // Batteries only, since the last two entries are the cabinet and the room. For
                    // example, countAkk 3 gives 5 entries and this range covers indices 0 to 2.
                    // Each get builds a new collection.
                    return new ObservableCollection<InfoAkbs_ModelForView>(Akbs.ToList().GetRange(0, Akbs.Count - 2));
                }
            }
            set
            {
                NotifyPropertyChanged("AkbsView");
            }
        }

        public InfoAkbs_ModelForView ShkafView
        {
            get
            {
                if (Akbs.Count() == 0)
                {
                    return null;
                }
                else
                {
                    // The cabinet is second to last, at index countAkk.
                    return Akbs[Akbs.Count - 2];
                }
            }
            set
            {
                NotifyPropertyChanged("ShkafView");
            }
        }


        public InfoAkbs_ModelForView PomeshView
        {
            get
            {
                if (Akbs.Count() == 0)
                {
                    return null;
                }
                else
                {
                    // The room is always last, at index countAkk + 1.
                    return Akbs[Akbs.Count - 1];
                }
            }
            set
            {
                NotifyPropertyChanged("PomeshView");
            }
        }

        public ObservableCollection<InfoAkbs_ModelForView> Akbs { get; set; } = new ObservableCollection<InfoAkbs_ModelForView>();
        /// <summary>
        /// Panel for channel 1 (SelectAkb2 is the same for channel 2). The instance is kept and
        /// refilled through LoadData. Built with 0, it starts with TypeDev -1, meaning no object is
        /// chosen.
        /// </summary>
        public InfoAkbs_ModelForView SelectAkb1_ { get; set; } = new InfoAkbs_ModelForView(0);
        public InfoAkbs_ModelForView SelectAkb1
        {
            get { return SelectAkb1_; }
            set { SelectAkb1_ = value; NotifyPropertyChanged("SelectAkb1"); }
        }
        public InfoAkbs_ModelForView SelectAkb2_ { get; set; } = new InfoAkbs_ModelForView(0);
        public InfoAkbs_ModelForView SelectAkb2
        {
            get { return SelectAkb2_; }
            set { SelectAkb2_ = value; NotifyPropertyChanged("SelectAkb2"); }
        }
        private string SerialSensor_ = "";
        public string SerialSensor
        {
            get { return SerialSensor_; }
            set { SerialSensor_ = value; NotifyPropertyChanged("SerialSensor"); }
        }


        public bool IsHaveSign
        {
            get { return IsHaveSign_; }
            set { IsHaveSign_ = value; NotifyPropertyChanged("IsHaveSign"); }
        }
        private bool IsHaveSign_ = true;
        public ObservableCollection<Setting_Model> Settings { get; set; } = new ObservableCollection<Setting_Model>();
        private readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// Lets bindings read Akbs while the polling thread changes it, with
        /// _collectionOfObjectsSync as the lock. BeginInvoke queues this on the dispatcher of the
        /// last window in the list, so it runs after the constructor returns.
        /// </summary>
        public ConfigSensor_ModelView()
        {
            int lastWindowIdx = System.Windows.Application.Current.Windows.Count - 1;

            System.Windows.Application.Current.Windows[lastWindowIdx].Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Akbs, _collectionOfObjectsSync);
            }));
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            // With the port closed nothing is read and the method still reports success, leaving
            // all data as it was.
            if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
            {
                char[] charsToTrim = { 'M', 'T', 'R', 'B', '-', ' ' };
                // Trims the listed letters, hyphens and spaces from both ends, then leading zeros,
                // leaving the bare serial number. A failed read gives null and returns false.
                string nameSensor = Global.modbusClient.GetMemMap().GetNameSensor(IdxSensors);
                if (nameSensor == null) return false;
                SerialSensor = nameSensor.Trim(charsToTrim).TrimStart('0');

                //Обновление конфигурации устройств на АКБ, в шкафу и в помещении.
                //Создание InfoAkbs_ModelForView на каждый АКБ, шкаф и помещение.
                object countAkkObj = Global.modbusClient.GetMemMap().GetUstObj((int)MemoryMapDevice.RepeyIdUst.BFSW_SETID_NA);
                // A failed count read ends the poll with false before anything is changed.
                if (countAkkObj != null)
                {
                    int countAkk = (int)countAkkObj;
                    // The list is rebuilt only when the battery count changes, so between polls
                    // the entries otherwise keep their identity and state. Dispatcher.Invoke waits
                    // for the rebuild, so the indexing below already sees the new entries.
                    if (Akbs.Count != countAkk + 2)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
                        {
                            Akbs.Clear();
                            for (int i = 0; i < countAkk + 2; i++)
                            {
                                // The kind follows position: indices below countAkk are batteries
                                // (0), countAkk is the cabinet (1) and countAkk + 1 is the room
                                // (2). With countAkk 2, indices 0 and 1 give 0, index 2 gives 1
                                // and index 3 gives 2. NumAkb is index + 1.
                                int typeDev = (i == countAkk + 1) ? 2 : ((i == countAkk) ? 1 : 0);
                                Akbs.Add(new InfoAkbs_ModelForView(i + 1) { TypeDev = typeDev });
                            }
                        }));

                    }
                    //Получение имен АКБ
                    for (int i = 0; i < countAkk; i++)
                    {
                        Akbs[i].NameAkb = Global.modbusClient.GetMemMap().GetNameAkk(i);
                    }

                    // получение масок задействованнных датчиков
                    bool[] isUseSensorsIdx = Global.modbusClient.GetMemMap().GetIsUseSensorsIdx();
                    if (isUseSensorsIdx == null) return false;
                    //получение времни прошивки АКБ
                    DateTime[] dateTimeAkbs = Global.modbusClient.GetMemMap().GetDateTimeAkks(countAkk, 0);
                    if (dateTimeAkbs == null) return false;
                    for (int i = 0; i < countAkk; i++)
                    {
                        Akbs[i].DateTimeAkb = dateTimeAkbs[i];
                    }
                    //получение номеров датчиков всех объектов
                    // A failed read gives null: it is checked before the list is built, since
                    // new List<>(null) threw and ended the polling thread without the link check.
                    uint[] idsRead = Global.modbusClient.GetMemMap().GetIdsSensorOnAkk(countAkk, 0);
                    if (idsRead == null) return false;
                    // The ids follow Akbs order (batteries, then cabinet, then room), so
                    // idSensors[i] belongs to Akbs[i].
                    List<uint> idSensors = new List<uint>(idsRead);
                    idSensors.Add(Global.modbusClient.GetMemMap().GetIdSensorCabinet());
                    idSensors.Add(Global.modbusClient.GetMemMap().GetIdSensorPomesh());
                    //получение каналов к которым подключены датчики
                    ushort[] chanelsRead = Global.modbusClient.GetMemMap().GetChanelsSensorOnAkk(countAkk, 0);
                    if (chanelsRead == null) return false;
                    // The channels use the same order, so chanelSensors[i] also belongs to
                    // Akbs[i].
                    List<ushort> chanelSensors = new List<ushort>(chanelsRead);
                    chanelSensors.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorCabinet());
                    chanelSensors.Add((ushort)Global.modbusClient.GetMemMap().GetChanelSensorPomesh());

                    //Определение какие АКБ,шкаф или помещение подключены к данному датчику
                    for (int i = 0; i < idSensors.Count; i++)
                    {
                        bool isUseSensors = false;
                        //Определение используется ли датчик
                        for (int j = 0; j < isUseSensorsIdx.Length; j++)
                            if (((j + 1 == idSensors[i]) && isUseSensorsIdx[j]) == true)
                            {
                                isUseSensors = true;
                                break;
                            }
                        // если к объекту подключен используемый датчик:
                        if ((idSensors[i] < 30) && (chanelSensors[i] != 0) && isUseSensors)
                        {
                            // An entry is busy only when its id is below 30, its channel is
                            // nonzero and the sensor is marked used. A link unlinked by
                            // ApplySettings (id UInt32.MaxValue, channel 0) fails the first two
                            // tests and reads as free.
                            Akbs[i].IsNotBusy = false;
                            //Заодно заполним данными панельки
                            if (idSensors[i] == this.IdxSensors + 1)
                            {
                                //Датчик подключен к текущему объекту проверки               
                                if (chanelSensors[i] == 1)
                                {
                                    // Only this page's sensor fills a panel: channel 1 goes to
                                    // SelectAkb1, channel 2 to SelectAkb2, and any other channel
                                    // fills neither. A panel with no match keeps its previous
                                    // contents. CurrentDevice records the linked entry so
                                    // ApplySettings can unlink it later.
                                    SelectAkb1.LoadData(Akbs[i]);
                                    SelectAkb1.CurrentDevice.NumDevv = i + 1;
                                    // The kind is recomputed from position, with the same rule
                                    // used when the list was built.
                                    SelectAkb1.CurrentDevice.TypeDev = (i == countAkk + 1) ? 2 : ((i == countAkk) ? 1 : 0);
                                }
                                else if (chanelSensors[i] == 2)
                                {
                                    SelectAkb2.LoadData(Akbs[i]);
                                    SelectAkb2.CurrentDevice.NumDevv = i + 1;
                                    SelectAkb2.CurrentDevice.TypeDev = (i == countAkk + 1) ? 2 : ((i == countAkk) ? 1 : 0);
                                }
                            }

                        }
                        else
                            Akbs[i].IsNotBusy = true;
                    }
                    // The three views are derived from Akbs, so they are re-announced after each
                    // poll, and AkbsView hands out a fresh collection.
                    NotifyPropertyChanged("AkbsView");
                    NotifyPropertyChanged("ShkafView");
                    NotifyPropertyChanged("PomeshView");
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes this page's sensor links to the device memory map in three stages: the sensor's
        /// use flag, then unlinking the objects recorded in CurrentDevice, then linking the panels'
        /// current choices. Unlinking must come first so that, when old and new object are the
        /// same, the later write wins. Example: with IdxSensors 2, moving channel 1 from battery 3
        /// to the cabinet writes id MaxValue and channel 0 at battery index 2, then id 3 and
        /// channel 1 to the cabinet.
        /// </summary>
        internal void ApplySettings()
        {
            try
            {
                // The sensor is flagged used if either panel names an object; with both panels at
                // -1 it is flagged unused.
                if ((SelectAkb1.TypeDev != -1) || (SelectAkb2.TypeDev != -1))
                {
                    Global.modbusClient.GetMemMap().SetIsUseSensorsIdx(this.IdxSensors, true);
                }
                else
                {
                    Global.modbusClient.GetMemMap().SetIsUseSensorsIdx(this.IdxSensors, false);
                }
                if (SelectAkb1.CurrentDevice.NumDevv != -1)
                {
                    if (SelectAkb1.CurrentDevice.TypeDev == 0)
                    {
                        // Unlinking writes UInt32.MaxValue as the id and 0 as the channel, which
                        // UpdateSettings reads as free; NumDevv is 1-based, hence the - 1.
                        Global.modbusClient.GetMemMap().SetIdSensorOnAkk(SelectAkb1.CurrentDevice.NumDevv - 1, UInt32.MaxValue);
                        Global.modbusClient.GetMemMap().SetChanelsSensorOnAkk(SelectAkb1.CurrentDevice.NumDevv - 1, UInt32.MinValue);
                    }
                    else if (SelectAkb1.CurrentDevice.TypeDev == 1)
                    {
                        // The cabinet and the room each have a single slot, addressed as index 0.
                        Global.modbusClient.GetMemMap().SetIdSensorCabinet(0, UInt32.MaxValue);
                        Global.modbusClient.GetMemMap().SetChanelsSensorCabinet(0, UInt32.MinValue);
                    }
                    else if (SelectAkb1.CurrentDevice.TypeDev == 2)
                    {
                        Global.modbusClient.GetMemMap().SetIdSensorPomesh(0, UInt32.MaxValue);
                        Global.modbusClient.GetMemMap().SetChanelsSensorPomesh(0, UInt32.MinValue);
                    }
                }
                if (SelectAkb2.CurrentDevice.NumDevv != -1)
                {
                    if (SelectAkb2.CurrentDevice.TypeDev == 0)
                    {
                        Global.modbusClient.GetMemMap().SetIdSensorOnAkk(SelectAkb2.CurrentDevice.NumDevv - 1, UInt32.MaxValue);
                        Global.modbusClient.GetMemMap().SetChanelsSensorOnAkk(SelectAkb2.CurrentDevice.NumDevv - 1, UInt32.MinValue);
                    }
                    else if (SelectAkb2.CurrentDevice.TypeDev == 1)
                    {
                        Global.modbusClient.GetMemMap().SetIdSensorCabinet(0, UInt32.MaxValue);
                        Global.modbusClient.GetMemMap().SetChanelsSensorCabinet(0, UInt32.MinValue);
                    }
                    else if (SelectAkb2.CurrentDevice.TypeDev == 2)
                    {
                        Global.modbusClient.GetMemMap().SetIdSensorPomesh(0, UInt32.MaxValue);
                        Global.modbusClient.GetMemMap().SetChanelsSensorPomesh(0, UInt32.MinValue);
                    }
                }

                //Запись нового
                if (SelectAkb1.TypeDev == 0)
                {
                    // NumAkb is 1-based, so a panel built with NumAkb 0 writes nothing here.
                    if (SelectAkb1.NumAkb - 1 >= 0)
                    {
                        Global.modbusClient.GetMemMap().SetIdSensorOnAkk(SelectAkb1.NumAkb - 1, (UInt32)(this.IdxSensors + 1));
                        // The channel number follows the panel: SelectAkb1 links on channel 1,
                        // SelectAkb2 on channel 2.
                        Global.modbusClient.GetMemMap().SetChanelsSensorOnAkk(SelectAkb1.NumAkb - 1, 1);
                    }
                }
                else if (SelectAkb1.TypeDev == 1)
                {
                    Global.modbusClient.GetMemMap().SetIdSensorCabinet(0, (UInt32)(this.IdxSensors + 1));
                    Global.modbusClient.GetMemMap().SetChanelsSensorCabinet(0, 1);
                }
                else if (SelectAkb1.TypeDev == 2)
                {
                    Global.modbusClient.GetMemMap().SetIdSensorPomesh(0, (UInt32)(this.IdxSensors + 1));
                    Global.modbusClient.GetMemMap().SetChanelsSensorPomesh(0, 1);
                }


                if (SelectAkb2.TypeDev == 0)
                {
                    if (SelectAkb2.NumAkb - 1 >= 0)
                    {
                        Global.modbusClient.GetMemMap().SetIdSensorOnAkk(SelectAkb2.NumAkb - 1, (UInt32)(this.IdxSensors + 1));
                        Global.modbusClient.GetMemMap().SetChanelsSensorOnAkk(SelectAkb2.NumAkb - 1, 2);
                    }
                }
                else if (SelectAkb2.TypeDev == 1)
                {
                    Global.modbusClient.GetMemMap().SetIdSensorCabinet(0, (UInt32)(this.IdxSensors + 1));
                    Global.modbusClient.GetMemMap().SetChanelsSensorCabinet(0, 2);
                }
                else if (SelectAkb2.TypeDev == 2)
                {
                    Global.modbusClient.GetMemMap().SetIdSensorPomesh(0, (UInt32)(this.IdxSensors + 1));
                    Global.modbusClient.GetMemMap().SetChanelsSensorPomesh(0, 2);
                }

                // Signals the polling view models, such as DOut_ModelView and Functions_ModelView,
                // to push the written values with ApplyUsts.
                Settings_ModelView.IsNeedSaveSettings = true;

            }
            catch (Exception)
            {
                // Any exception is discarded: writes after the failing one are skipped, and this
                // call does not raise IsNeedSaveSettings.
                ;
            }

        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);
        }
    }
}
