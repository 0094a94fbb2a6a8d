/*
 * Declares two exception types that carry nothing beyond a message and an inner exception. Only
 * their type names tell a missing Pfm from an outdated one, so callers can catch each one
 * separately.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Client.ProjectFiles
{
    [Serializable]
    public class PfmIsNotInstalledException : Exception
    {
        public PfmIsNotInstalledException() { }
        public PfmIsNotInstalledException(string message) : base(message) { }
        public PfmIsNotInstalledException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization constructor needed for the [Serializable] pattern; it restores the
        /// message and inner exception through the Exception base.
        /// </summary>
        protected PfmIsNotInstalledException(
          System.Runtime.Serialization.SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }


    [Serializable]
    public class PfmIsOutdatedException : Exception
    {
        public PfmIsOutdatedException() { }
        public PfmIsOutdatedException(string message) : base(message) { }
        public PfmIsOutdatedException(string message, Exception inner) : base(message, inner) { }
        protected PfmIsOutdatedException(
          System.Runtime.Serialization.SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
