using System;
using System.Collections.Generic;
using Convert = Modbus.Utility.Convert;

namespace REPEI.Model
{
    /// <summary>
    /// Статистика одного аккумулятора: часы в каждом из 15 диапазонов температуры и напряжения.
    /// Источник - GetStatistic (62 регистра = 31 двойное слово, как их читает Convert.GetDWord):
    /// слово 0 - всего часов, слова 1..15 - диапазоны T, слова 16..30 - диапазоны U.
    /// </summary>
    internal class AkbStatistic_Model : Notifier
    {
        public const int COUNT_RANGE = 15;

        /// <summary>
        /// Подписи диапазонов (те же, что в MonStatistic_ModelView)
        /// </summary>
        private static readonly string[] RangeStringT =
        {
            " < -20", "-20...-10", "-10...-5", "-5...0", " 0...5", " 5...10", "10...15", "15...20",
            "20...25", "25...30", "30...35", "35...40", "40...45", "45...50", " > 50"
        };
        private static readonly string[] RangeStringU =
        {
            " < 8.5", "8.5...9", "9...9.5", "9.5...10", "10...10.5", "10.5...11", "11..11.5", "11.5...12",
            "12..12.5", "12.5...13", "13..13.5", "13.5...14", "14..14.5", "14.5...15", " > 15"
        };

        public AkbStatistic_Model(int numAkb)
        {
            NumAkb = numAkb;
            for (int i = 0; i < COUNT_RANGE; i++)
            {
                StatisticsT.Add(new StatisticRange_Model { RangeString = RangeStringT[i] });
                StatisticsU.Add(new StatisticRange_Model { RangeString = RangeStringU[i] });
            }
        }

        public AkbStatistic_Model(int numAkb, byte[] data) : this(numAkb, data, 0)
        {
        }

        public AkbStatistic_Model(int numAkb, byte[] data, int offset) : this(numAkb)
        {
            SetParamStatistic(numAkb, data, offset);
        }

        private int NumAkb_;
        public int NumAkb
        {
            get { return NumAkb_; }
            set { NumAkb_ = value; NotifyPropertyChanged(); }
        }

        private bool IsUStat_ = true;
        /// <summary>
        /// Показывать диапазоны напряжения (иначе температуры)
        /// </summary>
        public bool IsUStat
        {
            get { return IsUStat_; }
            set { IsUStat_ = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(Statistics)); }
        }

        public List<StatisticRange_Model> StatisticsT { get; } = new List<StatisticRange_Model>();
        public List<StatisticRange_Model> StatisticsU { get; } = new List<StatisticRange_Model>();

        /// <summary>
        /// Диапазоны, выбранные IsUStat
        /// </summary>
        public List<StatisticRange_Model> Statistics => IsUStat ? StatisticsU : StatisticsT;

        /// <summary>
        /// Разбор ответа GetStatistic с offset; null или короткий ответ (нет ответа прибора) ничего не меняет
        /// </summary>
        public void SetParamStatistic(int numAkb, byte[] data, int offset)
        {
            NumAkb = numAkb;
            if (data == null || data.Length < offset + 4 * (1 + 2 * COUNT_RANGE))
                return;
            uint total = (uint)Convert.GetDWord(data, offset);
            for (int i = 0; i < COUNT_RANGE; i++)
            {
                StatisticsT[i].SetHours((uint)Convert.GetDWord(data, offset + 4 * (1 + i)), total);
                StatisticsU[i].SetHours((uint)Convert.GetDWord(data, offset + 4 * (1 + COUNT_RANGE + i)), total);
            }
        }

        public void Reset()
        {
            for (int i = 0; i < COUNT_RANGE; i++)
            {
                StatisticsT[i].SetHours(0, 0);
                StatisticsU[i].SetHours(0, 0);
            }
        }
    }

    /// <summary>
    /// Один диапазон статистики: подпись, часы и доля от общего времени
    /// </summary>
    internal class StatisticRange_Model : Notifier
    {
        public string RangeString { get; set; }

        private uint HourCount_;
        public uint HourCount
        {
            get { return HourCount_; }
            set { HourCount_ = value; NotifyPropertyChanged(); }
        }

        private double PercentCount_;
        public double PercentCount
        {
            get { return PercentCount_; }
            set { PercentCount_ = value; NotifyPropertyChanged(); }
        }

        public void SetHours(uint hours, uint total)
        {
            HourCount = hours;
            PercentCount = total > 0 ? Math.Round(hours * 100.0 / total, 1) : 0;
        }
    }
}
