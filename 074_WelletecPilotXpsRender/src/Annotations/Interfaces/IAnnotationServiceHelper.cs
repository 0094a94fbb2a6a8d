/*
 * Contract around the WPF AnnotationService. It builds a store from a DocumentContext, starts the
 * service with the annotations and their collaborators, and stops it. It also hands out the
 * service itself, per-annotation access, the text-selection behaviour and object lookup by Guid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations.Interfaces
{
    public interface IAnnotationServiceHelper
    {
        IObject GetObject(Guid id);
        IAnnotationAccess GetAccessForAdorner(AnnotationContainerWithAttributes annotation);
        ITextSelectionBehavior GetTextSelectionBehavior();
        AnnotationService GetService();
        bool IsAnnotationServiceStarted { get; }
        void CreateStoreFromDocumentContext(DocumentContext context);
        /// <summary>
        /// The map is keyed first by int page number, then by annotation Guid; for example
        /// map[3][id] gives that annotation's entry under page 3.
        /// </summary>
        void StartAnnotationService(IEnumerable<AnnotationContainerWithAttributes> newAnnotations, 
            Dictionary<int, Dictionary<Guid, AnnotationContainerWithAttributes>> pageNumberToAnnotationsMap, 
            IAnnotationAdornerHelper adornerHelper, IAnnotationChatManager chatManager, 
            AnnotationsListContextMenuDirector contextMenuDirector);
        void StopAnnotationService();
    }
}
