/*
 * Merges several object cards into one card that shows only the attributes they all share.
 * Initialize builds one MultiCardControlItem per control of the first card. For each further card
 * it looks up a matching control and either adds it to the item as a twin or drops the item. The
 * display controls of the surviving items form ViewModelCollection. Most IObjectCard members
 * return fixed defaults, and read-only changes and validation subscriptions are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;
using ArrayUtils = Welletec.Pilot.DataClasses.Markups.ArrayUtils;

namespace Welletec.Pilot.Client.Controls.ObjectCard.MultiObjectCard
{
    public class MultiObjectCard : PropertyChangedBase, IObjectCard
    {
        private readonly IObjectCardViewModelContext _viewModelContext;
        private readonly List<global::ObjectCardViewModel> _cards;

        public MultiObjectCard(IObjectCardViewModelContext viewModelContext, List<global::ObjectCardViewModel> cards)
        {
            _viewModelContext = viewModelContext ?? throw new ArgumentNullException(nameof(viewModelContext));
            _cards = cards ?? throw new ArgumentNullException(nameof(cards));

            // Both author fields are left null on the merged card.
            CreatedBy = ModifiedBy = null;

            Initialize();
        }

        public ReadOnlyObservableCollection<ICardControlViewModel> ViewModelCollection { get; private set; }
        public string CreatedBy { get; }
        public string ModifiedBy { get; }
        public IReadOnlyDictionary<string, ObjectCardAttributeValue> Values => null;

        public bool IsChildDialogOpen => false;
        public bool IsDataChanged => false;
        public bool IsCardUpdated => false;
        public bool IsValidInput => false;
        public bool IsNewObject => false;
        public INType Type => null;
        public DateTime CreatedDate => DateTime.MinValue;
        public string CreatedAuthor => null;
        /// <summary>
        /// Handlers are neither stored nor invoked, so subscribers never receive this event.
        /// </summary>
        public event EventHandler IsValidInputChanged
        {
            add { }
            remove { }
        }

        private void Initialize()
        {
            List<MultiCardControlItem> multiItems = null;

            foreach (var card in _cards)
            {
                // The first card seeds the item list; each of its controls becomes the first twin
                // of its own item.
                if (multiItems == null)
                {
                    multiItems = new List<MultiCardControlItem>(
                        card.ViewModelCollection.Select(x =>
                        {
                            var mcci = CreateMultiCardControlItem(card, x.Attribute, x.InitAttrsSource,
                                x.Type, x.Value, x.IsReadOnly, _viewModelContext, x.EditMode);
                            mcci.AddTwin(x);
                            return mcci;
                        })
                    );

                    continue;
                }

                // Iterates a copy because items may be removed from multiItems during the loop.
                // Example: if the first card has Name and Code and a later card has only Name, the
                // Code item is dropped and the Name item ends up with two twins.
                foreach (var multiCardControlItem in multiItems.ToList())
                {
                    var twinCardViewModel = GetTwinAttributeCardViewModel(multiCardControlItem, card);
                    if (twinCardViewModel == null)
                    {
                        multiItems.Remove(multiCardControlItem);
                        continue;
                    }

                    multiCardControlItem.AddTwin(twinCardViewModel);
                    // Lets the display control react to the new twin once it has been registered.
                    multiCardControlItem.DisplayCardControl.OnTwinViewModelAddedToMultiSelection(twinCardViewModel);
                }
            }

            // With no cards, ViewModelCollection stays null and no change notification is raised.
            if (multiItems == null)
                return;

            ViewModelCollection = new ReadOnlyObservableCollection<ICardControlViewModel>(
                new ObservableCollection<ICardControlViewModel>(
                    multiItems.Select(x => x.DisplayCardControl)
                )
            );

            NotifyOfPropertyChange(nameof(ViewModelCollection));
        }

        /// <summary>
        /// Virtual so that a subclass can supply its own item type.
        /// </summary>
        protected virtual MultiCardControlItem CreateMultiCardControlItem(
            global::ObjectCardViewModel sourceObjectCard, INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource, INType type, object initValue, bool isReadOnly,
            IObjectCardViewModelContext viewModelContext, bool editMode)
        {
            return new MultiCardControlItem(sourceObjectCard, attribute, initAttrsSource, type, initValue,
                isReadOnly, viewModelContext, editMode);
        }

        /// <summary>
        /// Returns the first control in the other card whose attribute matches the item's display
        /// attribute, or null when none does, and a null result drops the item.
        /// </summary>
        protected virtual ICardControlViewModel GetTwinAttributeCardViewModel(MultiCardControlItem multiCardControlItem,
            global::ObjectCardViewModel other)
        {
            return other.ViewModelCollection.FirstOrDefault(x => IsTwins(x.Attribute, multiCardControlItem.DisplayCardControl.Attribute));
        }

        /// <summary>
        /// Attributes match only when the name, title, type, service flag, configuration and
        /// editable-for-positions list all agree; the list is compared with ArrayUtils.Equals.
        /// </summary>
        private bool IsTwins(INAttribute left, INAttribute right)
        {
            return string.Equals(left.Name, right.Name)
                && string.Equals(left.Title, right.Title)
                && left.Type == right.Type
                && left.IsService == right.IsService
                && left.Configuration == right.Configuration
                && ArrayUtils.Equals<string>(left.EditableForPositionsSource, right.EditableForPositionsSource);
        }

        /// <summary>
        /// Does nothing; the merged card's read-only state is never changed.
        /// </summary>
        public void SetIsReadOnly(bool value)
        {
        }
    }
}
