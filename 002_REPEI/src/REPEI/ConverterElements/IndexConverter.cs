using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace REPEI.ConverterElements
{
    /// <summary>Конвертер для вывода номера элемента ListView в документе PDF</summary>
    public class IndexConverter : IValueConverter
    {
        /// <summary>Метод, вызывающийся для конвертации порядкого номера элемента ListView для PDF документа</summary>
        /// <param name="value">Первый параметр передаваемый конвертеру</param>
        /// <param name="TargetType">Целевой тип</param>
        /// <param name="parameter">Второй параметр передаваемый конвертеору</param>
        /// <param name="culture">Культура</param>
        /// <returns>Возвращает номер по порядку элемента ListView</returns>
        public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
        {
            // The value must be the ListViewItem container itself; any other type makes this cast
            // throw.
            ListViewItem item = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            // IndexFromContainer counts from zero, so the third row gives 2 and prints as "3". A
            // container from another list gives -1 and prints "0".
            int index = listView.ItemContainerGenerator.IndexFromContainer(item) + 1;
            return index.ToString();
        }

        /// <summary>Метод вызывающийся при обратном конвертировании элемента</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
