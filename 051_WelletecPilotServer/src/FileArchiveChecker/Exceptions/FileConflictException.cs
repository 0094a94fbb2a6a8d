/*
 * Exception raised when a copy target already holds a different file under the same name; its
 * constructors only forward to PilotServerException.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Server.FileArchiveChecker.Exceptions;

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
