namespace REPEI.Model
{
    /// <summary>
    /// Одно аналоговое значение в таблице текущих параметров: 22 значения АБ, затем 120 значений аккумуляторов.
    /// </summary>
    internal class AOS_Model : Notifier
    {
        public AOS_Model(string value, string name, int idx, bool isAkk)
        {
            Value = value;
            Name = name;
            Idx = idx;
            IsAkk = isAkk;
        }

        /// <summary>
        /// Номер значения в своём массиве (GetAOSSecondary или GetAOSSecondaryAkk)
        /// </summary>
        public int Idx { get; }

        /// <summary>
        /// Значение аккумулятора (GetAOSSecondaryAkk)
        /// </summary>
        public bool IsAkk { get; }

        public string Name { get; set; }

        /// <summary>
        /// Показывать в таблице
        /// </summary>
        public bool IsVisible { get; set; } = true;

        private string Value_;
        /// <summary>
        /// Значение текстом ("——", если не число)
        /// </summary>
        public string Value
        {
            get { return Value_; }
            set { Value_ = value; NotifyPropertyChanged(); }
        }
    }
}
