/*
 * Describes a signer slot by position, role and related task, and supplies an equality comparer
 * for deduplicating such slots. The comparer ignores SignatureRequestId, so two signers that
 * differ only in request id count as equal.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Newtonsoft.Json;

namespace Welletec.Pilot.AutomationScripts
{
    public class PositionSigner
    {
        public PositionSigner(int positionId, string role, Guid relatedTaskId = default(Guid), Guid? signatureRequestId = null)
        {
            PositionId = positionId;
            Role = role;
            RelatedTaskId = relatedTaskId;
            // A null signatureRequestId is replaced by the result of SignatureUtils.NewSpotId().
            SignatureRequestId = signatureRequestId ?? SignatureUtils.NewSpotId();
        }

        public int PositionId { get; }
        public string Role { get; }
        public Guid RelatedTaskId { get; }
        public Guid SignatureRequestId { get; }
    }

    public class PositionSignerComparer : IEqualityComparer<PositionSigner>
    {
        public bool Equals(PositionSigner x, PositionSigner y)
        {
            // Any null argument, even both, compares unequal.
            if (x == null)
                return false;
            if (y == null)
                return false;
            return x.PositionId == y.PositionId && x.Role == y.Role && x.RelatedTaskId.Equals(y.RelatedTaskId);
        }

        public int GetHashCode(PositionSigner obj)
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing; for
            // PositionId 2 and a null Role, the first step gives (2 * 397) ^ 0 = 794.
            unchecked
            {
                var hashCode = obj.PositionId;
                hashCode = (hashCode * 397) ^ (obj.Role != null ? obj.Role.GetHashCode() : 0);
                // The hash covers exactly the three fields Equals compares, so equal signers
                // always hash alike.
                hashCode = (hashCode * 397) ^ obj.RelatedTaskId.GetHashCode();
                return hashCode;
            }
        }
    }
}
