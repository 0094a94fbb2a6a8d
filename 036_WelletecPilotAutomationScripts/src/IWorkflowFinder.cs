/*
 * Finds the workflow object for a task from the source changes and metadata, reporting through the
 * out kind whether it was None, Created or Changed.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.AutomationScripts
{
    public interface IWorkflowFinder
    {
        INObject FindWorkflow(INObject task, IEnumerable<INChange> sourceChanges, INMetadata metadata, out WorkflowFindActionKind kind);
    }

    public enum WorkflowFindActionKind
    {
        None,
        Created,
        Changed
    }
}
