using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.Controls
{
    /// <summary>
    /// One field of an object card: the attribute, its value and its editing state. Setting Value
    /// goes through the virtual SetValue, which subclasses extend to keep their own editors in
    /// step; every change raises ValueChanged with the old and new value, SetValueSilently changes
    /// the value without it. The value the control started with is kept, so the card can tell
    /// whether the user changed it.
    /// </summary>
    public class CardControlViewModel : PropertyChangedBase, ICardControlViewModel
    {
        protected readonly IObjectCardViewModelContext _viewModelContext;
        protected readonly IObjectCardAutoFill _cardAutoFill;
        protected readonly IAttributeValueChangedNotifier _attributeValueChangedNotifier;
        protected readonly IChildDialogOpenOwner _childDialogOpenOwner;
        private readonly object _initValue;
        private object _value;
        private bool _isReadOnly;
        private string _hintMessage;
        private bool _hasValidationError;
        private bool _isCreateLink;
        private IEnumerable<Guid> _targetIds = Enumerable.Empty<Guid>();

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public CardControlViewModel(INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type,
            object initValue,
            bool isReadOnly,
            InheritedAttributeInfo inheritedAttributeInfo,
            IObjectCardViewModelContext viewModelContext,
            IObjectCardAutoFill autoFill,
            IAttributeValueChangedNotifier attributeValueChangedNotifier,
            IChildDialogOpenOwner childDialogOpenOwner,
            bool editMode)
        {
            Attribute = attribute;
            InitAttrsSource = initAttrsSource;
            Type = type;
            InheritedAttributeInfo = inheritedAttributeInfo;
            EditMode = editMode;
            _viewModelContext = viewModelContext;
            _cardAutoFill = autoFill;
            _attributeValueChangedNotifier = attributeValueChangedNotifier;
            _childDialogOpenOwner = childDialogOpenOwner;
            _isReadOnly = isReadOnly;
            _initValue = initValue;
            _value = initValue;
        }

        public INAttribute Attribute { get; }

        public INType Type { get; }

        public IReadOnlyDictionary<string, DValue> InitAttrsSource { get; }

        public InheritedAttributeInfo InheritedAttributeInfo { get; }

        public bool EditMode { get; }

        public IObjectCardAutoFill AutoFill => _cardAutoFill;

        public IContextWrapper Context => _viewModelContext.Context;

        public IProjectionsRepository Repository => _viewModelContext.Context.GetRepository();

        public IObjectCardDialogService DialogService => _viewModelContext.DialogService;

        public object Value
        {
            get => _value;
            set => SetValue(value);
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;

                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
                OnIsReadonlyChanged();
            }
        }

        /// <summary>
        /// Shown in the editor while it is empty, e.g. when the values of several selected cards
        /// differ.
        /// </summary>
        public string HintMessage
        {
            get => _hintMessage;
            set
            {
                _hintMessage = value;
                NotifyOfPropertyChange(nameof(HintMessage));
                OnHintMessageChanged();
            }
        }

        public bool HasValidationError
        {
            get => _hasValidationError;
            protected set
            {
                if (_hasValidationError == value)
                    return;

                _hasValidationError = value;
                NotifyOfPropertyChange(nameof(HasValidationError));
            }
        }

        /// <summary>
        /// Whether the editor may take values filled in from another field's reference book.
        /// </summary>
        public virtual bool AllowAutoCompleteFill => false;

        /// <summary>
        /// Set when the value came from objects the saved object is to be linked with.
        /// </summary>
        public bool IsCreateLink
        {
            get => _isCreateLink;
            set
            {
                _isCreateLink = value;
                NotifyOfPropertyChange(nameof(IsCreateLink));
            }
        }

        public IEnumerable<Guid> TargetIds
        {
            get => _targetIds;
            set
            {
                _targetIds = value ?? Enumerable.Empty<Guid>();
                NotifyOfPropertyChange(nameof(TargetIds));
            }
        }

        public bool IsDataChanged => GetIsDataChanged();

        public virtual void SetValue(object value)
        {
            RaiseValueChangedAndSetValue(value);
        }

        /// <summary>
        /// Changes the value without raising ValueChanged, so the card does not take it for an
        /// edit.
        /// </summary>
        public virtual void SetValueSilently(object value)
        {
            _value = value;
            NotifyOfPropertyChange(nameof(Value));
        }

        /// <summary>
        /// Fills the card's other fields from the attributes of the object picked in this field's
        /// reference book; attributes the card's type has not are skipped.
        /// </summary>
        public void AutoFillCardAttributesFromSelectedValue(IObject selected)
        {
            if (selected == null || _cardAutoFill == null)
                return;

            foreach (var attribute in Type.Attributes.Where(x => x.Name != Attribute.Name))
            {
                if (selected.Attributes.TryGetValue(attribute.Name, out var value))
                    _cardAutoFill.SetAutoFillValue(attribute.Name, value?.Value);
            }
        }

        /// <summary>
        /// Called when the control of another selected card joins this one in a multi-selection.
        /// </summary>
        public virtual void OnTwinViewModelAddedToMultiSelection(ICardControlViewModel twinViewModel)
        {
        }

        /// <summary>
        /// Stores the value and raises ValueChanged, without going through the SetValue of a
        /// subclass (whose editors already hold the value).
        /// </summary>
        protected void RaiseValueChangedAndSetValue(object value)
        {
            var oldValue = _value;
            _value = value;
            NotifyOfPropertyChange(nameof(Value));
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, value, Attribute));
        }

        /// <summary>
        /// True when the value differs from the one the control started with; sequences of ids
        /// compare by their items.
        /// </summary>
        protected virtual bool GetIsDataChanged()
        {
            if (_initValue is IEnumerable initItems && !(_initValue is string) && _value is IEnumerable items && !(_value is string))
                return !initItems.Cast<object>().SequenceEqual(items.Cast<object>());

            return !Equals(_initValue, _value);
        }

        protected virtual void OnHintMessageChanged()
        {
        }

        protected virtual void OnIsReadonlyChanged()
        {
        }
    }
}
