/*
 * Root of the preview object tree. It is identical to PreviewObjectNodeViewModel and forwards
 * every constructor argument, except that IsRoot reports true.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.FullscreenView.PreviewLoader;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.FullscreenView
{
    public class PreviewRootNodeViewModel : PreviewObjectNodeViewModel
    {
        public PreviewRootNodeViewModel(
            IObject storageItem, 
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties, 
            XpsPreviewLoader previewLoader,
            NodeViewModel realNode = null) : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, previewLoader, realNode)
        {
            
        }

        /// <summary>
        /// The only change from the base class; everything else, including preview requests for
        /// children, is inherited.
        /// </summary>
        public override bool IsRoot => true;
    }
}
