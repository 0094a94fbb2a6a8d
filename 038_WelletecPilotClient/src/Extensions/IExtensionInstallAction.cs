/*
 * Internal install step with Install, Uninstall and Finish operations, each cancellable through a
 * CancellationToken.
 */
using System.Threading;

namespace Welletec.Pilot.Client.Extensions
{
    internal interface IExtensionInstallAction
    {
        void Install(CancellationToken ct);
        void Uninstall(CancellationToken ct);
        void Finish(CancellationToken ct);
    }
}
