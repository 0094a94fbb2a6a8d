/*
 * Backs the annotation list beside a document viewer: it reads the annotations the handler holds,
 * narrows them by a search string, sorts them by a property chosen by name and tracks which ones
 * the user has selected. User actions flow one way. The model first updates its own state, then
 * calls the handler to act on the viewer, then raises property notifications and CanExecute
 * changes so bindings read the new state. The handler's callbacks for load, update and sync state
 * come back through Dispatch onto the context thread. Load must run with a viewer before the
 * viewer-dependent methods do anything. Edit mode holds one annotation id and its inline card
 * until the card raises ExitEditMode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.Common.SettingsSerialization.Serializable;
using Welletec.Pilot.Common.States;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Annotations.InlineObjectCard;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// The annotations tab of a document preview: the list of the document's annotations that the
    /// handler loads, their selection on the list and on the viewer, the filter and search, the
    /// sort, and the commands on them (edit, delete, state transitions, copy to and show in the
    /// actual version). The handler does the work on the annotations; this model keeps what the
    /// user chose and hands it on. 038's create and edit mode models derive from it.
    /// </summary>
    public class AnnotationsTabViewModel : PropertyChangedBase, IAnnotationViewModel, IAnnotationCommands, IAnnotationFilters, IAnnotationsChangeListener, IAnnotationsProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AnnotationsTabViewModel));

        private readonly AnnotationHandler _annotationHandler;
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly AnnotationsListContextMenuDirector _contextMenuDirector;
        /// <summary>
        /// Remembered palettes keyed by annotation type id, kept in memory for this model's
        /// lifetime. They are filled lazily by GetSavedMarkupPalette and changed in place by the
        /// Save methods.
        /// </summary>
        private readonly Dictionary<int, MarkupPaletteS> _palettes = new Dictionary<int, MarkupPaletteS>();
        private readonly DelegateCommand _copyToActualVersionCommand;
        private readonly DelegateCommand _deleteAnnotationCommand;
        private readonly DelegateCommand _showInActualVersionCommand;
        private readonly DelegateCommand<object> _selectCommand;
        private readonly DelegateCommand<object> _setNewStateCommand;
        private readonly DelegateCommand<object> _sortCommand;
        private readonly DelegateCommand _editAnnotationCommand;
        private readonly DelegateCommand<object> _deleteMarkupCommand;
        private IAnnotationProxy _annotationProxy;
        private DocumentContext _context;
        private List<IToolbarButtonItemBuilder> _toolbarButtons = new List<IToolbarButtonItemBuilder>();
        private IAnnotationFilterItem _selectedFilter;
        private IEnumerable<IAnnotationFilterItem> _filterItems = Enumerable.Empty<IAnnotationFilterItem>();
        private string _filter;
        private bool _isFiltrationResultEmpty;
        private IEnumerable<string> _searchWords = Enumerable.Empty<string>();
        /// <summary>
        /// The list starts with the newest annotations first. The name must match a public property
        /// of AnnotationContainerWithAttributes, or the Annotations getter leaves the list
        /// unsorted.
        /// </summary>
        private SortStateS _sortState = new SortStateS(nameof(AnnotationContainerWithAttributes.CreatedDate), ListSortDirection.Descending);
        private bool _annotationsVisible = true;
        private bool _isAnnotationsLocked;
        private bool _isSelectionModeEnabled;
        /// <summary>
        /// Set only while one annotation is being edited through the inline card.
        /// IsInAnnotationEditMode derives from it, and the card's ExitEditMode handler resets it.
        /// </summary>
        private Guid? _editModeAnnotationId;
        private AnnotationInlineObjectCardViewModel _inlineCard;

        public AnnotationsTabViewModel(AnnotationHandler annotationHandler, IProjectionsRepository repository, IAnnotationProxy annotationProxy, IContextThreadDispatcher dispatcher)
        {
            _annotationHandler = annotationHandler;
            _repository = repository;
            _annotationProxy = annotationProxy;
            _dispatcher = dispatcher;
            _contextMenuDirector = new AnnotationsListContextMenuDirector();
            // The helper is built before the commands and shared with the context menu director,
            // so menu entries and this model's own commands go through the same helper instance.
            CommandsHelper = new AnnotationCommandsHelper(this);
            _contextMenuDirector.CommandHelper = CommandsHelper;

            _copyToActualVersionCommand = new DelegateCommand(CopyToActualVersion, () => CanCopyToActual);
            _deleteAnnotationCommand = new DelegateCommand(DeleteSelectedAnnotations, CanDeleteSelectedAnnotations);
            _showInActualVersionCommand = new DelegateCommand(ShowInActualVersion, () => CanShowInActual);
            _selectCommand = new DelegateCommand<object>(o => { if (o is Guid id) SelectAnnotation(id); });
            _setNewStateCommand = new DelegateCommand<object>(SetNewState, o => !IsAnnotationsLocked);
            _sortCommand = new DelegateCommand<object>(Sort);
            // Edit is offered only for exactly one selected annotation the user may edit.
            // EditSelectedAnnotation relies on this and reads SelectedAnnotations[0] without a
            // check.
            _editAnnotationCommand = new DelegateCommand(EditSelectedAnnotation, () => SelectedAnnotations.Count == 1 && HasMarkupEditAccess(SelectedAnnotations[0].Id));
            // The command parameter must be a markup container. Any other object disables the
            // command, and DeleteMarkup(object) ignores it as well.
            _deleteMarkupCommand = new DelegateCommand<object>(DeleteMarkup, o => o is AnnotationContainer && !IsAnnotationsLocked);

            // With no handler, the model still works but shows an empty list: GetAnnotations
            // returns an empty list, and every call made through the null-conditional operator is
            // skipped.
            if (_annotationHandler != null)
            {
                _annotationHandler.SetAnnoationDisplayParamsListener(this);
                // The lambda does not use the event's sender or arguments; every load leads to the
                // same full refresh.
                _annotationHandler.OnLoaded += (s, e) => OnAnnotationsLoaded();
            }
        }

        public event EventHandler OnAnnotationsEnabledFromDataGrid;
        public event EventHandler OnSelectedAnnotationChanged;

        /// <summary>
        /// Raised when the handler's annotations are loaded, updated or cleared.
        /// </summary>
        public event EventHandler AnnotationCollectionChanged;

        public AnnotationCommandsHelper CommandsHelper { get; }

        public virtual bool AnnotationsVisible => _annotationsVisible;

        /// <summary>
        /// Reports false when there is no handler, so bindings never see a null.
        /// </summary>
        public virtual bool IsAnnotationServiceStarted => _annotationHandler?.IsAnnotationServiceStarted ?? false;

        /// <summary>
        /// Counts every annotation the handler holds, not just those that pass the current search.
        /// </summary>
        public virtual bool HasAnnotations => GetAnnotations().Count > 0;

        /// <summary>
        /// Gives the id only while edit mode is on; otherwise it gives null.
        /// </summary>
        public Guid? EditModeAnnotationId => IsInAnnotationEditMode ? _editModeAnnotationId : null;

        public bool IsInAnnotationEditMode => _editModeAnnotationId.HasValue;

        /// <summary>
        /// The standalone viewer's annotations: its handler has no repository of Pilot objects.
        /// </summary>
        public bool IsXpsViewerProxy => _repository == null;

        /// <summary>
        /// Needs exactly one selection because ShowInActualVersion opens only
        /// SelectedAnnotations[0]. It is also false when the shown document is already the actual
        /// version.
        /// </summary>
        public bool CanShowInActual => SelectedAnnotations.Count == 1 && _annotationHandler != null && !_annotationHandler.IsActualDocXps;

        /// <summary>
        /// The handler decides whether all selected ids can be copied. Because the list is built
        /// from the ids, it is not queried when nothing is selected; the count check short-circuits
        /// first.
        /// </summary>
        public bool CanCopyToActual => SelectedAnnotations.Count > 0 && _annotationHandler != null && !_annotationHandler.IsActualDocXps
            && _annotationHandler.CanCopy(SelectedAnnotations.Select(a => a.Id).ToList());

        /// <summary>
        /// Holds only ids. Whoever changes it must call OnSelectionChanged or RaiseCommands, or the
        /// commands' enabled state goes stale.
        /// </summary>
        public List<AnnotationDisplayParam> SelectedAnnotations { get; } = new List<AnnotationDisplayParam>();

        /// <summary>
        /// Every annotation the handler holds, unfiltered, one row each.
        /// </summary>
        public IReadOnlyList<AnnotationDisplayParam> AnnotationCollection =>
            GetAnnotations().Select(a => new AnnotationDisplayParam(a.Id)).ToList();

        public IAnnotationProxy AnnotationProxy => _annotationProxy;

        public IAnnotationChatManager AnnotationChatManager => _annotationHandler?.ChatManager;

        public IAnnotationManager AnnotationManager => _annotationHandler?.Manager;

        public IAnnotationFilters AnnotationFilters => this;

        public IAnnotationCommands AnnotationCommands => this;

        public IDocumentViewer DocumentViewer { get; private set; }

        public IAnnotationHandler AnnotationHandler => _annotationHandler;

        /// <summary>
        /// The inline card of the annotation being edited, whose toolbar holds the markup types.
        /// </summary>
        public IMarkupsToolbarHost MarkupsToolbarHost => _inlineCard;

        public SortStateS SortState
        {
            get { return _sortState; }
            set
            {
                // Annotations is notified together with SortState because its getter sorts by
                // _sortState on every read.
                _sortState = value;
                NotifyOfPropertyChange(nameof(SortState));
                NotifyOfPropertyChange(nameof(Annotations));
            }
        }

        /// <summary>
        /// The annotations shown on the list: those the filter and the search words let through,
        /// in the sort's order.
        /// </summary>
        public IEnumerable<AnnotationContainerWithAttributes> Annotations
        {
            get
            {
                // FilterRule gets the raw Filter string, not SearchWords, and splits it into words
                // itself.
                var shown = GetAnnotations().Where(a => FilterRule.Matches(a, Filter));
                // The property is looked up by name through reflection. A null sort state falls
                // back to the empty string, and GetProperty finds no property by that name, so the
                // list stays in the handler's order.
                var property = typeof(AnnotationContainerWithAttributes).GetProperty(_sortState?.PropertyName ?? string.Empty);
                if (property == null)
                {
                    return shown.ToList();
                }

                // For example, the default CreatedDate Descending state puts the newest first.
                // Values are compared as objects, so the property's type must be comparable by the
                // default comparer.
                return _sortState.SortDirection == ListSortDirection.Ascending
                    ? shown.OrderBy(a => property.GetValue(a)).ToList()
                    : shown.OrderByDescending(a => property.GetValue(a)).ToList();
            }
        }

        public ICommand SortCommand => _sortCommand;
        /// <summary>
        /// This tab offers no such command; a binding to it gets null.
        /// </summary>
        public ICommand CopyLinkCommand => null;
        public ICommand ShowSharingSettingsCommand => null;
        public ICommand EditAnnotationCommand => _editAnnotationCommand;
        public ICommand DeleteMarkupCommand => _deleteMarkupCommand;
        public ICommand NewAnnotationForPointCommand => null;
        public ICommand NewAnnotationForTextCommand => null;
        public ICommand CopyToActualVersionCommand => _copyToActualVersionCommand;
        public ICommand DeleteAnnotationCommand => _deleteAnnotationCommand;
        public ICommand ShowInActualVersionCommand => _showInActualVersionCommand;
        public ICommand SelectCommand => _selectCommand;
        public ICommand SetNewStateCommand => _setNewStateCommand;

        #region IFilteredViewModel

        public string Filter
        {
            get { return _filter; }
            // Set only by Search, so Filter always holds the last raw search string, spaces
            // included.
            private set
            {
                _filter = value;
                NotifyOfPropertyChange(nameof(Filter));
            }
        }

        public IFilterRule FilterRule { get; } = new AnnotationFilterRule();

        public bool IsFiltrationResultEmpty
        {
            get { return _isFiltrationResultEmpty; }
            set
            {
                _isFiltrationResultEmpty = value;
                NotifyOfPropertyChange(nameof(IsFiltrationResultEmpty));
            }
        }

        public IEnumerable<string> SearchWords
        {
            get { return _searchWords; }
            set
            {
                // A null value becomes an empty sequence, so readers never need a null check.
                _searchWords = value ?? Enumerable.Empty<string>();
                NotifyOfPropertyChange(nameof(SearchWords));
            }
        }

        #endregion

        #region IAnnotationFilters

        public IAnnotationFilterItem SelectedFilter
        {
            get { return _selectedFilter; }
            // Assigning this property goes through SetFilter, which also refreshes the handler's
            // annotations.
            set { SetFilter(value); }
        }

        public IEnumerable<IAnnotationFilterItem> FilterItems => _filterItems;

        public void FilterLoaded(IEnumerable<IAnnotationFilterItem> filterItems)
        {
            // The items are copied into a list so later enumerations do not run the caller's query
            // again. A null argument gives an empty list.
            _filterItems = filterItems?.ToList() ?? new List<IAnnotationFilterItem>();
            NotifyOfPropertyChange(nameof(FilterItems));
        }

        /// <summary>
        /// The search words narrow the list shown; the handler filters the viewer's annotations by
        /// the same string.
        /// </summary>
        public void Search(string searchString)
        {
            Filter = searchString;
            // For example, "  leak  smith " gives the words "leak" and "smith". A blank or
            // whitespace-only string gives no words, and the rule then lets every annotation
            // through.
            SearchWords = string.IsNullOrWhiteSpace(searchString)
                ? Enumerable.Empty<string>()
                : searchString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            _annotationHandler?.SetAnnotationsFilter(searchString);
            // This is computed before the list is notified, so a binding that shows an
            // empty-result message updates in the same pass as the list.
            IsFiltrationResultEmpty = !Annotations.Any();
            NotifyOfPropertyChange(nameof(Annotations));
        }

        public void SetFilter(IAnnotationFilterItem filter)
        {
            _selectedFilter = filter;
            NotifyOfPropertyChange(nameof(SelectedFilter));
            // The handler refreshes its annotations first, and only then is the list notified, so
            // the list re-reads after the refresh.
            UpdateAnnotations();
        }

        public void StartFilterListening()
        {
            // This model is passed to the handler as the target of the filter items; FilterLoaded
            // is the member that receives such a list.
            _annotationHandler?.GetFilterLoader(this);
        }

        #endregion

        #region IAnnotationsChangeListener

        public void OnUpdateAnnotations(IEnumerable<Guid> annotationIds)
        {
            // The handler may call back on another thread. Dispatch moves the notifications onto
            // the context thread, because WPF bindings and commands must be touched there.
            Dispatch(() =>
            {
                NotifyOfPropertyChange(nameof(Annotations));
                NotifyOfPropertyChange(nameof(HasAnnotations));
                RaiseCommands();
                // The ids are not used. Any update refreshes the whole list and all command
                // states.
                AnnotationCollectionChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        public void OnAnnotationSyncStateUpdated(Guid annotationId, SynchronizationState syncState)
        {
            // A sync-state change alters only how rows look, so command states are not raised
            // here.
            Dispatch(() => NotifyOfPropertyChange(nameof(Annotations)));
        }

        #endregion

        /// <summary>
        /// This must run before the viewer-dependent methods (SetLineEndings, SetNoMode,
        /// SetDrawingMode) take effect, because they return early while DocumentViewer is null.
        /// </summary>
        public virtual void Load(IDocumentViewer documentViewer, IAnnotationProxy annotationProxy, DocumentContext context)
        {
            DocumentViewer = documentViewer;
            _annotationProxy = annotationProxy;
            _context = context;
            _annotationHandler?.LoadAnnotations(documentViewer, annotationProxy, context, _contextMenuDirector);
            // Filter listening starts only after the handler has been given the viewer and the
            // context.
            StartFilterListening();
        }

        public void ReloadAnnotations(DocumentContext context)
        {
            // Clearing first drops the selection and edit mode that belong to the old context. The
            // viewer and proxy are then reused, and only the context is new.
            Clear();
            Load(DocumentViewer, _annotationProxy, context);
        }

        public void UpdateAnnotations()
        {
            _annotationHandler?.UpdateAnnotations();
            NotifyOfPropertyChange(nameof(Annotations));
        }

        public void Clear()
        {
            // Unlike UnselectAllAnnotations, this raises no OnSelectedAnnotationChanged and does
            // not re-query the commands.
            SelectedAnnotations.Clear();
            _editModeAnnotationId = null;
            _inlineCard = null;
            _annotationHandler?.Clear();
            NotifyOfPropertyChange(nameof(Annotations));
            NotifyOfPropertyChange(nameof(HasAnnotations));
            AnnotationCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public List<AnnotationContainerWithAttributes> GetAnnotations()
        {
            // Always returns a list, an empty one when there is no handler or it gives null.
            // Callers may therefore count and filter without a null check.
            return _annotationHandler?.GetAnnotations() ?? new List<AnnotationContainerWithAttributes>();
        }

        public void ShowAnnotations()
        {
            _annotationsVisible = true;
            _annotationHandler?.ShowAnnotations();
            NotifyOfPropertyChange(nameof(AnnotationsVisible));
        }

        public void HideAnnotations()
        {
            _annotationsVisible = false;
            // The flag is stored on this model, so Annotations and the list keep working while the
            // viewer does not draw them.
            _annotationHandler?.DisableAnnotations();
            NotifyOfPropertyChange(nameof(AnnotationsVisible));
        }

        public void EnableAnnotations()
        {
            ShowAnnotations();
            // ShowAnnotations runs first, so listeners of the event already find
            // AnnotationsVisible true.
            OnAnnotationsEnabledFromDataGrid?.Invoke(this, EventArgs.Empty);
        }

        public void OnRenderModeChanged()
        {
            // The viewer draws its pages anew in the other mode, the annotations with them.
            if (AnnotationsVisible)
            {
                _annotationHandler?.UpdateAnnotations();
            }
        }

        public bool HasMarkupEditAccess(Guid annotationId)
        {
            // A missing handler counts as read-only (the null-coalescing fallback is true), so
            // without a handler nothing is editable.
            if (IsAnnotationsLocked || _annotationProxy == null || (_annotationHandler?.IsReadOnly ?? true))
            {
                return false;
            }

            var annotation = GetAnnotations().FirstOrDefault(a => a.Id == annotationId);
            // An id the handler does not hold is never editable. Otherwise the proxy decides from
            // the annotation's attribute name and id.
            return annotation != null && _annotationProxy.CanUserEdit(annotation.AnnotationAttrName, annotationId);
        }

        public bool ApplyChangedMarkupInAnnotationEditMode(AnnotationContainer markup)
        {
            // This applies only to a markup of the annotation now being edited. In every other
            // case it returns false and leaves the markup untouched here.
            if (!IsInAnnotationEditMode || _inlineCard == null || markup.AnnotationId != _editModeAnnotationId)
            {
                return false;
            }

            _inlineCard.Annotation.UpdateMarkup(markup);
            return true;
        }

        public void SelectAnnotation(Guid annotationId)
        {
            SelectAnnotationById(annotationId);
            // Markup 0 is passed because the whole annotation is selected, not one of its markups.
            _annotationHandler?.SelectAnnotation(annotationId, 0, false);
        }

        public void SelectAnnotationById(Guid annotationId)
        {
            // Selecting the only selected annotation again is a no-op, so repeated clicks raise no
            // selection event and no command refresh.
            if (SelectedAnnotations.Count == 1 && SelectedAnnotations[0].Id == annotationId)
            {
                return;
            }

            SelectedAnnotations.Clear();
            SelectedAnnotations.Add(new AnnotationDisplayParam(annotationId));
            OnSelectionChanged();
        }

        public void SelectMarkup(Guid annotationId, int markupId)
        {
            SelectAnnotationById(annotationId);
            // The list selection is set first, then the handler selects the given markup on the
            // viewer.
            _annotationHandler?.SelectAnnotation(annotationId, markupId, false);
        }

        public void UnselectAllAnnotations()
        {
            // The early return keeps the selection event from firing when nothing was selected.
            if (SelectedAnnotations.Count == 0)
            {
                return;
            }

            SelectedAnnotations.Clear();
            // The viewer's adorners are dropped together with the list selection, so the two stay
            // in step.
            _annotationHandler?.DeselectAdorners();
            OnSelectionChanged();
        }

        public void UnselectAllMarkups()
        {
            _annotationHandler?.DeselectAll();
        }

        public void OnContextMenuOpening()
        {
            RaiseCommands();
        }

        public void OnWindowsLocationChanged()
        {
            // A note's popup stays where it was opened; moving the window closes them.
            _annotationHandler?.DeselectAdorners();
        }

        public void OnLeftMouseUp()
        {
            RaiseCommands();
        }

        public void RaiseCommands()
        {
            // Prism's DelegateCommand re-reads CanExecute only when this is called. Every change
            // to selection, lock state or loaded annotations must therefore end here. The select
            // and sort commands have no condition, so they are left out.
            _copyToActualVersionCommand.RaiseCanExecuteChanged();
            _deleteAnnotationCommand.RaiseCanExecuteChanged();
            _showInActualVersionCommand.RaiseCanExecuteChanged();
            _setNewStateCommand.RaiseCanExecuteChanged();
            _editAnnotationCommand.RaiseCanExecuteChanged();
            _deleteMarkupCommand.RaiseCanExecuteChanged();
        }

        public void RedPencilStrokeAdded(object o, AddedPathEventArgs eventArgs)
        {
            // Strokes that do not come from a document page are ignored.
            if (o is DocumentPageView page)
            {
                CreateRedPencilAnnotation(page, eventArgs);
            }
        }

        public void SetLineEndings(LineEndingType lineEndings)
        {
            // Before Load there is no viewer, and the handler is not told either.
            if (DocumentViewer == null)
            {
                return;
            }

            // The viewer gets the new value first, and only then is the handler asked to change
            // the line endings.
            DocumentViewer.LineEndings = lineEndings;
            _annotationHandler?.ChangeLineEndings();
        }

        public void SetDrawingMode(DataClasses.GeometryKind drawingMode)
        {
            if (DocumentViewer != null)
            {
                DocumentViewer.DrawingMode = drawingMode;
            }
        }

        public AnnotationStatesInfo GetAnnotationStatesInfo(Guid selectedAnnotationId)
        {
            // Gives null when there is no proxy or when the proxy's info is not an
            // AnnotationStatesInfo.
            return _annotationProxy?.GetStatesInfo(selectedAnnotationId) as AnnotationStatesInfo;
        }

        /// <summary>
        /// The transitions every selected annotation offers: those of the first that all the
        /// others offer too.
        /// </summary>
        public static IEnumerable<StateTransitionCommandArg> GetAvailableTransitions(IAnnotationViewModel viewModel)
        {
            // An annotation without states info counts as offering nothing. This empties the
            // intersection, so a mixed selection with such an annotation offers no transition.
            var infos = viewModel.SelectedAnnotations
                .Select(a => viewModel.GetAnnotationStatesInfo(a.Id)?.AvailableTransitions ?? new List<StateTransitionCommandArg>())
                .ToList();
            if (infos.Count == 0)
            {
                return Enumerable.Empty<StateTransitionCommandArg>();
            }

            // For example, if the first offers Approve and Reject and the second offers only
            // Reject, the result is Reject. Intersect compares with the default equality of
            // StateTransitionCommandArg. ToList fixes the result so it is not recomputed lazily.
            return infos.Skip(1).Aggregate((IEnumerable<StateTransitionCommandArg>)infos[0], (common, next) => common.Intersect(next)).ToList();
        }

        /// <summary>
        /// An annotation shown on this version but made on another one (its markups name another
        /// version than the document's).
        /// </summary>
        public bool IsAnnotationActualForAnotherVersion(Guid annotationId)
        {
            // The annotation must also be among those the handler holds. An id it does not know
            // gives false.
            return _annotationHandler != null && !_annotationHandler.IsActualDocXps && GetAnnotations().Any(a => a.Id == annotationId);
        }

        public bool IsAnnotationNotExistInCurrentVersion(Guid annotationId)
        {
            // This is true also when the handler holds no annotations at all.
            return GetAnnotations().All(a => a.Id != annotationId);
        }

        /// <summary>
        /// Does nothing here; a derived model overrides it to add its own entries to the list's
        /// context menu.
        /// </summary>
        public virtual void ExtendAnnotationsListContextMenu(object iContextMenuBuilder, IEnumerable<Guid> selectedAnnotationsIds)
        {
        }

        public void PreventChangesLost(Action bringIntoView)
        {
            // Outside edit mode there is nothing unsaved, and the callback is not invoked.
            if (IsInAnnotationEditMode)
            {
                bringIntoView?.Invoke();
            }
        }

        #region IAnnotationCommands

        public bool IsAnnotationsLocked
        {
            get { return _isAnnotationsLocked; }
            set
            {
                _isAnnotationsLocked = value;
                NotifyOfPropertyChange(nameof(IsAnnotationsLocked));
                // Locking or unlocking changes whether annotations may be added, edited or
                // deleted, so the toolbar buttons and commands are re-evaluated at once.
                InvalidateAccess();
            }
        }

        public bool IsSelectionModeEnabled
        {
            get { return _isSelectionModeEnabled; }
            set
            {
                _isSelectionModeEnabled = value;
                NotifyOfPropertyChange(nameof(IsSelectionModeEnabled));
                // Before Load there is no viewer; the flag is only stored.
                if (DocumentViewer != null)
                {
                    UpdateSelectionMode(DocumentViewer);
                }
            }
        }

        public void Raise()
        {
            RaiseCommands();
        }

        /// <summary>
        /// Keeps the toolbar's annotation buttons: they are enabled while annotations may be added.
        /// </summary>
        public void SetAnnotationsButtons(List<IToolbarButtonItemBuilder> toolbarButtons, ToolbarManager toolbarManager)
        {
            // A null list is replaced by an empty one, so InvalidateAccess can always loop over
            // it. The toolbar manager argument is not used.
            _toolbarButtons = toolbarButtons ?? new List<IToolbarButtonItemBuilder>();
            InvalidateAccess();
        }

        public void UpdateSelectionMode(IDocumentViewer documentViewer)
        {
            documentViewer.IsSelectModeEnabled = IsSelectionModeEnabled;
        }

        public void InvalidateAccess()
        {
            // A null type id is passed, so the handler judges adding in general. All buttons then
            // get the same enabled state.
            var canAdd = CanAddAnnotation(null);
            foreach (var button in _toolbarButtons)
            {
                button.WithIsEnabled(canAdd);
            }

            RaiseCommands();
        }

        public bool CanAddAnnotation(int? annotationTypeId)
        {
            // Each check short-circuits in order: a locked list, a missing handler or a read-only
            // handler refuses before the handler is asked about the type.
            return !IsAnnotationsLocked && _annotationHandler != null && !_annotationHandler.IsReadOnly && _annotationHandler.CanAddAnnotation(annotationTypeId);
        }

        public void SetNoMode()
        {
            if (DocumentViewer == null)
            {
                return;
            }

            // Every drawing and note mode of the viewer is switched off, leaving it in plain
            // viewing.
            DocumentViewer.IsTextNoteModeEnabled = false;
            DocumentViewer.IsTextStickyNoteModeEnabled = false;
            DocumentViewer.DisableRedPencilMode();
            DocumentViewer.DisableRedPencilLineMode();
            DocumentViewer.DisableRedFigureMode();
        }

        public AnnotationContainer CreateNewMarkup(NewMarkupEventArgs args)
        {
            // Gives null when there is no handler.
            return _annotationHandler?.CreateNewMarkup(args);
        }

        public void DeleteMarkup(AnnotationContainerWithAttributes annotation, AnnotationContainer markup, AnnotationMarkupsListViewModel markupsList = null)
        {
            if (_annotationHandler == null)
            {
                return;
            }

            // The markup is removed from the annotation before the page check, so the page check
            // does not count the markup itself.
            annotation.Markups.RemoveAll(m => m.Id == markup.Id);
            // For example, with markups on pages 1, 1 and 2, deleting the one on page 2 leaves
            // only page 1, so isLastOnPage is true.
            var isLastOnPage = annotation.Markups.All(m => m.PageNumber != markup.PageNumber);
            _annotationHandler.DeleteMarkup(markup, isLastOnPage);
            // The markup's row is dropped from the inline card's list too when one is given. If no
            // row has that id, Remove gets null.
            markupsList?.Items.Remove(markupsList.Items.FirstOrDefault(i => i.Id == markup.Id));
        }

        public void CreateRedPencilAnnotation(DocumentPageView documentPageView, AddedPathEventArgs addedPathEventArgs)
        {
            // While an annotation is edited, the new stroke takes that annotation's type;
            // otherwise it gets type 0.
            var typeId = _inlineCard?.Annotation.TypeId ?? 0;
            _annotationHandler?.CreateRedPencilAnnotation(documentPageView, addedPathEventArgs, typeId);
        }

        /// <summary>
        /// The palette last used for an annotation type; a type without one gets the default
        /// drawing colour.
        /// </summary>
        public MarkupPaletteS GetSavedMarkupPalette(int typeId)
        {
            // The first request for a type creates its palette and stores it. Later calls return
            // the same instance, which is what lets the Save methods change it in place.
            if (!_palettes.TryGetValue(typeId, out var palette))
            {
                // The border and stroke start in the default drawing colour, copied channel by
                // channel as alpha, red, green and blue.
                var color = AnnotationsHelper.DefaultDrawingAttributes.Color;
                palette = new MarkupPaletteS
                {
                    BorderColor = new ColorS(color.A, color.R, color.G, color.B),
                    StrokeColor = new ColorS(color.A, color.R, color.G, color.B),
                    FillColor = new ColorS(0, 255, 255, 255)
                };
                _palettes[typeId] = palette;
            }

            return palette;
        }

        public void SaveFillColor(int typeId, Color fillColor)
        {
            // Goes through GetSavedMarkupPalette, so saving for a type not seen before first
            // creates its default palette and then overwrites this one colour.
            GetSavedMarkupPalette(typeId).FillColor = new ColorS(fillColor.A, fillColor.R, fillColor.G, fillColor.B);
        }

        public void SaveBorderColor(int typeId, Color borderColor)
        {
            GetSavedMarkupPalette(typeId).BorderColor = new ColorS(borderColor.A, borderColor.R, borderColor.G, borderColor.B);
        }

        public void SaveStrokeColor(int typeId, Color strokeColor)
        {
            GetSavedMarkupPalette(typeId).StrokeColor = new ColorS(strokeColor.A, strokeColor.R, strokeColor.G, strokeColor.B);
        }

        public void SaveStrokeThickness(int typeId, int strokeThickness)
        {
            GetSavedMarkupPalette(typeId).StrokeThickness = strokeThickness;
        }

        public void SaveTextDecorationKind(int typeId, MarkupTextDecorationKind textDecorationKind)
        {
            // The palette stores the decoration kind as its integer value.
            GetSavedMarkupPalette(typeId).TextDecorationKind = (int)textDecorationKind;
        }

        #endregion

        private void OnAnnotationsLoaded()
        {
            Dispatch(() =>
            {
                NotifyOfPropertyChange(nameof(Annotations));
                NotifyOfPropertyChange(nameof(HasAnnotations));
                // Unlike OnUpdateAnnotations, a load also tells the bindings that the annotation
                // service may now have started.
                NotifyOfPropertyChange(nameof(IsAnnotationServiceStarted));
                RaiseCommands();
                AnnotationCollectionChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        private void OnSelectionChanged()
        {
            RaiseCommands();
            OnSelectedAnnotationChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool CanDeleteSelectedAnnotations()
        {
            // Every selected annotation must be editable. One read-only annotation in the
            // selection disables the delete for all of them.
            return !IsAnnotationsLocked && SelectedAnnotations.Count > 0 && SelectedAnnotations.All(a => HasMarkupEditAccess(a.Id));
        }

        private void DeleteSelectedAnnotations()
        {
            // The ids are copied first, so the loop does not read SelectedAnnotations while
            // handler calls run. The command's condition makes sure the handler exists here.
            foreach (var id in SelectedAnnotations.Select(a => a.Id).ToList())
            {
                _annotationHandler.DeleteAnnotation(id);
            }

            // The deleted ids are dropped from the selection, and the commands and listeners are
            // told.
            SelectedAnnotations.Clear();
            OnSelectionChanged();
            NotifyOfPropertyChange(nameof(Annotations));
        }

        private void CopyToActualVersion()
        {
            var ids = SelectedAnnotations.Select(a => a.Id).ToList();
            // The handler gets the full annotation objects, looked up by the selected ids. Ids the
            // handler no longer holds are skipped.
            _annotationHandler.CopyAnnotationToActualVersion(GetAnnotations().Where(a => ids.Contains(a.Id)).ToList());
        }

        private void ShowInActualVersion()
        {
            _annotationHandler.ShowInActual(SelectedAnnotations[0].Id);
        }

        /// <summary>
        /// The transition's menu entries hand the annotations' ids with the transition.
        /// </summary>
        private void SetNewState(object parameter)
        {
            // The parameter must be a pair of the annotation ids and the transition, and the
            // transition must name a target state; anything else is ignored.
            if (!(parameter is Tuple<Guid[], StateTransitionCommandArg> arg) || arg.Item2?.StateTo == null)
            {
                return;
            }

            _annotationHandler.SetState(arg.Item1, arg.Item2.AttrName, arg.Item2.StateTo.Id);
        }

        /// <summary>
        /// Sorting by the same property again turns the direction; another property sorts
        /// ascending.
        /// </summary>
        private void Sort(object parameter)
        {
            var propertyName = parameter as string;
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // A new property always starts ascending. From the default CreatedDate Descending
            // state, the first click on CreatedDate gives Ascending and the next gives Descending.
            var direction = _sortState != null && _sortState.PropertyName == propertyName && _sortState.SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            SortState = new SortStateS(propertyName, direction);
        }

        private void EditSelectedAnnotation()
        {
            // A selected annotation that the handler no longer holds leaves edit mode off.
            var annotation = GetAnnotations().FirstOrDefault(a => a.Id == SelectedAnnotations[0].Id);
            if (annotation == null)
            {
                return;
            }

            _editModeAnnotationId = annotation.Id;
            var markupsList = new AnnotationMarkupsListViewModel(null, annotation);
            _inlineCard = new AnnotationInlineObjectCardViewModel(_annotationProxy, this, CommandsHelper, annotation, markupsList, null, annotation.Title);
            // When the card leaves edit mode, both fields are reset and the bindings are told, so
            // IsInAnnotationEditMode and MarkupsToolbarHost drop together.
            _inlineCard.ExitEditMode += (s, e) =>
            {
                _editModeAnnotationId = null;
                _inlineCard = null;
                NotifyOfPropertyChange(nameof(IsInAnnotationEditMode));
                NotifyOfPropertyChange(nameof(MarkupsToolbarHost));
            };
            // Both properties are notified after the card is built, so bindings see the id and the
            // card at the same time.
            NotifyOfPropertyChange(nameof(IsInAnnotationEditMode));
            NotifyOfPropertyChange(nameof(MarkupsToolbarHost));
        }

        private void DeleteMarkup(object parameter)
        {
            if (!(parameter is AnnotationContainer markup))
            {
                return;
            }

            var annotation = GetAnnotations().FirstOrDefault(a => a.Id == markup.AnnotationId);
            if (annotation != null)
            {
                // The inline card's markup list is passed when editing, so its row goes too.
                // Outside edit mode it is null, and only the annotation and the viewer change.
                DeleteMarkup(annotation, markup, _inlineCard?.Markups);
            }
        }

        private void Dispatch(Action action)
        {
            // Without a dispatcher the action runs at once on the calling thread. With one, it is
            // queued with BeginInvoke and runs later on the context thread.
            if (_dispatcher == null)
            {
                action();
                return;
            }

            _dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// An annotation passes the search when each word stands in its title or author.
        /// </summary>
        private class AnnotationFilterRule : IFilterRule
        {
            public bool Matches(object obj, string filterString)
            {
                // A blank search lets every object through, including ones that are not
                // annotations.
                if (string.IsNullOrWhiteSpace(filterString))
                {
                    return true;
                }

                var annotation = obj as AnnotationContainerWithAttributes;
                if (annotation == null)
                {
                    return false;
                }

                // Title and author are joined with a space, and a missing one counts as empty.
                var text = (annotation.Title ?? string.Empty) + " " + (annotation.Author ?? string.Empty);
                // For example, "leak smith" matches the title "Pipe leak" by the author "J.
                // Smith", since both words are found ignoring case. Words match as substrings, so
                // "ak" also matches "leak".
                return filterString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .All(w => text.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }
        }
    }
}
