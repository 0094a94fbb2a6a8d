/*
 * Imports an exported project package from a directory. ImportProjectAsync shows a progress
 * dialog, optionally unzips the package, and reads info.xml to find the package node, counting
 * importable entities to set the progress total. It then gathers every referenced id, including
 * main file versions, copied objects and XPS annotation ids, and loads those objects from the
 * repository. From them it decides which parent the project goes under and hands the project node
 * to the IProjectImportWorker. Worker events advance progress or cancel on error, and afterwards
 * an HTML report is written to a temp file and opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.ZipManager;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.XpsMerger;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using AccessCalculator = Welletec.Pilot.Core.AccessCalculator;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public partial class ProjectImporter : IProjectImporter
    {
        #region Implementation of IProjectImporter

        private ProgressViewModel _progressViewModel;
        private IDialogService _dialogService;
        private XpsImporter _xpsImporter;

        public event EventHandler<string> Completed;

        private readonly IProjectImportWorker _importWorker;
        private readonly IContextWrapper _context;
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IFileImporter _fileImporter;
        internal AutoResetEvent AutoResetEvent = new AutoResetEvent(false);
        internal AutoResetEvent ImportReadyEvent = new AutoResetEvent(false);

        /// <summary>
        /// Invoked synchronously at Render priority so the dispatcher processes queued
        /// higher-priority work first, letting the progress bar redraw.
        /// </summary>
        private static readonly Action EmptyDelegate = delegate { };
        private readonly INodeSortingService _nodeSortingService;
        /// <summary>
        /// Receives the project id after a successful worker run.
        /// </summary>
        private readonly Action<Guid> _postAction;
        private IExceptionListener _exceptionListener;
        private IZipManager _zipManager;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set by failures; ProcessProgress reports it once the modal progress dialog returns.
        /// </summary>
        private Exception _occuredException;
        private string _directoryPath;
        /// <summary>
        /// Maps every referenced id to its XML node, or to null for ids that only need loading;
        /// rebuilt by LoadObjectsAsync and passed to the worker.
        /// </summary>
        private Dictionary<Guid, XmlNode> _allIds;

        public ProjectImporter(IProjectImportWorker importWorker, IDialogService dialogService, IContextWrapper context,
            IConnectionListener connectionListener, IFileImporter fileImporter, Action<Guid> postAction = null)
        {
            _context = context;
            _importWorker = importWorker;
            _repository = context.GetRepository();
            _connectionListener = connectionListener;
            _fileImporter = fileImporter;
            _nodeSortingService = context.SortingService;
            _postAction = postAction;
            _xpsImporter = new XpsImporter(dialogService.UiThreadDispatcher, context);
            _dialogService = dialogService;
        }

        /// <summary>
        /// Being async void it cannot be awaited; callers learn of the end through Completed, which
        /// is raised on success, failure and cancellation alike.
        /// </summary>
        public async void ImportProjectAsync(string directoryPath, IExceptionListener exceptionListener, IZipManager zipManager = null)
        {
            _directoryPath = directoryPath;
            _zipManager = zipManager;
            _cancellationTokenSource = new CancellationTokenSource();
            _exceptionListener = exceptionListener;

            // The dialog is queued onto the UI thread before any work starts, so progress updates
            // have a view model to target.
            ShowProgress();

            try
            {
                var groupNode = await UnzipPackageAsync();
                // A null node means no info.xml was found or it had no node with children.
                if (groupNode != null)
                {
                    await ImporterWorkerRunAsync(groupNode);
                }
                else
                {
                    // This call always ends by throwing, so this branch finishes in the catch
                    // below.
                    HandleOtherVersionsOfPackage(directoryPath);
                }
            }
            catch (Exception exception)
            {
                // Stored rather than shown here; ProcessProgress reports it after the dialog
                // closes.
                _occuredException = exception;
                _progressViewModel.Cancel();
                OnCompleted();
            }
        }

        /// <summary>
        /// Tells an older package layout from a missing one: if _data/_index.xml exists, the
        /// package version is reported as unsupported, otherwise, including when _data is missing,
        /// the XML to import is reported as not found.
        /// </summary>
        private static void HandleOtherVersionsOfPackage(string directoryPath)
        {
            try
            {
                var file = Directory.GetFiles(Path.Combine(directoryPath, "_data"), "_index.xml").FirstOrDefault();
                if (string.IsNullOrEmpty(file))
                {
                    throw new ImportException(Resources.CannotFindXmlToImport, directoryPath);
                }

                throw new ImportException(Resources.VersionOfThePackageIsNoLongerSupported);
            }
            catch (DirectoryNotFoundException)
            {
                throw new ImportException(Resources.CannotFindXmlToImport, directoryPath);
            }
        }

        private async Task<XmlNode> UnzipPackageAsync()
        {
            return await Task.Run(() =>
            {
                // Unzipping is skipped when no zip manager was supplied.
                _zipManager?.Unzip(_directoryPath);
                
                var groupNode = this.DeserializePackage(_directoryPath);
                if (groupNode != null)
                {
                    // Counting starts at the package's first child, the project node.
                    var total = CalcTotalForProgress(groupNode.FirstChild, 0);
                    SetProgressTotal(total);
                }
                return groupNode;
            });
        }

        private async Task ImporterWorkerRunAsync(XmlNode package)
        {
            try
            {
                Guid? parentGuid = null;
                INType parentType = null;

                var projectNode = package.FirstChild;

                if (projectNode == null)
                {
                    throw new ImportException();
                }

                var objects = await this.LoadObjectsAsync(projectNode);
                
                // The project object is located among the loaded objects by the project node's id.
                var projectID = Guid.Parse(projectNode.TryToGetAttribute(AttributeNamesXml.Id));
                var topLevelObject = objects.FirstOrDefault(o => o.Id == projectID);

                try
                {
                    _importWorker.SetLoadedObjects(objects.ToList());

                    // A project that does not exist or is deleted is imported as new under a
                    // parent chosen by GetProjectParent; otherwise it is re-imported in place
                    // under its current parent.
                    if (topLevelObject.DataState == DataState.NonExistent || topLevelObject.IsDeleted)
                    {
                        var projectParent = this.GetProjectParent(projectNode, objects);
                        if (projectParent != null)
                        {
                            parentGuid = projectParent.Id;
                            parentType = projectParent.Type;
                        }
                        else
                        {
                            // With no parent the import stops quietly; the finally block still
                            // closes progress and raises Completed.
                            return;
                        }
                    }
                    else
                    {
                        // Re-importing into a project the user cannot access, or one in the
                        // recycle bin, is refused with a descriptive ImportException.
                        if (AccessCalculator.IsForbidden(topLevelObject.Source))
                        {
                            throw new ImportException(string.Format(Resources.AccessDeniedToObjectStringFormat, topLevelObject.Id));
                        }
                        
                        if (topLevelObject.IsInRecycleBin)
                        {
                            throw new ImportException(string.Format(Resources.ObjectIsInRecycleBinFormatString, topLevelObject.Title),
                                "", Resources.RestoreObjectIfPossible);
                        }

                        parentGuid = topLevelObject.Parent.Id;
                        parentType = topLevelObject.Parent.Type;
                    }
                }
                catch (Exception ex)
                {
                    // Failures while resolving the parent are not passed to the exception listener
                    // here; they are kept for ProcessProgress and the dialog is cancelled.
                    _occuredException = ex;
                    _progressViewModel.Cancel();
                    return;
                }

                // Handlers are attached on each call to this method.
                _importWorker.OnNextElementStarted += (sender, args) =>
                {
                    IncrementProgress();
                };

                _importWorker.OnExceptionOccured += (sender, args) =>
                {
                    _occuredException = args.Exception;
                    // Cancelling makes the worker throw after its import instead of applying
                    // changes; the resulting OperationCanceledException is swallowed below because
                    // the error was already reported.
                    _cancellationTokenSource.Cancel();
                    _exceptionListener.HandleError(_occuredException);
                };

                if (parentGuid == null || parentType == null)
                {
                    throw new ImportException("parent is null");
                }

                // _allIds must already be filled by LoadObjectsAsync above.
                var report = await _importWorker.RunAsync(projectNode, parentGuid.Value, _allIds, parentType, _cancellationTokenSource, new XpsEqualityResolver(), _connectionListener);
                var importReport = report;

                var organisationName = package.TryToGetAttribute(AttributeNamesXml.Organization, false);
                if (!string.IsNullOrEmpty(organisationName))
                {
                    importReport.OrganisationName = string.Format(Resources.OrganisationFormatString, organisationName);
                }
                
                // Runs only when the worker finished without throwing.
                _postAction?.Invoke(projectID);

                // The report is generated and written off the calling thread; with the default
                // arguments it is also opened.
                await Task.Run(() => CreateReport(importReport));

            }
            catch (OperationCanceledException)
            {
                // Cancellation by the user or by a worker error ends the import without further
                // error reporting.
                return;
            }
            catch (Exception ex)
            {
                _exceptionListener.HandleError(ex);
                return;
            }
            finally
            {
                // Every path through this method, including the early returns, closes the progress
                // view with true and raises Completed.
                _progressViewModel.CloseView(true);
                OnCompleted();
            }
        }

        /// <summary>
        /// Returns true with a null message only when exactly one object is selected, its type
        /// allows the project type as a child and access to it is above ViewEdit. For example, two
        /// selected objects, or one with exactly ViewEdit access, gives false with the generic
        /// error message.
        /// </summary>
        internal Task<Tuple<bool, string>> CanImportIn(INType projectType, IEnumerable<IObject> selectedObjs)
        {
            // Materialised once so the first-item and count checks don't enumerate the source
            // twice.
            var selectedObjects = selectedObjs as IList<IObject> ?? selectedObjs.ToList();
            var parent = selectedObjects.FirstOrDefault();
            if (parent == null)
            {
                return Task.FromResult(Tuple.Create(false, Resources.CantImportInErrorMessage));
            }

            var parentAccess = parent.CalcAccess(_repository);

            if ((selectedObjects.Count() != 1 || !CanImport(projectType, parent.Type)) || parentAccess <= AccessLevel.ViewEdit)
            {
                return Task.FromResult(Tuple.Create(false, Resources.CantImportInErrorMessage));
            }

            return Task.FromResult(Tuple.Create(true, (string)null));
        }

        internal string CreateReport(ImportReport importReport, bool startHtml = true)
        {
            importReport.ReportTitleString = Resources.ImportReportTitle;
            // The import time uses local time.
            importReport.ImportTimeString = string.Format(Resources.ImportExecutedFormat, DateTime.Now);
            importReport.OverviewOfChangesString = Resources.OverviewOfChanges;
            importReport.DetailizationString = Resources.Detailization;
            importReport.NameString = Resources.Name;
            importReport.TypeString = Resources.Type;
            importReport.ChangeString = Resources.Change;
            importReport.NotSignedString = Resources.NotSigned;
            importReport.DocumentsAddedString = Resources.DocumentsAdded;
            importReport.DocumentsWithAnnotationsChangedString = Resources.DocumentsWithAnnotationsChanged;
            importReport.DocumentsDeletedString = Resources.DocumentsDeleted;
            importReport.DocumentsWithAttributesChangedString = Resources.DocumentsWithAttributesChanged;
            importReport.DocumentsWithContentChangedString = Resources.DocumentsWithContentChanged;
            importReport.SourceFilesAddedString = Resources.SourceFilesAdded;
            importReport.SourceFilesChangedString = Resources.SourceFilesChanged;
            importReport.ShortcutAddedString = Resources.ShortcutsAdded;

            importReport.ProjectName = string.Format(Resources.ProjectStringFormat, importReport.ProjectName);

            // An empty item list adds the "no changes" text to the report.
            if (!importReport.Items.Any())
            {
                importReport.NoChangesString = Resources.NoChanges;
            }

            // A new temp file name gets an .html extension so the shell opens it as a page.
            var tempPath = SpecialDirectoryProvider.GetTempFileName() + ".html";
            var html = ImportReportGenerator.GenerateHtmlReport(importReport);
            File.WriteAllText(tempPath, html);
            if (startHtml)
            {
                Process.Start(tempPath);
            }
            return tempPath;
        }

        private bool CanImport(INType projectType, INType parentType)
        {
            // Type id -1 is never importable; otherwise the parent type must list the project type
            // among its allowed children.
            return projectType.Id != -1 && parentType.Children.Contains(projectType.Id);
        }

        internal async Task<IEnumerable<IObject>> LoadObjectsAsync(XmlNode root)
        {
            _allIds = new Dictionary<Guid, XmlNode>();
            GetAllIds(root, _allIds);

            // Objects for all collected ids are loaded at low priority. The online check follows
            // the load, so an import started offline fails with an offline error instead of
            // working on local data.
            var objects = await new AsyncObjectLoader(new SimultaneousLoader(new ObjectsLoader(_repository, _connectionListener, _dialogService.UiThreadDispatcher, OperationPriority.Low))).LoadAsync(_allIds.Keys);
            if (!_connectionListener.IsOnline)
            {
                throw new ImportException(Resources.Offline, "", Resources.ImportingProjectInOfflineError);
            }

            return objects;
        }

        public void GetAllIds(XmlNode root, Dictionary<Guid, XmlNode> dict)
        {
            // A node rejected by CanImportNode is skipped together with its whole subtree.
            if (!XmlObjectImporter.CanImportNode(root))
            {
                return;
            }


            // Only active export entities add ids, but children of every importable node are still
            // visited.
            if (ExportObjectGost.IsActiveExportEntity(root.Name))
            {
                var idStr = root.TryToGetAttribute(AttributeNamesXml.Id);
                // A repeated id keeps the last node visited.
                dict[Guid.Parse(idStr)] = root;

                var selectedMainFileVersionIdAttributeValue = root.TryToGetAttribute(AttributeNamesXml.SelectedMainFileVersionId, false);
                if (!string.IsNullOrEmpty(selectedMainFileVersionIdAttributeValue))
                {
                    var selectedMainFileVersionId = Guid.Parse(selectedMainFileVersionIdAttributeValue);
                    // An empty main file version id is ignored.
                    if (selectedMainFileVersionId != Guid.Empty)
                    {
                        dict[selectedMainFileVersionId] = root;
                    }
                }

                var originalFileNameAttr = root.TryToGetAttribute(AttributeNamesXml.FileName, false);
                // XPS-like files are opened so their annotation ids can be loaded with the other
                // objects.
                if (!string.IsNullOrEmpty(originalFileNameAttr) && FileExtensionHelper.IsXpsAlike(originalFileNameAttr))
                {
                    var filePath = _fileImporter.GetFilePathOrThrow(originalFileNameAttr);
                    GetAnnotationIds(filePath, dict);
                }

                var copiedObjectIdAttr = root.TryToGetAttribute(AttributeNamesXml.CopiedObjectId, false);
                // A copied object id is added with a null node only when absent, so an existing
                // node mapping is not overwritten.
                if (!string.IsNullOrEmpty(copiedObjectIdAttr) && !dict.TryGetValue(Guid.Parse(copiedObjectIdAttr), out var p))
                {
                    dict[Guid.Parse(copiedObjectIdAttr)] = null;
                }
            }

            foreach (XmlNode node in root.ChildNodes)
            {
                GetAllIds(node, dict);
            }
        }

        private void GetAnnotationIds(string filePath, Dictionary<Guid, XmlNode> ids)
        {
            if (string.IsNullOrEmpty(filePath)) return;
            using (var stream = File.Open(filePath, FileMode.Open))
            using (var package = System.IO.Packaging.Package.Open(stream.CreateMemoryStream(), FileMode.Open, FileAccess.ReadWrite))
            {
                IList<DAnnotation> annotations;
                _xpsImporter.ExtractAnnotationsAndMessages(out annotations, package);

                foreach (var dAnnotation in annotations)
                {
                    // An annotation with its own id uses it; otherwise the id is taken from its
                    // containers, choosing the highest Version. For example, containers with
                    // versions 1 and 3 yield the id from version 3. Annotations with neither add
                    // nothing.
                    if (dAnnotation.AnnotationId != Guid.Empty)
                    {
                        ids[dAnnotation.AnnotationId] = null;
                        continue;
                    }
                    var containers = ExportImportUtils.ReadAnnotationContainers(dAnnotation);
                    if (containers.Any())
                    {
                        var annotatioId = containers.OrderByDescending(x =>x.Version).First().AnnotationId;
                        ids[annotatioId] = null;
                    }
                }
            }
        }

        #region progress

        private void ShowProgress()
        {
            _progressViewModel = new ProgressViewModel(Resources.Preparation + @"...", Resources.ImportingProject, Resources.DocumentsProcessed);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _progressViewModel.IsProgressTextVisible = false;

            // The dialog is shown asynchronously at Send priority so ImportProjectAsync continues
            // without waiting for it.
            _dialogService.OnUiThreadAsync(ProcessProgress, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void ProcessProgress()
        {
            // ShowDialog is modal, so the check below runs only after the dialog closes and picks
            // up any exception recorded while it was open.
            _dialogService.ShowDialog(_progressViewModel, DialogOptions.FixedSizeDialogOptions);
            if (_occuredException != null)
            {
                _exceptionListener.HandleError(_occuredException);
            }
        }

        private void CloseProgress(bool result)
        {
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;

            _progressViewModel.CloseView(result);
        }

        private void SetProgressTotal(int total)
        {
            // Guards calls made before ShowProgress created the view model.
            if (_progressViewModel == null)
            {
                return;
            }
            _progressViewModel.Total = total;
            _progressViewModel.InfoMessage = "";
            _progressViewModel.IsProgressTextVisible = true;
        }

        private void ProgressViewModelOnCanceled(object sender, EventArgs eventArgs)
        {
            // The handler unsubscribes before cancelling; CloseProgress removes it again, which
            // has no effect once it is gone.
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
            _cancellationTokenSource.Cancel();
            CloseProgress(false);
        }

        #endregion

        /// <summary>
        /// Returns the package node from info.xml, null when the directory has no info.xml, and
        /// throws ImportException when the directory itself is missing.
        /// </summary>
        private XmlNode DeserializePackage(string directoryPath)
        {
            string file;
            try
            {
                file = Directory.GetFiles(directoryPath, "info.xml").FirstOrDefault();
            }
            catch (DirectoryNotFoundException)
            {
                throw new ImportException(Resources.CannotFindXmlToImport, directoryPath);
            }
            

            if (string.IsNullOrEmpty(file))
            {
                return null;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(file);
            
            XmlNode lastNode = null;
            // Picks the last top-level node with children; an XML declaration or top-level comment
            // has none, so a file holding a declaration plus one root element yields that root
            // element.
            foreach (XmlNode child in xmlDoc.ChildNodes)
            {
                if (child.HasChildNodes)
                {
                    lastNode = child;
                }
            }

            return lastNode;
        }

        /// <summary>
        /// Counts active export entities reachable through importable nodes. For example, a project
        /// node with two document children, all active, gives 3.
        /// </summary>
        private int CalcTotalForProgress(XmlNode root, int total)
        {
            if (!XmlObjectImporter.CanImportNode(root))
            {
                return total;
            }

            if (ExportObjectGost.IsActiveExportEntity(root.Name))
            {
                total++;
            }

            foreach (XmlNode child in root.ChildNodes)
            {
                total = CalcTotalForProgress(child, total);
            }
            return total;
        }

        internal void IncrementProgress()
        {
            if (_progressViewModel != null)
            {
                // The increment is posted to the UI thread; the blocking Invoke below then lets
                // the change render before the worker continues.
                _dialogService.OnUiThread(() => _progressViewModel.IncrementProgress());
            }
            _dialogService.UiThreadDispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Shows the error on the UI thread and closes the progress view with a false result.
        /// </summary>
        public void HanldeError(string errorMessage)
        {
            _dialogService.OnUiThread(() => _dialogService.ShowError(errorMessage));
            _progressViewModel.CloseView(false);
        }

        public void HanldeException(Exception exception)
        {
            _dialogService.OnUiThread(() => _dialogService.ShowException(exception));
            _progressViewModel.CloseView(false);
        }

        #endregion
        /// <summary>
        /// Passes the imported directory path to subscribers.
        /// </summary>
        protected virtual void OnCompleted()
        {
            var handler = Completed;
            handler?.Invoke(this, _directoryPath);
        }
    }
}
