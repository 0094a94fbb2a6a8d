/*
 * Binds an attribute's value, a sequence of int position ids, to an org-unit list view model that
 * the derived class creates. Values come in through SetValue and SetValueSilently, which remove
 * the list's OrgUnitItem entries and reload them from the ids. Edits go out through the list's
 * ExecutorsCollectionChanged event to the derived handler. Two flags stop the two directions from
 * feeding each other: one marks a rebuild started here, so its collection events are ignored, and
 * the other marks a handler-driven change, so SetValue does not rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls
{
    public abstract class BaseOrgUnitCardControlViewModel<TItemsListViewModel> :
        CardControlViewModel, IChildDialogOpenOwner where TItemsListViewModel : OrgUnitsListViewModel
    {
        protected TItemsListViewModel _itemsListViewModel;
        /// <summary>
        /// True only while the derived collection-change handler runs; SetValue then stores the
        /// value but skips rebuilding the list the value came from.
        /// </summary>
        private bool _isSelfTriggeredValueChanged;
        /// <summary>
        /// True while this class clears and reloads the list, so the collection events raised by
        /// those edits are not passed on as user changes.
        /// </summary>
        private bool _isSelfTriggeredExecutorsCollectionUpdate;

        protected abstract TItemsListViewModel CreateItemsListViewModel();
        protected abstract void OnExecutorCollectionItemsCollectionChanged(object sender, System.EventArgs e);

        protected BaseOrgUnitCardControlViewModel(INAttribute attribute,
                                           IReadOnlyDictionary<string, DValue> initAttrsSource,
                                           INType type,
                                           object initValue,
                                           bool isReadOnly,
                                           InheritedAttributeInfo inheritedAttributeInfo,
                                           IObjectCardViewModelContext viewModelContext,
                                           IObjectCardAutoFill autoFill,
                                           IAttributeValueChangedNotifier attributeValueChangedNotifier,
                                           IChildDialogOpenOwner childDialogOpenOwner,
                                           IOrgUnitSelectorViewModelFactory orgUnitSelectorViewModelFactory,
                                           bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, inheritedAttributeInfo, viewModelContext, autoFill, attributeValueChangedNotifier, childDialogOpenOwner, editMode)
        {
            // Reading ItemsListViewModel here calls the abstract factory from the base
            // constructor, before the derived constructor body runs. If the factory returns null,
            // this throws NullReferenceException.
            ItemsListViewModel.IsReadonly = IsReadOnly;
            ItemsListViewModel.ExecutorsCollectionChanged += ExecutorCollectionItemsCollectionChanged;
            ItemsListViewModel.AttributeTitle = Attribute.Title;
            ItemsListViewModel.AttributeIsObligatory = Attribute.Obligatory;
            ItemsListViewModel.AttributeIsInherited = this.IsInherited();
        }

        public IEnumerable<IOrgUnitItemBase> ExecutorItems
        {
            get { return ItemsListViewModel.DisplayOrgUnitItems; }
        }

        public TItemsListViewModel ItemsListViewModel
        {
            get
            {
                // Created on first read and cached, so every later read, including the reads in
                // the constructor, returns the same instance.
                return _itemsListViewModel ?? (_itemsListViewModel = CreateItemsListViewModel());
            }
        }

        private void ExecutorCollectionItemsCollectionChanged(object sender, System.EventArgs e)
        {
            if (!_isSelfTriggeredExecutorsCollectionUpdate)
            {
                _isSelfTriggeredValueChanged = true;

                OnExecutorCollectionItemsCollectionChanged(sender, e);

                _isSelfTriggeredValueChanged = false;
            }
        }

        public override void SetValueSilently(object value)
        {
            base.SetValueSilently(value);

            _isSelfTriggeredExecutorsCollectionUpdate = true;
            
            // clear
            foreach (var item in ExecutorItems.OfType<OrgUnitItem>().ToList())
            {
                // The ToList snapshot lets removal change the collection without breaking the
                // loop; OfType leaves entries of other item types, such as NewOrgUnitItem, in
                // place.
                ItemsListViewModel.RemoveOrgUnitItemCommand.Execute(item);
            }

            // add
            var ids = value as IEnumerable<int> ?? new List<int>();
            // A value that is not an IEnumerable<int>, including null, loads nothing and leaves
            // the control empty; unlike SetValue, this calls LoadOrgUnits even then.
            ItemsListViewModel.LoadOrgUnits(ids, false);
            _isSelfTriggeredExecutorsCollectionUpdate = false;
        }

        public override void SetValue(object value)
        {
            base.SetValue(value);

            if (_isSelfTriggeredValueChanged)
            {
                // The value already came from the list, so rebuilding it would discard and
                // recreate the items just edited.
                return;
            }

            _isSelfTriggeredExecutorsCollectionUpdate = true;

            // clear
            if (_itemsListViewModel != null)
            {
                // Clearing is skipped while no list exists yet, so it never forces the list to be
                // created.
                foreach (var item in ExecutorItems.OfType<OrgUnitItem>().ToList())
                {
                    ItemsListViewModel.RemoveOrgUnitItemCommand.Execute(item);
                }
            }

            // add 
            var ids = (value as IEnumerable<int> ?? new List<int>()).ToList();
            // Materialised once, so Any and LoadOrgUnits do not enumerate the source twice; an
            // empty or non-int value only clears. For example, ids {3, 7} reload two items.
            if (ids.Any())
            {
                ItemsListViewModel.LoadOrgUnits(ids, false);
            }

            _isSelfTriggeredExecutorsCollectionUpdate = false;
        }

        protected override void OnHintMessageChanged()
        {
            // Forwards the card's hint text to the list's input for adding new items.
            ItemsListViewModel.InstantNewOrgUnitItemInputHint = HintMessage;
        }

        public void SetChildDialogOpen(bool isChildDialogOpen)
        {
            // Passes the state through to the owner that was given to the base constructor.
            _childDialogOpenOwner.SetChildDialogOpen(isChildDialogOpen);
        }
    }
}
