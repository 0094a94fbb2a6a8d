using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Receives the command to close a user session, wherever in the cluster the session is held.
    /// </summary>
    public interface ISessionReleaseCommandListener
    {
        /// <summary>
        /// A node that does not hold the session does nothing.
        /// </summary>
        Task ReleaseSessionAsync(Guid sessionId);
    }
}
