using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Annotations;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// Keeps the changes of the open document. Process writes what changed since into the document
    /// (a new original stream of the context) with 074's writers: the annotations (the annotation
    /// handler's and the render's, with their markups) and their messages into the document's
    /// annotation and message parts, from which deleted ones are removed, the graphic layer
    /// elements into the pages, the signatures into the package; rotation is already in the
    /// context. The changes count as pending until committed or reset.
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

        private const string AnnotationsRelationship = "urn:uuid:DBE44560-FCCE-4CD9-B5E7-3253FED110B5";
        private const string AnnotationsPart = "/DAnnotations.xml";
        private const string AnnotationsContentType = "application/x-welletec.dannotations+xml";
        private const string MessagesRelationship = "urn:uuid:46AD7525-2E6C-4172-99CA-D2CC7F387BCD";
        private const string MessagesPart = "/AnnotationMessages.xml";
        private const string MessagesContentType = "application/x-welletec.annotationmessages+xml";
        // The annotation's text attribute (the client's remark text) and the type of a new one.
        internal const string TextAttribute = "text";
        internal const string DefaultTypeName = "doc_remark";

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

            var annotations = _annotationHandler != null && _annotations.Count > 0
                ? _annotationHandler.GetAnnotations().Where(a => _annotations.ContainsKey(a.Id)).ToList()
                : new List<AnnotationContainerWithAttributes>();
            annotations.AddRange(_containers.Values);
            if (annotations.Count > 0 || _deletedAnnotations.Count > 0 || _messages.Count > 0 || _deletedMessages.Count > 0 ||
                _graphicLayerElements.Count > 0 || DigitalSignatures.Count > 0)
            {
                Stream result = IoUtils.CreateMemoryStream(context.GetStream(DocumentUsageArea.Original));
                using (var package = Package.Open(result, FileMode.Open, FileAccess.ReadWrite))
                {
                    WriteAnnotations(package, annotations);
                    WriteMessages(package);
                }
                if (_graphicLayerElements.Count > 0)
                {
                    result = result.InjectGraphicLayerElements(_graphicLayerElements.Values.ToList(), null);
                }
                var signResult = XpsSignatureHelper.MergeDigitalSignatures(DigitalSignatures, result);
                // A failed signature merge fails the save: nothing is written into the context.
                if (!signResult.IsResultOk())
                    throw new SignatureException(Client.Properties.Resources.IncorrectDefinitionDigitalSignaturesMessage + ". Error: " + signResult);

                var target = context.ModifyStream(DocumentUsageArea.Original);
                target.SetLength(0);
                result.Position = 0;
                result.CopyTo(target);
                target.Register();
                _hasProcessedChanges = true;
            }
            // Written once: a later Process writes only what changed since.
            _annotations.Clear();
            _containers.Clear();
            _deletedAnnotations.Clear();
            _messages.Clear();
            _deletedMessages.Clear();
            _graphicLayerElements.Clear();
            DigitalSignatures.Clear();

            if (commit)
                Reset();
        }

        /// <summary>
        /// The document's annotation part (the one the client's export writes and its import
        /// reads): the annotations deleted or saved anew leave it, the saved ones are written in
        /// the client's export form; a part left empty is removed.
        /// </summary>
        private void WriteAnnotations(Package package, List<AnnotationContainerWithAttributes> annotations)
        {
            if (annotations.Count == 0 && _deletedAnnotations.Count == 0)
                return;
            DAnnotations stored;
            using (var stream = package.GetStreamInPackage(AnnotationsRelationship, AnnotationsPart, AnnotationsContentType, false))
                stored = stream == null ? new DAnnotations() : DAnnotations.Deserialize(stream);
            var written = annotations.Select(a => GetAnnotation(a, stored.Annotations.FirstOrDefault(x => x.AnnotationId == a.Id))).ToList();
            stored.Annotations.RemoveAll(a => _deletedAnnotations.Contains(a.AnnotationId) || annotations.Any(x => x.Id == a.AnnotationId));
            stored.Annotations.AddRange(written);
            if (stored.Annotations.Count > 0)
                stored.Serialize(package.GetStreamInPackage(AnnotationsRelationship, AnnotationsPart, AnnotationsContentType, true));
            else
                package.DeletePartAndRelationship(AnnotationsPart, AnnotationsRelationship);
        }

        /// <summary>
        /// The form the client's export writes (ClientFileSaver.GetAnnotation): a markup annotation
        /// (as the client's modifier tells one) its latest markups, else its latest container in
        /// the older form; the type name, text, author and creation date. An annotation read from
        /// the document keeps its type name, states and message text; a new one is a doc_remark, the type the
        /// client's import takes for one it does not know.
        /// </summary>
        private static DAnnotation GetAnnotation(AnnotationContainerWithAttributes annotation, DAnnotation stored)
        {
            var dAnnotation = new DAnnotation { AnnotationId = annotation.Id };
            if (annotation.Annotation == null || annotation.Annotation.Kind == AnnotationContainer.MARKUP_NAME)
            {
                var markups = MarkupFactory.FromCompact(annotation.Markups.Select(m => m.Markup).ToList());
                dAnnotation.Markups = Client.ClientFileSaver.GetMarkupString(new MarkupCollection(new[] { new MarkupVersion(0, markups) }));
            }
            else
            {
                dAnnotation.Annotation = AnnotationSerializers.SerializeToString(annotation.Markups.OrderByDescending(c => c.Version).Take(1).ToList());
            }
            dAnnotation.AnnotationText = annotation.Attributes != null && annotation.Attributes.TryGetValue(TextAttribute, out var text)
                ? text?.DValue?.StrValue
                : null;
            dAnnotation.TypeName = stored?.TypeName ?? DefaultTypeName;
            if (stored != null)
            {
                dAnnotation.States = stored.States;
                dAnnotation.MessageText = stored.MessageText;
            }
            dAnnotation.CreationDate = annotation.CreatedDate.ToString("o");
            dAnnotation.Author = annotation.Author;
            return dAnnotation;
        }

        /// <summary>
        /// The document's messages part (the one XpsTools.ReadAnnotationMessages reads): the
        /// messages deleted or saved anew and those of deleted annotations leave it, the saved ones
        /// are written; a part left empty is removed.
        /// </summary>
        private void WriteMessages(Package package)
        {
            if (_messages.Count == 0 && _deletedMessages.Count == 0 && _deletedAnnotations.Count == 0)
                return;
            AnnotationMessages stored;
            using (var stream = package.GetStreamInPackage(MessagesRelationship, MessagesPart, MessagesContentType, false))
                stored = stream == null ? new AnnotationMessages() : AnnotationMessages.Deserialize(stream);
            stored.Messages.RemoveAll(m => _deletedMessages.Contains(m.Id) || _messages.ContainsKey(m.Id) || _deletedAnnotations.Contains(m.AnnotationId));
            stored.Messages.AddRange(_messages.Values);
            if (stored.Messages.Count > 0)
                stored.Serialize(package.GetStreamInPackage(MessagesRelationship, MessagesPart, MessagesContentType, true));
            else
                package.DeletePartAndRelationship(MessagesPart, MessagesRelationship);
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
