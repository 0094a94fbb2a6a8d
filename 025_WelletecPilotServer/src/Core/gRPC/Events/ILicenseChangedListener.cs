/*
 * Declares an asynchronous callback invoked when the license changes.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.gRPC.Events
{
    public interface ILicenseChangedListener
    {
        Task OnLicenseChangedAsync();
    }
}
