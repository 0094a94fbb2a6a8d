/*
 * Creates, edits and deletes remark objects for a panorama document, keeping the remarks of each
 * file snapshot in their own folder. CreateRemark looks among the parent's child folders of the
 * named type for one whose "annotation_version" stamp matches the snapshot's Created time. If none
 * matches, it creates a hidden, stamped folder. It then creates or edits the remark keyed by the
 * annotation's id. CreateRemark and EditRemark return builders without calling Apply, while
 * DeleteRemark applies at once, so changes from the first two are committed by a later Apply call.
 */
using Welletec.Pilot.Camera360.Extensions;
using Welletec.Pilot.SDK;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Camera360.Panorama
{
    internal class CameraRemarksModifier : ICameraRemarksModifier
    {
        private readonly IObjectModifier _modifier;
        private readonly IObjectsRepository _repository;

        public CameraRemarksModifier(IObjectModifier modifier, IObjectsRepository repository)
        {
            _modifier = modifier;
            _repository = repository;
        }

        public async Task<IObjectBuilder> CreateRemark(
            IDataObject parent, string remarksFolderName, IType remarkType, XpsAnnotation annotation)
        {
            var remarkFolderType = _repository.GetType(remarksFolderName);
            // TypesByChildren maps child object ids to type ids, so this keeps the ids of children
            // that are folders of the requested type.
            var remarkFolders = from kvp in parent.TypesByChildren
                                where kvp.Value == remarkFolderType.Id
                                select kvp.Key;
            IDataObject versionFolder = null;
            foreach (var remarkFolder in remarkFolders)
            {
                var remarkFolderObject = await _repository.LoadObjectAsync(remarkFolder);
                // Each folder is loaded to read its attributes; if several match, the last one
                // loaded wins.
                if (IsRemarksFolderRelatedToSnapshot(remarkFolderObject, parent.ActualFileSnapshot.Created))
                    versionFolder = remarkFolderObject;
            }

            var folderId = GetFolder(parent, versionFolder, remarkFolderType);
            IObjectBuilder builder = null;
            var annotationXmlString = XpsAnnotationSerializers.Serialize(annotation);

            // When the annotation's id is not among the folder's children, FirstOrDefault gives
            // the default Guid, so the remark is created in folderId; otherwise the existing
            // remark is edited under the same id.
            var remarkId = versionFolder?.Children.FirstOrDefault(x => x == annotation.AnnotationId);

            if (versionFolder == null || remarkId.Value == Guid.Empty)
                builder = _modifier.CreateById(annotation.AnnotationId, folderId, remarkType);
            else
                builder = _modifier.EditById(annotation.AnnotationId);
            builder.SetAttribute("annotation", annotationXmlString);
            // The attribute name carries the snapshot's Created ticks, giving one distinct
            // attribute name per snapshot time.
            builder.SetAttribute("annotation" + parent.ActualFileSnapshot.Created.Ticks, 1);
            return builder;
        }

        public void DeleteRemark(Guid remarkId)
        {
            _modifier.DeleteById(remarkId);
            _modifier.Apply();
        }

        public IObjectBuilder EditRemark(Guid remarkId)
        {
            return _modifier.EditById(remarkId);
        }

        public void Apply()
        {
            _modifier.Apply();
        }

        private Guid CreateFolder(IDataObject actualObj, IType folderType)
        {
            var created = actualObj.ActualFileSnapshot.Created.ToLocalTime();
            var folderId = Guid.NewGuid();
            var builder = _modifier.CreateById(folderId, actualObj.Id, folderType);
            builder.MakeSecret();
            // The stamp is written as local time, and GetRemarkVersionDateUtc converts it back
            // with ToUniversalTime before IsRemarksFolderRelatedToSnapshot compares it with
            // Created.
            builder.SetAttribute("annotation_version", created);
            
            return folderId;
        }

        private bool IsRemarksFolderRelatedToSnapshot(IDataObject remarksFolder, DateTime versionUtc)
        {
            var remarkVersionDate = remarksFolder.GetRemarkVersionDateUtc();
            return remarkVersionDate != null && remarkVersionDate == versionUtc;
        }

        private Guid GetFolder(IDataObject actualObject, IDataObject versionFolder, IType folderType)
        {
            if (versionFolder == null)
                return CreateFolder(actualObject, folderType);

            return versionFolder.Id;
        }
    }
}
