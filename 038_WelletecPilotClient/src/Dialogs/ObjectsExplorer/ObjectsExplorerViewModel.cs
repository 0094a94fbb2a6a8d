using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.Properties;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.ObjectsExplorer
{
    /// <summary>
    /// Backs the dialog that picks objects from the explorer's list. OK is enabled when the
    /// selection count fits the multiselect mode and the caller's check accepts the selected
    /// objects; the check's message is shown under the list. Shortcuts may be returned as the
    /// objects they point at.
    /// </summary>
    public class ObjectsExplorerViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> _canOkFunc;
        private readonly DelegateCommand _okCommand;
        private List<INodeViewModel> _selectedNodes = new List<INodeViewModel>();
        private bool _allowMultiselect;
        private bool _canAccept;
        private string _infoMessage;
        private int _checkVersion;

        public ObjectsExplorerViewModel(IViewModelContext viewModelContext, ObjectsViewProperties viewProperties, string okButtonText,
            Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, IApplicationSettingsProvider settingsProvider)
        {
            _viewModelContext = viewModelContext;
            _canOkFunc = canOkFunc;

            var listViewModel = new ObjectsExplorerListViewModel(viewModelContext, viewProperties, new NodeViewModelFactory(), settingsProvider);
            ObjectListViewerViewModel = new ObjectsExplorerObjectListViewerViewModel(listViewModel, viewModelContext.EventAggregator,
                viewModelContext.Context, viewModelContext.ConnectionListener, viewModelContext.ViewModelFactory, viewModelContext.DialogService);
            ObjectListViewerViewModel.SelectedNodesChanged += OnSelectedNodesChanged;

            _okCommand = new DelegateCommand(Accept, () => _canAccept) { Caption = okButtonText ?? Resources.SelectString };
            Title = okButtonText;
        }

        public string Title { get; set; }

        public ObjectListViewerViewModel ObjectListViewerViewModel { get; }

        public ICommand OkCommand => _okCommand;

        /// <summary>
        /// Shortcuts in the selection are returned as the objects they point at.
        /// </summary>
        public bool ReturnSourceObjectsForShortcuts { get; set; }

        public bool AllowMultiselect
        {
            get { return _allowMultiselect; }
            set
            {
                _allowMultiselect = value;
                NotifyOfPropertyChange(nameof(AllowMultiselect));
                UpdateCanAccept();
            }
        }

        /// <summary>
        /// The reason the caller's check gave for refusing the selection, or null.
        /// </summary>
        public string InfoMessage
        {
            get { return _infoMessage; }
            private set
            {
                _infoMessage = value;
                NotifyOfPropertyChange(nameof(InfoMessage));
            }
        }

        public IEnumerable<INodeViewModel> SelectedObjects
        {
            get
            {
                if (!ReturnSourceObjectsForShortcuts)
                {
                    return _selectedNodes;
                }
                return _selectedNodes
                    .Select(n => n is IObjectNodeViewModel o ? (INodeViewModel)o.GetRealNode() : n)
                    .ToList();
            }
        }

        public void SetOkCommandCaption(string okCommandCaption)
        {
            _okCommand.Caption = okCommandCaption;
        }

        private void OnSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            // The open folder stands in the selection when nothing is picked; it is not a choice.
            _selectedNodes = (e.SelectedNodes ?? Enumerable.Empty<INodeViewModel>())
                .Where(n => !ReferenceEquals(n, ObjectListViewerViewModel.CurrentParent))
                .ToList();
            UpdateCanAccept();
        }

        /// <summary>
        /// The caller's check runs asynchronously; a result that arrives after a newer selection is
        /// dropped.
        /// </summary>
        private async void UpdateCanAccept()
        {
            var version = ++_checkVersion;
            var objects = SelectedObjects.OfType<IObjectNodeViewModel>().Select(n => n.StorageItem).ToList();
            var countFits = AllowMultiselect ? objects.Any() : objects.Count == 1;

            var canAccept = false;
            string message = null;
            if (countFits)
            {
                var result = await _canOkFunc(objects);
                if (version != _checkVersion)
                {
                    return;
                }
                canAccept = result.Item1;
                message = result.Item2;
            }

            _canAccept = canAccept;
            InfoMessage = message;
            _okCommand.RaiseCanExecuteChanged();
        }

        private void Accept()
        {
            CloseView(true);
        }
    }
}
