using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static partial class LayoutHelper
    {
        /// <summary>
        /// True while DoSuppressEvents runs its action (a modal dialog), so controls below it
        /// ignore the clicks that reach them meanwhile.
        /// </summary>
        public static bool SuppressEvents { get; private set; }

        public static void DoSuppressEvents(Action action)
        {
            var previous = SuppressEvents;
            SuppressEvents = true;
            try
            {
                action();
            }
            finally
            {
                SuppressEvents = previous;
            }
        }

        /// <summary>
        /// The first descendant (depth first) that matches the predicate, or null.
        /// </summary>
        public static FrameworkElement FindChild(this FrameworkElement element, Predicate<FrameworkElement> predicate)
        {
            return FindChildElement<FrameworkElement>(element, predicate);
        }

        /// <summary>
        /// The first descendant of type T with the given name, depth first; null when none.
        /// </summary>
        public static T FindChildByName<T>(this FrameworkElement element, string name)
            where T : FrameworkElement
        {
            return FindChildElement<T>(element, e => e is T && e.Name == name);
        }

        /// <summary>
        /// Every descendant of type T, depth first.
        /// </summary>
        public static IEnumerable<T> FindChildrenByType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var descendant in FindChildrenByType<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
