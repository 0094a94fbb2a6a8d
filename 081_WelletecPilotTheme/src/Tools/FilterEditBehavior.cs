/*
 * Attached properties that make a ButtonEdit's right button clear it, and make a FilterEdit
 * refilter a linked ItemsControl on each text change. Filtering reads its text and matching rule
 * from the IFilteredViewModel that is that control's DataContext. It then writes back whether the
 * result is empty and the space-separated search words.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Theme.Tools
{
    public static class FilterEditBehavior
    {
        #region AttachClearButton

        public static readonly DependencyProperty AttachClearButtonProperty = 
            DependencyProperty.RegisterAttached("AttachClearButton", typeof(bool), typeof(FilterEditBehavior), 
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
        /// Runs on every change of the value, whether it becomes true or false. The cast requires a
        /// ButtonEdit, whose right command is replaced with one that calls Clear.
        /// </summary>
        private static void OnAttached(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var buttonEdit = (ButtonEdit)d;
            var command = new ActionCommand(p => { buttonEdit.Clear(); });
            buttonEdit.RightCommand = command;
        }

        #endregion

        #region ItemsControl

        public static readonly DependencyProperty ItemsControlProperty = 
            DependencyProperty.RegisterAttached("ItemsControl", typeof(ItemsControl), typeof(FilterEditBehavior), 
                new PropertyMetadata(null, OnItemsControlChanged));

        /// <summary>
        /// Subscribes on each change of the value. The handler looks up the attached control when
        /// the event fires rather than using e.NewValue.
        /// </summary>
        private static void OnItemsControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var filterEdit = (FilterEdit)d;
            filterEdit.TextChanged += FilterEdit_OnTextChanged;
        }

        private static void FilterEdit_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var filterEdit = (FilterEdit)sender;
            var itemsControl = GetItemsControl(filterEdit);
            // Does nothing when no control is attached or its DataContext is not an
            // IFilteredViewModel. The filter text comes from the view model's Filter, not from the
            // edit itself.
            if (itemsControl?.DataContext is IFilteredViewModel viewModel)
                UpdateFilter(itemsControl, viewModel);
        }

        private static void UpdateFilter(ItemsControl itemsControl, IFilteredViewModel viewModel)
        {
            if (string.IsNullOrEmpty(viewModel.Filter))
                itemsControl.Items.Filter = o => true;
            else
            {
                // The predicate reads Filter and FilterRule when each item is tested, not when the
                // predicate is built.
                itemsControl.Items.Filter =
                    o => viewModel.FilterRule.Matches(o, viewModel.Filter);
            }

            // The count is taken after the new predicate is set, and an empty filter never reports
            // an empty result. For a Filter of "ab  cd", SearchWords is ["ab","cd"]; a null Filter
            // gives null.
            viewModel.IsFiltrationResultEmpty = !string.IsNullOrEmpty(viewModel.Filter) && itemsControl.Items.Count <= 0;
            viewModel.SearchWords = viewModel.Filter?.Split(new[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries);
        }

        public static void SetItemsControl(DependencyObject element, ItemsControl value)
        {
            element.SetValue(ItemsControlProperty, value);
        }

        public static ItemsControl GetItemsControl(DependencyObject element)
        {
            return (ItemsControl)element.GetValue(ItemsControlProperty);
        }

        #endregion
    }
}
