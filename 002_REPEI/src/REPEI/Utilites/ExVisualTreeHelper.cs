using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace REPEI.Utilites
{
    /// <summary>
    /// Помощники по дереву элементов: снимок элемента в картинку и поиск родителя заданного типа.
    /// Вызываются и как расширения (element.GetImage()), и как ExVisualTreeHelper.GetImage(element).
    /// </summary>
    public static class ExVisualTreeHelper
    {
        /// <summary>
        /// Снимок элемента в его текущем размере (96 dpi) для сохранения в PNG
        /// </summary>
        public static RenderTargetBitmap GetImage(this FrameworkElement element)
        {
            int width = (int)System.Math.Ceiling(element.ActualWidth);
            int height = (int)System.Math.Ceiling(element.ActualHeight);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(System.Math.Max(width, 1), System.Math.Max(height, 1), 96, 96, PixelFormats.Pbgra32);
            // Рисуем через VisualBrush, чтобы отступ элемента (Margin) не сдвигал снимок
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, width, height));
            }
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>
        /// Ближайший родитель типа T в визуальном дереве или null
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
