/*
 * Signals that a destination archive already holds a file at the same path with different
 * contents, as the copy strategies detect by comparing MD5 hashes.
 */
using System;
using System.Runtime.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.FileArchiveChecker.Exceptions
{
    [Serializable]
    public class FileConflictException : PilotServerException
    {
        public FileConflictException()
        {
        }

        public FileConflictException(string message) : base(message)
        {
        }

        protected FileConflictException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
