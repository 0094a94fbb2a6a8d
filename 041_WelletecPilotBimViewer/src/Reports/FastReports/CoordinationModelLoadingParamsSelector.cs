/*
 * Turns a set of selected object ids into the project id, coordination model id and model part ids
 * needed to load a coordination model for a report. Each id is loaded from the repository, and a
 * shortcut is swapped for its target, or for null when that target is in the recycle bin or
 * permanently deleted. If any resolved object is a coordination model, the first one found is
 * searched downward for model parts. Otherwise the parents of each selected object are searched
 * for the coordination model and the model parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.ReportCommon;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.SDK;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.BimViewer.Reports.FastReports
{
    class CoordinationModelLoadingParamsSelector : ICoordinationModelLoadingParamsSelector
    {
        private const string CoordModelTypeName = "bim_coordinationModel";
        private const string ModelPartTypeName = "bim_modelPart";
        private const string ShortcutTypeName = "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8";
        private const string ShortcutObjectIdAttributeName = "Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885";

        private readonly IObjectsRepository _repository;

        public CoordinationModelLoadingParamsSelector(IObjectsRepository repository)
        {
            _repository = repository;
        }


        /// <summary>
        /// Blocks the calling thread until the asynchronous lookup finishes.
        /// </summary>
        public ICoordinationModelLoadingParams GetModelParams(IEnumerable<Guid> modelIds)
        {
            return GetModelParamsAsync(modelIds).GetAwaiter().GetResult();
        }

        public async Task<ICoordinationModelLoadingParams> GetModelParamsAsync(IEnumerable<Guid> modelIds)
        {
            var sourceObjects = new List<IDataObject>();
            // Keyed by the requested id, so a repeated id overwrites its entry while sourceObjects
            // keeps both copies and is walked twice later.
            var realObjects = new Dictionary<Guid, IDataObject>();

            foreach (var id in modelIds)
            {
                var sourceObject = await _repository.LoadObjectAsync(id);
                sourceObjects.Add(sourceObject);

                var realObject = await GetRealObjectAsync(sourceObject);
                realObjects[id] = realObject;
            }

            // Entries that are null, from shortcuts with deleted targets, fail the type comparison
            // through the null-conditional and are skipped.
            var coordModelFromChildren = realObjects.Values.FirstOrDefault(x => x?.Type.Name == CoordModelTypeName);
            if (coordModelFromChildren != null)
            {
                return await GetParamsFromSubtTree(coordModelFromChildren);
            }

            return await GetParamsFromParents(sourceObjects, realObjects);
        }

        /// <summary>
        /// Keeps the first coordination model parent found across all objects. Each object adds
        /// itself when it resolves to a model part, or else adds its first model part parent.
        /// Returns null if no object has a coordination model parent, even if model parts were
        /// found.
        /// </summary>
        private async Task<ICoordinationModelLoadingParams> GetParamsFromParents(List<IDataObject> sourceObjects, Dictionary<Guid, IDataObject> realObjects)
        {
            IDataObject coordModel = null;
            var modelParts = new List<IDataObject>();

            foreach (var sourceObj in sourceObjects)
            {
                if (coordModel == null)
                {
                    coordModel = await FindParentByTypeAsync(sourceObj, CoordModelTypeName);
                }

                if (realObjects[sourceObj.Id]?.Type.Name == ModelPartTypeName)
                {
                    modelParts.Add(realObjects[sourceObj.Id]);
                }
                else
                {
                    var part = await FindParentByTypeAsync(sourceObj, ModelPartTypeName);
                    if (part != null)
                    {
                        modelParts.Add(part);
                    }
                }
            }

            if (coordModel == null) return null;

            return new CoordinationModelLoadingParams
            {
                ProjectId = coordModel.ParentId,
                CoordModelId = coordModel.Id,
                ModelPartsForReportIds = modelParts.Select(x => x.Id).ToArray()
            };
        }

        private async Task<ICoordinationModelLoadingParams> GetParamsFromSubtTree(IDataObject coordModel)
        {
            var modelParts = new List<IDataObject>();
            await FindModelPartsInSubTreeAsync(coordModel, modelParts);

            return new CoordinationModelLoadingParams
            {
                ProjectId = coordModel.ParentId,
                CoordModelId = coordModel.Id,
                ModelPartsForReportIds = modelParts.Select(x => x.Id).ToArray()
            };
        }

        /// <summary>
        /// Checks the ids from node.Context() in order, loading each one and resolving shortcuts.
        /// Returns the first object of the wanted type, or null when none matches.
        /// </summary>
        private async Task<IDataObject> FindParentByTypeAsync(IDataObject node, string typeName)
        {
            var parentIds = node.Context();
            foreach (var parentId in parentIds)
            {
                var parent = await _repository.LoadObjectAsync(parentId);
                var realObject = await GetRealObjectAsync(parent);

                if (realObject?.Type.Name == typeName)
                {
                    return realObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first walk that stops at a model part, so parts nested inside another part are not
        /// collected. A node that resolves to null ends its branch.
        /// </summary>
        private async Task FindModelPartsInSubTreeAsync(IDataObject node, IList<IDataObject> result)
        {
            var realObject = await GetRealObjectAsync(node);
            if (realObject == null) return;

            if (realObject.Type.Name == ModelPartTypeName)
            {
                result.Add(realObject);
                return;
            }

            // Walks the children of the original node, not the resolved object, so a shortcut's
            // target subtree is not entered.
            foreach (var childId in node.Children)
            {
                var child = await _repository.LoadObjectAsync(childId);
                await FindModelPartsInSubTreeAsync(child, result);
            }
        }

        /// <summary>
        /// Non-shortcut objects are returned unchanged. A shortcut yields its loaded target, or
        /// null when that target is in the recycle bin or permanently deleted.
        /// </summary>
        private async Task<IDataObject> GetRealObjectAsync(IDataObject shortCutObj)
        {
            if (shortCutObj.Type.Name != ShortcutTypeName)
            {
                return shortCutObj;
            }

            // The target id is read from this attribute and parsed from its string form on the
            // next line.
            _ = shortCutObj.Attributes.TryGetValue(ShortcutObjectIdAttributeName, out var shortObjId);

            var target = await _repository.LoadObjectAsync(Guid.Parse(shortObjId.ToString()));
            if (target.ObjectStateInfo.State != ObjectState.InRecycleBin &&
                target.ObjectStateInfo.State != ObjectState.DeletedPermanently)
            {
                return target;
            }

            return null;
        }
    }
}
