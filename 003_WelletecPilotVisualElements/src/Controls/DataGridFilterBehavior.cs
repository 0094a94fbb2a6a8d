/*
 * Attached properties that filter a DataGrid's rows by text. Setting Filter hands a predicate
 * built from FilterRule and the text to a DelayedExecutor with a 300 ms interval, or clears the
 * grid's filter when the text is empty. Changing ClearFilterTrigger resets Filter to null.
 * FilterRule must be attached before a non-empty Filter is set, and HideFilter is only stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Controls
{
    public static class DataGridFilterBehavior
    {
        public static string GetFilter(DependencyObject obj)
        {
            return (string)obj.GetValue(FilterProperty);
        }

        public static void SetFilter(DependencyObject obj, string value)
        {
            obj.SetValue(FilterProperty, value);
        }

        public static bool GetHideFilter(DependencyObject obj)
        {
            return (bool)obj.GetValue(HideFilterProperty);
        }

        public static void SetHideFilter(DependencyObject obj, bool value)
        {
            obj.SetValue(HideFilterProperty, value);
        }

        public static IFilterRule GetFilterRule(DependencyObject obj)
        {
            return (IFilterRule)obj.GetValue(FilterRuleProperty);
        }

        public static void SetFilterRule(DependencyObject obj, IFilterRule value)
        {
            obj.SetValue(FilterRuleProperty, value);
        }
        
        public static void SetClearFilterTrigger(UIElement element, object value)
        {
            element.SetValue(ClearFilterTriggerProperty, value);
        }

        public static object GetClearFilterTrigger(UIElement element)
        {
            return element.GetValue(ClearFilterTriggerProperty);
        }

        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            // Only DataGrid is supported; on any other element a change of Filter throws
            // NotSupportedException.
            var dataGrid = d as DataGrid;

            if (dataGrid == null)
            {
                throw new NotSupportedException();
            }

            var filter = (string)e.NewValue;

            if (!string.IsNullOrEmpty(filter))
            {
                // The rule and the text are read once here and captured, so replacing FilterRule
                // later has no effect until Filter changes again.
                var rule = GetFilterRule(dataGrid);
                if (rule == null)
                {
                    throw new InvalidOperationException("Filter rule is not defined");
                }

                DelayedExecutor.Schedule(() =>
                {
                    // Items.Filter runs the predicate for each item and keeps the rows for which
                    // rule.Matches returns true.
                    dataGrid.Items.Filter = o =>
                    {
                        return rule.Matches(o, filter);
                    };
                });
            }
            else
            {
                // clear filter
                DelayedExecutor.Schedule(() => dataGrid.Items.Filter = null);
            }
        }

        /// <summary>
        /// One static executor, built with a 300 ms interval, is shared by every grid that uses
        /// this behaviour.
        /// </summary>
        private static readonly DelayedExecutor DelayedExecutor = new DelayedExecutor(TimeSpan.FromMilliseconds(300));
        public static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached(
            "Filter", typeof(string), typeof(DataGridFilterBehavior), new PropertyMetadata(null, OnFilterChanged));

        public static readonly DependencyProperty HideFilterProperty = DependencyProperty.RegisterAttached(
            "HideFilter", typeof(bool), typeof(DataGridFilterBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty FilterRuleProperty = DependencyProperty.RegisterAttached(
            "FilterRule", typeof(IFilterRule), typeof(DataGridFilterBehavior), new PropertyMetadata(null));
        
        public static readonly DependencyProperty ClearFilterTriggerProperty =
            DependencyProperty.RegisterAttached("ClearFilterTrigger", typeof(object), typeof(DataGridFilterBehavior),
                                                new PropertyMetadata(null, OnClearFilterTriggerChanged));

        /// <summary>
        /// Only a change of value triggers this, so the bound trigger must take a new value each
        /// time, and the element must be a DataGrid for the cast to succeed. Setting a Filter that
        /// is already null raises no change and schedules nothing.
        /// </summary>
        private static void OnClearFilterTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SetFilter((DataGrid)d, null);
        }
    }
}
