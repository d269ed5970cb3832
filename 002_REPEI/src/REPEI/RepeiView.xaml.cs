/*
 * Page for working with a connected device, organised as tabs. Changing the selected tab changes
 * the main window's background, and selecting tab 0 returns to the start page, but only after
 * Global.IsInitDevice is set. GotoMonitoring and GotoUpdate switch tabs by fixed index. The back
 * button sets Global.IsExit and navigates to the main page from a pool thread through the
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;
using System.Windows.Media.Animation;

using REPEI.ModelView;
using REPEI.Controls;

namespace REPEI
{
    /// <summary>
    /// Конструктор осонвного окна работы с устройством
    /// </summary>
    public partial class RepeiView : Page
    {


        public delegate void mainEvent(bool flag);

        private mainEvent threadGoToMain;

        public RepeiView()
        {
            InitializeComponent();
        }
        internal void TabItem_Loaded()
        {
           
        }
        internal void SaveDataDev(object data, bool isOfflineMode)
        {

        }

        public void GotoMonitoring()
        {
            // Index 2 is the monitoring tab. The selection change runs
            // _menuTabControl_SelectionChanged and sets the default background.
            TC_main.SelectedIndex = 2;
        }
        public void GotoUpdate()
        {
            // Index 7 is the update tab, which gets its own background image.
            TC_main.SelectedIndex = 7;
        }
        internal void CloseApp()
        {
        }

        private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the device is initialised, so selection changes during setup neither
            // navigate nor repaint.
            if (!Global.IsInitDevice)
            {
                return;
            }

            int selectedIndex = (sender as TabControl).SelectedIndex;

            // Tab 0 navigates back to the start page, and the background code below does not run.
            if(selectedIndex == 0)
            {
                (Application.Current.MainWindow as MainWindow).GoToMainPage();
                return;
            }

            if (selectedIndex == 1)
            {
                // tb_Repey is shown only on tab 1.
                tb_Repey.Visibility = Visibility.Visible;
            }
            else
            {
                tb_Repey.Visibility = Visibility.Hidden;
            }

            if (selectedIndex == 4)
            {
                // Tabs 4 and 7 return after setting an image background, so the default brush at
                // the end applies to all other tabs.
                ImageBrush bg = new ImageBrush();
                bg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/bg_what.png"));
                (Application.Current.MainWindow as MainWindow).SetBackgroundColor(bg);
                return;
            }
            if (selectedIndex == 7)
            {
                ImageBrush bg = new ImageBrush();
                bg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/bg_repeyupdate.png"));
                (Application.Current.MainWindow as MainWindow).SetBackgroundColor(bg);
                return;
            }

            (Application.Current.MainWindow as MainWindow)?.SetBackgroundColor((Brush)Application.Current.Resources["RepeyBackground"]);
        }

        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ExitToMainPage(bool flag)
        {
            
            // Invoke blocks the pool thread until the UI thread has set Global.IsExit and
            // navigated.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                Global.IsExit = true;
                (Application.Current.MainWindow as MainWindow)?.GoToMainPage();
            }
            ));
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            threadGoToMain = new mainEvent(ExitToMainPage);
            // Invoked asynchronously on a pool thread; ExitToMainPage switches back to the UI thread through
            // the dispatcher.
            threadGoToMain.BeginInvoke(false,null,null);
        }
    }
}
