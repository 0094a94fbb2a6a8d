/*
 * Keeps a map from annotation id to the adorners drawn for it on the document's pages, and is the
 * one place that selects, updates and removes them. Each adorner from AdornerFactory is subscribed
 * to its change, delete or selection events. RemoveAdorner is the one path that unsubscribes an
 * adorner, takes it off its layer, disposes it and drops it from the map. At most one adorner is
 * selected at a time, and a selected red pencil object also gets a separate bound adorner drawn
 * around it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// The adorners of the shown annotations, one list per annotation id: made by AdornerFactory on
    /// the page views' adorner layers, selected, updated and removed here. A moved or changed markup
    /// is written back to the builder and reported by MarkupChanged; a note asking to be deleted
    /// is reported by AnnotationDeleteEvent (the adorner as sender).
    /// </summary>
    public class AnnotationAdornerHelper : IAnnotationAdornerHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AnnotationAdornerHelper));

        private readonly IDocumentViewer _documentViewer;
        private readonly IAnnotationProxy _annotationProxy;
        private readonly AnnotationServiceHelper _serviceHelper;
        private readonly ISdkRenderHandler _sdkRenderHandler;
        /// <summary>
        /// Per annotation id, every adorner currently on a layer; one annotation can have several
        /// across pages and markups.
        /// </summary>
        private readonly Dictionary<Guid, List<Adorner>> _adorners = new Dictionary<Guid, List<Adorner>>();
        /// <summary>
        /// Set by SetBuilder; it may stay null, so every use goes through ?.
        /// </summary>
        private IAnnotationBuilder _builder;
        /// <summary>
        /// The one selected adorner, or null; it is cleared whenever that adorner is removed.
        /// </summary>
        private Adorner _selectedAdorner;
        /// <summary>
        /// Exists only while a red pencil object is selected; RemoveBound takes it away.
        /// </summary>
        private RedPencilBoundAdorner _boundAdorner;
        /// <summary>
        /// Incremented on every AddMarkupAdorner call that finds an adorner layer and never reset,
        /// so each such call passes a higher number to AdornerFactory.Create.
        /// </summary>
        private int _redPencilCount;

        public event EventHandler OnAdornerAdded;
        public event EventHandler AnnotationDeleteEvent;
        public event EventHandler<AnnotationChangedArgs> MarkupChanged;

        public AnnotationAdornerHelper(IDocumentViewer documentViewer, IAnnotationProxy annotationProxy, AnnotationServiceHelper serviceHelper, ISdkRenderHandler sdkRenderHandler)
        {
            _documentViewer = documentViewer;
            _annotationProxy = annotationProxy;
            _serviceHelper = serviceHelper;
            _sdkRenderHandler = sdkRenderHandler;
        }

        /// <summary>
        /// These selection properties read the selected adorner through its kind and give false or
        /// null when nothing fitting is selected.
        /// </summary>
        public bool IsSelectedAnnotationInEditMode => (_selectedAdorner as AnnotationAdorner)?.IsInEditMode ?? false;

        public bool IsSelectedMarkupOpen => (_selectedAdorner as AnnotationAdorner)?.IsSelected() ?? false;

        public Guid? SelectedAnnotationAdornerId => (_selectedAdorner as IBaseAdorner)?.Annotation?.Id;

        public int? SelectedAnnotationAdornerMarkupId => (_selectedAdorner as IMarkupAnnotationAdorner)?.MarkupId;

        public void SetBuilder(IAnnotationBuilder store)
        {
            _builder = store;
        }

        public List<Adorner> AddAnnotationAdorner(DocumentPageView page, AnnotationContainerWithAttributes annotation,
            IAnnotationAccess access, AnnotationsListContextMenuDirector contextMenuDecorator)
        {
            var added = new List<Adorner>();
            // Only the markups on the given page are drawn here; the others wait for their own
            // page's view.
            var markups = annotation.Markups.Where(m => m.PageNumber == page.PageNumber).ToArray();
            // A markup adorner made with populateAllMarkups covers every markup of that kind on the
            // page, so the first markup stands for them all; the other kinds go one by one.
            var markupsAdded = false;
            foreach (var markup in markups)
            {
                var isMarkup = markup.Kind == AnnotationContainer.MARKUP_NAME;
                if (isMarkup && markupsAdded)
                    continue;
                // Example: kinds note, markup, markup, note give three calls: the first note, the
                // first markup with populateAllMarkups true, then the second note.
                markupsAdded |= isMarkup;
                added.AddRange(AddMarkupAdorner(page, markup, annotation, access, contextMenuDecorator, isMarkup));
            }
            return added;
        }

        public Adorner[] AddMarkupAdorner(DocumentPageView page, AnnotationContainer markup, AnnotationContainerWithAttributes annotation,
            IAnnotationAccess access, AnnotationsListContextMenuDirector contextMenuDecorator, bool populateAllMarkups)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(page);
            // A page with no adorner layer above it gets nothing, and nothing is recorded for it.
            if (adornerLayer == null)
                return new Adorner[0];

            // Turbo render mode is passed on as a flag, and a null result from the factory counts
            // as no adorners.
            var adorners = AdornerFactory.Create(markup, annotation, page, adornerLayer, access, _annotationProxy, contextMenuDecorator,
                ++_redPencilCount, _serviceHelper, _sdkRenderHandler, populateAllMarkups, _documentViewer.RenderMode == RenderMode.Turbo) ?? new Adorner[0];

            // The list is created for the first adorners of an annotation id, so later pages and
            // markups add to the same list.
            if (!_adorners.TryGetValue(annotation.Id, out var list))
            {
                list = new List<Adorner>();
                _adorners[annotation.Id] = list;
            }

            foreach (var adorner in adorners)
            {
                list.Add(adorner);
                // Subscribing here pairs with Unsubscribe in RemoveAdorner, so a removed adorner
                // no longer raises events into this helper.
                Subscribe(adorner);
            }
            return adorners;
        }

        public IReadOnlyList<IMarkupAnnotationAdorner> GetAnnotationAdorners(Guid annotationId, int? markupId = null)
        {
            if (!_adorners.TryGetValue(annotationId, out var list))
                return new IMarkupAnnotationAdorner[0];
            // A null markupId returns every markup adorner of the annotation; adorners that are
            // not IMarkupAnnotationAdorner never appear.
            return list.OfType<IMarkupAnnotationAdorner>().Where(a => markupId == null || a.MarkupId == markupId).ToList();
        }

        public void SelectAnnotation(Guid annotationId, int markupId, bool openPopup, bool suppressPageNavigation)
        {
            // Falls back to any adorner of the annotation when none has this markup id; if none is
            // shown, the annotation comes from the builder so the viewer can still zoom to it.
            var adorner = GetAnnotationAdorners(annotationId, markupId).FirstOrDefault() ?? GetAnnotationAdorners(annotationId).FirstOrDefault();
            var annotation = (adorner as IBaseAdorner)?.Annotation ?? _builder?.GetAnnotation(annotationId);
            // With no matching markup, the annotation's own container is the zoom target.
            var markup = annotation?.Markups.FirstOrDefault(m => m.Id == markupId) ?? annotation?.Annotation;
            Select(adorner as Adorner, openPopup);
            if (!suppressPageNavigation && markup != null)
                _documentViewer.ZoomToAnnotation(this, markup);
        }

        public void SelectMarkup(AnnotationContainer markup, bool openPopup, bool suppressPageNavigation)
        {
            if (markup == null)
                return;
            SelectAnnotation(markup.AnnotationId, markup.Id, openPopup, suppressPageNavigation);
        }

        public void SelectNewAnnotationAdorner(AnnotationAdorner adorner)
        {
            Select(adorner, false);
            // Once selected, a new annotation adorner is put straight into editing.
            adorner?.StartEditing(true);
        }

        public void DeselectAdorners()
        {
            var selected = _selectedAdorner;
            // The field is cleared before Deselect runs, so anything reading the selection during
            // it already sees none.
            _selectedAdorner = null;
            if (selected is AnnotationAdorner annotationAdorner)
                annotationAdorner.Deselect();
            else if (selected is RedPencilObjectAdorner redPencil)
                redPencil.Unselect();
            RemoveBound();
            OnSelectedAdornerChanged();
        }

        public void DeselectAll()
        {
            // Every shown adorner is unselected, not just the recorded one, and then the selection
            // and the bound are cleared.
            foreach (var adorner in _adorners.Values.SelectMany(x => x))
            {
                if (adorner is AnnotationAdorner annotationAdorner)
                    annotationAdorner.Unselect();
                else if (adorner is RedPencilObjectAdorner redPencil)
                    redPencil.Unselect();
            }
            _selectedAdorner = null;
            RemoveBound();
            OnSelectedAdornerChanged();
        }

        public void RemoveNewAdornersOnCancel()
        {
            // Keys and lists are copied first because RemoveAdorner changes the list being walked;
            // only adorners marked IsNewUnsaved are removed.
            foreach (var id in _adorners.Keys.ToList())
            {
                foreach (var adorner in _adorners[id].Where(a => (a as IBaseAdorner)?.IsNewUnsaved ?? false).ToList())
                {
                    RemoveAdorner(id, adorner);
                }
            }
        }

        public void Clear()
        {
            foreach (var id in _adorners.Keys.ToList())
            {
                // Each annotation goes through DeleteAnnotationAdorner, so every adorner is
                // unsubscribed, taken off its layer and disposed before the map empties.
                DeleteAnnotationAdorner(id);
            }
            _selectedAdorner = null;
            RemoveBound();
        }

        public void UpdateAdorners(AnnotationContainerWithAttributes annotation, int? markupId = null)
        {
            if (annotation == null || !_adorners.TryGetValue(annotation.Id, out var list))
                return;
            foreach (var adorner in list.ToList())
            {
                // With a markupId, only adorners of that markup are updated, and adorners that are
                // not markup adorners are skipped as well.
                if (markupId != null && (adorner as IMarkupAnnotationAdorner)?.MarkupId != markupId)
                    continue;
                if (adorner is AnnotationAdorner annotationAdorner)
                    annotationAdorner.Update(annotation);
                else if (adorner is RedPencilObjectAdorner redPencil)
                    redPencil.Update(annotation);
            }
        }

        public void AddAnnotationBound(DocumentPageView page, RedPencilObjectAdorner redPencil)
        {
            // Any earlier bound goes first, so at most one bound adorner exists, even when the new
            // one cannot be made.
            RemoveBound();
            var adornerLayer = AdornerLayer.GetAdornerLayer(page);
            if (adornerLayer == null || redPencil?.Annotation == null)
                return;
            _boundAdorner = new RedPencilBoundAdorner(page, redPencil.Annotation, redPencil.MarkupId, !redPencil.IsReadOnly);
            adornerLayer.Add(_boundAdorner);
        }

        public void DeleteAnnotationAdorner(Guid id)
        {
            if (!_adorners.TryGetValue(id, out var list))
                return;
            foreach (var adorner in list.ToList())
            {
                RemoveAdorner(id, adorner);
            }
            // The id leaves the map here; DeleteMarkupAdorner removes adorners but keeps the id,
            // even with an empty list.
            _adorners.Remove(id);
        }

        public void DeleteMarkupAdorner(AnnotationContainer markup)
        {
            if (markup == null || !_adorners.TryGetValue(markup.AnnotationId, out var list))
                return;
            foreach (var adorner in list.Where(a => (a as IMarkupAnnotationAdorner)?.MarkupId == markup.Id).ToList())
            {
                RemoveAdorner(markup.AnnotationId, adorner);
            }
        }

        public void EraseAnnotationAdorner(Guid id, int? pageNumber)
        {
            if (!_adorners.TryGetValue(id, out var list))
                return;
            // A null pageNumber erases the annotation's adorners on all pages; page 2 removes only
            // those whose adorned page view has PageNumber 2.
            foreach (var adorner in list.Where(a => pageNumber == null || GetPageNumber(a) == pageNumber).ToList())
            {
                RemoveAdorner(id, adorner);
            }
            // The id is dropped only when none of its adorners is left on any page.
            if (list.Count == 0)
                _adorners.Remove(id);
        }

        /// <summary>
        /// The selected line markup takes the line endings now set on the viewer.
        /// </summary>
        public void ChangeLineEndings()
        {
            var adorner = _selectedAdorner as IBaseAdorner;
            var annotation = adorner?.Annotation;
            var markup = annotation?.Markups.FirstOrDefault(m => m.Id == adorner.MarkupId);
            if (markup?.Markup == null || markup.Markup.Subtype != MarkupSubtype.Line)
                return;

            // The new endings go into the markup, the annotation takes the markup back, that
            // markup's adorners redraw and listeners hear of the change, in that order.
            markup.Markup.LineEndings = PackLineEndings(_documentViewer.LineEndings);
            annotation.UpdateMarkup(markup);
            UpdateAdorners(annotation, markup.Id);
            OnMarkupChanged(_selectedAdorner, new AnnotationChangedArgs(annotation));
        }

        /// <summary>
        /// The viewer's line endings as a line markup stores them: the start in the high nibble,
        /// the end in the low one, an arrow as an open arrow.
        /// </summary>
        internal static byte PackLineEndings(LineEndingType lineEndings)
        {
            var start = lineEndings == LineEndingType.LeftArrow || lineEndings == LineEndingType.Both ? MarkupLineEndings.OpenArrow : MarkupLineEndings.None;
            var end = lineEndings == LineEndingType.RightArrow || lineEndings == LineEndingType.Both ? MarkupLineEndings.OpenArrow : MarkupLineEndings.None;
            // Example: Both puts OpenArrow in both nibbles, LeftArrow puts OpenArrow high and None
            // low, and any other value gives None in both.
            return (byte)(((byte)start << 4) | (byte)end);
        }

        public void InvokeOnAdornerAdded()
        {
            OnAdornerAdded?.Invoke(this, EventArgs.Empty);
        }

        public void OnSelectedAdornerChanged()
        {
            Logger.Debug("Selected annotation " + SelectedAnnotationAdornerId);
        }

        public void Dispose()
        {
            // Disposing removes every adorner, so their event handlers no longer point at this
            // helper.
            Clear();
        }

        private void Select(Adorner adorner, bool openPopup)
        {
            if (adorner == null)
                return;
            // Selecting the already selected adorner again skips the deselect and just repeats its
            // select step.
            if (_selectedAdorner != null && _selectedAdorner != adorner)
                DeselectAdorners();
            _selectedAdorner = adorner;
            if (adorner is AnnotationAdorner annotationAdorner)
            {
                if (openPopup)
                    annotationAdorner.StartEditing(false);
                else
                    annotationAdorner.Select();
            }
            else if (adorner is RedPencilObjectAdorner redPencil)
            {
                redPencil.Select(openPopup, false);
                // A red pencil object also gets a bound adorner on its own page view.
                AddAnnotationBound(redPencil.PageView, redPencil);
            }
            OnSelectedAdornerChanged();
        }

        private void RemoveBound()
        {
            if (_boundAdorner == null)
                return;
            // The bound is taken off whichever layer its adorned element has now; with no layer,
            // only the reference is dropped.
            AdornerLayer.GetAdornerLayer(_boundAdorner.AdornedElement)?.Remove(_boundAdorner);
            _boundAdorner = null;
        }

        private void RemoveAdorner(Guid id, Adorner adorner)
        {
            Unsubscribe(adorner);
            // Removing the selected adorner also clears the selection and its bound, so nothing
            // points at a removed adorner.
            if (adorner == _selectedAdorner)
            {
                _selectedAdorner = null;
                RemoveBound();
            }
            AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
            (adorner as IDisposable)?.Dispose();
            if (_adorners.TryGetValue(id, out var list))
                list.Remove(adorner);
        }

        private static int? GetPageNumber(Adorner adorner)
        {
            return (adorner.AdornedElement as DocumentPageView)?.PageNumber;
        }

        private void Subscribe(Adorner adorner)
        {
            if (adorner is AnnotationAdorner annotationAdorner)
            {
                annotationAdorner.MarkupChanged += OnMarkupChanged;
                annotationAdorner.RequestDeleteNote += OnRequestDeleteNote;
            }
            else if (adorner is RedPencilObjectAdorner redPencil)
            {
                redPencil.PositioningCompleted += OnMarkupChanged;
                redPencil.ItemSelected += OnRedPencilSelected;
            }
        }

        private void Unsubscribe(Adorner adorner)
        {
            if (adorner is AnnotationAdorner annotationAdorner)
            {
                annotationAdorner.MarkupChanged -= OnMarkupChanged;
                annotationAdorner.RequestDeleteNote -= OnRequestDeleteNote;
            }
            else if (adorner is RedPencilObjectAdorner redPencil)
            {
                redPencil.PositioningCompleted -= OnMarkupChanged;
                redPencil.ItemSelected -= OnRedPencilSelected;
            }
        }

        private void OnRedPencilSelected(object sender, SelectedRedPencilArgs e)
        {
            // Only a red pencil that reports itself selected takes the selection; a deselect
            // report changes nothing here.
            if (sender is RedPencilObjectAdorner redPencil && redPencil.IsSelected)
            {
                if (_selectedAdorner != null && _selectedAdorner != redPencil)
                    DeselectAdorners();
                _selectedAdorner = redPencil;
                AddAnnotationBound(redPencil.PageView, redPencil);
                OnSelectedAdornerChanged();
            }
        }

        private void OnMarkupChanged(object sender, AnnotationChangedArgs e)
        {
            // The builder gets the changed annotation before MarkupChanged listeners run, so they
            // find it already stored.
            if (e?.Annotation != null)
                _builder?.SetLoadedAnnotation(e.Annotation);
            MarkupChanged?.Invoke(sender, e);
        }

        private void OnRequestDeleteNote(object sender, EventArgs e)
        {
            AnnotationDeleteEvent?.Invoke(sender, e);
        }
    }
}
