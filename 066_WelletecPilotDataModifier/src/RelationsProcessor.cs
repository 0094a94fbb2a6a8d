/*
 * For each relation removed from an existing object, this deletes the relation with the same Id
 * from the target object, so the other side of the link goes too.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class RelationsProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange change, IChangesDetectorContext context)
        {
            if (change.Old == null)
                return;
            // Removed relations are those found by Except, using the relation type's equality. New
            // objects, which have no Old version, are skipped above.
            var removedRelations = change.Old.Relations.Except(change.New.Relations);
            foreach (var removedRelation in removedRelations)
            {
                var relatedObject = await context.GetObjectAsync(removedRelation.TargetId);
                // Casting to a nullable type makes FirstOrDefault return null rather than a
                // default struct when there is no match or no target object.
                var relation = relatedObject?.Relations.Where(r => r.Id == removedRelation.Id).Cast<DRelation?>().FirstOrDefault();
                // Without a match, the target is left alone and no change is requested for it.
                if (relation.HasValue)
                {
                    var newObj = context.RequestChanging(relatedObject);
                    newObj.Relations.RemoveAll(x => x.Id == relation.Value.Id);
                }
            }
        }
    }
}
