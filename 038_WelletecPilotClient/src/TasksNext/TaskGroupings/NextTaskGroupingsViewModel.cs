/*
 * View model for picking one task grouping out of two lists, common and personal, and reporting
 * each change through SelectedGroupingChanged. Selection is exclusive: choosing an item in one
 * list clears the other, and SelectedTaskGroupingItem returns whichever is set. The list-settings
 * object calls InvalidateGroupings when its stored value changes. The lists are then refilled, and
 * the selection is kept by matching titles. The chosen grouping is persisted as a title string
 * through SerializedTaskGroupingTitle, with a prefix marking personal titles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    public class NextTaskGroupingsViewModel : PropertyChangedBase, ITaskGroupingsController, ISupportSettingsSerialization
    {
        public event EventHandler SelectedGroupingChanged;

        private INextTaskGroupingItem _selectedCommonGroupingItem;
        private INextTaskGroupingItem _selectedPersonalGroupingItem;
        private readonly ITaskGroupingSettings _taskGroupingSettings;
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Set last in the constructor, so SetGroupingItem saves nothing while construction is
        /// still running.
        /// </summary>
        private readonly bool _isInitialized;
        private readonly ICommand _showEditTaskGroupingsDialog;
        private readonly ITaskGroupingsListSettings _taskGroupingsListSettings;

        /// <summary>
        /// Prefix on the serialized title, so a personal grouping and a common grouping with the
        /// same title can be told apart.
        /// </summary>
        private static string PersonalGroupingMark => @"personal→";

        public NextTaskGroupingsViewModel(IContextWrapper context, IDialogService dialogService, ITaskGroupingSettings taskGroupingSettings, 
            ITaskGroupingsListSettings settings = null, string uniqueName = null)
        {
            UniqueName = uniqueName ?? nameof(NextTaskGroupingsViewModel);
            _context = context;
            _dialogService = dialogService;
            _taskGroupingSettings = taskGroupingSettings;
            _showEditTaskGroupingsDialog = new DelegateCommand(EditPersonalGroupings);
            
            PersonalGroupings = new ObservableCollection<INextTaskGroupingItem>();
            CommonGroupings = new ObservableCollection<INextTaskGroupingItem>();

            // Building the default list settings already calls InvalidateGroupings on this object.
            // That call returns early because this field is still null, so the explicit call below
            // does the first fill.
            this._taskGroupingsListSettings = settings ?? new TaskGroupingsListSettings(this, context.GetSettingsProvider(), DefaultSettingsFeatures.TasksGroupingsFeatureKey);
            InvalidateGroupings();

            _isInitialized = true;
        }

        [SerializableSetting]
        public string SerializedTaskGroupingTitle
        {
            get
            {
                // The personal list is checked for the personal selection instead of testing it
                // for null. If that selection is in the list, the title gets the mark, as in
                // personal→My view. Otherwise the plain title of the selected item is written.
                if (SelectedTaskGroupingItem == null)
                    return null;

                if (!PersonalGroupings.Contains(SelectedPersonalGroupingItem))
                    return SelectedTaskGroupingItem.Title;

                return PersonalGroupingMark + SelectedTaskGroupingItem.Title;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                // The split gives two parts only when the mark occurs exactly once: personal→My
                // view becomes an empty string and My view. A marked value with no matching
                // personal title changes nothing. Values that do not split into two parts are
                // matched whole against common titles.
                var personalGroupingName = value.Split(new[] { PersonalGroupingMark }, StringSplitOptions.None);
                if (personalGroupingName.Length == 2)
                {
                    var grouping = PersonalGroupings.FirstOrDefault(x => x.Title == personalGroupingName[1]);
                    if (grouping != null)
                    {
                        SetPersonalGroupingItem(grouping);
                        return;
                    }
                }
                else
                {
                    var grouping = CommonGroupings.FirstOrDefault(x => x.Title == value);
                    if (grouping != null)
                        SetCommonGroupingItem(grouping);
                }
            }
        }


        public ICommand ShowEditGroupingsDialog => _showEditTaskGroupingsDialog;

        public ObservableCollection<INextTaskGroupingItem> CommonGroupings { get; }

        public ObservableCollection<INextTaskGroupingItem> PersonalGroupings { get; }

        public INextTaskGroupingItem SelectedCommonGroupingItem
        {
            get => _selectedCommonGroupingItem;
            set => SetCommonGroupingItem(value);
        }

        public INextTaskGroupingItem SelectedPersonalGroupingItem
        {
            get => _selectedPersonalGroupingItem;
            set => SetPersonalGroupingItem(value);
        }

        /// <summary>
        /// Common wins if both were somehow set, although the setters keep at most one of them
        /// non-null.
        /// </summary>
        public INextTaskGroupingItem SelectedTaskGroupingItem => SelectedCommonGroupingItem ?? SelectedPersonalGroupingItem ;
        public string UniqueName { get; }

        /// <summary>
        /// Selects the grouping in whichever list contains it, or clears both selections on null.
        /// It then saves the settings once construction is done. A grouping found in neither list
        /// changes nothing but is still followed by a save.
        /// </summary>
        public void SetGroupingItem(INextTaskGroupingItem grouping)
        {
            if (CommonGroupings.Contains(grouping))
                SelectedCommonGroupingItem = grouping;
            
            if (PersonalGroupings.Contains(grouping))
                SelectedPersonalGroupingItem = grouping;

            if (grouping == null)
            {
                SelectedPersonalGroupingItem = null;
                SelectedCommonGroupingItem = null;
            }

            if (_isInitialized)
                SettingsSerializer.Current.Save(this);
        }

        public void InvalidateGroupings()
        {
            // This null check absorbs the call that arrives while the constructor is still
            // building the list settings.
            if (this._taskGroupingsListSettings == null)
                return;

            InvalidateCommonFiltersView();
            InvalidatePersonalFiltersView();
        }

        private void SetCommonGroupingItem(INextTaskGroupingItem grouping)
        {
            // The same instance is ignored. So is a non-null grouping whose title is not in the
            // common list. The stored value is the instance passed in, not the list entry that
            // matched by title.
            if (ReferenceEquals(grouping, _selectedCommonGroupingItem)) 
                return;

            if (grouping == null)
            {
                _selectedCommonGroupingItem = null;
                NotifyOfPropertyChange(nameof(SelectedCommonGroupingItem));
                SelectedGroupingChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            var item = CommonGroupings.FirstOrDefault(x => x.Title == grouping.Title);
            if (item == null)
                return;

            _selectedCommonGroupingItem = grouping;
            NotifyOfPropertyChange(nameof(SelectedCommonGroupingItem));

            // If a personal grouping was selected, clearing it raises its own change event, so one
            // switch can fire SelectedGroupingChanged twice.
            SelectedPersonalGroupingItem = null;

            SelectedGroupingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Mirrors SetCommonGroupingItem with the lists swapped. Setting common to null here
        /// re-enters SetCommonGroupingItem, which returns at once when common is already null.
        /// </summary>
        private void SetPersonalGroupingItem(INextTaskGroupingItem grouping)
        {
            if (ReferenceEquals(grouping, _selectedPersonalGroupingItem)) 
                return;

            if (grouping == null)
            {
                _selectedPersonalGroupingItem = null;
                NotifyOfPropertyChange(nameof(SelectedPersonalGroupingItem));
                SelectedGroupingChanged?.Invoke(this, EventArgs.Empty);
                return;
            }


            var item = PersonalGroupings.FirstOrDefault(x => x.Title == grouping.Title);
            if (item == null)
                return;

            _selectedPersonalGroupingItem = grouping;
            NotifyOfPropertyChange(nameof(SelectedPersonalGroupingItem));

            SelectedCommonGroupingItem = null;

            SelectedGroupingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the personal groupings editor. It builds the editor view and its view model and
        /// wraps them in a settings feature under the groupings key. It then asks the group of the
        /// current person's settings item to edit that item.
        /// </summary>
        private void EditPersonalGroupings()
        {
            var view = new CommonTaskGroupingsEditor
            {
                DataContext = new CommonTaskGroupingsEditorViewModel(_context, _dialogService)
            };

            var features = new CommonTaskGroupingsSettingsFeature(
                DefaultSettingsFeatures.TasksGroupingsFeatureKey,
                Resources.EditTaskPersonalGroupingsDialogCaption,
                view);

            var personalSettings = _taskGroupingSettings.GetPersonalSettingsItem(features);
            personalSettings.SettingsGroup.EditSettingsItem(personalSettings);
        }

        private void InvalidateCommonFiltersView()
        {
            // The list is cleared and refilled instead of merged. Items from the list settings can
            // be new instances after each change.
            CommonGroupings.Clear();
            foreach (var filter in _taskGroupingsListSettings.CommonGroupings)
            {
                CommonGroupings.Add(filter);
            }

            // The selection is kept by title. A reselected new instance is not reference-equal to
            // the old one, so SelectedGroupingChanged fires even though the title is unchanged. If
            // the title is gone, the selection becomes null.
            var selectedItem = 
                CommonGroupings.FirstOrDefault(x => 
                    x.Title == _selectedCommonGroupingItem?.Title);

            SelectedCommonGroupingItem = selectedItem;
        }

        private void InvalidatePersonalFiltersView()
        {
            PersonalGroupings.Clear();
            foreach (var filter in _taskGroupingsListSettings.PersonalGroupings)
            {
                PersonalGroupings.Add(filter);
            }

            var selectedItem = 
                PersonalGroupings.FirstOrDefault(x =>
                    x.Title == _selectedPersonalGroupingItem?.Title);

            SelectedPersonalGroupingItem = selectedItem;
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
