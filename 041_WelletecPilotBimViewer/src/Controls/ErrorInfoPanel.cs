/*
 * A lookless control that holds one error message in ErrorText. The static constructor points the
 * default style key at this type, so its whole look comes from the style found for ErrorInfoPanel.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Controls
{
    public class ErrorInfoPanel : Control
    {
        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register(
          nameof(ErrorText), typeof(string), typeof(ErrorInfoPanel), new PropertyMetadata(null));
        static ErrorInfoPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ErrorInfoPanel),
                new FrameworkPropertyMetadata(typeof(ErrorInfoPanel)));
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

    }
}
