/*
 * Models one slot that is assigned a binary-output signal id, and builds the shared menu from
 * which such ids are picked. Setting IdSign derives the resource key from the
 * kiwi_BinaryOutputSignalID name and raises the properties that depend on the id. IdSignView is
 * the path that also marks the settings for saving. Name comes from the resources and falls back
 * to RepeySignsDO's table. LoadMainMenu fills the static Items collection from
 * RepeySignsDO.ListAlgs, starting with a "not selected" entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using REPEI.Helpers;
using REPEI.Model;
using Modbus.MemoryMap;
using kiwi_BinaryOutputSignalID = ModbusLib.ModbusClient.MemoryMapDevice.Param.kiwi_BinaryOutputSignalID;
using RepeySignDO = ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeySignDO;
using RepeySignsDO = ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeySignsDO;

namespace REPEI.Model
{
    class SignalForDo_Model : Notifier
    {
        public int IdSign
        {
            get
            {
                return idSign_;
            }
            set
            {
                idSign_ = value;

                // Uses the same prefix cut as SignalDO_Model, so both classes produce identical
                // keys for the same id. An id the enum does not name clears the key, so the
                // previous signal's name is not kept.
                var keyName = (kiwi_BinaryOutputSignalID)(idSign_) + "";
                if (keyName.Length > "KIWI_BOSID_".Length - 1)
                    this.KeyName = "m_strBos" + keyName.Remove(0, "KIWI_BOSID_".Length - 1).ToLowerInvariant();
                else
                    this.KeyName = "";

                this.NotifyPropertyChanged("IdSign");
                // Name, PercentOpacity, IsNotSelectSign and IdSignView all read idSign_, so each
                // one is raised after the id changes.
                this.NotifyPropertyChanged("Name");
                this.NotifyPropertyChanged("PercentOpacity");
                this.NotifyPropertyChanged("IsNotSelectSign");
                this.NotifyPropertyChanged("IdSignView");
            }
        }

        public int IdSignView
        {
            get
            {
                return idSign_;
            }
            set
            {
                // Goes through IdSign so the key and the dependent properties update. Only this
                // setter sets IsNeedSaveSettings, so the constructors and direct IdSign writes do
                // not ask for a save.
                IdSign = value;
                this.NotifyPropertyChanged("IdSignView");
                REPEI.ModelView.Settings_ModelView.IsNeedSaveSettings = true;
            }
        }

        /// <summary>
        /// номер сигнала 0x09a3
        /// </summary>
        private int idSign_;

        /// <summary>
        /// Состояние сигнала только чтение
        /// </summary>
        private int sostSign_ = 0;

        /// <summary>
        /// Название для ресурса
        /// </summary>
        private string KeyName_ = "";

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public SignalForDo_Model(int idSign, int sostSign)
        {
            // Both constructors go through the IdSign setter, so KeyName is derived for id 0 as
            // well.
            this.IdSign = idSign;
            this.SostSign = sostSign;
        }
        public SignalForDo_Model()
        {
            this.IdSign = 0;
            this.SostSign = 0;
        }
        #region Properties

        /// <summary>
        /// Состояние сигнала
        /// </summary>
        public int SostSign
        {
            get
            {
                return sostSign_;
            }
            set
            {
                sostSign_ = value;
                this.NotifyPropertyChanged("SostSign");
                this.NotifyPropertyChanged("BrushBackground");
            }
        }

        /// <summary>
        /// Название для ресурсов
        /// </summary>
        public string KeyName
        {
            get
            {
                return this.KeyName_;
            }
            set
            {
                this.KeyName_ = value;
                this.NotifyPropertyChanged("KeyName");
            }
        }

        /// <summary>
        /// Получить наименование сигнала
        /// </summary>
        public string Name
        {
            get
            {
                // Ids of 65535 and above show the not-selected text without any key lookup.
                if (IdSign == 65535 || IdSign > 65535)
                {
                    return (string)Application.Current.Resources["m_strSignNotSelect"];
                }
                // Without a resource for the key, the name the menu shows for the id (the menu hands
                // on the kiwi id of RepeySignsDO's table).
                return (string)Application.Current.Resources[KeyName] ?? RepeySignsDO.Instance.GetSignListByKiwi(IdSign)?.Name;
            }
            set
            {
                // The assigned value is ignored; the setter only asks bindings to re-read the
                // derived name, as the setters of IsNotSelectSign and PercentOpacity do for
                // theirs.
                NotifyPropertyChanged("Name");
            }
        }

        public bool IsNotSelectSign
        {
            get
            {

                // Computed from the raw id alone: ids below 705 give true and all others give
                // false.
                return IdSign < 705;
            }
            set
            {
                NotifyPropertyChanged("IsNotSelectSign");
            }
        }

        /// <summary>
        /// Непрозрачность строки в списке для выбранных сигналов
        /// </summary>
        public double PercentOpacity
        {
            get
            {
                
                // Ids of 0 or below are dimmed to 0.3 opacity, and any positive id, including
                // 65535, is fully opaque.
                if (IdSign <= 0)
                    return 0.3;
                else
                    return 1;
            }
            set
            {
                NotifyPropertyChanged("PercentOpacity");
                
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Shared by every instance: there is one menu for all rows, and LoadMainMenu rebuilds it
        /// in place.
        /// </summary>
        private static ObservableCollection<Menu_Model> _topMenuItems = new ObservableCollection<Menu_Model>();

        public static ObservableCollection<Menu_Model> Items
        {
            get { return _topMenuItems; }
            set
            {

                // Assigning the same collection again is ignored. No change notification is raised
                // in either case, because the property is static.
                if (_topMenuItems == value)
                    return;

                _topMenuItems = value;


            }
        }

        /// <summary>
        /// Загрузка пунктов меню
        /// </summary>
        public static void LoadMainMenu()
        {
            // Clearing the existing collection instead of replacing it keeps anything bound to
            // Items attached to it.
            if (_topMenuItems != null && _topMenuItems.Count > 0)
                _topMenuItems.Clear();
            // The first entry carries KIWI_BOSID_MAX as its id, and both its menu text and its
            // name come from the m_strSignNotSelect resource.
            _topMenuItems.Add(new Menu_Model() { MenuText = (string)Application.Current.Resources["m_strSignNotSelect"], ParamSign = new RepeySignDO() { Name = ((string)Application.Current.Resources["m_strSignNotSelect"]), idSign = kiwi_BinaryOutputSignalID.KIWI_BOSID_MAX } });
             
            // Groups 1 to 9 map to ListAlgs[0] to [8]; group 6, which is ListAlgs[5], is never
            // added.
            for (int i = 1; i < 10; i++)
            {
                if (i != 6)
                {
                    var group = RepeySignsDO.ListAlgs[i - 1];
                    
                    List<Menu_Model> items = new List<Menu_Model>();
                    for (int j = 0; j < group.Length; j++)
                    {
                 
                        RepeySignDO sign = (RepeySignsDO.Instance).GetSignList((int)group[j]);
                        // Signals that are missing or have IsView false are left out.
                        if (sign != null && sign.IsView == true)
                        {
                        
                            // A signal with a GroupSubName opens a submenu titled with that name,
                            // holding this signal and the ones that follow it.
                            if (sign.GroupSubName != "")
                            {
                                List<Menu_Model> subItems = new List<Menu_Model>();
                                // Takes up to 20 consecutive entries and stops at the first
                                // missing or hidden one or at the end of the group; j advances
                                // together with j2.
                                for (int j2 = 0; j2 < 20 && j < group.Length; j2++, j++)
                                {
                                    RepeySignDO sign2 = RepeySignsDO.Instance.GetSignList((int)group[j]);
                                    if (sign2 == null || sign2.IsView == false)
                                        break;
                                    // Id 163 is rewritten to KIWI_BOSID_MNEMO_ALARM on the
                                    // returned object before its name is looked up, so the submenu
                                    // entry carries the alarm id.
                                    if ((int)sign2.idSign == 163)
                                         sign2.idSign = kiwi_BinaryOutputSignalID.KIWI_BOSID_MNEMO_ALARM;

                                    // Submenu entries take their text from
                                    // DictionaryHelpers.IdxToNameBos, while plain entries use
                                    // sign.Name.
                                    var name = DictionaryHelpers.IdxToNameBos((int)sign2.idSign) ;
                                    subItems.Add(new Menu_Model() { MenuText = name, ParamSign = sign2 });
                                }
                                items.Add(new Menu_Model() { MenuText = sign.GroupSubName, Items = new ObservableCollection<Menu_Model>(subItems) });
                                // The inner loop leaves j on the first entry it did not take, and
                                // stepping back lets the outer j++ land on that entry again. For
                                // example, with a run at 1..3 and entry 4 hidden, the loop breaks
                                // at j = 4, j-- gives 3, and the outer loop resumes at 4 and skips
                                // it as hidden. After 20 entries have been taken, the 21st is
                                // examined again and starts another submenu if it has a
                                // GroupSubName.
                                j--;
                            }
                            else
                            {
                                items.Add(new Menu_Model() { MenuText = sign.Name, ParamSign = sign });
                            }
                        }
                    }
                    // The group header text comes from RepeySignsDO.GetNameGroup, and a group
                    // whose signals are all hidden still gets an empty submenu.
                    _topMenuItems.Add(new Menu_Model() { MenuText = RepeySignsDO.GetNameGroup((UInt16)i), Items = new ObservableCollection<Menu_Model>(items) });
                }
            }
        }
        #endregion

    }
}
