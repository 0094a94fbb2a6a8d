/*
 * Pairs a lease with its owner record in an immutable holder; the constructor rejects null for
 * either part, so neither property is ever null.
 */
namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public sealed class ActiveLeaseRecord
    {
        public ActiveLeaseRecord(LeaseRecord lease, LeaseOwnerRecord owner)
        {
            Lease = lease ?? throw new System.ArgumentNullException(nameof(lease));
            Owner = owner ?? throw new System.ArgumentNullException(nameof(owner));
        }

        public LeaseRecord Lease { get; }

        public LeaseOwnerRecord Owner { get; }
    }
}
