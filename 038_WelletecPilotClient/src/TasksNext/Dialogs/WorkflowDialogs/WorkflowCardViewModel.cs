/*
 * Extends the task card view model for workflows. Attachment edits from the card's own control are
 * routed into the base change handling. An "attachments" change made by a plugin is instead raised
 * as OnAttachmentsChangedFromExtension on the UI thread.
 */
using System;
using Welletec.Pilot.Client.TasksNext.TaskObjectCard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.PluginLoader.ClientHost.ObjectCard;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs
{
    internal class WorkflowCardViewModel : TaskBaseCardViewModel
    {
        public event EventHandler<TaskAttachmentsChangedFromExtensionEventArgs> OnAttachmentsChangedFromExtension;

        public WorkflowCardViewModel(IObjectCardViewModelContext viewModelContext, IAttachmentToTaskAutoFillWorker attachmentToTaskAutoFill) : base(viewModelContext, attachmentToTaskAutoFill)
        {
        }

        /// <summary>
        /// Метод обработки <see cref="AttachmentsControlViewModel.OnValueChanged"/>
        /// </summary>
        public void OnWorkflowAttachmentsChanged(ValueChangedEventArgs e)
        {
            // Passes this card as the sender to the base change handler.
            CardControlViewModelOnValueChanged(this, e);
        }

        /// <summary>
        /// Метод обработки <see cref="IModifier.ValueChanged"/>
        /// </summary>
        protected override void ExtensionModifierValueChanged(object sender, PluginAttributeChangeEventArgs e)
        {
            // Only the "attachments" name is intercepted and kept from the base; every other
            // attribute change keeps the base behaviour.
            if(e.Name == "attachments")
            {
                // A value that is not a Guid array, null included, becomes an empty array, so
                // handlers never receive null.
                Guid[] newAttachmentsIds = e.Value as Guid[] ?? Array.Empty<Guid>();
                // BeginInvoke queues the event on the UI thread and returns without waiting, so
                // subscribers run later on that thread.
                _viewModelContext.DialogService.UiThreadDispatcher.BeginInvoke
                    (
                        () => OnAttachmentsChangedFromExtension?.Invoke(this, 
                            new TaskAttachmentsChangedFromExtensionEventArgs(newAttachmentsIds))
                    );
            }
            else
                base.ExtensionModifierValueChanged(sender, e); 
        }
    }
}
