using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// The task, workflow and stage types of the metadata: types named "task_...", "workflow_..."
    /// and "stage_...", with the task root type ("root_tasks") above them.
    /// </summary>
    public interface ITaskTypesService
    {
        INType RootType { get; }
        List<INType> RootTaskTypes { get; }
        List<INType> RootWorkflowTypes { get; }
        List<INType> AllTaskTypes { get; }
        List<INType> TaskRootChildTypes { get; }
        List<INType> AllWorkflowTypes { get; }
        INType GetStageType(INType workflowType);
        IEnumerable<INType> GetStageTaskTypes(INType stageType);
        IEnumerable<INType> GetSubTaskTypes(INType type);
        IEnumerable<INType> GetSubWorkflowTypes(INType type);
    }
}
