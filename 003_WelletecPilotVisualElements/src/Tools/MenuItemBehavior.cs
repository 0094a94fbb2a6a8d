using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Поведение пунктов меню.
    /// </summary>
    public class MenuItemBehavior
    {
        /// <summary>
        /// Список пункт меню по группам.
        /// </summary>
        private static readonly Dictionary<string, List<WeakReference>> ItemsByGroups = new Dictionary<string, List<WeakReference>>();

        /// <summary>
        /// Свойство имени группы для присоединенного поведения.
        /// </summary>
        public static readonly DependencyProperty CheckableGroupNameProperty = DependencyProperty.RegisterAttached(
            "CheckableGroupName", typeof(string), typeof(MenuItemBehavior), new PropertyMetadata(null, OnCheckableGroupNameChanged));

        /// <summary>
        /// Установить имя группы.
        /// </summary>
        /// <param name="element">Объект.</param>
        /// <param name="value">Имя группы.</param>
        public static void SetCheckableGroupName(UIElement element, string value)
        {
            element.SetValue(CheckableGroupNameProperty, value);
        }

        /// <summary>
        /// Получить имя группы.
        /// </summary>
        /// <param name="element">Объект.</param>
        /// <returns>Имя группы.</returns>
        public static string GetCheckableGroupName(UIElement element)
        {
            return (string)element.GetValue(CheckableGroupNameProperty);
        }

        /// <summary>
        /// Runs on every change of the group name on a MenuItem, and the cast throws for any other
        /// element. Each call subscribes Checked again and adds the item to the new group's list.
        /// The item is never removed from an older group's list.
        /// </summary>
        private static void OnCheckableGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menuItem = (MenuItem)d;
            menuItem.Checked += MenuItemChecked;
            List<WeakReference> items;
            // Dictionary rejects a null key, so a cleared group name adds the item to no group.
            if (e.NewValue == null)
            {
                return;
            }

            if (!ItemsByGroups.TryGetValue((string)e.NewValue, out items))
            {
                items = new List<WeakReference>();
                ItemsByGroups[(string)e.NewValue] = items;
            }

            // A WeakReference keeps the static list from holding menu items alive. Dead entries
            // stay in the list and are skipped when the group is unchecked.
            items.Add(new WeakReference(menuItem));
        }

        /// <summary>
        /// Radio-style behaviour: checking one item unchecks every other live item in the same
        /// group. Unchecking an item leaves the others as they are.
        /// </summary>
        private static void MenuItemChecked(object sender, RoutedEventArgs e)
        {
            var group = GetCheckableGroupName((MenuItem)sender);
            if (group != null && ItemsByGroups.ContainsKey(group))
            {
                foreach (var item in ItemsByGroups[group])
                {
                    var checkingItem = item.Target as MenuItem;
                    if (checkingItem != null && !ReferenceEquals(checkingItem, sender))
                    {
                        checkingItem.IsChecked = false;
                    }
                }
            }
        }
    }
}
