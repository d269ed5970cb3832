using REPEI.ModelView;
using System.Windows.Controls;

namespace REPEI.View
{
    /// <summary>
    /// Часы: время ПК рядом со временем устройства (SetTime_ModelView)
    /// </summary>
    public partial class SetTime_View : UserControl
    {
        SetTime_ModelView modelView = null;

        public SetTime_View()
        {
            InitializeComponent();
            modelView = (SetTime_ModelView)this.DataContext;
            modelView.userControl = this;

            // Опрос идет, пока страница видна
            modelView.UpdateWhileVisible(this);
        }
    }
}
