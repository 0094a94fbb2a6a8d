/*
 * Builds changes that create or edit annotation objects kept under a document. Annotations sit
 * inside child folders of the document whose type is named doc_remarksFolder, and a folder is
 * matched to a version by its annotation_version attribute. Each create call first searches these
 * folders for an annotation with the given id and for the folder of the requested version. An
 * annotation that is found is edited; otherwise a new object is created in the version folder, and
 * that folder is itself created when it is missing. Content comes either as an AnnotationContainer
 * or as a list of Markup objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.DataModifier.Objects
{
    public class AnnotationModifier : Modifier, IAnnotationModifier
    {
        private const string FolderTypeName = "doc_remarksFolder";
        /// <summary>
        /// Looked up by name once, in the constructor; every folder search and every new folder
        /// uses its Id.
        /// </summary>
        private readonly INType _folderType;

        public AnnotationModifier(
            IBackend backend,
            ChangesetDataSource source = ChangesetDataSource.Native,
            MergeChangePolicy mergePolicy = MergeChangePolicy.Deny)
            : base(backend, source, mergePolicy, true)
        {
            _folderType = _backend.GetType(FolderTypeName);
        }

        /// <summary>
        /// An empty ObjectId in the returned child means no folder holds this annotation, because
        /// the default DChild is returned in that case. Only then are a folder and an object
        /// created, and the new attribute takes the document's current file snapshot creation time
        /// in UTC, not the version argument.
        /// </summary>
        public IObjectChangeBuilder CreateAnnotation(Guid annotationId, INObject document, AnnotationContainer annotationContainer, int typeId, DateTime version)
        {
            var (child, versionFolder) = GetExistingAnnotationAndVersionFolder(document, annotationId, version);
            IObjectChangeBuilder changeBuilder;
            if (child.ObjectId == Guid.Empty)
            {
                var type = _backend.GetType(typeId);
                var folderId = GetFolderId(document, versionFolder, _folderType);

                changeBuilder = CreateObject(annotationId, folderId, type.Id);

                changeBuilder.SetRemarkAnnotationAttribute(document.ActualFileSnapshot.Created.ToUniversalTime(), annotationContainer);
            }
            else changeBuilder = UpdateAnnotation(annotationId, annotationContainer, version);

            return changeBuilder;
        }

        public IObjectChangeBuilder CreateAnnotation(Guid annotationId, INObject document, IEnumerable<Markup> markups, int typeId, DateTime version)
        {
            var (child, versionFolder) = GetExistingAnnotationAndVersionFolder(document, annotationId, version);
            // Unlike the other overload, this one resolves the folder, and creates it when
            // missing, even when the annotation already exists and is only updated.
            var folderId = GetFolderId(document, versionFolder, _folderType);
            var type = _backend.GetType(typeId);

            IObjectChangeBuilder result;
            if (child.ObjectId == Guid.Empty)
            {
                result = CreateObject(annotationId, folderId, type.Id);
                result.SetMarkupAttribute(document.ActualFileSnapshot.Created.ToUniversalTime(), markups);
            }
            else result = UpdateAnnotation(annotationId, markups, version);

            return result;
        }

        public IObjectChangeBuilder UpdateAnnotation(Guid annotationId, AnnotationContainer annotationContainer, DateTime version)
        {
            var annotation = _backend.GetObject(annotationId);
            var changeBuilder = EditObject(annotationId);

            // For a container of kind "Markup" the attribute is not set, and a plain edit builder
            // is returned. A null container still goes on to SetRemarkAnnotationAttribute, because
            // its Kind reads as null.
            if (annotationContainer?.Kind != "Markup")
                changeBuilder.SetRemarkAnnotationAttribute(version, annotationContainer, annotation);

            return changeBuilder;
        }

        public IObjectChangeBuilder UpdateAnnotation(Guid annotationId, IEnumerable<Markup> markups, DateTime version)
        {
            // The current object is loaded before the edit and is passed to SetMarkupAttribute
            // together with the new markups and the version.
            var annotation = _backend.GetObject(annotationId);

            return EditObject(annotationId)
                .SetMarkupAttribute(version, markups, annotation);
        }

        /// <summary>
        /// The folder gets a fresh id, is created directly under the given object, is marked secret
        /// and is stamped with the given version time; only its id is returned.
        /// </summary>
        private Guid CreateFolder(Guid actualObjId, DateTime versionUtc, INType folderType)
        {
            var folderId = Guid.NewGuid();

            var builder = this.CreateObject(folderId, actualObjId, folderType.Id);
            builder.SetIsSecret(true);
            builder.SetRemarksVersionAttribute(versionUtc);

            return folderId;
        }

        private Guid GetFolderId(INObject actualObject, INObject versionFolder, INType folderType)
        {
            var folderId = versionFolder != null
                ? versionFolder.Id
                : CreateFolder(actualObject.Id, actualObject.ActualFileSnapshot.Created, folderType);

            return folderId;
        }

        /// <summary>
        /// Scans every remarks folder under the document. When several match, the last folder that
        /// holds the annotation and the last folder whose annotation_version equals the version are
        /// the ones returned. Each folder is loaded from the backend, so the cost grows with the
        /// number of folders.
        /// </summary>
        private (DChild Child, INObject VersionFolder) GetExistingAnnotationAndVersionFolder(INObject document, Guid annotationId, DateTime version)
        {
            var folders = document.Children.Where(x => x.TypeId == _folderType.Id);

            INObject versionFolder = null;
            var child = default(DChild);

            foreach (var folder in folders) // may be 0 or 1 in normal cases
            {
                var folderObj = _backend.GetObject(folder.ObjectId);
                var c = folderObj.Children.FirstOrDefault(x => x.ObjectId == annotationId);
                if (c.ObjectId != Guid.Empty)
                    child = c;

                if (folderObj.Attributes.TryGetValue("annotation_version", out var dateValue) && dateValue.Equals(version))
                    versionFolder = folderObj;
            }
            return (child, versionFolder);
        }
    }
}
