using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer.Annotations
{
    /// <summary>
    /// The annotations of the viewer's document: those of its annotation part (DAnnotations.xml,
    /// which FileSaver writes and the client's export and import use), read as the client reads
    /// them (the latest markups, else the older form's latest container) and reported to the
    /// listener at once, with those added since. The viewer holds one version of the document and
    /// no filters.
    /// </summary>
    internal class ViewerAnnotationBuilder : IAnnotationBuilder
    {
        private readonly IOnAnnotationLoadListener _listener;
        private readonly DocumentContext _context;
        private readonly Dictionary<Guid, AnnotationContainerWithAttributes> _loadedAnnotations = new Dictionary<Guid, AnnotationContainerWithAttributes>();

        public ViewerAnnotationBuilder(IOnAnnotationLoadListener listener, DocumentContext context)
        {
            _listener = listener;
            _context = context;
        }

        public int FullCount => _loadedAnnotations.Count;

        public int LoadedCount => _loadedAnnotations.Count;

        public bool IsActualDocXps => true;

        public DateTime? CurrentVersion => null;

        public DateTime ActualVersion => DateTime.MinValue;

        public bool HasAnnotationsFolder => true;

        public void BuildAnnotations()
        {
            var read = ReadAnnotations(_context.GetStream(DocumentUsageArea.Original));
            foreach (var annotation in read)
                _loadedAnnotations[annotation.Id] = annotation;
            _listener.OnAnnotationLoadCompleted(read, new List<Guid>());
        }

        /// <summary>
        /// The annotations the document's annotation part holds; none without the part.
        /// </summary>
        internal static List<AnnotationContainerWithAttributes> ReadAnnotations(Stream document)
        {
            DAnnotations dAnnotations;
            using (var stream = document.CreateMemoryStream())
            using (var package = Package.Open(stream, FileMode.Open, FileAccess.Read))
                dAnnotations = XpsImporter.GetDAnnotations(package);
            return dAnnotations.Annotations.Select(ToContainer).Where(a => a != null).ToList();
        }

        /// <summary>
        /// An annotation of the part: its latest markups (the part holds one version) or, in the
        /// older form, its latest container; the text as its "text" attribute, the author, the
        /// creation date. One with no markup is skipped, as the client's import skips it.
        /// </summary>
        private static AnnotationContainerWithAttributes ToContainer(DAnnotation dAnnotation)
        {
            AnnotationContainer[] markups;
            if (!string.IsNullOrEmpty(dAnnotation.Markups))
            {
                var version = MarkupSerializer.Deserialize(Convert.FromBase64String(dAnnotation.Markups))
                    ?.ToCompact().Versions.OrderByDescending(v => v.Version).FirstOrDefault();
                markups = version != null ? AnnotationsBuilderBase.ToAnnotationContainers(dAnnotation.AnnotationId, version) : new AnnotationContainer[0];
            }
            else
            {
                markups = (ExportImportUtils.ReadAnnotationContainers(dAnnotation) ?? new List<AnnotationContainer>())
                    .OrderByDescending(c => c.Version).Take(1).ToArray();
            }
            if (markups.Length == 0)
                return null;

            var id = dAnnotation.AnnotationId != Guid.Empty ? dAnnotation.AnnotationId : markups[0].AnnotationId;
            var attributes = new Dictionary<string, ObjectCardAttributeValue>();
            if (!string.IsNullOrEmpty(dAnnotation.AnnotationText))
                attributes[FileSaver.TextAttribute] = new ObjectCardAttributeValue(dAnnotation.AnnotationText, false, new List<Guid>());
            DateTime.TryParseExact(dAnnotation.CreationDate, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var created);
            return new AnnotationContainerWithAttributes(id, 0, BaseAnnotationProxy.CalcUserMark(dAnnotation.Author ?? string.Empty), attributes, markups)
            {
                Author = dAnnotation.Author,
                CreatedDate = created,
                ModifiedDate = created
            };
        }

        public void CancelAnnotationLoading()
        {
        }

        public AnnotationContainerWithAttributes GetAnnotation(Guid outlineId)
        {
            return _loadedAnnotations.TryGetValue(outlineId, out var annotation) ? annotation : null;
        }

        public IReadOnlyList<(string, INUserState)> GetStates(Guid annotationId)
        {
            return new List<(string, INUserState)>();
        }

        public void DeleteAnnotations(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
                _loadedAnnotations.Remove(id);
        }

        public IEnumerable<AnnotationContainerWithAttributes> GetAnnotations()
        {
            return _loadedAnnotations.Values.ToList();
        }

        public void SetLoadedAnnotation(AnnotationContainerWithAttributes annotation)
        {
            _loadedAnnotations[annotation.Id] = annotation;
        }

        public void SetAnnotationsFilter(string selectedFilter)
        {
        }

        public void AddAnnotation(AnnotationContainerWithAttributes argsAnnotation)
        {
            _loadedAnnotations[argsAnnotation.Id] = argsAnnotation;
        }

        public void Dispose()
        {
        }
    }
}
