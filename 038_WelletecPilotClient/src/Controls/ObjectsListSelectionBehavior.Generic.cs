using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls
{
    public static partial class ObjectsListSelectionBehavior
    {
        /// <summary>
        /// Moves focus to the element unless the list holding it still waits for a requested item
        /// to select; false tells the caller that focus was refused.
        /// </summary>
        public static bool TrySetFocus(FrameworkElement element)
        {
            var list = element as ListBox ?? ItemsControl.ItemsControlFromItemContainer(element) as ListBox;
            if (list != null && GetAwaitingForSelection(list))
                return false;

            element.Focus();
            return true;
        }

        /// <summary>
        /// Selects the item of the selector whose navigation id equals the given one, once the
        /// selector is loaded; invalid ids and selectors without items are ignored.
        /// </summary>
        public static void OnSelectedObjectIdChanged<T>(Selector selector, T objectId, Func<T, bool> isValid)
        {
            if (selector == null || !isValid(objectId) || selector.ItemsSource == null)
                return;

            RoutedEventHandler selectOnceLoaded = null;
            selectOnceLoaded = (sender, args) =>
            {
                selector.Loaded -= selectOnceLoaded;
                selector.Dispatcher.RunAsync(() =>
                {
                    var item = selector.ItemsSource?.OfType<INavigationAwareNode<T>>()
                        .FirstOrDefault(x => Equals(x.NavigationId, objectId));
                    if (item == null)
                        return;

                    selector.SelectedItem = item;
                    (selector as ListBox)?.ScrollIntoView(item);
                }, DispatcherPriority.Background);
            };

            if (!selector.IsLoaded)
            {
                selector.Loaded += selectOnceLoaded;
                return;
            }

            selectOnceLoaded(selector, null);
        }
    }
}
