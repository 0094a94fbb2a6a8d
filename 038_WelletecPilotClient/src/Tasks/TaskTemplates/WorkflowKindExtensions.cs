/*
 * Maps each of the three template workflow kinds to its task kind; any other value, such as an
 * undefined integer cast to WorkflowKind, throws ArgumentOutOfRangeException.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.TaskTemplates;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    [System.Obsolete]
    internal static class WorkflowKindExtensions
    {
        public static TaskKind ToTaskKind(this WorkflowKind kind)
        {
            switch (kind)
            {
                    case WorkflowKind.Regular: return TaskKind.Task;
                    case WorkflowKind.Agreement: return TaskKind.Agreement;
                    case WorkflowKind.Review: return TaskKind.Review;
            }

            throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
        }
    }
}
