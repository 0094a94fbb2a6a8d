/*
 * Kinds of workflow: regular, agreement or review.
 */
namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public enum WorkflowKind
    {
        Regular,        // Обычное
        Agreement,      // Согласование
        Review          // Обзор
    }
}
