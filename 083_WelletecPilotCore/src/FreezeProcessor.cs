/*
 * Propagates a move into or out of OnFreeze to the changed object's descendants and to the files
 * linked by its Source relations together with their descendants. Every copy takes the changed
 * object's state info, but only where the person holds the Freeze access flag and the object's
 * current state allows the move.
 */
namespace Welletec.Pilot.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Welletec.Pilot.DataClasses;

    internal class FreezeProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            var oldState = change.Old?.StateInfo.State ?? ObjectState.None;
            var newState = change.New.StateInfo.State;
            // Only a transition where exactly one side is OnFreeze passes; a new object counts as
            // having state None.
            if (oldState == newState || (oldState != ObjectState.OnFreeze && newState != ObjectState.OnFreeze))
                return;

            // For the changed object itself, the state already equals the new one, so
            // TryChangeFreezeState leaves it unchanged, and only its source files are affected.
            TryChangeFreezeStateWithRelations(change.New, change.New.StateInfo, context);

            context.TraverseChildrenAsync(change.New.Id, (storedObj, changedObj, parent) =>
            {
                TryChangeFreezeStateWithRelations(changedObj, change.New.StateInfo, context);
                return TraverseContinuation.Continue;
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Descendants of the object are handled by the caller's traversal, while this method
        /// covers the object's files and the files' descendants.
        /// </summary>
        private void TryChangeFreezeStateWithRelations(INObject obj, INStateInfo newState, IChangesDetectorContext context)
        {
            TryChangeFreezeState(obj, newState, context);
            
            var relationSourceFiles = this.GetSourceFileRelations(obj, context.Metadata);

            foreach (var relation in relationSourceFiles)
            {
                var file = context.GetObject(relation);
                if (file == null)
                    continue;

                TryChangeFreezeState(file, newState, context);
                context.TraverseChildrenAsync(file.Id, (storedDocObj, changedDocObj, parentDoc) =>
                {
                    TryChangeFreezeState(changedDocObj, newState, context);
                    return TraverseContinuation.Continue;
                }).GetAwaiter().GetResult();
            }
       }

        /// <summary>
        /// Access is checked on the object as read from the context, so an object the person may
        /// not freeze keeps its state while its relations and children are still processed.
        /// </summary>
        private void TryChangeFreezeState(INObject obj, INStateInfo newState, IChangesDetectorContext context)
        {
            if (context.CheckAccess(obj).HasFlag(AccessLevel.Freeze) && this.IsStateChangeAllowed(obj.StateInfo.State, newState.State))
            {
                var dObject = context.RequestChanging(obj);
                dObject.StateInfo.SetState(newState);
            }
        }

        /// <summary>
        /// Deleted and permanently deleted objects keep their state, and an object already in the
        /// target state is not edited again.
        /// </summary>
        private bool IsStateChangeAllowed(ObjectState oldState, ObjectState newState)
        {
            if (oldState == ObjectState.Deleted)
                return false;
            if (oldState == ObjectState.DeletedPermanently)
                return false;
            if (oldState == newState)
                return false;

            return true;
        }

        /// <summary>
        /// First throws when the object's type id is missing from the metadata. Types without
        /// files, and the File type itself, yield no targets, so files are not followed from other
        /// files.
        /// </summary>
        private IEnumerable<Guid> GetSourceFileRelations(INObject obj, INMetadata metadata)
        {
            var type = metadata.Types.First(t => t.Id == obj.TypeId);
            if (!type.HasFiles || type.Name == "File")
                return Enumerable.Empty<Guid>();

            return obj.Relations.Where(x => x.Type == RelationType.Source).Select(x => x.TargetId);
        }
    }
}
