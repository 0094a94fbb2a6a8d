/*
 * Immutable value that identifies one model search hit by two Guids, an element id and a model
 * part id. Equality and hashing use both Guids, so results can be deduplicated in sets or used as
 * dictionary keys.
 */
using System;

namespace Welletec.Pilot.Bim.Search.SDK
{
    public readonly struct ModelSearchResult
    {
        /// <summary>
        /// The elementId argument is stored in GlobalIdReadable.
        /// </summary>
        public ModelSearchResult(Guid elementId, Guid modelPartId)
        {
            GlobalIdReadable = elementId;
            ModelPartId = modelPartId;
        }
        
        public Guid GlobalIdReadable { get; }
        
        public Guid ModelPartId { get; }

        public static bool operator ==(ModelSearchResult a, ModelSearchResult b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ModelSearchResult a, ModelSearchResult b)
        {
            return !(a == b);
        }

        public bool Equals(ModelSearchResult other)
        {
            return GlobalIdReadable.Equals(other.GlobalIdReadable) && ModelPartId.Equals(other.ModelPartId);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ModelSearchResult))
                return false;

            var modelSearchResult = (ModelSearchResult)obj;
            return Equals(modelSearchResult);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the first hash by 397 before the XOR keeps a swapped pair of Guids
                // from hashing alike, and unchecked lets the product wrap instead of throwing.
                return (GlobalIdReadable.GetHashCode()*397) ^ ModelPartId.GetHashCode();
            }
        }
    }
}
