/*
 * Puts a length-measurement control over a single document page view as the adorner's only visual
 * child. The adorner re-raises the control's delete, created and selected events with itself as
 * the sender. The second constructor takes over the control of an existing adorner and rebinds it
 * to a new page view. Because a WPF visual can have only one parent, the old adorner's
 * RemoveVisualChild must run before the control is added again, and that call also unhooks the old
 * adorner's handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    internal class LengthCalculationAdorner : Adorner
    {
        internal LengthCalculationControl LengthControl { get; private set; }
        internal int PageNumber => LengthControl.PageNumber;
        /// <summary>
        /// Start and end come from the centres of the control's two hot points, so they move
        /// whenever a hot point moves.
        /// </summary>
        internal Point StartPoint => new Point(LengthControl.startHotPoint.CenterX, LengthControl.startHotPoint.CenterY);
        internal Point EndPoint => new Point(LengthControl.endHotPoint.CenterX, LengthControl.endHotPoint.CenterY);
        public event EventHandler DeleteEvent;
        public event EventHandler CreatedEvent;
        public event EventHandler SelectedEvent;

        public LengthCalculationAdorner(DocumentPageView adornedElement, Point position, IMeasureSettingsPanel measureSettings,
            IAreaCalculationManager areaCalculationManager) : base(adornedElement)
        {
            LengthControl = new LengthCalculationControl(adornedElement, position, measureSettings, areaCalculationManager.ZIndex, new MeasureSnap(() => null));
            LengthControl.DeleteEvent += OnDeleteEvent;
            LengthControl.CreatedEvent += OnCreatedEvent;
            LengthControl.SelectedEvent += OnSelectedEvent;
            AddVisualChild(LengthControl);
        }

        /// <summary>
        /// The control is shared, not copied, so the source adorner must already have released it
        /// through RemoveVisualChild.
        /// </summary>
        public LengthCalculationAdorner(DocumentPageView adornedElement, LengthCalculationAdorner lengthCalculationAdorner) : base(adornedElement)
        {
            LengthControl = lengthCalculationAdorner.LengthControl;
            LengthControl.DeleteEvent += OnDeleteEvent;
            LengthControl.CreatedEvent += OnCreatedEvent;
            LengthControl.SelectedEvent += OnSelectedEvent;
            // Rebinds the control to the new page before it joins the visual tree.
            LengthControl.SetPageView(adornedElement);
            AddVisualChild(LengthControl);
        }

        /// <summary>
        /// Unsubscribes first so a detached adorner no longer forwards events from a control
        /// another adorner may now own.
        /// </summary>
        internal void RemoveVisualChild()
        {
            LengthControl.DeleteEvent -= OnDeleteEvent;
            LengthControl.CreatedEvent -= OnCreatedEvent;
            LengthControl.SelectedEvent -= OnSelectedEvent;
            RemoveVisualChild(LengthControl);
        }

        private void OnSelectedEvent(object sender, EventArgs eventArgs)
        {
            SelectedEvent?.Invoke(this, eventArgs);
        }

        private void OnCreatedEvent(object sender, EventArgs eventArgs)
        {
            CreatedEvent?.Invoke(this, eventArgs);
        }

        private void OnDeleteEvent(object sender, EventArgs eventArgs)
        {
            DeleteEvent?.Invoke(this, eventArgs);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var position = new Point();
            // Translating a point from an element to itself leaves it unchanged, so the control is
            // always arranged at (0,0) at its desired size.
            position = AdornedElement.TranslatePoint(position, AdornedElement);
            LengthControl.Arrange(new Rect(position, LengthControl.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the control, and any other index falls through to the base class.
            if (index == 0) return LengthControl;
            return base.GetVisualChild(index);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var result = base.MeasureOverride(constraint);
            // Forces a redraw on every measure pass.
            InvalidateVisual();
            return result;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Both sizes read ActualWidth and ActualHeight, so they stay zero until the canvas has
        /// been laid out.
        /// </summary>
        public double PathWidth => LengthControl.rootCanvas.ActualWidth;
        public double PathHeight => LengthControl.rootCanvas.ActualHeight;

        public void Deselect()
        {
            LengthControl.IsSelected = false;
        }

        public void StopCreate()
        {
            LengthControl.StopCreate();
        }
    }
}
