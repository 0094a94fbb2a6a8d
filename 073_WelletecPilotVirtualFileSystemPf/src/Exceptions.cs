/*
 * Defines three serializable exceptions that PfmMounter.InitPfm throws while preparing a mount.
 * One signals that stale mount folders could not be cleared, and two map install-check results
 * from the Pfm library. Each type has the usual four constructors, including the protected one
 * that deserialization calls.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    /// <summary>
    /// Thrown when RemoveOldMountPoints does not report success. Because RunSafe swallows
    /// exceptions, this includes the case where the cleanup threw.
    /// </summary>
    [Serializable]
    public class MountingPointsClearException : Exception
    {
        public MountingPointsClearException()
        {
        }

        public MountingPointsClearException(string message) : base(message)
        {
        }

        public MountingPointsClearException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MountingPointsClearException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown when Pfm.InstallCheck returns 3.
    /// </summary>
    [Serializable]
    public class PfmIsNotInstalledException : Exception
    {
        public PfmIsNotInstalledException()
        {
        }

        public PfmIsNotInstalledException(string message) : base(message)
        {
        }

        public PfmIsNotInstalledException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PfmIsNotInstalledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown when Pfm.InstallCheck returns 2.
    /// </summary>
    [Serializable]
    public class PfmIsOutdatedException : Exception
    {
        public PfmIsOutdatedException()
        {
        }

        public PfmIsOutdatedException(string message) : base(message)
        {
        }

        public PfmIsOutdatedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PfmIsOutdatedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
