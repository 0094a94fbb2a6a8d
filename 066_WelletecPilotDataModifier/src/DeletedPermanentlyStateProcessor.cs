/*
 * When an object enters or leaves DeletedPermanently, this copies its new StateInfo onto every
 * descendant reached by the traversal. On deletion, it also removes each descendant's relations
 * from both ends. The root's own relations are not touched here.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class DeletedPermanentlyStateProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange change, IChangesDetectorContext context)
        {
            var oldState = change.Old?.StateInfo.State ?? ObjectState.Alive;
            var newState = change.New.StateInfo.State;
            // A new object counts as Alive. The processor acts only when the state changed and one
            // side of the change is DeletedPermanently.
            if (oldState == newState || 
                oldState != ObjectState.DeletedPermanently && newState != ObjectState.DeletedPermanently)
                return;

            await context.TraverseChildrenAsync(change.New.Id, 
                async (storedObj, changedObj, parent) =>
                    {
                        var newObj = context.RequestChanging(changedObj);
                        // The root's whole StateInfo is copied, not only the state value.
                        newObj.StateInfo.SetState(change.New.StateInfo);
                        // On a restore only the state is copied; relations that were removed
                        // earlier are left as they are.
                        if (change.New.StateInfo.State == ObjectState.DeletedPermanently)
                            await ClearRelationsAsync(newObj, context);
                        return TraverseContinuation.Continue;
                    });
        }

        public async Task ClearRelationsAsync(DObject newObj, IChangesDetectorContext context)
        {
            var relations = newObj.Relations.ToList(); // copy for removing elements in loop
            foreach (var relation in relations)
            {
                var relatedObj = await context.GetObjectAsync(relation.TargetId);
                // Targets that cannot be resolved are skipped, while the object's own relations
                // are still cleared below.
                if (relatedObj == null)
                {
                    continue;
                }

                var newRelatedObj = context.RequestChanging(relatedObj); // remove relations pointing to the current object
                newRelatedObj.Relations.RemoveAll(x => x.TargetId == newObj.Id);
            }
            newObj.Relations.Clear(); // cleanup current object
        }
    }
}
