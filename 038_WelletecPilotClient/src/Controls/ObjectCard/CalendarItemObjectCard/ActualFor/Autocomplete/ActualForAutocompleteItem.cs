/*
 * Base for search-box entries that stand for an org unit or a person. It uses the integer id's
 * string form as the preset key and the given name as the display value.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete
{
    public abstract class ActualForAutocompleteItem : PresetItem
    {
        protected ActualForAutocompleteItem(string displayName, int id) : base(id.ToString(), displayName, null, null, true, false)
        {
            Id = id;
        }

        public int Id { get; }
        
        protected bool Equals(ActualForAutocompleteItem other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime-type check keeps an org unit entry and a person entry with the same Id
            // unequal, even though their hash codes match.
            if (obj.GetType() != GetType()) return false;
            return Equals((ActualForAutocompleteItem) obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
