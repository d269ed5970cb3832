/*
 * Code-behind for a diagram monitoring view. While the view is visible it runs the model view's
 * UpdateCurrentModel on a background task, which hiding cancels. A button saves the RectDiagram
 * element as a PNG file.
 */
namespace REPEI.View
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using ModelView.Monitor;
    using REPEI.Utilites;

    [SuppressMessage("ReSharper", "RedundantDefaultMemberInitializer")]
    public partial class MonDiagram_View
    {
        /************************************************************************/
        /* PRIVATE FIELDS                                                       */
        /************************************************************************/

        private MonDiagram_ModelView modelView;

        /// <summary>
        /// Replaced by a new task each time the view becomes visible.
        /// </summary>
        private Task UpdateDataTask_ = null;
        /// <summary>
        /// A new source is made on every show, so cancelling on hide affects only the latest update
        /// task.
        /// </summary>
        private CancellationTokenSource UpdateDataTask_CancelSource = null;

        /************************************************************************/
        /* CONSTRUCTORS                                                         */
        /************************************************************************/
        public MonDiagram_View()
        {
            this.InitializeComponent();
            // The cast relies on the XAML having set DataContext during InitializeComponent.
            this.modelView = (MonDiagram_ModelView)this.DataContext;
            this.modelView.userControl = this;
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    this.UpdateDataTask_CancelSource = new CancellationTokenSource();
                    this.UpdateDataTask_ = new Task(() =>
                    {
                        this.modelView.UpdateCurrentModel(this.UpdateDataTask_CancelSource.Token);
                    });
                    // Started on the default scheduler, so the update loop runs off the UI thread.
                    this.UpdateDataTask_.Start();
                }
                else
                {
                    // Guards a hide that comes before the first show.
                    if (this.UpdateDataTask_ != null)
                    {
                        this.UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }

        /************************************************************************/
        /* PRIVATE METHODS                                                      */
        /************************************************************************/

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = @"All files (*.*)|*.*|Image (*.png)|*.png",
                FilterIndex = 2,
                RestoreDirectory = true
            };

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileStream fs = new FileStream(sfd.FileName, FileMode.Create);
                // Captures RectDiagram through GetImage; the PNG filter (index 2) is preselected
                // and an existing file is overwritten.
                RenderTargetBitmap bitmap = this.RectDiagram.GetImage();
                BitmapEncoder encoder = new PngBitmapEncoder
                {
                    Frames = { BitmapFrame.Create(bitmap) }
                };
                encoder.Save(fs);
                fs.Close();
            }
        }
    }


}
