using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog
{
    /// <summary>
    /// Checks a database address typed in the connection dialog and asks the server about itself.
    /// </summary>
    public interface IServerUriValidationStrategy
    {
        bool Validate(string serverUri);

        Task<PilotServerInfo> RequestPilotServerInfoAsync(string serverUri);
    }
}
