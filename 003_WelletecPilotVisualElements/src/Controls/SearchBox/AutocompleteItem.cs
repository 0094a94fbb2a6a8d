/*
 * Autocomplete suggestions identified and compared only by their display text; the keyword
 * subclass adds a hint, an optional tooltip and a deleted flag, none of which affect equality or
 * hashing.
 */
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox
{
    public class AutocompleteItem : PropertyChangedBase
    {
        private readonly string _displayValue;
        public AutocompleteItem(string displayValue)
        {
            _displayValue = displayValue;
        }

        public string DisplayValue => _displayValue;

        /// <summary>
        /// Two items are equal when their display text matches, even across the base and keyword
        /// types, so hint, tooltip and IsDeleted never make items distinct.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as AutocompleteItem;
            return item != null && item.DisplayValue == DisplayValue;
        }

        public override int GetHashCode()
        {
            // Hashes only the display text, matching Equals; a null display value throws here.
            return DisplayValue.GetHashCode();
        }
    }

    class KeywordAutocompleteItem : AutocompleteItem
    {
        /// <summary>
        /// Delegates with a null tooltip.
        /// </summary>
        public KeywordAutocompleteItem(string displayValue, string hint, bool isDeleted) :
            this(displayValue, hint, null, isDeleted)
        {
        }

        public KeywordAutocompleteItem(string displayValue, string hint, string tooltip, bool isDeleted)
            : base(displayValue)
        {
            Hint = hint;
            Tooltip = tooltip;
            IsDeleted = isDeleted;
        }

        public string Hint { get; }

        public string Tooltip { get; }

        public bool IsDeleted { get; }
    }
}
