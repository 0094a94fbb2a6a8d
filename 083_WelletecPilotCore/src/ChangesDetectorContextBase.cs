/*
 * Base for contexts that let dependent-change processors read objects, walk their descendants,
 * check access and request editable copies. Reads prefer a pending change's New copy over the
 * stored object, so processors see each other's edits. Subclasses decide where changes live by
 * implementing TryGetChange and RequestChanging. Synchronous members block on the async loader and
 * security calls.
 */
namespace Welletec.Pilot.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using System.Collections.Concurrent;

    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.DataModifier;

    public abstract class ChangesDetectorContextBase : IChangesDetectorContext, IObjectLoader
    {
        private readonly IObjectLoader _objectLoader;
        private readonly IObjectSecurity _objectSecurity;

        protected ChangesDetectorContextBase(IObjectLoader objectLoader, INMetadata metadata, IObjectSecurity objectSecurity, INPerson person)
        {
            _objectLoader = objectLoader;
            _objectSecurity = objectSecurity;
            Metadata = metadata;
            Person = person;
            TypeCache = new TypeCache(metadata);
        }

        public INMetadata Metadata { get; }

        public INPerson Person { get; }

        public TypeCache TypeCache { get; }

        public IObjectSecurity ObjectSecurity => _objectSecurity;

        /// <summary>
        /// An empty id yields null without touching the loader, so callers can pass a missing
        /// parent id directly.
        /// </summary>
        public INObject GetObject(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            return TryGetChange(id, out var change) ? change.New : _objectLoader.LoadObjectAsync(id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Walks depth first with an explicit stack, calling the traverser for every descendant of
        /// the root but not for the root itself. The traverser receives the stored object, the
        /// current object, and the parent as it was when popped.
        /// </summary>
        public async Task TraverseChildrenAsync(Guid rootId, ChildrenTraverser traverser)
        {
            var visited = new HashSet<Guid>();
            var objs = new Stack<INObject>();

            var root = GetObject(rootId);
            if (root == null || root.IsForbidden())
            {
                // There is no root or check of GetActualObject returned forbidden object
                return;
            }

            objs.Push(root);
            while (objs.Any())
            {
                var obj = objs.Pop();
                foreach (var child in obj.Children)
                {
                    if (visited.Contains(child.ObjectId))
                        continue;

                    // For a child with a pending change, the change's Old is the stored object;
                    // this is null for an object that has no stored version yet.
                    var storedObject = TryGetChange(child.ObjectId, out var change) ? change.Old : await _objectLoader.LoadObjectAsync(child.ObjectId);
                    if (storedObject != null && storedObject.IsForbidden())
                    {
                        // Check of previous GetActualObject returned forbidden object
                        continue;
                    }

                    // A pending New copy wins over the stored object, so a child created only in
                    // the changes is still visited.
                    var changedObj = change?.New ?? storedObject;
                    if (changedObj == null)
                    {
                        // There is no changedObj for specific child.ObjectId
                        continue;
                    }

                    // Unless told to skip, the child is pushed to have its own children walked.
                    var continuation = traverser(storedObject, changedObj, obj);
                    if (continuation != TraverseContinuation.SkipChildren)
                    {
                        // retrieves new value from 'changes'. 
                        // If key not in 'changes' returns previous value from storage
                        if (TryGetChange(child.ObjectId, out change))
                            changedObj = change.New;

                        objs.Push(changedObj);
                    }

                    visited.Add(changedObj.Id);
                    // Resets the per-child change so it cannot carry over to the next child.
                    change = null;
                }
            }
        }

        public AccessLevel CheckAccess(INObject obj)
        {
            return _objectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(Person)).GetAwaiter().GetResult();
        }

        public INObject GetActualObject(Guid id, IDictionary<Guid, INChange> changes)
        {
            return ((IObjectLoader)this).GetActualObjectAsync(id, changes).GetAwaiter().GetResult();
        }

        public INObject LoadObject(Guid id)
        {
            return ((IObjectLoader)this).LoadObjectAsync(id).GetAwaiter().GetResult();
        }

        Task<INObject> IObjectLoader.GetActualObjectAsync(Guid id, IDictionary<Guid, INChange> changes)
        {
            return _objectLoader.GetActualObjectAsync(id, changes);
        }

        /// <summary>
        /// Loading through the context goes through GetObject, so pending changes shadow stored
        /// objects, while GetActualObjectAsync passes straight to the wrapped loader.
        /// </summary>
        Task<INObject> IObjectLoader.LoadObjectAsync(Guid id)
        {
            return Task.FromResult(GetObject(id));
        }

        protected abstract bool TryGetChange(Guid id, out INChange change);

        public abstract DObject RequestChanging(INObject obj);
    }
}
