using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// What the client needs to tell the user about a refused change.
    /// </summary>
    public interface IChangeObjectExceptionInfo
    {
        string Message { get; }
        Guid ObjectId { get; }
        Guid ChangesetIdentity { get; }
        ChangeObjectErrorKind ErrorKind { get; }
        string CustomMessage { get; }
    }
}
