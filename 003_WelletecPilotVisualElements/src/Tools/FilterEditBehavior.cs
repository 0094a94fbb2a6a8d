/*
 * Attached boolean property that turns a ButtonEdit's right button into a clear command, enabled
 * only while the edit has text.
 */
using Welletec.Pilot.Theme.Controls;
using Microsoft.Practices.Prism.Commands;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class FilterEditBehavior
    {
        public static readonly DependencyProperty AttachClearButtonProperty =
            DependencyProperty.RegisterAttached(
                "AttachClearButton",
                typeof(bool),
                typeof(FilterEditBehavior),
                new PropertyMetadata(false, OnAttached));

        public static void SetAttachClearButton(UIElement element, bool value)
        {
            element.SetValue(AttachClearButtonProperty, value);
        }

        public static bool GetAttachClearButton(UIElement element)
        {
            return (bool)element.GetValue(AttachClearButtonProperty);
        }

        /// <summary>
        /// Runs on each change of the value, whatever the new value is. The cast throws for any
        /// element that is not a ButtonEdit. Each run adds another TextChanged handler and replaces
        /// RightCommand.
        /// </summary>
        private static void OnAttached(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonEdit buttonEdit = (ButtonEdit)d;
            var clearFilterCommand = new DelegateCommand(() => buttonEdit.Clear(), () => !string.IsNullOrEmpty(buttonEdit.Text));
            // Re-evaluates CanExecute on every text change, so the button is enabled as text
            // appears and disabled once the edit is empty.
            buttonEdit.TextChanged += (o, args) => clearFilterCommand.RaiseCanExecuteChanged();
            buttonEdit.RightCommand = clearFilterCommand;
        }
    }
}
