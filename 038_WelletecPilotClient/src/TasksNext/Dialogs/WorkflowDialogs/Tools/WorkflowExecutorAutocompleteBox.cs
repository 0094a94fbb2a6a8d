/*
 * Autocomplete box for executor input inside the stage list. It focuses itself and opens its popup
 * when its row becomes selected, and clears the list's selection when it takes keyboard focus.
 * Pressing Up moves focus back while the popup is closed.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Tools
{
    /// <summary>
    /// <see cref="AutocompleteBox"/>
    /// "Костыли" для корректной работы внутри датагрида
    /// </summary>
    internal class WorkflowExecutorAutocompleteBox : AutocompleteBox
    {
        public static readonly DependencyProperty IsOwnerSelectedProperty =
            DependencyProperty.
                Register("IsOwnerSelected", typeof(bool), typeof(WorkflowExecutorAutocompleteBox),
                    new PropertyMetadata(false, OnIsOwnerSelectedChanged));

        public bool IsOwnerSelected
        {
            get { return (bool)GetValue(IsOwnerSelectedProperty); }
            set { SetValue(IsOwnerSelectedProperty, value); }
        }

        /// <summary>
        /// Acts only when the value becomes true. Focusing and opening the popup are queued on the
        /// dispatcher at Normal priority, not done inside the property callback.
        /// </summary>
        private static void OnIsOwnerSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var autocompleteBox = (WorkflowExecutorAutocompleteBox) sender;

            if (autocompleteBox?.IsOwnerSelected == true)
                autocompleteBox.Dispatcher.RunAsync(() =>
                {
                    autocompleteBox.Focus();
                    autocompleteBox.ShowPopup();
                }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Empty override, so the base handling of lost mouse capture does not run.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
        }

        public override void UpdatePopup()
        {
            base.UpdatePopup();
            // The offset is 26 minus the box's actual height; with an ActualHeight of 30 the popup
            // moves up by 4.
            Popup.VerticalOffset = -ActualHeight + 26;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // The selection is cleared after the base handling. This needs a GenericListView
            // ancestor and does nothing without one.
            base.OnGotKeyboardFocus(e);
            // Очищаем выделение в датагриде
            this.FindParent<GenericListView>()?.ClearSelectionCommand?.Execute(null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Up moves focus to the previous element only while the popup is closed, and the event
            // is not marked handled.
            if (e.Key == Key.Up)
            {
                if (Popup.IsOpen == false)
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }
    }
}
