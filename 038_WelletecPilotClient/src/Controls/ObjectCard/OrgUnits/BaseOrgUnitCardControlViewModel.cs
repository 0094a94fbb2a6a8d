/*
 * Base view model for an object card attribute whose value is a set of org-unit position ids, kept
 * in sync with a lazily built OrgUnitsListViewModel. Value writes through SetValue and
 * SetValueSilently rebuild the list: each OrgUnitItem is removed through the list's remove
 * command, and the ids are then loaded again. List changes flow the other way, from
 * ExecutorsCollectionChanged to the subclass's OnExecutorCollectionItemsCollectionChanged. Two
 * flags keep each direction from echoing the other: one marks a list rewrite started here, the
 * other a value change started by a list event.
 */
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    internal abstract class BaseOrgUnitCardControlViewModel<TItemsListViewModel> : CardControlViewModel where TItemsListViewModel : OrgUnitsListViewModel
    {
        #region Fields

        /// <summary>
        /// Created on the first read of ItemsListViewModel, which already happens inside this
        /// class's constructor.
        /// </summary>
        private TItemsListViewModel _itemsListViewModel;

        /// <summary>
        /// True only while the subclass handles a list change; SetValue then stores the value but
        /// leaves the list alone.
        /// </summary>
        private bool _isSelfTriggeredValueChanged;

        /// <summary>
        /// True while SetValue or SetValueSilently rewrite the list, so the remove and load events
        /// they cause are not passed on to the subclass.
        /// </summary>
        private bool _isSelfTriggeredExecutorsCollectionUpdate;

        #endregion

        #region Constructors

        protected BaseOrgUnitCardControlViewModel(INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type,
            object initValue,
            bool isReadOnly,
            IObjectCardViewModelContext viewModelContext,
            IObjectCardAutoComplete autoComplete,
            bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, viewModelContext, autoComplete, editMode)
        {
            // This first access builds the list through the subclass's CreateItemsListViewModel
            // during base construction, before the subclass constructor body runs. The handler is
            // attached once per instance.
            ItemsListViewModel.ExecutorsCollectionChanged += ExecutorCollectionItemsCollectionChanged;
            ItemsListViewModel.AttributeTitle = Attribute.Title;
            ItemsListViewModel.AttributeIsObligatory = Attribute.Obligatory;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds every displayed entry, not only OrgUnitItem instances, which is why the loops
        /// below filter with OfType.
        /// </summary>
        public IEnumerable<OrgUnitItemBase> ExecutorItems => ItemsListViewModel.DisplayOrgUnitItems;

        public TItemsListViewModel ItemsListViewModel => _itemsListViewModel ?? (_itemsListViewModel = CreateItemsListViewModel());

        protected abstract TItemsListViewModel CreateItemsListViewModel();

        #endregion

        #region Helpers

        /// <summary>
        /// Ignores events caused by this class's own rewrite; any other event sets the value flag
        /// around the subclass call.
        /// </summary>
        private void ExecutorCollectionItemsCollectionChanged(object sender, EventArgs e)
        {
            if (!_isSelfTriggeredExecutorsCollectionUpdate)
            {
                _isSelfTriggeredValueChanged = true;
                OnExecutorCollectionItemsCollectionChanged(sender, e);
                _isSelfTriggeredValueChanged = false;
            }
        }

        protected abstract void OnExecutorCollectionItemsCollectionChanged(object sender, EventArgs e);

        public override void SetValueSilently(object value)
        {
            base.SetValueSilently(value);
            _isSelfTriggeredExecutorsCollectionUpdate = true;

            // ToList takes a snapshot because each removal changes the collection being
            // enumerated. OfType leaves entries of other types, such as the input entry, in place.
            foreach (var orgUnitItem in ExecutorItems.OfType<OrgUnitItem>().ToList())
            {
                ItemsListViewModel.RemoveOrgUnitItemCommand.Execute(orgUnitItem.PositionId);
            }

            // Any value that is not an IEnumerable<int>, null included, loads nothing, so the list
            // keeps only what the removal above left.
            var orgUnitsIds = value as IEnumerable<int> ?? new List<int>();
            // Passing false keeps the entries that were not removed above.
            ItemsListViewModel.LoadOrgUnits(orgUnitsIds, false);

            _isSelfTriggeredExecutorsCollectionUpdate = false;
        }

        public override void SetValue(object value)
        {
            base.SetValue(value);

            // A value that came from the list is already shown there, so rebuilding the list would
            // only fire more list events.
            if (_isSelfTriggeredValueChanged)
            {
                return;
            }

            _isSelfTriggeredExecutorsCollectionUpdate = true;

            // The same rebuild as in SetValueSilently. For example, a value of int[] {5, 7}
            // removes the current items and adds items for positions 5 and 7.
            foreach (var orgUnitItem in ExecutorItems.OfType<OrgUnitItem>().ToList())
            {
                ItemsListViewModel.RemoveOrgUnitItemCommand.Execute(orgUnitItem.PositionId);
            }

            var orgUnitsIds = value as IEnumerable<int> ?? new List<int>();
            ItemsListViewModel.LoadOrgUnits(orgUnitsIds, false);

            _isSelfTriggeredExecutorsCollectionUpdate = false;
        }

        protected override void OnHintMessageChanged()
        {
            // The instant hint takes priority over the configured and default hints in the list's
            // NewOrgUnitItemInputHint.
            ItemsListViewModel.InstantNewOrgUnitItemInputHint = HintMessage;
        }

        #endregion
    }
}
