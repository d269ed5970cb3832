using System.Windows;
using System.Windows.Controls;
using REPEI.Model;
using REPEI.ModelView.Lists;
using REPEI.ModelView.Monitor;

namespace REPEI.View.Monitor
{
    /// <summary>
    /// Мониторинг: показатели АБ (MonInfo_ModelView) над страницами мониторинга
    /// (текущие параметры, аккумуляторы, диаграмма, статистика, выравнивание) и страница одного аккумулятора
    /// </summary>
    public partial class MonInfo_View : UserControl
    {
        private MonInfo_ModelView modelView;

        public MonInfo_View()
        {
            InitializeComponent();
            modelView = (MonInfo_ModelView)DataContext;
            modelView.userControl = this;

            // Опрос идет, пока страница видна
            modelView.UpdateWhileVisible(this);
        }

        /// <summary>
        /// Возврат со страницы аккумулятора к выбранной странице мониторинга
        /// </summary>
        public void GoToCurrent()
        {
            akbInfo.Visibility = Visibility.Collapsed;
            tc_Monitor.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Страница аккумулятора numAkb (с 1); журнал сигнализации на ней - только этого аккумулятора
        /// </summary>
        public void GoToAkb(int numAkb)
        {
            SignalsList_ModelView.NumAkk = numAkb;
            ((MonAkbInfo_ModelView)akbInfo.DataContext).Akk = new Akb_model(numAkb);
            tc_Monitor.Visibility = Visibility.Collapsed;
            akbInfo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Пуск выравнивания (доступен, когда прибор разрешает выравнивание)
        /// </summary>
        private void Viravn_Click(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap().ViravnPuskAlgoritm();
        }
    }
}
