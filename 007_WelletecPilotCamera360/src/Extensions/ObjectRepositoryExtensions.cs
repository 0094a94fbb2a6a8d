/*
 * Finds remark types for 360° photo documents and reads remark metadata. Both type lookups search
 * the document type's children for the type named "photo360_remarksFolder" and return that folder
 * type's own children as the available remark types. When that folder type is absent they return
 * an empty list. ContainsStandardKind tests remark configuration kinds by name.
 * GetRemarkVersionDateUtc reads the version stamp that CameraRemarksModifier writes on remark
 * folders.
 */
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Camera360.Extensions
{
    internal static class ObjectRepositoryExtensions
    {
        public static async Task<IEnumerable<IType>> GetAvailableRemarkTypesAsync(this IObjectsRepository repository,
            Guid documentId)
        {
            // Loads the object only to reach its type; after that the logic matches
            // GetAvailableRemarkTypes, which takes the type directly and needs no await.
            var documentPhotoAttachedRemarks360Folder = (await repository.LoadObjectAsync(documentId)).Type.Children
                .Select(child => repository.GetType(child)).FirstOrDefault(t => t.Name == "photo360_remarksFolder");
            var remarkTypes = new List<IType>();

            // A missing folder type leaves the list empty rather than null, so callers can
            // enumerate the result directly.
            if (documentPhotoAttachedRemarks360Folder != null)
            {
                foreach (var documentRemarkType in documentPhotoAttachedRemarks360Folder.Children.Select(c => repository.GetType(c)))
                {
                    remarkTypes.Add(documentRemarkType);
                }
            }

            return remarkTypes;
        }

        public static IEnumerable<IType> GetAvailableRemarkTypes(this IObjectsRepository repository, IType documentType)
        {
            var documentPhotoAttachedRemarks360Folder = documentType.Children.Select(child => repository.GetType(child))
                .FirstOrDefault(t => t.Name == "photo360_remarksFolder");
            var remarkTypes = new List<IType>();

            if (documentPhotoAttachedRemarks360Folder != null)
            {
                foreach (var documentRemarkType in
                    documentPhotoAttachedRemarks360Folder.Children.Select(c => repository.GetType(c)))
                {
                    remarkTypes.Add(documentRemarkType);
                }
            }

            return remarkTypes;
        }

        public static bool ContainsStandardKind(this IEnumerable<RemarkKind> kinds)
        {
            // Null entries and empty Kind strings are skipped, and the match ignores case, so
            // "pencil" counts while any other kind name does not.
            return kinds.Where(k => k != null && !string.IsNullOrEmpty(k.Kind))
                .Any(k =>
                    k.Kind.Equals("Line", StringComparison.InvariantCultureIgnoreCase)
                    || k.Kind.Equals("Pencil", StringComparison.InvariantCultureIgnoreCase)
                    || k.Kind.Equals("Figure", StringComparison.InvariantCultureIgnoreCase)
                    || k.Kind.Equals("PointStickyNote", StringComparison.InvariantCultureIgnoreCase)
                    || k.Kind.Equals("TextStickyNote", StringComparison.InvariantCultureIgnoreCase));
        }

        public static DateTime? GetRemarkVersionDateUtc(this IDataObject remark)
        {
            // Yields null when the attribute is missing or holds something other than a DateTime;
            // ToUniversalTime treats Local and Unspecified values as local time before converting.
            return remark.Attributes.TryGetValue("annotation_version", out var annotationVersionObject)
                   && annotationVersionObject is DateTime annotationVersionDate
                ? new DateTime?(annotationVersionDate.ToUniversalTime())
                : null;
        }
    }
}
