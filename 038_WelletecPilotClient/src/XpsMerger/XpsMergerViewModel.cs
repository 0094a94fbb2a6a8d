/*
 * Top-level view model for the merge tool: builds the file list and the edit view model, which
 * share one document content provider, progress handler and exception listener, and passes both to
 * the base through SetModels. It also persists the last used directory as a per-user setting and
 * forwards the add-file and add-documents calls it receives to the file list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Xps.Print;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.XpsRender.Merger;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.XpsMerger
{
    public class XpsMergerViewModel : MergerViewModelBase, ISupportSettingsSerialization
    {
        private readonly IDialogService _dialogService;
        private readonly FilesListPreviewModel _filesListPreviewModel;

        public XpsMergerViewModel(IDialogService dialogService, 
                                    IContextWrapper context, 
                                    IConnectionListener connectionListener,
                                    IMultiSelectManager multiSelectManager,
                                    IExceptionListener exceptionListener, 
                                    IMergeSettings mergeSettings,
                                    IExtensionsObserver extensionsObserver,
                                    IProgressHandler progressHandler)
            : base(new ComposerDialogService(dialogService), progressHandler)
        {
            _dialogService = dialogService;
            
            SettingsSerializer.Current.Restore(this);

            // One provider is shared by the file list and the edit view, so both read document
            // content through the same dispatcher and repository.
            var contentProvider = new DocumentContentProvider(dialogService.UiThreadDispatcher, context.GetRepository());
            _filesListPreviewModel = new FilesListPreviewModel(context.SortingService, dialogService, context, connectionListener, multiSelectManager.FileSaveProvider, exceptionListener, GenerateDocumentCommand, contentProvider, progressHandler);
            var editViewModel = new EditViewModel(new ComposerDialogService(dialogService), _filesListPreviewModel, exceptionListener, new PilotPrintDialogFactory(new SdkPrintHandler(extensionsObserver)), mergeSettings, extensionsObserver, contentProvider, progressHandler, context.GetRepository(), new ProjectExplorerDocumentReceiver(dialogService));

            SetModels(_filesListPreviewModel, editViewModel);
        }

        /// <summary>
        /// Stored per user at version 1; reads and writes go straight to the edit view model's
        /// initial directory.
        /// </summary>
        [SerializableSetting(StoreKind.User, Version = 1)]
        public string SavedDirectoryPath
        {
            get
            {
                return EditViewModel.InitialDirectoryPath;
            }

            set
            {
                EditViewModel.InitialDirectoryPath = value;
            }
        }

        /// <summary>
        /// Fixed key returned to the settings serializer for this view model.
        /// </summary>
        public string UniqueName => "XpsMergerViewModel";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returns false for every stored value and version, leaving the value unchanged.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        /// <summary>
        /// Posts the work to the UI dispatcher and returns at once, so it can be called from any
        /// thread; the callback then runs on the UI thread.
        /// </summary>
        public void AddFile(DocumentInfo document, Action<bool> completedCallback)
        {
            _dialogService.UiThreadDispatcher.BeginInvoke(new Action(() =>
            {
                _filesListPreviewModel.AddFile(document, completedCallback);
            }));
        }

        public void AddDocuments(IEnumerable<IObject> documents)
        {
            // Unlike AddFile, this call goes straight to the file list on the calling thread.
            _filesListPreviewModel.AddDocuments(documents);
        }
    }
}
