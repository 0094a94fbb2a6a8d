/*
 * Backs the clash journal settings dialog. The constructor copies the journal's name, its stored
 * detection attributes and its non-null search sets into editable properties and item collections,
 * then builds the commands. Add and Remove change one group of search sets, and every such change,
 * like a change of Name, re-evaluates the commands' enabled state through InvalidateCommands. Save
 * requires a non-blank name and at least one search set on each side. It passes only the items'
 * ids to the journals service and then closes the dialog with a true result; Cancel closes it with
 * false.
 */
using Welletec.Pilot.BimViewer.Controls.Dialogs;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    /// <summary>
    /// The clash journal settings window of a new or an edited journal: its name, the weak
    /// intersection distance, the detection flags and the two groups of search sets tested against
    /// each other. Save creates the journal (a new one) or edits it through the journals service,
    /// which writes the journal object's attributes and relations; the window then closes.
    /// </summary>
    public class JournalSettingsViewModel : PropertyChangedBase, IJournalSettingsViewModelSource, IDialogResultProvider
    {
        /// <summary>
        /// The journal object itself is not changed here. For a new journal, Save uses its ParentId
        /// and Id.
        /// </summary>
        private readonly JournalItem _journal;
        private readonly Guid _coordinationModelId;
        private readonly IDialogService _dialogService;
        private readonly IObjectsRepository _repository;
        private readonly ICollisionsJournalsService _collisionsJournalsService;
        /// <summary>
        /// Chooses both the dialog title and whether Save creates a journal or edits one.
        /// </summary>
        private readonly bool _newJournal;
        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _removeLeftCommand;
        private readonly DelegateCommand _removeRightCommand;
        private string _name;

        public JournalSettingsViewModel(JournalItem journal, Guid coordinationModelId, IDialogService dialogService, IObjectsRepository repository,
            ICollisionsJournalsService collisionsJournalsService, ISearchSetTabNavigationService searchSetTabNavigationService, bool newJournal)
        {
            _journal = journal;
            _coordinationModelId = coordinationModelId;
            _dialogService = dialogService;
            _repository = repository;
            _collisionsJournalsService = collisionsJournalsService;
            _newJournal = newJournal;

            // Edits go to _name, so the journal keeps its old name unless Save succeeds.
            _name = journal.Name;
            // With no source object, every setting keeps its default: a distance of 0 and all
            // flags false.
            var attributes = journal.Source?.Attributes;
            if (attributes != null)
            {
                // The attributes as the journals service writes them (ModifierHelper).
                WeakDistance = attributes.TryGetValue("detectionWeakDistance", out var distance) ? Convert.ToDouble(distance) : 0;
                // An absent attribute reads as false. A present one is converted with
                // Convert.ToBoolean.
                StartAutomatically = attributes.TryGetValue("startAutomatically", out var start) && Convert.ToBoolean(start);
                CheckSpaces = attributes.TryGetValue("checkSpaces", out var spaces) && Convert.ToBoolean(spaces);
                CheckVoids = attributes.TryGetValue("checkVoids", out var voids) && Convert.ToBoolean(voids);
                IncludeDescendants = attributes.TryGetValue("includeDescendants", out var descendants) && Convert.ToBoolean(descendants);
            }
            // Search sets whose cached object was null are left out, so an edited journal's Save
            // writes only the search sets that were found.
            LeftSearchSets = new ObservableCollection<JournalSettingsItem>(journal.LeftSearchSets.Values.Where(x => x != null).Select(x => new JournalSettingsItem(x, this)));
            RightSearchSets = new ObservableCollection<JournalSettingsItem>(journal.RightSearchSets.Values.Where(x => x != null).Select(x => new JournalSettingsItem(x, this)));

            // The enabled state is re-read only when InvalidateCommands raises it, which Name, Add
            // and Remove each do after a change.
            _saveCommand = new DelegateCommand(Save, CanSave);
            // Remove is enabled only while at least one item in that group is selected.
            _removeLeftCommand = new DelegateCommand(() => Remove(LeftSearchSets), () => LeftSearchSets.Any(x => x.IsSelectedVM));
            _removeRightCommand = new DelegateCommand(() => Remove(RightSearchSets), () => RightSearchSets.Any(x => x.IsSelectedVM));
            AddLeftCommand = new DelegateCommand(() => Add(LeftSearchSets));
            AddRightCommand = new DelegateCommand(() => Add(RightSearchSets));
            CancelCommand = new DelegateCommand(() => CloseView(false));
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
                InvalidateCommands();
            }
        }

        /// <summary>
        /// Read from the detectionWeakDistance attribute (0 when absent) and passed to the service
        /// unchanged at Save.
        /// </summary>
        public double WeakDistance { get; set; }

        public bool StartAutomatically { get; set; }

        public bool CheckSpaces { get; set; }

        public bool CheckVoids { get; set; }

        public bool IncludeDescendants { get; set; }

        public ObservableCollection<JournalSettingsItem> LeftSearchSets { get; }

        public ObservableCollection<JournalSettingsItem> RightSearchSets { get; }

        public ICommand AddLeftCommand { get; }

        public ICommand AddRightCommand { get; }

        public ICommand RemoveLeftCommand => _removeLeftCommand;

        public ICommand RemoveRightCommand => _removeRightCommand;

        public ICommand SaveCommand => _saveCommand;

        public ICommand CancelCommand { get; }

        /// <summary>
        /// The null checks let this run before the constructor has created the commands.
        /// </summary>
        public void InvalidateCommands()
        {
            _saveCommand?.RaiseCanExecuteChanged();
            _removeLeftCommand?.RaiseCanExecuteChanged();
            _removeRightCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The window's title.
        /// </summary>
        public override string ToString()
        {
            // The edit title shows the journal's stored name, not the name being typed.
            return _newJournal ? Resources.CreateJournal : $"{Resources.EditJournal}: {_journal.Name}";
        }

        /// <summary>
        /// For example, a name of "  " disables Save, and so does a name of "A" with one left
        /// search set and no right one.
        /// </summary>
        private bool CanSave() => !string.IsNullOrWhiteSpace(Name) && LeftSearchSets.Any() && RightSearchSets.Any();

        /// <summary>
        /// The search sets of the coordination model chosen in the selection dialog join the group,
        /// each once.
        /// </summary>
        private void Add(ObservableCollection<JournalSettingsItem> searchSets)
        {
            // A null result, when nothing is chosen, leaves the group unchanged.
            var selected = _dialogService.ShowSearchSetSelectionDialog(_repository, _coordinationModelId);
            if (selected == null)
                return;
            // Ids are compared only within this group, so one search set can sit on both sides.
            // The filter runs lazily against the growing collection, so an id repeated in the
            // selection is still added only once.
            foreach (var searchSet in selected.Where(x => searchSets.All(s => s.Id != x.Id)))
                searchSets.Add(new JournalSettingsItem(searchSet, this));
            InvalidateCommands();
        }

        private void Remove(ObservableCollection<JournalSettingsItem> searchSets)
        {
            // ToList takes a snapshot first, because removing items from the collection while
            // enumerating it would throw.
            foreach (var item in searchSets.Where(x => x.IsSelectedVM).ToList())
            {
                searchSets.Remove(item);
                // Each removed item is disposed because it will not be shown again.
                item.Dispose();
            }
            InvalidateCommands();
        }

        private void Save()
        {
            // The service receives only the ids, in the order shown in each list.
            var left = LeftSearchSets.Select(x => x.Id).ToList();
            var right = RightSearchSets.Select(x => x.Id).ToList();
            // A new journal's folder is looked up in the cache by ParentId, and its own id comes
            // from Id.Value, which throws if the item has no id.
            if (_newJournal)
                _collisionsJournalsService.CreateJournal(_repository.GetCachedObject(_journal.ParentId), _journal.Id.Value, Name, WeakDistance,
                    StartAutomatically, CheckSpaces, CheckVoids, IncludeDescendants, left, right);
            else
                _collisionsJournalsService.EditJournal(Name, WeakDistance, StartAutomatically, CheckSpaces, CheckVoids, IncludeDescendants,
                    left, right, _journal.Source);
            // This runs only after the service call returns, so a throwing call leaves the dialog
            // open.
            CloseView(true);
        }
    }
}
