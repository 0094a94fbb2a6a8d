/*
 * Overlays one graphic-layer element on a document page view by hosting a
 * GraphicLayerElementControl as the adorner's only visual child. The constructor builds the
 * control for the page's size and binds its width and height to the page view's actual size. It
 * also hooks two control events: opening the context menu rebuilds its items through the SDK
 * command extender, and element changes are re-raised to this adorner's listeners. Without a
 * paginator, no control is created and the adorner has no children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Controls;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    public class GraphicLayerElementAdorner : Adorner
    {
        #region Events

        public event EventHandler<GraphicLayerElementChangedEventArgs> OnGraphicLayerElementChanged;

        #endregion

        #region Constructors

        public GraphicLayerElementAdorner(DocumentPageView adornedElement, GraphicLayerElement graphicLayerElement, ISdkRenderCommandsExtender sdkRenderCommandsExtender, bool canUserEdit, IPreviewModel previewModel)
            : base(adornedElement)
        {
            // An early return leaves every field null, which is why ArrangeOverride and
            // VisualChildrenCount test the control for null.
            if (adornedElement.DocumentPaginator == null) {
                return;
            }
            var pageSize = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size;
            _graphicLayerElement = graphicLayerElement;
            _sdkRenderCommandsExtender = sdkRenderCommandsExtender;
            _graphicLayerElementControl = new GraphicLayerElementControl(pageSize, graphicLayerElement, canUserEdit, previewModel);
            _graphicLayerElementControl.xGraphicLayerContextMenu.Opened += GraphicLayerContextMenuOnOpened;
            _graphicLayerElementControl.GraphicLayerElementChanged += OnGraphicLayerElementChaged;
            AddVisualChild(_graphicLayerElementControl);
            // The page size above is passed to the control once, while these bindings keep the
            // control matched to the page view's on-screen size as it resizes.
            var binding = new Binding("ActualWidth") { Source = adornedElement };
            _graphicLayerElementControl.SetBinding(WidthProperty, binding);
            binding = new Binding("ActualHeight") { Source = adornedElement };
            _graphicLayerElementControl.SetBinding(HeightProperty, binding);
        }

        #endregion

        /// <summary>
        /// The menu is emptied and refilled on every opening, so the extender adds commands for
        /// this element's ids fresh each time.
        /// </summary>
        private void GraphicLayerContextMenuOnOpened(object sender, RoutedEventArgs routedEventArgs)
        {
            var contextMenuBuilder = new ContextMenuBuilder(_graphicLayerElementControl.xGraphicLayerContextMenu.Items);
            contextMenuBuilder.Clear();
            _sdkRenderCommandsExtender.ExtendGraphicLayerContextMenuCommands(contextMenuBuilder, _graphicLayerElement.ElementId, _graphicLayerElement.ContentId);
        }

        #region Private methods

        /// <summary>
        /// The original sender, the control rather than this adorner, is passed on to subscribers.
        /// </summary>
        private void OnGraphicLayerElementChaged(object sender, GraphicLayerElementChangedEventArgs graphicLayerElementChangedEventArgs)
        {
            if (OnGraphicLayerElementChanged != null)
            {
                OnGraphicLayerElementChanged(sender, graphicLayerElementChangedEventArgs);
            }
        }

        #endregion

        #region Implementation

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_graphicLayerElementControl == null)
                return finalSize;

            var offset = new Point();
            // Translating the origin to the same element gives (0,0), so the control is placed at
            // the page view's top-left corner.
            offset = AdornedElement.TranslatePoint(offset, AdornedElement);
            _graphicLayerElementControl.Arrange(new Rect(offset, _graphicLayerElementControl.DesiredSize));

            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return _graphicLayerElementControl;

            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            // One child exists only when the constructor created the control, matching index 0 in
            // GetVisualChild.
            get { return _graphicLayerElementControl == null ? 0 : 1; }
        }

        #endregion

        public GraphicLayerElement GraphicLayerElement => _graphicLayerElement;
        public GraphicLayerElementControl GraphicLayerElementControl => _graphicLayerElementControl;

        private readonly GraphicLayerElementControl _graphicLayerElementControl;
        private GraphicLayerElement _graphicLayerElement;
        private readonly ISdkRenderCommandsExtender _sdkRenderCommandsExtender;
    }
}
