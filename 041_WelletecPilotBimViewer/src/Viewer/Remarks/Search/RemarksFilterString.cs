/*
 * Holds a remarks filter: a text filter, a phrase filter, and sets of type ids and state ids. It
 * has value equality, so two filters with the same content compare equal whatever order their ids
 * arrived in.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search
{
    public class RemarksFilterString
    {
        public string FilterString { get; }

        public string PhrasesFilterString { get; }
        
        public ReadOnlyHashSet<Guid> StatesIds { get; }

        public ReadOnlyHashSet<int> TypeIds { get; }

        public RemarksFilterString(string filterString, string phrasesFilterString, int[] typeIds, Guid[] statesIds)
        {
            // Nulls become empty strings and empty sets, so Equals and GetHashCode never
            // dereference null.
            FilterString = filterString ?? string.Empty;
            PhrasesFilterString = phrasesFilterString ?? string.Empty;
            TypeIds = new ReadOnlyHashSet<int>(typeIds ?? Array.Empty<int>());
            StatesIds = new ReadOnlyHashSet<Guid>(statesIds ?? Array.Empty<Guid>());
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses only the two strings; filters that are Equal share those strings
                // and so still get equal hashes. unchecked lets the multiply by 397 wrap on
                // overflow instead of throwing.
                return (FilterString.GetHashCode() * 397) ^ PhrasesFilterString.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as RemarksFilterString;
            return other is not null
                   && other.FilterString == FilterString
                   && other.PhrasesFilterString == PhrasesFilterString
                   && other.TypeIds.SequenceEqualIgnoreOrder(TypeIds)
                   && other.StatesIds.SequenceEqualIgnoreOrder(StatesIds);
        }
    }
}
