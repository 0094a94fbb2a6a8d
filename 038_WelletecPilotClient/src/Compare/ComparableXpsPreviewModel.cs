/*
 * Extends the XPS preview model with document comparison. The constructor hands most dependencies
 * to the base model and builds a ModelComparator from the tab, the compare manager, the tab
 * provider, the dialog service and the base's XpsRenderViewModel. Comparable then exposes that
 * comparator. Clearing goes through the comparator first and then the base model.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer.Compare;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Compare
{
    public class ComparableXpsPreviewModel : XpsPreviewModel, IPreviewModelEx
    {
        private readonly ModelComparator _comparator;

        public IComparablePreviewModel Comparable => _comparator;

        public Guid ObjectId { get; set; }

        public ComparableXpsPreviewModel(AnnotationHandler annotationHandler,
            SignatureHandler signatureHandler, IPrintDialogFactory printDialogFactory, IAnnotationProxy annotationProxy, 
            IRenderHostApp hostApp, ICompareManager compareManager, 
            IComparableTabProvider provider, ITab tab, IAccessChecker accessChecker, IHandlerReciever handlerReciever
            ,ClientFeatures clientFeatures, ILongProcessDialogManager longProcessDialogManager
            ,ISdkRenderCommandsExtender sdkRenderCommandsExtender,
            IDialogService dialogService,
            IProjectionsRepository repository,
            IExtensionsService extensionsService) 
            : base(annotationHandler, signatureHandler, printDialogFactory, annotationProxy, hostApp, compareManager, accessChecker ,
            handlerReciever, clientFeatures, longProcessDialogManager, sdkRenderCommandsExtender, repository, 
                extensionsService, ClientCommandProvider.Instance, true)
        {
            // XpsRenderViewModel is a base-class member, and it is available here only because the
            // base constructor has already run; the comparator shares that view model.
            _comparator = new ModelComparator(tab, compareManager, provider, XpsRenderViewModel, dialogService);
        }


        public override void Clear(bool isClose = false)
        {
            // The comparator is cleared before the base model, with the same isClose flag, so its
            // cleanup runs while the base state is still in place.
            _comparator.Clear(isClose);
            base.Clear(isClose);
        }
    }
}
