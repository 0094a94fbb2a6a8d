/*
 * Serializable sort setting, a property name plus a direction, with value equality so that two
 * states with the same name and direction compare equal.
 */
using System;
using System.ComponentModel;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class SortStateS
    {
        public string PropertyName { get; set; }
        
        public ListSortDirection SortDirection { get; set; }

        public SortStateS()
        {   
        }

        public SortStateS(string propertyName, ListSortDirection sortDirection)
        {
            this.PropertyName = propertyName;
            this.SortDirection = sortDirection;
        }

        protected bool Equals(SortStateS other)
        {
            // Names are compared ordinally and case-sensitively, and two null names count as
            // equal.
            return string.Equals(this.PropertyName, other.PropertyName) && this.SortDirection == other.SortDirection;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The types must match exactly, so a subclass instance never equals a SortStateS with
            // the same fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SortStateS) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name contributes 0, so a Descending state with a null name hashes to 1;
                // unchecked lets the multiplication by 397 wrap instead of throwing.
                return ((this.PropertyName != null ? this.PropertyName.GetHashCode() : 0) * 397) ^ (int) this.SortDirection;
            }
        }
    }
}
