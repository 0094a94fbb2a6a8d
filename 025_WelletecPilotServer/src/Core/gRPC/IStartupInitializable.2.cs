/*
 * Marks components that have a single asynchronous initialization step, named for startup.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.gRPC
{
    public interface IStartupInitializable
    {
        Task InitializeAsync();
    }
}
