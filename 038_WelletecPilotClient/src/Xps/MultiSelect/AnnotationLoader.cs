using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Xps.Annotations;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using static Welletec.Pilot.Common.Annotations.AnnotationSerializers;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
    public class AnnotationLoader
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextWrapper _context;
        private DateTime _versionUtc;
        private AsyncObjectLoader _asyncObjectLoader;

        public AnnotationLoader(IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _repository = _context.GetRepository();
            _asyncObjectLoader = new AsyncObjectLoader(_repository, _context.GetConnectionListener(dispatcher), null, OperationPriority.Low);
        }

        /// <summary>
        /// Collects remarks from every remarks folder among the object's children; the result holds
        /// only remarks that carry markups or a non-empty annotation for the given version, and is
        /// empty when there are no such folders.
        /// </summary>
        public async Task<List<IObject>> LoadAsync(INObject obj, DateTime versionUtc)
        {
            // Stored in a field because the per-remark check reads it; concurrent calls on one
            // instance would overwrite each other's version.
            _versionUtc = versionUtc;

            var folderType = _repository.GetType("doc_remarksFolder");
            var folderIds = obj.Children
                .Where(x => x.TypeId == folderType.Id)
                .Select(x => x.ObjectId).ToList();
            var loadedAnnotations = new List<IObject>();
            if (folderIds.Any())
            {
                foreach (var folderId in folderIds)
                {
                    var remarks = await LoadFolder(folderId);
                    loadedAnnotations.AddRange(remarks.Where(remark => remark != null));
                }
            }

            return loadedAnnotations;
        }

        private async Task<List<IObject>> LoadFolder(Guid folderId)
        {
            var actualFolder = await _asyncObjectLoader.LoadAsync(folderId);
            var versionUtc = actualFolder.GetRemarksVersionAttributeUtc();
            // A folder without a remarks version attribute contributes nothing, even if it has
            // children.
            if (versionUtc == null)
                return new List<IObject>();

            var annotationIds = actualFolder.Children.Select(r => r.ObjectId).ToList();
            if (!annotationIds.Any())
                return new List<IObject>();

            var remarks = new List<IObject>();
            foreach (var remarkId in annotationIds)
            {
                // Remarks are loaded one at a time, in child order; rejected ones come back as
                // null and are dropped by the caller.
                remarks.Add(await LoadRemark(remarkId));
            }

            return remarks;
        }

        private async Task<IObject> LoadRemark(Guid remarkId)
        {
            var loadedRemark = await _asyncObjectLoader.LoadAsync(remarkId);

            if (IsMarkupAttributeFilled(loadedRemark) || IsAnnotationAttributeFilled(loadedRemark))
                return loadedRemark;

            return null;
        }

        private bool IsMarkupAttributeFilled(IObject loadedRemark)
        {
            if (!loadedRemark.Attributes.TryGetValue("markups", out var markups))
                return false;

            if (markups.ArrayByteValue == null || !markups.ArrayByteValue.Any())
                return false;

            return true;
        }

        private bool IsAnnotationAttributeFilled(IObject loadedRemark)
        {
            if(!loadedRemark.Attributes.TryGetValue("annotation", out var annotation))
                return false;

            // The annotation must also have a companion attribute whose key is "annotation"
            // followed by the version ticks, so an annotation saved for another version is
            // ignored.
            var hasVersionAttribute = loadedRemark.Attributes.Any(x => x.Key == $"{"annotation"}{_versionUtc.Ticks}");
            if (!hasVersionAttribute)
                return false;

            if(loadedRemark.IsInRecycleBin || loadedRemark.IsDeleted)
                return false;

            using (var sr = new StringReader(annotation))
            {
                // Anything other than a non-empty list of annotation containers counts as
                // unfilled.
                if (!(AnnotationSerializer.Deserialize(sr) is List<AnnotationContainer> annotationContainers) ||
                    !annotationContainers.Any())
                    return false;

                return true;
            }            
        }
    }
}
