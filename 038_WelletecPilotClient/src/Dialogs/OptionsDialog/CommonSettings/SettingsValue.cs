/*
 * Holds one setting's string value with change notification. It serves as the value provider that
 * a settings feature reads and writes through GetValue and SetValue, and it sorts by ordinal
 * string comparison. An attached CustomEditor property lets a Grid host a given editor element as
 * its only child.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public class SettingsValue : PropertyChangedBase, ISettingValueProvider, IComparable
    {
        private string _value;
        public static readonly DependencyProperty CustomEditorProperty =
            DependencyProperty.RegisterAttached("CustomEditor", typeof(FrameworkElement), typeof(SettingsValue),
                new PropertyMetadata(default(FrameworkElement),
                    OnCustomEditorChanged));

        public static void SetCustomEditor(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(CustomEditorProperty, value);
        }

        public static FrameworkElement GetCustomEditor(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(CustomEditorProperty);
        }

        private static void OnCustomEditorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting the property on anything but a Grid, or to null, does nothing.
            if (!(sender is Grid itemsList))
                return;
            if (!(e.NewValue is FrameworkElement el))
                return;

            // A WPF element can have only one parent, so the children of the Grid currently
            // holding it are cleared before it is added here.
            if (el.Parent != null)
                ((Grid)el.Parent).Children.Clear();

            itemsList.Children.Clear();
            itemsList.Children.Add(el);
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        public override string ToString()
        {
            return Value;
        }

        public int CompareTo(object obj)
        {
            // Anything that is not a SettingsValue, null included, compares as equal.
            if(!(obj is SettingsValue other))
                return 0;

            return CompareTo(other);
        }

        public int CompareTo(SettingsValue other)
        {
            // Ordinal comparison by character codes, so "B" sorts before "a", and a null Value
            // sorts before any string.
            return string.Compare(Value, other.Value, StringComparison.Ordinal);
        }

        public string GetValue()
        {
            return Value;
        }

        public void SetValue(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns a new object with the same string, so changes to the copy do not reach this
        /// instance.
        /// </summary>
        public SettingsValue Clone()
        {
            return new SettingsValue
            {
                Value = Value,
            };
        }
    }
}
