using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using log4net;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.Dialogs.ObjectsExplorer;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.AutoImport
{
    /// <summary>
    /// The auto-import window's model: the document a tracker or the printer brought in, the folder
    /// the window's object list shows and the item picked in it; saving opens the new document's
    /// card for the chosen type in that folder with the file.
    /// </summary>
    public class AutoimportViewModel : PropertyChangedBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AutoimportViewModel));

        private readonly IViewModelContext _viewModelContext;
        private readonly DelegateCommand _saveCommand;
        private DocumentInfo _documentInfo;
        private INodeViewModel _currentParent;
        private INodeViewModel _selectedItem;
        private INType _selectedType;

        public AutoimportViewModel(IViewModelContext viewModelContext, IApplicationSettingsProvider settingsProvider)
        {
            _viewModelContext = viewModelContext;
            var context = viewModelContext.Context;
            var listViewModel = new ObjectsExplorerListViewModel(viewModelContext,
                new ObjectsViewProperties(new ProjectionsRepository.ListViewTypeFilter(() => context.GetRepository())), new NodeViewModelFactory(), settingsProvider);
            ObjectListViewerViewModel = new ObjectsExplorerObjectListViewerViewModel(listViewModel, viewModelContext.EventAggregator,
                context, viewModelContext.ConnectionListener, viewModelContext.ViewModelFactory, viewModelContext.DialogService);
            _saveCommand = new DelegateCommand(Save, () => DocumentInfo != null && SelectedType != null);
        }

        /// <summary>
        /// The folders the window's list shows.
        /// </summary>
        public ObjectListViewerViewModel ObjectListViewerViewModel { get; }

        /// <summary>
        /// The types a document with files can be made of.
        /// </summary>
        public IEnumerable<INType> Types => _viewModelContext.Context.GetRepository()?.GetTypes().Values
            .Where(t => t.HasFiles && !t.IsDeleted && !t.IsService).OrderBy(t => t.Title).ToList() ?? new List<INType>();

        public INType SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                NotifyOfPropertyChange(nameof(SelectedType));
                _saveCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand SaveCommand => _saveCommand;

        public DocumentInfo DocumentInfo
        {
            get => _documentInfo;
            set
            {
                _documentInfo = value;
                NotifyOfPropertyChange(nameof(DocumentInfo));
                NotifyOfPropertyChange(nameof(Types));
                _saveCommand.RaiseCanExecuteChanged();
            }
        }

        public INodeViewModel CurrentParent
        {
            get => _currentParent;
            set
            {
                _currentParent = value;
                NotifyOfPropertyChange(nameof(CurrentParent));
            }
        }

        public INodeViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// The document to show, or null when there is none or its file can no longer be read (it
        /// may be gone or locked by the time the window would open).
        /// </summary>
        public DocumentInfo PrepareDocument(DocumentInfo document)
        {
            if (document == null)
            {
                return null;
            }

            try
            {
                using (document.GetStream())
                {
                }
                return document;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Logger.Warn($"Auto import: {document.Name} cannot be read", e);
                return null;
            }
        }

        /// <summary>
        /// The card of the new document opens in the list's current folder (its root without one),
        /// with the imported file.
        /// </summary>
        private void Save()
        {
            var parentId = (CurrentParent as IObjectNodeViewModel)?.GetRealNode().StorageItem.Id ?? DObject.RootId;
            // A document the printer brought in has no file of its own: its content goes to a temporary one.
            var filePath = DocumentInfo.FullSourcePath;
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
                filePath = Path.Combine(folder, DocumentInfo.Name);
                using (var source = DocumentInfo.GetStream())
                using (var target = File.Create(filePath))
                    source.CopyTo(target);
            }
            _viewModelContext.DialogService.ShowCreateObjectDialog(SelectedType, parentId, null, null, _viewModelContext,
                ObjectListViewerViewModel.ObjectsListViewModel, true, null, filePath);
        }

        /// <summary>
        /// Drops the document and the list's folder and selection when the window closes or the
        /// document cannot be shown.
        /// </summary>
        public void Clear()
        {
            DocumentInfo = null;
            CurrentParent = null;
            SelectedItem = null;
        }
    }
}
