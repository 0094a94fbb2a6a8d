/*
 * Lets XAML attach zoom-in and zoom-out commands to any UIElement and runs them when the mouse
 * wheel turns while Ctrl is held. Setting either command hooks the element's PreviewMouseWheel
 * once, and IsAttached records this so that later changes don't add another handler. The wheel
 * handler picks a command by the sign of Delta and runs it with a null parameter if it can
 * execute.
 */
using System.Windows;
using System.Windows.Input;
using UIElement = System.Windows.UIElement;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public static class ZoomBehavior
    {
        /// <summary>
        /// Both command properties share one change callback, so setting either one wires up the
        /// wheel handler.
        /// </summary>
        public static readonly DependencyProperty ZoomInCommandProperty =
            DependencyProperty.RegisterAttached(
                "ZoomInCommand",
                typeof(ICommand),
                typeof(ZoomBehavior),
                new PropertyMetadata(null, OnZoomCommandChanged));

        public static readonly DependencyProperty ZoomOutCommandProperty =
            DependencyProperty.RegisterAttached(
                "ZoomOutCommand",
                typeof(ICommand),
                typeof(ZoomBehavior),
                new PropertyMetadata(null, OnZoomCommandChanged));

        /// <summary>
        /// Per-element flag that becomes true once the wheel handler has been subscribed.
        /// </summary>
        public static readonly DependencyProperty IsAttachedProperty =
            DependencyProperty.RegisterAttached(
                "IsAttached",
                typeof(bool),
                typeof(ZoomBehavior),
                new PropertyMetadata(false));

        public static void SetZoomInCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(ZoomInCommandProperty, value);
        }

        public static ICommand GetZoomInCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(ZoomInCommandProperty);
        }

        public static void SetZoomOutCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(ZoomOutCommandProperty, value);
        }

        public static ICommand GetZoomOutCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(ZoomOutCommandProperty);
        }

        public static void SetIsAttached(DependencyObject element, bool value)
        {
            element.SetValue(IsAttachedProperty, value);
        }

        public static bool GetIsAttached(DependencyObject element)
        {
            return (bool)element.GetValue(IsAttachedProperty);
        }

        private static void OnZoomCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only UIElement exposes PreviewMouseWheel, so any other target throws.
            if (!(d is UIElement uiElement))
            {
                throw new System.NotSupportedException();
            }

            // Without this guard, setting both commands would subscribe twice and fire a command
            // twice per wheel notch.
            if (GetIsAttached(uiElement))
            {
                return;
            }

            uiElement.PreviewMouseWheel += OnMouseWheel;
            SetIsAttached(uiElement, true);
        }

        private static void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl, the event is left alone so normal scrolling goes on.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                return;
            }

            var uiElement = (UIElement)sender;

            // A Delta of 120 picks zoom in and -120 picks zoom out. A Delta of 0 leaves the
            // command null, so nothing runs.
            ICommand command = null;
            if (e.Delta > 0)
            {
                command = GetZoomInCommand(uiElement);
            }

            if (e.Delta < 0)
            {
                command = GetZoomOutCommand(uiElement);
            }

            // Both CanExecute and Execute get null, so the bound commands must work without a
            // parameter.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
