/*
 * Provides combobox entries. The non-generic base keeps the shown text and a hint, and the generic
 * subclass adds a typed value such as a Guid.
 */
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public class ComboboxOption<T> : ComboboxOption
    {
        public T Value { get; }

        public ComboboxOption(string displayName, T value)
            : base(displayName)
        {
            this.Value = value;
        }
    }

    public class ComboboxOption : PropertyChangedBase
    {
        public ComboboxOption(string displayName)
        {
            this.DisplayName = displayName;
            // The hint starts equal to the display name and can be replaced later through its
            // setter.
            this.Hint = displayName;
        }

        public string DisplayName { get; }
        public string Hint { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
