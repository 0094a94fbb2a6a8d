/*
 * Holds one condition row of the search panel and checks it again after every change: each setter
 * stores its value, raises a change and calls Validate. Validate sets IsValid, fills the two
 * messages that GetErrors returns and tells the parent group when validity flips. Category and
 * property can be set as objects or by name; the name setters look the object up among the panel's
 * categories or the selected category's fields, so the category must be set before the property
 * name. Choosing a property rebuilds the predefined value list, and picking one of those values
 * fills Value. GetExpressionState turns the row into what the search reads, parsing Value by the
 * property's data type.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel.Field.Abstractions;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    /// <summary>
    /// One search condition of the panel: category, property, comparison operator and the value
    /// typed by the user (or one of the property's predefined values). It is valid when the
    /// property is chosen, the operator fits the property's data type and the value parses to it.
    /// </summary>
    public class ExpressionViewModel : SearchPanelItemBase
    {
        private readonly ISearchSetFieldsInfoProvider _fieldsInfoProvider;
        private SearchSetFieldsGroup _selectedCategory;
        /// <summary>
        /// The names are kept beside the objects because a typed name may match nothing; the
        /// category then stays as it was and the property may be cleared.
        /// </summary>
        private string _selectedCategoryName;
        private SearchSetField _selectedProperty;
        private string _selectedPropertyName;
        private SearchSetEqualityOperator _selectedEqualityOperator;
        private string _value;
        /// <summary>
        /// Reset to null without notification whenever the property is set.
        /// </summary>
        private ComboboxOption<object> _selectedPredefinedValueOption;
        /// <summary>
        /// Shown under SelectedPropertyName; null means no error there.
        /// </summary>
        private string _propertyErrorMessage;
        private string _valueErrorMessage;

        public ExpressionViewModel(ISearchSetFieldsInfoProvider fieldsInfoProvider, GroupViewModel parent)
            : base(parent, SearchSetItemType.Expression)
        {
            _fieldsInfoProvider = fieldsInfoProvider;
        }

        public SearchSetFieldsGroup SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                // No Validate here; the name setters that set this validate.
                _selectedCategory = value;
                NotifyOfPropertyChange(nameof(SelectedCategory));
            }
        }

        /// <summary>
        /// The category's display name; the category itself is looked up among the panel's
        /// categories.
        /// </summary>
        public string SelectedCategoryName
        {
            get { return _selectedCategoryName; }
            set
            {
                _selectedCategoryName = value;
                // Matches either the display name or the internal name; with no match or no panel,
                // the previous category stays but the name is still stored.
                var category = ParentGroup?.SearchPanelViewModel?.CategoriesOptions
                    .FirstOrDefault(x => x.DisplayName == value || x.Name == value);
                if (category != null)
                    SelectedCategory = category;
                NotifyOfPropertyChange(nameof(SelectedCategoryName));
                Validate();
            }
        }

        public SearchSetField SelectedProperty
        {
            get { return _selectedProperty; }
            set
            {
                _selectedProperty = value;
                NotifyOfPropertyChange(nameof(SelectedProperty));
                // The options are rebuilt before Validate runs.
                UpdatePredefinedValuesOptions();
                Validate();
            }
        }

        /// <summary>
        /// The property's name; the property is taken from the selected category (of the same
        /// data type where the name stands there more than once).
        /// </summary>
        public string SelectedPropertyName
        {
            get { return _selectedPropertyName; }
            set
            {
                _selectedPropertyName = value;
                // Null when no category is selected, which leaves the property lookup empty.
                var fields = SelectedCategory?.Fields.Where(x => x.Name == value).ToList();
                // A field of the current property's data type is preferred, so a name listed under
                // several types keeps its type: with "Height" as Long and Double and a Double
                // chosen, the Double field is taken.
                var property = fields?.FirstOrDefault(x => x.DataType == _selectedProperty?.DataType) ?? fields?.FirstOrDefault();
                // With no match, the property is cleared only if it bears another name; the same
                // name keeps it.
                if (property != null)
                    SelectedProperty = property;
                else if (_selectedProperty != null && _selectedProperty.Name != value)
                    SelectedProperty = null;
                NotifyOfPropertyChange(nameof(SelectedPropertyName));
                Validate();
            }
        }

        public SearchSetEqualityOperator SelectedEqualityOperator
        {
            get { return _selectedEqualityOperator; }
            set
            {
                _selectedEqualityOperator = value;
                NotifyOfPropertyChange(nameof(SelectedEqualityOperator));
                Validate();
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
                Validate();
            }
        }

        /// <summary>
        /// The property's predefined values (e.g. the model parts' names), empty when it has none.
        /// </summary>
        public ObservableCollection<ComboboxOption<object>> PredefinedValuesOptions { get; } = new ObservableCollection<ComboboxOption<object>>();

        public ComboboxOption<object> SelectedPredefinedValueOption
        {
            get { return _selectedPredefinedValueOption; }
            set
            {
                _selectedPredefinedValueOption = value;
                NotifyOfPropertyChange(nameof(SelectedPredefinedValueOption));
                // A null selection leaves Value as typed; a non-null one overwrites Value, which
                // validates again.
                if (value != null)
                    Value = value.Value?.ToString();
            }
        }

        /// <summary>
        /// Takes the panel's new categories and restores the choices made before.
        /// </summary>
        public void UpdatePropertiesList(SearchSetFieldsGroup selectedCategory, string selectedCategoryName, string selectedPropertyName,
            ComboboxOption<object> selectedPredefinedValueOption)
        {
            // The category goes first so the name lookups find it; the property name then rebuilds
            // the options before the old option is matched.
            SelectedCategory = selectedCategory;
            SelectedCategoryName = selectedCategoryName;
            SelectedPropertyName = selectedPropertyName;
            if (selectedPredefinedValueOption != null)
            {
                // Matched by value because the rebuilt options are new objects; with no match the
                // current selection stays.
                SelectedPredefinedValueOption = PredefinedValuesOptions.FirstOrDefault(x => Equals(x.Value, selectedPredefinedValueOption.Value))
                                                ?? SelectedPredefinedValueOption;
            }
        }

        /// <summary>
        /// The condition as the search reads it: the value typed by the property's data type, none
        /// for the operators that take no value.
        /// </summary>
        public SearchSetExpressionState GetExpressionState()
        {
            var dataType = SelectedProperty?.DataType ?? PropertyDataType.Unknown;
            object value = null;
            // Unary operators take no value; a failed parse also leaves the value null.
            if (!SearchSetsHelper.IsUnaryOperator(SelectedEqualityOperator))
                TryParseValue(dataType, Value, out value);

            return new SearchSetExpressionState
            {
                Field = SelectedProperty?.Name ?? SelectedPropertyName,
                Category = SelectedProperty?.CategoryName,
                DataType = dataType,
                EqualityOperator = SelectedEqualityOperator,
                Value = value
            };
        }

        public override IEnumerable GetErrors(string propertyName)
        {
            // Each property name gets at most its own one message.
            if (propertyName == nameof(SelectedPropertyName) && _propertyErrorMessage != null)
                yield return _propertyErrorMessage;
            if (propertyName == nameof(Value) && _valueErrorMessage != null)
                yield return _valueErrorMessage;
        }

        private void UpdatePredefinedValuesOptions()
        {
            PredefinedValuesOptions.Clear();
            // The field is reset rather than the property, so Value is not overwritten and no
            // change is raised.
            _selectedPredefinedValueOption = null;
            if (_selectedProperty?.PredefinedValues == null)
                return;

            foreach (var value in _selectedProperty.PredefinedValues.Values)
                PredefinedValuesOptions.Add(new ComboboxOption<object>(value.DisplayValue, value.Value));
        }

        private void Validate()
        {
            // Kept so the parent is told only when validity actually changes.
            var wasValid = IsValid;
            _propertyErrorMessage = null;
            _valueErrorMessage = null;

            if (string.IsNullOrEmpty(SelectedPropertyName) || SelectedProperty == null)
            {
                // A new row with nothing chosen yet shows no message.
                if (!string.IsNullOrEmpty(SelectedPropertyName))
                    _propertyErrorMessage = Resources.EmptySearchPropertyNameMassage;
                IsValid = false;
            }
            else if (!SearchSetsHelper.GetAllowedOperatorsForFieldType(SelectedProperty.DataType).Contains(SelectedEqualityOperator))
            {
                IsValid = false;
            }
            else if (SearchSetsHelper.IsUnaryOperator(SelectedEqualityOperator))
            {
                IsValid = true;
            }
            else
            {
                // One call gives both the result and the value message; the parsed value itself is
                // discarded.
                IsValid = TryParseValue(SelectedProperty.DataType, Value, out _, out _valueErrorMessage);
            }

            if (wasValid != IsValid)
                ParentGroup?.OnExpressionValidationValueChanged();

            // Both are raised every time so a cleared message disappears as well.
            InvokeErrorsChanged(nameof(SelectedPropertyName));
            InvokeErrorsChanged(nameof(Value));
        }

        private static bool TryParseValue(PropertyDataType dataType, string text, out object value)
        {
            // The error message is discarded; only the result and the value are wanted.
            return TryParseValue(dataType, text, out value, out _);
        }

        /// <summary>
        /// Reads the typed text as the data type: first in the user's culture, then in the
        /// invariant one. An empty text is no value.
        /// </summary>
        private static bool TryParseValue(PropertyDataType dataType, string text, out object value, out string errorMessage)
        {
            value = null;
            errorMessage = null;
            // Null or empty text fails with the empty-value message; text of spaces only goes on
            // to parsing.
            if (string.IsNullOrEmpty(text))
            {
                errorMessage = Resources.EmptyValueErrorMessage;
                return false;
            }

            switch (dataType)
            {
                case PropertyDataType.Long:
                    // Current culture first, then the invariant culture; integer style allows a
                    // sign and surrounding spaces but no group separators.
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var longValue)
                        || long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
                    {
                        value = longValue;
                        return true;
                    }
                    errorMessage = Resources.NotValidLongValueErrorMessage;
                    return false;
                case PropertyDataType.Double:
                    // The current culture is tried first: where the comma is the decimal sign,
                    // "1,5" reads 1.5; otherwise, with thousands allowed, "1,5" reads 15.
                    if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var doubleValue)
                        || double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleValue))
                    {
                        value = doubleValue;
                        return true;
                    }
                    errorMessage = Resources.NotValidDoubleValueErrorMessage;
                    return false;
                case PropertyDataType.DateTime:
                    // The current culture is tried first, so an ambiguous day and month order is
                    // read the user's way.
                    if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dateValue)
                        || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                    {
                        value = dateValue;
                        return true;
                    }
                    errorMessage = Resources.NotValidDateValueErrorMessage;
                    return false;
                case PropertyDataType.Guid:
                    // Guid and Boolean parsing take no culture; Boolean reads only true or false,
                    // in any letter case.
                    if (Guid.TryParse(text, out var guidValue))
                    {
                        value = guidValue;
                        return true;
                    }
                    errorMessage = Resources.NotValidGuidValueErrorMessage;
                    return false;
                case PropertyDataType.Boolean:
                    if (bool.TryParse(text, out var boolValue))
                    {
                        value = boolValue;
                        return true;
                    }
                    errorMessage = Resources.EmptyValueErrorMessage;
                    return false;
                default:
                    // Any other type, text included, takes the text as it stands, so it is always
                    // valid once non-empty.
                    value = text;
                    return true;
            }
        }
    }
}
