/*
 * Writes WPF annotations and their chat messages into the files of one document object, and
 * deletes them again, through the repository's modifier and change builder. Each annotation or
 * message is serialized into a memory stream and added as a new file when no file of its name
 * exists. When such a file exists, it is loaded, and its Completed handler decides whether to
 * replace it, keeping the stored creation time. Message files belong to an annotation by
 * containing its Id and a fixed name fragment, which is how deletion and copying find them.
 * Instance methods open a modifier on the cached object and apply it, while the static methods
 * only record changes on a builder the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;

namespace Welletec.Pilot.Client.Annotations
{
    /// <summary>
    /// An instance holds one document object and keeps it current through the repository
    /// subscription made in the constructor, so its public operations look up file names against
    /// the latest file list they have received.
    /// </summary>
    internal class AnnotationsModifier : IAnnotationModifier, IObjectsListener
    {
        /// <summary>
        /// Name fragment that marks chat message files; lookups combine it with a Guid string
        /// through Contains, so any file name holding both matches.
        /// </summary>
        private const string MessageFileNameMask = "Note_Chat_Message";

        private readonly IContext _context;
        /// <summary>
        /// Not readonly because Notify replaces it; every file-name lookup in the instance methods
        /// reads its Files.
        /// </summary>
        private IXpsDocumentObject _actualObject;

        public AnnotationsModifier(IContext ctx, IXpsDocumentObject actual)
        {
            _context = ctx;
            _actualObject = actual;
            // Registers for notifications about this object's Id only; Notify depends on this to
            // refresh _actualObject.
            _context.GetRepository().Subscribe(new[] { actual.Id }, this);
        }

        public void SaveToDb(IEnumerable<Annotation> annotations)
        {
            var mod = _context.GetRepository().NewModifier();
            // The static overload only records changes on the builder, and this wrapper applies
            // them; Apply runs even when no file was recorded.
            SaveToDb(annotations, _actualObject, mod.EditObject(_actualObject.Id), _context);
            mod.Apply();
        }

        /// <summary>
        /// Unlike SaveToDb, an existing file is searched for among all annotation files of the
        /// document rather than by exact name, and a file is replaced only if its stored annotation
        /// has the same Id.
        /// </summary>
        public static void ImportAnnotations(IEnumerable<Annotation> annotations, IXpsDocumentObject actualObject, IObjectChangeBuilder builder, IContext context)
        {
            var fileLoadOperationFactory = context.GetFileLoadOperationFactory();
            var fileStorage = context.GetFileStorage();

            foreach(var annotation in annotations)
            {
                var stream = new MemoryStream();
                // Null entries are skipped and the remaining annotations are still processed.
                if(annotation == null)
                    continue;

                AnnotationSerializers.AnnotationSerializer.Serialize(stream, annotation);
                // isNew is shared by the Completed handlers and the check after the loop. The
                // first handler that finds a stored annotation with the same Id clears it and
                // replaces that file, so later matches are ignored and no extra file is added.
                var isNew = true;
                var now = DateTime.UtcNow;
                var annotationFileName = AnnotationsHelper.GetAnnotationFileName(annotation);
                var docFiles = actualObject.Files;
                foreach (var file in AnnotationsBuilder.GetAnnotationFiles(docFiles))
                {
                    var operation = fileLoadOperationFactory.Create(file);
                    operation.Completed += (sender, e) =>
                    {
                        if(!operation.IsCompletedSuccessfully())
                            return;

                        using (var annotationStream = e.GetStream())
                        {
                            var annCopy = AnnotationSerializers.AnnotationSerializer.Deserialize(annotationStream) as Annotation;
                            if (annCopy == null)
                                return;

                            if (!annCopy.Id.Equals(annotation.Id))
                                return;

                            if (!isNew)
                                return;

                            isNew = false;
                            // The replacement keeps the matched file's Created time and sets both
                            // other times to now; the name comes from the annotation, not from the
                            // matched file.
                            builder.AddOrReplaceFile(new DocumentInfo(annotationFileName, () =>stream, file.Created, now, now), file.Id, fileStorage);
                        }
                    };
                    operation.Processing();
                }

                // A file is added only when no handler has found a matching Id by the time this
                // check runs.
                if (isNew)
                {
                    builder.AddFile(new DocumentInfo(annotationFileName, () => stream, now, now, now), fileStorage);
                }
            }
        }

        /// <summary>
        /// Finds an existing file by the exact name AnnotationsHelper gives the annotation; a found
        /// file is replaced whenever its stored annotation has the same Id, without comparing
        /// contents.
        /// </summary>
        public static void SaveToDb(IEnumerable<Annotation> annotations, IXpsDocumentObject actualObject, IObjectChangeBuilder builder, IContext context )
        {
            var fileLoadOperationFactory = context.GetFileLoadOperationFactory();
            var fileStorage = context.GetFileStorage();

            foreach(var annotation in annotations)
            {
                var stream = new MemoryStream();
                // A null entry ends the whole method, so annotations after it in the sequence are
                // not saved.
                if(annotation == null)
                    return;

                AnnotationSerializers.AnnotationSerializer.Serialize(stream, annotation);
                var now = DateTime.UtcNow;
                var annotationFileName = AnnotationsHelper.GetAnnotationFileName(annotation);

                var file = actualObject.Files.FirstOrDefault(f => f.Name.Equals(annotationFileName));
                if (file == null) // добавление нового файла аннотации
                {
                    var streamCopy = stream;
                    builder.AddFile(new DocumentInfo(annotationFileName, () => streamCopy, now, now, now), fileStorage);
                    continue;
                }

                var operation = fileLoadOperationFactory.Create(file);
                var annotaionCopy = annotation;
                operation.Completed += (sender, e) =>
                {
                    if (!operation.IsCompletedSuccessfully())
                        return;

                    using (var annotationStream = e.GetStream())
                    {
                        var annCopy = AnnotationSerializers.AnnotationSerializer.Deserialize(annotationStream) as Annotation;
                        if (annCopy == null)
                            return;

                        // A file whose stored annotation has a different Id is left untouched even
                        // though its name matched.
                        if (!annCopy.Id.Equals(annotaionCopy.Id))
                            return;

                        builder.AddOrReplaceFile(new DocumentInfo(annotationFileName, () => stream, file.Created, now, now), file.Id, fileStorage);
                    }
                };
                operation.Processing();
            }
        }

        /// <summary>
        /// The results of SaveMessage are ignored here; every message is recorded on the caller's
        /// builder, and the caller decides when to apply.
        /// </summary>
        public static void SaveMessages(List<DAnnotationMessage> messages, IXpsDocumentObject actualObject, IObjectChangeBuilder builder, IContext context )
        {
            var fileLoadOperationFactory = context.GetFileLoadOperationFactory();
            var fileStorage = context.GetFileStorage();
            foreach (var message in messages)
            {
                SaveMessage(message, actualObject, fileStorage , builder, fileLoadOperationFactory);
            }
        }

        /// <summary>
        /// Returns false only when the stored message file was loaded, deserialized and found equal
        /// to the new message, in which case nothing is recorded. A new name, a failed load or a
        /// different stored message all return true; only the different message records a
        /// replacement.
        /// </summary>
        private static bool SaveMessage(DAnnotationMessage annotationMessage, IXpsDocumentObject actualObject, IFileStorage fileStorage, IObjectChangeBuilder builder, IFileLoadOperationFactory fileLoadOperationFactory)
        {
            var stream = new MemoryStream();
            var now = DateTime.UtcNow;
            AnnotationSerializers.MessageSerializer.Serialize(stream, annotationMessage);
            var messageFileName = AnnotationsHelper.GetAnnotationMessageFileName(annotationMessage);
            var file = actualObject.Files.FirstOrDefault(f => f.Name.Equals(messageFileName));
            // Set from inside the Completed handler, so the returned value reflects the comparison
            // only if that handler has run before the return.
            var messagedSaved = true;
            if (file == null)
            {
                var streamCopy = stream;
                builder.AddFile(new DocumentInfo(messageFileName, () => streamCopy, now, now, now), fileStorage);
            }
            else
            {
                var operation = fileLoadOperationFactory.Create(file);
                operation.Completed += (sender, e) =>
                {
                    if (!operation.IsCompletedSuccessfully())
                        return;

                    using (var annotationStream = e.GetStream())
                    {
                        var messageFromDb = AnnotationSerializers.MessageSerializer.Deserialize(annotationStream) as DAnnotationMessage;
                        if (messageFromDb == null)
                            return;

                        // Equal content means the file need not be rewritten, and the instance
                        // SaveMessage then skips Apply.
                        if (messageFromDb.Equals(annotationMessage))
                        {
                            messagedSaved = false;
                            return;
                        }

                        builder.AddOrReplaceFile(new DocumentInfo(messageFileName, () => stream, file.Created, now, now), file.Id, fileStorage);
                    }
                };
                operation.Processing();
            }

            return messagedSaved;
        }

        /// <summary>
        /// A null message does nothing; otherwise the modifier is applied only when SaveMessage
        /// returned true and the modifier reports changes.
        /// </summary>
        public void SaveMessage(DAnnotationMessage annotationMessage)
        {
            if(annotationMessage == null)
                return;

            var mod = _context.GetRepository().NewModifier();
            var builder = mod.EditObject(_actualObject.Id);
            var fileLoadOperationFactory = _context.GetFileLoadOperationFactory();
            var fileStorage = _context.GetFileStorage();
            if (SaveMessage(annotationMessage, _actualObject, fileStorage, builder, fileLoadOperationFactory) &&
                mod.AnyChanges())
                mod.Apply();
        }

        /// <summary>
        /// Deletes only the first file whose name holds both the Guid string and the message
        /// fragment, and applies only if that deletion was recorded.
        /// </summary>
        public void DeleteMessage(Guid messageGuid)
        {
            var mod = _context.GetRepository().NewModifier();
            var builder = mod.EditObject(_actualObject.Id);
            var file = _actualObject.Files.FirstOrDefault(f => f.Name.Contains(messageGuid.ToString()) && f.Name.Contains(MessageFileNameMask));
            if (file != null)
            {
                builder.DeleteFile(file.Id);
            }

            if (mod.AnyChanges())
                mod.Apply();
        }

        /// <summary>
        /// When no file has the annotation's exact name, nothing is deleted, its messages included.
        /// Otherwise the annotation file and every message file holding the annotation Id are
        /// deleted in one modifier.
        /// </summary>
        public void DeleteFromDb(Annotation annotation)
        {
            var annotationFileName = AnnotationsHelper.GetAnnotationFileName(annotation);
            var file = _actualObject.Files.FirstOrDefault(f => f.Name.Equals(annotationFileName));
            if (file == null)
                return;

            var annotationGuid = annotation.Id;
            var mod = _context.GetRepository().NewModifier();
            var builder = mod.EditObject(_actualObject.Id);
            builder.DeleteFile(file.Id);

            foreach (var messageFile in _actualObject.Files.Where(f => f.Name.Contains(annotationGuid.ToString()) && f.Name.Contains(MessageFileNameMask)))
            {
                builder.DeleteFile(messageFile.Id);
            }

            if (mod.AnyChanges())
                mod.Apply();
        }

        /// <summary>
        /// Removes the annotation's message files but leaves the annotation file itself; returns
        /// without applying when no message file matches.
        /// </summary>
        public void DeleteAllMessagesFromAnnotation(Annotation annotation)
        {
            var annotationGuid = annotation.Id;
            var mod = _context.GetRepository().NewModifier();
            var builder = mod.EditObject(_actualObject.Id);
            var annotationFiles = _actualObject.Files.Where(f => f.Name.Contains(annotationGuid.ToString()) && f.Name.Contains(MessageFileNameMask)).ToList();
            if(!annotationFiles.Any())
                return;

            foreach (var file in annotationFiles)
            {
                builder.DeleteFile(file.Id);
            }

            if (mod.AnyChanges())
                mod.Apply();
        }

        /// <summary>
        /// Applies only when the static overload reports that at least one annotation file was
        /// added.
        /// </summary>
        public void CopyAnnotations(IEnumerable<Annotation> annotations)
        {
            var mod = _context.GetRepository().NewModifier();

            if (CopyAnnotations(annotations, _actualObject, mod.EditObject(_actualObject.Id), _context))
                mod.Apply();
        }

        /// <summary>
        /// Returns true once any annotation file is added. Names that already exist are skipped
        /// together with their messages, so copying the same annotation twice adds it only once.
        /// </summary>
        public static bool CopyAnnotations(IEnumerable<Annotation> annotations, IXpsDocumentObject currentXpsDocumentObject, IObjectChangeBuilder builder, IContext context)
        {
            bool result = false;
            var fileStorage = context.GetFileStorage();
            var fileLoadOperationFactory = context.GetFileLoadOperationFactory();
            foreach (var annotation in annotations)
            {
                if (annotation != null)
                {
                    // The stored copy is stamped with the target object's Created time through
                    // SetClonedVersionTime.
                    var annotationStream = GetCopyAnnotationStream(annotation, currentXpsDocumentObject.Created);
                    var now = DateTime.UtcNow;
                    var annotationFileName = AnnotationsHelper.GetAnnotationFileName(annotation);
                    // The name check reads the repository's current snapshot of the object rather
                    // than currentXpsDocumentObject.Files, so files present in the repository but
                    // not yet in that object are also seen.
                    if (context.GetRepository().GetObject(currentXpsDocumentObject.Id).ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.Equals(annotationFileName)) == null)
                    {
                        result = true;
                        var streamCopy = annotationStream;
                        builder.AddFile(new DocumentInfo(annotationFileName, () => streamCopy, now, now, now), fileStorage);

                        // Message files are looked up in currentXpsDocumentObject's list, by the
                        // annotation Id string and the message fragment.
                        var messageFiles = currentXpsDocumentObject.Files.Where(f => f.Name.Contains(annotation.Id.ToString()) && f.Name.Contains(MessageFileNameMask)).ToList();
                        if (messageFiles.Any())
                        {
                            foreach (var messageFile in messageFiles)
                            {
                                var operation = fileLoadOperationFactory.Create(messageFile);
                                operation.Completed += (sender, e) =>
                                {
                                    if (!operation.IsCompletedSuccessfully())
                                        return;

                                    using (var messageStream = e.GetStream())
                                    {
                                        // A message file that fails to load or deserialize is
                                        // skipped, while the annotation file stays added.
                                        var messageFromDb = AnnotationSerializers.MessageSerializer.Deserialize(messageStream) as DAnnotationMessage;
                                        if (messageFromDb == null)
                                            return;

                                        // The message is re-added under its original file name.
                                        // The stream passed to the factory is a fresh copy that
                                        // outlives this using block.
                                        var messageCopy = new MemoryStream();
                                        AnnotationSerializers.MessageSerializer.Serialize(messageCopy, messageFromDb);
                                        builder.AddFile(new DocumentInfo(e.FileName, () => messageCopy, now, now, now), fileStorage);
                                    }
                                };
                                operation.Processing();
                            }
                        }
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Reacts only to MetaChanging notifications whose ids include this object's Id, then
        /// rebuilds the cached object from the repository so later lookups see its new file list.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            if (notificationType != NotificationType.MetaChanging)
                return;

            if (ids.ToList().All(id => id != _actualObject.Id))
                return;

            _actualObject = new XpsDocumentObject(_context.GetRepository().GetObject(_actualObject.Id), true);
        }

        /// <summary>
        /// For TextStickyNote annotations a new note is built from the page number, position, user
        /// mark, Id, inner text and authors, so the copy keeps the same Id and file name. Other
        /// types are serialized as they are.
        /// </summary>
        private static Stream GetCopyAnnotationStream(System.Windows.Annotations.Annotation annotation, DateTime clonedVersionTime)
        {
            var stream = new MemoryStream();
            if (annotation.AnnotationType.Name.Equals("TextStickyNote"))
            {
                var pageNumber = annotation.GetAnnotationPageNumber();
                var point = annotation.GetAnnotationPosition();
                var userMark = annotation.GetAnnotationUserMark();
                var text = annotation.GetInnerText();
                var authors = annotation.Authors;
                var copyAnnotation = AnnotationsHelper.ConverTextAnnnotationToNote(pageNumber, point, userMark, annotation.Id, text, authors, null);
                copyAnnotation.SetClonedVersionTime(clonedVersionTime);

                AnnotationSerializers.AnnotationSerializer.Serialize(stream, copyAnnotation);
            }
            else
            {
                // Stamps the passed annotation itself, so the caller's object carries the cloned
                // version time afterwards.
                annotation.SetClonedVersionTime(clonedVersionTime);
                AnnotationSerializers.AnnotationSerializer.Serialize(stream, annotation);
            }

            return stream;
        }
    }
}
