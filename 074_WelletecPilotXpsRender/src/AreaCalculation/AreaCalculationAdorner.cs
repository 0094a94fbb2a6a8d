/*
 * Hosts one AreaCalculationControl as the only visual child of an adorner on a DocumentPageView,
 * and re-raises its delete and selected events with the adorner as sender. One constructor builds
 * a new control from a start position, the measure settings and the manager's ZIndex. The other
 * takes over the control of an existing adorner and rebinds it to a new page view with
 * SetPageView. RemoveVisualChild reverses both steps, dropping the event subscriptions and then
 * detaching the control visual.
 */
using Welletec.Pilot.XpsRender.TileRender;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    internal class AreaCalculationAdorner : Adorner
    {
        public event EventHandler DeleteEvent;
        public event EventHandler SelectedEvent;

        internal AreaCalculationControl AreaCalculationControl { get; private set; }

        /// <summary>
        /// Read from the control on every call, not from the adorned page view.
        /// </summary>
        internal int PageNumber { get { return this.AreaCalculationControl.PageNumber; } }

        public AreaCalculationAdorner(DocumentPageView adornedElement, Point position, IMeasureSettingsPanel measureSettings, IAreaCalculationManager areaCalculationManager) : base(adornedElement)
        {
            AreaCalculationControl = new AreaCalculationControl(adornedElement, position, measureSettings, areaCalculationManager.ZIndex, new MeasureSnap(() => null));
            this.AreaCalculationControl.DeleteEvent += OnDeleteEvent;
            this.AreaCalculationControl.SelectedEvent += this.OnSelectedEvent;
            AddVisualChild(AreaCalculationControl);
        }

        public AreaCalculationAdorner(DocumentPageView adornedElement, AreaCalculationAdorner areaAdorner) : base(adornedElement)
        {
            // The same control instance is shared with the source adorner, not copied.
            this.AreaCalculationControl = areaAdorner.AreaCalculationControl;
            this.AreaCalculationControl.DeleteEvent += OnDeleteEvent;
            this.AreaCalculationControl.SelectedEvent += this.OnSelectedEvent;
            AddVisualChild(AreaCalculationControl);
            AreaCalculationControl.SetPageView(adornedElement);
        }

        /// <summary>
        /// The sender is swapped for this adorner, so listeners learn which adorner raised the
        /// event; the null check skips raising it when nothing is subscribed.
        /// </summary>
        private void OnSelectedEvent(object sender, EventArgs eventArgs)
        {
            if (this.SelectedEvent != null)
                this.SelectedEvent(this, eventArgs);
        }

        private void OnDeleteEvent(object sender, EventArgs eventArgs)
        {
            if (this.DeleteEvent != null)
                this.DeleteEvent(this, eventArgs);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Point p = new Point();
            p = base.AdornedElement.TranslatePoint(p, base.AdornedElement);
            // The control is placed at the adorned element's origin at its own desired size, and
            // the adorner keeps the full final size.
            this.AreaCalculationControl.Arrange(new Rect(p, this.AreaCalculationControl.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index 0 maps to the control, which matches the VisualChildrenCount of 1; other
            // indexes go to the base class.
            if (index == 0)
                return (Visual)this.AreaCalculationControl;
            return base.GetVisualChild(index);
        }

        public void BringIntoView()
        {
            DocumentPageView adornedElement = base.AdornedElement as DocumentPageView;
            if (adornedElement == null)
                return;
            DocumentPaginator documentPaginator = adornedElement.DocumentPaginator;
            if (documentPaginator == null)
                return;
            _ = documentPaginator.GetPage(adornedElement.PageNumber).Visual as FrameworkElement;
        }

        protected override int VisualChildrenCount => 1;

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // Asks for a redraw after each measure pass.
            InvalidateVisual();
            return size;
        }

        /// <summary>
        /// ActualWidth and ActualHeight stay 0 until the rootCanvas has been laid out.
        /// </summary>
        public double PathWidth => this.AreaCalculationControl.rootCanvas.ActualWidth;

        public double PathHeight => this.AreaCalculationControl.rootCanvas.ActualHeight;

        public void Deselect()
        {
            this.AreaCalculationControl.IsSelected = false;
        }

        public void StopCreate()
        {
            this.AreaCalculationControl.StopCreate();
        }

        internal void RemoveVisualChild()
        {
            // Handlers are removed before the visual is detached, so the control stops raising
            // events through this adorner.
            this.AreaCalculationControl.DeleteEvent -= OnDeleteEvent;
            this.AreaCalculationControl.SelectedEvent -= this.OnSelectedEvent;
            RemoveVisualChild(this.AreaCalculationControl);
        }
    }
}
