/*
 * Turns search text typed in the client into SearchRequest objects for either the task grammar or
 * the document-explorer grammar, and turns SDK query builders into query runners bound to the
 * current repository. Each parse builds a fresh grammar context from the shared context wrapper
 * and hands it a nested dialog service. Every member of that service throws except its UI-thread
 * dispatcher. Parsing and request building therefore have to finish without showing any dialog or
 * posting work through the service's UI-thread methods. The same context object is used first to
 * parse and then to build the request, so the two steps must stay in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Client.Tasks;
using Welletec.Pilot.Client.TasksNext.Search;
using Welletec.Pilot.Client.UserProfile;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Core.Search.QueryRunner;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.UpdateManager.UpdateDialog;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression;
using Welletec.Pilot.VisualElements.Dialogs;
using Hardcodet.Wpf.TaskbarNotification;
using Lucene.Net.Search;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    /// Implements the ClientCore search interface by delegating to grammar factories and
    /// query-runner types; it holds no state besides the context wrapper.
    /// </summary>
    public class SearchExpressionContextService : ClientCore.Search.ISearchExpressionContextService
    {
        /// <summary>
        /// The one context wrapper shared by every grammar context and every client query runner
        /// this service creates.
        /// </summary>
        private readonly IContextWrapper _contextWrapper;

        public SearchExpressionContextService(IContextWrapper contextWrapper)
        {
            _contextWrapper = contextWrapper;
        }

        /// <summary>
        /// Parses a task search expression and returns its request; the returned request depends on
        /// both the culture choice and the filter flag.
        /// </summary>
        public SearchRequest FromNextTaskSearchExpression(string expression, bool invariantCulture, bool nonPersonalFilter)
        {
            // A new throwing dialog service is made for each call and only lives as long as the
            // context that receives it.
            var dialogService = new NotSupportedDialogService(); 
            // Both context classes take the same arguments, so the culture flag only chooses which
            // subclass does the parsing and request building.
            NextTaskSearchExpressionContext context = invariantCulture ? new InvariantCultureNextTaskSearchExpressionContext(_contextWrapper, dialogService) : new NextTaskSearchExpressionContext(_contextWrapper, dialogService);
            
            var visitor = new NextTasksSearchExpressionFactory();
            // The parser fills in the same context that then builds the request, so the request
            // reflects state gathered during parsing.
            ISearchExpression searchExpression = visitor.Parse(expression, context);

            // The filter flag is inverted before it is passed on, so nonPersonalFilter = true
            // arrives as false and nonPersonalFilter = false arrives as true.
            return context.GetSearchRequest(searchExpression, !nonPersonalFilter);
        }

        /// <summary>
        /// Works like the task variant but uses the document-explorer grammar and its context, and
        /// has no filter argument.
        /// </summary>
        public SearchRequest FromDocumentExplorerSearchExpression(string expression, bool invariantCulture)
        {
            var dialogService = new NotSupportedDialogService(); 
            // The culture flag picks the invariant subclass or the default context; the later
            // request building goes through the base type either way.
            SearchExpressionContext context = invariantCulture ? new InvariantCultureSearchExpressionContext(_contextWrapper, dialogService) : new SearchExpressionContext(_contextWrapper, dialogService);

            // The factory name is fully qualified so that the VisualElements grammar factory is
            // used, because a second grammar namespace is imported as well.
            var visitor = new VisualElements.Controls.SearchBox.Grammar.SearchExpressionFactory();
            ISearchExpression searchExpression = visitor.Parse(expression, context);

            // Unlike the task context, this context builds the request from the parsed expression
            // alone.
            return context.GetSearchRequest(searchExpression);
        }

        /// <summary>
        /// Builds the query text from the SDK builder, parses it, and wraps a runner for it in
        /// layers that end with a client runner tied to the repository.
        /// </summary>
        public IObjectQueryRunner GetObjectQueryRunner(Welletec.Pilot.SDK.IQueryBuilder queryBuilder)
        {
            // Only the query string is used; the second element of the built tuple is discarded.
            var (queryString, _) = queryBuilder.Build();
            // One analyzer instance is used for parsing and is also handed to both runner layers,
            // so the query terms and the runners tokenize text the same way.
            var analyzer = ObjectQueryRunner.CreateAnalyzer();
            var query = queryString.ParseQuery(analyzer);

            // Layers from the inside out: the factory builds the core runner from the query and
            // analyzer, ObjectQueryRunner wraps it, and ClientObjectQueryRunner adds the
            // repository from the context wrapper and the same analyzer.
            return new QueryRunner.ClientObjectQueryRunner(new ObjectQueryRunner(new QueryRunnerFactory().Create(query, analyzer)), _contextWrapper.GetRepository(), analyzer);
        }
        
        /// <summary>
        /// Dialog service given to the grammar contexts when they run outside any window; apart
        /// from UiThreadDispatcher, every member throws NotImplementedException when called or
        /// read.
        /// </summary>
        private class NotSupportedDialogService : IDialogService
        {
            /// <summary>
            /// Builds a new DummyDispatcher on every read, so two reads never return the same
            /// instance.
            /// </summary>
            public IContextThreadDispatcher UiThreadDispatcher => new DummyDispatcher();
            /// <summary>
            /// Like every method below, this throws as soon as it is called and does nothing else
            /// first.
            /// </summary>
            public void ShowSaveDocumentDialog(IReadOnlyList<IDocumentObject> documents, IViewModelContext viewModelContext, IMultiSelectManager multiSelectManager)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Reading this property throws as well, so even getting the object-card service fails.
            /// </summary>
            public IObjectCardDialogService ObjectCardDialogService
            {
                get
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Both ActivateIfExists overloads throw without checking any window, so neither of
            /// them ever returns true or false.
            /// </summary>
            public bool ActivateIfExists(Type contentType)
            {
                throw new NotImplementedException();
            }

            public bool ActivateIfExists(Func<Window, bool> condition)
            {
                throw new NotImplementedException();
            }

            public void ActivateMainWindow()
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// The confirmation methods throw, so a caller never gets a yes, no or null answer from
            /// them.
            /// </summary>
            public bool? AskConfirmation(string title, string message)
            {
                throw new NotImplementedException();
            }

            public bool? AskDeleteConfirmation(string message)
            {
                throw new NotImplementedException();
            }

            public bool? AskRevokeConfirmation(string message)
            {
                throw new NotImplementedException();
            }

            public void CloseAllStandaloneWindows()
            {
                throw new NotImplementedException();
            }

            public void CloseConnectionError()
            {
                throw new NotImplementedException();
            }

            public void CloseNotifications(INotificationsManager notificationsManager)
            {
                throw new NotImplementedException();
            }

            public Window GetStandaloneWindow(Func<Window, bool> condition)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// OnUiThread and both OnUiThreadAsync overloads throw and never run the action, so
            /// only UiThreadDispatcher is left for UI-thread work.
            /// </summary>
            public void OnUiThread(Action action)
            {
                throw new NotImplementedException();
            }

            public void OnUiThreadAsync(Action action)
            {
                throw new NotImplementedException();
            }

            public void OnUiThreadAsync(Action action, DispatcherPriority priority)
            {
                throw new NotImplementedException();
            }

            public void OpenFolderInExplorer(string pathToOpen)
            {
                throw new NotImplementedException();
            }

            public void SetLastPipeCommand(string lastPipeCommand)
            {
                throw new NotImplementedException();
            }

            public void ShowAboutDialog(LicenseExternalData licenseDataEx, DialogShowMode mode)
            {
                throw new NotImplementedException();
            }

            public void ShowUserDetailsDialog(int personId)
            {
                throw new NotImplementedException();
            }

            public bool? ShowActionConfirmationDialog(string title, string message)
            {
                throw new NotImplementedException();
            }

            public bool? ShowActionConfirmationDialog(string title, string message, string yesButtonCaption, string noButtonCaption)
            {
                throw new NotImplementedException();
            }

            public bool? ShowActionConfirmationDialogWithCancel(string title, string message, string yesButtonCaption, string noButtonCaption, string cancelButtonCaption)
            {
                throw new NotImplementedException();
            }

            public void ShowAndSelectProjectFile(string pathToOpen)
            {
                throw new NotImplementedException();
            }

            public void ShowAutoimportView(DocumentInfo document, Action<bool> completedCallback)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// A tray balloon request throws here like any other notification, and nothing is
            /// shown.
            /// </summary>
            public void ShowBaloon(string title, string message, BalloonIcon icon)
            {
                throw new NotImplementedException();
            }

            public void ShowBatchPrintDialog(List<Guid> selectedObjectsIds, IViewModelContext viewModelContext)
            {
                throw new NotImplementedException();
            }

            public void ShowClientOptionsDialog(IClientSettingsService clientSettingsService, IClientConnectionInfoProvider clientConnectionInfo)
            {
                throw new NotImplementedException();
            }

            public void ShowCommonSettingsDialog(IContextWrapper context, IExtensionsService extensionsService)
            {
                throw new NotImplementedException();
            }

            public void ShowConnectionError(string message, string contextName = null, object additionalContent = null)
            {
                throw new NotImplementedException();
            }

            public void ShowConnectionErrorDialog(MainViewModelBase mainViewModel)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws before any of its many arguments, including the optional file name, are used.
            /// </summary>
            public void ShowCreateObjectDialog(INType objectType, Guid parentId, IReadOnlyDictionary<string, DValue> initAttributes, IReadOnlyDictionary<string, DRelation> initRelations, IViewModelContext viewModelContext, ISelectNode nodeSelector, bool showDocumentPreview, IObject template, string filename = null)
            {
                throw new NotImplementedException();
            }

            public void ShowCreateSmartFolderDialog(Guid parentId, IContextWrapper context, ISelectNode nodeSelector)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// ShowDialog and ShowDialogOnUiThread both throw whatever content and options they
            /// get, so no dialog result is ever produced.
            /// </summary>
            public bool? ShowDialog(object content, DialogOptions options = null)
            {
                throw new NotImplementedException();
            }

            public bool? ShowDialogOnUiThread(object content, DialogOptions options = null)
            {
                throw new NotImplementedException();
            }

            public void ShowEditTaskDialog(Guid taskId, bool isReadonly, DialogOptions options = null)
            {
                throw new NotImplementedException();
            }

            public IList<IObject> ShowElementBookView(IProjectionsRepository repository, ElementBookDescription config, string serializationId, DialogOptions options)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// The error, warning, info and exception methods all throw, so a failure reported
            /// through this service raises NotImplementedException in place of the report.
            /// </summary>
            public void ShowError(string message, string processName = null, object additionalContent = null)
            {
                throw new NotImplementedException();
            }

            public void ShowException(string processName, Exception exception)
            {
                throw new NotImplementedException();
            }

            public void ShowException(Exception exception)
            {
                throw new NotImplementedException();
            }

            public void ShowExtensionsExplorer()
            {
                throw new NotImplementedException();
            }

            public void ShowCacheManagementDialog()
            {
                throw new NotImplementedException();
            }

            public void ShowDocumentTemplatesManager()
            {
                throw new NotImplementedException();
            }

            public void ShowOptionsDialog(IClientConnectionInfoProvider clientConnectionInfo)
            {
                throw new NotImplementedException();
            }

            public void ShowHelp()
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws before the out parameter is assigned, so a caller never receives a file path;
            /// the same holds for the other methods here with out parameters.
            /// </summary>
            public bool? ShowImportDialog(out string filePath)
            {
                throw new NotImplementedException();
            }

            public void ShowInfo(string title, string message)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// The synchronous and asynchronous long-process methods throw before the action runs,
            /// so the cancellation token is never created or observed.
            /// </summary>
            public void ShowLongProcessDialog(string processInfo, string processName, string solution, Action<CancellationToken> action, Action continueWithAction = null, bool cancelationEnabled = true)
            {
                throw new NotImplementedException();
            }

            public void ShowLongProcessDialogSync(string processInfo, string processName, string solution, Action<CancellationToken> action, Action continueWithAction = null, bool cancelationEnabled = true)
            {
                throw new NotImplementedException();
            }

            public void ShowNotifications(INotificationsManager notificationsManager, bool staysOpen)
            {
                throw new NotImplementedException();
            }

            public void ShowObjectPropertiesDialog(IObject obj, bool showDocumentPreview)
            {
                throw new NotImplementedException();
            }

            public void ShowObjectPropertiesDialog(IObject obj, ISelectNode nodeSelector, bool showDocumentPreview)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// All three ShowObjectsExplorerDialog overloads throw, and none of them calls the
            /// canOkFunc filter.
            /// </summary>
            public IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(string caption, string okButtonText, Guid? parentId = null)
            {
                throw new NotImplementedException();
            }

            public IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText, DialogOptions options, Guid? parentId = null)
            {
                throw new NotImplementedException();
            }

            public IEnumerable<INodeViewModel> ShowObjectsExplorerDialog(Func<IEnumerable<IObject>, Task<Tuple<bool, string>>> canOkFunc, string okButtonText, DialogOptions options, bool returnSourceObjectsForShortcuts, Guid? parentId = null)
            {
                throw new NotImplementedException();
            }

            public bool? ShowOpenDirectoryDialog(string description, string currentDir, out string directory)
            {
                throw new NotImplementedException();
            }

            public bool? ShowOpenFileDialog(string title, string filter, bool mutiselect, string initialDirectory, out List<string> filePath)
            {
                throw new NotImplementedException();
            }

            public IEnumerable<int> ShowOrganisationUnitsPickerDialog(IProjectionsRepository repository, PositionDialogOption positionOptions)
            {
                throw new NotImplementedException();
            }

            public void ShowProjectFiles(string pathToOpen)
            {
                throw new NotImplementedException();
            }

            public void ShowProjectsExplorer(IEnumerable<string> fileNames)
            {
                throw new NotImplementedException();
            }

            public void ShowRecycleBinDialog()
            {
                throw new NotImplementedException();
            }

            public bool? ShowReferenceBookView(IProjectionsRepository repository, ReferenceBookConfiguration config, string serializationId, DialogOptions options, out IList<IObject> checkedItems)
            {
                throw new NotImplementedException();
            }

            public bool? ShowSaveAsImageDialog(Client.Dialogs.SaveFileDialog.SaveAsImageDialogViewModel viewModel, out string directoryPath, out string quality, out string imageType)
            {
                throw new NotImplementedException();
            }

            public bool? ShowSaveFileDialog(string fileName, string directory, out string filePath, string filter, string title)
            {
                throw new NotImplementedException();
            }

            public bool? ShowSaveProjectDialog(Client.Dialogs.SaveProjectDialog.SaveProjectDialogViewModel viewModel)
            {
                throw new NotImplementedException();
            }

            public List<string> ShowSelectSourceFileDialog(IPilotStorage storage, string title, bool allowMultiselect, string settingsSerializationId, string initialDirectory, string filter = null, bool virtualDriveOnly = true)
            {
                throw new NotImplementedException();
            }

            public string ShowSelectSourceFolderDialog(IPilotStorage storage, string title, string settingsSerializationId, string initialDirectory)
            {
                throw new NotImplementedException();
            }

            public void ShowServerError(string message)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws without assigning result, so no list of id and name pairs comes back.
            /// </summary>
            public bool? ShowSignatureRequestViewPickerDialog(IProjectionsRepository repository, out IReadOnlyList<(int, string)> result)
            {
                throw new NotImplementedException();
            }

            public void ShowSingleDialog(object viewModel, DialogOptions dialogOptions)
            {
                throw new NotImplementedException();
            }

            public bool? ShowStandaloneDialog(object content, DialogOptions options = null, Action onCloseAction = null)
            {
                throw new NotImplementedException();
            }

            public void ShowStandaloneWarning(string message, string contextName, object additionalContent, Action onClose)
            {
                throw new NotImplementedException();
            }

            public void ShowTaskDialog(int taskTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions options = null)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Throws before calling canOkFunc, so no task tree nodes are ever returned.
            /// </summary>
            public IEnumerable<INextTaskTreeNode> ShowTasksExplorerDialog(Func<IEnumerable<IObject>, bool> canOkFunc, DialogOptions options)
            {
                throw new NotImplementedException();
            }

            public void ShowUnacceptedError(IChangeObjectExceptionInfo exception, IContextWrapper context)
            {
                throw new NotImplementedException();
            }

            public void ShowUpdateDialog(UpdateDialogViewModel viewModel)
            {
                throw new NotImplementedException();
            }

            public void ShowUserProfileWindow(UserProfileViewModel viewModel)
            {
                throw new NotImplementedException();
            }

            public void ShowWarning(string message, string processName = null, object additionalContent = null)
            {
                throw new NotImplementedException();
            }

            public void ShowWorkflowDialog(int workflowTypeId, IReadOnlyDictionary<Guid, INChange> changes, DialogOptions options = null)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// This overload takes an asynchronous action rather than an Action but, like the
            /// earlier overload, throws before running anything.
            /// </summary>
            public void ShowLongProcessDialog(string processInfo, string processName, string solution, Func<CancellationToken, Task> action, Action continueWithAction = null, bool cancelationEnabled = true)
            {
                throw new NotImplementedException();
            }
        }
    }
}
