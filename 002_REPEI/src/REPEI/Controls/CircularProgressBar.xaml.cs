/*
 * Hosts the circular progress indicator and, on first construction, sets the default animation
 * frame rate for all Timelines to 20.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace REPEI.Controls
{
    /// <summary>Логика взаимодействия для CircularProgressBar.xaml</summary>
    public partial class CircularProgressBar : UserControl
    {
        private static bool frameRateOverridden;

        /// <summary>Конструктор окна</summary>
        public CircularProgressBar()
        {
            InitializeComponent();

            // Metadata can be overridden only once per type, so the static flag stops later
            // instances from repeating the call.
            if (!frameRateOverridden)
            {
                Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });
                frameRateOverridden = true;
            }
        }
    }
}
