/*
 * A dialog window with a drop shadow whose template buttons close, minimize or restore it. It
 * closes with a false or true result through CloseWithResult. Return pressed together with Ctrl,
 * Shift or Alt is swallowed before the content sees it. A window hidden from the taskbar is kept
 * out of the maximized state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls
{
    public class DialogWindow : Window
    {
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty IsVisibleCloseButtonProperty;

        public bool IsVisibleCloseButton
        {
            get { return (bool)GetValue(IsVisibleCloseButtonProperty); }
            set { SetValue(IsVisibleCloseButtonProperty, value); }
        }

        static DialogWindow()
        {
            IsVisibleCloseButtonProperty = DependencyProperty.Register("IsVisibleCloseButton", typeof(bool),
                typeof(DialogWindow), new PropertyMetadata(true));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow),
                new FrameworkPropertyMetadata(typeof(DialogWindow)));

        }

        /// <summary>
        /// The handlers are attached in the constructor so they exist before the window is shown.
        /// The CloseOnEscapeBehavior flag is set only once SourceInitialized reports that the
        /// native window exists.
        /// </summary>
        public DialogWindow()
        {
            DwmDropShadow.DropShadowToWindow(this);

            PreviewKeyDown += DialogWindow_PreviewKeyDown;
            SourceInitialized += win_SourceInitialized;
            StateChanged += DialogWindow_StateChanged;
        }

        public void SetParentWindow(Window ownerWindow)
        {
            if (ownerWindow != null)
            {
                Owner = ownerWindow;
            }
        }

        void win_SourceInitialized(object sender, EventArgs e)
        {
            SetValue(CloseOnEscapeBehavior.EnableProperty, true);
        }

        /// <summary>
        /// Whenever a window with ShowInTaskbar false becomes Maximized, it is sent back to Normal.
        /// This also undoes the maximize made by btnRestore_Click.
        /// </summary>
        void DialogWindow_StateChanged(object sender, EventArgs e)
        {
            if (!ShowInTaskbar && WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Static because it uses only the event and the global Keyboard.Modifiers. Plain Return
        /// passes through. With Ctrl, Shift or Alt held, the event is marked handled in the preview
        /// phase, so no child control receives that key press.
        /// </summary>
        static void DialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
                return;
            }

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                e.Handled = true;
                return;
            }

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                e.Handled = true;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // BindEvent wires the template buttons named btnClose, btnMinimize and btnRestore to
            // the handlers below.
            this.BindEvent<Button>("btnClose", e => e.Click += btnClose_Click);
            this.BindEvent<Button>("btnMinimize", e => e.Click += btnMinimize_Click);
            this.BindEvent<Button>("btnRestore", e => e.Click += btnRestore_Click);
        }

        protected virtual void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWithResult(false);
        }

        protected virtual void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWithResult(true);
        }

        protected virtual void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        protected virtual void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Maximized and Normal. Any other state, including Minimized, goes to
            // Maximized.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }
    }
}
