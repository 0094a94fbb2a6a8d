/*
 * Walks the repository tree around coordination models. It climbs from an object to its nearest
 * coordination model, reads a shortcut's target id from its attributes, resolves a shortcut that
 * points into another model (updating that model first when it is outdated), and collects every
 * model object under a model part folder. Each lookup awaits GetObjectAsync on the stored
 * dispatcher, so objects are fetched one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Controls.Tools;
using System.Collections.Concurrent;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    class BimCoordinationModelWatcherUtils : IBimCoordinationModelWatcherUtils
    {
        /// <summary>
        /// Attribute key on a shortcut object. Its value is expected to be a Guid in string form.
        /// </summary>
        private const string AttributesShortcutObjectId = "Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885";

        private readonly IObjectsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        public BimCoordinationModelWatcherUtils(IObjectsRepository repository, IContextThreadDispatcher dispatcher, IExceptionListener exceptionListener)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        public async Task<IDataObject> FindExternalCoordinationModel(IDataObject child, IBimCoordinationModelTypeProvider typeProvider)
        {
            // Each step enqueues only the parent, so the queue never holds more than one id and
            // the loop is a straight climb upward.
            var processingQueue = new Queue<Guid>();
            processingQueue.Enqueue(child.ParentId);

            while (processingQueue.Any())
            {
                var id = processingQueue.Dequeue();
                var ancestor = await _repository.GetObjectAsync(id, _dispatcher);

                // The climb stops at the first coordination model. It passes through folders,
                // parts and shortcuts. At the first ancestor of any other type it gives up and
                // returns null. For example, part → folder → model returns the model, while part →
                // plain folder returns null.
                if (typeProvider.IsCoordinationModelType(ancestor.Type))
                {
                    return ancestor;
                }
                else if (typeProvider.IsValidCoordinationModelType(ancestor.Type))
                {
                    processingQueue.Enqueue(ancestor.ParentId);
                }
            }
            return null;
        }

        public Guid GetShortcutTargetId(IDataObject shortcutObject)
        {
            // Returns Guid.Empty when the attributes are null, the key is absent, the value is not
            // a string, or the string does not parse as a Guid.
            object value;

            if (shortcutObject.Attributes != null
                && shortcutObject.Attributes.TryGetValue(AttributesShortcutObjectId, out value)
                && value is string valueAsString
                && Guid.TryParse(valueAsString, out var targetId))
            {
                return targetId;
            }
            return Guid.Empty;
        }

        public async Task<(IDataObject target, UpdateCoordinationModelResult res)> GetShortcutTarget(IDataObject shortcutObject, IBimCoordinationModelTypeProvider typeProvider, ICoordinationModelUpdater coordinationModelUpdater)
        {
            // The status starts as success and is replaced only by an actual update attempt.
            var resultStatus = new UpdateCoordinationModelResult(true);
            var shortcutTargetId = GetShortcutTargetId(shortcutObject);

            if (shortcutTargetId != Guid.Empty)
            {
                var shortcutTarget = await _repository.GetObjectAsync(shortcutTargetId, _dispatcher);

                // With no updater the fetched target is not returned, and the result is (null,
                // success).
                if (coordinationModelUpdater != null)
                {
                    var internalCoordinationModel = await FindExternalCoordinationModel(shortcutObject, typeProvider);
                    var externalCoordinationModel = await FindExternalCoordinationModel(shortcutTarget, typeProvider);
                    // Если расшаренная модель отсутствует или модель-цель является внутренней, ничего не делаем
                    if (externalCoordinationModel == null || externalCoordinationModel.Id == internalCoordinationModel.Id)
                    {
                        return (null, resultStatus);
                    }
                    // Проверяем и применяем обновление расшаренной модели при необходимости
                    if (coordinationModelUpdater.IsOutdated(externalCoordinationModel))
                    {
                        resultStatus = await coordinationModelUpdater.TryUpdateCoordinationModelIfNeededAsync(externalCoordinationModel);
                    }
                    return (shortcutTarget, resultStatus);
                }
            }
            return (null, resultStatus);
        }

        /// <summary>
        /// Breadth-first walk. Subfolders are queued and their children visited later. Other valid
        /// model objects are collected, and objects of any other type are skipped along with their
        /// subtrees. Folders are never in the result, because the folder branch is checked first.
        /// For example, folder A holding part P and subfolder B with part Q yields [P, Q].
        /// </summary>
        public async Task<IDataObject[]> GetModelPartFolderChildrenRecursiveAsync(IDataObject modelPartFolder, IBimCoordinationModelTypeProvider typeProvider)
        {
            var result = new List<IDataObject>();
            var processingQueue = new Queue<IDataObject>();

            // Local function so it can share typeProvider and the repository. It reads child ids
            // from the TypesByChildren keys.
            async Task Process(Queue<IDataObject> inQueue, IDictionary<Guid, int> typesByChildren, List<IDataObject> outResult)
            {
                foreach (var id in typesByChildren.Keys)
                {
                    var child = await _repository.GetObjectAsync(id, _dispatcher);
                    if (typeProvider.IsCoordinationModelFolderType(child.Type))
                    {
                        inQueue.Enqueue(child);
                    }
                    else if (typeProvider.IsValidCoordinationModelType(child.Type))
                    {
                        outResult.Add(child);
                    }
                }
            }

            await Process(processingQueue, modelPartFolder.TypesByChildren, result);
            while (processingQueue.Any())
            {
                var folder = processingQueue.Dequeue();
                await Process(processingQueue, folder.TypesByChildren, result);
            }

            return result.ToArray();
        }
    }
}
