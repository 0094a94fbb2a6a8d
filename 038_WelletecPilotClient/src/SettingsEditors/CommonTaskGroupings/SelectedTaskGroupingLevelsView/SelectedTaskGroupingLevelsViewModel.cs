/*
 * Edits the ordered grouping levels of one task grouping, wrapping each model level in a
 * TaskGroupingLevelViewModel and exposing add, delete and move up/down commands through a toolbar.
 * GroupingLevels and Source.Levels are kept in step, so position i of the view list wraps position
 * i of the model list, and every add, delete and move changes both. Selecting a level puts it into
 * edit mode and forwards its property changes. Each selection change re-evaluates whether the
 * delete and move commands can run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Core;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using J2N.Collections.Generic.Extensions;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings.SelectedTaskGroupingLevelsView
{
    internal class SelectedTaskGroupingLevelsViewModel : PropertyChangedBase
    {
        private DelegateCommand _addGroupingLevelCommand;
        private DelegateCommand _deleteGroupingLevelCommand;
        private DelegateCommand _changeSortUpCommand;
        private DelegateCommand _changeSortDownCommand;
        private TaskGroupingLevelViewModel _selectedGroupingLevelViewModel;
        /// <summary>
        /// The fields offered to every level; the first one becomes the default field of newly
        /// added levels.
        /// </summary>
        private readonly IEnumerable<GroupingField> _groupingFields;

        public SelectedTaskGroupingLevelsViewModel(TaskGrouping taskGrouping, IEnumerable<GroupingField> groupingFields)
        {
            Source = taskGrouping;
            _groupingFields = groupingFields;
            // Built from Source.Levels in order, which sets up the index match between the two
            // lists.
            var groupings = Source.Levels.Select(x => new TaskGroupingLevelViewModel(x, groupingFields));
            GroupingLevels = new ObservableCollection<TaskGroupingLevelViewModel>(groupings);

            // Commands must exist before InitToolbar, which reads the command properties when it
            // builds its buttons.
            InitCommands();
            InitToolbar();
        }

        public TaskGrouping Source { get; }

        public ObservableCollection<object> ToolbarItems { get; private set; }

        public ObservableCollection<TaskGroupingLevelViewModel> GroupingLevels { get; }

        public ICommand AddGroupingLevelCommand => _addGroupingLevelCommand;

        public ICommand DeleteGroupingLevelCommand => _deleteGroupingLevelCommand;

        public ICommand ChangeSortUpCommand => _changeSortUpCommand;

        public ICommand ChangeSortDownCommand => _changeSortDownCommand;

        public TaskGroupingLevelViewModel SelectedTaskGroupingLevelViewModel
        {
            get => _selectedGroupingLevelViewModel;
            // The previous selection leaves edit mode and is unhooked before the new one is
            // hooked, so at most one level forwards its changes at a time.
            set
            {
                if (_selectedGroupingLevelViewModel is not null)
                {
                    _selectedGroupingLevelViewModel.IsInEditMode = false;
                    _selectedGroupingLevelViewModel.PropertyChanged -= OnValueChanged;
                }

                _selectedGroupingLevelViewModel = value;
                if (_selectedGroupingLevelViewModel is not null)
                {
                    _selectedGroupingLevelViewModel.IsInEditMode = true;
                    _selectedGroupingLevelViewModel.PropertyChanged += OnValueChanged;
                }
                NotifyOfPropertyChange(nameof(SelectedTaskGroupingLevelViewModel));
                // Whether delete and move can run depends on the selection, so their CanExecute is
                // re-queried on every change, including a change to null.
                Invalidate();
            }
        }

        private void Invalidate()
        {
            _deleteGroupingLevelCommand?.RaiseCanExecuteChanged();
            _changeSortDownCommand?.RaiseCanExecuteChanged();
            _changeSortUpCommand?.RaiseCanExecuteChanged();
        }

        private void InitToolbar()
        {
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miAddGroupingLevel").WithCommand(AddGroupingLevelCommand),
                new ToolbarSeparator(),
                new ToolbarButtonItem("miShiftUpState").WithCommand(ChangeSortUpCommand),
                new ToolbarButtonItem("miShiftDownState").WithCommand(ChangeSortDownCommand),
                new ToolbarButtonItem("miRemoveGroupingLevel").WithCommand(DeleteGroupingLevelCommand),
            };
            NotifyOfPropertyChange(nameof(ToolbarItems));
        }

        private void InitCommands()
        {
            _addGroupingLevelCommand = new DelegateCommand(AddGroupingLevel)
            {
                Caption = Resources.CommandAddGroupingLevelCaption,
                Hint    = Resources.CommandAddGroupingLevelHint,
                Icon    = Icons.Instance.PlusIcon
            };
            _deleteGroupingLevelCommand = new DelegateCommand(DeleteGroupingLevel, CanDelete)
            {
                Caption          = Resources.CommandDeleteGroupingLevelCaption,
                Hint             = Resources.CommandDeleteGroupingLevelHint,
                Icon             = Icons.Instance.DeleteIcon,
                InputGestureText = "Del",
            };
            _changeSortUpCommand = new DelegateCommand(() => MoveGroupingLevel(-1), () => CanMoveGroupingLevel(-1))
            {
                Icon    = Icons.Instance.UpArrowIcon,
                Hint    = VisualElements.Properties.Resources.CommandIncreaseSortPriorityCaption,
            };
            _changeSortDownCommand = new DelegateCommand(() => MoveGroupingLevel(1), () => CanMoveGroupingLevel(1))
            {
                Icon    = Icons.Instance.DownArrowIcon,
                Hint    = VisualElements.Properties.Resources.CommandDecreaseSortPriorityCaption,
            };
        }

        /// <summary>
        /// The name is made unique against the names already in the list. _groupingFields.First()
        /// throws InvalidOperationException if no grouping fields were given. The new level is
        /// appended to both lists and then selected, which puts it into edit mode and enables
        /// delete and move.
        /// </summary>
        private void AddGroupingLevel()
        {
            var resolvedName = ResolveName(Resources.NewTaskGroupingLevelString);
            var newLevel = new TaskGroupingLevel();
            var toAdd = new TaskGroupingLevelViewModel(newLevel, _groupingFields)
            {
                Name = resolvedName,
                SelectedGroupingField = _groupingFields.First()
            };
            Source.Levels.Add(newLevel);
            GroupingLevels.Add(toAdd);
            SelectedTaskGroupingLevelViewModel = toAdd;
        }

        /// <summary>
        /// Removes the selected wrapper and the model it wraps from their respective lists, keeping
        /// the two lists in step.
        /// </summary>
        private void DeleteGroupingLevel()
        {
            var taskGroupingLevel = _selectedGroupingLevelViewModel.Source;
            GroupingLevels.Remove(_selectedGroupingLevelViewModel);
            Source.Levels.Remove(taskGroupingLevel);
            NotifyOfPropertyChange(nameof(GroupingLevels));
        }

        private bool CanDelete()
        {
            return _selectedGroupingLevelViewModel is not null;
        }

        /// <summary>
        /// The commands pass a shift of -1 or +1. For three levels with the selection at index 2
        /// and a shift of -1, newIndex is 1. Move shifts the view item to index 1, and Swap
        /// exchanges model items 2 and 1, which gives the same order because the positions are
        /// adjacent. Both move commands are re-queried because the selection now sits at a
        /// different position.
        /// </summary>
        private void MoveGroupingLevel(int shift)
        {
            var index = GroupingLevels.IndexOf(_selectedGroupingLevelViewModel);
            var newIndex = index + shift;
            GroupingLevels.Move(index, newIndex);
            Source.Levels.Swap(index, newIndex);
            
            NotifyOfPropertyChange(nameof(GroupingLevels));
            _changeSortDownCommand.RaiseCanExecuteChanged();
            _changeSortUpCommand.RaiseCanExecuteChanged();
        }
        
        /// <summary>
        /// With the selection at index 0, a shift of -1 gives -1, so move up is disabled. At the
        /// last index, a shift of +1 gives Count, so move down is disabled.
        /// </summary>
        private bool CanMoveGroupingLevel(short shift)
        {
            if (_selectedGroupingLevelViewModel is null)
            {
                return false;
            }
            var index = GroupingLevels.IndexOf(_selectedGroupingLevelViewModel);
            index += shift;
            return index >= 0 && index < GroupingLevels.Count;
        }

        /// <summary>
        /// Re-raises the selected level's property change under the same property name on this view
        /// model.
        /// </summary>
        private void OnValueChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(e.PropertyName);
        }

        /// <summary>
        /// The existing level names form the set that the desired name must not clash with.
        /// </summary>
        private string ResolveName(string desiredName)
        {
            var defaultViews = new HashSet<string>(GroupingLevels.Select(x => x.Name));
            return desiredName.ResolveName(defaultViews);
        }
    }
}
