using System.Collections.Generic;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace REPEI.Utilites
{
    /// <summary>
    /// Столбцы диаграммы аккумуляторов (MonDiagram_ModelView): открывает столбцы, которые модель графика
    /// отобрала при последнем обновлении (PlotModel.Update), чтобы менять их значение и цвет.
    /// До первого обновления модели - null.
    /// </summary>
    public class CustomColumnSeries : ColumnSeries
    {
        public IList<BarItemBase> GetValidItems()
        {
            return ValidItems;
        }
    }

    /// <summary>
    /// Ось номеров аккумуляторов диаграммы (MonDiagram_ModelView)
    /// </summary>
    public class CustomCategoryAxis : CategoryAxis
    {
    }
}
