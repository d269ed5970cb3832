/*
 * Hosts an oscillograph chart. The constructor builds an OscGrafik_ModelView from three XAML
 * canvases and the width of RectGrafik, makes it the DataContext and gives it a back-reference to
 * this control. Mouse-wheel zoom, CSV export and visibility changes are all forwarded to that one
 * model view, while PNG capture renders RectGrafik directly. The three checkbox pairs address
 * PlotModelT.Series by fixed index, so they rely on the model view adding its series in a fixed
 * order.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using OxyPlot;
using REPEI.Utilites;
using NLog;
using OxyPlot.Series;
using REPEI.ModelView.Oscillograph;

namespace REPEI.View.Oscillograph
{
    /// <summary>
    /// Логика взаимодействия для OscGrafik_View
    /// </summary>
    public partial class OscGrafik_View : UserControl
    {
        /// <summary>
        /// Assigned once in the constructor. Handlers check it for null because events declared in
        /// XAML, such as Checked, can fire during InitializeComponent, before it is set.
        /// </summary>
        private readonly OscGrafik_ModelView _modelView;
        

        public OscGrafik_View()
        {
            InitializeComponent();
            
            // Must follow InitializeComponent, which creates the canvases and RectGrafik. The
            // width is read once here, so later resizes are not passed on.
            _modelView = new OscGrafik_ModelView(canvas1, canvas2, canvas3, RectGrafik.Width);
            
            DataContext = _modelView;

            _modelView.userControl = this;
        }


        
        private void PlotView_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Passes the raw wheel delta (positive for wheel-up) together with the plot's current
            // rendered width.
            _modelView?.ProcessMouseWheel(e.Delta, PV_plot.ActualWidth);
        }
        
        #region Сохранятели

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // FilterIndex is 1-based, so 2 preselects the *.csv entry.
            var sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "All files (*.*)|*.*|Image (*.csv)|*.csv",
                FilterIndex = 2,
                RestoreDirectory = true
            };
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Runs only on OK; cancelling the dialog writes nothing.
                _modelView.ExportLogToFile(sfd.FileName);
            }
        }
        private void SaveToImage()
        {
            var sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "All files (*.*)|*.*|Image (*.png)|*.png";
            sfd.FilterIndex = 2;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // FileMode.Create overwrites an existing file of the same name.
                var fs = new FileStream(sfd.FileName, FileMode.Create);
                var screenshot = ExVisualTreeHelper.GetImage(RectGrafik);
                var pngEncorder = new PngBitmapEncoder();
                pngEncorder.Frames.Add(BitmapFrame.Create(screenshot));
                pngEncorder.Save(fs);
                fs.Close();
            }

        }

        #endregion

        #region ВидимостьМарке

        /// <summary>
        /// Index 2 belongs to cb_tasr, 1 to cb_pomesh and 0 to cb_tshkaf. Reordering the series in
        /// PlotModelT would change which curve each box shows or hides.
        /// </summary>
        private void cb_tasr_Checked(object sender, RoutedEventArgs e)
        {
            if (_modelView != null)
                _modelView.PlotModelT.Series[2].IsVisible = true;
        }

        private void cb_tasr_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_modelView != null)
                _modelView.PlotModelT.Series[2].IsVisible = false;

        }

        private void cb_pomesh_Checked(object sender, RoutedEventArgs e)
        {
            if (_modelView != null)
                _modelView.PlotModelT.Series[1].IsVisible = true;
        }

        private void cb_pomesh_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_modelView != null)
                _modelView.PlotModelT.Series[1].IsVisible = false;
        }

        private void cb_tshkaf_Checked(object sender, RoutedEventArgs e)
        {
            if (_modelView != null)
                _modelView.PlotModelT.Series[0].IsVisible = true;
        }

        private void cb_tshkaf_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_modelView != null)
                _modelView.PlotModelT.Series[0].IsVisible = false;

        }
        #endregion

        private void OscGrafikView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_modelView != null)
                _modelView.ProcessVisibilityChange((bool)e.NewValue);
        }
    }
}
