/*
 * Attached properties that add expand and focus behaviour to a TabControl. IsExpanded,
 * ShowExpandButton and ShowTabHeaders have no change callbacks and only store values.
 * ExpandOnMouseClick and DisableAutoFocus each add or remove an event handler when their value
 * changes. With ExpandOnMouseClick on, a mouse release on a collapsed control sets IsExpanded to
 * true, so it only ever expands. With DisableAutoFocus on, each selection change of the control
 * itself queues a Focus call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class TabControlEx
    {
        /// <summary>
        /// Defaults to true, so a control that never sets it counts as expanded and the mouse-up
        /// handler returns at once.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.RegisterAttached("IsExpanded", typeof(bool), typeof(TabControlEx), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowExpandButtonProperty =
            DependencyProperty.RegisterAttached("ShowExpandButton", typeof(bool), typeof(TabControlEx), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowTabHeadersProperty =
            DependencyProperty.RegisterAttached("ShowTabHeaders", typeof(bool), typeof(TabControlEx), new PropertyMetadata(true));

        public static readonly DependencyProperty ExpandOnMouseClickProperty =
            DependencyProperty.RegisterAttached("ExpandOnMouseClick", typeof(bool), typeof(TabControlEx), new PropertyMetadata(false, OnExpandOnMouseClickChanged));

        public static readonly DependencyProperty DisableAutoFocusProperty =
            DependencyProperty.RegisterAttached("DisableAutoFocus", typeof(bool), typeof(TabControlEx), new PropertyMetadata(false, OnDisableAutoFocusChanged));

        public static void SetShowTabHeaders(DependencyObject element, bool value)
        {
            element.SetValue(ShowTabHeadersProperty, value);
        }

        public static bool GetShowTabHeaders(DependencyObject element)
        {
            return (bool)element.GetValue(ShowTabHeadersProperty);
        }

        public static void SetExpandOnMouseClick(DependencyObject element, bool value)
        {
            element.SetValue(ExpandOnMouseClickProperty, value);
        }

        public static bool GetExpandOnMouseClick(DependencyObject element)
        {
            return (bool)element.GetValue(ExpandOnMouseClickProperty);
        }

        public static void SetIsExpanded(DependencyObject element, bool value)
        {
            element.SetValue(IsExpandedProperty, value);
        }

        public static bool GetIsExpanded(DependencyObject element)
        {
            return (bool)element.GetValue(IsExpandedProperty);
        }

        /// <summary>
        /// Unlike the other accessors, this pair takes a UIElement rather than any
        /// DependencyObject.
        /// </summary>
        public static void SetShowExpandButton(UIElement element, bool value)
        {
            element.SetValue(ShowExpandButtonProperty, value);
        }

        public static bool GetShowExpandButton(UIElement element)
        {
            return (bool)element.GetValue(ShowExpandButtonProperty);
        }

        /// <summary>
        /// Ignores targets that are not a TabControl. WPF raises this callback only when the value
        /// actually changes, so two sets of true add the handler once.
        /// </summary>
        private static void OnExpandOnMouseClickChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not TabControl tabControl || e.NewValue is not bool enabled)
            {
                return;
            }

            if (enabled)
            {
                // PreviewMouseUp tunnels, so this sees releases anywhere inside the control before
                // its children handle them.
                tabControl.PreviewMouseUp += TabControlOnPreviewMouseUp;
            }
            else
            {
                tabControl.PreviewMouseUp -= TabControlOnPreviewMouseUp;
            }
        }

        /// <summary>
        /// Returns early when already expanded, so an expanded control is never changed here.
        /// </summary>
        private static void TabControlOnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var tabControl = (TabControl)sender;
            if ((bool)tabControl.GetValue(IsExpandedProperty))
            {
                return;
            }

            // Releases on a ToggleButton, or anything LayoutHelper.FindParent places under one,
            // are left alone so that button's own action is not overridden.
            if (e.OriginalSource is DependencyObject source && LayoutHelper.FindParent<ToggleButton>(source) != null)
            {
                return;
            }

            tabControl.SetValue(IsExpandedProperty, true);
        }

        public static bool GetDisableAutoFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisableAutoFocusProperty);
        }

        public static void SetDisableAutoFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(DisableAutoFocusProperty, value);
        }

        private static void OnDisableAutoFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TabControl tabControl)
            {
                // When true, every tab selection change returns focus to the tab control. Add and
                // remove stay paired, as with the mouse-click handler.
                if ((bool)e.NewValue)
                    tabControl.SelectionChanged += TabControl_SelectionChanged;
                else
                    tabControl.SelectionChanged -= TabControl_SelectionChanged;
            }
        }

        /// <summary>
        /// SelectionChanged bubbles, so selectors inside the tab content also reach this handler.
        /// The ReferenceEquals check limits the refocus to the control's own tab changes.
        /// </summary>
        private static void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is TabControl tabControl && ReferenceEquals(e.OriginalSource, tabControl))
            {
                // Queued at Input priority, the Focus call runs after the current selection
                // handling returns.
                tabControl.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tabControl.Focus();
                }), DispatcherPriority.Input);
            }
        }
    }
}
