/*
 * Defines a license exception that can carry the user sessions that were active when it was
 * raised; only the session-list constructor fills that list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.JsonConverter
{
    [Serializable]
    public class PilotUserLicenseOverflowException : LicenseException
    {
        public PilotUserLicenseOverflowException()
        {
        }

        /// <summary>
        /// Stores the caller's list reference as is, so later changes to that list show through
        /// CurrentSessions.
        /// </summary>
        public PilotUserLicenseOverflowException(List<UserSession> currentSessions)
        {
            this.CurrentSessions = currentSessions;
        }

        public PilotUserLicenseOverflowException(string message) : base(message)
        {
        }

        public PilotUserLicenseOverflowException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Stays null when any other constructor is used.
        /// </summary>
        public List<UserSession> CurrentSessions { get; private set; }
    }
}
