/*
 * Try-pattern factory that builds an API object by interface name from a service container.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IServerApiFactory
    {
        bool TryCreate(string interfaceName, IServerApiServiceContainer container, out object api);
    }
}
