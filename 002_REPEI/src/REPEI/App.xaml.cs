using System.Windows;

namespace REPEI
{
    /// <summary>
    /// Приложение: ресурсы (кисти, русские строки) и запуск главного окна (App.xaml)
    /// </summary>
    public partial class App : Application
    {
    }
}
