using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// Keeps the changes of the open document. Process draws the annotation handler's markups and
    /// the graphic layer elements changed since into the document's pages (a new original stream
    /// of the context); rotation is already in the context, and messages and signatures are kept
    /// for their readers. The changes count as pending until committed or reset.
    /// </summary>
    public class FileSaver : IFileSaver
    {
        private readonly AnnotationHandler _annotationHandler;
        private readonly Dictionary<Guid, Annotation> _annotations = new Dictionary<Guid, Annotation>();
        private readonly Dictionary<Guid, AnnotationContainerWithAttributes> _containers = new Dictionary<Guid, AnnotationContainerWithAttributes>();
        private readonly HashSet<Guid> _deletedAnnotations = new HashSet<Guid>();
        private readonly Dictionary<Guid, DAnnotationMessage> _messages = new Dictionary<Guid, DAnnotationMessage>();
        private readonly HashSet<Guid> _deletedMessages = new HashSet<Guid>();
        private readonly Dictionary<Guid, GraphicLayerElement> _graphicLayerElements = new Dictionary<Guid, GraphicLayerElement>();

        // Changes already written into the context by Process but not yet saved to a file.
        private bool _hasProcessedChanges;

        public FileSaver(AnnotationHandler annotationHandler)
        {
            _annotationHandler = annotationHandler;
        }

        public bool HasRotation { get; set; }

        public List<DigitalSignature> DigitalSignatures { get; } = new List<DigitalSignature>();

        public bool HasChanges => HasRotation || _hasProcessedChanges || _annotations.Count > 0 || _containers.Count > 0 || _deletedAnnotations.Count > 0 ||
                                  _messages.Count > 0 || _deletedMessages.Count > 0 ||
                                  _graphicLayerElements.Count > 0 || DigitalSignatures.Count > 0;

        public void SaveAnnotations(IEnumerable<Annotation> annotations)
        {
            foreach (var annotation in annotations)
            {
                _annotations[annotation.Id] = annotation;
                _deletedAnnotations.Remove(annotation.Id);
            }
        }

        public void DeleteAnnotation(Annotation annotation)
        {
            DeleteAnnotation(annotation.Id);
        }

        public void SaveAnnotations(IEnumerable<AnnotationContainerWithAttributes> annotations)
        {
            foreach (var annotation in annotations)
            {
                _containers[annotation.Id] = annotation;
                _deletedAnnotations.Remove(annotation.Id);
            }
        }

        public void DeleteAnnotation(Guid annotationId)
        {
            _annotations.Remove(annotationId);
            _containers.Remove(annotationId);
            _deletedAnnotations.Add(annotationId);
        }

        public void SaveMessage(DAnnotationMessage annotationMessage)
        {
            _messages[annotationMessage.Id] = annotationMessage;
            _deletedMessages.Remove(annotationMessage.Id);
        }

        public void DeleteMessage(Guid messageId)
        {
            _messages.Remove(messageId);
            _deletedMessages.Add(messageId);
        }

        public void DeleteAllMessagesFromAnnotation(Guid annotationId)
        {
            foreach (var message in _messages.Values.Where(m => m.AnnotationId == annotationId).ToList())
            {
                DeleteMessage(message.Id);
            }
        }

        public void SaveGraphicLayerElement(GraphicLayerElement element)
        {
            _graphicLayerElements[element.ElementId] = element;
        }

        public void SaveSignatures(List<DigitalSignature> signatures)
        {
            DigitalSignatures.AddRange(signatures);
        }

        public void Process(DocumentContext context, bool commit)
        {
            if (context == null)
                return;

            var markups = _annotationHandler != null && _annotations.Count > 0
                ? _annotationHandler.GetAnnotations().Where(a => _annotations.ContainsKey(a.Id)).SelectMany(a => a.Markups).ToList()
                : new List<AnnotationContainer>();
            markups.AddRange(_containers.Values.SelectMany(a => a.Markups));
            if (markups.Count > 0 || _graphicLayerElements.Count > 0)
            {
                var source = context.GetStream(DocumentUsageArea.Original);
                var result = XpsTools.InjectAnnotations(source, markups);
                if (_graphicLayerElements.Count > 0)
                {
                    result = result.InjectGraphicLayerElements(_graphicLayerElements.Values.ToList(), null);
                }

                var target = context.ModifyStream(DocumentUsageArea.Original);
                target.SetLength(0);
                result.Position = 0;
                result.CopyTo(target);
                target.Register();
                _hasProcessedChanges = true;
            }
            // Written once: a later Process draws only what changed since.
            _annotations.Clear();
            _containers.Clear();
            _deletedAnnotations.Clear();
            _graphicLayerElements.Clear();

            if (commit)
                Reset();
        }

        public void Reset()
        {
            HasRotation = false;
            _hasProcessedChanges = false;
            _annotations.Clear();
            _containers.Clear();
            _deletedAnnotations.Clear();
            _messages.Clear();
            _deletedMessages.Clear();
            _graphicLayerElements.Clear();
            DigitalSignatures.Clear();
        }
    }
}
