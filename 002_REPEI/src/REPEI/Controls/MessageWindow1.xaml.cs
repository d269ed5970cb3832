using System.Windows;
using System.Windows.Input;

namespace REPEI.Controls
{
    /// <summary>Логика взаимодействия для MessageWindow1.xaml</summary>
    public partial class MessageWindow1 : Window
    {
        /// <summary>
        /// This field is shared by all instances. 0 means OK or closed, 1 means open the folder and
        /// 2 means open the file.
        /// </summary>
        static int resultMain; // Переменная, определяющая нажатые клавиши

        /// <summary>Код нажатой кнопки для MessageWindow, который задает его до показа окна как код для ✕, Enter и Escape</summary>
        internal static int Result { get => resultMain; set => resultMain = value; }

        /// <summary>Конструктор класса</summary>
        /// <param name="message">Сообщение, выводимое пользователю</param>
        /// <param name="Header">Заголовок окна</param>
        public MessageWindow1(string message, string Header = "Предупреждение")
        {
            InitializeComponent(); // Инициализируем компоненты окна
            Bt1.Content = "Ок"; // Записываем в кнопку текст
            Bt2.Content = "Открыть папку"; // Записываем в кнопку текст
            Bt3.Content = "Окрыть файл"; // Записываем в кнопку текст
            TB_Message.Text = message; // Записываем сообщение
            HeaderWindow.Text = Header; // Записываем заголовок
            // It is reset for each new dialog, so Enter, Escape and the ✕ button, which leave it
            // unchanged, report 0.
            resultMain = 0; // По умолчанию выходим при любом нажатии
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close_Click();

        /// <summary>Обработка нажатой клавиши</summary>
        /// <param name="sender">Объект, который инициировал событие</param>
        /// <param name="e">Параметр KeyEventArgs, содержащий данные события нажатия</param>
        private void clickKeyDown(object sender, KeyEventArgs e)
        {
            // These keys only set DialogResult, which the caller ignores, so both give result 0.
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

        /// <summary>Закрытие диалогового окна</summary>
        private void Close_Click()
        {
            DialogResult = false;
            Close();
        }

        /// <summary>Метод, закрывающий диалоговое окно и возвращающий <c>true</c> в качестве результата</summary>
        private void Ok_Click()
        {
            DialogResult = true;
            Close();
        }

        /// <summary>Метод вызывающий модальное неблокирующее сообщение.</summary>
        /// <param name="message">Сообщение, выводимое в сообщении</param>
        /// <param name="header">Заголовок сообщения</param>
        /// <returns>Возвращает выбранный (нажатый) вариант диалогового окна</returns>
        public static int ShowDialogMessage(string message, string header = "Предупреждение")
        {
            MessageWindow1 dialog = new MessageWindow1(message, header) // Создаём новый диалоговый экземпляр
            {
                Owner = Application.Current.MainWindow // Записываем главное окно, как владельца
            };
            // The value from ShowDialog is discarded. Only the code stored in the shared field
            // reaches the caller, so it is read right after the window closes.
            dialog.ShowDialog(); // Вызываем окно
            return resultMain; // Возвращаем результат
        }

        private void Bt1_Click(object sender, RoutedEventArgs e)
        {
            resultMain = 0;
            Close();
        }

        private void Bt2_Click(object sender, RoutedEventArgs e)
        {
            resultMain = 1;
            Close();
        }

        private void Bt3_Click(object sender, RoutedEventArgs e)
        {
            resultMain = 2;
            Close();
        }
    }
}
