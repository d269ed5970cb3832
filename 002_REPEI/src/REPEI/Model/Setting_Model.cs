/*
 * Holds one device setting for a WPF settings list. The raw integer read from the device sits in
 * Value_, or in StringValue_ for text, and ActualValue converts between that raw value and what
 * the user sees according to UstType and Divider. Writing ActualValue stores the raw value, pushes
 * it into Global.modbusClient's memory map through SetUst and sets
 * Settings_ModelView.IsNeedSaveSettings. Display names, units and brushes are looked up in
 * Application.Current.Resources on each read rather than stored, so bindings get whatever the
 * resources hold when a change is raised. Setters raise NotifyPropertyChanged for their own name
 * and, in several cases, for a property derived from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using REPEI.Helpers;
using REPEI.Model;
using Modbus.MemoryMap;
using Modbus.ModbusClient;
using Modbus;
using System.Windows.Controls;

namespace REPEI.Model
{
    class Setting_Model : Notifier
    {
        #region Variables

        /// <summary>
        /// Bit index handed to SetUst when an EUT_Bit or EUT_StatusBool setting is written; only
        /// the constructor sets it.
        /// </summary>
        private int NumBit;
        /// <summary>
        /// Уставка
        /// </summary>
        private int Value_;

        /// <summary>
        /// Choices for a combo box; it stays an empty collection unless the constructor receives
        /// itemParam.
        /// </summary>
        ObservableCollection<string> itemSourceCb_ = new ObservableCollection<string>();

        /// <summary>
        /// Тип уставки
        /// </summary>
        private int UstType_;

        /// <summary>
        /// Адрес уставки
        /// </summary>
        private int IdUst_;

        /// <summary>
        /// Номер группы (для смены фона)
        /// </summary>
        private int NumGroup_;

        /// <summary>
        /// Короткое наименование
        /// </summary>
        private string ShortName_ = "";

        /// <summary>
        /// Полное наименование
        /// </summary>
        private string LongName_ = "";

        /// <summary>
        /// Backing value for EUT_String settings; numeric types keep their value in Value_ instead.
        /// </summary>
        private string StringValue_ = "";

        /// <summary>
        /// Множитель
        /// Использовать при различной дискретности устаки
        /// </summary>
        private double Divider_ = 1;

        /// <summary>
        /// Размерность
        /// </summary>
        private string Dimension_ = "";

        /// <summary>
        /// Название для ресурса
        /// </summary>
        private string KeyName_ = "";

        #endregion

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public Setting_Model(
            int idUst, int numGroup, string shortName, string longName, int value, int divider, short addr = 0, string dimension = "", EnumUstType ustType = EnumUstType.EUT_Dounble, int numBit = 0,
            string[] itemParam = null

        )
        {
            this.ShortName = shortName;
            this.LongName = longName;
            // divider arrives as an int and is widened to the double Divider, which sets the step
            // the user sees: Divider 10 gives steps of 0.1.
            this.Divider = divider;
            this.Dimension = dimension;
            // ustType defaults to EUT_Dounble, so a caller that omits it gets a value divided by
            // divider.
            this.UstType = (int)ustType;
            this.IdUst = idUst;
            this.NumGroup = numGroup;
            this.NumBit = numBit;
            // Builds the resource key from the enum name of idUst. Remove cuts
            // "BFSW_SETID_".Length - 1 = 10 characters, which keeps the trailing underscore, so a
            // name such as BFSW_SETID_ABC becomes m_strUst_abc. An idUst the enum does not name
            // prints as digits, and Remove throws for any name shorter than 10 characters.
            this.KeyName = "m_strUst" + ((Modbus.MemoryMap.MemoryMapDevice.RepeyIdUst)idUst).ToString().Remove(0, ("BFSW_SETID_".Length - 1)).ToLowerInvariant();
            if (itemParam != null)
            {
                // Only the first entry decides. If it starts with m_str, every entry is treated as
                // a resource key and replaced by its string, which is null for a key the resources
                // lack. Otherwise the entries are shown as given. An empty array makes
                // itemParam[0] throw.
                if (itemParam[0].StartsWith("m_str"))
                {
                    this.itemSourceCb = new ObservableCollection<string>();
                    foreach (string item in itemParam)
                    {
                        this.itemSourceCb.Add((string)Application.Current.Resources[item]);
                    }
                }
                else
                {
                    this.itemSourceCb = new ObservableCollection<string>(itemParam.ToList());
                }
            }
        }

        #region Properties

        public ObservableCollection<string> itemSourceCb
        {
            get
            {
                return itemSourceCb_;
            }
            set
            {
                this.itemSourceCb_ = value;
                // Replacing the whole collection needs this notification; additions and removals
                // inside it are reported by ObservableCollection itself.
                this.NotifyPropertyChanged("itemSourceCb");
            }
        }

        /// <summary>
        /// Короткое имя
        /// </summary>
        public string ShortName
        {
            get
            {
                return ShortName_;
            }
            set
            {
                ShortName_ = value;
                NotifyPropertyChanged("ShortName");
            }
        }

        /// <summary>
        /// Полное имя
        /// </summary>
        public String LongName
        {
            get
            {
                // Returns the resource text for KeyName rather than LongName_, so the text shown
                // follows KeyName and the current resources. KeyName's setter raises LongName so
                // that a new key refreshes it.
                return ((String)Application.Current.Resources[KeyName]);
            }
            set
            {
                LongName_ = value;
                NotifyPropertyChanged("LongName");
            }
        }

        /// <summary>
        /// Точка доступа к уставке
        /// </summary>
        public int Value
        {
            get
            {
                return Value_;
            }
            set
            {
                this.Value_ = value;
                this.NotifyPropertyChanged("Value");
                // ActualValue is computed from Value_, so it is raised too and bound controls
                // re-read the converted value.
                this.NotifyPropertyChanged("ActualValue");
            }
        }

        public string StringValue
        {
            get
            {
                return StringValue_;
            }
            set
            {
                StringValue_ = value;
                NotifyPropertyChanged("StringValue");
                // ActualValue returns StringValue for EUT_String settings, hence the second
                // notification.
                NotifyPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// Реальное значения для отправки - получения на устройство
        /// (типичное отношение)
        /// </summary>
        public object ActualValue
        {
            get
            {
                // UstType holds the enum as an int, hence the casts in each case label.
                switch (UstType)
                {
                    case (int)EnumUstType.EUT_Dounble:
                        // Value_ is an int and Divider a double, so the result is a double: raw
                        // 125 with Divider 10 reads as 12.5.
                        return (this.Value_ / Divider);
                    case (int)EnumUstType.EUT_IntChange:
                        // Divider is ignored for this type: raw 3 reads as 3.
                        return Value_;
                    case (int)EnumUstType.EUT_Bit:
                    case (int)EnumUstType.EUT_StatusBool:
                        // Any raw value of 1 or more reads as true, so a raw 2 also counts as set;
                        // 0 and negatives read as false.
                        return (Value >= 1);
                    case (int)EnumUstType.EUT_String:
                        return StringValue;
                    default:
                        // Types not listed above read the same way as EUT_Dounble.
                        return (this.Value_ / Divider);
                }
            }
            set
            {
                switch (UstType)
                {
                    case (int)EnumUstType.EUT_Dounble:
                    case (int)EnumUstType.EUT_IntChange:
                        // The inverse of the getter: 12.5 with Divider 10 is stored as 125, and a
                        // list index (EUT_IntChange, shown raw) is stored as it is. The
                        // product is rounded to the nearest step: a plain cast truncated it, so
                        // 0.29 with Divider 100 (28.999...) was stored as 28. value.ToString() is
                        // parsed with the current culture, and text that does not parse throws
                        // before anything is sent.
                        this.Value_ = (int)Math.Round(double.Parse(value.ToString()) * (UstType == (int)EnumUstType.EUT_IntChange ? 1 : Divider));
                        Global.modbusClient.GetMemMap().SetUst(this.IdUst, this.Value_);
                        break;
                    case (int)EnumUstType.EUT_Bit:
                    case (int)EnumUstType.EUT_StatusBool:
                        // value must be a boxed bool; anything else throws InvalidCastException
                        // before the memory map is touched.
                        this.Value_ = ((bool)value == true ? 1 : 0);
                        // The bool overload of SetUst also takes NumBit, the bit index given to
                        // the constructor.
                        Global.modbusClient.GetMemMap().SetUst(this.IdUst, (bool)value, this.NumBit);
                        break;
                    case (int)EnumUstType.EUT_String:
                        // A value that is not a string throws at this cast.
                        this.StringValue_ = (string)value;
                        Global.modbusClient.GetMemMap().SetUst(this.IdUst, this.StringValue_);
                        break;
                }
                // Reached for every type, including types with no case above; those store and send
                // nothing yet still mark the settings as needing a save.
                REPEI.ModelView.Settings_ModelView.IsNeedSaveSettings = true;
                // The getter converts back from the stored raw value, so a bound control shows the
                // rounded result: 12.34 with Divider 10 is stored as 123 and re-read as 12.3.
                this.NotifyPropertyChanged("ActualValue");
            }
        }

        /// <summary>
        /// Множитель устаки(при различной дискретности)
        /// </summary>
        public double Divider
        {
            get
            {
                return Divider_;
            }
            set
            {
                this.Divider_ = value;
                this.NotifyPropertyChanged("Divider");
            }
        }

        /// <summary>
        /// Размерность устанки
        /// </summary>
        public string Dimension
        {
            get
            {
                // The stored unit passes through DictionaryHelpers.DimeshionToLangDimenshion on
                // each read; the setter keeps the unconverted text.
                return DictionaryHelpers.DimeshionToLangDimenshion(Dimension_);
            }
            set
            {
                this.Dimension_ = value;
                this.NotifyPropertyChanged("Dimension");
            }
        }

        /// <summary>
        /// Тип уставки
        /// </summary>
        public int UstType
        {
            get
            {
                return UstType_;
            }
            set
            {
                UstType_ = value;
                this.NotifyPropertyChanged("UstType");
            }
        }

        /// <summary>
        /// Адрес уставки
        /// </summary>
        public int IdUst
        {
            get
            {
                return IdUst_;
            }
            set
            {
                this.IdUst_ = value;
                this.NotifyPropertyChanged("IdUst");
            }
        }

        /// <summary>
        /// Номер группы
        /// </summary>
        public int NumGroup
        {
            get
            {
                return NumGroup_;
            }
            set
            {
                this.NumGroup_ = value;
                this.NotifyPropertyChanged("NumGroup");
            }
        }

        public SolidColorBrush BrushBackground
        {
            get
            {
                // Alternates row colours by group: an odd NumGroup gives WhiteColor and an even
                // one gives BackgroundGray. The C# remainder keeps the sign, so -1 % 2 is -1 and a
                // negative odd group is also white.
                if (NumGroup % 2 != 0)
                {
                    return (SolidColorBrush)Application.Current.Resources["WhiteColor"];
                }
                else
                {
                    return (SolidColorBrush)Application.Current.Resources["BackgroundGray"];
                }
            }
        }

        /// <summary>
        /// The range bounds live in max_ and min_. Max and Min only read them and their setters
        /// discard the value, so bounds must be written through max_ and min_.
        /// </summary>
        public double max_ { set; get; }

        public double Max
        {
            get
            {
                return max_;
            }
            set { }
        }


        public double min_ { set; get; }

        public double Min
        {
            get
            {
                return min_;
            }
            set { }
        }


        public string ToolTip
        {
            // Builds two lines: the range, with the m_strRange resource followed by Min - Max,
            // then the step, with m_strStep followed by 1 / Divider, so Divider 100 shows 0.01. A
            // missing resource gives null from ?.ToString(), which string concatenation treats as
            // empty.
            get => Application.Current.Resources["m_strRange"]?.ToString() + " " + Min.ToString() + " - " + Max.ToString() + "\n" + Application.Current.Resources["m_strStep"]?.ToString() + ": " + (1 / Divider).ToString();
            set
            {
                ;
            }
        }

        public string KeyName
        {
            get
            {
                return KeyName_;
            }
            set
            {
                KeyName_ = value;
                this.NotifyPropertyChanged("KeyName");
                // LongName is read through KeyName, so changing the key raises LongName as well.
                this.NotifyPropertyChanged("LongName");
            }
        }

        #endregion
    }
}
