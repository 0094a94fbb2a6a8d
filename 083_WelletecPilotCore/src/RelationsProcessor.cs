/*
 * Keeps relations consistent in both directions: for each relation present on the old object but
 * absent on the new one, removes the relation with the same id from the target object. New objects
 * have no old relations and are skipped.
 */
#region

using System.Linq;

using Welletec.Pilot.DataClasses;

#endregion

namespace Welletec.Pilot.Core
{
    internal class RelationsProcessor : IDependentChangesProcessor
    {
        public void Process(INChange change, IChangesDetectorContext context)
        {
            if (change.Old == null)
                return;

            var removedRelations = change.Old.Relations.Except(change.New.Relations);
            foreach (var removedRelation in removedRelations)
            {
                var obj = context.GetObject(removedRelation.TargetId);
                // A missing target, or a target that no longer holds the relation, needs no edit,
                // so no change is requested for it.
                var relation = obj?.Relations.FirstOrDefault((r) => r.Id == removedRelation.Id);

                if (relation != null)
                {
                    var newObj = context.RequestChanging(obj);
                    newObj.Relations.RemoveAll(x => x.Id == relation.Value.Id);
                }
            }
        }
    }
}
