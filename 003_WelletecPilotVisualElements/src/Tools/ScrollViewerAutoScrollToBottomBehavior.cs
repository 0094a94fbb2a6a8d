using System;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Поведение скроллинга.
    /// </summary>
    public class ScrollViewerAutoScrollToBottomBehavior
    {
        /// <summary>
        /// Свойство прикрепленного поведения, разрешает выполнять скроллинг.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ScrollViewerAutoScrollToBottomBehavior), new PropertyMetadata(false, OnEnabledChanged));

        /// <summary>
        /// Возвращает значение, разрешающее выполнять скроллинг.
        /// </summary>
        /// <param name="obj">Объект.</param>
        /// <returns>Значение, разрешающее выполнять скроллинг.</returns>
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        /// <summary>
        /// Устанавливает значение, разрешающее выполнять скроллинг.
        /// </summary>
        /// <param name="obj">Объект.</param>
        /// <param name="value">Значение, разрешающее выполнять скроллинг.</param>
        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        /// <summary>
        /// Only a ScrollViewer is accepted. The handler is attached on any change, including
        /// setting the property to false, so that value does not stop auto-scrolling.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ScrollViewer scrollViewer))
            {
                throw new NotSupportedException();
            }

            scrollViewer.ScrollToEnd();
            scrollViewer.ScrollChanged += ScrollChanged;
        }

        private static void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;

            // Игнорировать размер изменений в пределах одного пикселя
            if (Math.Abs(e.ExtentHeightChange) < 0.1)
            {
                return;
            }
            // Follows new content only when the viewer was within 100 pixels of the bottom before
            // the extent grew. Example: offset 880, growth 20, scrollable height 950 gives 880 +
            // 20 - 950 = -50, so it scrolls to the end.
            if (Math.Abs(scrollViewer.VerticalOffset + e.ExtentHeightChange - scrollViewer.ScrollableHeight) < 100)
            {
                scrollViewer.ScrollToEnd();
            }
        }
    }
}
