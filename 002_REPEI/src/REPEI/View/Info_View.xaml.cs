using REPEI.ModelView;
using System.Windows;
using System.Windows.Controls;
using REPEI.Utilites;

namespace REPEI.View
{
    /// <summary>
    /// Сведения об устройстве (вкладка "Устройство"): наименование, номер, даты, версия ПО,
    /// датчики, состояние; запуск "Скачать всё"
    /// </summary>
    public partial class Info_View : UserControl
    {
        Info_ModelView modelView = null;

        public Info_View()
        {
            InitializeComponent();
            modelView = (Info_ModelView)this.DataContext;
            modelView.userControl = this;

            // Опрос идет, пока страница видна
            modelView.UpdateWhileVisible(this);
        }

        /// <summary>
        /// Выбор папки и запуск скачивания всего (имена файлов дописываются к пути папки)
        /// </summary>
        private void DownloadAll_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                modelView.DownloadFiles.StartProcess(dialog.SelectedPath.TrimEnd('\\') + "\\");
            }
        }

        private void CancelDownload_Click(object sender, RoutedEventArgs e)
        {
            modelView.DownloadFiles.CancelProcess();
        }

        /// <summary>
        /// Переход на вкладку обновления ПО
        /// </summary>
        private void GoToUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.FindVisualParent<RepeiView>()?.GotoUpdate();
        }
    }
}
