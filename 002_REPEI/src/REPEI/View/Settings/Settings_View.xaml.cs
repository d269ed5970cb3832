using REPEI.ModelView;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.View.Settings
{
    /// <summary>
    /// Страница настроек (вкладка "Настройки" RepeiView): общие настройки Settings_ModelView и
    /// вложенные страницы функций, ДВ, связи, датчиков и аккумуляторов.
    /// </summary>
    public partial class Settings_View : UserControl
    {
        Settings_ModelView modelView = null;

        public Settings_View()
        {
            InitializeComponent();
            modelView = (Settings_ModelView)this.DataContext;
            modelView.userControl = this;

            // Общие настройки опрашиваются, пока видна их вкладка; при уходе модель применяет
            // измененные уставки (Settings_ModelView.UpdateCurrentModel)
            modelView.UpdateWhileVisible(gr_General);
        }

        /// <summary>
        /// Сохранить файл конфигурации устройства (/PRJ/project.bin) на ПК
        /// </summary>
        private void SaveConfig_Click(object sender, RoutedEventArgs e)
        {
            modelView.SetConfigToPk();
        }

        /// <summary>
        /// Сохранить все уставки, имена и даты установки аккумуляторов в XML-файл на ПК
        /// </summary>
        private void SaveSettingsXml_Click(object sender, RoutedEventArgs e)
        {
            modelView.SetSettingsToXml();
        }
    }
}
