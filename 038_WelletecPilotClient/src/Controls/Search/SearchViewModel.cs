/*
 * Defines two small search types. AttributeGroup pairs an attribute name and a term occurrence
 * with the query builder that goes with them. Its equality and hash code use only the name and the
 * occurrence, so it can serve as a grouping key. UserStateSearchItem wraps a user state with a
 * tooltip that can be set after construction.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using NodaTime;

namespace Welletec.Pilot.Client.Controls.Search
{
    class AttributeGroup
    {
        public AttributeGroup(string attributeName, TermOccur occur, IQueryBuilder queryBuilder)
        {
            AttributeName = attributeName;
            Occur = occur;
            QueryBuilder = queryBuilder;
        }

        public string AttributeName { get; }

        public TermOccur Occur { get; }

        public IQueryBuilder QueryBuilder { get; }

        /// <summary>
        /// Two groups with different query builders still compare equal, so groups for the same
        /// name and occurrence collapse into one when used as keys.
        /// </summary>
        protected bool Equals(AttributeGroup other)
        {
            return AttributeName == other.AttributeName && Occur == other.Occur;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This compares exact types rather than using "is", so an instance of a subclass never
            // equals an instance of the base class.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AttributeGroup) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // This must stay in step with Equals by hashing the same two fields. A null name
                // contributes 0, and unchecked lets the multiplication wrap on overflow instead of
                // throwing.
                return ((AttributeName != null ? AttributeName.GetHashCode() : 0) * 397) ^ (int) Occur;
            }
        }
    }

    public class UserStateSearchItem
    {
        public INUserState State { get; }
        public string Tooltip { get; set; }

        public UserStateSearchItem(INUserState state)
        {
            State = state;
        }
    }
}
