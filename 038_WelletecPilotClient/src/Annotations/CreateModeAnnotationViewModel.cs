/*
 * Supplies the annotations tab state for a document being created. The handler gets a
 * PredefinedAccessChecker built with true, Load puts nothing into the viewer, annotations are
 * reported as hidden, and the service is reported as started. The only real work runs once, in the
 * constructor: it opens the document's original stream as an XPS package and stores whether that
 * package already carries annotations.
 */
using System;
using System.IO.Packaging;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.Annotations
{
    internal class CreateModeAnnotationViewModel : AnnotationsTabViewModel
    {
        private readonly bool _hasAnnotations;

        public CreateModeAnnotationViewModel(DocumentContext context, IContextThreadDispatcher dispatcher, IProjectionsRepository repository, IAnnotationProxy annotationProxy)
            : base(new AnnotationHandler(new PredefinedAccessChecker(true), dispatcher, null, repository), repository, annotationProxy, dispatcher)
        {
            // Any exception from opening or reading the package is reported as no annotations.
            // This includes a package with no fixed document sequence part, where GetPart receives
            // null.
            try
            {
                _hasAnnotations = HasAnnotationsInStream(context);
            }
            catch (Exception)
            {
                _hasAnnotations = false;
            }
        }


        public override void Load(IDocumentViewer documentViewer, IAnnotationProxy annotationProxy, DocumentContext context)
        {
        }

        public override bool AnnotationsVisible => false;

        public override bool IsAnnotationServiceStarted => true;

        public override bool HasAnnotations => _hasAnnotations;

        private static bool HasAnnotationsInStream(DocumentContext context)
        {
            // Only strategies that support injections are inspected; for all others the document
            // is treated as having no annotations.
            if (!context.Strategy.SupportsInjections)
            {
                return false;
            }

            var stream = context.GetStream(DocumentUsageArea.Original);
            using (var package = Package.Open(stream, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                var fDocUri = GetFixedDocumentSequenceUri(package);
                var part = package.GetPart(fDocUri);
                // Annotations linked from the fixed document sequence part through the XPS
                // annotations relationship count as present, with no further checks.
                if (part.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/annotations").Any())
                {
                    return true;
                }

                var randomUri = new System.Uri("/Annotations.xml", System.UriKind.Relative);
                // Otherwise a non-empty /Annotations.xml part also counts; an empty part, or no
                // such part, gives false.
                if (package.PartExists(randomUri))
                {
                    using (var s = package.GetPart(randomUri).GetStream())
                    {
                        return s.Length != 0;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the URI of the first part with the fixed document sequence content type, or null
        /// when the package has none.
        /// </summary>
        private static Uri GetFixedDocumentSequenceUri(Package package)
        {
            var parts = package.GetParts();
            foreach (var part in parts)
            {
                if (part.ContentType == "application/vnd.ms-package.xps-fixeddocumentsequence+xml")
                {
                    return part.Uri;
                }
            }

            return null;
        }
    }
}
