using System;

namespace Welletec.Pilot.Server.Api
{
    /// <summary>
    /// Represents the listener for interruption of connection to server.
    /// </summary>
    public interface IConnectionLostListener
    {
        /// <summary>
        /// Indicates that connection to server is lost.
        /// </summary>
        void ConnectionLost(Exception ex = null);       
    }
}
