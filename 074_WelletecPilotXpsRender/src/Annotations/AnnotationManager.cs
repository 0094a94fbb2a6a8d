/*
 * Holds the annotations shown on one viewer and turns changes to them into adorners. Annotations
 * are kept twice: by id, and by page number then id, so that drawing can find what each page
 * needs; every add, move and removal updates both. Drawing goes through the service helper's
 * StartAnnotationService once the service is started, and runs again on every page change of the
 * viewer. The adorner helper owns the adorners and reports edits and delete requests back through
 * events. New markups stay in an unsaved list until a load replaces their annotation, a cancel
 * clears them or they are deleted. Clear unhooks the page event and empties everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using log4net;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.DataClasses.Markups.Primitives;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Annotations.InlineObjectCard;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;
using Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// The annotations shown on one document viewer: the collection by id and by page, the
    /// adorners drawn for them on the loaded page views (through AnnotationServiceHelper and
    /// AnnotationAdornerHelper), the markups and red-pencil annotations made on the pages, and the
    /// listener events on each change. No chat manager stands for it.
    /// </summary>
    public class AnnotationManager : IAnnotationManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AnnotationManager));

        private readonly IDocumentViewer _documentViewer;
        private readonly IAnnotationProxy _annotationProxy;
        private readonly IAnnotationBuilder _builder;
        private readonly AnnotationsListContextMenuDirector _contextMenuDecorator;
        private readonly AnnotationServiceHelper _serviceHelper;
        private readonly AnnotationAdornerHelper _adornerHelper;
        /// <summary>
        /// Annotations by id; this is the source for drawing and for GetAnnotations.
        /// </summary>
        private readonly Dictionary<Guid, AnnotationContainerWithAttributes> _annotations = new Dictionary<Guid, AnnotationContainerWithAttributes>();
        /// <summary>
        /// Page number to the annotations that have at least one markup on that page, so an
        /// annotation spanning pages is listed on each of them. Page entries are emptied but never
        /// removed.
        /// </summary>
        private readonly Dictionary<int, Dictionary<Guid, AnnotationContainerWithAttributes>> _pageNumberToAnnotationsMap = new Dictionary<int, Dictionary<Guid, AnnotationContainerWithAttributes>>();
        /// <summary>
        /// Markups made here that have not yet come back loaded; ClearUnsavedMarkups removes
        /// exactly these.
        /// </summary>
        private readonly List<AnnotationContainer> _unsavedMarkups = new List<AnnotationContainer>();
        /// <summary>
        /// Set by StartAnnotationService and cleared by DisableAnnotation and Clear. While it is
        /// false, collection changes and page changes draw nothing.
        /// </summary>
        private bool _isStarted;

        public event EventHandler<AnnotationUpdatedEventArgs> AnnotationCollectionChanged;
        public event EventHandler<AnnotationEventArgs> AnnotationAddedOrModified;
        public event EventHandler<AnnotationEventArgs> AnnotationDeleted;

        public AnnotationManager(IDocumentViewer documentViewer, IAnnotationProxy annotationProxy, IAccessChecker accessChecker,
            DocumentContext context, IAnnotationBuilder builder, ISdkRenderHandler sdkRenderHandler, AnnotationsListContextMenuDirector contextMenuDecorator)
        {
            _documentViewer = documentViewer;
            _annotationProxy = annotationProxy;
            _builder = builder;
            _contextMenuDecorator = contextMenuDecorator;

            // The cast gives null for any viewer that is not a DocumentViewerEx, and that null is
            // what the service helper receives.
            var viewer = documentViewer as DocumentViewerEx;
            var firstPage = documentViewer.PageViews.FirstOrDefault();
            // Uses the adorner layer of the first page view when one exists, otherwise the
            // viewer's own layer.
            var adornerLayer = firstPage != null ? AdornerLayer.GetAdornerLayer(firstPage) : AdornerLayer.GetAdornerLayer(viewer);
            _serviceHelper = new AnnotationServiceHelper(viewer, adornerLayer, builder, null, annotationProxy);
            _serviceHelper.CreateStoreFromDocumentContext(context);

            _adornerHelper = new AnnotationAdornerHelper(documentViewer, annotationProxy, _serviceHelper, sdkRenderHandler);
            _adornerHelper.SetBuilder(builder);
            // Edits and delete requests made on adorners come back through these two handlers.
            _adornerHelper.MarkupChanged += OnMarkupChanged;
            _adornerHelper.AnnotationDeleteEvent += OnAnnotationDeleteRequested;
            // Unsubscribed again in Clear.
            _documentViewer.PageChanged += OnPageChanged;

            AnnotationInfoList = new List<AnnotationInfo>();
        }

        /// <summary>
        /// The annotations of the older WPF store; this manager makes none, so it stays empty.
        /// </summary>
        public List<AnnotationInfo> AnnotationInfoList { get; }

        public Guid? SelectedAnnotationId => _adornerHelper.SelectedAnnotationAdornerId;

        public int? SelectedAnnotationMarkupId => _adornerHelper.SelectedAnnotationAdornerMarkupId;

        public IAnnotationChatManager ChatManager => null;

        /// <summary>
        /// The collection is merged before the flag is set, so a first start draws nothing inside
        /// MakeAnnotationCollection and the single DrawAnnotations below covers it.
        /// </summary>
        public void StartAnnotationService(IEnumerable<AnnotationContainerWithAttributes> newAnnotations)
        {
            MakeAnnotationCollection(newAnnotations);
            _isStarted = true;
            DrawAnnotations();
        }

        public void StartAnnotationService()
        {
            // An empty set is used when there is no builder.
            StartAnnotationService(_builder?.GetAnnotations() ?? new AnnotationContainerWithAttributes[0]);
        }

        public void DisableAnnotation()
        {
            // The collection is kept and only the drawing stops, so StartAnnotationService can
            // draw it again.
            _isStarted = false;
            _adornerHelper.Clear();
            _serviceHelper.StopAnnotationService();
        }

        /// <summary>
        /// The given annotations replace those of the same id; while the service runs they are drawn
        /// again. Their unsaved markups count as saved.
        /// </summary>
        public void MakeAnnotationCollection(IEnumerable<AnnotationContainerWithAttributes> newAnnotations)
        {
            // The input is copied once with ToList. Each annotation is first taken off every page,
            // its drawn adorner is removed, and its unsaved markups are dropped; then it is listed
            // on the page of each of its markups. For example, an annotation moved from page 2 to
            // page 4 ends up listed on page 4 only.
            foreach (var annotation in newAnnotations.ToList())
            {
                RemoveFromPages(annotation.Id);
                if (_isStarted)
                    _adornerHelper.DeleteAnnotationAdorner(annotation.Id);
                _unsavedMarkups.RemoveAll(m => m.AnnotationId == annotation.Id);

                _annotations[annotation.Id] = annotation;
                foreach (var markup in annotation.Markups)
                {
                    AddToPage(markup.PageNumber, annotation);
                }
            }

            if (_isStarted)
                DrawAnnotations();
            // Raised even when the input was empty.
            AnnotationCollectionChanged?.Invoke(this, new AnnotationUpdatedEventArgs());
        }

        /// <summary>
        /// A markup of the kind chosen on the annotation's card: drawn on the page (the path given)
        /// or, for a point note, placed where GetNewAnnotationForPointPosition says, in the card's
        /// palette. It is added to the annotation and stays unsaved until the annotation comes back
        /// loaded.
        /// </summary>
        public AnnotationContainer CreateNewMarkup(NewMarkupEventArgs args)
        {
            var annotation = args?.Annotation;
            if (annotation == null)
                return null;

            var path = args.AddedPath?.Path;
            var page = args.AddedPath?.DocumentPageView;
            var point = new Point();
            // When no path was drawn on a page view, the markup becomes a point note at the centre
            // of the current page; with no loaded page, no markup is made.
            if (page == null || path == null)
            {
                var position = GetNewAnnotationForPointPosition();
                if (position == null)
                    return null;
                page = position.Value.page;
                point = position.Value.point;
                // A path without a page view is discarded as well.
                path = null;
            }
            else
            {
                // With a drawn path, the anchor point is the top-left corner of its bounds.
                point = path.Data.Bounds.TopLeft;
            }

            var subtype = ToSubtype(args.MarkupType, args.Palette);
            // Without a drawn figure only a point note can be made.
            if (path == null && !subtype.IsMarkupForPoint())
                return null;

            // Markup ids are one more than the largest id in the annotation, starting at 1;
            // markups 1, 2 and 5 give 6.
            var id = annotation.Markups.Count == 0 ? 1 : annotation.Markups.Max(m => m.Id) + 1;
            var palette = args.Palette;
            // The stroke colour falls back to the border colour; with neither, stroke stays null.
            var strokeColor = palette?.StrokeColor ?? palette?.BorderColor;
            int? stroke = strokeColor != null ? Color.FromArgb(strokeColor.A, strokeColor.R, strokeColor.G, strokeColor.B).ToIntRgb() : null;
            // A fill with alpha 0 counts as no fill.
            int? fill = palette?.FillColor != null && palette.FillColor.A != 0
                ? Color.FromArgb(palette.FillColor.A, palette.FillColor.R, palette.FillColor.G, palette.FillColor.B).ToIntRgb()
                : null;
            // A thickness of 0 or less is left unset.
            int? thickness = palette != null && palette.StrokeThickness > 0 ? palette.StrokeThickness : null;
            // Only the cloud command sets border flags.
            byte? flags = args.MarkupType == MarkupCommandType.Cloud ? BorderEffectConverter.ToFlags(BorderEffect.Cloud) : null;

            var markup = AnnotationsHelper.CreateMarkupAnnotation(annotation.Id, id, point, subtype, page.PageNumber, fill, stroke, thickness, flags);
            // For a drawn figure, the helper's markup is replaced by one converted from the path
            // against the page size, and the id, page, subtype and palette values are copied onto
            // it.
            if (path != null && !subtype.IsMarkupForPoint())
            {
                var pageSize = page.DocumentPaginator.GetPage(page.PageNumber).Size;
                var compact = MarkupGeometryConverterProvider.GetConverter(MarkupFactory.FromCompact(markup.Markup)).ToCompactMarkup(path, pageSize);
                compact.Id = id;
                // The stored page is the view's page number plus one, so page view 0 is stored as
                // page 1.
                compact.Page = page.PageNumber + 1;
                compact.Subtype = subtype;
                compact.Flags = flags;
                // Missing palette values keep what the converter produced.
                compact.ColorRgb = stroke ?? compact.ColorRgb;
                compact.BackgroundRgb = fill;
                compact.StrokeWidth = thickness ?? compact.StrokeWidth;
                compact.TextDecorationKind = markup.Markup.TextDecorationKind ?? compact.TextDecorationKind;
                // Only lines, which include arrows, take the viewer's line endings, packed by the
                // adorner helper.
                if (subtype == MarkupSubtype.Line)
                    compact.LineEndings = AnnotationAdornerHelper.PackLineEndings(_documentViewer.LineEndings);
                markup.Markup = compact;
            }

            // The markup is added to the annotation, remembered as unsaved and listed on its page;
            // the annotation joins the collection if it was not there, and then the adorner is
            // added.
            annotation.UpdateMarkup(markup);
            _unsavedMarkups.Add(markup);
            if (!_annotations.ContainsKey(annotation.Id))
                _annotations[annotation.Id] = annotation;
            UpdateAnnotationInDictionary(markup);
            _adornerHelper.AddMarkupAdorner(page, markup, annotation, _serviceHelper.GetAccessForAdorner(annotation), _contextMenuDecorator, false);
            AnnotationAddedOrModified?.Invoke(this, new AnnotationEventArgs());
            return markup;
        }

        /// <summary>
        /// The caller decides whether this was the annotation's last markup on its page, and only
        /// then is the annotation taken off that page's list. In the annotation the markup is
        /// matched by id.
        /// </summary>
        public void DeleteMarkup(AnnotationContainer markup, bool isLastAnnotationMarkupOnPage)
        {
            if (markup == null)
                return;
            _adornerHelper.DeleteMarkupAdorner(markup);
            _unsavedMarkups.Remove(markup);
            if (_annotations.TryGetValue(markup.AnnotationId, out var annotation))
                annotation.Markups.RemoveAll(m => m.Id == markup.Id);
            if (isLastAnnotationMarkupOnPage && _pageNumberToAnnotationsMap.TryGetValue(markup.PageNumber, out var onPage))
                onPage.Remove(markup.AnnotationId);
            AnnotationAddedOrModified?.Invoke(this, new AnnotationEventArgs());
        }

        public void ClearUnsavedMarkups()
        {
            // A copy is walked so the list can be cleared afterwards. An annotation leaves a page
            // only when none of its remaining markups is on that page.
            foreach (var markup in _unsavedMarkups.ToList())
            {
                _adornerHelper.DeleteMarkupAdorner(markup);
                if (_annotations.TryGetValue(markup.AnnotationId, out var annotation))
                {
                    annotation.Markups.Remove(markup);
                    if (annotation.Markups.All(m => m.PageNumber != markup.PageNumber)
                        && _pageNumberToAnnotationsMap.TryGetValue(markup.PageNumber, out var onPage))
                        onPage.Remove(markup.AnnotationId);
                }
            }
            _unsavedMarkups.Clear();
            // Afterwards the adorner helper drops the adorners it made as new.
            _adornerHelper.RemoveNewAdornersOnCancel();
        }

        /// <summary>
        /// Used after a markup moved to another page. The old page keeps the annotation while
        /// another of its markups is still there, and the markup's adorner is redrawn only if its
        /// new page view is loaded.
        /// </summary>
        public void UpdateAdornersOnMarkupPageChanged(AnnotationContainerWithAttributes annotation, AnnotationContainer markup, int? pageNumberToRemoveFromDictionary)
        {
            if (annotation == null || markup == null)
                return;
            // With no old page given, nothing is removed from the page lists.
            if (pageNumberToRemoveFromDictionary.HasValue
                && annotation.Markups.All(m => m.PageNumber != pageNumberToRemoveFromDictionary.Value)
                && _pageNumberToAnnotationsMap.TryGetValue(pageNumberToRemoveFromDictionary.Value, out var onOldPage))
                onOldPage.Remove(annotation.Id);

            _annotations[annotation.Id] = annotation;
            UpdateAnnotationInDictionary(markup);
            _adornerHelper.DeleteMarkupAdorner(markup);
            var page = _documentViewer.PageViews.FirstOrDefault(p => p.PageNumber == markup.PageNumber && p.IsLoaded);
            if (page != null)
                _adornerHelper.AddMarkupAdorner(page, markup, annotation, _serviceHelper.GetAccessForAdorner(annotation), _contextMenuDecorator, false);
            AnnotationAddedOrModified?.Invoke(this, new AnnotationEventArgs());
        }

        /// <summary>
        /// The markup's annotation is listed on the markup's page.
        /// </summary>
        public void UpdateAnnotationInDictionary(AnnotationContainer markup)
        {
            // A markup whose annotation is not in the collection changes nothing.
            if (markup == null || !_annotations.TryGetValue(markup.AnnotationId, out var annotation))
                return;
            AddToPage(markup.PageNumber, annotation);
        }

        /// <summary>
        /// A new annotation of the given type holding the stroke as its red-pencil markup: added to
        /// the builder, drawn and selected.
        /// </summary>
        public AnnotationContainer CreateRedPencilAnnotation(DocumentPageView page, AddedPathEventArgs addedPathEventArgs, int remarkTypeId)
        {
            // Without a page view or a stroke path, nothing is created.
            if (page == null || addedPathEventArgs?.Path == null)
                return null;

            // The helper makes the markup and the annotation id it carries. The new annotation
            // holds only this markup and has the user mark, the author, and created and modified
            // dates from one UTC time.
            var markup = AnnotationsHelper.CreateRedPencilAnnotation(page, addedPathEventArgs);
            var now = DateTime.UtcNow;
            var annotation = new AnnotationContainerWithAttributes(markup.AnnotationId, remarkTypeId, _annotationProxy?.GetUserMark(),
                new Dictionary<string, ObjectCardAttributeValue>(), new[] { markup })
            {
                Author = _annotationProxy?.GetUserName(),
                CreatedDate = now,
                ModifiedDate = now
            };

            // The annotation is added to the builder, the collection and the page list before its
            // adorners are made.
            _builder?.AddAnnotation(annotation);
            _annotations[annotation.Id] = annotation;
            AddToPage(markup.PageNumber, annotation);
            var adorners = _adornerHelper.AddAnnotationAdorner(page, annotation, _serviceHelper.GetAccessForAdorner(annotation), _contextMenuDecorator);
            // The note adorner is selected as new when one was made; otherwise the annotation is
            // selected through its markup id.
            var noteAdorner = adorners.OfType<AnnotationAdorner>().FirstOrDefault();
            if (noteAdorner != null)
                _adornerHelper.SelectNewAnnotationAdorner(noteAdorner);
            else
                _adornerHelper.SelectAnnotation(annotation.Id, markup.Id, false, true);
            _adornerHelper.InvokeOnAdornerAdded();
            AnnotationAddedOrModified?.Invoke(this, new AnnotationEventArgs());
            return markup;
        }

        public IAnnotationAdornerHelper GetAddornerHelper()
        {
            return _adornerHelper;
        }

        public IAnnotationServiceHelper GetServiceHelper()
        {
            return _serviceHelper;
        }

        public void Clear()
        {
            // After Clear the manager holds nothing and no longer follows page changes.
            _documentViewer.PageChanged -= OnPageChanged;
            _isStarted = false;
            _adornerHelper.Clear();
            _serviceHelper.StopAnnotationService();
            _annotations.Clear();
            _pageNumberToAnnotationsMap.Clear();
            _unsavedMarkups.Clear();
        }

        public List<AnnotationContainerWithAttributes> GetAnnotations()
        {
            return _annotations.Values.ToList();
        }

        /// <summary>
        /// Removes the annotation from the viewer and from this manager's collections only. The
        /// builder is told by the caller, or by OnAnnotationDeleteRequested for adorner requests.
        /// </summary>
        public void DeleteAnnotation(Guid annotationForDeletion)
        {
            _adornerHelper.DeleteAnnotationAdorner(annotationForDeletion);
            _annotations.Remove(annotationForDeletion);
            RemoveFromPages(annotationForDeletion);
            _unsavedMarkups.RemoveAll(m => m.AnnotationId == annotationForDeletion);
            AnnotationDeleted?.Invoke(this, new AnnotationEventArgs());
        }

        /// <summary>
        /// Used for erasures reported by a load. Unlike DeleteAnnotation, it raises
        /// AnnotationCollectionChanged once for the whole set and never raises AnnotationDeleted.
        /// </summary>
        public void EraseAnnotation(ICollection<Guid> annotationsToErase)
        {
            foreach (var id in annotationsToErase)
            {
                _adornerHelper.EraseAnnotationAdorner(id, null);
                _annotations.Remove(id);
                RemoveFromPages(id);
                _unsavedMarkups.RemoveAll(m => m.AnnotationId == id);
            }
            AnnotationCollectionChanged?.Invoke(this, new AnnotationUpdatedEventArgs());
        }

        /// <summary>
        /// The middle of the page shown in the viewer (else of the first loaded page), in page
        /// units; null while no page is loaded.
        /// </summary>
        public (DocumentPageView page, Point point)? GetNewAnnotationForPointPosition()
        {
            // Only page views that are loaded and have a paginator can be used.
            var loaded = _documentViewer.PageViews.Where(p => p.IsLoaded && p.DocumentPaginator != null).ToList();
            // ViewPageNumber minus one is matched against page view numbers, so a ViewPageNumber
            // of 3 picks the view with PageNumber 2.
            var page = loaded.FirstOrDefault(p => p.PageNumber == _documentViewer.ViewPageNumber - 1) ?? loaded.FirstOrDefault();
            if (page == null)
                return null;
            // A page of 600 by 800 gives the point (300, 400).
            var size = page.DocumentPaginator.GetPage(page.PageNumber).Size;
            return (page, new Point(size.Width / 2, size.Height / 2));
        }

        private void DrawAnnotations()
        {
            // The whole collection and the page map are handed over on every draw.
            _serviceHelper.StartAnnotationService(_annotations.Values.ToList(), _pageNumberToAnnotationsMap, _adornerHelper, ChatManager, _contextMenuDecorator);
        }

        private void AddToPage(int pageNumber, AnnotationContainerWithAttributes annotation)
        {
            // A page entry is created the first time an annotation is listed on that page.
            if (!_pageNumberToAnnotationsMap.TryGetValue(pageNumber, out var onPage))
            {
                onPage = new Dictionary<Guid, AnnotationContainerWithAttributes>();
                _pageNumberToAnnotationsMap[pageNumber] = onPage;
            }
            onPage[annotation.Id] = annotation;
        }

        /// <summary>
        /// Every page list is searched, because the annotation's earlier pages are not recorded
        /// anywhere.
        /// </summary>
        private void RemoveFromPages(Guid annotationId)
        {
            foreach (var onPage in _pageNumberToAnnotationsMap.Values)
            {
                onPage.Remove(annotationId);
            }
        }

        /// <summary>
        /// Pages come and go as the viewer scrolls: the ones now loaded get their adorners.
        /// </summary>
        private void OnPageChanged(object sender, EventArgs e)
        {
            if (_isStarted)
                DrawAnnotations();
        }

        private void OnMarkupChanged(object sender, AnnotationChangedArgs e)
        {
            // Only annotations already in the collection are replaced; the event is raised either
            // way.
            if (e?.Annotation != null && _annotations.ContainsKey(e.Annotation.Id))
                _annotations[e.Annotation.Id] = e.Annotation;
            AnnotationAddedOrModified?.Invoke(this, new AnnotationEventArgs());
        }

        private void OnAnnotationDeleteRequested(object sender, EventArgs e)
        {
            // Only an IBaseAdorner sender with an annotation is acted on; any other sender is
            // ignored.
            var annotation = (sender as IBaseAdorner)?.Annotation;
            if (annotation == null)
                return;
            Logger.Debug("Delete requested by the adorner of annotation " + annotation.Id);
            // The manager and the builder both drop the annotation; nothing here goes to the
            // store.
            DeleteAnnotation(annotation.Id);
            _builder?.DeleteAnnotations(new[] { annotation.Id });
        }

        /// <summary>
        /// Maps the command to a markup subtype. Point becomes a text note, and TextDecoration
        /// picks a subtype from the palette's decoration kind, with Highlight for any other kind.
        /// Line and Arrow share the Line subtype, and any command not listed becomes Polygon.
        /// </summary>
        private static MarkupSubtype ToSubtype(MarkupCommandType type, Common.SettingsSerialization.Serializable.MarkupPaletteS palette)
        {
            switch (type)
            {
                case MarkupCommandType.Point:
                    return MarkupSubtype.Text;
                case MarkupCommandType.Ink:
                    return MarkupSubtype.Ink;
                case MarkupCommandType.TextDecoration:
                    // A null palette is read as kind 0.
                    switch ((MarkupTextDecorationKind)(palette?.TextDecorationKind ?? 0))
                    {
                        case MarkupTextDecorationKind.Underline:
                            return MarkupSubtype.Underline;
                        case MarkupTextDecorationKind.Squiggly:
                            return MarkupSubtype.Squiggly;
                        case MarkupTextDecorationKind.StrikeOut:
                            return MarkupSubtype.StrikeOut;
                        default:
                            return MarkupSubtype.Highlight;
                    }
                case MarkupCommandType.Highlight:
                    return MarkupSubtype.Highlight;
                case MarkupCommandType.Underline:
                    return MarkupSubtype.Underline;
                case MarkupCommandType.StrikeOut:
                    return MarkupSubtype.StrikeOut;
                case MarkupCommandType.Line:
                case MarkupCommandType.Arrow:
                    return MarkupSubtype.Line;
                case MarkupCommandType.Rectangle:
                    return MarkupSubtype.Rectangle;
                case MarkupCommandType.Ellipse:
                    return MarkupSubtype.Ellipse;
                case MarkupCommandType.Polyline:
                    return MarkupSubtype.Polyline;
                default:
                    return MarkupSubtype.Polygon;
            }
        }
    }
}
