/*
 * Declares two attached properties that XAML can set on any element: an unread message count that
 * defaults to 0, and a hold-popup-open flag that defaults to false. Neither one registers a change
 * callback, so setting them only stores a value for bindings to read.
 */
using System.Windows;

namespace Welletec.Pilot.ClientCore
{
    public class ChatViewXamlDataContext
    {
        /// <summary>
        /// The static Get/Set pairs below follow the attached-property pattern, and each getter
        /// unboxes the stored value straight to int or bool.
        /// </summary>
        public static readonly DependencyProperty UnreadMessagesCountProperty =
           DependencyProperty.RegisterAttached(
            "UnreadMessagesCount", typeof(int), typeof(ChatViewXamlDataContext), new PropertyMetadata(0));

        public static readonly DependencyProperty HoldPopupOpenProperty =
           DependencyProperty.RegisterAttached(
            "HoldPopupOpen", typeof(bool), typeof(ChatViewXamlDataContext), new PropertyMetadata(false));

        public static void SetUnreadMessagesCount(DependencyObject element, int value)
        {
            element.SetValue(UnreadMessagesCountProperty, value);
        }

        public static int GetUnreadMessagesCount(DependencyObject element)
        {
            return (int)element.GetValue(UnreadMessagesCountProperty);
        }

        public static void SetHoldPopupOpen(DependencyObject element, bool value)
        {
            element.SetValue(HoldPopupOpenProperty, value);
        }

        public static bool GetHoldPopupOpen(DependencyObject element)
        {
            return (bool)element.GetValue(HoldPopupOpenProperty);
        }
    }
}
