/*
 * Holds the groupings as TaskGrouping objects deserialized from the setting's JSON and serializes
 * those same objects back on SaveSettings. Selecting a grouping wraps that very object in a new
 * SelectedTaskGroupingLevelsViewModel, so level edits change the object inside Groupings and reach
 * the saved JSON without copying. The attributes offered for levels are built from repository
 * metadata on the first selection and reused for every grouping after that.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings.SelectedTaskGroupingLevelsView;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search.Sorting;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;

namespace Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings
{
    /// <summary>
    /// Edits a task groupings setting (the JSON list of TaskGrouping that TaskGroupingsListSettings
    /// reads): groupings added, renamed and removed, the selected one's levels edited in place over
    /// the attributes of the task types. The value is written back on SaveSettings.
    /// </summary>
    internal class CommonTaskGroupingsEditorViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Static, so one mapper is shared by every editor.
        /// </summary>
        private static readonly LucineFieldNameMapper LucineFieldMapper = new LucineFieldNameMapper();
        private readonly IContextWrapper _context;
        private readonly DelegateCommand _addGroupingCommand;
        private readonly DelegateCommand _deleteGroupingCommand;
        private ISettingValueProvider _settingValueProvider;
        private TaskGrouping _selectedGrouping;
        private SelectedTaskGroupingLevelsViewModel _selectedGroupingLevels;
        /// <summary>
        /// Cache for GetGroupingFields. It is null until the first grouping is selected and never
        /// reset, so later metadata changes don't reach this editor.
        /// </summary>
        private IReadOnlyList<GroupingField> _groupingFields;

        public CommonTaskGroupingsEditorViewModel(IContextWrapper context, IDialogService dialogService)
        {
            _context = context;
            _addGroupingCommand = new DelegateCommand(AddGrouping)
            {
                Caption = Resources.MenuGrouping,
                Icon = Icons.Instance.PlusIcon
            };
            _deleteGroupingCommand = new DelegateCommand(DeleteGrouping, () => _selectedGrouping != null)
            {
                Icon = Icons.Instance.DeleteIcon,
                InputGestureText = "Del"
            };
        }

        public ObservableCollection<TaskGrouping> Groupings { get; } = new ObservableCollection<TaskGrouping>();

        public ICommand AddGroupingCommand => _addGroupingCommand;

        public ICommand DeleteGroupingCommand => _deleteGroupingCommand;

        public TaskGrouping SelectedGrouping
        {
            get => _selectedGrouping;
            set
            {
                _selectedGrouping = value;
                NotifyOfPropertyChange(nameof(SelectedGrouping));
                // A fresh levels view model is built on every set, even for the grouping already
                // selected; it is null when nothing is selected.
                SelectedGroupingLevels = value == null ? null : new SelectedTaskGroupingLevelsViewModel(value, GetGroupingFields());
                _deleteGroupingCommand.RaiseCanExecuteChanged();
            }
        }

        public SelectedTaskGroupingLevelsViewModel SelectedGroupingLevels
        {
            get => _selectedGroupingLevels;
            private set
            {
                _selectedGroupingLevels = value;
                NotifyOfPropertyChange(nameof(SelectedGroupingLevels));
            }
        }

        public void SetSettingValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingValueProvider = settingValueProvider;
            var value = settingValueProvider?.GetValue();
            // A null or empty setting gives an empty list; any other text must be the JSON of a
            // TaskGrouping list.
            var groupings = !string.IsNullOrEmpty(value)
                ? JsonConvert.DeserializeObject<List<TaskGrouping>>(value)
                : new List<TaskGrouping>();

            Groupings.Clear();
            foreach (var grouping in groupings)
                Groupings.Add(grouping);
            // Selecting the first grouping also builds its levels view model, which loads the
            // grouping fields at this point.
            SelectedGrouping = Groupings.FirstOrDefault();
        }

        public void SaveSettings()
        {
            // Writes the groupings in list order, including level edits made through the levels
            // view model on the same objects.
            _settingValueProvider?.SetValue(JsonConvert.SerializeObject(Groupings.ToList()));
        }

        private void AddGrouping()
        {
            // The caption is resolved against the titles already in the list.
            var grouping = new TaskGrouping
            {
                Title = Resources.MenuGrouping.ResolveName(new HashSet<string>(Groupings.Select(x => x.Title)))
            };
            Groupings.Add(grouping);
            SelectedGrouping = grouping;
        }

        private void DeleteGrouping()
        {
            Groupings.Remove(_selectedGrouping);
            // Falls back to the first remaining grouping, or to null, which clears the levels pane
            // and disables delete.
            SelectedGrouping = Groupings.FirstOrDefault();
        }

        /// <summary>
        /// The attributes the task types (types named "task_...") share, once each by name and
        /// type, ordered by title.
        /// </summary>
        private IReadOnlyList<GroupingField> GetGroupingFields()
        {
            if (_groupingFields != null)
                return _groupingFields;

            var metadata = _context.GetRepository().GetMetadata();
            // The type filter uses Contains, so "task_" may appear anywhere in a type's name.
            // Attributes that map to the same Lucene field name collapse into one entry, whose
            // title, name and type come from the first such attribute met. Example: two task types
            // that both hold a non-service attribute with the same name and type yield a single
            // field.
            _groupingFields = metadata.Types
                .Where(x => x.Name.Contains("task_"))
                .SelectMany(x => x.Attributes)
                .Where(x => !x.IsService)
                .GroupBy(x => LucineFieldMapper.ToLuceneFieldName(x.Name, x.Type))
                .Select(g => new GroupingField
                {
                    Title = g.First().Title,
                    Name = g.First().Name,
                    LuceneName = g.Key,
                    AttributeType = g.First().Type
                })
                .OrderBy(x => x.Title)
                .ToList();
            return _groupingFields;
        }
    }
}
