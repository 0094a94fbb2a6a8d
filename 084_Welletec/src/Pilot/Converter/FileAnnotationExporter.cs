/*
 * Takes annotations out of an XPS package and turns them into in-memory documents.
 * DeleteAnnotationFromFile strips every annotation from the file on disk and returns the removed
 * ones. GetAnnotationDocumentInfos then serializes each one to XML and wraps it as a document
 * named after the annotation id.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Xml.Serialization;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.Converter
{
    internal class FileAnnotationExporter
    {
        public IList<Annotation> DeleteAnnotationFromFile(string xpsFilename)
        {
            IList<Annotation> annotationsList;
            // The package is opened read-write because the annotations are deleted from the file
            // itself; the returned list is the only copy left.
            using (FileStream fileStream = new FileStream(xpsFilename, FileMode.Open, FileAccess.ReadWrite))
            {
                using (Package package = Package.Open(fileStream, FileMode.Open, FileAccess.ReadWrite))
                {
                    using (XmlStreamStore streamStore = AnnotationsStore.GetStreamStoreAnnotations(package))
                    {
                        annotationsList = streamStore.GetAnnotations();
                        foreach (Annotation annotation in annotationsList)
                        {
                            streamStore.DeleteAnnotation(annotation.Id);
                        }
                        // Flush writes the deletions back into the package before the store and
                        // package are disposed.
                        streamStore.Flush();
                    }
                }
            }
            return annotationsList;
        }
        

        public IEnumerable<DocumentInfo> GetAnnotationDocumentInfos(IEnumerable<Annotation> annotations)
        {
            List<DocumentInfo> documents = new List<DocumentInfo>();

            if (annotations != null)
            {
                foreach (Annotation annotation in annotations)
                {
                    // A new stream is made per annotation. After serialization its position is at
                    // the end of the XML, so a reader must rewind it.
                    MemoryStream ms = new MemoryStream();
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(Annotation));
                    if (annotation != null)
                    {
                        xmlSerializer.Serialize(ms, annotation);
                        var document = GetAnnotationDocumentInfo(annotation, ms);
                        if (document != null) documents.Add(document);
                    }
                }
            }

            return documents;
        }

        
        private DocumentInfo GetAnnotationDocumentInfo(Annotation annotation, Stream stream)
        {
            var fileName = GetAnnotationFileName(annotation);
            if (string.IsNullOrEmpty(fileName))
                return null;

            var now = System.DateTime.UtcNow;
            // Every document gets the current UTC time for all three timestamps, and each request
            // for its stream returns the same stream instance.
            return new DocumentInfo(fileName, () => stream, now, now, now);
        }

        private static string GetAnnotationFileName(Annotation annotation)
        {
            return "Annotation_" + annotation.Id;
        }
    }
}
