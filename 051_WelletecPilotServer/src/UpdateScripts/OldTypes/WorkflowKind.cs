/*
 * Three workflow kinds with implicit values: Regular is 0, Agreement 1 and Review 2.
 */
namespace Welletec.Pilot.Server.UpdateScripts.OldTypes;

public enum WorkflowKind
{
    Regular,
    Agreement,
    Review
};
