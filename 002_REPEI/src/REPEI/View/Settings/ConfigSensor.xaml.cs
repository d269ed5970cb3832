using REPEI.ModelView.Settings;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.View.Settings
{
    /// <summary>
    /// Окно настройки одного датчика: к чему привязаны его канал 1 и канал 2 (аккумулятор, шкаф,
    /// помещение или ничего). Данные и запись - ConfigSensor_ModelView.
    /// </summary>
    public partial class ConfigSensor : Window
    {
        ConfigSensor_ModelView modelView = null;
        Task UpdateDataTask_ = null;
        CancellationTokenSource UpdateDataTask_CancelSource = null;

        /// <summary>
        /// Показать окно настройки датчика
        /// </summary>
        /// <param name="idxSensors">Индекс датчика в устройстве (с 0)</param>
        /// <returns>true - привязка записана (Применить)</returns>
        public static bool ShowDialogConf(int idxSensors)
        {
            ConfigSensor window = new ConfigSensor(idxSensors)
            {
                Owner = Application.Current.MainWindow
            };
            return window.ShowDialog() == true;
        }

        public ConfigSensor(int idxSensors)
        {
            InitializeComponent();
            modelView = (ConfigSensor_ModelView)this.DataContext;
            modelView.IdxSensors = idxSensors;
            modelView.userControl = ucContent;

            // Опрос идет, пока окно открыто
            this.Loaded += (s, e) =>
            {
                UpdateDataTask_CancelSource = new CancellationTokenSource();
                UpdateDataTask_ = new Task(() =>
                {
                    modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
                });
                UpdateDataTask_.Start();
            };
            this.Closed += (s, e) =>
            {
                if (UpdateDataTask_ != null)
                    UpdateDataTask_CancelSource.Cancel();
            };
        }

        private void cb_Channel1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Копируются только данные места: CurrentDevice (прежняя привязка) остается, чтобы
            // ApplySettings сначала снял ее
            if (cb_Channel1.SelectedItem is InfoAkbs_ModelForView akb)
                modelView.SelectAkb1.LoadData(akb);
        }

        private void cb_Channel2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_Channel2.SelectedItem is InfoAkbs_ModelForView akb)
                modelView.SelectAkb2.LoadData(akb);
        }

        private void btOffChannel1_Click(object sender, RoutedEventArgs e)
        {
            cb_Channel1.SelectedItem = null;
            modelView.SelectAkb1.TypeDev = -1;
        }

        private void btOffChannel2_Click(object sender, RoutedEventArgs e)
        {
            cb_Channel2.SelectedItem = null;
            modelView.SelectAkb2.TypeDev = -1;
        }

        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            modelView.ApplySettings();
            this.DialogResult = true;
        }
    }
}
