/*
 * Shows a description of the selected tab in the text block tb_infoFunction, taking each
 * description from the application's resources by the tab's position.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.View.Settings
{
    /// <summary>
    /// Interaction logic for Funcions_View.xaml
    /// </summary>
    public partial class Funcions_View : UserControl
    {
        public Funcions_View()
        {
            // Builds the controls declared in the XAML, including tb_infoFunction, which the
            // selection handler writes to.
            InitializeComponent();
            
        }

        /// <summary>
        /// Maps the selected tab's position to a resource key. For example, selecting the fourth
        /// tab (index 3) shows the m_strUskoreniiIsnosDescription string.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when no tab is selected.
            int index = (sender as TabControl).SelectedIndex;
            String text = "";

            switch (index)
            {
                case 0:
                    
                    text = (string)Application.Current.Resources["m_strControlUAbDescription"];
                    break;
                case 1:
                    text = (string)Application.Current.Resources["m_strControlIAbDescription"];
                    break;
                case 2:
                    text = (string)Application.Current.Resources["m_strControlShkafPomeshDescription"];
                    break;
                case 3:
                    
                    text = (string)Application.Current.Resources["m_strUskoreniiIsnosDescription"];
                    break;
                case 4:
                    
                    text = (string)Application.Current.Resources["m_strRazrushElementsDescription"];
                    break;
                case 5:
                    text = (string)Application.Current.Resources["m_strVnutreneeKzDescription"];
                    break;
                case 6:
                    text = (string)Application.Current.Resources["m_strTeplovoiRazgonDescription"];
                    break;
                case 7:
                    text = (string)Application.Current.Resources["m_strViravnivanieDescription"];
                    break;
                case 8:
                    // Index 8 shows the literal "8" rather than a resource string.
                    text = "8";
                    break;

                // Any other index, including -1, keeps the empty string, so the text block is
                // cleared.
                default:
                    break;
            }

            tb_infoFunction.Text = text;

        }
    }
}
