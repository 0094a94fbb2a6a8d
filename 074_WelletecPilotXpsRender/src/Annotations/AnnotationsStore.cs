/*
 * Wraps an XmlStreamStore that keeps WPF annotations in the annotations part of an XPS package.
 * The document constructor discards any stored annotations stream, creates a fresh one through the
 * context's strategy and opens it as a package. GetAnnotationPart then finds or creates the part
 * linked from the fixed document sequence. Dispatched adds and deletes go through the context
 * dispatcher, while the WithoutDispathcer variants call the store directly. Change events reach
 * AnnotationsStoreContentChanged only after SubscribeStore is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class AnnotationsStore : IAnnotationsStore, IDisposable
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly XmlStreamStore _instance;
        private readonly Package _package;
        /// <summary>
        /// Raised with the store's own sender and arguments. Nothing arrives until SubscribeStore
        /// has been called.
        /// </summary>
        public EventHandler<StoreContentChangedEventArgs> AnnotationsStoreContentChanged { get; set; }
        public AnnotationsStore(DocumentContext context, IContextThreadDispatcher dispatcher)
            : this(context, dispatcher, FileAccess.ReadWrite)
        {
        }

        public AnnotationsStore(DocumentContext context, IContextThreadDispatcher dispatcher, FileAccess fileAccess)
        {
            _dispatcher = dispatcher;
            // The existing annotations stream is removed first, so each instance starts from the
            // default stream, not from previously saved data.
            if (context.StreamExists(DocumentUsageArea.Annotations))
                context.RemoveStream(DocumentUsageArea.Annotations);
            var newStream = context.Strategy.CreateDefaultAnnotationsStream(context);
            _package = Package.Open(newStream, FileMode.Open, fileAccess);
            _instance = GetStreamStoreAnnotations(_package);
        }

        /// <summary>
        /// Dispose sets this first, so adds that run through the dispatcher afterwards are skipped.
        /// </summary>
        private bool _storeClosed;

        private void OnStoreContentChanged(object sender, StoreContentChangedEventArgs storeContentChangedEventArgs)
        {
            AnnotationsStoreContentChanged?.Invoke(sender, storeContentChangedEventArgs);
        }

        /// <summary>
        /// Wraps a package the caller owns. _package stays null here, so Dispose does not close
        /// that package.
        /// </summary>
        public AnnotationsStore(Package package)
        {
            _instance = GetStreamStoreAnnotations(package);
        }

        public void AddAnnotation(Annotation annotation)
        {
            // If the store is disposed or rejects the annotation with an ArgumentException, the
            // call does nothing.
            try
            {
                _dispatcher.Invoke(() =>
                {
                    // An annotation whose Id is already stored is skipped, so adding the same
                    // annotation twice keeps one copy.
                    if (!_storeClosed && _instance.GetAnnotation(annotation.Id) == null)
                        _instance.AddAnnotation(annotation);
                });
            }
            catch (ObjectDisposedException) { }
            catch (ArgumentException) { }
        }

        public void DeleteAnnotation(Guid annotationId)
        {
            try
            {
                _dispatcher.Invoke(() =>
                    _instance.DeleteAnnotation(annotationId));
            }
            catch (ObjectDisposedException){}
        }

        /// <summary>
        /// Deletes on the calling thread, one annotation at a time, from the list read at the
        /// start.
        /// </summary>
        public void DeleteAnnotations()
        {
            foreach (var an in GetAnnotations())
            {
                DeleteAnnotationWithoutDispathcer(an);
            }
        }

        public void SubscribeStore()
        {
            _instance.StoreContentChanged += OnStoreContentChanged;
        }

        /// <summary>
        /// Looks up by Id only, so it returns the stored instance, not the argument.
        /// </summary>
        public Annotation GetAnnotation(Annotation annotation)
        {
            return GetAnnotation(annotation.Id);
        }

        /// <summary>
        /// Once the store is disposed, this returns null, just as for an unknown id.
        /// </summary>
        public Annotation GetAnnotation(Guid annotationId)
        {
            try
            {
                return _instance.GetAnnotation(annotationId);
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        public XmlStreamStore Instance => _instance;

        /// <summary>
        /// A disposed store gives an empty list instead of an exception.
        /// </summary>
        public IEnumerable<Annotation> GetAnnotations()
        {
            try
            {
                return _instance.GetAnnotations();
            }
            catch (ObjectDisposedException)
            {
                return new List<Annotation>();
            }
        }

        public static XmlStreamStore GetStreamStoreAnnotations(Package package)
        {
            return new XmlStreamStore(GetAnnotationPart(package).GetStream());
        }

        /// <summary>
        /// The package must contain a fixed document sequence part. If several annotation
        /// relationships exist, the last one enumerated is used.
        /// </summary>
        private static PackagePart GetAnnotationPart(Package xpsPackage)
        {
            var documentSequencePart = xpsPackage.GetPart(GetFixedDocumentSequenceUri(xpsPackage));
            PackageRelationship annotationsRelationship = null;
            foreach (var relationship in documentSequencePart.GetRelationshipsByType(
                "http://schemas.microsoft.com/xps/2005/06/annotations"))
                annotationsRelationship = relationship;

            // With no relationship, any leftover /Annotations.xml part is deleted so that a new
            // part with that name can be created and linked from the sequence.
            if (annotationsRelationship == null)
            {
                xpsPackage.DeletePart(new Uri("/Annotations.xml", UriKind.Relative));
                var newPart = xpsPackage.CreatePart(
                  PackUriHelper.CreatePartUri(new Uri("/Annotations.xml",
                                                      UriKind.Relative)),
                  "application/vnd.ms-package.annotations+xml");
                documentSequencePart.CreateRelationship(newPart.Uri, TargetMode.Internal,
                                                        "http://schemas.microsoft.com/xps/2005/06/annotations");
                return newPart;
            }
            return xpsPackage.GetPart(annotationsRelationship.TargetUri);
        }

        /// <summary>
        /// Returns the first part with the fixed document sequence content type, or null if there
        /// is none.
        /// </summary>
        private static Uri GetFixedDocumentSequenceUri(Package package)
        {
            foreach (var part in package.GetParts())
            {
                if (part.ContentType == "application/vnd.ms-package.xps-fixeddocumentsequence+xml") return part.Uri;
            }
            return null;
        }

        /// <summary>
        /// The order matters. The closed flag stops further dispatched adds, the handler is removed
        /// before teardown, and Flush writes pending changes to the stream before the store and
        /// then the package are closed.
        /// </summary>
        public void Dispose()
        {
            _storeClosed = true;
            _instance.StoreContentChanged -= OnStoreContentChanged;
            _instance.Flush();
            _instance.Dispose();
            _package?.Close();
        }

        /// <summary>
        /// Unlike AddAnnotation, this has no duplicate or closed check. An ArgumentException from
        /// the store is swallowed instead.
        /// </summary>
        public void AddAnnotationWithoutDispathcer(Annotation annotation)
        {
            try
            {
                _instance.AddAnnotation(annotation);
            }
            catch (ObjectDisposedException) { }
            catch (ArgumentException) { }
        }

        public void DeleteAnnotationWithoutDispathcer(Guid annotationId)
        {
            try
            {
                _instance.DeleteAnnotation(annotationId);
            }
            catch (ObjectDisposedException) { }
        }
        public void DeleteAnnotationWithoutDispathcer(Annotation annotation)
        {
            DeleteAnnotationWithoutDispathcer(annotation.Id);
        }
    }
}
