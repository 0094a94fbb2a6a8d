/*
 * Holds an attached HintMessage string, which defaults to null, for a TextBox template to display;
 * nothing here watches it.
 */
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class TextBoxHintMessageBehavior
    {
        /// <summary>
        /// The property has no change callback, so setting it only stores the string.
        /// </summary>
        public static readonly DependencyProperty HintMessageProperty = DependencyProperty.RegisterAttached(
            "HintMessage", typeof (string), typeof (TextBoxHintMessageBehavior), new PropertyMetadata(null));

        public static string GetHintMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(HintMessageProperty);
        }

        public static void SetHintMessage(DependencyObject obj, string value)
        {
            obj.SetValue(HintMessageProperty, value);
        }
    }
}
