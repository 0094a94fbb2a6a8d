/*
 * Provides helpers that walk the WPF visual and logical trees, and a routine that picks a window
 * to own message boxes and dialogs. FindParent climbs upward, and the Find* child searches walk
 * downward depth-first, returning the first match. The owner search asks Win32 for the thread's
 * active window and honours the attached CanBeUsedAsParentWindow flag. It then falls back to the
 * last active popup of the application's main window, and finally to the main window itself.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;

    public static partial class LayoutHelper
    {
        /// <summary>
        /// Defaults to true, so every window qualifies as an owner unless it is explicitly set to
        /// false. GetMessageBoxOwnerWindow reads it only for the active window.
        /// </summary>
        public static readonly DependencyProperty CanBeUsedAsParentWindowProperty = DependencyProperty.RegisterAttached("CanBeUsedAsParentWindow", typeof(bool), typeof(LayoutHelper), new PropertyMetadata(true));

        /// <summary>
        /// Retrieves a handle to the active window attached to the calling thread's message queue.
        /// </summary>
        /// <returns>The return value is the handle to the active window attached to the calling thread's message queue. Otherwise, the return value is NULL.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Win32 returns the most recently active popup owned by hWnd, or hWnd itself when there is
        /// none.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr GetLastActivePopup(IntPtr hWnd);

        public static void SetCanBeUsedAsParentWindow(DependencyObject element, bool value)
        {
            element.SetValue(CanBeUsedAsParentWindowProperty, value);
        }

        public static bool GetCanBeUsedAsParentWindow(DependencyObject element)
        {
            return (bool)element.GetValue(CanBeUsedAsParentWindowProperty);
        }

        public static T FindParent<T>(this DependencyObject element)
            where T : DependencyObject
        {
            DependencyObject current = element;
            while (current != null && !(current is T))
            {
                // The visual parent is tried first, and the logical parent is used when the
                // element has no visual parent. When both are null the loop ends and null is
                // returned.
                current = VisualTreeHelper.GetParent(current) ?? ((current as FrameworkElement)?.Parent);
            }

            // The starting element counts as a match, so an element that is already a T returns
            // itself.
            return current as T;
        }

        public static T FindChildElementByType<T>(this FrameworkElement element)
            where T : FrameworkElement
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // The search runs with FrameworkElement as its type so that the predicate does the
            // type test. A null result casts to null.
            return (T)FindChildElement<FrameworkElement>(element, x => x is T);
        }


        public static T FindChildElement<T>(this FrameworkElement element, Predicate<FrameworkElement> predicate)
            where T : FrameworkElement
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // Pre-order depth-first search: each child is tested, then its whole subtree, before
            // the next sibling. For children A (containing C) and B, all matching, A is returned;
            // if only C and B match, C wins. Children that are not FrameworkElements are skipped
            // together with their subtrees.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var frameworkElement = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

                if (frameworkElement != null)
                {
                    if (predicate(frameworkElement))
                    {
                        // Direct callers must make the predicate accept only T instances, or this
                        // cast throws InvalidCastException.
                        return (T)frameworkElement;
                    }

                    var result = FindChildElement<T>(frameworkElement, predicate);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        public static T FindFirstEnabledElementByType<T>(this FrameworkElement element)
            where T : FrameworkElement
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (T)FindFirstEnabledChildElement<FrameworkElement>(element, x => x is T);
        }

        private static T FindFirstEnabledChildElement<T>(FrameworkElement element, Predicate<FrameworkElement> predicate)
            where T : FrameworkElement
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var frameworkElement = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

                if (frameworkElement != null)
                {
                    // A matching but disabled element is not returned, yet its subtree is still
                    // searched.
                    if (predicate(frameworkElement) && frameworkElement.IsEnabled)
                    {
                        return (T)frameworkElement;
                    }

                    var result = FindFirstEnabledChildElement<T>(frameworkElement, predicate);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        public static TextBox FindFirstNotReadOnlyTextBox(FrameworkElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var frameworkElement = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

                if (frameworkElement != null)
                {
                    // Same walk as FindChildElement. A read-only TextBox is passed over, but its
                    // visual children are still searched.
                    if (frameworkElement is TextBox && !(frameworkElement as TextBox).IsReadOnly )
                    {
                        return frameworkElement as TextBox;
                    }

                    var result = FindFirstNotReadOnlyTextBox(frameworkElement);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }


        public static Window GetOwnerWindow()
        {
            return GetMessageBoxOwnerWindow();
        }

        public static Window GetMessageBoxOwnerWindow()
        {
            IntPtr activeWindowHandle = GetActiveWindow();
            // GetActiveWindow returns zero when the calling thread has no active window, and that
            // case goes straight to the main-window fallback.
            if (activeWindowHandle != IntPtr.Zero)
            {
                var activeWindow = FromHandle(activeWindowHandle);
                // FromHandle yields null for windows that have no HwndSource with a Window root,
                // so such windows fall through. A WPF window marked with CanBeUsedAsParentWindow
                // false is also rejected here.
                if (activeWindow != null && (bool)activeWindow.GetValue(CanBeUsedAsParentWindowProperty))
                {
                    return activeWindow;
                }
            }

            // Without an Application object there is no main window to fall back on, so no owner
            // is returned.
            if (Application.Current == null)
            {
                return null;
            }

            var mainWindow = Application.Current.MainWindow;
            if (mainWindow == null)
            {
                return null;
            }

            var interopHelper = new WindowInteropHelper(mainWindow);
            IntPtr activeWindowPtr = interopHelper.Handle;
            // Asks for the owned popup of the main window that was active most recently, which can
            // be a dialog that is no longer the active window.
            IntPtr lastActivePopupHandle = GetLastActivePopup(activeWindowPtr);

            if (lastActivePopupHandle != IntPtr.Zero)
            {
                var lastActivePopup = FromHandle(lastActivePopupHandle);
                if (lastActivePopup != null)
                {
                    return lastActivePopup;
                }
            }

            // Reached when no usable popup was found, or when the popup handle is the main
            // window's own handle.
            return mainWindow;
        }

        private static Window FromHandle(IntPtr handle)
        {
            var source = HwndSource.FromHwnd(handle);

            // Yields null when the handle has no HwndSource or when its root visual is not a
            // Window.
            return source?.RootVisual as Window;
        }
    }
}
