/*
 * Declares two attached properties with no change callbacks, so setting them only stores a value
 * for bindings or styles to read. Image is an ImageSource that defaults to null.
 * ShowDropDownButton is a flag that defaults to true, so an element must set it to false to turn
 * it off.
 */
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
    public static class EditorProperties
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(EditorProperties),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ShowDropDownButtonProperty =
            DependencyProperty.RegisterAttached("ShowDropDownButton", typeof(bool), typeof(EditorProperties),
                new PropertyMetadata(true));

        public static void SetImage(DependencyObject element, ImageSource value)
        {
            element.SetValue(ImageProperty, value);
        }

        public static ImageSource GetImage(DependencyObject element)
        {
            return (ImageSource)element.GetValue(ImageProperty);
        }

        public static void SetShowDropDownButton(DependencyObject element, bool value)
        {
            element.SetValue(ShowDropDownButtonProperty, value);
        }

        public static bool GetShowDropDownButton(DependencyObject element)
        {
            return (bool)element.GetValue(ShowDropDownButtonProperty);
        }
    }
}
