using System;
using System.Globalization;
using System.Windows.Data;

namespace REPEI.ConverterElements
{
    /// <summary>
    /// Для переключателей режима (RadioButton), чьи свойства в модели включают свой режим при любой записи
    /// (MonAkbInfo_ModelView.IsChart/IsStatistic/IsStatisticViravn): обратно передаётся только true,
    /// снятие отметки с другого переключателя в модель не пишется.
    /// </summary>
    public class TrueOnlyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? (object)true : Binding.DoNothing;
        }
    }
}
