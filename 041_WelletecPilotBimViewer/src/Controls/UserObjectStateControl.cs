/*
 * A lookless control carrying a title string and an icon image. The static constructor sets the
 * default style key to this type, so both values appear only as far as the style found for
 * UserObjectStateControl uses them.
 */
using System.Windows;
using System.Windows.Controls;


namespace Welletec.Pilot.BimViewer.Controls
{
    class UserObjectStateControl : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(UserObjectStateControl), new PropertyMetadata(null));
        /// <summary>
        /// Icon accepts any ImageSource and defaults to null, as Title does.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(System.Windows.Media.ImageSource), typeof(UserObjectStateControl), new PropertyMetadata(null));

        static UserObjectStateControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserObjectStateControl), new FrameworkPropertyMetadata(typeof(UserObjectStateControl)));
        }
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public System.Windows.Media.ImageSource Icon
        {
            get => (System.Windows.Media.ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
