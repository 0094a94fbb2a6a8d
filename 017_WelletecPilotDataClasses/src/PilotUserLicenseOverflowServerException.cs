/*
 * A serializable license exception that can carry the list of sessions current when it was raised,
 * alongside the usual message, inner-exception and serialization constructors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    [Serializable]
    public class PilotUserLicenseOverflowServerException : ServerLicenseException
    {
        public PilotUserLicenseOverflowServerException()
        {
            
        }

        /// <summary>
        /// Keeps the given list reference as it is, so a null argument leaves CurrentSessions null.
        /// </summary>
        public PilotUserLicenseOverflowServerException(List<SelfIdentity> currentSessions)
        {
            CurrentSessions = currentSessions;
        }
       
        public PilotUserLicenseOverflowServerException(string message) : base(message) { }
        public PilotUserLicenseOverflowServerException(string message, Exception inner) : base(message, inner) { }
        public PilotUserLicenseOverflowServerException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
        /// <summary>
        /// Only the list constructor sets this; every other constructor leaves it null.
        /// </summary>
        public List<SelfIdentity> CurrentSessions { get; private set; }
    }
}
