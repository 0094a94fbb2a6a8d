using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public abstract class ChangesDetectorContextBase : IChangesDetectorContext
    {
        private readonly IObjectLoader _objectLoader;
        private readonly IObjectSecurity _objectSecurity;
        protected abstract bool TryGetChange(Guid id, out INChange change);

        protected ChangesDetectorContextBase(IObjectLoader objectLoader, INMetadata metadata, IObjectSecurity objectSecurity, INPerson person)
        {
            _objectLoader = objectLoader;
            _objectSecurity = objectSecurity;
            Metadata = metadata;
            Person = person;
            TypeCache = TypesCache.GetTypeCache(metadata);
        }

        /// <summary>
        /// Метаинформация о типах
        /// </summary>
        public INMetadata Metadata { get; }

        /// <summary>
        /// Текущий сотрудник для расчета прав
        /// </summary>
        public INPerson Person { get; }

        /// <summary>
        /// Создает запрос на изменение объекта.
        /// После вызова этого метода изменения будут отображены в результат <see cref="ChangesDetector.GetDependentChangesAsync"/>
        /// </summary>
        /// <param name="obj">Изменяемый объект</param>
        /// <returns>DTO объекта с возможностью изменения свойств</returns>
        public abstract DObject RequestChanging(INObject obj);

        /// <summary>
        /// Возвращает объект по его идентификатору
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <returns>Объект или null, если его нет</returns>
        public async Task<INObject> GetObjectAsync(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            // A pending change wins over the stored object, so processors see edits already made
            // in this pass.
            return TryGetChange(id, out var change) ? change.New : await _objectLoader.LoadObjectAsync(id);
        }

        /// <summary>
        /// Возвращает объект в котором хранится информация о типах
        /// </summary>
        /// <value>Объект в котором хранится информация о типах</value>
        public TypeCache TypeCache { get; }

        /// <summary>
        /// Обходит рекурсивно дочерние элементы.
        /// Можно прервать обход вернув в возвращаемом значении константу <see cref="TraverseContinuation.Stop"/>
        /// </summary>
        /// <param name="rootId">Идентификатор начального объекта для рекурсивного обхода</param>
        /// <param name="traverser">Обработчик для каждого найденного объекта</param>
        public async Task TraverseChildrenAsync(Guid rootId, ChildrenTraverser traverser)
        {
            // Depth-first walk over a stack; visited stops an object reached twice, through a
            // cycle or a shared child, from being handled again.
            var visited = new HashSet<Guid>();
            var nObjects = new Stack<INObject>();
            var root = await GetObjectAsync(rootId);
            // Walks nothing if the root is missing or forbidden.
            if (root == null || root.IsForbidden())
                return;

            nObjects.Push(root);
            while (nObjects.Count > 0)
            {
                var obj = nObjects.Pop();
                foreach (var child in obj.Children)
                {
                    if (visited.Contains(child.ObjectId))
                        continue;

                    INObject storedObject, changedObj;
                    if (TryGetChange(child.ObjectId, out var change))
                    {
                        // A stored null change means the child is skipped entirely.
                        if (change == null)
                        {
                            continue;
                        }
                        storedObject = change.Old;
                        changedObj = change.New;
                    }
                    else
                    {
                        storedObject = await _objectLoader.LoadObjectAsync(child.ObjectId);
                        changedObj = storedObject;
                    }
                    // Forbidden children and their subtrees are skipped.
                    if (storedObject != null && storedObject.IsForbidden())
                    {
                        continue;
                    }

                    if (changedObj == null)
                    {
                        continue;
                    }
                    // Children are still pushed on Stop; only SkipChildren stops descent.
                    if (await traverser(storedObject, changedObj, obj) != TraverseContinuation.SkipChildren)
                    {
                        INObject objectToPush = changedObj;
                        // The change is looked up again because the traverser may have just
                        // requested a change, and its New copy carries those edits down.
                        if (TryGetChange(child.ObjectId, out change) && change != null)
                            objectToPush = change.New;

                        if (objectToPush != null)
                            nObjects.Push(objectToPush);
                    }

                    // A skipped child is not marked visited, so it can be reached again through
                    // another parent.
                    visited.Add(changedObj.Id);
                    change = null;
                }
            }
        }

        public Task<AccessLevel> CheckAccessAsync(INObject obj)
        {
            // Access is always worked out for the current person.
            return _objectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(Person));
        }

        public IObjectSecurity ObjectSecurity => _objectSecurity;
    }
}
