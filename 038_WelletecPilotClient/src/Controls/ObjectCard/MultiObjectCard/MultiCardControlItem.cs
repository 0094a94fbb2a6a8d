/*
 * Represents one attribute shown once across several selected object cards. A single display
 * control edits the value, and the matching controls from each card, the twins, receive it. The
 * source card creates the display control with this item as its auto-fill target, so auto-fill
 * requests fan out to every twin. Edits flow one way, from the display control's ValueChanged
 * event to each twin's Value.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.DataClasses;
using JetBrains.Annotations;

namespace Welletec.Pilot.Client.Controls.ObjectCard.MultiObjectCard
{

    public class MultiCardControlItem : IObjectCardAutoFill
    {

        [CanBeNull] public global::ObjectCardViewModel SourceObjectCard { get; }

        protected readonly List<ICardControlViewModel> _twins = new List<ICardControlViewModel>();

        public MultiCardControlItem(global::ObjectCardViewModel sourceObjectCard, INAttribute attribute, IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type, object initValue, bool isReadOnly, IObjectCardViewModelContext viewModelContext, bool editMode)
        {
            SourceObjectCard = sourceObjectCard;

            DisplayCardControl = SourceObjectCard.CreateCardControlViewModel(attribute, initAttrsSource, type, initValue,
                editMode, isReadOnly, default(InheritedAttributeInfo), viewModelContext, this);
            DisplayCardControl.ValueChanged += DisplayCardControlValueChanged;
        }

        private void DisplayCardControlValueChanged(object sender, ValueChangedEventArgs e)
        {
            foreach (var item in _twins)
            {
                item.Value = e.NewValue;
            }
        }

        public CardControlViewModel DisplayCardControl { get; }

        public IReadOnlyList<ICardControlViewModel> Twins => _twins;

        public void AddTwin(ICardControlViewModel newTwin)
        {
            _twins.Add(newTwin);
            // Compares every twin against the first one after each addition. Once any of them
            // differ, the display value is cleared without raising change notifications and a hint
            // says that the values differ.
            if (_twins.Any(x => !HasSameValue(x.Value, _twins[0].Value)))
            {
                DisplayCardControl.SetValueSilently(default(string));
                DisplayCardControl.HintMessage = Properties.Resources.ObjectCardValuesDiffer;
            }
        }

        private bool HasSameValue(object x, object y)
        {
            // Integer sequences are compared element by element, so two separate arrays {1, 2} and
            // {1, 2} count as the same; all other values use Equals.
            var xSequence = x as IEnumerable<int>;
            var ySequence = y as IEnumerable<int>;
            if (ySequence != null && xSequence != null)
                return xSequence.SequenceEqual(ySequence);

            return Equals(x, y);
        }

        public void SetAutoFillValue(string attributeName, object value)
        {
            foreach (var viewModel in _twins)
            {
                viewModel.AutoFill.SetAutoFillValue(attributeName, value);
            }
        }

        /// <summary>
        /// Clearing is not forwarded to the twins; this call does nothing.
        /// </summary>
        public void ClearAutoFillValue(string attribute) { }
    }
}
