/*
 * Unconstrained generic service lookup passed to IServerApiFactory.TryCreate when it creates APIs.
 */
namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IServerApiServiceContainer
    {
        T GetService<T>();
    }
}
