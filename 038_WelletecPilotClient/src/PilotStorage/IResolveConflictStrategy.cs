/*
 * Contract for choosing a name when a desired name conflicts, given the index of the conflict.
 */
namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IResolveConflictStrategy
    {
        string ResolveName(int conflictIndex, string desiredName);
    }
}
