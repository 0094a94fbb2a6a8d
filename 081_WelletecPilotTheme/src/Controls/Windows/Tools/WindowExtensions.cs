/*
 * Extension helpers for windows and templated controls. Reflection reaches the protected
 * Control.GetTemplateChild so outside code can fetch or hook named template parts. A handle lookup
 * and a user32 SendMessage import send native messages to a window. CloseWithResult closes a
 * window with a boolean result whether it was shown modally or not, and for non-modal windows it
 * keeps that result in an attached property.
 */
namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    public static class WindowExtensions
    {
        /// <summary>
        /// Looked up once; both template helpers invoke it on the control they are given.
        /// </summary>
        private static readonly MethodInfo GetTemplateChildMethod =
            typeof(Control).GetMethod("GetTemplateChild", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Gets the window handle.
        /// </summary>
        /// <param name="w">The WPF window.</param>
        /// <returns></returns>
        public static IntPtr GetWindowHandle(this Window w)
        {
            // The handle is IntPtr.Zero while the native window has not been created yet.
            var h = new WindowInteropHelper(w);
            return h.Handle;
        }

        public static void BindEvent<TControlType>(
            this Control w,
            string controlName,
            Action<TControlType> bindAction)
            where TControlType : DependencyObject
        {
            var control = GetTemplateChildMethod.Invoke(w, new object[] { controlName });

            // A missing part is skipped silently; a part of another type makes the cast throw
            // InvalidCastException.
            if (control is null)
            {
                return;
            }

            bindAction((TControlType)control);
        }

        public static TControlType GetTemplateControl<TControlType>(
            this Control w,
            string controlName)
            where TControlType : DependencyObject
        {
            var control = GetTemplateChildMethod.Invoke(w, new object[] { controlName });

            // TControlType is a DependencyObject, so default here is null for a missing part.
            var result = control is null ? default(TControlType) : (TControlType)control;

            return result;
        }

        [DllImport(
             "user32.dll",
             CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(
            IntPtr hWnd,
            uint msg,
            IntPtr wParam,
            IntPtr lParam);

        public static IntPtr SendMessage(
            this Window w,
            uint msg,
            IntPtr wParam,
            IntPtr lParam)
        {
            var handle = GetWindowHandle(w);

            // This call binds to the static import because its first argument is an IntPtr rather
            // than a Window.
            var result = SendMessage(handle, msg, wParam, lParam);

            return result;
        }

        /// <summary>
        /// Defaults to false. CloseWithResult sets it just before a non-modal window closes, so
        /// Closing and Closed handlers can read it.
        /// </summary>
        public static readonly DependencyProperty CloseNonModalWindowResultProperty =
            DependencyProperty.RegisterAttached("CloseNonModalWindowResult", typeof(bool), typeof(WindowExtensions), new PropertyMetadata(false));

        public static bool GetCloseNonModalWindowResult(DependencyObject obj)
        {
            return (bool)obj.GetValue(CloseNonModalWindowResultProperty);
        }

        public static void SetCloseNonModalWindowResult(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseNonModalWindowResultProperty, value);
        }

        public static void CloseWithResult(this Window window, bool dialogResult)
        {
            // On a modal window, setting DialogResult closes it and makes ShowDialog return that
            // value. WPF throws when DialogResult is set on a non-modal window, hence the two
            // branches.
            if (IsModal(window))
            {
                window.DialogResult = dialogResult;
            }
            else
            {
                SetCloseNonModalWindowResult(window, dialogResult);
                window.Close();
            }
        }

        public static bool IsModal(Window window)
        {
            // Reads WPF's private _showingAsDialog flag by reflection; ShowDialog sets this flag.
            return (bool)typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }
    }
}
