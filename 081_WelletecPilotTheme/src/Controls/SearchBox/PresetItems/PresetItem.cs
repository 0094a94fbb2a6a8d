/*
 * Describes the values offered to the user in a search box, with PresetItem as the plain
 * implementation whose text shows through ToString.
 */
namespace Welletec.Pilot.Theme.Controls.SearchBox.PresetItems
{
    /// <summary>
    /// A value offered for an argument token (or an item of an autocomplete list).
    /// </summary>
    public interface IPresetItem
    {
        string Id { get; }

        string DisplayValue { get; }

        string Hint { get; }

        string Tooltip { get; }

        bool IsDefault { get; }

        bool IsDeleted { get; }
    }

    public class PresetItem : IPresetItem
    {
        /// <summary>
        /// The argument order puts tooltip before hint. By default an item is default and not
        /// deleted; only Tooltip and Sort can change after construction.
        /// </summary>
        public PresetItem(string id, string displayValue, string tooltip = null, string hint = null, bool isDefault = true, bool isDeleted = false)
        {
            Id = id;
            DisplayValue = displayValue;
            Hint = hint;
            Tooltip = tooltip;
            IsDefault = isDefault;
            IsDeleted = isDeleted;
        }

        public string Id { get; }

        public string DisplayValue { get; }

        public string Hint { get; }

        public string Tooltip { get; set; }

        public bool IsDefault { get; }

        public bool IsDeleted { get; }

        /// <summary>
        /// Only on the class, not the interface, so code holding an IPresetItem cannot read it.
        /// </summary>
        public int Sort { get; set; }

        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
