/*
 * Keeps the organisation units chosen for an attribute and decides when the selector may be
 * submitted. The constructor seeds the base class's checked ids and the executor view models from
 * the existing items, then clears the change flag. Later additions and removals arrive through the
 * base class overrides and change _executors, which GetSelectedPositions hands to the base. The
 * attribute configuration picks single or multi selection, the dialog caption and hint, and which
 * submit rule applies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.OrgUnitItem
{
    public class OrgUnitSelectorViewModel : PositionsSelectorViewModelBase, IOrgUnitSelectorViewModel, ITitleProvider
    {
        protected readonly IContextWrapper _context;
        protected readonly OrgUnitAttributeConfiguration _attributeConfiguration;
        protected bool _isNew;
        protected ObservableCollection<OrgUnitItemViewModel> _executors;
        /// <summary>
        /// Stays false until the first single-select addition, so that addition keeps the executors
        /// loaded from existing items and only later additions uncheck them.
        /// </summary>
        private bool _isLoaded;

        public virtual string TitleCore { get; set; } = Properties.Resources.OrganisationStructure;

        public OrgUnitSelectorViewModel(IContextWrapper context,
            IEnumerable<OrgUnitItemInfo> existingExecutorItems, OrgUnitAttributeConfiguration attributeConfiguration,
            int rootId = 0)
            : base(context.GetRepository(), rootId, new PositionSelectorConfig(attributeConfiguration))
        {
            _context = context;
            _attributeConfiguration = attributeConfiguration;
            _executors = new ObservableCollection<OrgUnitItemViewModel>();

            if (existingExecutorItems != null)
            {
                foreach (var itemInfo in existingExecutorItems)
                {
                    _checkedPositionsList.Add(itemInfo.PositionId);
                    var executorViewModel = CreateOrgUnitItemViewMode(itemInfo);
                    _executors.Add(executorViewModel);
                }
            }

            // An attribute with no existing items counts as new, which changes the submit rule in
            // CanSubmit.
            _isNew = !_checkedPositionsList.Any();

            NotifyOfCheckedListChanged();

            // Reset after seeding so the loaded items do not count as a user change.
            _isDataChanged = false;
        }

        protected virtual OrgUnitItemViewModel CreateOrgUnitItemViewMode(OrgUnitItemInfo orgUnitItemInfo)
        {
            // Looks the unit up in the repository and combines it with the person on it to form
            // the displayed title.
            var organisationUnit = _repository.GetOrganisationUnit(orgUnitItemInfo.PositionId);
            var title = OrganisationUtils.GetTitle(organisationUnit, _repository.GetPersonOnOrganisationUnit(organisationUnit.Id));

            return new OrgUnitItemViewModel(orgUnitItemInfo.PositionId, title, this);
        }

        public string Title
        {
            // The configured caption overrides TitleCore, and only a null caption falls back.
            get { return _attributeConfiguration.DialogCaption ?? TitleCore; }
        }

        public string SelectorDialogHint
        {
            get { return _attributeConfiguration.DialogHint ?? SelectorDialogHintCore; }
        }

        protected virtual string SelectorDialogHintCore
        {
            get { return Properties.Resources.OrgUnitsSelectorDialogHelpText; }
        }

        public override bool IsNew
        {
            get { return _isNew; }
        }

        protected override IList GetSelectedPositions()
        {
            return _executors;
        }

        public IEnumerable<IOrgUnitItemViewModel> Executors
        {
            get { return _executors; }
        }

        protected override void AddSelectedPosition(int positionId, string positionDisplayName, DateTime? deadline = null)
        {
            if (_attributeConfiguration.AllowMultiSelect)
            {
                AddSelectedPositionCore(positionId, positionDisplayName);
            } 
            else
            {
                AddSingleSelectedPositionCore(positionId, positionDisplayName);
            }
        }
        protected virtual OrgUnitItemInfo CreateNewItemInfo(int positionId)
        {
            return new OrgUnitItemInfo(positionId);
        }
        private void AddSelectedPositionCore(int positionId, string positionDisplayName)
        {
            // A position already present is ignored and leaves the change flag as it was.
            if (_executors.Any(x => x.PositionId == positionId))
                return;

            var executorInfo = CreateNewItemInfo(positionId);
            var exec = CreateOrgUnitItemViewMode(executorInfo);

            _executors.Add(exec);

            _isDataChanged = true;
        }

        private void AddSingleSelectedPositionCore(int positionId, string positionDisplayName)
        {
            // After the first call, every current executor is unchecked before the new one is
            // added. The loop iterates over a copied list rather than over _executors itself.
            if (_isLoaded)
                Executors.ToList().ForEach(x => UncheckPosition(x.PositionId));

            AddSelectedPositionCore(positionId, positionDisplayName);

            _isLoaded = true;
        }
        protected override void RemoveSelectedPosition(int positionId)
        {
            var item = _executors.FirstOrDefault(x => x.PositionId == positionId);
            // If no item has the id, the lookup gives null and nothing is removed, yet the change
            // flag is still set.
            _executors.Remove(item);
            _isDataChanged = true;
        }

        /// <summary>
        /// Single select needs both a change and a selection, and a new multi-select attribute
        /// needs only a selection. An existing multi-select attribute needs only a change, so
        /// clearing all its items can be submitted. For example, with two loaded items and one
        /// removed, _isDataChanged is true and submit is allowed.
        /// </summary>
        protected override bool CanSubmit()
        {
            if (!_attributeConfiguration.AllowMultiSelect)
            {
                return _isDataChanged && IsAnyPositionSelected();
            }
            else if (IsNew)
            {
                return IsAnyPositionSelected();
            }
            else
            {
                return _isDataChanged;
            }
        }
        protected override bool IsAnyPositionSelected()
        {
            bool res = SelectedPositions != null && SelectedPositions.Count > 0;


            // With nothing selected, the info message is cleared and submission is refused.
            if (!res)
            {
                InfoMessage = null;
                return false;
            }
            else
            {
                bool allPositionKindAboveUnit = true;
                foreach (var item in _executors)
                {
                    var org = _repository.GetOrganisationUnit(item.PositionId);
                    var kind = org.Kind;
                }


                if (allPositionKindAboveUnit)
                    InfoMessage = null;

                return allPositionKindAboveUnit;
            }
        }
    }
}
