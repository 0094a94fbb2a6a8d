/*
 * Extends the base object card view model so that plugin handlers from the extensions service can
 * read and change attribute values. InitializeValuesFromPlugins builds one ObjectCardContext from
 * the current control values and gives each IObjectCardHandler a PluginAttributeModifier. Later
 * edits are copied into that context and passed to every handler again. Values a modifier reports
 * go through the UI thread into the matching controls. Before submit, registered validators run in
 * turn against the same context, and ClearCore drops it so it can be built again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.Schedule;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginLoader.ClientHost.ObjectCard;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

public class ObjectCardViewModel : ObjectCardViewModelBase, IObjectCardViewModel
{
    private readonly IExtensionsService _extensionsService;
    private ObjectCardContext _objectCardContext;

    /// <summary>
    /// Validation is needed when any attribute is unique or at least one validator handler is
    /// registered; with neither, it is skipped.
    /// </summary>
    public override bool IsValidationBeforeSubmitRequired =>
        HasUniqueAttributes || _extensionsService.GetService<IObjectCardValidationBeforeSubmitHandler>().Any();

    public bool HasUniqueAttributes => ViewModelCollection.Any(x => x.Attribute.IsUnique());

    public ObjectCardContext ObjectCardContext => _objectCardContext;

    public ObjectCardViewModel(IObjectCardViewModelContext viewModelContext)
        : base(viewModelContext)
    {
        _extensionsService = viewModelContext.ExtensionsObserver;
    }

    public override async Task<bool> ValidateAttributesBeforeSubmitAsync(CancellationToken token)
    {
        // Handlers are awaited one at a time over a snapshot list. The first false stops the loop
        // and rejects the submit, and with no handlers the result is true. The context passed in
        // is null until InitializeObjectCardContext has run.
        foreach (IObjectCardValidationBeforeSubmitHandler handler in _extensionsService.GetService<IObjectCardValidationBeforeSubmitHandler>().ToList())
        {
            if (!await handler.ValidateObjectCardBeforeSubmitAsync(_objectCardContext, token))
            {
                return false;
            }
        }
        return true;
    }

    public override CardControlViewModel CreateCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue, bool isEditMode, bool isReadOnlyAttribute, InheritedAttributeInfo inheritedAttributeInfo, IObjectCardViewModelContext viewModelContext, IObjectCardAutoFill autoFill)
    {
        // Only the attribute named "schedule" gets a calendar control, and only on work-schedule
        // or exception calendar types; every other attribute goes to the base factory.
        if (Type.IsCalendarWorkSchedule() && attribute.Name == "schedule")
        {
            return new CalendarScheduleViewModel(
                attribute,
                initAttrsSource,
                type,
                initValue,
                isReadOnlyAttribute,
                inheritedAttributeInfo,
                viewModelContext,
                autoFill,
                this,
                this,
                isEditMode);
        }

        if (Type.IsCalendarException() && attribute.Name == "schedule")
        {
            return new CalendarExceptionViewModel(
                attribute,
                initAttrsSource,
                type,
                initValue,
                isReadOnlyAttribute,
                inheritedAttributeInfo,
                viewModelContext,
                autoFill,
                this,
                this,
                isEditMode);
        }

        return base.CreateCardControlViewModel(attribute, initAttrsSource, type, initValue, isEditMode, isReadOnlyAttribute, inheritedAttributeInfo, viewModelContext, autoFill);
    }

    protected override void ClearCore()
    {
        base.ClearCore();

        // InitializeObjectCardContext throws when a context already exists, so resetting it here
        // lets the context be built again after a clear.
        _objectCardContext = null;
    }

    protected override void CardControlViewModelOnValueChanged(object sender, ValueChangedEventArgs e)
    {
        base.CardControlViewModelOnValueChanged(sender, e);

        // Only names already in the context, taken from the controls when it was built, are kept
        // in sync; other names and a missing context are ignored.
        if (_objectCardContext != null && _objectCardContext.AttributesValues.ContainsKey(e.Attribute.Name))
        {
            _objectCardContext.AttributesValues[e.Attribute.Name] = e.NewValue;
        }

        foreach (IObjectCardHandler handler in _extensionsService.GetService<IObjectCardHandler>().ToList())
        {
            // Every change makes a new modifier for each handler and keeps it in _disposables, so
            // they build up until the view model disposes them.
            var attributeModifier = new PluginAttributeModifier(_objectCardContext);
            attributeModifier.ValueChanged += OnExtensionModifierValueChanged;
            _disposables.Add(attributeModifier);

            var arg = new AttributeValueChangedEventArgs(e.OldValue, e.NewValue, _objectCardContext);
            handler.OnValueChanged(DataObjects.Create(e.Attribute), arg, attributeModifier);
        }
    }

    private void OnExtensionModifierValueChanged(object sender, PluginAttributeChangeEventArgs e)
    {
        // Plugin changes are dropped in read-only mode. Otherwise controls are set through the UI
        // thread dispatcher, whatever thread raised the event.
        if (IsReadOnly)
        {
            return;
        }

        _viewModelContext.DialogService.UiThreadDispatcher.Invoke(() =>
        {
            ExtensionModifierValueChanged(sender, e);
        });
    }

    protected virtual void ExtensionModifierValueChanged(object sender, PluginAttributeChangeEventArgs e)
    {
        foreach (var viewModel in ViewModelCollection)
        {
            // Every control whose attribute name equals the reported name gets the value; a name
            // with no control changes nothing.
            if (viewModel.Attribute.Name == e.Name)
            {
                viewModel.SetValue(e.Value);
            }
        }
    }

    protected override void InitializeValuesFromPlugins(Guid currentObjectId)
    {
        // Each modifier and Handle call receive the context, so it must exist before the handlers
        // run. InvalidateIsValidInput then re-checks input that the handlers may have set.
        InitializeObjectCardContext(currentObjectId, GetVisibleAttributes(), _parent);
        foreach (IObjectCardHandler handler in _extensionsService.GetService<IObjectCardHandler>().ToList())
        {
            var attributeModifier = new PluginAttributeModifier(_objectCardContext);
            attributeModifier.ValueChanged += OnExtensionModifierValueChanged;
            _disposables.Add(attributeModifier);
            handler.Handle(attributeModifier, _objectCardContext);
        }

        InvalidateIsValidInput();
    }

    protected virtual void InitializeObjectCardContext(Guid currentObjectId, IEnumerable<INAttribute> displayAttributes,
        IObject parent)
    {
        if (_objectCardContext != null)
        {
            throw new InvalidOperationException($"{nameof(_objectCardContext)} has already been initilized.");
        }
        // ToDictionary throws on a duplicate attribute name; the values are a snapshot of the
        // controls at this moment.
        var attributesValues = ViewModelCollection.ToDictionary(x => x.Attribute.Name, x => x.Value);
        var objectCardContext = new ObjectCardContext(currentObjectId, 
            displayAttributes.Select(a => DataObjects.Create(a)).ToList(), attributesValues,
            DataObjects.Create(Type), DataObjects.Create(_editedObject),
            DataObjects.Create(parent), IsReadOnly);
        _objectCardContext = objectCardContext;
    }
}
