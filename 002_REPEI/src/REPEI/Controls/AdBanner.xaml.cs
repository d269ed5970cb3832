using System;
using System.Windows;

namespace REPEI
{
    /// <summary>
    /// Заменяет окно рекламного сервиса: показывается при запуске, пока не отмечено "Больше не показывать".
    /// </summary>
    public partial class AdBanner : Window
    {
        public AdBanner()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (CB_NeverShow.IsChecked == true)
            {
                Properties.Settings.Default.AdBannerNeverShow = true;
                Properties.Settings.Default.Save();
            }
            base.OnClosed(e);
        }
    }
}
