using Welletec.Pilot.Server.Rules;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// The server's one store of event rules: the active rules of each database and the client
    /// callbacks registered for them.
    /// </summary>
    public interface IRulesCollection : IRulesContainer, IEventCallbackContainer
    {
    }
}
