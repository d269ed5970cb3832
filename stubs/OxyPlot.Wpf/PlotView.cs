// Stands in for OxyPlot.Wpf's PlotView, which is not served here: a plain WPF control that holds
// an OxyPlot.PlotModel (the view models fill and invalidate the model). A renderer is not rebuilt,
// so nothing is drawn.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        /// <summary>
        /// Like OxyPlot.Wpf: a new model is attached to this view and updated, so the view models'
        /// PlotModel.InvalidatePlot(true) (from worker threads) reaches InvalidatePlot below and the
        /// model's data (e.g. the valid column items) is brought up to date. Only drawing is left out.
        /// </summary>
        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotView view = (PlotView)d;
            if (e.OldValue != null)
                ((IPlotModel)e.OldValue).AttachPlotView(null);
            view.actualModel = (PlotModel)e.NewValue;
            if (view.actualModel != null)
            {
                ((IPlotModel)view.actualModel).AttachPlotView(view);
                view.InvalidatePlot(true);
            }
        }

        private PlotModel actualModel;

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Asks for a redraw: the model is updated (on the calling thread, as OxyPlot.Wpf does);
        /// with no renderer there is nothing to redraw.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            PlotModel model = actualModel;
            if (model == null)
                return;
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(updateData);
            }
        }

        // The rest of IPlotView: no tracker, zoom rectangle, cursor or clipboard without a renderer.
        PlotModel IPlotView.ActualModel => actualModel;
        Model IView.ActualModel => actualModel;
        IController IView.ActualController => null;
        OxyRect IView.ClientArea => new OxyRect(0, 0, 0, 0);
        void IPlotView.HideTracker() { }
        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
        void IPlotView.SetClipboardText(string text) { }
        void IView.SetCursorType(CursorType cursorType) { }
        void IView.HideZoomRectangle() { }
        void IView.ShowZoomRectangle(OxyRect rectangle) { }
    }
}
