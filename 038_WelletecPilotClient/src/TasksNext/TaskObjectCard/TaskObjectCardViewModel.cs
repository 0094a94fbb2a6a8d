/*
 * Drives the task card. CreateCardControlViewModel builds special controls for the executor,
 * responsible and deadline attributes and passes itself as their auto-fill, notifier and dialog
 * owner. An executor change calls back into ReloadResponsibleControl, which swaps the responsible
 * control in a fresh collection. Attachment changes from plugins are marshalled to the UI thread
 * and raised as an event. Auto-filled deadline values are converted into a concrete date on the
 * deadline control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard.CardControlViewModels;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader.ClientHost.ObjectCard;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    public class TaskObjectCardViewModel : TaskBaseCardViewModel, ITaskObjectCardAutoFill
    {
        /// <summary>
        /// Raised through the UI dispatcher's BeginInvoke, so handlers run later on the UI thread,
        /// not inside the plugin callback.
        /// </summary>
        public event EventHandler<TaskAttachmentsChangedFromExtensionEventArgs> OnAttachmentsChangedFromExtension;

        public TaskObjectCardViewModel(IObjectCardViewModelContext viewModelContext, IAttachmentToTaskAutoFillWorker attachmentToTaskAutoFill, Guid[] initialAttachments) 
            : base(viewModelContext, attachmentToTaskAutoFill, initialAttachments)
        {
        }

        /// <summary>
        /// When overridden to false, no executor control is created and null is returned for that
        /// attribute.
        /// </summary>
        protected virtual bool ShowExecutorAttribute => true;

        public override CardControlViewModel CreateCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type, object initValue, bool isEditMode, bool isReadOnlyAttribute, InheritedAttributeInfo inheritedAttributeInfo,
            IObjectCardViewModelContext viewModelContext, IObjectCardAutoFill autoFill)
        {
            switch (attribute.Name)
            {
                case "executor":
                {
                    if (!ShowExecutorAttribute)
                        return null;

                    // Passing this as the auto-fill matters: the executor control casts it to
                    // ITaskObjectCardAutoFill to request responsible reloads.
                    return new TaskExecutorCardControlViewModel(attribute, initAttrsSource, type, initValue, isReadOnlyAttribute, inheritedAttributeInfo, _viewModelContext, this, this, this, isEditMode);
                }

                case "responsible":
                {
                    // Always constructed, because ShowOnCard can only be evaluated on an instance;
                    // it is discarded when hidden.
                    var respViewModel = new TaskResponsibleCardControlViewModel(attribute, initAttrsSource, type, initValue, isReadOnlyAttribute, _viewModelContext, this, this, this, isEditMode);
                    if (respViewModel.ShowOnCard)
                        return respViewModel;

                    return null;
                }

                case "deadlineDate":
                    return CreateDeadlineCardControlViewModel(attribute, initAttrsSource, type, initValue, isEditMode, isReadOnlyAttribute);
            }

            return base.CreateCardControlViewModel(attribute, initAttrsSource, type, initValue, isEditMode, isReadOnlyAttribute, inheritedAttributeInfo, viewModelContext, autoFill);
        }

        public virtual void ReloadResponsibleControl(int[] initValue)
        {
            // A type without a responsible attribute leaves the card unchanged.
            var respAttr = Type.Attributes.FirstOrDefault(a => a.Name == "responsible");
            if (respAttr == null)
                return;

            var oldResponsibleVm = ViewModelCollection.FirstOrDefault(v => v.Attribute.Name == "responsible");
            // Work happens on a copy, so the visible collection is replaced in one step instead of
            // being edited in place.
            var newViewModelCollection = new ObservableCollection<ICardControlViewModel>(_viewModelCollection);
            if (oldResponsibleVm != null)
                newViewModelCollection.Remove(oldResponsibleVm);

            // The insert position is the count of controls sorted before responsible. With sort
            // orders 1, 2 and 5 and responsible at 3, it is 2; the old responsible control has the
            // same order and is not counted.
            var respIndex = ViewModelCollection.Count(a => a.Attribute.DisplaySortOrder < respAttr.DisplaySortOrder);

            var attrs = GetEffectiveAttrsValues();
            var currentPerson = _viewModelContext.Context.GetRepository().CurrentPerson();
            // Read-only if the whole card is, or if the current person may not edit the attribute
            // given the current values.
            var isReadOnlyAttribute = IsReadOnly || !respAttr.CanEdit(currentPerson, attrs);
            // The edit-mode argument is set as CreateCard sets it: whether an existing object is edited.
            var respViewModel = new TaskResponsibleCardControlViewModel(respAttr, attrs, Type, initValue, isReadOnlyAttribute, _viewModelContext, this, this, this, _editedObject != null);
            // When the executor is now a position, the old control is removed and nothing takes
            // its place.
            if (respViewModel.ShowOnCard)
                newViewModelCollection.Insert(respIndex, respViewModel);

            _viewModelCollection = newViewModelCollection;
            // Consumers see the new collection only through this notification.
            NotifyOfPropertyChange(nameof(ViewModelCollection));

            // Handlers are attached even when the control was not inserted, and validity is
            // recomputed for the new set.
            respViewModel.PropertyChanged += (o, e) => InvalidateIsValidInput();
            respViewModel.ValueChanged += CardControlViewModelOnValueChanged;
            InvalidateIsValidInput();


        }

        /// <summary>
        /// Lets an attachments change, such as one built by ToTaskAttachmentsValueChangedEventArgs,
        /// enter the same value-changed path as the card controls.
        /// </summary>
        public void OnTaskAttachmentsChanged(ValueChangedEventArgs e)
        {
            CardControlViewModelOnValueChanged(this, e);
        }

        protected override void ExtensionModifierValueChanged(object sender, PluginAttributeChangeEventArgs e)
        {
            if (e.Name == "attachments")
            {
                // A value that is not a Guid array is treated as no attachments.
                var newAttachmentsIds = e.Value as Guid[] ?? Array.Empty<Guid>();
                _viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke(() =>
                {
                    OnAttachmentsChangedFromExtension?.Invoke(this, new TaskAttachmentsChangedFromExtensionEventArgs(newAttachmentsIds));
                });
                // Attachment changes stop here and never reach the base handler.
                return;
            }

            base.ExtensionModifierValueChanged(sender, e);
        }

        protected virtual ExtendedDateTimeCardControlViewModel CreateDeadlineCardControlViewModel(INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type, object initValue, bool isEditMode, bool isReadOnlyAttribute)
        {
            var deadlineCardControlViewModel = new ExtendedDateTimeCardControlViewModel(attribute, initAttrsSource, type, initValue, isReadOnlyAttribute, null, _viewModelContext,
                this, this, this, isEditMode);
            // Routed to a virtual hook that does nothing here, so subclasses can react to deadline
            // edits.
            deadlineCardControlViewModel.ValueChanged += DeadlineCardControlViewModelValueChanged;

            return deadlineCardControlViewModel;
        }

        protected virtual void DeadlineCardControlViewModelValueChanged(object sender, ValueChangedEventArgs e)
        {
        }

        protected override IEnumerable<INAttribute> GetVisibleAttributes()
        {
            return Type.Attributes
                .OrderBy(u => u.DisplaySortOrder)
                .Where(a => !a.IsService || a.Name == "responsible");
        }

        public override void SetAutoFillValue(string attributeName, object value)
        {
            // Base auto-fill runs first; task-specific handling follows for the same attribute.
            base.SetAutoFillValue(attributeName, value);

            FillTaskRelatedAttrs(attributeName, value);
        }

        public override void OnFinalizeFillingFromTemplate(DObject templateTask)
        {
            // A template without a responsible value yields null, so the rebuilt control
            // preselects the executor's bosses.
            var responsibleIds = templateTask.Attributes.TryGetValue("responsible", out var responsibleValue) ? responsibleValue.ArrayIntValue : null;
            ReloadResponsibleControl(responsibleIds);
        }

        protected virtual void FillTaskRelatedAttrs(string attributeName, object value)
        {
            if ("deadlineDate" == attributeName)
            {
                var deadlineSplit = DeadlineSplit.Parse(value?.ToString());
                // An unparsable or null deadline template leaves the deadline unchanged.
                if (deadlineSplit == null)
                    return;

                var deadlineDateViewModel = ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == "deadlineDate") as ExtendedDateTimeCardControlViewModel;
                if (deadlineDateViewModel == null)
                    return;

                var newDeadline = DeadlineSplitCalculator.GetNewDeadlineFromNow(deadlineSplit);
                // The computed deadline is passed through ToLocalTime before it is set.
                deadlineDateViewModel.DateTimeViewModel.SetDeadLine(newDeadline.ToLocalTime());
            }

            if ("wdDeadlineTemplate" == attributeName)
            {
                var deadlineDateViewModel = ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == "deadlineDate") as ExtendedDateTimeCardControlViewModel;
                if (deadlineDateViewModel == null)
                    return;

                // Only a boxed long matches; an int or string value is ignored.
                if (value is long wdDeadLine)
                {
                    deadlineDateViewModel.DateTimeViewModel.SetDeadlineInWorkingDays(wdDeadLine);
                }
            }
        }
    }
}
