/*
 * Wraps one editable element property as a property item that keeps a separate working value while
 * editing. EnableEditMode loads the stored value and edits go into EditableValue. ApplyChanges
 * then writes that value into the property and refreshes the displayed text, while CancelChanges
 * discards it. Every assignment of the user-changed flag, and every real change of the validation
 * flag, is reported to the editor listener.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.Theme.Tools;
using ISingleValidationErrorHandler = Welletec.Pilot.VisualElements.Tools.ISingleValidationErrorHandler;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
    public class EditableObjectPropertyItem : ObjectPropertyItem, ISingleValidationErrorHandler
    {
        private readonly EditableElementProperty _property;
        private readonly IEditorListener _editorListener;
        private object _editableValue;
        private bool _hasValidationError;
        private bool _isInEditMode;
        private bool _valueChangedByUser;

        public EditableObjectPropertyItem(EditableElementProperty property, string propertySetName, IEditorListener editorListener)
            : base(property, propertySetName)
        {
            _property = property;
            // Must be assigned before ResetEditableValue runs, because setting ValueChangedByUser
            // calls the listener.
            _editorListener = editorListener;
            ResetEditableValue();
        }

        public string Format => IfcAttributeFormatter.GetUnitFormatString(_property);

        public object EditableValue
        {
            get => _editableValue;
            set
            {
                _editableValue = value;
                // Any new value clears the previous validation error and marks the item as changed
                // by the user; ResetEditableValue clears that flag again right after.
                Error = string.Empty;
                HasValidationError = false;
                ValueChangedByUser = true;
                NotifyOfPropertyChange(nameof(EditableValue));
            }
        }

        public bool IsInEditMode
        {
            get => _isInEditMode;
            private set
            {
                _isInEditMode = value;
                NotifyOfPropertyChange(nameof(IsInEditMode));
            }
        }

        public bool ValueChangedByUser
        {
            get => _valueChangedByUser;
            private set
            {
                _valueChangedByUser = value;
                // Called on every assignment, even when the value is the same, so one
                // ResetEditableValue produces two calls: true from the EditableValue setter, then
                // false.
                _editorListener.OnChanged();
            }
        }

        public bool HasValidationError
        {
            get => _hasValidationError;
            set
            {
                if (_hasValidationError == value)
                    return;
                _hasValidationError = value;
                _editorListener.OnChanged();
                NotifyOfPropertyChange(nameof(HasValidationError));
            }
        }

        public string Error { get; set; }

        public void EnableEditMode()
        {
            ResetEditableValue();
            IsInEditMode = true;
        }

        public EditableElementProperty ApplyChanges()
        {
            _property.Value.Value = EditableValue;
            // Recomputes the base class's cached display text with units from the updated property
            // and raises PropertyValue so bindings show it.
            _propertyValue = GetValueWithUnit(_property);
            NotifyOfPropertyChange(nameof(PropertyValue));
            // ValueChangedByUser stays true after applying; only EnableEditMode or CancelChanges
            // reset it.
            IsInEditMode = false;
            return _property;
        }

        public void RevertToDefaultValue()
        {
            EditableValue = _property.DefaultValue.Value;
            ValueChangedByUser = true;
        }

        public void CancelChanges()
        {
            ResetEditableValue();
            IsInEditMode = false;
        }

        private void ResetEditableValue()
        {
            EditableValue = _property.Value.Value;
            ValueChangedByUser = false;
        }
    }
}
