/*
 * Attaches a nullable synchronization state to a TextBlock and restyles the TextBlock as a status
 * mark when that state changes. Setting the attached property raises the change callback, which
 * sets visibility and localized text, and sets a foreground brush for the two marked states. The
 * callback runs only on an actual change, so setting the same value again does nothing.
 */
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.LocalStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Controls
{
    class SynchronizationStateMarkBehavior
    {
        /// <summary>
        /// A gray (127, 127, 127) brush, held statically so every awaiting mark shares one
        /// instance.
        /// </summary>
        private static readonly Brush AwaitingSynchronizationMarkForeground = new SolidColorBrush(Color.FromRgb(127, 127, 127));
        private static readonly Brush SynchronizationAbortedMarkForeground = Brushes.Red;
        /// <summary>
        /// The default is null, so on a fresh element the callback first runs when a non-null state
        /// is set.
        /// </summary>
        public static readonly DependencyProperty SynchronizationStateProperty =
            DependencyProperty.RegisterAttached(
                name: "SynchronizationState",
                propertyType: typeof(SynchronizationState?),
                ownerType: typeof(SynchronizationStateMarkBehavior),
                defaultMetadata: new PropertyMetadata(null, OnSynchronizationStateChanged));

        public static void SetSynchronizationState(UIElement element, SynchronizationState? value)
        {
            element.SetValue(SynchronizationStateProperty, value);
        }

        public static SynchronizationState? GetSynchronizationStateInfo(UIElement element)
        {
            return (SynchronizationState?)element.GetValue(SynchronizationStateProperty);
        }

        private static void OnSynchronizationStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast assumes the property is set only on a TextBlock; any other element makes it
            // throw InvalidCastException.
            UpdateAppearance((TextBlock)d, (SynchronizationState?)e.NewValue);
        }

        private static void UpdateAppearance(TextBlock textBlock, SynchronizationState? state)
        {
            // Only Unknown collapses the mark; null and other states stay visible, though their
            // text is null.
            textBlock.Visibility = state == SynchronizationState.Unknown ? Visibility.Collapsed : Visibility.Visible;
            textBlock.Text = GetLocalizedText(state);

            // Foreground is set only for the two marked states, so other states keep the brush the
            // TextBlock already had.
            if (state == SynchronizationState.AwaitingForSynchronization)
            {
                textBlock.Visibility = Visibility.Visible;
                textBlock.Foreground = AwaitingSynchronizationMarkForeground;
            }
            else if (state == SynchronizationState.SynchronizationAborted)
            {
                textBlock.Visibility = Visibility.Visible;
                textBlock.Foreground = SynchronizationAbortedMarkForeground;
            }
        }

        /// <summary>
        /// Every state without a mark, and null, gets null text, which leaves the TextBlock empty.
        /// </summary>
        private static string GetLocalizedText(SynchronizationState? state)
        {
            if (state == SynchronizationState.AwaitingForSynchronization)
                return Resources.AwaitingForSynchronizationMark;
            if (state == SynchronizationState.SynchronizationAborted)
                return Resources.SynchronizationAbortedMark;
            return null;
        }
    }
}
