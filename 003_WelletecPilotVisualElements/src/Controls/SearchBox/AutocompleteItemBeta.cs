/*
 * Derives from AutocompleteItem without adding members, and its constructor just hands the display
 * value to the base constructor.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox
{
    // класс поисковой записи
    public class AutocompleteItemBeta : AutocompleteItem
    {
        public AutocompleteItemBeta(string displayValue) : base(displayValue)
        {
        }
    }
}
