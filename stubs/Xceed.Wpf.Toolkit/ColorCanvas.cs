// Stand-in for Xceed.Wpf.Toolkit.ColorCanvas (Extended WPF Toolkit, served by no registry): a
// control holding a selected colour; setting SelectedColor raises SelectedColorChanged. The
// toolkit's colour spectrum and sliders are not here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorCanvas : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((ColorCanvas)o).OnSelectedColorChanged((Color?)e.OldValue, (Color?)e.NewValue)));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorCanvas));

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        /// <summary>
        /// This stub only raises the routed event, while Xceed's ColorCanvas also updates its R, G,
        /// B, A and HexadecimalString properties from the new colour.
        /// </summary>
        protected virtual void OnSelectedColorChanged(Color? oldValue, Color? newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>(oldValue, newValue, SelectedColorChangedEvent));
        }
    }
}
