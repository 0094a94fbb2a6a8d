/*
 * Stores annotations as XML files attached to a repository object and deletes them again. Saving
 * serializes each annotation, loads every annotation file of the object, deserializes it and
 * compares Ids. A match replaces that file's body, and an annotation with no match is added as a
 * new file named "Annotation". Deleting removes each file whose stored annotation has the given
 * Id. The instance methods open a repository modifier on the current object, queue all changes on
 * its builder and call Apply once at the end. The static SaveToDb only queues changes on a builder
 * the caller supplies.
 */
using System;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender.Annotations;
using System.IO;
using System.Windows.Annotations;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Annotations
{
    class AnnotationsModifierOld : IAnnotationModifier
    {
        private readonly IContext _context;
        private IObject _actualObject;
        /// <summary>
        /// One shared serializer for the Annotation type, used both to write new bodies and to read
        /// back stored files for Id comparison.
        /// </summary>
        private static readonly XmlSerializer AnnotationSerializer = new XmlSerializer(typeof(Annotation));
        public AnnotationsModifierOld(IContext ctx, IObject actual)
        {
            _context = ctx;
            _actualObject = actual;
        }

        /// <summary>
        /// Wraps the static overload in one modifier, so all annotations in the batch are committed
        /// by a single Apply.
        /// </summary>
        public void SaveToDb(IEnumerable<Annotation> annotations)
        {
            var modifier = _context.GetRepository().NewModifier();

            SaveToDb(annotations, _actualObject, modifier.EditObject(_actualObject.Id), _context);

            modifier.Apply();
        }

        /// <summary>
        /// The caller owns the builder and must apply it; nothing is committed here.
        /// </summary>
        public static void SaveToDb(IEnumerable<Annotation> annotations, IObject actualObject, IObjectChangeBuilder builder, IContext context)
        {
            var fileLoadOperationFactory = context.GetFileLoadOperationFactory();
            var fileStorage = context.GetFileStorage();

            XmlSerializer serializer;
            foreach (var annotation in annotations)
            {
                // Each annotation gets its own stream; the DocumentInfo lambdas capture it and
                // return that same instance.
                var stream = new MemoryStream();
                serializer = AnnotationSerializer;

                // Null entries in the sequence are skipped.
                if (annotation != null)
                {
                    serializer.Serialize(stream, annotation);

                    // Shared by every Completed handler for this annotation: the first file with a
                    // matching Id clears it, so at most one file is replaced, and it decides
                    // whether a new file is added afterwards.
                    var isNew = true;
                    var now = DateTime.UtcNow;
                    foreach (var file in AnnotationsBuilder.GetAnnotationFiles(actualObject.Files))
                    {
                        var operation = fileLoadOperationFactory.Create(file);
                        var fileCopy = file;
                        var annCopy = annotation;
                        operation.Completed += (sender, e) =>
                        {
                            // A file that fails to load is treated as not matching.
                            if (!operation.IsCompletedSuccessfully())
                                return;

                            using (var str = e.GetStream())
                            {
                                var ann = AnnotationSerializer.Deserialize(str) as Annotation;
                                if (ann != null)
                                    if (ann.Id.Equals(annCopy.Id))
                                    {
                                        if (!isNew)
                                            return;
                                        isNew = false;
                                        // Replaces the matching file's body, passing the file's
                                        // Name and Created value, with now for the two remaining
                                        // times.
                                        builder.AddOrReplaceFile(new DocumentInfo(fileCopy.Name, () => stream, fileCopy.Created, now, now), builder.FindFileByBodyId(fileCopy), fileStorage);
                                    }

                            }
                        };
                        operation.Processing();
                    }

                    // No stored file carried this Id, so the annotation is added as a new file
                    // with all three times set to now.
                    if (isNew)
                        builder.AddFile(new DocumentInfo("Annotation", () => stream, now, now, now), fileStorage);
                }
            }
        }

        /// <summary>
        /// Unlike saving, there is no early exit, so every annotation file whose Id matches is
        /// deleted; changes are applied once after the loop.
        /// </summary>
        public void DeleteFromDb(Annotation annotation)
        {
            var modifier = _context.GetRepository().NewModifier();
            var builder = modifier.EditObject(_actualObject.Id);
            foreach (var file in AnnotationsBuilder.GetAnnotationFiles(_actualObject.Files))
            {
                var operation = _context.GetFileLoadOperationFactory().Create(file);
                var fileCopy = file;
                operation.Completed += (sender, e) =>
                {
                    if (!operation.IsCompletedSuccessfully())
                        return;

                    using (var stream = e.GetStream())
                    {
                        var ann =
                            AnnotationSerializer.Deserialize(stream) as
                            Annotation;

                        if (ann != null)
                            if (ann.Id.Equals(annotation.Id))
                                builder.DeleteFile(fileCopy);
                    }
                };
                operation.Processing();
            }

            modifier.Apply();
        }

        /// <summary>
        /// Later instance calls edit the new object; the static SaveToDb is unaffected.
        /// </summary>
        public void UpdateCurrentObject(IObject currentObject)
        {
            _actualObject = currentObject;
        }
    }
}
