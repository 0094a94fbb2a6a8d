/*
 * A Button with a TitleBarCommand dependency property that defaults to Minimize.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    public class TitleBarButton : Button
    {
        public TitleBarCommand TitleBarCommand
        {
            get { return (TitleBarCommand)GetValue(TitleBarCommandProperty); }
            set { SetValue(TitleBarCommandProperty, value); }
        }

        public static readonly DependencyProperty TitleBarCommandProperty =
            DependencyProperty.Register("TitleBarCommand", typeof(TitleBarCommand), typeof(TitleBarButton), new PropertyMetadata(TitleBarCommand.Minimize));

        /// <summary>
        /// Points the default style key at this type, so a theme style keyed by TitleBarButton
        /// applies instead of Button's.
        /// </summary>
        static TitleBarButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBarButton), new FrameworkPropertyMetadata(typeof(TitleBarButton)));
        }
    }
}
