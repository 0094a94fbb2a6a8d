/*
 * Contracts for listing, creating, updating and deleting server administrators. Create and update
 * send a DServerAdministrator with a separate password string and reply with empty messages.
 * Delete sends only the administrator record.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    #region Admin

    [ProtoContract]
    public sealed class DServerAdministratorsRequest
    {
    }

    [ProtoContract]
    public sealed class DServerAdministratorsResponse
    {
        [ProtoMember(1)]
        public List<DServerAdministrator> Administrators { get; set; } = new List<DServerAdministrator>();
    }

    [ProtoContract]
    public sealed class DServerAdministratorCreateRequest
    {
        [ProtoMember(1)]
        public DServerAdministrator Administrator { get; set; }

        [ProtoMember(2)]
        public string Password { get; set; }
    }

    [ProtoContract]
    public sealed class DServerAdministratorCreateResponse
    {
    }

    [ProtoContract]
    public sealed class DServerAdministratorUpdateRequest
    {
        [ProtoMember(1)]
        public DServerAdministrator Administrator { get; set; }

        /// <summary>
        /// As in create, the password travels beside the record, not inside DServerAdministrator.
        /// </summary>
        [ProtoMember(2)]
        public string Password { get; set; }
    }

    [ProtoContract]
    public sealed class DServerAdministratorUpdateResponse
    {
    }

    /// <summary>
    /// Delete identifies the administrator by the whole record, not by an id field.
    /// </summary>
    [ProtoContract]
    public sealed class DServerAdministratorDeleteRequest
    {
        [ProtoMember(1)]
        public DServerAdministrator Administrator { get; set; }
    }

    #endregion
}
