/*
 * Adds keyboard handling and initial focus to a Popup through attached properties. With
 * FocusTarget set, Escape closes the popup, and Return clicks the DefaultButton through
 * ButtonClickHelper and closes it. Each opening focuses the first visible, focusable element under
 * the target. EnableCloseBehaviour separately closes the popup on a left mouse-button release.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class FocusPopupContentBehavior
    {
        /// <summary>
        /// Read each time Return is pressed, so the button can be set or changed after FocusTarget.
        /// </summary>
        public static readonly DependencyProperty DefaultButtonProperty = DependencyProperty.RegisterAttached("DefaultButton", typeof(Button), typeof(FocusPopupContentBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty FocusTargetProperty = DependencyProperty.RegisterAttached("FocusTarget", typeof(FrameworkElement), typeof(FocusPopupContentBehavior), new PropertyMetadata(null, OnFocusTargetChanged));

        public static readonly DependencyProperty EnableCloseBehaviourProperty = DependencyProperty.RegisterAttached("EnableCloseBehaviour", typeof(bool), typeof(FocusPopupContentBehavior),
            new PropertyMetadata(BehaviourEnableChanged));

        public static void SetDefaultButton(DependencyObject element, Button value)
        {
            element.SetValue(DefaultButtonProperty, value);
        }

        public static Button GetDefaultButton(DependencyObject element)
        {
            return (Button)element.GetValue(DefaultButtonProperty);
        }

        private static void BehaviourEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            // The handler is added on every change of the value, whatever the new value is, and
            // the owner must be a Popup for the cast to succeed.
            popup.PreviewMouseLeftButtonUp += (sender, args) => { popup.IsOpen = false; };
        }

        public static void SetEnableCloseBehaviour(DependencyObject element, bool value)
        {
            element.SetValue(EnableCloseBehaviourProperty, value);
        }

        public static bool GetEnableCloseBehaviour(DependencyObject element, bool value)
        {
            return (bool)element.GetValue(EnableCloseBehaviourProperty);
        }

        public static void SetFocusTarget(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(FocusTargetProperty, value);
        }

        public static FrameworkElement GetFocusTarget(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(FocusTargetProperty);
        }

        private static void OnFocusTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var focusTarget = e.NewValue as FrameworkElement;
            var popup = sender as Popup;
            if (focusTarget == null || popup == null)
            {
                return;
            }

            // KeyDown bubbles and this handler does not ask for handled events, so a focused
            // control inside that marks Escape or Return handled keeps the popup open.
            popup.KeyDown += (s, a) =>
            {
                if (a.Key == Key.Escape)
                {
                    popup.IsOpen = false;
                }

                // Return with no DefaultButton set does nothing and leaves the popup open.
                if (a.Key == Key.Return)
                {
                    var button = popup.GetValue(DefaultButtonProperty) as Button;
                    if (button != null)
                    {
                        ButtonClickHelper.InvokeClick(button);
                        popup.IsOpen = false;
                    }
                }
            };

            popup.Opened += (s, a) =>
            {
                // Focus is given through RunAsync at Normal priority, after Opened returns. The
                // search starts from the FocusTarget captured when the handler was added, not from
                // the popup.
                popup.Dispatcher.RunAsync(() =>
                {
                    var firstFocusableChild = focusTarget.FindChild(x => x != null &&
                                                                         x.IsVisible &&
                                                                         x.Focusable);
                    firstFocusableChild?.Focus();
                }, System.Windows.Threading.DispatcherPriority.Normal);
            };
        }
    }
}
