/*
 * Holds one accumulator's equalization counts per month for display, read from a buffer of 12
 * double words starting at a given offset. The constructor creates the twelve month entries,
 * January first, and then parses the buffer. SetParamsStatistic can be called again on each poll
 * to refresh the same entries. Reset zeroes the counters but keeps the month names and NumAkb.
 */
using System.Collections.Generic;
using Convert = Modbus.Utility.Convert;

namespace REPEI.Model
{
    /// <summary>
    /// Статистика выравнивания одного аккумулятора: число выравниваний по месяцам.
    /// Источник - GetViravnivanieStatistic (24 регистра = 12 двойных слов, месяцы с января).
    /// </summary>
    internal class AkbViravnStatistic_Model : Notifier
    {
        private static readonly string[] MonthNames =
        {
            "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь",
            "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь"
        };

        public AkbViravnStatistic_Model(int numAkb, byte[] data) : this(numAkb, data, 0)
        {
        }

        public AkbViravnStatistic_Model(int numAkb, byte[] data, int offset)
        {
            // The month entries must exist before parsing, because SetParamsStatistic sizes both
            // its length check and its loop by Statistics.Count; with an empty list it would read
            // nothing.
            for (int i = 0; i < MonthNames.Length; i++)
            {
                Statistics.Add(new StatisticMonth_Model { MonthString = MonthNames[i] });
            }
            SetParamsStatistic(numAkb, data, offset);
        }

        private int NumAkb_;
        public int NumAkb
        {
            get { return NumAkb_; }
            set { NumAkb_ = value; NotifyPropertyChanged(); }
        }

        public List<StatisticMonth_Model> Statistics { get; } = new List<StatisticMonth_Model>();

        /// <summary>
        /// Разбор ответа GetViravnivanieStatistic с offset; null или короткий ответ ничего не меняет
        /// </summary>
        public void SetParamsStatistic(int numAkb, byte[] data, int offset)
        {
            NumAkb = numAkb;
            // Needs 4 bytes per month: with 12 months and offset 0 the buffer must hold at least
            // 48 bytes. A null or shorter buffer keeps the previous counters, though NumAkb is
            // still updated.
            if (data == null || data.Length < offset + 4 * Statistics.Count)
                return;
            for (int i = 0; i < Statistics.Count; i++)
            {
                Statistics[i].ValueCounter = (uint)Convert.GetDWord(data, offset + 4 * i);
            }
        }

        public void Reset()
        {
            foreach (var month in Statistics)
            {
                month.ValueCounter = 0;
            }
        }
    }

    /// <summary>
    /// Один месяц статистики выравнивания
    /// </summary>
    internal class StatisticMonth_Model : Notifier
    {
        public string MonthString { get; set; }

        private uint ValueCounter_;
        public uint ValueCounter
        {
            get { return ValueCounter_; }
            set { ValueCounter_ = value; NotifyPropertyChanged(); }
        }
    }
}
