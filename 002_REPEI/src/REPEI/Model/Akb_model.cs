/*
 * Models one accumulator, or the battery as a whole, as bindable values. Voltage, temperature and
 * current are stored only as text; each double property parses that text on read and formats into
 * it on write, so the two forms cannot drift apart. State, signalization state and fault flags are
 * plain notifying properties. Reset returns everything to the defaults a new instance starts with.
 */
using System;

namespace REPEI.Model
{
    /// <summary>
    /// Один аккумулятор (плитка списка, страница аккумулятора) или батарея в целом (Uab, Iab, T).
    /// Значения хранятся текстом, как в MonInfo_ModelView: "——", пока нет отсчёта или отсчёт не число.
    /// </summary>
    internal class Akb_model : Notifier
    {
        /// <summary>
        /// The three values stay "——" and both states stay SA_Normal until the first reading is
        /// set.
        /// </summary>
        public Akb_model(int numAkb)
        {
            NumAkb = numAkb;
        }

        /// <summary>
        /// The texts are stored exactly as given, without the NaN check that the numeric setters
        /// apply.
        /// </summary>
        public Akb_model(int numAkb, string volt, string temp, SostAkb sost)
        {
            NumAkb = numAkb;
            VoltValueString = volt;
            TempValueString = temp;
            SostValue = sost;
        }

        private int NumAkb_;
        public int NumAkb
        {
            get { return NumAkb_; }
            set { NumAkb_ = value; NotifyPropertyChanged(); }
        }

        private string VoltValueString_ = "——";
        public double VoltValue
        {
            // Reading parses the stored text with the current culture. For "——" or any other
            // non-number TryParse fails and the value reads as 0, so 0 can mean either a real zero
            // or no reading.
            get { double.TryParse(VoltValueString_, out double v); return v; }
            // Writes up to three decimals using the current culture's separator, so 12.34567
            // becomes 12.346; NaN or infinity becomes "——".
            set { VoltValueString = ToText(value, "0.###"); }
        }
        public string VoltValueString
        {
            get { return VoltValueString_; }
            // Also raising VoltValue keeps bindings to the number current when the text is set
            // directly, as Reset and the four-argument constructor do.
            set { VoltValueString_ = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(VoltValue)); }
        }

        private string TempValueString_ = "——";
        public double TempValue
        {
            get { double.TryParse(TempValueString_, out double v); return v; }
            // One optional decimal: 25.06 gives 25.1, while 25.0 gives just 25.
            set { TempValueString = ToText(value, "0.#"); }
        }
        public string TempValueString
        {
            get { return TempValueString_; }
            set { TempValueString_ = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(TempValue)); }
        }

        private string TokValueString_ = "——";
        public double TokValue
        {
            get { double.TryParse(TokValueString_, out double v); return v; }
            // At least one decimal is kept: 5 gives 5.0, and 1.234 gives 1.23.
            set { TokValueString = ToText(value, "0.0#"); }
        }
        public string TokValueString
        {
            get { return TokValueString_; }
            set { TokValueString_ = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(TokValue)); }
        }

        private SostAkb SostValue_ = SostAkb.SA_Normal;
        /// <summary>
        /// Состояние по уставкам (норма, предупреждение, авария), нет связи или выравнивание
        /// </summary>
        public SostAkb SostValue
        {
            get { return SostValue_; }
            set { SostValue_ = value; NotifyPropertyChanged(); }
        }

        private SostAkb SostValueSignalization_ = SostAkb.SA_Normal;
        /// <summary>
        /// Состояние по сигнализации
        /// </summary>
        public SostAkb SostValueSignalization
        {
            get { return SostValueSignalization_; }
            set { SostValueSignalization_ = value; NotifyPropertyChanged(); }
        }

        private bool IsNotConnectBle_;
        /// <summary>
        /// Потеряна связь с датчиком
        /// </summary>
        public bool IsNotConnectBle
        {
            get { return IsNotConnectBle_; }
            set { IsNotConnectBle_ = value; NotifyPropertyChanged(); }
        }

        private bool IsKz_;
        /// <summary>
        /// Внутреннее КЗ
        /// </summary>
        public bool IsKz
        {
            get { return IsKz_; }
            set { IsKz_ = value; NotifyPropertyChanged(); }
        }

        private bool isAlarmU_;
        /// <summary>
        /// Напряжение вне уставок
        /// </summary>
        public bool isAlarmU
        {
            get { return isAlarmU_; }
            set { isAlarmU_ = value; NotifyPropertyChanged(); }
        }

        private bool isAlarmT_;
        /// <summary>
        /// Температура вне уставок
        /// </summary>
        public bool isAlarmT
        {
            get { return isAlarmT_; }
            set { isAlarmT_ = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Аккумулятор без датчика: то же, что при создании заготовки ("——", норма, без признаков)
        /// </summary>
        public void Reset()
        {
            VoltValueString = "——";
            TempValueString = "——";
            TokValueString = "——";
            SostValue = SostAkb.SA_Normal;
            SostValueSignalization = SostAkb.SA_Normal;
            IsNotConnectBle = false;
            IsKz = false;
            isAlarmU = false;
            isAlarmT = false;
        }

        /// <summary>
        /// Shared by all three numeric setters, so a NaN or infinite reading shows the same "——"
        /// placeholder as a missing one.
        /// </summary>
        private static string ToText(double value, string format)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? "——" : value.ToString(format);
        }
    }
}
