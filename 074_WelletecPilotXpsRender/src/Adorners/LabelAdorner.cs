/*
 * Hosts a LabelControl for one TextLabel as the only visual child of an adorner on a
 * DocumentPageView. The control gets the paginator's page size as its canvas and follows the page
 * view's size through bindings. When the control reports that positioning is complete, the adorner
 * re-raises it as PositionChanged with itself as sender.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Controls;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal class LabelAdorner : Adorner
    {
        private readonly LabelControl _labelControl;
        public LabelAdorner(DocumentPageView adornedElement,
            TextLabel textBlock,
            IPreviewModel previewModel,
            Dictionary<string,object> values,
            List<INAttribute> attributes,
            bool canUserEdit,
            IProjectionsRepository repository) : base(adornedElement)
        {
            // Set before the null checks, so it is available even when the page view or paginator
            // is missing; then PageNumber stays 0 and no control is created.
            TextLabel = textBlock;

            if (adornedElement == null || adornedElement.DocumentPaginator == null)
            {
                return;
            }
            PageNumber = adornedElement.PageNumber;
            
            var canvasSize = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size;
            
            _labelControl = new LabelControl(textBlock, canvasSize, previewModel, values, attributes, canUserEdit,repository);
            AddVisualChild(_labelControl);
            // Lets owners learn of a finished move through PositionChanged on the adorner.
            _labelControl.PositioningComplete += OnLabelPositioningComplete;

            //биндим размер аннотации к контрлу показывающему страницу
            var widthBinding = new Binding("ActualWidth") { Source = adornedElement };
            _labelControl.SetBinding(WidthProperty, widthBinding);
            var heightBinding = new Binding("ActualHeight") { Source = adornedElement };
            _labelControl.SetBinding(HeightProperty, heightBinding);

        }
        public TextLabel TextLabel { get; }
        public int PageNumber { get; set; }


        internal void OnLabelPositioningComplete(object sender, TextLabelEventArgs e)
        {
            PositionChanged?.Invoke(this, e);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var point = new Point();
            // Translating the origin from the element to itself yields (0,0), so the control is
            // arranged at the page's top-left corner with its desired size.
            point = AdornedElement.TranslatePoint(point, AdornedElement);
            _labelControl?.Arrange(new Rect(point, _labelControl.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return index == 0 ? _labelControl : base.GetVisualChild(index);
        }

        /// <summary>
        /// Matches GetVisualChild, which returns the control at index 0.
        /// </summary>
        protected override int VisualChildrenCount => _labelControl != null ? 1 : 0;
       

        public event EventHandler<TextLabelEventArgs> PositionChanged;
    }
}
