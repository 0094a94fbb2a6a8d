/*
 * Keeps WPF annotations for an XPS document in an XmlStreamStore whose stream is the
 * Annotations.xml part of a package. The context constructor copies the document's text-only
 * stream, or the original when that is absent, into a newly created annotations stream. It then
 * opens that copy as a package and owns it until Dispose, whereas the Package constructor only
 * wraps a package the caller keeps. Add and delete calls run either through the dispatcher or on
 * the caller's thread, and each catches ObjectDisposedException.
 */
namespace Welletec.Pilot.XpsRender.Annotations
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Packaging;
    using System.Windows.Annotations;
    using System.Windows.Annotations.Storage;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.XpsRender.Tools;

    public class AnnotationsStore : IAnnotationsStore, IDisposable
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly XmlStreamStore _instance;
        private readonly Package _package;
        private bool _storeClosed;

        public EventHandler<StoreContentChangedEventArgs> AnnotationsStoreContentChanged { get; set; }

        public AnnotationsStore(DocumentContext context, IContextThreadDispatcher dispatcher)
            : this(context, dispatcher, FileAccess.ReadWrite)
        {
        }

        public AnnotationsStore(DocumentContext context, IContextThreadDispatcher dispatcher, FileAccess fileAccess)
        {
            _dispatcher = dispatcher;

            // Any annotations stream already present is removed first, so the new one always
            // starts as a fresh copy of the document and not as earlier annotations.
            if (context.StreamExists(DocumentUsageArea.Annotaitons))
            {
                context.RemoveStream(DocumentUsageArea.Annotaitons);
            }

            // The text-only stream wins when both exist; if neither exists, original is null and
            // the CopyTo call fails with a NullReferenceException.
            var original = context.GetStream(DocumentUsageArea.TextOnly) ?? context.GetStream(DocumentUsageArea.Original);
            var opt = context.CreateStream(DocumentUsageArea.Annotaitons);
            original.CopyTo(opt);

            // The package is opened over the copied stream, so annotation writes go to the copy
            // and not to the source stream.
            _package = Package.Open(opt, FileMode.Open, fileAccess);
            _instance = GetStreamStoreAnnotations(_package);
        }

        private void OnStoreContentChanged(object sender, StoreContentChangedEventArgs storeContentChangedEventArgs)
        {
            // The property is read once, so the null check and the call use the same delegate even
            // if it is reassigned meanwhile.
            var handler = AnnotationsStoreContentChanged;
            handler?.Invoke(sender, storeContentChangedEventArgs);
        }

        public AnnotationsStore(Package package)
        {
            // Here _dispatcher and _package stay null. Dispose therefore leaves the caller's
            // package open, and only the methods ending in WithoutDispathcer avoid _dispatcher
            // entirely.
            _instance = GetStreamStoreAnnotations(package);
        }

        public void AddAnnotation(Annotation annotation)
        {
            try
            {
                _dispatcher.Invoke(() =>
                {
                    // Dispose sets _storeClosed before it disposes _instance, so an add still
                    // queued on the dispatcher returns here without touching the store.
                    if(_storeClosed) return;
                    _instance.AddAnnotation(annotation);
                });
            }
            catch (ObjectDisposedException) {} // store is disposed
            catch (ArgumentException) {} // annotation with the same ID is already present
        }

        public void DeleteAnnotation(Annotation annotation)
        {
            try
            {
                _dispatcher.Invoke(() =>
                {
                    _instance.DeleteAnnotation(annotation.Id);
                });
            }
            catch (ObjectDisposedException) { } // store is disposed
        }

        public void DeleteAnnotations()
        {
            // Each deletion runs on the caller's thread, not through _dispatcher. GetAnnotations
            // yields an empty list once the store is disposed, so in that case the loop does
            // nothing.
            foreach (var annotation in GetAnnotations())
            {
                DeleteAnnotationWithoutDispathcer(annotation);
            }
        }

        /// <summary>
        /// Each call adds OnStoreContentChanged again, so two calls make every store change raise
        /// AnnotationsStoreContentChanged twice, while Dispose removes only one subscription.
        /// </summary>
        public void SubscribeStore()
        {
            _instance.StoreContentChanged += OnStoreContentChanged;
        }

        public Annotation GetAnnotation(Annotation annotation)
        {
            return GetAnnotation(annotation.Id);
        }

        public Annotation GetAnnotation(Guid annotationId)
        {
            try
            {
                // Returns null both after Dispose and when XmlStreamStore finds no annotation with
                // that id.
                return _instance.GetAnnotation(annotationId);
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        public XmlStreamStore Instance => _instance;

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
            // Every call builds a new XmlStreamStore over the part's stream; an instance keeps the
            // one made in its constructor in _instance.
            return new XmlStreamStore(GetAnnotationPart(package).GetStream());
        }

        private static PackagePart GetAnnotationPart(Package xpsPackage)
        {
            var fixedDocSequencePart = xpsPackage.GetPart(GetFixedDocumentSequenceUri(xpsPackage));

            // If we don't have a valid relationship then create one
            PackageRelationship relationship = null;
            // When several annotation relationships exist, the loop keeps the last one it finds.
            foreach(var r in fixedDocSequencePart.GetRelationshipsByType(@"http://schemas.microsoft.com/xps/2005/06/annotations"))
            {
                relationship = r;
            }

            PackagePart annotationPart;
            if(relationship == null)
            {
                // Any part already at /Annotations.xml is deleted first, because CreatePart does
                // not accept a URI that is already in use, for example a part with no relationship
                // pointing to it.
                xpsPackage.DeletePart(new Uri(@"/Annotations.xml", UriKind.Relative));
                annotationPart = xpsPackage.CreatePart(
                    PackUriHelper.CreatePartUri(new Uri(@"/Annotations.xml", UriKind.Relative)),
                    @"application/vnd.ms-package.annotations+xml");
                // This relationship from the fixed document sequence part lets a later call find
                // the part through the loop above instead of creating it again.
                fixedDocSequencePart.CreateRelationship(annotationPart.Uri, TargetMode.Internal, @"http://schemas.microsoft.com/xps/2005/06/annotations");
            }
            else
            {
                annotationPart = xpsPackage.GetPart(relationship.TargetUri);
            }

            return annotationPart;
        }

        private static Uri GetFixedDocumentSequenceUri(Package package)
        {
            foreach (var part in package.GetParts())
            {
                // The first part with the fixed document sequence content type wins. If none
                // matches, the method returns null and GetAnnotationPart passes that null to
                // GetPart.
                if (part.ContentType == @"application/vnd.ms-package.xps-fixeddocumentsequence+xml")
                {
                    return part.Uri;
                }
            }

            return null;
        }

        /// <summary>
        /// Flush runs before Dispose so pending annotations are written to the part's stream, and
        /// the package is closed last so that part data reaches the copied annotations stream.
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
        /// Same as AddAnnotation but without the dispatcher and without the _storeClosed check, so
        /// it runs on the caller's thread.
        /// </summary>
        public void AddAnnotationWithoutDispathcer(Annotation annotation)
        {
            try
            {
                _instance.AddAnnotation(annotation);
            }
            catch (ObjectDisposedException) {} // store is disposed
            catch (ArgumentException) {} // annotation with the same ID is already present
        }

        public void DeleteAnnotationWithoutDispathcer(Guid annotationId)
        {
            try
            {
                _instance.DeleteAnnotation(annotationId);
            }
            catch (ObjectDisposedException) { } // store is disposed
        }

        public void DeleteAnnotationWithoutDispathcer(Annotation annotation)
        {
            DeleteAnnotationWithoutDispathcer(annotation.Id);
        }
    }
}
