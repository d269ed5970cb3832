using REPEI.Model;
using REPEI.ModelView;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.View
{
    /// <summary>
    /// Обновление ПО устройства (Update_ModelView): текущая и новая версии, выбор файла,
    /// сохранение конфигурации перед обновлением, ход записи
    /// </summary>
    public partial class Update_View : UserControl
    {
        Update_ModelView modelView = null;

        public Update_View()
        {
            InitializeComponent();
            modelView = (Update_ModelView)this.DataContext;
            modelView.userControl = this;

            // Опрос идет, пока страница видна
            modelView.UpdateWhileVisible(this);
        }

        /// <summary>
        /// Ход записи ПО в процентах
        /// </summary>
        public void UpdatePercent(int percent)
        {
            pb_Update.Visibility = Visibility.Visible;
            pb_Update.Value = percent;
        }

        /// <summary>
        /// Скрыть индикатор по окончании записи
        /// </summary>
        public void PbCollapsed()
        {
            pb_Update.Visibility = Visibility.Collapsed;
        }

        private void SelectFile_Click(object sender, RoutedEventArgs e)
        {
            FirmwareInfo_Model file = (sender as FrameworkElement)?.DataContext as FirmwareInfo_Model;
            int idx = modelView.Files.IndexOf(file);
            if (idx >= 0)
                modelView.SelectFileForUpdate(idx);
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            UpdatePercent(0);
            modelView.UpdateFiles();
        }
    }
}
