/*
 * An exception type that carries an optional message, which can also be built from a format string
 * and arguments.
 */
using System;

namespace Welletec.Pilot.Server.Api
{
    [Serializable]
    public class ForceOfflineException : Exception
    {
        public ForceOfflineException()
        {
            
        }

        public ForceOfflineException(string message) : base(message)
        {
            
        }

        /// <summary>
        /// The message is formatted before the base constructor runs, so a malformed format string
        /// throws FormatException instead.
        /// </summary>
        public ForceOfflineException(string message, params object[] args) : base(string.Format(message, args))
        {
            
        }
    }
}
