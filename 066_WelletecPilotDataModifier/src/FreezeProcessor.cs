/*
 * When an object enters or leaves Frozen, this applies its new StateInfo to its subtree and, for
 * types that have files, to the documents linked as SourceFiles and their subtrees. An object
 * changes only if the current person has the Freeze flag and its current state is not
 * InRecycleBin, not DeletedPermanently and not already the target state. Any other object keeps
 * its state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class FreezeProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange change, IChangesDetectorContext context)
        {
            var oldState = change.Old?.StateInfo.State ?? ObjectState.Alive;
            var newState = change.New.StateInfo.State;
            // A new object counts as Alive, so creating an object that is already Frozen triggers
            // propagation.
            if (oldState == newState ||
                oldState != ObjectState.Frozen && newState != ObjectState.Frozen)
                return;

            // The root passed here is change.New, which is already in the new state, so the root
            // itself is not rewritten; only its source-file documents and their subtrees can
            // change.
            await TryChangeFreezeStateWithRelationsAsync(change.New, change.New.StateInfo, context);

            // Each descendant also gets its own source-file documents processed.
            await context.TraverseChildrenAsync(change.New.Id, async (storedObj, changedObj, parent) =>
            {
                await TryChangeFreezeStateWithRelationsAsync(changedObj, change.New.StateInfo, context);
                return TraverseContinuation.Continue;
            });
        }

        private async Task TryChangeFreezeStateWithRelationsAsync(INObject obj, INStateInfo newState, IChangesDetectorContext context)
        {
            await TryChangeFreezeStateAsync(obj, newState, context);
            // Only direct SourceFiles targets are followed; relations of those documents are not
            // followed further.
            foreach (var relatedDocumentId in GetSourceFileRelations(obj, context.Metadata))
            {
                var relatedDocument = await context.GetObjectAsync(relatedDocumentId);
                if (relatedDocument == null)
                {
                    continue;
                }
                await TryChangeFreezeStateAsync(relatedDocument, newState, context);
                await context.TraverseChildrenAsync(relatedDocument.Id, async (storedDocObj, changedDocObj, parentDoc) =>
                {
                    await TryChangeFreezeStateAsync(changedDocObj, newState, context);
                    return TraverseContinuation.Continue;
                });
            }
        }

        private async Task TryChangeFreezeStateAsync(INObject obj, INStateInfo newState, IChangesDetectorContext context)
        {
            // Objects the current person cannot freeze keep their state without error.
            var access = await context.CheckAccessAsync(obj);
            if (access.HasFlag(AccessLevel.Freeze))
            {
                // The check uses the state of the object as passed in, which for traversed
                // children is the changed version when one exists.
                if (IsStateChangeAllowed(obj.StateInfo.State, newState.State))
                {
                    var newObj = context.RequestChanging(obj);
                    newObj.StateInfo.SetState(newState);
                }
            }
        }

        private bool IsStateChangeAllowed(ObjectState oldState, ObjectState newState)
        {
            // objects in the recycle bin keep their state
            if (oldState == ObjectState.InRecycleBin)
                return false;

            // permanently deleted objects keep their state
            if (oldState == ObjectState.DeletedPermanently)
                return false;

            // For example, Alive to Frozen is allowed, while Frozen to Frozen is not.
            return oldState != newState;
        }

        private IEnumerable<Guid> GetSourceFileRelations(INObject obj, INMetadata metadata)
        {
            var typesCache = TypesCache.GetTypeCache(metadata);
            var nObjType = typesCache.ById(obj.TypeId);
            // This yields nothing for types without files or for a type named "File".
            if (!nObjType.HasFiles || nObjType.Name == "File")
                return Enumerable.Empty<Guid>();
            // The result is the target ids of SourceFiles relations.
            return obj.Relations.Where(x => x.Type == RelationType.SourceFiles).Select(x => x.TargetId);
        }
    }
}
