/*
 * Declares a single asynchronous initialization step for components run at startup.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.gRPC
{
    public interface IStartupInitializable
    {
        Task InitializeAsync();
    }
}
