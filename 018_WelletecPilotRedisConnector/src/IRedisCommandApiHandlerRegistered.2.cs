/*
 * Callback contract that receives the name of a registered server command handler.
 */
namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisCommandApiHandlerRegistered
    {
        void OnServerCommandHandlerRegistered(string commandName);
    }
}
