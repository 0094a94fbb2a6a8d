/*
 * Attaches a synchronization state to a TextBlock and restyles the TextBlock when the state
 * changes. Setting the attached property raises the change callback, which casts the target to
 * TextBlock and sets its visibility, text and foreground from the new state. Synchronized hides
 * the mark, Waiting shows localized text in grey, and Rejected shows localized text in red.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ClientCore.Properties;


namespace Welletec.Pilot.ClientCore
{
    public class SynchronizationStateMarkBehavior
    {
        /// <summary>
        /// The default is null, so a TextBlock whose property is never set is left untouched; the
        /// callback runs only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SynchronizationStateProperty =
          DependencyProperty.RegisterAttached(
          "SynchronizationState", typeof(Welletec.Pilot.SDK.SynchronizationState?), typeof(SynchronizationStateMarkBehavior), new PropertyMetadata(null, OnSynchronizationStateChanged));

        /// <summary>
        /// A mid-grey brush for the waiting mark; both brushes are shared by every TextBlock that
        /// uses this behavior.
        /// </summary>
        private static readonly Brush AwaitingSynchronizationMarkForeground = new SolidColorBrush(Color.FromRgb(127, 127, 127));
        private static readonly Brush SynchronizationAbortedMarkForeground = Brushes.Red;

        public static void SetSynchronizationState(UIElement element, Welletec.Pilot.SDK.SynchronizationState? value)
        {
            element.SetValue(SynchronizationStateProperty, value);
        }

        public static Welletec.Pilot.SDK.SynchronizationState? GetSynchronizationStateInfo(UIElement element)
        {
            return (Welletec.Pilot.SDK.SynchronizationState?)element.GetValue(SynchronizationStateProperty);
        }

        private static void OnSynchronizationStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attaching the property to any element other than a TextBlock throws
            // InvalidCastException here.
            TextBlock textBlock = (TextBlock)d;
            Welletec.Pilot.SDK.SynchronizationState? newState = (Welletec.Pilot.SDK.SynchronizationState?)e.NewValue;
            UpdateAppearance(textBlock, newState);
        }

        private static void UpdateAppearance(TextBlock textBlock, Welletec.Pilot.SDK.SynchronizationState? state)
        {
            // A null state isn't Synchronized, so it leaves the TextBlock visible with null text
            // before the method returns.
            textBlock.Visibility = state == Welletec.Pilot.SDK.SynchronizationState.Synchronized ? Visibility.Collapsed : Visibility.Visible;
            textBlock.Text = GetLocalizedText(state);
            if (state == null)
                return;

            // Only Waiting and Rejected set the foreground; other states keep whatever foreground
            // the TextBlock already had.
            switch (state.Value)
            {
                case Welletec.Pilot.SDK.SynchronizationState.Waiting:
                    textBlock.Visibility = Visibility.Visible;
                    textBlock.Foreground = AwaitingSynchronizationMarkForeground;
                    break;
                case Welletec.Pilot.SDK.SynchronizationState.Rejected:
                    textBlock.Visibility = Visibility.Visible;
                    textBlock.Foreground = SynchronizationAbortedMarkForeground;
                    break;
            }
        }

        private static string GetLocalizedText(Welletec.Pilot.SDK.SynchronizationState? state)
        {
            if (state != null)
            {
                switch (state.Value)
                {
                    case Welletec.Pilot.SDK.SynchronizationState.Waiting:
                        return Resources.AwaitingForSynchronizationMark;
                    case Welletec.Pilot.SDK.SynchronizationState.Rejected:
                        return Resources.SynchronizationAbortedMark;
                }
            }
            // Synchronized, null and any other state give null text.
            return null;
        }
    }
}
