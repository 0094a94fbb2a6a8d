/*
 * Wraps a predicate over task templates; it is built only through the static factories because the
 * constructor is private, and Matches runs it on one template.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public class TaskTemplateFilter
    {
        readonly Predicate<TaskTemplate> _predicate;

        public static TaskTemplateFilter ByAttachments(IEnumerable<IObject> objects, Func<IObject, bool> canShow)
        {
            // The captured objects sequence is enumerated again on every Matches call.
            return new TaskTemplateFilter(t =>
            {
                foreach (var obj in objects)
                {
                    // Only agreement workflows restrict attachments: each object must have a
                    // user-kind type and pass canShow. Other workflow kinds, and an empty object
                    // list, always match.
                    switch (t.Workflow.Kind)
                    {
                        case WorkflowKind.Agreement:
                            if (obj.Type.Kind != TypeKind.User)
                                return false;
                            if (!canShow(obj))
                                return false;
                            break;
                    }
                }
                return true;
            });
        }

        public static TaskTemplateFilter RegularOnly()
        {
            return new TaskTemplateFilter(t =>
                t.Workflow.Kind == WorkflowKind.Regular);
        }

        public static TaskTemplateFilter AllExceptAgreement()
        {
            // Keeps every workflow kind except agreement, whereas RegularOnly admits regular
            // workflows alone.
            return new TaskTemplateFilter(t =>
                t.Workflow.Kind != WorkflowKind.Agreement);
        }

        private TaskTemplateFilter(Predicate<TaskTemplate> predicate)
        {
            _predicate = predicate;
        }

        public bool Matches(TaskTemplate template)
        {
            return _predicate(template);
        }
    }
}
