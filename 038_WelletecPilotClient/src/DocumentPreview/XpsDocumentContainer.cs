using System;
using System.Windows.Controls;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.DocumentPreview
{
    /// <summary>
    /// The document view DocumentContainerFactory hands out: 074's XpsPreview (the document viewer
    /// beside its tabs), bound through this control to its XpsPreviewModel as the stand-alone
    /// viewer binds it through its main view model.
    /// </summary>
    public class XpsDocumentContainer : DocumentUserControl
    {
        private XpsPreviewModel _xpsPreviewModel;

        public XpsDocumentContainer(XpsPreviewModel xpsPreviewModel)
        {
            _xpsPreviewModel = xpsPreviewModel;
            Content = new XpsPreview();
            DataContext = this;
        }

        /// <summary>
        /// XpsPreview's root binds to XpsPreviewModel.XpsRenderViewModel of its data context.
        /// </summary>
        public XpsPreviewModel XpsPreviewModel => _xpsPreviewModel;

        public override IPreviewModel ViewModel
        {
            get => _xpsPreviewModel;
            set
            {
                _xpsPreviewModel = (XpsPreviewModel)value;
                // The bindings are read again for the new model.
                DataContext = null;
                DataContext = this;
            }
        }

        /// <summary>
        /// Lets go of the model's viewer: the view no longer hosts it once cleared.
        /// </summary>
        public override void Clear()
        {
            DataContext = null;
        }

        /// <summary>
        /// The versions combo box is the document viewer's; it binds it once its template is
        /// applied.
        /// </summary>
        public override Action<ComboBox> BindVersionsControlAction
        {
            get => Viewer?.BindVersionsControlAction;
            set
            {
                if (Viewer != null)
                    Viewer.BindVersionsControlAction = value;
            }
        }

        private DocumentViewerEx Viewer => _xpsPreviewModel?.XpsRenderViewModel.DocumentViewer as DocumentViewerEx;
    }
}
