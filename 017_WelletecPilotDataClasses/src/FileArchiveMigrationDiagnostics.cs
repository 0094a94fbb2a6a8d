/*
 * Protobuf-contract diagnostic codes for archive migration, with NoDiag as zero and three mismatch
 * kinds.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum FileArchiveMigrationDiagnostics
    {
        NoDiag = 0,
        VersionMismatch = 1,
        DateIntervalMismatch = 2,
        FileExtensionMismatch = 3,
    }
}
