/*
 * Builds WPF adorners that highlight the differences found on compared document pages, plus a
 * scroll-bar adorner for the whole document. The factory is constructed with per-page diff
 * results, and Init must run with the viewer before Create or CreateScrollAdorner. Init flattens
 * each page's text-diff rectangles, keeps its overlay diffs, and shifts the scroll rectangles into
 * whole-document coordinates. Each page adorner draws semi-transparent blocks and mask images on
 * its canvas, scales them with the viewer zoom, and redraws when the shared diff colour changes.
 * ClearAdorner detaches these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DocumentComparer.DataStructures;
using Welletec.Pilot.DocumentComparer.OverlayEngine;
using Welletec.Pilot.Render;
using Welletec.Pilot.XpsRender.Viewer;



namespace Welletec.Pilot.DocumentComparer.UI
{
    public class RegularDiffAdornerFactory : IDiffAdornerFactory
    {
        public int ComparedPageCount { get; private set; }

        private readonly List<DiffResult> _diffs;

        /// <summary>
        /// Per-page cache filled by Init, where entry i belongs to page i. Create indexes it
        /// directly, so pageNumber must be below ComparedPageCount.
        /// </summary>
        private List<(List<Rect> TextDiffs, List<OverlayDiff> OverlayDiffs)> _diffResults;

        private IDocumentViewer _viewer;

        public RegularDiffAdornerFactory(List<DiffResult> diffResults, int comparedPageCount)
        {
            ComparedPageCount = comparedPageCount;
            _diffs = diffResults;
        }

        public IDiffAdornerFactory Init(IDocumentViewer viewer)
        {
            _viewer = viewer;
            _diffResults = new List<(List<Rect>, List<OverlayDiff>)>(); 

            // Reads _diffs[i] for every compared page, so the constructor's list must hold at
            // least ComparedPageCount entries.
            for (int i = 0; i < ComparedPageCount; i++)
            {
                var textDiffs = new List<Rect>(_diffs[i].TextDiff.SelectMany(x => x.Rects));
                var overlayDiffs = _diffs[i].OverlayDiffs;
                _diffResults.Add((textDiffs, overlayDiffs));
            }

            // Changes the VscrollDiff rectangles in place inside the DiffResult objects given to
            // the constructor. The scroll adorner later reads these shifted values.
            RecountCoordinates(_diffs, viewer.GetPagesHeight(), viewer.GetVerticalPageSpacing());

            return this;
        }

        private void RecountCoordinates(IReadOnlyList<DiffResult> diffResults,
                                        IReadOnlyCollection<double> pagesHeights,
                                        double verticalPageSpacing)
        {
            // Holds the summed heights of the pages before page i. For example, with page heights
            // 1000 and 1000 and a spacing of 20, a rectangle at Y=50 on page i=1 moves to 50 +
            // 1000 + 20 = 1070.
            double height = 0;
            for (var i = 0; i < diffResults.Count; i++)
            {
                var vscroll = diffResults[i].VscrollDiff;
                for (var j = 0; j < vscroll.Count; j++)
                {
                    // Rect is a struct, so it is copied, changed and written back. Without the
                    // assignment below, the shift would be lost.
                    var rect = vscroll[j];
                    rect.Y = rect.Y + height + verticalPageSpacing * i;
                    vscroll[j] = rect;
                }

                // ElementAtOrDefault gives 0 when there are fewer heights than diff pages.
                height += pagesHeights.ElementAtOrDefault(i);
            }
        }

        public AbstractDiffAdorner Create(DocumentPageView pageView , int pageNumber)
        {
            var result = new RegularDifferenceAdorner(pageView, _viewer);
            result.InitializeAdorner(_diffResults[pageNumber].TextDiffs, _diffResults[pageNumber].OverlayDiffs);
            return result;
        }

        /// <summary>
        /// Passes the raw diff list, whose VscrollDiff values Init has already shifted. The adorner
        /// is sized to the scroll bar and pinned to its canvas origin.
        /// </summary>
        public AbstractDiffAdorner CreateScrollAdorner(ScrollBar scrollBar, double docSize)
        {
            var result = new ScrollBarAdorner(scrollBar, _diffs, docSize, ComparedPageCount)
            {
                Width = scrollBar.Width,
                Height = scrollBar.Height
            };
            Canvas.SetLeft(result, 0);
            Canvas.SetTop(result, 0);
            return result;
        }

        public void Clear()
        {
            // With the count at zero, Contains returns false for every page number.
            ComparedPageCount = 0;
            _diffResults.Clear();
        }

        public bool Contains(int pageNumber)
        {
            return pageNumber < ComparedPageCount && pageNumber >= 0;
        }
    }

    public class RegularDifferenceAdorner : AbstractDiffAdorner
    {
        private readonly IDocumentViewer _viewer;
        private const double OPACITY = 0.5;

        public RegularDifferenceAdorner(DocumentPageView adornedElement, IDocumentViewer viewer) : base(adornedElement)
        {
            _viewer = viewer;
            AddVisualChild(_canvas);

            // Reacts to later zoom changes, and the direct call applies the current zoom at once
            // so the initial scale matches.
            ZoomPropertyDescriptor.AddValueChanged(_viewer, OnZoomChanged);
            OnZoomChanged(_viewer, EventArgs.Empty);
        }

        public void InitializeAdorner(IEnumerable<Rect> rects, IEnumerable<OverlayDiff> overlays)
        {
            foreach (var rect in rects)
            {
                var tb = new TextBlock() { Width = rect.Width, Height = rect.Height };
                Canvas.SetLeft(tb, rect.Left);
                Canvas.SetTop(tb, rect.Top);

                _canvas.Children.Add(tb);
                SetElement(tb);
            }
            _canvas.CacheMode = this.CacheMode;
            _canvas.Tag = "DiffCanvas";
            foreach (var overlay in overlays)
            {
                var tb = new System.Windows.Controls.Image() { Width = overlay.Rect.Width, Height = overlay.Rect.Height };
                // Binds the image to the shared diff colour. The converter combines that colour
                // with this overlay's mask, so a colour change re-renders the image.
                tb.SetBinding(System.Windows.Controls.Image.SourceProperty , new System.Windows.Data.Binding("Color")
                {
                    Source = DiffColor.Instance,
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    Converter = new ColorToImageViaPngMaskConverter(overlay.Mask)
                });
                Canvas.SetLeft(tb, overlay.Rect.Left);
                Canvas.SetTop(tb, overlay.Rect.Top);
                _canvas.Children.Add(tb);
            }

            // This handler is removed in ClearAdorner.
            DiffColor.Instance.ColorChanged += OnDiffColorChanged;
        }
            
        private void SetElement(TextBlock uiElement)
        {
            uiElement.IsHitTestVisible = false;
            uiElement.Opacity = OPACITY;
            DiffColor.Instance.BindBrush(uiElement, TextBlock.BackgroundProperty);
        }

        private void OnDiffColorChanged(object sender, EventArgs e)
        {
            UpdateAdornerLayer();
        }

        private void OnZoomChanged(object sender, EventArgs e)
        {
            // Zoom is a percentage, so 150 gives a scale of 1.5 on both axes.
            var ratio = _viewer.Zoom / 100;
            var transformation = new ScaleTransform(ratio, ratio);
            _canvas.RenderTransform = transformation;
            UpdateAdornerLayer();
        }

        private void UpdateAdornerLayer()
        {
            // Parent is null before the adorner is attached, and the update is then skipped.
            var adornerLayer = Parent as System.Windows.Documents.AdornerLayer;
            adornerLayer?.Update();
        }

        public override void ClearAdorner()
        {
            ZoomPropertyDescriptor.RemoveValueChanged(_viewer, OnZoomChanged);
            DiffColor.Instance.ColorChanged -= OnDiffColorChanged;
            base.ClearAdorner();

        }

        private static readonly System.ComponentModel.DependencyPropertyDescriptor ZoomPropertyDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(System.Windows.Controls.DocumentViewer.ZoomProperty, typeof(System.Windows.Controls.DocumentViewer));
    }
}
