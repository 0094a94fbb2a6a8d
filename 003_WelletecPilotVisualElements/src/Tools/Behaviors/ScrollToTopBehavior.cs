/*
 * Scrolls an ItemsControl back to the top whenever its ItemsSource changes. Setting ScrollToTop to
 * true attaches a PropertyChangeNotifier to ItemsSource. Each change then subscribes a one-shot
 * handler to the item container generator. Once containers are generated, that handler scrolls the
 * ScrollViewer found inside the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public static class ScrollToTopBehavior
    {
        public static readonly DependencyProperty ScrollToTopProperty =
            DependencyProperty.RegisterAttached("ScrollToTop", typeof(bool), typeof(ScrollToTopBehavior)
                , new UIPropertyMetadata(false, OnScrollToTopPropertyChanged));

        public static bool GetScrollToTop(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollToTopProperty);
        }

        public static void SetScrollToTop(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollToTopProperty, value);
        }

        /// <summary>
        /// Only ItemsControls are handled. Setting the property to false throws
        /// NotSupportedException, because nothing here removes the notifier subscription.
        /// </summary>
        private static void OnScrollToTopPropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            if (!(dpo is ItemsControl itemsControl))
                return;

            if (!(bool)e.NewValue)
                throw new NotSupportedException("ScrollToTop behavior can not be detached");

            new PropertyChangeNotifier(itemsControl, ItemsControl.ItemsSourceProperty)
                .ValueChanged += ItemsSourceChanged;
        }

        private static void ItemsSourceChanged(object sender, EventArgs e)
        {
            ItemsControl itemsControl = sender as ItemsControl;
            if (itemsControl == null) return;
            // The handler is declared before it is assigned, so the lambda can refer to itself and
            // unsubscribe after its first successful run.
            EventHandler handler = null;

            handler = (a, b) =>
            {
                // StatusChanged also fires for other generator states. Waiting for
                // ContainersGenerated means the new items exist before the scroll happens.
                if (itemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    var scrollViewer =
                        LayoutHelper.FindChildElementByType<ScrollViewer>(itemsControl);
                    scrollViewer.ScrollToTop();
                    itemsControl.ItemContainerGenerator.StatusChanged -= handler;
                }
            };

            itemsControl.ItemContainerGenerator.StatusChanged += handler;
        }
    }
}
