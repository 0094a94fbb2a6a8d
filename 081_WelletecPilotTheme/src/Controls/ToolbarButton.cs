/*
 * Defines the button type used on toolbars, a Button with dependency properties for an image, its
 * size, text, display mode, border, caption, null-image collapsing and a right-side icon. A
 * default style key points at its own type. No property has a change callback or coercion, so the
 * class only stores values for styles, templates and bindings to read. The derived toolbar buttons
 * inherit all of them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    public class ToolbarButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty;
        public static readonly DependencyProperty ImageSizeProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty ModeProperty;
        public static readonly DependencyProperty ShowBorderProperty;
        public static readonly DependencyProperty ShowCaptionProperty;
        public static readonly DependencyProperty CollapseNullImageProperty;
        public static readonly DependencyProperty RightIconProperty;


        static ToolbarButton()
        {
            // Defaults: ImageSize 16, Mode ImageAndCaption, ShowCaption and CollapseNullImage
            // true, ShowBorder false; ImageSource, Text and RightIcon start null.
            ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ToolbarButton), new PropertyMetadata(null));
            ImageSizeProperty = DependencyProperty.Register("ImageSize", typeof(int), typeof(ToolbarButton), new PropertyMetadata(16));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ToolbarButton), new PropertyMetadata(null));
            ModeProperty = DependencyProperty.Register("Mode", typeof(ToolbarButtonMode), typeof(ToolbarButton), new PropertyMetadata(ToolbarButtonMode.ImageAndCaption));
            ShowBorderProperty = DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ToolbarButton), new PropertyMetadata(false));
            ShowCaptionProperty = DependencyProperty.Register("ShowCaption", typeof(bool), typeof(ToolbarButton), new PropertyMetadata(true));
            CollapseNullImageProperty = DependencyProperty.Register("CollapseNullImage", typeof(bool), typeof(ToolbarButton), new PropertyMetadata(true));
            RightIconProperty = DependencyProperty.Register("RightIcon", typeof(object), typeof(ToolbarButton), new PropertyMetadata(null));

            // Overriding the default style key makes WPF look up the style keyed by
            // typeof(ToolbarButton) instead of the Button style; each subclass repeats this for
            // its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarButton), new FrameworkPropertyMetadata(typeof(ToolbarButton)));
        }


        /// <summary>
        /// XAML and bindings set these properties through SetValue directly, so logic placed in a
        /// CLR setter here would be skipped; a PropertyChangedCallback is the place for it.
        /// </summary>
        public bool ShowCaption
        {
            get { return (bool)GetValue(ShowCaptionProperty); }
            set { SetValue(ShowCaptionProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public int ImageSize
        {
            get { return (int)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ToolbarButtonMode Mode
        {
            get { return (ToolbarButtonMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        public bool CollapseNullImage
        {
            get { return (bool)GetValue(CollapseNullImageProperty); }
            set { SetValue(CollapseNullImageProperty, value); }
        }

        /// <summary>
        /// RightIcon is typed object, so it accepts any value, not only an ImageSource as
        /// ImageSource does.
        /// </summary>
        public object RightIcon
        {
            get { return GetValue(RightIconProperty); }
            set { SetValue(RightIconProperty, value); }
        }
    }
}
