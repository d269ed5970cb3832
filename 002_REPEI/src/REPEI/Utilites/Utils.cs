using System.Globalization;

namespace REPEI.Utilites
{
    /// <summary>
    /// Мелкие служебные функции
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Приводит десятичный разделитель (',' или '.') к разделителю текущей культуры перед float.TryParse
        /// </summary>
        public static string ReplaceSeparator(string value)
        {
            if (value == null)
                return null;
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return value.Replace(",", sep).Replace(".", sep);
        }
    }
}
