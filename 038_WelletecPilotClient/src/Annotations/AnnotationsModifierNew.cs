/*
 * Serializes WPF annotations to XML and stores each one as a file of one object, or deletes an
 * annotation's file. Files are matched to annotations by a name ending in the annotation Id. A new
 * annotation is added as a file at once. An existing one is replaced only after its stored file
 * has been loaded and found to hold the same Id. The instance methods open an edit of the object,
 * pass the builder to the static method and apply it.
 */
namespace Welletec.Pilot.Client.Annotations
{
    using ClientCore;
    using LocalStorage;
    using Pilot.Core;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Annotations;
    using System.Xml.Serialization;

    using XpsRender.Annotations;

    internal class AnnotationsModifierNew : IAnnotationModifier
    {
        private readonly IContext _context;
        private readonly IObject _actualObject;

        public AnnotationsModifierNew(IContext ctx, IObject actual)
        {
            _context = ctx;
            _actualObject = actual;
        }

        public void SaveToDb(IEnumerable<Annotation> annotations)
        {
            var modifier = _context.GetRepository().NewModifier();
            // The builder edits the object held since construction, and the changes reach the
            // repository only when Apply runs on the next line.
            SaveToDb(annotations, _actualObject, modifier.EditObject(_actualObject.Id), _context);
            modifier.Apply();
        }

        /// <summary>
        /// A null annotation is skipped; the annotations after it are still saved.
        /// </summary>
        public static void SaveToDb(IEnumerable<Annotation> annotations, IObject actualObject, IObjectChangeBuilder builder, IContext context)
        {
            var factory = context.GetFileLoadOperationFactory();
            var fileStorage = context.GetFileStorage();
            foreach (var annotation in annotations)
            {
                var stream = new MemoryStream();
                var serializer = new XmlSerializer(typeof(Annotation));
                if (annotation == null) continue;
                serializer.Serialize(stream, annotation);

                var now = DateTime.UtcNow;
                var name = AnnotationsHelper.GetAnnotationFileName(annotation);
                // Any file whose name ends with the Id text counts as this annotation's file, and
                // the first such file is used; with none, a new file is added.
                var file = actualObject.Files.FirstOrDefault(f => f.Name.EndsWith(annotation.Id.ToString()));
                if (file == null)
                {
                    var streamCopy = stream;
                    builder.AddFile(new DocumentInfo(name, () => streamCopy, now, now, now), fileStorage);
                }
                else
                {
                    // The stored file is loaded first so its content can be checked; the Completed
                    // handler is attached before Processing, so it is in place whenever Completed
                    // is raised.
                    var operation = factory.Create(file);
                    var annotaionCopy = annotation;
                    operation.Completed +=
                        (sender, e) =>
                        {
                            if (operation.IsCompletedSuccessfully())
                            {
                                using (var s = e.GetStream())
                                {
                                    var tempAnnotation = serializer.Deserialize(s) as Annotation;
                                    if (tempAnnotation != null)
                                    {
                                        // The file is replaced only if its stored content
                                        // deserializes to an annotation with the same Id; the
                                        // replacement keeps the file name and creation time, and
                                        // its other two times become now.
                                        if (tempAnnotation.Id.Equals(annotaionCopy.Id))
                                        {
                                            builder.AddOrReplaceFile(new DocumentInfo(file.Name, () => stream, file.Created, now, now), builder.FindFileByBodyId(file), fileStorage);
                                        }
                                    }
                                }
                            }
                        };
                    operation.Processing();
                }
            }
        }

        public void DeleteFromDb(Annotation annotation)
        {
            var modifier = _context.GetRepository().NewModifier();
            var builder = modifier.EditObject(_actualObject.Id);
            var file = _actualObject.Files.FirstOrDefault(f => f.Name.EndsWith(annotation.Id.ToString()));
            // Without a matching file nothing is changed and Apply is not called.
            if (file != null)
            {
                builder.DeleteFile(file);
                modifier.Apply();
            }
        }
    }
}
