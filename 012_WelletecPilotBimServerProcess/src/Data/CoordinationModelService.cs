/*
 * Finds the coordination model that groups a project's model parts in the data source, creates one
 * when a project lacks it, and lists the model parts beneath it. The constructor resolves the
 * coordination-model type, its deleted variants, the model-part types, the shortcut type and the
 * model-part-folder type once, and every lookup compares object type ids against them.
 * GetCoordinationModel goes from an object to its project and looks for a coordination model among
 * the project's children. Failing that, it climbs from the object's source-file model part through
 * folders, and creates a model as the last resort. Lookup-or-create and attribute edits run under
 * one shared lock and block on asynchronous calls. GetAllModelParts then walks the resolved model
 * breadth-first through folders, resolving shortcuts to their targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.DataModifier;
using log4net;

namespace Welletec.Pilot.BimServer.Process.Data
{
    internal class CoordinationModelService : ICoordinationModelService, ICoordinationModelManager
    {
        private readonly IDataSource _dataSource;
        private readonly log4net.ILog _logger;

        /// <summary>
        /// Null when the metadata has no such type; GetCoordinationModel,
        /// CreateCoordinationModelIfNotExists and SetModelVirtualOriginSource check this first and
        /// throw CoordinationModelServiceException.
        /// </summary>
        private readonly INType _coordinationModelType;
        private readonly HashSet<int> _modelPartTypesIds;
        /// <summary>
        /// Keyed by type id. Objects whose type definition is marked deleted but has the
        /// coordination-model name still count as coordination models when searching project
        /// children and parents.
        /// </summary>
        private readonly Dictionary<int, INType> _deletedCoordinationModelTypes;
        private readonly INType _shortCutType;
        private readonly INType _modelPartFolderType;

        /// <summary>
        /// Check-then-create steps run under this lock, so two callers cannot both see no model for
        /// a project and both create one through this instance.
        /// </summary>
        private readonly object _locker = new object();

        public CoordinationModelService(IDataSource dataSource, ILog logger)
        {
            _dataSource = dataSource;
            _logger = logger;
            _coordinationModelType = dataSource.GetType("bim_coordinationModel");
            _deletedCoordinationModelTypes =
                dataSource.GetTypes()
                    .Where(t => t.Value.IsDeleted && t.Value.Name == "bim_coordinationModel")
                    .ToDictionary(keyValue => keyValue.Key, keyValue => keyValue.Value);
            var allModelPartsTypes = dataSource.GetTypes(BimSystemTypeNames.AllModelParts());
            var logsTypeIds = allModelPartsTypes.Select(x => x.Id);
            _modelPartTypesIds = new HashSet<int>(logsTypeIds);
            _shortCutType = dataSource.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            _modelPartFolderType = dataSource.GetType("bim_modelPartFolder");
        }

        /// <summary>
        /// Follows the object's SourceFiles relations and keeps the targets whose type is a
        /// model-part type. Returns null for a missing object, no such relations, or no model-part
        /// target.
        /// </summary>
        public INObject GetModelPart(Guid ifcObjectId)
        {
            var ifcObject = _dataSource.GetObject(ifcObjectId);

            // The null-conditional yields null ids for a missing object, which the check below
            // turns into a null result.
            Guid[] ids = ifcObject?.Relations
                                         .Where(r => r.Type == RelationType.SourceFiles)
                                         .Select(x => x.TargetId)
                                         .Distinct()
                                         .ToArray();

            if (ids == null || !ids.Any())
            {
                return null;
            }

            var objectsOfInterest = _dataSource.GetObjects(ids)
                .Where(x => _modelPartTypesIds.Contains(x.TypeId)).ToList();

            // Duplicate relation targets were removed by Distinct, so this fires only for two or
            // more distinct model parts.
            if (objectsOfInterest.Count > 1)
            {
                throw new CoordinationModelServiceException(
                    $"There are more than one model part connected to the source file (file id: {ifcObjectId})");
            }

            if (objectsOfInterest.Any())
            {
                return objectsOfInterest.First();
            }

            return null;
        }

        /// <summary>
        /// Returns null when no coordination model resolves; note that resolving may create one. A
        /// null or empty filter accepts all types. The set removes duplicates when a part is
        /// reached both directly and through a shortcut.
        /// </summary>
        public HashSet<Guid> GetAllModelParts(Guid ifcObjectId, List<int> filter = null)
        {
            var coordinationModel = GetCoordinationModel(ifcObjectId);
            return coordinationModel == null
                ? null
                : new HashSet<Guid>(GetCoordinationModelChildrenRecursive(coordinationModel, filter));
        }

        public async Task RecreateModelPartAsync(INObject oldModelPart)
        {
            await _dataSource.GetBimModifier().RecreateModelPartAsync(oldModelPart);
        }

        public INObject GetCoordinationModel(Guid ifcObjectId)
        {
            if (_coordinationModelType == null)
                throw new CoordinationModelServiceException("There is no coordination model type in the metadata");

            lock (_locker)
            {
                var currentObj = _dataSource.GetObject(ifcObjectId);
                if (currentObj == null)
                {
                    return null;
                }

                if (currentObj.TypeId == _coordinationModelType.Id)
                {
                    return currentObj;
                }

                // Reached only when the object is not itself a coordination model; a null project
                // ends the lookup without creating anything.
                var project = GetProject(ifcObjectId);
                if (project == null)
                {
                    return null;
                }

                // Deleted-type models are counted too, so a project holding one active and one
                // deleted-type model throws here.
                var model = GetCoordinationModelsIds(project).ToList();
                if (model.Count > 1)
                    throw new CoordinationModelServiceException($"There are more than one coordination model in the project (project id: {project.Id})");

                // FirstOrDefault on an empty list gives Guid.Empty, which marks "no model among
                // the project's children".
                var modelId = model.FirstOrDefault();
                if (modelId == Guid.Empty)
                {
                    var modelPart = GetModelPart(ifcObjectId);
                    // FindCoordinationModel returns null for a null model part, so objects without
                    // a source-file model part fall through to creation.
                    var foundedModel = FindCoordinationModel(modelPart);
                    if (foundedModel != null)
                    {
                        modelId = foundedModel.Id;
                    }
                    else
                    {
                        // Blocks on the task while holding the lock, so the lock is released only
                        // after the new model id exists; failures surface wrapped in
                        // AggregateException.
                        modelId = CreateCoordinationModelAsync(project).Result;
                    }
                }

                return modelId == Guid.Empty ? null : _dataSource.GetObject(modelId);
            }
        }

        /// <summary>
        /// Returns without change for a missing object, a non-project object, or a project that
        /// already has any coordination model, including deleted-type ones.
        /// </summary>
        public void CreateCoordinationModelIfNotExists(Guid projectId)
        {
            if (_coordinationModelType == null)
                throw new CoordinationModelServiceException("There is no coordination model type in the metadata");

            lock (_locker)
            {
                var project = _dataSource.GetObject(projectId);
                if (project == null)
                {
                    return;
                }

                var projectType = _dataSource.GetType(project.TypeId);
                if (!projectType.IsProject)
                {
                    return;
                }

                var model = GetCoordinationModelsIds(project).ToList();
                if (model.Any())
                {
                    return;
                }

                _ = CreateCoordinationModelAsync(project).Result;
            }
        }

        /// <summary>
        /// Deferred query over the project's children; callers materialize it with ToList before
        /// counting.
        /// </summary>
        private IEnumerable<Guid> GetCoordinationModelsIds(INObject project)
        {
            IEnumerable<Guid> cms = project.Children
                .Where(child => child.TypeId == _coordinationModelType.Id || _deletedCoordinationModelTypes.ContainsKey(child.TypeId))
                .Select(dc => dc.ObjectId);

            return cms;
        }

        /// <summary>
        /// Breadth-first walk: only model-part folders are queued for expansion, and the
        /// coordination model's own children seed the queue.
        /// </summary>
        private List<Guid> GetCoordinationModelChildrenRecursive(INObject coordinationModel, List<int> filter = null)
        {
            var children = new List<Guid>();
            var queue = new Queue<INObject>();

            FillQueue(queue, coordinationModel.Children, children);

            while (queue.Any())
            {
                var current = queue.Dequeue();
                FillQueue(queue, current.Children, children);
            }

            return children;

            void FillQueue(Queue<INObject> inQueue, IReadOnlyList<DChild> childItems, List<Guid> outResult)
            {
                foreach (var child in childItems)
                {
                    var obj = _dataSource.GetObject(child.ObjectId);

                    // Folders are expanded regardless of the filter, so parts inside a folder are
                    // reached even when the folder type is not in the filter.
                    if (_modelPartFolderType.Id == obj.TypeId)
                    {
                        inQueue.Enqueue(obj);
                    }

                    if (_modelPartTypesIds.Contains(obj.TypeId) && IsCorrectType(obj))
                    {
                        outResult.Add(obj.Id);
                    }
                    else if (_shortCutType.Id == obj.TypeId && IsCorrectType(obj))
                    {
                        // The filter was checked on the shortcut and is checked again on its
                        // target. A non-empty filter must therefore contain both the shortcut type
                        // id and the target's type id. Targets are not checked against the
                        // model-part types.
                        var targetId = GetTargetId(obj);
                        var targetObj = _dataSource.GetObject(targetId);
                        if (IsCorrectType(targetObj))
                        {
                            outResult.Add(targetObj.Id);
                        }
                    }
                }
            }

            bool IsCorrectType(INObject obj)
            {
                // Example: with filter [5], only objects whose TypeId is 5 pass; a null or empty
                // filter passes every object.
                if (filter == null || !filter.Any() || (filter != null && filter.Contains(obj.TypeId)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Climbs parent links starting at the child's parent, continuing only through model-part
        /// folders. It returns the first coordination model, including deleted-type ones. Any other
        /// parent type ends the climb with null.
        /// </summary>
        public INObject FindCoordinationModel(INObject child)
        {
            if (child == null)
            {
                return null;
            }

            var queue = new Queue<Guid>();
            // Each step enqueues at most one parent, so the queue holds one id at a time and the
            // loop is a straight climb.
            queue.Enqueue(child.ParentId);
            while (queue.Any())
            {
                var parentId = queue.Dequeue();
                var parent = _dataSource.GetObject(parentId);

                if (this._coordinationModelType.Id == parent.TypeId || _deletedCoordinationModelTypes.ContainsKey(parent.TypeId))
                {
                    return parent;
                }

                if (_modelPartFolderType.Id == parent.TypeId)
                {
                    queue.Enqueue(parent.ParentId);
                }
            }

            return null;
        }

        /// <summary>
        /// A null sourceId removes the virtualOriginSourceId attribute and a non-null one sets it.
        /// Either way, no change set is written when the stored state already matches.
        /// </summary>
        public void SetModelVirtualOriginSource(Guid modelId, Guid? sourceId)
        {
            if (_coordinationModelType == null)
                throw new CoordinationModelServiceException("There is no coordination model type in the metadata");

            lock (_locker)
            {
                var model = _dataSource.GetObjects(new[] { modelId }).First();
                if (sourceId == null)
                {
                    if (!model.Attributes.ContainsKey("virtualOriginSourceId"))
                    {
                        return;
                    }

                    var modifier = _dataSource.GetModifier();
                    modifier.EditObject(model.Id).RemoveAttribute("virtualOriginSourceId");
                    var chId = modifier.Apply();
                    // Waiting for the change set inside the lock means the next caller reads the
                    // updated attribute.
                    _dataSource.WaitChangeSetAsync(chId).Wait();
                }
                else
                {
                    if (model.Attributes.TryGetValue("virtualOriginSourceId", out var storedSourceId))
                    {
                        // The stored value is turned into its string form and parsed, so equality
                        // is compared as Guid values, not as raw attribute objects.
                        if (sourceId.Value.Equals(Guid.Parse($"{storedSourceId}")))
                        {
                            return;
                        }
                    }

                    var modifier = _dataSource.GetModifier();
                    modifier.EditObject(model.Id).SetAttribute("virtualOriginSourceId", sourceId.Value);
                    var chId = modifier.Apply();
                    _dataSource.WaitChangeSetAsync(chId).Wait();
                }
            }
        }

        /// <summary>
        /// Uses the parent found by FindParentProjectId. Only when that gives Guid.Empty does it
        /// fall back to a Guid string in the Delete_source_EFED1D30-E3E2-49E1-BDF3-13C544DADE9F
        /// attribute. It logs and returns null if both are empty.
        /// </summary>
        public INObject GetProject(Guid ifcObjectId)
        {
            var obj = _dataSource.GetObject(ifcObjectId);
            var pid = FindParentProjectId(obj);
            if (pid != Guid.Empty)
            {
                return _dataSource.GetObject(pid);
            }

            if (obj.Attributes.TryGetValue("Delete_source_EFED1D30-E3E2-49E1-BDF3-13C544DADE9F", out var v))
            {
                pid = new Guid(v.StrValue);
            }

            if (pid != Guid.Empty)
            {
                return _dataSource.GetObject(pid);
            }

            _logger.Info("Project not found");
            return null;
        }

        /// <summary>
        /// On failure it re-reads the project and returns its first coordination model if one now
        /// exists; only otherwise does it log and rethrow the original exception.
        /// </summary>
        private async Task<Guid> CreateCoordinationModelAsync(INObject project)
        {
            try
            {
                return await _dataSource.GetBimModifier().CreateCoordinationModelAsync(project);
            }
            catch (Exception e)
            {
                project = _dataSource.GetObject(project.Id);
                var cms = GetCoordinationModelsIds(project).ToList();
                if (cms.Any())
                {
                    return cms.First();
                }

                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// An alive object's parent id is returned directly. For other states, it recurses upward
        /// while the parent exists and is not a project. Example: a deleted object under a deleted
        /// folder under a project recurses on the folder, whose parent is the project, so the
        /// project id is returned. If a parent is missing, that missing parent's id is returned.
        /// </summary>
        private Guid FindParentProjectId(INObject ifcObject)
        {
            if (ifcObject.StateInfo.State == ObjectState.Alive)
            {
                return ifcObject.ParentId;
            }

            var parentIfcObject = _dataSource.GetObject(ifcObject.ParentId);

            if (parentIfcObject == null)
            {
                return ifcObject.ParentId;
            }

            if (!_dataSource.GetType(parentIfcObject.TypeId).IsProject)
            {
                return FindParentProjectId(parentIfcObject);
            }

            return ifcObject.ParentId;
        }

        /// <summary>
        /// Reads the target object id from the shortcut's attribute via its string form. It throws
        /// InvalidOperationException when the attribute is absent, and Guid.Parse throws
        /// FormatException when the value is not a Guid.
        /// </summary>
        public static Guid GetTargetId(INObject shortcut)
        {
            if (!shortcut.Attributes.TryGetValue("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", out var value))
            {
                throw new InvalidOperationException("Shortcut does not contain the link to the real object");
            }
            return Guid.Parse($"{value}");
        }
    }
}
