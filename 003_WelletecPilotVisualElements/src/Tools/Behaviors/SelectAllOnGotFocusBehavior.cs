/*
 * Attached properties that make a TextBox or PasswordBox select its content when it receives
 * focus, and a TextBox also on double-click. Enable hooks GotFocus on both kinds of box, and also
 * LostFocus on a TextBox, where it clears the selection. EnableDoubleClick hooks
 * PreviewMouseDoubleClick on a TextBox only. Selection is queued on the dispatcher, and a focus
 * arrival while the mouse is over the box is left alone so the click keeps its caret position.
 * HandleCarretIndexOnly makes a TextBox move the caret to the end instead of selecting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class SelectAllOnGotFocusBehavior
    {
        /// <summary>
        /// Default is false, and only the change callback attaches handlers. Because the callback
        /// fires only when the value actually changes, setting true twice adds no duplicate
        /// handlers.
        /// </summary>
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached("Enable",
            typeof(bool), typeof(SelectAllOnGotFocusBehavior), new PropertyMetadata(false, EnableChanged));



        /// <summary>
        /// Read inside SelectAll for TextBox only; the PasswordBox path never consults it.
        /// </summary>
        public static readonly DependencyProperty HandleCarretIndexOnlyProperty =
            DependencyProperty.RegisterAttached("HandleCarretIndexOnly",
            typeof(bool), typeof(SelectAllOnGotFocusBehavior), new PropertyMetadata(false));

        /// <summary>
        /// Only a TextBox reacts; on any other element the callback does nothing.
        /// </summary>
        public static readonly DependencyProperty EnableDoubleClickProperty = DependencyProperty.RegisterAttached("EnableDoubleClick",
            typeof(bool), typeof(SelectAllOnGotFocusBehavior), new PropertyMetadata(false, EnableDoubleClick));

        public static void SetEnableDoubleClick(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableDoubleClickProperty, value);
        }

        public static bool GetEnableDoubleClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableDoubleClickProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }

        public static void SetHandleCarretIndexOnly(UIElement element, bool value)
        {
            element.SetValue(HandleCarretIndexOnlyProperty, value);
        }

        public static bool GetHandleCarretIndexOnly(UIElement element)
        {
            return (bool)element.GetValue(HandleCarretIndexOnlyProperty);
        }

        /// <summary>
        /// PasswordBox is tested first and gets no LostFocus handler, so its selection remains
        /// after focus leaves. Elements that are neither kind are ignored.
        /// </summary>
        private static void EnableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                if ((bool)e.NewValue == true)
                {
                    passwordBox.GotFocus += OnGotFocus;
                }
                else
                {
                    passwordBox.GotFocus -= OnGotFocus;
                }
            }
            else
            {
                var textBox = sender as TextBox;
                if (textBox != null)
                {
                    if ((bool)e.NewValue == true)
                    {
                        textBox.GotFocus += OnGotFocus;
                        textBox.LostFocus += OnLostFocus;
                    }
                    else
                    {
                        textBox.GotFocus -= OnGotFocus;
                        textBox.LostFocus -= OnLostFocus;
                    }
                }
            }
        }

        /// <summary>
        /// Select(0, 0) collapses the selection with the caret at the start, so no highlight is
        /// left when focus moves away.
        /// </summary>
        private static void OnLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            var textBox = sender as TextBox;

            if (textBox != null)
            {
                textBox.Select(0, 0);
            }
        }

        private static void EnableDoubleClick(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                if ((bool) e.NewValue == true)
                {
                    textBox.PreviewMouseDoubleClick += textBox_PreviewMouseDoubleClick;
                }
                else
                {
                    textBox.PreviewMouseDoubleClick -= textBox_PreviewMouseDoubleClick;
                }
            }
        }

        /// <summary>
        /// Passes ignoreMouse as false, so focus that arrives by clicking into the box does not
        /// select.
        /// </summary>
        private static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox != null)
            {
                SelectAll(passwordBox, false);
                return;
            }

            var textBox = sender as TextBox;
            if (textBox != null)
            {
                SelectAll(textBox, false);
            }
        }

        /// <summary>
        /// Passes ignoreMouse as true because the mouse is always over the box during its own
        /// double-click, and the mouse check would otherwise cancel the selection.
        /// </summary>
        private static void textBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var textBox = (TextBox)sender;
            SelectAll(textBox, true);
        }

        /// <summary>
        /// BeginInvoke defers the work until the current event, including any caret placement it
        /// causes, has been processed. The mouse and flag checks therefore see the state at that
        /// later moment.
        /// </summary>
        public static void SelectAll(TextBox textBox, bool ignoreMouse)
        {
            textBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                // If the mouse is over the box when the queued work runs, the focus is treated as
                // mouse-driven and the box is left as the click set it.
                if (textBox.IsMouseOver && !ignoreMouse)
                {
                    return;
                }

                // `as bool?` yields null for a missing or non-bool value, and null == true is
                // false, so the select-all path runs. Example: with text "abc" and the flag true,
                // the caret goes to 3 and nothing is selected.
                if(textBox.GetValue(HandleCarretIndexOnlyProperty) as bool? == true)
                {
                    textBox.CaretIndex = textBox.Text.Length;
                    return;
                }

                textBox.SelectAll();
            }));
        }

        /// <summary>
        /// There is no caret-only mode here because PasswordBox exposes no Text or CaretIndex, so
        /// it always selects all.
        /// </summary>
        private static void SelectAll(PasswordBox passwordBox, bool ignoreMouse)
        {
            passwordBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (passwordBox.IsMouseOver && !ignoreMouse)
                {
                    return;
                }

                passwordBox.SelectAll();
            }));
        }
    }
}
