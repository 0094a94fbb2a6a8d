/*
 * Task card view model that fills attributes from an attached object. For each attribute
 * configured for attachment auto-fill, it asks the worker for a value. It writes that value into
 * the attribute's editor, or into the service attributes when no editor exists. Initial attachment
 * ids passed at construction are exposed to the card context under the "attachments" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    public class TaskBaseCardViewModel : ObjectCardViewModel, IAttachmentToTaskValueSetter
    {
        private readonly IAttachmentToTaskAutoFillWorker _attachmentToTaskAutoFill;
        private readonly Guid[] _initialAttachments;

        protected TaskBaseCardViewModel(IObjectCardViewModelContext viewModelContext, IAttachmentToTaskAutoFillWorker attachmentToTaskAutoFill, Guid[] initialAttachments = null)
            : base(viewModelContext)
        {
            _attachmentToTaskAutoFill = attachmentToTaskAutoFill;
            _initialAttachments = initialAttachments;
        }

        public void AutoFillFromAttachment(Guid attachmentId)
        {
            // ToList snapshots the matching attributes. Each fill is started without being
            // awaited, so fills for different attributes run concurrently and may finish in any
            // order.
            foreach (var attrToFill in Type.Attributes.Where(x => x.ParsedConfiguration().AttachmentToTaskAutoFill != null).ToList())
            {
                AutoFillFromAttachmentAsync(attrToFill, attachmentId);
            }
		}

        private async System.Threading.Tasks.Task AutoFillFromAttachmentAsync(INAttribute attrToFill, Guid attachmentId)
        {
            // Attributes the user cannot edit, judged against the initial attribute values, are
            // left untouched.
            if (!CanUserEditAttribute(attrToFill, _initAttrsValues))
            {
                return;
            }

            var value = await _attachmentToTaskAutoFill.ComputeAttrValueAsync(attrToFill, attachmentId);

            if (value == null)
            {
                return;
            }

            var vm = ViewModelCollection.FirstOrDefault(x => x.Attribute.Name == attrToFill.Name);
            // A value shown as inherited is not overwritten by auto-fill.
            if (vm != null && vm.IsInherited())
            {
                return;
            }

            // For multi-select element books the new ids are merged with the current ones,
            // duplicates removed: current {A,B} plus computed {B,C} gives {A,B,C}. Single-select
            // or non-array values simply replace the current value.
            if (attrToFill.Type == MAttrType.ElementBook
                && attrToFill.ParsedConfiguration().ElementBookConfiguration.Description.AllowMultiSelect)
            {
                var currentValue = vm?.Value as string[];
                if (currentValue != null && value is string[])
                {
                    value = (currentValue.Concat(((string[])value))).Distinct().ToArray();
                }
            }

            if (vm != null)
            {
                vm.SetValue(value);
            }
            else
            {
                // With no editor for this attribute, the value is kept among the service
                // attributes under the attribute's name.
                _serviceAttributes[attrToFill.Name] = value;
            }
        }

        protected override void InitializeObjectCardContext(
            Guid currentObjectId, IEnumerable<INAttribute> attributes, ProjectionsRepository.IObject parent)
        {
            // Base initialization runs first so ObjectCardContext exists before the attachments
            // entry is added.
            base.InitializeObjectCardContext(currentObjectId, attributes, parent);
            ObjectCardContext.AttributesValues.Add("attachments", _initialAttachments);
        }
    }
}
