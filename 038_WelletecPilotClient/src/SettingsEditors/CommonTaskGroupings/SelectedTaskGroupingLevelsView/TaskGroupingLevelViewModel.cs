/*
 * Wraps one task grouping level for editing. Name, grouping field and sort direction are read from
 * and written straight through to the wrapped TaskGroupingLevel, and each write raises a change
 * notification. The sort direction icon is stored separately and set together with the direction,
 * both in the constructor and whenever the toggle command flips it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings.SelectedTaskGroupingLevelsView
{
    internal class TaskGroupingLevelViewModel : PropertyChangedBase
    {
        private readonly DelegateCommand _changeSortDirectionCommand;
        private ImageSource _sortDirectionIcon;
        private bool _isInEditMode;

        public TaskGroupingLevelViewModel(TaskGroupingLevel taskGroupingLevel, IEnumerable<GroupingField> groupingFields)
        {
            Source = taskGroupingLevel;
            // A copy of the given fields, used as the choices for SelectedGroupingField.
            AvailableGroupingFields = new ObservableCollection<GroupingField>(groupingFields);
            // Reassigning the model's own value writes it back unchanged and raises a notification
            // for Ascending.
            Ascending = Source.Ascending;
            // Up arrow for ascending and down arrow for descending; ChangeSortDirection keeps the
            // same mapping.
            SortDirectionIcon = Ascending
                ? Icons.Instance.UpArrowIcon
                : (SortDirectionIcon = Icons.Instance.DownArrowIcon);
            _changeSortDirectionCommand = new DelegateCommand(ChangeSortDirection);
        }

        /// <summary>
        /// Set by the owning list view model when this level becomes, or stops being, the selected
        /// one.
        /// </summary>
        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                _isInEditMode = value;
                NotifyOfPropertyChange(nameof(IsInEditMode));
            }
        }
        
        
        public TaskGroupingLevel Source { get; }

        public string Name
        {
            get => Source.Name;
            set
            {
                Source.Name = value;
                NotifyOfPropertyChange(nameof(Name));
            }
        }

        public GroupingField SelectedGroupingField
        {
            get => Source.GroupingField;
            set
            {
                Source.GroupingField = value;
                NotifyOfPropertyChange(nameof(SelectedGroupingField));
            }
        }

        public bool Ascending
        {
            get => Source.Ascending;
            set
            {
                Source.Ascending = value;
                NotifyOfPropertyChange(nameof(Ascending));
            }
        }

        public ImageSource SortDirectionIcon
        {
            get => _sortDirectionIcon;
            set
            {
                _sortDirectionIcon = value;
                NotifyOfPropertyChange(nameof(SortDirectionIcon));
            }
        }

        public string AggregationFieldName { get; set; }

        public ObservableCollection<GroupingField> AvailableGroupingFields { get; }

        public ICommand ChangeSortDirectionCommand => _changeSortDirectionCommand;

        /// <summary>
        /// Toggles the direction: true becomes false with the down arrow, and false becomes true
        /// with the up arrow. Setting Ascending updates the wrapped model immediately.
        /// </summary>
        private void ChangeSortDirection()
        {
            if (Ascending)
            {
                Ascending = false;
                SortDirectionIcon = Icons.Instance.DownArrowIcon;
                return;
            }
            Ascending = true;
            SortDirectionIcon = Icons.Instance.UpArrowIcon;
        }
    }
}
