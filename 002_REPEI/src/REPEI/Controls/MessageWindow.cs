using System.Windows;
using System.Windows.Controls;
using REPEI.Controls;

namespace IRIS.Controls
{
    /// <summary>
    /// Диалоговые окна сообщений на разметке MessageWindow1: кнопки Bt1..Bt3 дают коды 0..2,
    /// ✕, Enter и Escape дают код закрытия, заданный для окна.
    /// </summary>
    public static class MessageWindow
    {
        private static int Show(string message, string header, int closeResult, params string[] buttons)
        {
            MessageWindow1 dialog = new MessageWindow1(message, header)
            {
                Owner = Application.Current.MainWindow
            };
            Button[] bts = { dialog.Bt1, dialog.Bt2, dialog.Bt3 };
            for (int i = 0; i < bts.Length; i++)
            {
                if (i < buttons.Length)
                    bts[i].Content = buttons[i];
                else
                    bts[i].Visibility = Visibility.Collapsed;
            }
            MessageWindow1.Result = closeResult;
            dialog.ShowDialog();
            return MessageWindow1.Result;
        }

        /// <summary>Сообщение с кнопкой "Ок"</summary>
        public static int ShowDialogMessage(string message, string header = "Предупреждение")
        {
            return Show(message, header, 0, "Ок");
        }

        /// <summary>Сообщение о загрузке: false, если выбрано "Открыть папку"</summary>
        public static bool ShowDialogMessageDown(string message, string header)
        {
            return Show(message, header, 0, "Ок", "Открыть папку") != 1;
        }

        /// <summary>Потеря связи: true - выйти на главную страницу, false - повторить</summary>
        public static bool ShowDialogMessageDisconnect(string message, string header)
        {
            return Show(message, header, 1, "Повторить", "Выйти") == 1;
        }

        /// <summary>Вопрос с двумя кнопками: true - выбрана первая</summary>
        public static bool ShowDialogMessageOkCancel(string message, string header, string okText, string cancelText)
        {
            return Show(message, header, 1, okText, cancelText) == 0;
        }
    }
}
