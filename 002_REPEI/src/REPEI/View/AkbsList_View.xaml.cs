using System.Windows;
using System.Windows.Controls;
using REPEI.Model;
using REPEI.ModelView.Lists;
using REPEI.Utilites;
using REPEI.View.Monitor;

namespace REPEI.View
{
    /// <summary>
    /// Плитки аккумуляторов (AkbsList_ModelView); нажатие на плитку открывает страницу аккумулятора
    /// </summary>
    public partial class AkbsList_View : UserControl
    {
        private AkbsList_ModelView modelView;

        public AkbsList_View()
        {
            InitializeComponent();
            modelView = (AkbsList_ModelView)DataContext;
            modelView.userControl = this;
            // Заготовки плиток до первого опроса
            modelView.Preload();

            // Опрос идет, пока плитки видны
            modelView.UpdateWhileVisible(this);
        }

        private void Akb_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is Akb_model akb)
            {
                this.FindVisualParent<MonInfo_View>()?.GoToAkb(akb.NumAkb);
            }
        }
    }
}
