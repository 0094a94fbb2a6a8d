/*
 * Cascades a move into or out of the DeletedPermanently state from an object to all its
 * descendants. Each descendant gets the object's new state info, and when the new state is
 * DeletedPermanently its relations are also removed on both sides.
 */
namespace Welletec.Pilot.Core
{
    using System.Linq;

    using Welletec.Pilot.DataClasses;

    internal class DeletedPermanentlyStateProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            var oldState = change.Old?.StateInfo.State ?? ObjectState.None;
            var newState = change.New.StateInfo.State;
            // Only a transition where exactly one side is DeletedPermanently passes; a new object
            // counts as having state None.
            if (oldState == newState || (oldState != ObjectState.DeletedPermanently && newState != ObjectState.DeletedPermanently))
                return;

            context.TraverseChildrenAsync(change.New.Id, (storedObj, changedObj, parent) =>
                 {
                     var dObject = context.RequestChanging(changedObj);
                     dObject.StateInfo.SetState(change.New.StateInfo);
                     // Relations are cleared only for descendants here, not for the changed object
                     // itself.
                     if (change.New.StateInfo.State == ObjectState.DeletedPermanently)
                         ClearRelations(dObject, context);

                     return TraverseContinuation.Continue;
                 }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Removes every relation pointing back at this object from each target, then empties the
        /// object's own list; targets that cannot be found are skipped.
        /// </summary>
        public void ClearRelations(DObject newObj, IChangesDetectorContext context)
        {
            // Iterates over a copy of the list because the list is cleared afterwards.
            foreach (var relation in newObj.Relations.ToList())
            {
                var targetObj = context.GetObject(relation.TargetId);
                if (targetObj == null)
                    continue;

                var dObject = context.RequestChanging(targetObj);
                dObject.Relations.RemoveAll((x) => x.TargetId == newObj.Id);
            }

            newObj.Relations.Clear();
        }
    }
}
