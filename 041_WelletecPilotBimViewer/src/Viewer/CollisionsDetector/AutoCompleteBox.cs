/*
 * Gives a text box whose suggestion popup follows the caret, and a strategy that suggests IFC type
 * names for the ';'-separated segment being typed. The strategy reads and sets the box's text and
 * caret through IIfcTypesStrategyHost, which AutoCompleteBox implements. Any other host makes both
 * strategy methods throw ArgumentException. GetAutocompleteItems cuts out the segment before the
 * caret and looks it up in a trie built once from the IfcType enum. OnAutoCompleteItemAccepted
 * swaps that segment for the chosen item and moves the caret to the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.BimViewer.Data.Trie;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public class AutoCompleteBox : AutocompleteBox, IIfcTypesStrategyHost
    {
        /// <summary>
        /// Caret rectangle used to place the popup; it is recomputed on every UpdatePopup and reset
        /// to Rect.Empty when the popup closes.
        /// </summary>
        private Rect _popupPlacementRect;

        public AutoCompleteBox()
        {

        }

        private void PopupOnClosed(object sender, EventArgs e)
        {
            _popupPlacementRect = Rect.Empty;
        }

        /// <summary>
        /// Popup exists only once the template is applied, so its size limits and Closed handler
        /// are set here rather than in the constructor.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Popup.Width = 250;
            Popup.MaxHeight = 200;
            Popup.Closed += PopupOnClosed;
            Popup.Focusable = true;
        }

        public override void UpdatePopup()
        {
            if (Popup == null)
            {
                return;
            }

            // Anchors the popup at the trailing edge of the character at the caret index, so it
            // opens beside the text being typed.
            _popupPlacementRect = GetRectFromCharacterIndex(CaretIndex, true);

            Popup.PlacementTarget = this;
            Popup.PlacementRectangle = _popupPlacementRect;
            base.UpdatePopup();
        }

        int IIfcTypesStrategyHost.CaretIndex
        {
            get => CaretIndex;
            set => CaretIndex = value;
        }

        int IIfcTypesStrategyHost.SelectionLength => SelectionLength;
    }

    class IfcTypesAutocompleteStrategy : IAutocompleteStrategy
    {
        private readonly Trie<IPresetItem> _trie;

        /// <summary>
        /// Each enum name is added twice, as written and lowercased, and both keys map to an item
        /// carrying the original name, so text typed in either form gives the properly cased name.
        /// </summary>
        public IfcTypesAutocompleteStrategy()
        {
            _trie = new Trie<IPresetItem>();
            foreach (var item in (BimUtils.IfcType[])Enum.GetValues(typeof(BimUtils.IfcType)))
            {
                var typeName = item.ToString();
                _trie.Add(typeName, new PresetItem(typeName, typeName));
                _trie.Add(typeName.ToLower(), new PresetItem(typeName, typeName));
            }
        }

        public AutocompleteItems GetAutocompleteItems(IAutocompleteStrategyHost host)
        {
            if (!(host is IIfcTypesStrategyHost ifcTypeBox))
            {
                throw new ArgumentException("ifcTypeBox");
            }

            var text = host.Text;
            // Indicator is a non-empty ';', so the fragment is always cut from the text before the
            // caret.
            if (!string.IsNullOrEmpty(Indicator) || string.IsNullOrEmpty(" "))
            {
                // For 'IfcWall; ifcdo' with the caret at the end, the last ';' is at index 7, the
                // fragment starts at 8 and trims to 'ifcdo'.
                var textToCaret = ifcTypeBox.Text.Substring(0, ifcTypeBox.CaretIndex);
                var indicatorStartIndex = textToCaret.LastIndexOf(Indicator, StringComparison.CurrentCultureIgnoreCase);
                if (indicatorStartIndex == -1)
                {
                    text = textToCaret.Trim();
                }
                else
                {
                    indicatorStartIndex = indicatorStartIndex + Indicator.Length;
                    text = textToCaret.Substring(indicatorStartIndex, textToCaret.Length - indicatorStartIndex).Trim();
                }
            }

            var foundedItems = new List<IPresetItem>();
            // An empty fragment, including one that was only spaces before trimming, gives an
            // empty list without querying the trie.
            if (!string.IsNullOrEmpty(text))
            {
                foundedItems = _trie.Retrieve(text).ToList();
            }

            return new AutocompleteItems(foundedItems, host.Text, 0);
        }

        public void OnAutoCompleteItemAccepted(IPresetItem selectedItem, IAutocompleteStrategyHost host)
        {
            if (!(host is IIfcTypesStrategyHost ifcTypeBox))
            {
                throw new ArgumentException("ifcTypeBox");
            }

            // For 'IfcWall;ifcdo;IfcSlab' with the caret at 13, the previous ';' is at 7 and the
            // next is at 13. The start becomes 8, the kept parts are 'IfcWall;' and ';IfcSlab',
            // and 'ifcdo' is replaced.
            var startTypeIndex = GetPreviousIndicatorPosition(ifcTypeBox.Text, ifcTypeBox.CaretIndex);
            var endTypeIndex = GetNextIndicatorPosition(ifcTypeBox.Text, ifcTypeBox.CaretIndex);
            // Taken before the start is moved past the ';', so it includes that character; it is
            // used only for the newline check below.
            var currentType = ifcTypeBox.Text.Substring(startTypeIndex, ifcTypeBox.CaretIndex - startTypeIndex);

            if (startTypeIndex == -1)
            {
                startTypeIndex = 0;
            }
            else if (startTypeIndex != 0)
            {
                // A start of 0 is what GetPreviousIndicatorPosition returns when it finds no ';',
                // so only a real ';' position is skipped over.
                startTypeIndex += Indicator.Length;
            }

            var startPartText = ifcTypeBox.Text.Substring(0, startTypeIndex);
            var endPartText = ifcTypeBox.Text.Substring(endTypeIndex, ifcTypeBox.Text.Length - endTypeIndex);
            var newStrBuilder = new System.Text.StringBuilder();
            newStrBuilder.Append(startPartText);
            // Whitespace between ';' and the fragment is not kept, except that one newline is put
            // back if the replaced text held one.
            if (currentType.LastIndexOf(Environment.NewLine, StringComparison.OrdinalIgnoreCase) != -1)
            {
                newStrBuilder.Append(Environment.NewLine);
            }

            newStrBuilder.Append(selectedItem.DisplayValue);
            newStrBuilder.Append(endPartText);

            ifcTypeBox.Text = newStrBuilder.ToString();
            // host and ifcTypeBox are the same object, so the caret goes to the end of the whole
            // new text, not just after the inserted name.
            ifcTypeBox.CaretIndex = host.Text.Length;
        }

        /// <summary>
        /// Compares each character only with the first character of Indicator. Returns 0, not -1,
        /// when none is found before position.
        /// </summary>
        private int GetPreviousIndicatorPosition(string text, int position)
        {
            for (var i = position - 1; i >= 0; i--)
            {
                if (text[i] == Indicator[0])
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Scans from position itself and returns text.Length when no ';' follows, which leaves the
        /// end part empty.
        /// </summary>
        private int GetNextIndicatorPosition(string text, int position)
        {
            for (var i = position; i < text.Length; i++)
            {
                if (text[i] == Indicator[0])
                {
                    return i;
                }
            }

            return text.Length;
        }

        private static readonly string Indicator = ";";
    }
}
