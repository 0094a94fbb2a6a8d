/*
 * Exception type that takes no message, a plain message, or a composite format string that
 * String.Format fills from args.
 */
using System;

namespace Welletec.Pilot.LocalStorage
{
    [Serializable]
    public class ForceOfflineException: Exception
    {
        public ForceOfflineException() {}

        public ForceOfflineException(string message) : base(message) { }

        public ForceOfflineException(string message, params object[] args) 
            : base(String.Format(message, args)) { }
    }
}
