/*
 * Attached ViewModel property that fills a ComboBox from the fixed value list in the attribute's
 * reference-book configuration, with no tree or grouping. Setup waits for the Loaded event, then
 * binds Text to Value and may preselect the configured default entry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookComboBoxEnumBehavior
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached(
                "ViewModel",
                typeof(CardControlViewModel),
                typeof(ReferenceBookComboBoxEnumBehavior),
                new PropertyMetadata(null, OnViewModelChanged));

        public static CardControlViewModel GetViewModel(DependencyObject obj)
        {
            return (CardControlViewModel)obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, CardControlViewModel value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = d as ComboBox;
            if (comboBox == null)
                throw new System.NotSupportedException();

            if (e.NewValue == null)
                return;

            var viewModel = (CardControlViewModel)e.NewValue;
            var configuration = viewModel.Attribute.ParsedConfiguration().ReferenceBookConfiguration;

            // This handler runs on every Loaded event, so ItemsSource and the binding are set
            // again each time the box re-enters the visual tree.
            comboBox.Loaded += (sender, args) =>
            {
                comboBox.ItemsSource = configuration.Values;
                comboBox.SetBinding(ComboBox.TextProperty, new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                comboBox.IsTextSearchCaseSensitive = false;

                // The default applies only when the card is not in edit mode, is not read-only and
                // its value is still null; otherwise whatever is already there is kept.
                if (viewModel.EditMode || viewModel.IsReadOnly || viewModel.Value != null)
                    return;

                if (configuration.DefaultValueIndex != null)
                    comboBox.SelectedIndex = configuration.DefaultValueIndex.Value;
            };
        }
    }
}
