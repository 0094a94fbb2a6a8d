/*
 * Contract for a container that registers service instances and resolves them by type.
 */
namespace Welletec.Pilot.Server.Extensions
{
    public interface IServerExportsContainer : System.IDisposable
    {
        object Resolve(System.Type t);
        void Register<T>(T service);
    }
}
