/*
 * Attached property that ties a LinkedObjectsViewModel to a GenericListView. Setting the property
 * subscribes to the list's SelectionChanged event, so every selection change passes the list's
 * current SelectedItems to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedObjectsView
{
    class RaiseSelectionChangedBehavior
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached("ViewModel", typeof(LinkedObjectsViewModel), typeof(RaiseSelectionChangedBehavior), new PropertyMetadata(null, OnViewModelChanged));

        public static void SetViewModel(DependencyObject element, LinkedObjectsViewModel value)
        {
            element.SetValue(ViewModelProperty, value);
        }

        public static LinkedObjectsViewModel GetViewModel(DependencyObject element)
        {
            return (LinkedObjectsViewModel)element.GetValue(ViewModelProperty);
        }

        static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property may only be set on a GenericListView, because on any other element this
            // cast throws.
            var listView = (GenericListView)d;
            // Clearing the value to null subscribes nothing.
            if (e.NewValue is LinkedObjectsViewModel viewModel)
            {
                // The handler reads SelectedItems from the list itself, so the view model receives
                // the whole current selection rather than only the added or removed items.
                listView.SelectionChanged += (o, args) => { viewModel.OnSelectionChanged(listView.SelectedItems); };
            }
        }
    }
}
