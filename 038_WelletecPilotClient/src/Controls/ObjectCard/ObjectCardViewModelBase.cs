using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard
{
    /// <summary>
    /// The object card: one field view model for each visible attribute of the type, built by
    /// CreateCard from the edited object's values overlaid with the given initial values; the
    /// service attributes (hidden fields) keep their values aside. The card listens to its fields,
    /// raises AttributeValueChanged and ValuesChanged on each edit and keeps IsValidInput current
    /// (every obligatory field filled, no field reporting a validation error). Values is what a
    /// dialog saves.
    /// </summary>
    public abstract class ObjectCardViewModelBase : PropertyChangedBase, IObjectCardAutoFill, IAttributeValueChangedNotifier, IChildDialogOpenOwner, IObjectCard
    {
        protected readonly IObjectCardViewModelContext _viewModelContext;
        protected readonly List<IDisposable> _disposables = new List<IDisposable>();
        protected readonly Dictionary<string, object> _serviceAttributes = new Dictionary<string, object>();
        protected ObservableCollection<ICardControlViewModel> _viewModelCollection = new ObservableCollection<ICardControlViewModel>();
        protected IReadOnlyDictionary<string, DValue> _initAttrsValues = new Dictionary<string, DValue>();
        protected IObject _editedObject;
        protected IObject _parent;
        private bool _isValidInput;
        private bool _isChildDialogOpen;
        private bool _showCreatedModifiedBy = true;
        private string _createdAuthor;

        public event EventHandler<ValueChangedEventArgs> AttributeValueChanged;
        public event EventHandler<EventArgs> ValuesChanged;
        public event EventHandler IsValidInputChanged;

        protected ObjectCardViewModelBase(IObjectCardViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
        }

        public INType Type { get; private set; }

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Makes the card and its fields read-only, or editable again (a field whose attribute the
        /// current person may not edit stays read-only).
        /// </summary>
        public void SetIsReadOnly(bool value)
        {
            IsReadOnly = value;
            foreach (var viewModel in _viewModelCollection.OfType<CardControlViewModel>())
                viewModel.IsReadOnly = value || !CanUserEditAttribute(viewModel.Attribute, _initAttrsValues);
            NotifyOfPropertyChange(nameof(IsReadOnly));
        }

        public ObservableCollection<ICardControlViewModel> ViewModelCollection => _viewModelCollection;

        /// <summary>
        /// Set when values reached the card other than through its fields (an auto-fill of a
        /// hidden attribute), so a dialog saves even though no field changed.
        /// </summary>
        public bool IsCardUpdated { get; private set; }

        public bool IsDataChanged => _viewModelCollection.Any(x => x.IsDataChanged);

        public bool IsValidInput
        {
            get => _isValidInput;
            private set
            {
                if (_isValidInput == value)
                    return;

                _isValidInput = value;
                NotifyOfPropertyChange(nameof(IsValidInput));
                IsValidInputChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsChildDialogOpen
        {
            get => _isChildDialogOpen;
            private set
            {
                _isChildDialogOpen = value;
                NotifyOfPropertyChange(nameof(IsChildDialogOpen));
            }
        }

        public bool ShowCreatedModifiedBy
        {
            get => _showCreatedModifiedBy;
            set
            {
                _showCreatedModifiedBy = value;
                NotifyOfPropertyChange(nameof(ShowCreatedModifiedBy));
            }
        }

        public string CreatedAuthor
        {
            get => _createdAuthor;
            set
            {
                _createdAuthor = value;
                NotifyOfPropertyChange(nameof(CreatedAuthor));
            }
        }

        /// <summary>
        /// The card's values by attribute name: each field's value with its link targets, then the
        /// hidden attributes' values.
        /// </summary>
        public IReadOnlyDictionary<string, ObjectCardAttributeValue> Values
        {
            get
            {
                var values = new Dictionary<string, ObjectCardAttributeValue>();
                foreach (var viewModel in _viewModelCollection)
                    values[viewModel.Attribute.Name] = new ObjectCardAttributeValue(DValue.GetDValue(viewModel.Value), viewModel.IsCreateLink, viewModel.TargetIds);

                foreach (var serviceAttribute in _serviceAttributes)
                {
                    if (!values.ContainsKey(serviceAttribute.Key))
                        values[serviceAttribute.Key] = new ObjectCardAttributeValue(DValue.GetDValue(serviceAttribute.Value), false, Enumerable.Empty<Guid>());
                }

                return values;
            }
        }

        public virtual bool IsValidationBeforeSubmitRequired => false;

        public virtual Task<bool> ValidateAttributesBeforeSubmitAsync(CancellationToken token)
        {
            return Task.FromResult(true);
        }

        public void CreateCard(INType type, Guid currentObjectId, IObject editedObject, IObject parent, bool isReadOnly)
        {
            CreateCard(type, currentObjectId, editedObject, parent, null, isReadOnly);
        }

        /// <summary>
        /// Builds the fields of a new card; an earlier card is cleared first. Initial values win
        /// over the edited object's. A field is read-only when the card is, or when the current
        /// person may not edit its attribute.
        /// </summary>
        public void CreateCard(INType type, Guid currentObjectId, IObject editedObject, IObject parent, IReadOnlyDictionary<string, DValue> initAttributes, bool isReadOnly = false)
        {
            ClearCore();

            Type = type;
            IsReadOnly = isReadOnly;
            _editedObject = editedObject;
            _parent = parent;

            var initValues = editedObject?.Attributes.ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, DValue>();
            if (initAttributes != null)
            {
                foreach (var initAttribute in initAttributes)
                    initValues[initAttribute.Key] = initAttribute.Value;
            }
            _initAttrsValues = initValues;

            var visibleAttributes = GetVisibleAttributes().ToList();
            var isEditMode = editedObject != null;
            foreach (var attribute in visibleAttributes)
            {
                var initValue = initValues.TryGetValue(attribute.Name, out var value) ? value?.Value : null;
                var isReadOnlyAttribute = isReadOnly || !CanUserEditAttribute(attribute, initValues);
                var viewModel = CreateCardControlViewModel(attribute, initValues, type, initValue, isEditMode, isReadOnlyAttribute, null, _viewModelContext, this);
                if (viewModel == null)
                    continue;

                viewModel.ValueChanged += CardControlViewModelOnValueChanged;
                viewModel.PropertyChanged += (o, e) => InvalidateIsValidInput();
                _viewModelCollection.Add(viewModel);
            }

            foreach (var attribute in type.Attributes.Where(x => visibleAttributes.All(v => v.Name != x.Name)))
            {
                if (initValues.TryGetValue(attribute.Name, out var value) && value != null)
                    _serviceAttributes[attribute.Name] = value.Value;
            }

            NotifyOfPropertyChange(nameof(Type));
            NotifyOfPropertyChange(nameof(ViewModelCollection));

            InitializeValuesFromPlugins(currentObjectId);
            InvalidateIsValidInput();
        }

        public virtual CardControlViewModel CreateCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue, bool isEditMode, bool isReadOnlyAttribute, InheritedAttributeInfo inheritedAttributeInfo, IObjectCardViewModelContext viewModelContext, IObjectCardAutoFill autoFill)
        {
            return new CardControlViewModel(attribute, initAttrsSource, type, initValue, isReadOnlyAttribute, inheritedAttributeInfo, viewModelContext, autoFill, this, this, isEditMode);
        }

        public virtual void Clear()
        {
            ClearCore();
        }

        /// <summary>
        /// A value for the field of this name: it is set when the card shows the attribute, kept
        /// as a hidden value otherwise.
        /// </summary>
        public virtual void SetAutoFillValue(string attributeName, object value)
        {
            var viewModel = _viewModelCollection.FirstOrDefault(x => x.Attribute.Name == attributeName);
            if (viewModel != null)
            {
                viewModel.SetValue(value);
                return;
            }

            if (Type?.Attributes.Any(x => x.Name == attributeName) != true)
                return;

            _serviceAttributes[attributeName] = value;
            IsCardUpdated = true;
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void ClearAutoFillValue(string attribute)
        {
            SetAutoFillValue(attribute, null);
        }

        /// <summary>
        /// Called once the card has been filled from a task template.
        /// </summary>
        public virtual void OnFinalizeFillingFromTemplate(DObject templateTask)
        {
        }

        /// <summary>
        /// The value an organisation-unit field fills itself with: the current person's main
        /// position, when the attribute's auto-fill takes it from there; null otherwise.
        /// </summary>
        public object GetAutoFillOrgUnitAttributeValue(INAttribute attribute)
        {
            var configuration = attribute.ParsedConfiguration().OrgUnitAttributeConfiguration;
            if (configuration.AutoFillValueSource != OrgUnitAttributeAutoFillSource.CurrentUserMainPosition)
                return null;

            var person = _viewModelContext.Context.GetRepository().CurrentPerson();
            if (person == null)
                return null;

            var position = person.MainPosition();
            return position > 0 ? new[] { position } : null;
        }

        public void SetChildDialogOpen(bool isChildDialogOpen)
        {
            IsChildDialogOpen = isChildDialogOpen;
        }

        /// <summary>
        /// The attributes shown as fields: those that are not service attributes, in display order.
        /// </summary>
        protected virtual IEnumerable<INAttribute> GetVisibleAttributes()
        {
            return Type.Attributes
                .OrderBy(x => x.DisplaySortOrder)
                .Where(x => !x.IsService);
        }

        /// <summary>
        /// The values the card stands on now: the initial values overlaid with the hidden values
        /// and the fields' current values.
        /// </summary>
        protected IReadOnlyDictionary<string, DValue> GetEffectiveAttrsValues()
        {
            var values = _initAttrsValues.ToDictionary(x => x.Key, x => x.Value);
            foreach (var serviceAttribute in _serviceAttributes)
                values[serviceAttribute.Key] = DValue.GetDValue(serviceAttribute.Value);
            foreach (var viewModel in _viewModelCollection)
                values[viewModel.Attribute.Name] = DValue.GetDValue(viewModel.Value);
            return values;
        }

        /// <summary>
        /// An attribute limited to some positions (EditableForPositions, by id or through other
        /// attributes' values) is editable only by a person holding one of them.
        /// </summary>
        protected bool CanUserEditAttribute(INAttribute attribute, IReadOnlyDictionary<string, DValue> attributesValues)
        {
            var source = attribute.EditableForPositionsSource;
            if (source == null || source.Length == 0)
                return true;

            var person = _viewModelContext.Context.GetRepository().CurrentPerson();
            if (person == null)
                return false;

            var allowedOrgUnits = new AttributePermissionInfo(source).ExtractAllOrgUnits(attributesValues);
            return allowedOrgUnits.Intersect(person.AllOrgUnits).Any();
        }

        /// <summary>
        /// Lets extensions see and change the new card; the base card has none.
        /// </summary>
        protected virtual void InitializeValuesFromPlugins(Guid currentObjectId)
        {
        }

        protected virtual void CardControlViewModelOnValueChanged(object sender, ValueChangedEventArgs e)
        {
            AttributeValueChanged?.Invoke(sender, e);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
            InvalidateIsValidInput();
        }

        protected void InvalidateIsValidInput()
        {
            IsValidInput = _viewModelCollection.All(x => !x.HasValidationError && (!x.Attribute.Obligatory || !IsEmpty(x.Value)));
        }

        /// <summary>
        /// Drops the fields (no longer listened to), the hidden values and whatever the card holds
        /// for disposal.
        /// </summary>
        protected virtual void ClearCore()
        {
            foreach (var viewModel in _viewModelCollection)
                viewModel.ValueChanged -= CardControlViewModelOnValueChanged;

            foreach (var disposable in _disposables)
                disposable.Dispose();

            _disposables.Clear();
            _viewModelCollection = new ObservableCollection<ICardControlViewModel>();
            _serviceAttributes.Clear();
            _initAttrsValues = new Dictionary<string, DValue>();
            IsCardUpdated = false;
            NotifyOfPropertyChange(nameof(ViewModelCollection));
        }

        private static bool IsEmpty(object value)
        {
            switch (value)
            {
                case null:
                    return true;
                case string text:
                    return string.IsNullOrWhiteSpace(text);
                case Array array:
                    return array.Length == 0;
                default:
                    return false;
            }
        }
    }
}
