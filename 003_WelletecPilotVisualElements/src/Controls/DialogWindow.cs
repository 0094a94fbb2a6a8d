/*
 * A window base for dialogs that applies its own default style and adds a drop shadow at
 * construction. Once its native window handle exists, it attaches resize and Escape-to-close
 * behaviours. OnApplyTemplate wires template buttons named btnClose, btnMinimize and btnRestore to
 * virtual handlers that derived dialogs can override. Return combined with Ctrl, Shift or Alt is
 * swallowed before children see it, and a window hidden from the taskbar is kept from maximizing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class DialogWindow : Window
    {
        public static readonly DependencyProperty IsVisibleCloseButtonProperty =
            DependencyProperty.Register(
                "IsVisibleCloseButton",
                typeof(bool),
                typeof(DialogWindow),
                new PropertyMetadata(true));

        static DialogWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow),
                new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }

        public DialogWindow()
        {
            DwmDropShadow.DropShadowToWindow(this);
            PreviewKeyDown += DialogWindow_PreviewKeyDown;
            SourceInitialized += win_SourceInitialized;
            StateChanged += DialogWindow_StateChanged;
        }

        public bool IsVisibleCloseButton
        {
            get { return (bool)GetValue(IsVisibleCloseButtonProperty); }
            set { SetValue(IsVisibleCloseButtonProperty, value); }
        }

        /// <summary>
        /// A null owner leaves the current Owner unchanged.
        /// </summary>
        public void SetParentWindow(Window ownerWindow)
        {
            if (ownerWindow != null)
            {
                Owner = ownerWindow;
            }
        }

        /// <summary>
        /// SourceInitialized fires after the native handle is created, so both behaviours are
        /// attached at that point.
        /// </summary>
        void win_SourceInitialized(object sender, EventArgs e)
        {
            var behaviour = new WindowResizeBehavior(this);
            behaviour.Attach();
            new CloseOnEscapeBehavior().Attach(this);
        }

        /// <summary>
        /// Only a window with ShowInTaskbar false is affected: any change to Maximized, including
        /// one from btnRestore, is set straight back to Normal.
        /// </summary>
        private void DialogWindow_StateChanged(object sender, EventArgs e)
        {
            if (ShowInTaskbar == false)
            {
                if (WindowState == WindowState.Maximized)
                    WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Preview events tunnel from the window down, so marking these key presses handled keeps
        /// them from ordinary handlers in child controls. A plain Return passes through untouched.
        /// </summary>
        static void DialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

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

            this.BindEvent<Button>("btnClose", e => e.Click += this.btnClose_Click);

            this.BindEvent<Button>("btnMinimize", e => e.Click += btnMinimize_Click);

            this.BindEvent<Button>("btnRestore", e => e.Click += btnRestore_Click);
        }

        /// <summary>
        /// Closes with a false result; btnOk_Click is the counterpart that closes with true, for
        /// derived dialogs.
        /// </summary>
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
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }
    }
}
