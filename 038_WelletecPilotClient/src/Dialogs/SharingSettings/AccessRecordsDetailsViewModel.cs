/*
 * Edits one or more selected access records at once, showing each permission flag, the access
 * type, the inheritance mode and the valid-through date as one merged value that reads null or a
 * "multiple values" item when the records disagree. Setters write straight into every selected
 * AccessRecordViewModel. After each flag change the combined agreed rights are checked against the
 * Inheritable level of the current access intersection, and inheritance is forced to None when
 * they no longer fit. Which flags and choices are editable comes from the intersection's Summ and
 * Inheritable levels and from the admin flag. The date lives in a nested DateTimeViewModel and
 * reaches the records only when Invalidate is called.
 */
using Welletec.Pilot.DataClasses;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Dialogs.TypeSelector;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.ClientCore.ObjectCard.DateTimeView;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.Controls.Access;
using Welletec.Pilot.VisualElements.Tools;
using DateTimeViewModel = Welletec.Pilot.ClientCore.ObjectCard.DateTimeView.DateTimeViewModel;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView;

namespace Welletec.Pilot.Client.Dialogs.SharingSettings
{
    public class AccessRecordsDetailsViewModel : PropertyChangedBase, IDateTimeViewModelHost
    {
        /// <summary>
        /// The caller's list is stored by reference, so every setter mutates the caller's record
        /// objects. An empty list makes the getters return false, null or an empty string instead
        /// of failing.
        /// </summary>
        private readonly List<AccessRecordViewModel> _selectedAccessRecords;
        /// <summary>
        /// Summ decides which flags can be toggled. Inheritable decides whether the rights the
        /// selection agrees on may still be inherited.
        /// </summary>
        private readonly AccessLevelPair _currentAccessIntersection;
        private readonly bool _isAdmin;
        private IObjectCardViewModelContext _context;
        private readonly bool _isIheritableRecordsSelected;
        private readonly bool _isNotInheritableRecordsSelected;

        public AccessRecordsDetailsViewModel(IObjectCardViewModelContext context, List<AccessRecordViewModel> selectedAccessRecords,
            AccessLevelPair currentAccessIntersection, bool isReadonly, bool isAdmin)
        {
            _selectedAccessRecords = selectedAccessRecords;
            // Both values are computed once here, so later changes to a record's IsInheritable are
            // not reflected in them.
            _isIheritableRecordsSelected = _selectedAccessRecords.Any(x => x.IsInheritable);
            _isNotInheritableRecordsSelected = _selectedAccessRecords.Any(x => !x.IsInheritable);
            _currentAccessIntersection = currentAccessIntersection;
            _isAdmin = isAdmin;
            _context = context;
            // Any record with an edit limitation makes the whole selection read-only, even when
            // the caller allowed editing.
            IsReadonly = isReadonly || selectedAccessRecords.Any(x=>x.EditLimitation != EditLimitationReason.None);

            // Seeded with the date all records share, or null when their dates differ or equal
            // DateTime.MaxValue. This object is passed as the IDateTimeViewModelHost.
            DateTimeViewModel = new DateTimeViewModel(context, GetSelectedRecordsValidThrough(), this, Resources.ValidThroughColumnCaption,
                true, true, () => false, null, false, null);

            SelectApplicableTypesCommand = new DelegateCommand(SelectApplicableTypes);
        }

        public bool IsReadonly { get; }

        /// <summary>
        /// Tri-state value: true or false when all selected records agree on the flag, null when
        /// they differ. Setting the value applies it to every record, and null counts as false. The
        /// other flag properties below follow the same pattern.
        /// </summary>
        public bool? View
        {
            get { return GetFlag(AccessLevel.View); }
            set
            {
                SetFlag(AccessLevel.View, value);
                NotifyOfPropertyChange(nameof(View));
            }
        }

        /// <summary>
        /// Enabled only when the flag is part of the intersection's Summ level. The other CanSet
        /// properties work the same way.
        /// </summary>
        public bool CanSetView
        {
            get { return CanSetFlag(AccessLevel.View); }
        }

        public bool? Create
        {
            get { return GetFlag(AccessLevel.Create); }
            set
            {
                SetFlag(AccessLevel.Create, value);
                NotifyOfPropertyChange(nameof(Create));
            }
        }

        public bool CanSetCreate
        {
            get { return CanSetFlag(AccessLevel.Create); }
        }

        public bool? Approve
        {
            get { return GetFlag(AccessLevel.Approve); }
            set
            {
                SetFlag(AccessLevel.Approve, value);
                NotifyOfPropertyChange(nameof(Approve));
            }
        }

        public bool CanSetApprove
        {
            get { return CanSetFlag(AccessLevel.Approve); }
        }

        public bool? EditAttributes
        {
            get { return GetFlag(AccessLevel.EditAttributes); }
            set
            {
                SetFlag(AccessLevel.EditAttributes, value);
                NotifyOfPropertyChange(nameof(EditAttributes));
            }
        }

        public bool CanSetEditAttributes
        {
            get { return CanSetFlag(AccessLevel.EditAttributes); }
        }

        public bool? EditFiles
        {
            get { return GetFlag(AccessLevel.EditFiles); }
            set
            {
                SetFlag(AccessLevel.EditFiles, value);
                NotifyOfPropertyChange(nameof(EditFiles));
            }
        }

        public bool CanSetEditFiles
        {
            get { return CanSetFlag(AccessLevel.EditFiles); }
        }

        public bool? Delete
        {
            get { return GetFlag(AccessLevel.Delete); }
            set
            {
                SetFlag(AccessLevel.Delete, value);
                NotifyOfPropertyChange(nameof(Delete));
            }
        }

        public bool CanSetDelete
        {
            get { return CanSetFlag(AccessLevel.Delete); }
        }

        public bool? Freeze
        {
            get { return GetFlag(AccessLevel.Freeze); }
            set
            {
                SetFlag(AccessLevel.Freeze, value);
                NotifyOfPropertyChange(nameof(Freeze));
            }
        }

        public bool CanSetFreeze
        {
            get { return CanSetFlag(AccessLevel.Freeze); }
        }
        
        /// <summary>
        /// Unlike the other flags, Share is not folded into GetSelectedAccess, so toggling it does
        /// not change the combined rights used for the inheritance check.
        /// </summary>
        public bool? Share
        {
            get { return GetFlag(AccessLevel.Share); }
            set
            {
                SetFlag(AccessLevel.Share, value);
                NotifyOfPropertyChange(nameof(Share));
            }
        }

        public bool CanSetShare
        {
            get { return CanSetFlag(AccessLevel.Share); }
        }

        /// <summary>
        /// Built lazily on first access and then cached, so its items and their enabled states
        /// reflect the selection at that moment.
        /// </summary>
        private ObservableCollection<MultipleValueItem<AccessType>> _typesItemsSource;
        public ObservableCollection<MultipleValueItem<AccessType>> TypesItemsSource
        {
            get
            {
                if (_typesItemsSource == null)
                {
                    _typesItemsSource = new ObservableCollection<MultipleValueItem<AccessType>>();

                    // True when at least two distinct types are selected. Because the collection
                    // is cached, the multiple-values entry stays even after the records are later
                    // unified.
                    var any = _selectedAccessRecords.Select(x => x.Type).Distinct().Count() > 1;
                    var hasProhibitive = _selectedAccessRecords.Any(x => x.Type == AccessType.Deny);
                    if (any)
                    {
                        _typesItemsSource.Add(MultipleValueItem<AccessType>.MultipleValues());
                    }
                    // Allow is enabled unless a Deny record is selected, but admins can always
                    // choose it. Deny is enabled only for admins. For example, a non-admin with
                    // one Allow and one Deny record gets Multiple, then Allow disabled, then Deny
                    // disabled.
                    _typesItemsSource.Add(new MultipleValueItem<AccessType>(AccessType.Allow, Client.Properties.Resources.AccessTypeAllow,
                        !hasProhibitive || _isAdmin));
                    _typesItemsSource.Add(new MultipleValueItem<AccessType>(AccessType.Deny, Client.Properties.Resources.AccessTypeDeny, _isAdmin));
                }

                return _typesItemsSource;
            }
        }

        public bool CanSetType
        {
            get { return _isAdmin; }
        }

        public MultipleValueItem<AccessType> Type
        {
            get
            {
                // Returns null for an empty selection, the multiple-values item when types differ,
                // and otherwise the matching concrete item.
                if (!IsAnySelected)
                {
                    return null;
                }

                var type = _selectedAccessRecords[0].Type;
                if (_selectedAccessRecords.Any(access => access.Type != type))
                {
                    return TypesItemsSource.FirstOrDefault(x => x.IsMultipleValues);
                }
                return TypesItemsSource.FirstOrDefault(x => x.Value == type && !x.IsMultipleValues);
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                foreach (var record in _selectedAccessRecords)
                {
                    // Choosing the multiple-values item restores each record's own original type
                    // from OriginalAccessRecord instead of forcing one value.
                    record.Type = value.IsMultipleValues ? record.OriginalAccessRecord.Access.Type : value.Value;
                }

                // Every type change strips the Full bits from all records, and SetFlag then runs
                // its inheritance check. Refreshing all properties updates every flag checkbox at
                // once.
                SetFlag(AccessLevel.Full, false);
                NotifyOfAllPropertiesChanged();
            }
        }

        private ObservableCollection<MultipleValueItem<AccessInheritance>> _inheritanceItemsSource;

        public ObservableCollection<MultipleValueItem<AccessInheritance>> InheritanceItemsSource
        {
            get
            {
                if (_inheritanceItemsSource == null)
                {
                    _inheritanceItemsSource = new ObservableCollection<MultipleValueItem<AccessInheritance>>();

                    var any = _selectedAccessRecords.Select(x => x.Inheritance).Distinct().Count() > 1;
                    if (any)
                    {
                        _inheritanceItemsSource.Add(MultipleValueItem<AccessInheritance>.MultipleValues());
                    }

                    // None is always present and enabled. InheritUntilSecret uses
                    // CanSetInheritance as it stood when the collection was first built, and
                    // InheritWholeSubtree is open only to admins.
                    _inheritanceItemsSource.Add(new MultipleValueItem<AccessInheritance>(
                        AccessInheritance.None,
                        Client.Properties.Resources.InheritanceNone, true));
                    _inheritanceItemsSource.Add(new MultipleValueItem<AccessInheritance>(
                        AccessInheritance.InheritUntilSecret,
                        Client.Properties.Resources.InheritanceUntilSecret, CanSetInheritance));
                    _inheritanceItemsSource.Add(new MultipleValueItem<AccessInheritance>(
                        AccessInheritance.InheritWholeSubtree,
                        Client.Properties.Resources.InheritanceWholeSubtree, _isAdmin));

                    return _inheritanceItemsSource;
                }

                return _inheritanceItemsSource;
            }
        }

        public MultipleValueItem<AccessInheritance> Inheritance
        {
            get
            {
                if (!IsAnySelected)
                {
                    return null;
                }

                var inheritance = _selectedAccessRecords[0].Inheritance;

                if (_selectedAccessRecords.Any(access => access.Inheritance != inheritance))
                {
                    return InheritanceItemsSource.FirstOrDefault(x => x.IsMultipleValues);
                }
                return InheritanceItemsSource.FirstOrDefault(x => x.Value == inheritance && !x.IsMultipleValues);
            }
            // The value must not be null, because it is dereferenced once for each record.
            // Choosing the multiple-values item restores each record's original inheritance.
            set
            {
                foreach (var record in _selectedAccessRecords)
                {
                    record.Inheritance = value.IsMultipleValues ? record.OriginalAccessRecord.Access.Inheritance : value.Value;
                }
                NotifyOfPropertyChange(nameof(Inheritance));
            }
        }

        /// <summary>
        /// True when every right the selection agrees on lies within the intersection's Inheritable
        /// level.
        /// </summary>
        public bool CanSetInheritance
        {
            get { return GetInheritanceFlag(); }
        }

        public DateTimeViewModel DateTimeViewModel { get; }

        /// <summary>
        /// True only when all records share one date that is not DateTime.MaxValue, the value this
        /// class uses for "no limit".
        /// </summary>
        public bool ValidThroughSelected
        {
            get
            {
                var selectedRecordsValidThrough = GetSelectedRecordsValidThrough();
                return selectedRecordsValidThrough != null;
            }
        }

        public bool IsAnySelected
        {
            get { return _selectedAccessRecords.Any(); }
        }

        public bool IsEditingEnabled
        {
            get { return IsAnySelected && !IsReadonly; }
        }

        public bool IsOneSelected
        {
            get
            {
                return _selectedAccessRecords.Count == 1;
            }
        }
        
        public string HostId
        {
            get { return "validThrough"; }
        }

        public ICommand SelectApplicableTypesCommand { get; }

        /// <summary>
        /// A summary is shown only for a single selection; otherwise the result is empty.
        /// </summary>
        public string ApplicableTypesString
        {
            get
            {
                if (_selectedAccessRecords.Count != 1)
                {
                    return string.Empty;
                }
                return _selectedAccessRecords[0].TypeIdsString;
            }
        }

        /// <summary>
        /// Opens a type selector seeded with the record's current TypeIds. The checked ids are
        /// written back and the summary refreshed only when the dialog returns true; cancel or null
        /// leaves the record unchanged.
        /// </summary>
        private void SelectApplicableTypes()
        {
            if (_selectedAccessRecords == null || _selectedAccessRecords.Count != 1)
            {
                return;
            }

            var selectedAccessRecord = _selectedAccessRecords[0];
            var typeSelectorViewModel = new TypeSelectorViewModel(_context.Context.GetRepository(), selectedAccessRecord.TypeIds);

            if (_context.DialogService.ShowDialog(typeSelectorViewModel) == true)
            {
                selectedAccessRecord.TypeIds = typeSelectorViewModel.CheckedTypeIds;

                NotifyOfPropertyChange(nameof(ApplicableTypesString));
            }
        }

        /// <summary>
        /// Обновить данные модели в соответствии с введёнными значениями
        /// </summary>
        public void Invalidate()
        {
            // An empty deadline is stored as DateTime.MaxValue, meaning no limit.
            var deadline = DateTimeViewModel.Deadline ?? DateTime.MaxValue;

            // An empty deadline over records with differing dates keeps each record's own date.
            if (DateTimeViewModel.Deadline == null &&
                _selectedAccessRecords.Any(x => x.ValidThrough != _selectedAccessRecords[0].ValidThrough))
            {
                return;
            }

            // One date then applies to every record. For example, clearing the field over records
            // that all share one date sets each of them to MaxValue, which removes the limit.
            foreach (var record in _selectedAccessRecords)
            {
                record.ValidThrough = deadline;
            }
        }
        /// <summary>
        /// Example: with levels View|Create and View, View reads true while Create reads null. An
        /// empty selection reads false rather than null.
        /// </summary>
        private bool? GetFlag(AccessLevel flag)
        {
            if (!IsAnySelected)
            {
                return false;
            }
            
            var hasFlag = _selectedAccessRecords[0].AccessLevel.HasFlag(flag);

            if (_selectedAccessRecords.Any(access => access.AccessLevel.HasFlag(flag) != hasFlag))
            {
                return null;
            }

            return hasFlag;
        }

        private void SetFlag(AccessLevel flag, bool? value)
        {
            // Picking the indeterminate state therefore clears the flag on every record.
            value = value ?? false;
            
            foreach (var record in _selectedAccessRecords)
            {
                // Sets or clears only this bit on each record and leaves its other bits unchanged.
                record.AccessLevel = value.Value ? record.AccessLevel | flag : record.AccessLevel & ~flag;
            }

            // If the new agreed rights exceed the Inheritable level, inheritance drops to None.
            // None is always in InheritanceItemsSource, so the Inheritance setter never receives
            // null here.
            var selectedAccess = GetSelectedAccess();
            if (!_currentAccessIntersection.Inheritable.HasFlag(selectedAccess))
            {
                Inheritance = InheritanceItemsSource.FirstOrDefault(x => x.Value == AccessInheritance.None);
            }
            NotifyOfPropertyChange(nameof(CanSetInheritance));
        }

        private bool CanSetFlag(AccessLevel flag)
        {
            return _currentAccessIntersection.Summ.HasFlag(flag);
        }

        /// <summary>
        /// Returns null for an empty selection, when dates differ, or when the shared date is
        /// DateTime.MaxValue. Example: two records with the same finite date return that date,
        /// while one finite date plus MaxValue returns null.
        /// </summary>
        private DateTime? GetSelectedRecordsValidThrough()
        {
            if (!IsAnySelected)
            {
                return null;
            }

            DateTime? validThrough = _selectedAccessRecords.All(x => x.ValidThrough == _selectedAccessRecords[0].ValidThrough)
                ? _selectedAccessRecords[0].ValidThrough
                : (DateTime?)null;

            validThrough = validThrough == DateTime.MaxValue ? null : validThrough;
            return validThrough;
        }

        /// <summary>
        /// Counts only the flags that every record has, so mixed flags (null) are left out. For
        /// example, View true and Create null gives View only.
        /// </summary>
        private AccessLevel GetSelectedAccess()
        {
            AccessLevel accessLevel = AccessLevel.None;

            if (View == true)
            {
                accessLevel |= AccessLevel.View;
            }

            if (Create == true)
            {
                accessLevel |= AccessLevel.Create;
            }

            if (Approve == true)
            {
                accessLevel |= AccessLevel.Approve;
            }

            if (EditAttributes == true)
            {
                accessLevel |= AccessLevel.EditAttributes;
            }

            if (EditFiles == true)
            {
                accessLevel |= AccessLevel.EditFiles;
            }

            if (Delete == true)
            {
                accessLevel |= AccessLevel.Delete;
            }

            if (Freeze == true)
            {
                accessLevel |= AccessLevel.Freeze;
            }

            return accessLevel;
        }

        private bool GetInheritanceFlag()
        {
            if (!IsAnySelected)
            {
                return false;
            }

            var accessLevel = GetSelectedAccess();

            // Enum.HasFlag with None returns true, so a selection that agrees on no rights counts
            // as inheritable.
            return _currentAccessIntersection.Inheritable.HasFlag(accessLevel);
        }
    }
}
