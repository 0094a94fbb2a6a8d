/*
 * A document file node that reuses DocumentFileNodeViewModel's construction unchanged, passing
 * every argument through to the base.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    public class TempDocumentFileNodeViewModel : DocumentFileNodeViewModel
    {
        public TempDocumentFileNodeViewModel(
            IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties ) :
                base( storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties )
        {
        }

        /// <summary>
        /// Returning true keeps temporary files visible whatever rule the base visibility check
        /// applies.
        /// </summary>
        protected override bool GetIsVisible()
        {
            return true;
        }
    }
}
