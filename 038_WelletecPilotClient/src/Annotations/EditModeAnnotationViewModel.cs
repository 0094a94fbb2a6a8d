/*
 * Supplies the annotations tab state for an existing object in edit mode. The handler uses the
 * caller's access checker and Load does nothing. The tab always reports annotations as present and
 * hidden, and the service as started, whatever the document holds.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Annotations
{
    internal class EditModeAnnotationViewModel : AnnotationsTabViewModel 
    {
        private readonly IObject _currentObject;

        public EditModeAnnotationViewModel(
            IObject obj, 
            IAccessChecker accessChecker, 
            IContextThreadDispatcher dispatcher, 
            IProjectionsRepository repository, 
            IAnnotationProxy annotationProxy) 
            : base(new AnnotationHandler(accessChecker, dispatcher, null, repository), repository, annotationProxy, dispatcher)
        {
            _currentObject = obj;
        }
        public override void Load(IDocumentViewer documentViewer, IAnnotationProxy annotationProxy, DocumentContext context)
        {
        }

        /// <summary>
        /// Fixed at true without inspecting any stream, unlike the create-mode view model.
        /// </summary>
        public override bool HasAnnotations => true;

        public override bool AnnotationsVisible => false;

        public override bool IsAnnotationServiceStarted => true;
    }
}
