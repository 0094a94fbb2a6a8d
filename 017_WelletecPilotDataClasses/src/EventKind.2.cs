/*
 * Protobuf-contract event kinds, numbered explicitly from 1 to 28 with no gaps, so a stored value
 * keeps its meaning even if members are reordered in source; zero matches no member, and a new
 * kind needs a value not yet taken.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum EventKind
    {
        Creation = 1,
        FileChanging = 2,
        AttributeChanging = 3,
        RelationChanging = 4,
        Moving = 5,
        AddingAccess = 6,
        SecretStatusChanging = 7,
        AnnotationChanging = 8,
        SigningChanging = 9,
        TaskStateChanging = 10,
        Freezing = 11,
        MovingToRecycleBin = 12,
        RestoringFromRecycleBin = 13,
        PermanentDeletion = 14,
        GraphicalLayerChanging = 15,
        Subscription = 16,
        LockingStateChanging = 17,
        LicenseConsuming = 18,
        PositionChanging = 19,
        ServerRejected = 20,
        LicenseReleasing = 21,
        AuthenticatorError = 22,
        SnapshotsDeletion = 23,
        Unfreezing = 24,
        RemovingAccess = 25,
        FileRead = 26,
        MetadataChanged = 27,
        PersonChanged = 28
    }
}
