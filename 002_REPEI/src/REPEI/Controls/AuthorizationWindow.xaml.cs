/*
 * Shows a modal password dialog. Enter or OK parses the typed text as an unsigned 16-bit number
 * and passes it to SetAccess on Global.modbusClient's memory map. Success closes the dialog with
 * DialogResult true; a failed parse or a rejected access value shows IsErr and keeps the dialog
 * open. Escape or the close button sets DialogResult false. ShowDialogAuthorization owns the
 * dialog under the main window and converts its result into the typed text or "Cancel".
 */
using System.Windows;
using System.Windows.Input;

namespace REPEI.Controls
{
    /// <summary>Логика взаимодействия для AuthorizationWindow.xaml</summary>
    public partial class AuthorizationWindow : Window
    {
        /// <summary>Конструктор окна авторизации</summary>
        public AuthorizationWindow()
        {
            InitializeComponent();
            // Focus starts in the password box so the user can type and press Enter at once.
            Password.Focus();
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close_Click();

        /// <summary>Обработка события при стисканиии клавиши в поле ввода</summary>
        /// <param name="sender">Объект, инициировавший событие</param>
        /// <param name="e">Параметр KeyEventArgs, содержащий данные о событии</param>
        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press hides the error marker, so it shows only until the input is edited
            // again.
            IsErr.Visibility = Visibility.Hidden;
            if (e.Key == Key.Return)
            {
                Ok_Click();
            }
            if (e.Key == Key.Escape)
            {
                Close_Click();
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => Ok_Click();

        /// <summary>Метод закрытия окна</summary>
        private void Close_Click()
        {
            DialogResult = false;
            Close();
        }

        /// <summary>Действия кнопки подтверждения</summary>
        private void Ok_Click()
        {
            ushort access;
            // Non-numeric or out-of-range text fails here: for example "70000" or an empty box
            // only shows the error.
            if (ushort.TryParse(Password.Password, out access))
            {
                if (!Global.modbusClient.GetMemMap().SetAccess(access))
                {
                    IsErr.Visibility = Visibility.Visible;
                    return;
                }
                DialogResult = true;
                Close();
                return;
            }
            IsErr.Visibility = Visibility.Visible;
        }

        /// <summary>Метод вызывающий модальное окно поля ввода</summary>
        public static string ShowDialogAuthorization()
        {
            bool? result = false;
            AuthorizationWindow dialog = new AuthorizationWindow()
            {
                Owner = Application.Current.MainWindow
            };
            result = dialog.ShowDialog();
            // A null dialog result is treated the same as cancellation.
            if (result == null)
            {
                result = false;
            }
            if (result == false)
            {
                return "Cancel";
            }
            else if (result == true)
            {
                // Returns the raw typed text, not the parsed number.
                return dialog.Password.Password;
            }
            else
            {
                return "";
            }
        }

        private void CloseButtonClick(System.Object sender, System.Windows.RoutedEventArgs e) { }
    }
}
