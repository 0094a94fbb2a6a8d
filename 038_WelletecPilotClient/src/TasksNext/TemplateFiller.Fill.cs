using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// Filling a new task or workflow dialog from a template (apart from the menu part, as it
    /// needs the dialogs).
    /// </summary>
    internal static partial class TemplateFiller
    {
        /// <summary>
        /// Fills a new task's card from the template's task (its attributes but the excluded ones)
        /// and attaches the template's attachments.
        /// </summary>
        public static void Fill(TemplateValue template, CreateNextTaskDialogViewModel viewModel, HashSet<string> excludedAttributes)
        {
            var root = GetRoot(template);
            if (root == null)
                return;

            FillCard(viewModel.ObjectCardViewModel, root, excludedAttributes);
            var attachments = GetAttachments(root).ToList();
            if (attachments.Any())
                viewModel.AttachmentsManager.LoadAttachments(attachments);
        }

        /// <summary>
        /// Fills a new workflow's card from the template's workflow (its attributes but the
        /// excluded ones) and attaches the template's attachments.
        /// </summary>
        public static void Fill(TemplateValue template, WorkflowDialogViewModel viewModel, HashSet<string> excludedAttributes)
        {
            var root = GetRoot(template);
            if (root == null)
                return;

            FillCard(viewModel.WorkflowCardViewModel, root, excludedAttributes);
            var attachments = GetAttachments(root).ToList();
            if (attachments.Any())
                viewModel.SetAttachments(attachments);
        }

        /// <summary>
        /// The template's own task or workflow: the new object of its type.
        /// </summary>
        private static DObject GetRoot(TemplateValue template)
        {
            return template.Changes.FirstOrDefault(x => x.New != null && x.New.TypeId == template.TypeId)?.New;
        }

        private static void FillCard(ObjectCardViewModel card, DObject item, HashSet<string> excludedAttributes)
        {
            foreach (var attribute in item.Attributes)
            {
                if (excludedAttributes.Contains(attribute.Key))
                    continue;

                card.SetAutoFillValue(attribute.Key, attribute.Value?.Value);
            }
            card.OnFinalizeFillingFromTemplate(item);
        }
    }
}
