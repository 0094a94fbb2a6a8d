/*
 * Produces a name from a desired name and a conflict index.
 */
namespace Welletec.Pilot.Client.ProjectFiles
{
    interface IResolveConflictStrategy
    {
        string ResolveName(int conflictIndex, string desiredName);
    }
}
