/*
 * Extension helpers for WPF windows and templated controls. Named template parts are found by
 * calling Control's non-public GetTemplateChild through reflection, so they resolve only after the
 * control's template has been applied. Win32 messages go to the window's HWND. CloseWithResult
 * checks Window's private dialog flag. For a modal dialog it sets DialogResult, which ends
 * ShowDialog. For a window opened with Show, it stores the result in an attached property before
 * closing, so the outcome can be read back from the closed window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// None is explicitly zero, so an unassigned field of this type reads as None.
    /// </summary>
    public enum ButtonEditOnEnterKeyPressedBehavior
    {
        None = 0,
        ExecuteLeftCommand,
        ExecuteRightCommand
    }

    public static class WindowExtensions
    {
        /// <summary>
        /// Looked up once for the type. Invoking it on any Control calls that control's protected
        /// GetTemplateChild with the given part name.
        /// </summary>
        private static readonly System.Reflection.MethodInfo GetTemplateChildMethod =
           typeof(Control).GetMethod("GetTemplateChild",
           System.Reflection.BindingFlags.Instance |
           System.Reflection.BindingFlags.NonPublic);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(
            IntPtr hWnd,
            uint msg,
            IntPtr wParam,
            IntPtr lParam
        );

        /// <summary>
        /// The handle is zero until the window's HWND exists, for example before Show or
        /// EnsureHandle.
        /// </summary>
        public static IntPtr GetWindowHandle(this Window w)
        {
            WindowInteropHelper helper = new WindowInteropHelper(w);
            return helper.Handle;
        }

        /// <summary>
        /// Calls bindAction only when the named part exists, and a missing part is skipped
        /// silently. A part of another type throws InvalidCastException at the cast.
        /// </summary>
        public static void BindEvent<TControlType>(this Control w, string controlName, System.Action<TControlType> bindAction) where TControlType : DependencyObject
        {
            var templatePart = GetTemplateChildMethod.Invoke(w, new object[] { controlName });
            if (templatePart == null)
            {
                return;
            }
            bindAction((TControlType)templatePart);
        }

        /// <summary>
        /// Returns default, which is null for reference types, when the part is missing. A part of
        /// another type throws InvalidCastException.
        /// </summary>
        public static TControlType GetTemplateControl<TControlType>(this Control w, string controlName) where TControlType : DependencyObject
        {
            var templateControl = GetTemplateChildMethod.Invoke(w, new object[] { controlName });
            if (templateControl == null)
            {
                return default(TControlType);
            }
            return (TControlType)templateControl;
        }

        /// <summary>
        /// Resolves the window's HWND and forwards the call to user32 SendMessage, which waits
        /// until the target window has processed the message.
        /// </summary>
        public static IntPtr SendMessage(this Window w, uint msg, IntPtr wParam, IntPtr lParam)
        {
            return SendMessage(w.GetWindowHandle(), msg, wParam, lParam);
        }

        /// <summary>
        /// Defaults to false, and it is written only by CloseWithResult on the non-modal path.
        /// </summary>
        public static readonly DependencyProperty CloseNonModalWindowResultProperty =
            DependencyProperty.RegisterAttached("CloseNonModalWindowResult", typeof (bool), typeof(WindowExtensions), new PropertyMetadata(false));

        public static bool GetCloseNonModalWindowResult(DependencyObject obj)
        {
            return (bool) obj.GetValue(CloseNonModalWindowResultProperty);
        }

        public static void SetCloseNonModalWindowResult(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseNonModalWindowResultProperty, value);
        }

        /// <summary>
        /// Example: on a dialog, CloseWithResult(true) sets DialogResult to true, so ShowDialog
        /// returns true. On a window opened with Show, the attached property becomes true and Close
        /// is called.
        /// </summary>
        public static void CloseWithResult(this Window window, bool dialogResult)
        {
            if (IsModal(window))
            {
                window.DialogResult = dialogResult;
                return;
            }

            SetCloseNonModalWindowResult(window, dialogResult);
            window.Close();
        }

        /// <summary>
        /// Reads the private _showingAsDialog flag of Window by reflection on every call.
        /// </summary>
        public static bool IsModal(Window window)
        {
            var fieldInfo = typeof (Window).GetField("_showingAsDialog",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            return (bool) fieldInfo.GetValue(window);
        }
    }
}
