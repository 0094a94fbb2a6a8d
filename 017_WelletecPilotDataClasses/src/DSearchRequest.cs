/*
 * Describes a protobuf-serialized search: the query text, kind, result limit, sort order, extra
 * context strings and a type filter. Both constructors leave the two lists non-null. Equals
 * compares all six members, comparing the lists in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DSearchRequest
    {
        public DSearchRequest()
        {
            // The lists have no setter, so the instances set in a constructor are the only ones
            // the object ever has. A default request allows 250 results.
            SortDefinitions = new List<DSortDefinition>();
            ContextSearchStrings = new List<string>();
            MaxResults = 250;
        }

        public DSearchRequest(
            string searchString, 
            SearchKind searchKind, 
            int maxResults, 
            List<DSortDefinition> sortDefinitions,
            List<string> contextSearchStrings,
            string typeFilter)
        {
            SearchString = searchString;
            SearchKind = searchKind;
            // Unlike the parameterless constructor, this one applies no default limit, so the
            // caller's value is kept as is, zero included.
            MaxResults = maxResults;
            // Null lists from the caller become empty ones, so Equals and GetHashCode can iterate
            // without null checks. Non-null lists are stored as given, not copied, so later
            // changes by the caller show up here.
            SortDefinitions = sortDefinitions ?? new List<DSortDefinition>();
            ContextSearchStrings = contextSearchStrings ?? new List<string>();
            TypeFilter = typeFilter;
        }

        #region ProtoMember's

        [ProtoMember(1)]
        public string SearchString { get; set; }

        [ProtoMember(2)]
        public SearchKind SearchKind { get; set; }

        [ProtoMember(3)]
        public int MaxResults { get; set; }

        [ProtoMember(4)]
        public List<DSortDefinition> SortDefinitions { get; }

        [ProtoMember(5)]
        public List<string> ContextSearchStrings { get; }

        [ProtoMember(6)]
        public string TypeFilter { get; set; }

        #endregion

        protected bool Equals(DSearchRequest other)
        {
            return 
                string.Equals(SearchString, other.SearchString) &&
                SearchKind == other.SearchKind &&
                MaxResults == other.MaxResults &&
                SortDefinitions.SequenceEqual(other.SortDefinitions) &&
                TypeFilter == other.TypeFilter &&
                ContextSearchStrings.SequenceEqual(other.ContextSearchStrings);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DSearchRequest) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (SearchString != null ? SearchString.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)SearchKind;
                hashCode = (hashCode * 397) ^ MaxResults;
                // Each item is mixed in turn, so the hash depends on order, matching SequenceEqual
                // in Equals. Null items contribute 0.
                foreach (var sortDefinition in SortDefinitions)
                    hashCode = (hashCode * 397) ^ (sortDefinition != null ? sortDefinition.GetHashCode() : 0);
                foreach( var contextSearchString in ContextSearchStrings)
                    hashCode = (hashCode * 397) ^ (contextSearchString != null ? contextSearchString.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (TypeFilter?.GetHashCode()) ?? 0;
                return hashCode;
            }
        }
    }
}
