/*
 * Attached WPF behavior that fills a ComboBox with reference-book types. Setting the ViewModel
 * property on a ComboBox subscribes to its Loaded event. The handler builds the item list from the
 * view model's repository and attribute, and switches text search to case-insensitive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookComboBoxTypeBehavior
    {
        /// <summary>
        /// The property is attached, so it is set on the ComboBox in XAML, and any change calls
        /// OnViewModelChanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
            System.Windows.DependencyProperty.RegisterAttached("ViewModel", typeof(CardControlViewModel),
                typeof(ReferenceBookComboBoxTypeBehavior), new System.Windows.PropertyMetadata(null, OnViewModelChanged));

        public static CardControlViewModel GetViewModel(System.Windows.DependencyObject obj)
        {
            return (CardControlViewModel)obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(System.Windows.DependencyObject obj, CardControlViewModel value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        private static void OnViewModelChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var comboBox = d as System.Windows.Controls.ComboBox;
            if (comboBox == null)
            {
                // Only ComboBox targets are supported; setting the property on any other element
                // throws.
                throw new NotSupportedException();
            }
            // Clearing the property does not add a handler and leaves any existing one in place.
            if (e.NewValue == null)
            {
                return;
            }
            var viewModel = (CardControlViewModel)e.NewValue;
            // The items are assigned on Loaded rather than when the property is set, and they are
            // rebuilt each time the combo box loads.
            comboBox.Loaded += (o, a) =>
            {
                comboBox.ItemsSource = GetCollection(viewModel);
                comboBox.IsTextSearchCaseSensitive = false;
            };
        }

        /// <summary>
        /// Picks the non-service, non-deleted types from the repository that fit the attribute.
        /// Each one is wrapped as an item in the order the repository returns them.
        /// </summary>
        private static IEnumerable GetCollection(CardControlViewModel viewModel)
        {
            var repository = viewModel.Repository;
            var items = new List<ReferenceBookTypeItem>();

            var filteredTypes = repository.GetTypes()
                .Where(t => !t.Value.IsService && !t.Value.IsDeleted);

            // The template-type attribute lists ECM document types; every other attribute lists
            // only user types (the kind 0, named Null in the caller's data model).
            var types = viewModel.Attribute.Name == "Document_template_type_id_0D8595C0-45CF-4C98-8AB2-EE5C9276DE3E"
                ? filteredTypes.Where(t => t.Value.IsEcmDocument())
                : filteredTypes.Where(t => t.Value.Kind == TypeKind.User);

            // ReferenceBookTypeItem.ToString returns the title, so the combo box shows and matches
            // items by title.
            items.AddRange(types.Select(t => new ReferenceBookTypeItem(t.Value)));
            return items;
        }
    }
}
