/*
 * Holds one editable analytic schema together with a snapshot, _state, of its last loaded or saved
 * values. Save hands the current values to the journals modifier, creating the schema when it is
 * new and editing it otherwise, and then takes a fresh snapshot. Cancel copies the snapshot back.
 * A new schema has no snapshot until its first Save, so cancelling it before then changes nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// An analytic schema of a model checker journal: the search sets that select the elements it
    /// applies to (Applicability), those the elements must meet (Requirements), and how many
    /// matches it allows (MinOccures, MaxOccures; -1 for no bound).
    /// </summary>
    public class BimModelCheckerAnalyticSchema : BimModelCheckerTreeItemBase
    {
        private BimModelCheckerAnalyticSchemaState _state;
        private string _description;
        private long _minOccures;
        private long _maxOccures;

        public BimModelCheckerAnalyticSchema(Guid id, Guid parentId, string name, string description, long minOccures, long maxOccures, bool isNew)
            : base(id, parentId, name, isNew)
        {
            _description = description;
            _minOccures = minOccures;
            _maxOccures = maxOccures;
            // The property initializers have already created both collections, so this snapshot
            // starts with empty check lists until FillRequirenments replaces it.
            if (!isNew)
                _state = CurrentState();
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public long MinOccures
        {
            get => _minOccures;
            set
            {
                _minOccures = value;
                NotifyOfPropertyChange(nameof(MinOccures));
            }
        }

        public long MaxOccures
        {
            get => _maxOccures;
            set
            {
                _maxOccures = value;
                NotifyOfPropertyChange(nameof(MaxOccures));
            }
        }

        public ObservableCollection<BimModelCheckerSearchItem> Applicability { get; } = new ObservableCollection<BimModelCheckerSearchItem>();

        public ObservableCollection<BimModelCheckerSearchItem> Requirements { get; } = new ObservableCollection<BimModelCheckerSearchItem>();

        /// <summary>
        /// Takes the checks as loaded: they become the state a cancel returns to.
        /// </summary>
        public void FillRequirenments(List<BimModelCheckerSearchItem> applicabilities, List<BimModelCheckerSearchItem> requirements)
        {
            Applicability.Clear();
            foreach (var item in applicabilities)
                Applicability.Add(item);
            Requirements.Clear();
            foreach (var item in requirements)
                Requirements.Add(item);
            // A new schema still keeps no snapshot here, so its first Save goes down the create
            // path.
            if (!IsNew)
                _state = CurrentState();
            InvalidateBindings();
        }

        public void InvalidateBindings()
        {
            NotifyOfAllPropertiesChanged();
        }

        protected override void SaveItem(IBimJournalsModifier modifier)
        {
            if (IsNew)
                modifier.CreateAnalyticSchema(Id, ParentId, Name, Description, MinOccures, MaxOccures, Applicability.ToList(), Requirements.ToList());
            else
                modifier.EditAnalyticSchema(Id, Name, Description, MinOccures, MaxOccures,
                    Applicability.ToDictionary(x => x.Id), Requirements.ToDictionary(x => x.Id), _state);
            // After either path, the saved values become the state a later Cancel returns to.
            _state = CurrentState();
        }

        protected override void CancelItem()
        {
            if (_state == null)
                return;
            // Each setter raises its own property change as the value is restored.
            Name = _state.Name;
            Description = _state.Description;
            MinOccures = _state.MinOccures;
            MaxOccures = _state.MaxOccures;
            // The snapshot lists are copies, so this restores which items are present and their
            // order. The items themselves are the same objects, so changes to an item's own
            // properties are not rolled back here.
            Applicability.Clear();
            foreach (var item in _state.OldApplicability)
                Applicability.Add(item);
            Requirements.Clear();
            foreach (var item in _state.OldRequirements)
                Requirements.Add(item);
            InvalidateBindings();
        }

        private BimModelCheckerAnalyticSchemaState CurrentState()
        {
            return new BimModelCheckerAnalyticSchemaState
            {
                Id = Id,
                Name = Name,
                Description = Description,
                MinOccures = MinOccures,
                MaxOccures = MaxOccures,
                OldApplicability = Applicability.ToList(),
                OldRequirements = Requirements.ToList()
            };
        }
    }
}
