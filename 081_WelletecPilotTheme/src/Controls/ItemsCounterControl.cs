/*
 * A counter that shows itself only when EnabledControlVisibility is true and at least two items
 * are selected; in every other case it collapses. A change to ItemsSelected or
 * EnabledControlVisibility recomputes Visibility. ItemsCount only carries a value for the template
 * to show and has no effect on visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    public class ItemsCounterControl : Control
    {
        /// <summary>
        /// Nullable and null by default; a null count compares false against 2, so the control
        /// stays collapsed.
        /// </summary>
        public static readonly DependencyProperty ItemsSelectedProperty =
            DependencyProperty.Register(
               "ItemsSelected",
               typeof(int?),
               typeof(ItemsCounterControl), new FrameworkPropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty ItemsCountProperty =
            DependencyProperty.Register(
               "ItemsCount",
               typeof(int),
               typeof(ItemsCounterControl), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty EnabledControlVisibilityProperty = DependencyProperty.Register(
                "EnabledControlVisibility",
                typeof(bool),
                typeof(ItemsCounterControl), new FrameworkPropertyMetadata(true, PropertyChangedCallback));

        static ItemsCounterControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemsCounterControl),
                new FrameworkPropertyMetadata(typeof(ItemsCounterControl)));
        }

        public int? ItemsSelected
        {
            get { return (int?)GetValue(ItemsSelectedProperty); }
            set { SetValue(ItemsSelectedProperty, value); }
        }

        public int ItemsCount
        {
            get { return (int)GetValue(ItemsCountProperty); }
            set { SetValue(ItemsCountProperty, value); }
        }

        public bool EnabledControlVisibility
        {
            get { return (bool)GetValue(EnabledControlVisibilityProperty); }
            set { SetValue(EnabledControlVisibilityProperty, value); }
        }

        /// <summary>
        /// This callback does not run for default values, so until one of the two properties
        /// changes, Visibility keeps its own default of Visible.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var itemsCounterControl = dp as ItemsCounterControl;
            if (itemsCounterControl == null)
                return;

            if (!itemsCounterControl.EnabledControlVisibility)
            {
                itemsCounterControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Example: a selection of 1 collapses, 2 or more shows, and null collapses because
                // the lifted comparison gives false.
                itemsCounterControl.Visibility = 
					itemsCounterControl.ItemsSelected >= 2 ? 
					Visibility.Visible : 
					Visibility.Collapsed;
            }
        }
    }
}
