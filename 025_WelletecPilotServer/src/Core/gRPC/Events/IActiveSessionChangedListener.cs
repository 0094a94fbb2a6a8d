/*
 * Declares a callback for a session record, with isOpened telling opening from closing.
 */
using Welletec.Pilot.Server.Core.gRPC.Sessions.Client;

namespace Welletec.Pilot.Server.Core.gRPC.Events
{
    public interface IActiveSessionChangedListener
    {
        void OnActiveSessionChanged(SessionRecord session, bool isOpened);
    }
}
