 /*
  * Sends mouse-wheel scrolling from one element to a GenericListView's ScrollViewer. Setting
  * Target on an element subscribes to that element's PreviewMouseWheel. Each wheel event not
  * already handled is marked handled and raised again as a MouseWheel event on the target's
  * ScrollViewer, so the list scrolls instead of the element under the mouse.
  */
 using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class ListViewRedirectMouseWheelBehaviour
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached(
            "Target", typeof(UIElement), typeof(ListViewRedirectMouseWheelBehaviour),
            new PropertyMetadata(default(UIElement), OnTargetChanged));

        public static void SetTarget(DependencyObject element, UIElement value)
        {
            element.SetValue(TargetProperty, value);
        }
        public static UIElement GetTarget(DependencyObject element)
        {
            return (UIElement)element.GetValue(TargetProperty);
        }
        static void OnTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var senderAsUiElement = sender as UIElement;
            // Target is typed as UIElement, but only a GenericListView is acted on. Any other
            // value, or a sender that is not a UIElement, is ignored without error.
            var target = e.NewValue as GenericListView;

            if (senderAsUiElement == null || target == null)
            {
                return;
            }

            // Each accepted change of Target adds another handler, and each handler keeps the
            // target it captured.
            senderAsUiElement.PreviewMouseWheel += (s, a) =>
                                                       {
                                                           // ScrollViewer is read at each event, so while it is
                                                           // null the wheel event passes through and the sender
                                                           // scrolls normally.
                                                           if (!a.Handled && target != null && target.ScrollViewer != null)
                                                           {
                                                               // Marking the preview event handled keeps the source
                                                               // element from acting on the wheel itself.
                                                               a.Handled = true;
                                                               // A new MouseWheelEventArgs is built with the
                                                               // original device, timestamp and Delta, so the
                                                               // target scrolls by the same amount the user turned
                                                               // the wheel.
                                                               var e2 = new MouseWheelEventArgs(a.MouseDevice, a.Timestamp, a.Delta)
                                                                            {
                                                                                RoutedEvent = UIElement.MouseWheelEvent,
                                                                                Source = target.ScrollViewer
                                                                            };
                                                               target.ScrollViewer.RaiseEvent(e2);
                                                           }
                                                       };
        }
    }
}
