/*
 * Toolbar buttons that show an image, a text or both, with the layout chosen by a mode and an
 * optional border. Each class only declares dependency properties and re-keys its default style.
 * The drawing, including how Mode and ShowBorder are applied, is left to the styled template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// These are the layout choices a toolbar button template can pick from. The values only take
    /// effect through the template, which reads Mode.
    /// </summary>
    public enum ToolbarButtonMode
    {
        CaptionOnly,
        ImageOnly,
        ImageAndCaption,
        BigImageAndCaption
    }

    public class ToolbarButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty = 
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ToolbarButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ToolbarButton), new PropertyMetadata(null));

        /// <summary>
        /// A button with no Mode set uses ImageAndCaption.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = 
            DependencyProperty.Register("Mode", typeof(ToolbarButtonMode), typeof(ToolbarButton), new PropertyMetadata(ToolbarButtonMode.ImageAndCaption));
       
        /// <summary>
        /// The default given here is false.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty = 
            DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ToolbarButton), new PropertyMetadata(false));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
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

        static ToolbarButton()
        {
            // The override makes WPF look up a default style keyed by ToolbarButton. Each derived
            // class below repeats it, so that class gets its own style instead of inheriting this
            // one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarButton), new FrameworkPropertyMetadata(typeof(ToolbarButton)));
        }
    }

    /// <summary>
    /// This adds a checked state to the toolbar button. The class has no click handling, so
    /// IsChecked changes only when it is set or bound.
    /// </summary>
    public class ToolbarToggleButton : ToolbarButton
    {
        public static readonly DependencyProperty IsCheckedProperty =
           DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToolbarToggleButton), new PropertyMetadata(false));

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        static ToolbarToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarToggleButton), new FrameworkPropertyMetadata(typeof(ToolbarToggleButton)));
        }
    }
}
