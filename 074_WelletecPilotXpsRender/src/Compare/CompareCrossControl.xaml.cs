/*
 * Draws a cross through a selected rectangle on a page: a horizontal band across the page's full
 * width at the rectangle's height and a vertical band down its full height at the rectangle's
 * width. Band sizes are multiplied by the page-to-view scale held in scaleTransform, which is
 * recomputed whenever the page view's size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Adorners;

namespace Welletec.Pilot.XpsRender.Compare
{
    public partial class CompareCrossControl : UserControl, IDisposable
    {
        private readonly DocumentPageView _pageView;
        private readonly Size _pageSize;
        private readonly Rect _selectedRect;
        public Visual Visual => this;

        /// <summary>
        /// Grey used for both bands when the cross does not mark the main difference.
        /// </summary>
        private readonly Brush _notMainDiffBrush = new SolidColorBrush(Color.FromRgb(0xBE, 0xBE, 0xBE));

        public CompareCrossControl(DocumentPageView pageView, Rect selectedRect, bool isMainDiff)
        {
            _pageView = pageView;
            _selectedRect = selectedRect;
            InitializeComponent();
            // Page size comes from the paginator once, at construction, so the page view must
            // already have a paginator.
            _pageSize = pageView.DocumentPaginator.GetPage(pageView.PageNumber).Size;
            OnScaleChanged(_pageView.RenderSize, _pageSize);
            Update();
            _pageView.SizeChanged += OnSizeChanged;
            if (!isMainDiff)
            {
                horizontalBorder.BorderBrush = _notMainDiffBrush;
                verticalBorder.BorderBrush = _notMainDiffBrush;
            }
        }

        private void Update()
        {
            Canvas.SetLeft(horizontalBorder, 0);
            Canvas.SetTop(horizontalBorder, _selectedRect.Y);
            horizontalBorder.Width = _pageSize.Width * Scale;
            // The band is kept at least 1 unit thick, so a zero-height rectangle still shows as a
            // line. For example, height 0 gives max(0, 1) = 1.
            horizontalBorder.Height = Math.Max(_selectedRect.Height * Scale, 1);

            Canvas.SetLeft(verticalBorder, _selectedRect.X);
            Canvas.SetTop(verticalBorder, 0);
            verticalBorder.Width = Math.Max(_selectedRect.Width * Scale, 1);
            verticalBorder.Height = _pageSize.Height * Scale;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnScaleChanged(e.NewSize, _pageSize);
        }

        private double Scale
        {
            get { return scaleTransform.ScaleX; }
        }

        private void OnScaleChanged(Size newSize, Size pageSize)
        {
            AdornerHelper.UpdateScaleTransform(newSize, pageSize, scaleTransform);
            // The bands get the inverse of the page scale. At scale 1.5, a page 800 wide gives a
            // band 1200 wide with a 1/1.5 render transform.
            var inverseTransform = new ScaleTransform(1 / Scale, 1 / Scale);
            Transform transform = inverseTransform;
            verticalBorder.RenderTransform = transform;
            horizontalBorder.RenderTransform = inverseTransform;
            // Bands are resized right after every scale change, so they always use the current
            // Scale.
            Update();
        }

        public void Dispose()
        {
            if (_pageView != null)
                _pageView.SizeChanged -= OnSizeChanged;
        }
    }
}
