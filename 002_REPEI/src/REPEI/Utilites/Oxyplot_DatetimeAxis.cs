using OxyPlot.Axes;

namespace REPEI.Utilites
{
    /// <summary>
    /// Ось времени графиков журнала аналоговых измерений (OscGrafik_ModelView).
    /// </summary>
    public class Oxyplot_DatetimeAxis : DateTimeAxis
    {
        /// <summary>
        /// Масштаб по горизонтали: 1 - без увеличения; колесо мыши умножает и делит его на 2 вместе
        /// с шириной графика (PlotWidth).
        /// </summary>
        public double ZoomScale { get; set; } = 1;
    }
}
