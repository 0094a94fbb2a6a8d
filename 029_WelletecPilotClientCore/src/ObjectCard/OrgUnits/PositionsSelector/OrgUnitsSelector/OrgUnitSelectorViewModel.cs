/*
 * Dialog view model for choosing organisation units for an attribute, built on
 * PositionsSelectorViewModelBase. The constructor seeds both the base's checked position ids and
 * the local executor list from existing items, marks the dialog new when there were none, and then
 * clears the changed flag. The AddSelectedPosition and RemoveSelectedPosition overrides keep
 * _executors in step and set the changed flag. In single-select mode a later pick replaces the
 * earlier ones. CanSubmit decides from AllowMultiSelect, IsNew, the changed flag and whether
 * anything is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector
{
    public class OrgUnitSelectorViewModel: PositionsSelectorViewModelBase, IOrgUnitSelectorViewModel, ITitleProvider
	{
	    protected readonly IContextWrapper _context;
        protected readonly OrgUnitAttributeConfiguration _attributeConfiguration;
	    protected bool _isNew;
	    /// <summary>
	    /// The selected items: GetSelectedPositions returns this same collection, and Executors
	    /// exposes it.
	    /// </summary>
	    protected ObservableCollection<OrgUnitItemViewModel> _executors;
	    /// <summary>
	    /// False until the first single-select add, so that first add does not uncheck the items
	    /// seeded by the constructor.
	    /// </summary>
	    private bool _isLoaded;

	    public OrgUnitSelectorViewModel(IContextWrapper context, 
            IEnumerable<OrgUnitItemInfo> existingExecutorItems, 
	        OrgUnitAttributeConfiguration attributeConfiguration,
	        int rootId = 0) : base(context.GetRepository(), rootId, new PositionSelectorConfig(attributeConfiguration))
	    {
	        _context = context;
	        _attributeConfiguration = attributeConfiguration;
	        _executors = new ObservableCollection<OrgUnitItemViewModel>();


	        if (existingExecutorItems != null)
	        {
	            foreach (var orgUnitItemInfo in existingExecutorItems)
	            {
	                // Each existing item goes both into the base's checked id list and, as a view
	                // model, into _executors, so the two start in step.
	                _checkedPositionsList.Add(orgUnitItemInfo.PositionId);
	                var executor = CreateOrgUnitItemViewMode(orgUnitItemInfo);
	                _executors.Add(executor);
	            }
	        }

	        // Fixed here: true only when no existing items were passed in, and later adds do not
	        // change it.
	        _isNew = !_checkedPositionsList.Any();
	        NotifyOfCheckedListChanged();

	        // Reset after seeding and notification so the dialog starts unchanged; CanSubmit
	        // depends on this flag.
	        _isDataChanged = false;
	    }

	    protected virtual OrgUnitItemViewModel CreateOrgUnitItemViewMode(OrgUnitItemInfo orgUnitItemInfo)
	    {
	        var orgUnits = _repository.GetOrganisationUnits();
	        var orgUnit = _repository.GetOrganisationUnit(orgUnitItemInfo.PositionId);
	        OrganisationUtils.GetTitle(orgUnit, _repository.GetPersonOnOrganisationUnit(orgUnit.Id));

	        // Subclasses can override this to build a different item; here it is built from the
	        // position id, the repository and this selector.
	        return new OrgUnitItemViewModel(orgUnitItemInfo.PositionId, _repository, this);
	    }

	    public virtual string TitleCore { get; set; } = Resources.OrganisationStructure;

	    public string Title
	    {
	        // A non-null caption from the attribute configuration takes priority over TitleCore;
	        // the hint below follows the same rule.
	        get { return _attributeConfiguration.DialogCaption ?? TitleCore; }
	    }

	    public string SelectorDialogHint
	    {
	        get { return _attributeConfiguration.DialogHint ?? SelectorDialogHintCore; }
	    }

	    protected virtual string SelectorDialogHintCore
	    {
	        get { return Resources.OrgUnitsSelectorDialogHelpText; }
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

	    protected override void AddSelectedPosition(int positionId, DateTime? deadline = null)
		{
            // The deadline is ignored; the configuration alone decides between adding to the list
            // and replacing it.
            if (_attributeConfiguration.AllowMultiSelect)
	        {
	            AddSelectedPositionCore(positionId);
	        }
	        else
	        {
	            AddSingleSelectedPositionCore(positionId);
	        }
		}

	    protected virtual OrgUnitItemInfo CreateNewItemInfo(int positionId)
	    {
	        return new OrgUnitItemInfo(positionId);
	    }

	    private void AddSelectedPositionCore(int positionId)
	    {
            // A position that is already listed is ignored and does not mark the data as changed.
            if (_executors.Any(x => x.PositionId == positionId))
            {
                return;
            }

            var newItemInfo = CreateNewItemInfo(positionId);
            var orgUnitItemViewModel = CreateOrgUnitItemViewMode(newItemInfo);
	        _executors.Add(orgUnitItemViewModel);
	        _isDataChanged = true;
        }

	    private void AddSingleSelectedPositionCore(int positionId)
	    {
	        if (_isLoaded)
	        {
	            // ToList copies the executors first, so the loop does not run over _executors
	            // while each current position is unchecked.
	            Executors.ToList().ForEach(x => UncheckPosition(x.PositionId));
	        }

            AddSelectedPositionCore(positionId);
            // For example, if the dialog is seeded with position 5 and the user checks 7, then 5
            // stays and 7 is added. If the user then checks 9, positions 5 and 7 are unchecked and
            // 9 is added.
            _isLoaded = true;
        }

        protected override void RemoveSelectedPosition(int positionId)
		{
            // If the id is not listed, FirstOrDefault gives null and Remove returns false, yet the
            // data still counts as changed.
            var position = _executors.FirstOrDefault(x => x.PositionId == positionId);
            _executors.Remove(position);
		    _isDataChanged = true;
        }

	    protected override bool CanSubmit()
	    {
            // Single select needs both a change and a selection. For example, unchecking the only
            // item leaves the data changed but nothing selected, so submit stays off.
            if (!_attributeConfiguration.AllowMultiSelect)
            {
                return _isDataChanged && IsAnyPositionSelected();
            }

            // Multi-select over existing items: any add or remove enables submit, even removing
            // every item.
            if (!IsNew)
	        {
	            return _isDataChanged;
	        }

	        // A new multi-select dialog enables submit as soon as anything is selected.
	        return IsAnyPositionSelected();
	    }

	    protected override bool IsAnyPositionSelected()
	    {
	        // A missing or empty selection clears InfoMessage and reports false.
	        if (SelectedPositions == null || SelectedPositions.Count <= 0)
	        {
	            InfoMessage = null;
	            return false;
	        }

	        var result = true;
	        foreach (var executor in _executors)
	        {
	            var kind = _repository.GetOrganisationUnit(executor.PositionId).Kind;
	        }

            // With at least one selection, InfoMessage is cleared and the method reports true.
            if (result)
            {
                InfoMessage = null;
            }

            return result;
	    }
    }
}
