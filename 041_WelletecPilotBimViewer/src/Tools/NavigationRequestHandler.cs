/*
 * Handles in-app navigation requests for the BIM viewer. Navigate loads the target object
 * synchronously through the repository and rejects missing, frozen or revised objects. It then
 * tries a fixed chain of handlers, and the first whose type test matches schedules the UI work on
 * the dispatcher and returns true, which tells the caller the request is consumed. BIM settings
 * and coordination models are handled directly, while every other kind needs an enclosing
 * coordination model found by walking up the parent chain. Request parameters arrive as strings
 * and GetParameter turns them into typed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Manager;
using Welletec.Pilot.BimViewer.Viewer;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.Versions;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using log4net;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.BimViewer.Tools
{
    /// <summary>
    /// Exported through MEF so the host can discover it as a navigation handler; the importing
    /// constructor receives the repository.
    /// </summary>
    [Export(typeof(INavigationRequestHandler))]
    public class NavigationRequestHandler : INavigationRequestHandler
    {
        /// <summary>
        /// These are values of the navigation mode parameter. The explorer value leaves the request
        /// to other handling, and the viewer value opens the model without its chat tab.
        /// </summary>
        public const string MODEL_IN_VIEWER_ARG = "modelInViewer";
        public const string MODEL_IN_DOCUMENT_EXPLORER_ARG = "modelInDocumentExplorer";
        /// <summary>
        /// These are the query parameter keys read by GetParameter; each key decides how its string
        /// value is parsed.
        /// </summary>
        public const string PARAM_ID = "id";
        public const string PARAM_VERSION = "v";
        public const string PARAM_ANNOTATION = "a";
        public const string PARAM_NODE_ID = "nodeid";
        public const string PARAM_MODEL_PART_VERSION = "version";
        public const string PARAM_MODE = "mode";
        public const string PARAM_NAVIGATION_TARGET = "navigationtarget";
        public const string PARAM_NAVIGATION_MODE = "navigationmode";
        public const string PARAM_SHORTCUT_IDS = "modelpartshortcutids";
        /// <summary>
        /// Value of the mode parameter that asks for the selected node to be isolated; it is
        /// compared case-sensitively.
        /// </summary>
        public const string MODE_ISOLATE = "Isolate";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(NavigationRequestHandler));
        private readonly IObjectsRepository _repository;

        /// <summary>
        /// Returns a typed value for a known key: a Guid for ids, a DateTime built from ticks for
        /// versions, a NavTargetType for the target, a filtered Guid sequence for shortcut ids, and
        /// the raw string for mode and annotation. It returns null when the dictionary is null, the
        /// key is absent or the key is none of these.
        /// </summary>
        public static object GetParameter(string key, Dictionary<string, string> parameters)
        {
            if (parameters == null)
                return null;
            if (parameters.TryGetValue(key, out var value))
            {
                switch (key)
                {
                    case PARAM_ID:
                    case PARAM_NODE_ID:
                        // An unparsable id yields Guid.Empty rather than null, so callers test for
                        // Guid.Empty.
                        return Guid.TryParse(value, out var id) ? id : Guid.Empty;
                    case PARAM_MODEL_PART_VERSION:
                    case PARAM_VERSION:
                        // Versions travel as DateTime ticks. An unparsable value gives
                        // DateTime.MaxValue, the same value callers use when no version is given.
                        return long.TryParse(value, out var ticks) ? new DateTime(ticks) : DateTime.MaxValue;
                    case PARAM_MODE:
                    case PARAM_NAVIGATION_MODE:
                    case PARAM_ANNOTATION:
                        return value;
                    case PARAM_NAVIGATION_TARGET:
                        // Enum names are matched case-sensitively, and anything unrecognised falls
                        // back to Navigate.
                        return Enum.TryParse(value, out NavTargetType navigationTarget)
                            ? navigationTarget
                            : NavTargetType.Navigate;
                    case PARAM_SHORTCUT_IDS:
                        // Example: "g1,,bad,g2" with two valid GUIDs yields g1 and g2, because
                        // blank and bad entries become Guid.Empty and are filtered out. The
                        // sequence is lazy, so parsing happens when the caller enumerates it.
                        return value.Split(',').Select(x => Guid.TryParse(x, out var shortcutId) ? shortcutId : Guid.Empty)
                            .Where(y => y != Guid.Empty);
                }
            }
            return null;
        }

        [ImportingConstructor]
        public NavigationRequestHandler(IObjectsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// This is the entry point from the host; it uses the WPF application dispatcher as the UI
        /// context for all later work.
        /// </summary>
        public bool OnNavigationRequested(INavigationTarget navigationTarget)
        {
            return Navigate(navigationTarget, new ContextDispatcher(System.Windows.Application.Current.Dispatcher));
        }

        /// <returns>True if navigation navigation should be stopped</returns>
        public bool Navigate(INavigationTarget navigationTarget, IContextThreadDispatcher dispatcher)
        {
            // Only plain, annotated and version navigation are handled; any other target type
            // passes through with false.
            if (navigationTarget.Type != NavTargetType.Navigate &&
                navigationTarget.Type != NavTargetType.NavigateWithAnnotation &&
                navigationTarget.Type != NavTargetType.NavigateToVersion)
            {
                return false;
            }

            // Blocks until the repository returns the object; see GetObject.
            var targetObject = GetObject(navigationTarget.ObjectId, dispatcher);

            // Deleted, frozen and revised objects are left to other handlers.
            if (targetObject == null || targetObject.State == DataState.NonExistent || targetObject.ObjectStateInfo.State == ObjectState.Frozen ||
                targetObject.ObjectStateInfo.State == ObjectState.Revised)
            {
                return false; ;
            }

            // Order matters here. BIM settings and the explorer mode are checked before any viewer
            // handler, and the coordination model case needs no parent lookup.
            if (TryProcessBimSettings(targetObject, dispatcher))
            {
                return true;
            }

            // This is null when the parameter is absent, which falls through to the viewer
            // handlers.
            var navigationArgument = GetParameter(PARAM_NAVIGATION_MODE, navigationTarget.Parameters) as string;

            if (navigationArgument == MODEL_IN_DOCUMENT_EXPLORER_ARG)
            {
                return false;
            }

            if (TryProcessCoordinationModel(targetObject, dispatcher, navigationTarget, navigationArgument))
            {
                return true;
            }

            // Every remaining handler needs the enclosing coordination model to open a viewer tab;
            // without one the request is not handled here.
            var coordinationModel = FindParentCoordinationModel(targetObject, dispatcher);

            if (coordinationModel == null)
            {
                return false;
            }

            // The first matching handler wins, so this order decides which handler gets an object
            // that could fit more than one test.
            if (TryProcessModelPart(targetObject, coordinationModel, dispatcher, navigationTarget)) return true;
            if (TryProcessCollisionJournal(targetObject, coordinationModel, dispatcher)) return true;
            if (TryProcessRemarks(targetObject, coordinationModel, dispatcher)) return true;
            if (TryProcessViewPoint(targetObject, coordinationModel, dispatcher)) return true;
            if (TryProcessRelationProxy(targetObject, coordinationModel, dispatcher)) return true;
            if (TryProcessSearchSetsTabItem(targetObject, coordinationModel, dispatcher)) return true;
            return false;
        }

        /// <summary>
        /// Settings objects are recognised by type name and open the global settings section
        /// instead of a viewer tab.
        /// </summary>
        private bool TryProcessBimSettings(IDataObject targetObject, IContextThreadDispatcher dispatcher)
        {
            if (targetObject.Type.Name == "bim_settings")
            {
                // The section is activated later on the dispatcher, after true has already been
                // returned.
                dispatcher.BeginInvoke(() => { ManagerTabPlugin.Instance.ActivateGlobalSettingsSection(); });
                return true;
            }

            return false;
        }

        private bool TryProcessCoordinationModel(IDataObject targetObject, IContextThreadDispatcher dispatcher,
            INavigationTarget navigationTarget, string navigationArgument)
        {
            if (targetObject.Type.Name == "bim_coordinationModel")
            {
                var viewerExtension = ViewerExtension.Instance;
                // This is null when no shortcut ids were passed, and it is handed to the tab call
                // as null.
                var modelPartShortcutIdsToLoad =
                    GetParameter(PARAM_SHORTCUT_IDS, navigationTarget.Parameters) as IEnumerable<Guid>;

                // Runs later on the dispatcher while the method returns true at once. The result
                // therefore means the request was claimed, not that the tab opened.
                dispatcher.BeginInvoke(async () =>
                {
                    try
                    {
                        MainWindowHelper.ActivateMainWindow();
                        var tabViewModel =
                            await viewerExtension.ActivateOrCreateTabAsync(targetObject,
                                modelPartShortcutIdsToLoad);
                        // Unless viewer-only mode was requested, the model's chat tab is opened
                        // once the tab is ready.
                        if (navigationArgument != MODEL_IN_VIEWER_ARG)
                        {
                            tabViewModel.OpenCoordinationModelChatTab();
                        }
                    }
                    catch (TaskCanceledException e)
                    {
                        // Only cancellation is caught and logged; other exceptions are not caught
                        // here.
                        Logger.Error(e);
                    }
                });

                return true;
            }

            return false;
        }

        private bool TryProcessModelPart(IDataObject targetObject, IDataObject coordinationModel,
            IContextThreadDispatcher dispatcher, INavigationTarget navigationTarget)
        {
            // Any of the model-part type names qualifies.
            if (BimSystemTypeNames.AllModelParts().Any(x => x == targetObject.Type.Name))
            {
                // A missing version defaults to DateTime.MaxValue, the same value GetParameter
                // returns for an unparsable one.
                var objectVersion = GetParameter(PARAM_MODEL_PART_VERSION, navigationTarget.Parameters) ??
                                    DateTime.MaxValue;
                // Kept as object so the null-coalescing works; it is unboxed to Guid below.
                var nodeId = GetParameter(PARAM_NODE_ID, navigationTarget.Parameters) ?? Guid.Empty;
                var mode = GetParameter(PARAM_MODE, navigationTarget.Parameters) as string;
                IfcNodeId? nodeIdToSelect = null;
                // Without a node id nothing is selected, and the tab opens without adding a part.
                if ((Guid)nodeId != Guid.Empty)
                {
                    nodeIdToSelect = new IfcNodeId((Guid)nodeId, targetObject.Id);
                }

                var viewerExtension = ViewerExtension.Instance;
                dispatcher.BeginInvoke(async () =>
                {
                    MainWindowHelper.ActivateMainWindow();
                    // With a node, the tab opens with the node's model part added so the selection
                    // can be resolved; otherwise the tab just opens.
                    var mainTabViewModel =
                        nodeIdToSelect.HasValue
                            ? await viewerExtension.ActivateOrCreateTabAndAddModelPartAsync(coordinationModel,
                                nodeIdToSelect.Value.ModelPartId)
                            : await viewerExtension.ActivateOrCreateTabAsync(coordinationModel, null);
                    // Isolation is applied only when mode equals MODE_ISOLATE exactly.
                    mainTabViewModel.SetSelectionAndNavigate((DateTime)objectVersion,
                        nodeIdToSelect, !string.IsNullOrEmpty(mode) && mode == MODE_ISOLATE);
                });

                return true;
            }

            return false;
        }

        private bool TryProcessCollisionJournal(IDataObject targetObject, IDataObject coordinationModel,
            IContextThreadDispatcher dispatcher)
        {
            // Only the direct parent is checked: a journal is recognised by sitting in the
            // journals folder. This is a second synchronous repository lookup.
            var parent = GetObject(targetObject.ParentId, dispatcher);
            if (parent.Type.Name == "bim_modelCheckerJournalsFolder")
            {
                var viewerExtension = ViewerExtension.Instance;
                dispatcher.BeginInvoke(async () =>
                {
                    MainWindowHelper.ActivateMainWindow();
                    var tabModel = await viewerExtension.ActivateOrCreateTabAsync(coordinationModel,
                        null);
                    tabModel.SelectJournal(targetObject);
                });

                return true;
            }

            return false;
        }

        private bool TryProcessRemarks(IDataObject targetObject, IDataObject coordinationModel,
            IContextThreadDispatcher dispatcher)
        {
            // Remark types come from the repository and are matched by type id rather than by
            // name.
            if (_repository.GetRemarksTypes().ContainsKey(targetObject.Type.Id))
            {
                var viewerExtension = ViewerExtension.Instance;
                dispatcher.BeginInvoke(
                    async () =>
                    {
                        MainWindowHelper.ActivateMainWindow();
                        var tabModel = await viewerExtension.ActivateOrCreateTabAsync(coordinationModel,
                            null);
                        await tabModel.SelectRemarkAsync(targetObject);
                    });

                return true;
            }

            return false;
        }

        private bool TryProcessViewPoint(IDataObject targetObject, IDataObject coordinationModel,
            IContextThreadDispatcher dispatcher)
        {
            // View points are recognised by type name, and the tab then navigates to the view
            // point object.
            if (targetObject.Type.Name == "bim_viewPoint")
            {
                var viewerExtension = ViewerExtension.Instance;
                dispatcher.BeginInvoke(async () =>
                {
                    MainWindowHelper.ActivateMainWindow();
                    var tabModel = await viewerExtension.ActivateOrCreateTabAsync(coordinationModel,
                        null);
                    tabModel.NavigateToViewPoint(targetObject);
                });

                return true;
            }

            return false;
        }

        private bool TryProcessRelationProxy(IDataObject targetObject, IDataObject coordinationModel,
            IContextThreadDispatcher dispatcher)
        {
            if (targetObject.Type.Name == "bim_relationProxy") //relationProxy
            {
                var viewerExtension = ViewerExtension.Instance;
                var modelPartId = Guid.Empty;
                // The related model part id is read as text. A missing or unparsable value leaves
                // Guid.Empty, and the tab then opens without adding a part.
                if (targetObject.Attributes.TryGetValue("bimModelPartId", out var modelPartIdStr))
                {
                    Guid.TryParse(modelPartIdStr.ToString(), out modelPartId);
                }

                dispatcher.BeginInvoke(async () =>
                {
                    MainWindowHelper.ActivateMainWindow();
                    var tabModel = modelPartId == Guid.Empty
                        ? await viewerExtension.ActivateOrCreateTabAsync(coordinationModel, null)
                        : await viewerExtension.ActivateOrCreateTabAndAddModelPartAsync(coordinationModel,
                            modelPartId);
                    tabModel.SetObjectTreeSelectionAndViewpoint(targetObject);
                });
                return true;
            }

            return false;
        }

        private bool TryProcessSearchSetsTabItem(IDataObject targetObject, IDataObject coordinationModel,
            IContextThreadDispatcher dispatcher)
        {
            // Both the folder and a single search set open the search sets tab.
            if (targetObject.Type.Name == "bim_searchSetsFolder"
                || targetObject.Type.Name == "bim_searchSet")
            {
                var viewerExtension = ViewerExtension.Instance;
                dispatcher.BeginInvoke(async () =>
                {
                    MainWindowHelper.ActivateMainWindow();
                    var tabModel = await viewerExtension.ActivateOrCreateTabAsync(coordinationModel,
                        null);
                    tabModel.NavigateToSearchSetsTabItem(targetObject);
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up the parent chain with one repository lookup per level until a coordination
        /// model appears. An empty parent id or a missing parent ends the walk with null. Example:
        /// for element → folder → model, the model is returned after two lookups.
        /// </summary>
        private IDataObject FindParentCoordinationModel(IDataObject targetObject, IContextThreadDispatcher dispatcher)
        {
            if (targetObject.ParentId == Guid.Empty)
                return null;

            var parent = GetObject(targetObject.ParentId, dispatcher);
            if (parent == null || parent.State == DataState.NonExistent)
                return null;

            if (parent.Type.Name == "bim_coordinationModel")
                return parent;

            return FindParentCoordinationModel(parent, dispatcher);
        }

        /// <summary>
        /// Starts the repository request on the dispatcher thread, then blocks the calling thread
        /// on the task until the object arrives.
        /// </summary>
        private IDataObject GetObject(Guid id, IContextThreadDispatcher dispatcher)
        {
            System.Threading.Tasks.Task<IDataObject> task = null;
            // Invoke is synchronous, so task is assigned before its result is waited on below.
            dispatcher.Invoke(() => { task = _repository.GetObjectAsync(id, dispatcher); });
            return task.GetAwaiter().GetResult();
        }
    }
}
