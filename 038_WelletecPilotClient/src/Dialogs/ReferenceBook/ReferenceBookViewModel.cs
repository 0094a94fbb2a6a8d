/*
 * Drives the reference-book picker: a tree rooted at the configuration's Source, from which the
 * user checks or selects objects and confirms with SubmitCommand. The recycle-bin and
 * available-for-me nodes are hidden, and searches can be limited to the element types the
 * configuration names. AllowChecking decides whether the picked items come from checked or
 * selected nodes. CanSubmit is re-evaluated whenever checks or selection change and allows a
 * submit only when the picked set differs from the initially checked one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.ReferenceBook
{
    internal class ReferenceBookViewModel : ObjectsTreeViewModel, ITitleProvider
    {
        private readonly IBookConfiguration _referenceBookConfiguration;
        private readonly DelegateCommand<string> _searchCommand;
        private readonly DelegateCommand _submitCommand;
        private string _searchString;
        /// <summary>
        /// Both default to true; callers change them through SetAllowChecking and
        /// SetAllowMultiselect.
        /// </summary>
        private bool _allowChecking = true;
        private bool _allowMultiSelect = true;

        public ReferenceBookViewModel(
            ObjectsViewProperties viewProperties,
            IBookConfiguration referenceBookConfiguration,
            INodeViewModelFactory nodeFactory,
            IViewModelContext viewModelContext,
            string title) : base(referenceBookConfiguration.Source, viewModelContext, viewProperties, nodeFactory)
        {
            _referenceBookConfiguration = referenceBookConfiguration;
            _searchCommand = new DelegateCommand<string>(SearchWithString, CanSearch);
            _submitCommand = new DelegateCommand(Submit, CanSubmit);
            Title = title;
        }

        public string Title { get; set; }

        public DelegateCommand<string> SearchCommand
        {
            get
            {
                return _searchCommand;
            }
        }

        public System.Windows.Input.ICommand SubmitCommand
        {
            get
            {
                return _submitCommand;
            }
        }

        protected override bool ShowRecycleBinNode
        {
            get
            {
                return false;
            }
        }

        protected override bool ShowAvailableForMeNode
        {
            get
            {
                return false;
            }
        }

        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                _searchString = value;
                NotifyOfPropertyChange(() => SearchString);
                // Notifying the search command keeps its enabled state in step with the text,
                // since CanSearch rejects null or empty strings.
                _searchCommand.RaiseCanExecuteChanged();
            }
        }

        public bool AllowChecking
        {
            get
            {
                return _allowChecking;
            }
            private set
            {
                _allowChecking = value;
                NotifyOfPropertyChange(() => AllowChecking);
            }
        }

        public bool AllowMultiSelect
        {
            get
            {
                return _allowMultiSelect;
            }
            private set
            {
                _allowMultiSelect = value;
                NotifyOfPropertyChange(() => AllowMultiSelect);
            }
        }

        private bool CanSearch(string searchString)
        {
            return !string.IsNullOrEmpty(searchString);
        }

        /// <summary>
        /// With checking disabled, the picked items are the selected nodes that are
        /// ObjectNodeViewModel instances; otherwise they are all checked nodes.
        /// </summary>
        public List<ObjectNodeViewModel> GetSelectedItems()
        {
            if (!AllowChecking)
            {
                return SelectedNodes.Where(x => x is ObjectNodeViewModel).Cast<ObjectNodeViewModel>().ToList();
            }

            return CheckedNodes.ToList();
        }

        private bool CanSubmit()
        {
            var checkedObjectsIds = GetSelectedItems().ToList();

            // A sole pick that is the tree's root item can never be submitted.
            if (checkedObjectsIds.Count == 1 && checkedObjectsIds[0] == RootItem)
            {
                return false;
            }
            
            var selectedObjects =
                checkedObjectsIds.Select(i => i.Id).Distinct().ToList();

            // Ids are deduplicated, then compared with the initial ones by count and overlap.
            // Example: initial {A, B} and picked {A, C} both have count 2, but the intersection is
            // 1, so the value has changed. Picked {B, A} intersects in 2, so it has not.
            var isValueChanged = selectedObjects.Count != _initialCheckedNodes.Count ||
                                 _initialCheckedNodes.Intersect(selectedObjects).Count() != selectedObjects.Count;

            // Without multi-select, a change is accepted only when fewer than two distinct objects
            // are picked, so clearing an initial pick also passes.
            return AllowMultiSelect ? isValueChanged : (isValueChanged && selectedObjects.Count < 2);
        }

        protected override void CheckedNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.CheckedNodesChanged(sender, e);
            // _submitCommand is assigned in the constructor body after the base constructor has
            // run, so the null check covers calls made before then.
            _submitCommand?.RaiseCanExecuteChanged();
        }
        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            _submitCommand?.RaiseCanExecuteChanged();
        }

        private bool IsSearchTypesExistsInConfiguration()
        {
            // Type restriction applies only when OnlySearchElementsTypes is set and ElementsTypes
            // holds at least one name; a null list counts as none.
            return _referenceBookConfiguration.OnlySearchElementsTypes
                   && _referenceBookConfiguration.ElementsTypes?.Any() == true;
        }

        protected override bool GetTypesForSearchString(out List<INType> filteredTypes)
        {
            if (!IsSearchTypesExistsInConfiguration())
            {
                filteredTypes = null;
                return false;
            }

            // User types whose Name matches a configured element type, ignoring case, are kept: a
            // configured "document" keeps a type named "Document". If no name matches, the method
            // returns true with an empty list.
            filteredTypes = GetUserTypes()
                .Where(x => _referenceBookConfiguration.ElementsTypes.Contains(x.Name, StringComparer.OrdinalIgnoreCase))
                .ToList();
            return true;
        }

        private void Submit()
        {
            // Closing with true gives the dialog a positive result; the caller reads the picks
            // through GetSelectedItems.
            CloseView(true);
        }

        protected override ObjectsContextMenuBase GetContextMenu()
        {
            return new ReferenceBookViewContextMenu(this, _extentions, _context);
        }

        public void SetOkCommandCaption(string okCommandCaption)
        {
            if (_submitCommand != null)
            {
                _submitCommand.Caption = okCommandCaption;
            }
        }

        public void SetAllowChecking(bool value)
        {
            AllowChecking = value;
        }

        public void SetAllowMultiselect(bool value)
        {
            AllowMultiSelect = value;
        }
    }
}
