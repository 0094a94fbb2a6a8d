/*
 * Keeps one document's annotation parts together and passes calls between them. LoadAnnotations
 * first clears the old set, then takes a builder, manager and modifier from the factory and starts
 * the builder, which reports back through the load-listener methods below. Those callbacks run
 * through the dispatcher, or inline when there is none. They update what the manager draws, then
 * raise CountChanged, the change listener and OnLoaded, in that order. Edits check IsReadOnly and
 * the access checker before they reach the manager, and stored changes go through the modifier.
 * The search filter outlives a load, so a builder made later still gets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using log4net;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// The annotations of the shown document: the factory set by the preview gives the builder that
    /// reads them (this handler is its load listener), the manager that draws them on the viewer
    /// and the modifier that stores changes. Access follows the checker given; read-only refuses
    /// every change.
    /// </summary>
    public class AnnotationHandler : IAnnotationHandler, IOnAnnotationLoadListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AnnotationHandler));

        private readonly IAccessChecker _accessChecker;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ISdkRenderHandler _sdkRenderHandler;
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Listeners already subscribed, kept so that the same listener is never passed to the
        /// access checker twice.
        /// </summary>
        private readonly List<IAccessChangedListener> _accessChangedListeners = new List<IAccessChangedListener>();
        /// <summary>
        /// Set before LoadAnnotations; while it is null no annotations load and GetFilterLoader
        /// returns false.
        /// </summary>
        private IAnnotationFactory _factory;
        /// <summary>
        /// Builder, manager and modifier are made together by LoadAnnotations and set to null
        /// together by Clear. Members check them for null, so most calls before a load or after
        /// Clear do nothing.
        /// </summary>
        private IAnnotationBuilder _builder;
        private IAnnotationManager _manager;
        private IXpsRenderAnnotationModifier _modifier;
        private IAnnotationProxy _annotationProxy;
        private IAnnotationsChangeListener _changeListener;
        /// <summary>
        /// The last search string, kept across loads so that a new builder starts already filtered.
        /// </summary>
        private string _filter;

        public event EventHandler OnLoaded;
        public event EventHandler<int> CountChanged;

        /// <summary>
        /// The standalone viewer's form: every annotation may be created, no repository.
        /// </summary>
        public AnnotationHandler(IContextThreadDispatcher dispatcher, ISdkRenderHandler sdkRenderHandler)
            : this(new PredefinedAccessChecker(true), dispatcher, sdkRenderHandler, null)
        {
        }

        /// <summary>
        /// With a null dispatcher the builder's callbacks run on whatever thread calls them (see
        /// RunOnDispatcher).
        /// </summary>
        public AnnotationHandler(IAccessChecker accessChecker, IContextThreadDispatcher dispatcher, ISdkRenderHandler sdkRenderHandler, IProjectionsRepository repository)
        {
            _accessChecker = accessChecker;
            _dispatcher = dispatcher;
            _sdkRenderHandler = sdkRenderHandler;
            _repository = repository;
        }

        /// <summary>
        /// Blocks markup creation and deletion, annotation deletion, state changes and CanCopy,
        /// whatever the access checker allows.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Set from outside; it is the fallback for IsActualDocXps before a builder exists, and
        /// while true CanCopy is false.
        /// </summary>
        public bool IsActual { get; set; }

        /// <summary>
        /// True once the manager's service has been started with a collection; it decides whether
        /// the next load only merges into the drawing or starts the service.
        /// </summary>
        public bool IsAnnotationServiceStarted { get; private set; }

        public bool IsActualDocXps => _builder?.IsActualDocXps ?? IsActual;

        /// <summary>
        /// Both counts read zero before a load and after Clear.
        /// </summary>
        public int LoadedCount => _builder?.LoadedCount ?? 0;

        public int FullCount => _builder?.FullCount ?? 0;

        public IAnnotationBuilder AnnotationBuilder => _builder;

        public IAnnotationManager Manager => _manager;

        public IAnnotationChatManager ChatManager => _manager?.ChatManager;

        public IAnnotationWorker AnnotationWorker { get; private set; }

        public bool IsSelectedAnnotationInEditMode => _manager?.GetAddornerHelper()?.IsSelectedAnnotationInEditMode ?? false;

        public void SetFactory(IAnnotationFactory factory)
        {
            _factory = factory;
        }

        public void SetAnnoationDisplayParamsListener(IAnnotationsChangeListener listener)
        {
            _changeListener = listener;
        }

        public void SubscribeAccessChanged(IAccessChangedListener listener)
        {
            // Null and repeated listeners are ignored, so each one reaches the checker at most
            // once.
            if (listener == null || _accessChangedListeners.Contains(listener))
                return;
            _accessChangedListeners.Add(listener);
            _accessChecker?.SubscribeAccessChanged(listener);
        }

        /// <summary>
        /// Starts reading the document's annotations through the factory's builder; they are drawn
        /// by its manager once loaded. Without a factory there are none.
        /// </summary>
        public void LoadAnnotations(IDocumentViewer documentViewerEx, IAnnotationProxy annotationProxy, DocumentContext context, AnnotationsListContextMenuDirector contextMenuDecorator)
        {
            // The previous document's builder stops loading and its adorners are removed before
            // the new parts are made.
            Clear();
            // Without a factory or a context the handler stays empty after Clear.
            if (_factory == null || context == null)
                return;

            _annotationProxy = annotationProxy;
            _builder = _factory.GetBuilder(this, annotationProxy, context);
            if (_builder == null)
                return;
            // The kept filter is set before BuildAnnotations, so the first report is already
            // filtered.
            if (!string.IsNullOrEmpty(_filter))
                _builder.SetAnnotationsFilter(_filter);
            // The manager gets the same builder, so both work on one set of loaded annotations.
            _manager = _factory.GetManager(documentViewerEx, annotationProxy, _accessChecker, context, _builder, _sdkRenderHandler, contextMenuDecorator);
            _modifier = _factory.GetModifier();
            // Loading starts last, because OnAnnotationLoadCompleted returns early while _manager
            // is still null.
            _builder.BuildAnnotations();
        }

        /// <summary>
        /// Builder callback; the work is marshalled through RunOnDispatcher before the viewer is
        /// touched.
        /// </summary>
        public void OnAnnotationLoadCompleted(ICollection<AnnotationContainerWithAttributes> annotationsToDraw, ICollection<Guid> annotationsToErase)
        {
            RunOnDispatcher(() =>
            {
                // A report that arrives after Clear finds no manager and is dropped.
                if (_manager == null)
                    return;
                // Erased annotations are removed before new ones are drawn.
                if (annotationsToErase != null && annotationsToErase.Count > 0)
                    _manager.EraseAnnotation(annotationsToErase);
                if (annotationsToDraw != null)
                {
                    // The first report starts the service with these annotations, and later
                    // reports merge into the running collection. An empty but non-null list still
                    // marks the service as started.
                    if (IsAnnotationServiceStarted)
                        _manager.MakeAnnotationCollection(annotationsToDraw);
                    else
                        _manager.StartAnnotationService(annotationsToDraw);
                    IsAnnotationServiceStarted = true;
                }
                CountChanged?.Invoke(this, LoadedCount);
                // The listener gets the ids of drawn and erased annotations in one list; for
                // example, 2 drawn and 1 erased give 3 ids.
                _changeListener?.OnUpdateAnnotations((annotationsToDraw ?? new List<AnnotationContainerWithAttributes>()).Select(a => a.Id).Concat(annotationsToErase ?? new List<Guid>()).ToList());
                OnLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void OnAnnotationUpdated(AnnotationContainerWithAttributes updated)
        {
            RunOnDispatcher(() => UpdateAnnotation(updated));
        }

        /// <summary>
        /// Only the id list changed, so only the count is reported.
        /// </summary>
        public void AnnotationIdListUpdated()
        {
            RunOnDispatcher(() => CountChanged?.Invoke(this, LoadedCount));
        }

        public void OnAnnotationSyncStateUpdated(Guid annotationId, SynchronizationState syncState)
        {
            RunOnDispatcher(() => _changeListener?.OnAnnotationSyncStateUpdated(annotationId, syncState));
        }

        /// <summary>
        /// Redraws everything the builder holds, for example after DisableAnnotations.
        /// </summary>
        public void ShowAnnotations()
        {
            if (_manager == null || _builder == null)
                return;
            _manager.StartAnnotationService(_builder.GetAnnotations());
            IsAnnotationServiceStarted = true;
        }

        public void DisableAnnotations()
        {
            _manager?.DisableAnnotation();
            // With this false, the next load starts the service again instead of merging.
            IsAnnotationServiceStarted = false;
        }

        /// <summary>
        /// Reads the annotations again; the builder reports them to this handler.
        /// </summary>
        public void UpdateAnnotations()
        {
            _builder?.BuildAnnotations();
        }

        public void UpdateAnnotation(AnnotationContainerWithAttributes annotation)
        {
            if (annotation == null || _builder == null)
                return;
            // The builder is updated first, so later GetAnnotation calls see the new content; the
            // adorners and the listener follow.
            _builder.SetLoadedAnnotation(annotation);
            _manager?.GetAddornerHelper()?.UpdateAdorners(annotation);
            _changeListener?.OnUpdateAnnotations(new[] { annotation.Id });
        }

        public void ReloadMarkupsOnCancel(AnnotationContainerWithAttributes annotationToRestore)
        {
            // Unsaved markups go first; the saved copy, if given, is then put back as an ordinary
            // update.
            _manager?.ClearUnsavedMarkups();
            if (annotationToRestore != null)
                UpdateAnnotation(annotationToRestore);
        }

        public void SelectAnnotation(Guid annotationId, int markupId, bool suppressPageNavigation)
        {
            _manager?.GetAddornerHelper()?.SelectAnnotation(annotationId, markupId, true, suppressPageNavigation);
        }

        public void SelectMarkup(AnnotationContainer markup, bool suppressPageNavigation)
        {
            _manager?.GetAddornerHelper()?.SelectMarkup(markup, true, suppressPageNavigation);
        }

        public void DeselectAdorners()
        {
            _manager?.GetAddornerHelper()?.DeselectAdorners();
        }

        public void DeselectAll()
        {
            _manager?.GetAddornerHelper()?.DeselectAll();
        }

        public void ChangeLineEndings()
        {
            _manager?.GetAddornerHelper()?.ChangeLineEndings();
        }

        public bool CanAddAnnotation(int? annotationTypeId)
        {
            // All three are needed: not read-only, a loaded manager and the checker's consent. A
            // null checker counts as refusal.
            return !IsReadOnly && _manager != null && (_accessChecker?.CanCreateAnnotation(annotationTypeId) ?? false);
        }

        public void CreateRedPencilAnnotation(DocumentPageView documentPageView, AddedPathEventArgs addedPathEventArgs, int remarkTypeId)
        {
            // Passing this check also means _manager is not null for the call below.
            if (!CanAddAnnotation(remarkTypeId))
                return;
            _manager.CreateRedPencilAnnotation(documentPageView, addedPathEventArgs, remarkTypeId);
        }

        public AnnotationContainer CreateNewMarkup(NewMarkupEventArgs args)
        {
            // Markups do not ask the access checker; only read-only mode and a missing manager
            // stop them.
            if (IsReadOnly || _manager == null)
                return null;
            return _manager.CreateNewMarkup(args);
        }

        public void DeleteMarkup(AnnotationContainer markup, bool isLastAnnotationMarkupOnPage)
        {
            if (IsReadOnly)
                return;
            _manager?.DeleteMarkup(markup, isLastAnnotationMarkupOnPage);
        }

        /// <summary>
        /// Removes the annotation from the viewer and from its store.
        /// </summary>
        public void DeleteAnnotation(Guid annotationForDeletion)
        {
            if (IsReadOnly)
                return;
            // The annotation is removed from the viewer, from the builder's loaded set and from
            // the store, in that order; the count, read from the builder, is reported last.
            _manager?.DeleteAnnotation(annotationForDeletion);
            _builder?.DeleteAnnotations(new[] { annotationForDeletion });
            _modifier?.DeleteFromDb(annotationForDeletion, _annotationProxy);
            CountChanged?.Invoke(this, LoadedCount);
        }

        public List<AnnotationContainerWithAttributes> GetAnnotations()
        {
            // The manager's collection is used first, the builder's list before a manager exists,
            // and otherwise an empty list, so the result is never null.
            return _manager?.GetAnnotations() ?? _builder?.GetAnnotations().ToList() ?? new List<AnnotationContainerWithAttributes>();
        }

        /// <summary>
        /// An annotation of a former version may be copied while the shown version is not the
        /// actual one and the annotation is not in the actual version yet.
        /// </summary>
        public bool CanCopy(List<Guid> annotationIds)
        {
            // A null or empty id list gives false.
            if (IsReadOnly || IsActual || _modifier == null || annotationIds == null || annotationIds.Count == 0)
                return false;
            // Every id must be loaded in the builder; one unknown id makes the whole set
            // uncopyable.
            return annotationIds.All(id => _builder?.GetAnnotation(id) != null);
        }

        public void CopyAnnotationToActualVersion(List<AnnotationContainerWithAttributes> annotations)
        {
            if (_modifier == null || annotations == null || annotations.Count == 0)
                return;
            // Each annotation is paired with true, where ShowInActual passes false. The target is
            // the builder's ActualVersion, which is null when there is no builder.
            _modifier.CopyAnnotations(annotations.Select(a => Tuple.Create(a, true)).ToList(), _builder?.ActualVersion);
        }

        /// <summary>
        /// Copies the annotation into the actual version without showing it there as new.
        /// </summary>
        public void ShowInActual(Guid annotationId)
        {
            var annotation = _builder?.GetAnnotation(annotationId);
            if (annotation == null || _modifier == null)
                return;
            _modifier.CopyAnnotations(new[] { Tuple.Create(annotation, false) }, _builder.ActualVersion);
        }

        /// <summary>
        /// Sets the state attribute of the given annotations and stores them.
        /// </summary>
        public void SetState(Guid[] annotationIds, string attribute, Guid stateTo)
        {
            // Ids that are not loaded in the builder are skipped, and the annotations that were
            // found are saved in one call.
            if (IsReadOnly || _modifier == null || annotationIds == null)
                return;
            var changed = new List<AnnotationContainerWithAttributes>();
            foreach (var id in annotationIds)
            {
                var annotation = _builder?.GetAnnotation(id);
                if (annotation == null)
                    continue;
                // The attribute map is copied rather than changed in place, and the annotation is
                // then pointed at the copy.
                var attributes = annotation.Attributes != null
                    ? new Dictionary<string, ObjectCardAttributeValue>(annotation.Attributes.ToDictionary(p => p.Key, p => p.Value))
                    : new Dictionary<string, ObjectCardAttributeValue>();
                // The state attribute is overwritten or added; the other attributes keep their
                // values.
                attributes[attribute] = new ObjectCardAttributeValue(DValue.GetDValue(stateTo), false, null);
                annotation.Attributes = attributes;
                changed.Add(annotation);
            }
            // Nothing is saved when no id matched.
            if (changed.Count > 0)
                _modifier.SaveToDb(changed);
        }

        public bool GetFilterLoader(IAnnotationFilters annotationFilterLoaderCallback)
        {
            return _factory != null && _factory.GetFilterLoader(annotationFilterLoaderCallback);
        }

        public void SetAnnotationsFilter(string searchString)
        {
            // Kept even when there is no builder, so that the next load applies it.
            _filter = searchString;
            _builder?.SetAnnotationsFilter(searchString);
        }

        public void Clear()
        {
            // Loading is cancelled, then the adorners are cleared, then the builder is disposed;
            // the references are dropped last.
            _builder?.CancelAnnotationLoading();
            _manager?.Clear();
            _builder?.Dispose();
            AnnotationWorker?.Clear();
            _builder = null;
            _manager = null;
            _modifier = null;
            IsAnnotationServiceStarted = false;
        }

        /// <summary>
        /// Without a dispatcher the action runs at once on the calling thread; otherwise it goes
        /// through the dispatcher's Invoke.
        /// </summary>
        private void RunOnDispatcher(Action action)
        {
            if (_dispatcher == null)
                action();
            else
                _dispatcher.Invoke(action);
        }
    }
}
