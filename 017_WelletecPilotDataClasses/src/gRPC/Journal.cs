/*
 * Contracts for reading two journals. The user journal is read per database and returns
 * DUserAction items. The admin journal takes no database and returns DAdminAction items. Both
 * requests wrap an existing journal request type.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    #region User journal

    [ProtoContract]
    public sealed class DUserJournalRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public JournalRequest JournalRequest { get; set; }
    }

    [ProtoContract]
    public sealed class DUserJournalResponse
    {
        /// <summary>
        /// Starts empty, so a new response never holds a null list.
        /// </summary>
        [ProtoMember(1)]
        public List<DUserAction> Items { get; set; } = new List<DUserAction>();
    }

    #endregion

    #region Admin journal

    [ProtoContract]
    public sealed class DAdminJournalRequest
    {
        [ProtoMember(1)]
        public AdminJournalRequest JournalRequest { get; set; }
    }

    [ProtoContract]
    public sealed class DAdminJournalResponse
    {
        [ProtoMember(1)]
        public List<DAdminAction> Items { get; set; } = new List<DAdminAction>();
    }

    #endregion
}
