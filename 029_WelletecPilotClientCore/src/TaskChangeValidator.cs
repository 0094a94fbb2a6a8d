/*
 * Decides whether a proposed edit to a workflow or a stage actually changes the stored projection,
 * so a no-op edit can be told apart from a real one. Each check loads the current object from the
 * repository and compares it with the incoming values, and nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public class TaskChangeValidator
    {
        private readonly IProjectionsRepository _repository;

        public TaskChangeValidator(IProjectionsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Returns true when the title, the description or the set of initiator attachments
        /// differs. Text is compared ignoring case, and a null input counts as empty, so null
        /// against a stored empty title is no change.
        /// </summary>
        public bool IsWorkflowUpdateValid(Guid workflowId, string wfTitle, string wfDescription, IEnumerable<Guid> attachments)
        {
            var title = wfTitle ?? string.Empty;
            var item = _repository.GetObject(workflowId);
            var description = wfDescription ?? string.Empty;

            var oldTitle = item.Source.GetTaskTitle();
            var oldDescription = item.Source.GetTaskDescription();

            return !string.Equals(oldTitle, title, StringComparison.InvariantCultureIgnoreCase) ||
                   !string.Equals(oldDescription, description, StringComparison.InvariantCultureIgnoreCase) ||
                   !IsSameInitiatorAttachments(item, attachments);
        }

        /// <summary>
        /// True only when the order differs: a stored 2 against 3 gives true, while 2 against 2
        /// gives false.
        /// </summary>
        public bool IsStageUpdateValid(Guid stageId, long stageOrder)
        {
            var item = _repository.GetObject(stageId);
            return item.Source.GetTaskStageOrder() != stageOrder;
        }

        /// <summary>
        /// Treats both lists as sets. The result is true only when no stored initiator attachment
        /// is missing from the new list and no new id is missing from the stored ones, so order and
        /// repeats do not matter.
        /// </summary>
        private bool IsSameInitiatorAttachments(IObject source, IEnumerable<Guid> actualAttachments)
        {
            var attachments = actualAttachments.ToArray();
            var initialAttachments = source.Relations
                .Where(x => x.Type == RelationType.TaskInitiatorAttachments)
                .Select(x => x.TargetId)
                .Where(x => !attachments.Contains(x))
                .ToArray();

            var hasDeleted = attachments.Where(x => !source.Relations
                .Where(a => a.Type == RelationType.TaskInitiatorAttachments)
                .Select(a => a.TargetId)
                .Contains(x)).ToArray();
            return !hasDeleted.Any() && !initialAttachments.Any();
        }
    }
}
