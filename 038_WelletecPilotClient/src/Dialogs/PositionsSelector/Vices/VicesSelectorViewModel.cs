/*
 * Selects vice persons by position. The constructor seeds the base's checked list and the vice
 * collection from existing positions. The view model counts as new only when no positions were
 * given, and the change flag is cleared after the initial notification. Adds and removes from the
 * base update the collection and set the change flag. Submission needs a change for an existing
 * list and any selection for a new one. The organisation tree is built from the unit at RootId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages.ExecutorItems;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.Vices
{
    public class VicesSelectorViewModel : PositionsSelectorViewModelBase
    {
        #region vars

        protected bool _isNew;
        protected ObservableCollection<VicePersonSelectionViewModel> _vices;
        
        #endregion

        public VicesSelectorViewModel(IContextWrapper context, IEnumerable<int> existingVicePersonsPositions) 
            : base(context.GetRepository())
        {
            _vices = new ObservableCollection<VicePersonSelectionViewModel>();
            if (existingVicePersonsPositions != null)
            {
                foreach (var positionId in existingVicePersonsPositions)
                {
                    _checkedPositionsList.Add(positionId);
                    var person = new VicePersonSelectionViewModel(positionId, _repository, this);
                    _vices.Add(person);
                }
            }

            // Set once, after seeding, and never changed in this class.
            _isNew = !_checkedPositionsList.Any();
            NotifyOfCheckedListChanged();
            // Cleared after the notification, so the dialog starts as unchanged whatever the
            // seeding and notification did.
            _isDataChanged = false;
        }

        public string SelectorDialogHint => Properties.Resources.SetTaskExecutorsHelpText;

        #region IDataContext
        public override bool IsNew => _isNew;
        #endregion

        #region PositionsSelectorViewModelBase

        protected override IList GetSelectedPositions()
        {
            return _vices;
        }

        public IEnumerable<VicePersonSelectionViewModel> Vices { get { return _vices; } }

        protected override void AddSelectedPosition(int positionId, DateTime? deadline = null)
        {
            // A position already in the list is ignored and leaves the change flag as it was.
            if (_vices.Any(x => x.PositionId == positionId)) return;
            var pos = _repository.GetPersonOnOrganisationUnit(positionId, default(PersonOnPositionKind));
            // A position for which the repository returns no person is not added and does not
            // count as a change.
            if (pos == null) return;
            var personVM = new VicePersonSelectionViewModel(positionId, _repository, this);
            _vices.Add(personVM);
            _isDataChanged = true;   
        }

        protected override void RemoveSelectedPosition(int positionId)
        {
            var vm = _vices.FirstOrDefault(x => x.PositionId == positionId);
            _vices.Remove(vm);
            // The change flag is set even when no vice had this id.
            _isDataChanged = true;
        }

        protected override bool CanSubmit()
        {
            // For example, opened with positions [5], submit is allowed only after an add or
            // remove. Opened with none, it is allowed as soon as any position is selected.
            if (!IsNew)
            {
                return _isDataChanged;
            }
            return IsAnyPositionSelected();
        }

        protected override void BuildOrgStructure()
        {
            var rootNode = _repository.GetOrganisationUnit(RootId);
            // The tree is built from a clone of the repository's unit, and this view model is
            // passed for two of the constructor's parameters.
            RootNode = new Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot.OrgStructureNodeViewModel(rootNode.Clone(), null, this, _repository, this, true, true);
        }

        #endregion
    }
}
