/*
 * Wraps an MAttribute and its database context as a bindable row that raises a change notice when
 * the attribute is replaced. Instances sort by the attribute's DisplaySortOrder, and two instances
 * are equal only when they are the same object.
 */
using System;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    internal class AttributeToDisplay : PropertyChangedBase, IComparable<AttributeToDisplay>, IComparable
    {
        public AttributeToDisplay(MAttribute attribute, IDatabaseContext databaseContext)
        {
            DatabaseContext = databaseContext;
            // A null attribute is replaced by a new one with ShowInTree set to true, so Attribute
            // is never null right after construction.
            Attribute = attribute ?? new MAttribute { ShowInTree = true };
        }

        public IDatabaseContext DatabaseContext { get; }

        private MAttribute _attribute;

        public MAttribute Attribute
        {
            get { return _attribute; }
            set
            {
                _attribute = value;
                NotifyOfPropertyChange(nameof(Attribute));
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as AttributeToDisplay;
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return Attribute.Name.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            var at = obj as AttributeToDisplay;
            if (at == null)
            {
                // Null and objects that are not AttributeToDisplay compare as equal.
                return 0;
            }
            return CompareTo(at);
        }

        public int CompareTo(AttributeToDisplay other)
        {
            return Attribute.DisplaySortOrder.CompareTo(other.Attribute.DisplaySortOrder);
        }
    }
}
