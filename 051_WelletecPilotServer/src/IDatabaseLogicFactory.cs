/*
 * Creates an IDatabaseLogic bound to the given IDatabase.
 */
namespace Welletec.Pilot.Server
{
    public interface IDatabaseLogicFactory
    {
        IDatabaseLogic Create(IDatabase database);
    }
}
