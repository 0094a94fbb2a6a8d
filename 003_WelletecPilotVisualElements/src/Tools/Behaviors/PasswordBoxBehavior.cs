/*
 * Attached properties that let PasswordBox styles react to whether a password has been typed.
 * PasswordBox.Password is not a dependency property, so when TrackIsEmpty changes, the box's
 * PasswordChanged is hooked and each change copies the emptiness into the IsEmpty attached
 * property, which triggers can read. HintMessage only stores text for a template to show.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class PasswordBoxBehavior
    {
        public static readonly DependencyProperty HintMessageProperty = DependencyProperty.RegisterAttached(
            "HintMessage", typeof (string), typeof (PasswordBoxBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty IsEmptyProperty = DependencyProperty.RegisterAttached("IsEmpty",
            typeof (bool), typeof (PasswordBoxBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty TrackIsEmptyProperty =
            DependencyProperty.RegisterAttached("TrackIsEmpty", typeof (bool), typeof (PasswordBoxBehavior),
                new PropertyMetadata(false, OnTrackIsEmptyChanged));

        /// <summary>
        /// Runs whenever TrackIsEmpty changes value, and a change to false also subscribes. Any
        /// target other than a PasswordBox throws NotSupportedException.
        /// </summary>
        private static void OnTrackIsEmptyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = d as PasswordBox;
            if (passwordBox == null)
            {
                throw new NotSupportedException();
            }
            passwordBox.PasswordChanged += passwordBox_PasswordChanged;
            // Sets IsEmpty straight away, so a box that starts empty is marked before the first
            // edit.
            UpdateIsEmpty(passwordBox);
        }

        private static void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateIsEmpty((PasswordBox) sender);
        }

        private static void UpdateIsEmpty(PasswordBox passwordBox)
        {
            // An empty or null password gives true.
            SetIsEmpty(passwordBox, string.IsNullOrEmpty(passwordBox.Password));
        }

        public static string GetHintMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(HintMessageProperty);
        }

        public static void SetHintMessage(DependencyObject obj, string value)
        {
            obj.SetValue(HintMessageProperty, value);
        }

        public static bool GetIsEmpty(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEmptyProperty);
        }

        public static void SetIsEmpty(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEmptyProperty, value);
        }

        public static bool GetTrackIsEmpty(DependencyObject obj)
        {
            return (bool)obj.GetValue(TrackIsEmptyProperty);
        }

        public static void SetTrackIsEmpty(DependencyObject obj, bool value)
        {
            obj.SetValue(TrackIsEmptyProperty, value);
        }
    }
}
