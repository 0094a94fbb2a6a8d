/*
 * Contracts for reading and editing the people and organisation units of one database. Both list
 * requests pass the last change marker the caller knows. DPersonChange pairs the old and new
 * person with an optional password change.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{

    #region People

    [ProtoContract]
    public sealed class DDatabasePeopleRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        /// <summary>
        /// A 64-bit change marker that decodes as 0 when the caller leaves it unset.
        /// </summary>
        [ProtoMember(2)]
        public long LastKnownChange { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabaseOrganisationUnitsRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public long LastKnownChange { get; set; }
    }

    [ProtoContract]
    public sealed class DPersonCreateRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public DPerson Person { get; set; }

        [ProtoMember(3)]
        public string Password { get; set; }
    }

    [ProtoContract]
    public sealed class DPersonChange
    {
        [ProtoMember(1)]
        public DPerson Old { get; set; }

        [ProtoMember(2)]
        public DPerson New { get; set; }

        /// <summary>
        /// Readers check this flag instead of inferring a password change from NewPassword being
        /// empty or null.
        /// </summary>
        [ProtoMember(3)]
        public bool IsPasswordChanged { get; set; }

        [ProtoMember(4)]
        public string NewPassword { get; set; }
    }

    #endregion
}
