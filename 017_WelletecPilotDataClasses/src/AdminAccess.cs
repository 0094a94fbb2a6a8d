/*
 * Flag set of administrative permissions serialized as a protobuf contract; each permission owns
 * one bit, from 1 up to 1 << 14, and callers combine them with bitwise OR.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [Flags]
    public enum AdminAccess
    {
        None = 0,
        ManageAdministrators = 1,
        ManageLicenses = 1 << 1,
        ViewAdminJournal = 1 << 2,
        ViewActiveSessions = 1 << 3,
        TerminateSessions = 1 << 4,
        ManageServerSettings = 1 << 5,
        ViewDatabases = 1 << 6,
        ManageDatabases = 1 << 7,
        ViewDatabaseInfo = 1 << 8,
        ManageDatabaseInfo = 1 << 9,
        ViewConfiguration = 1 << 10,
        EditConfiguration = 1 << 11,
        ViewOrgStructure = 1 << 12,
        EditOrgStructure = 1 << 13,
        ViewUserActionJournal = 1 << 14,
        /// <summary>
        /// Full is ~0, every bit of the int set, so it also covers unnamed bits.
        /// </summary>
        Full = ~0
    }
}
