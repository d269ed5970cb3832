using System.Windows.Controls;
using Modbus.MemoryMap.MemoryMapDevice;
using REPEI.Model;
using REPEI.ModelView.Lists;
using REPEI.Utilites;

namespace REPEI.View.Lists
{
    /// <summary>
    /// Журнал сигнализации (SignalsList_ModelView); список lv_SignalList с выбором нескольких записей
    /// </summary>
    public partial class SignalsList_View : UserControl
    {
        private SignalsList_ModelView modelView;

        public SignalsList_View()
        {
            InitializeComponent();
            modelView = (SignalsList_ModelView)DataContext;
            modelView.userControl = this;

            // Опрос идет, пока список виден
            modelView.UpdateWhileVisible(this);
        }

        /// <summary>
        /// Выбранная запись журнала - в панель подробностей страницы аккумулятора (MonAkbInfo_View.ViewInfoJournal)
        /// </summary>
        private void lv_SignalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(lv_SignalList.SelectedItem is Signal_Model signal) || SignalsList_ModelView.JournalList == null)
                return;
            if (SignalsList_ModelView.JournalList.TryGetValue(signal.NumRecorder, out RecordJournalSignalization record))
            {
                this.FindVisualParent<MonAkbInfo_View>()?.ViewInfoJournal(record);
            }
        }
    }
}
