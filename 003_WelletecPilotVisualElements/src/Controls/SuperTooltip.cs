/*
 * Shows an icon, a bold header and a wrapped text as a tooltip whose layout is built once in the
 * constructor and afterwards only shown or hidden. All three dependency properties share one
 * change callback that reruns Update. Update copies every value into its part and recomputes every
 * visibility, so the order in which the properties are set does not matter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// A tooltip with an icon and a bold header on its first line and a wrapped text below;
    /// the parts left empty are not shown.
    /// </summary>
    public class SuperTooltip : ToolTip
    {
        public static readonly DependencyProperty HeaderProperty;
        public static readonly DependencyProperty IconProperty;
        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// The right margin of 6 spaces the icon from the header. The parts are created by field
        /// initializers, so they exist before any property callback can run on the instance.
        /// </summary>
        private readonly Image _icon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0) };
        private readonly TextBlock _header = new TextBlock { FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
        /// <summary>
        /// The bottom margin of 4 separates the first line from the text. Update collapses the
        /// whole line when it is empty, so that margin leaves no gap above the text.
        /// </summary>
        private readonly StackPanel _firstLine = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static SuperTooltip()
        {
            HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(SuperTooltip),
                new PropertyMetadata(null, OnPartChanged));
            IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(SuperTooltip),
                new PropertyMetadata(null, OnPartChanged));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SuperTooltip),
                new PropertyMetadata(null, OnPartChanged));
        }

        public SuperTooltip()
        {
            _firstLine.Children.Add(_icon);
            _firstLine.Children.Add(_header);
            var panel = new StackPanel();
            panel.Children.Add(_firstLine);
            panel.Children.Add(_text);
            Content = panel;
            // With every property still null this collapses all parts, so a new tooltip shows
            // nothing until a value is set.
            Update();
        }

        private static void OnPartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SuperTooltip)d).Update();
        }

        private void Update()
        {
            _icon.Source = Icon;
            _icon.Visibility = Icon == null ? Visibility.Collapsed : Visibility.Visible;
            _header.Text = Header;
            _header.Visibility = string.IsNullOrEmpty(Header) ? Visibility.Collapsed : Visibility.Visible;
            // Example: with Icon set and Header null, the line stays visible with only the icon;
            // with both missing, the line is collapsed.
            _firstLine.Visibility = Icon == null && string.IsNullOrEmpty(Header) ? Visibility.Collapsed : Visibility.Visible;
            _text.Text = Text;
            _text.Visibility = string.IsNullOrEmpty(Text) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
