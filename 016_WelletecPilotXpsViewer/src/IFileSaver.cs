using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// The changes made to the open document (annotations and their messages, graphic layer
    /// elements, signatures, rotation) until they are written into it.
    /// </summary>
    public interface IFileSaver
    {
        bool HasRotation { get; set; }
        bool HasChanges { get; }
        List<DigitalSignature> DigitalSignatures { get; }

        void SaveAnnotations(IEnumerable<Annotation> annotations);
        void DeleteAnnotation(Annotation annotation);
        void SaveAnnotations(IEnumerable<AnnotationContainerWithAttributes> annotations);
        void DeleteAnnotation(Guid annotationId);
        void SaveMessage(DAnnotationMessage annotationMessage);
        void DeleteMessage(Guid messageId);
        void DeleteAllMessagesFromAnnotation(Guid annotationId);
        void SaveGraphicLayerElement(GraphicLayerElement element);
        void SaveSignatures(List<DigitalSignature> signatures);

        /// <summary>
        /// Writes the changes into the context's document; with commit they are no longer pending.
        /// </summary>
        void Process(DocumentContext context, bool commit);

        /// <summary>
        /// Forgets the pending changes.
        /// </summary>
        void Reset();
    }
}
