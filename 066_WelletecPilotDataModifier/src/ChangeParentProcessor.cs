/*
 * When an object's parent changes, this carries over the access records it inherited at the old
 * location that the new location does not already supply, and it recomputes secrecy and
 * recycle-bin state against the new parent. All edits go to the writable object from
 * context.RequestChanging, so they join the shared change set that later processors and the final
 * result read. If an object ends up top-secret with changed secrecy, it also gets access computed
 * from a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    class ChangeParentProcessor : IDependentChangesProcessor
    {
        public async Task ProcessAsync(INChange sourceChange, IChangesDetectorContext context)
        {
            var oldObj = sourceChange.Old;
            var newObj = context.RequestChanging(sourceChange.New);
            var oldParentId = oldObj?.ParentId ?? Guid.Empty;
            var newParentId = newObj.ParentId;
            var oldSecretInfo = oldObj?.SecretInfo ?? SecretInfo.Public;

            // Objects without an old version are skipped here, since they had no earlier location
            // to inherit from.
            if (oldObj != null && oldParentId != newParentId)
            {
                // Only records matching IsInherited(newObj.Id) are compared, from both the old and
                // the new location.
                var oldInherited = (await context.ObjectSecurity.GetAccessRecordsWithInheritableAsync(oldObj, new Dictionary<Guid, INChange>())).Where(x => x.IsInherited(newObj.Id)).ToList();
                var newAccessRecords = await context.ObjectSecurity.GetAccessRecordsWithInheritableAsync(newObj, new Dictionary<Guid, INChange>());
                var newInherited = newAccessRecords.Where(x => x.IsInherited(newObj.Id)).ToList();

                // Direct entries that repeat an inherited record, with the same OrgUnitId and
                // equal Access, are removed so the new location does not hold the same right
                // twice.
                newObj.Access.RemoveAll(direct => newInherited.Any(inherited => inherited.OrgUnitId == direct.OrgUnitId && inherited.Access.Equals(direct.Access)));
                // Old inherited records with no match at the new location are kept as records of
                // the object itself, owned by the current person's main position.
                var toAdd = oldInherited.Where(oldRecord => !newInherited.Any(newRecord => oldRecord.OrgUnitId == newRecord.OrgUnitId && oldRecord.Access.Equals(newRecord.Access)))
                    .Select(x =>
                    {
                        x.InheritanceSource = newObj.Id;
                        x.RecordOwnerPosition = ImmutableExtensions.MainPosition(context.Person);
                        return x;

                    }).ToList();

                newObj.Access.AddDistinct(toAdd);
            }

            // This also runs when only SecretInfo changed and the parent did not.
            if (oldParentId != newParentId || oldSecretInfo != newObj.SecretInfo)
            {
                var oldParent = oldParentId == Guid.Empty ? null : await context.GetObjectAsync(oldParentId);
                var newParent = newParentId == Guid.Empty ? null : await context.GetObjectAsync(newParentId);
                if (newParent != null)
                {
                    if (oldParentId != newParentId)
                    {
                        var oldParentSecretInfo = oldParent != null ? oldParent.SecretInfo : SecretInfo.Public;
                        // A secret object that fails IsTopSecret(newObj.Id) gets a new SecretInfo
                        // keyed to its own id if the old and new parents differ in secrecy. It
                        // keeps SecretChangedBy and is stamped with UtcNow. A missing old parent
                        // counts as Public.
                        if (oldSecretInfo.IsSecret && !oldSecretInfo.IsTopSecret(newObj.Id) && oldParentSecretInfo != newParent.SecretInfo)
                        {
                            newObj.SecretInfo = new SecretInfo(newObj.Id, oldSecretInfo.SecretChangedBy, DateTime.UtcNow);
                        }

                        // Runs after the step above, so the new parent's secrecy applies only if
                        // the object is still not secret.
                        if (newParent.SecretInfo.IsSecret && !newObj.SecretInfo.IsSecret)
                        {
                            newObj.SecretInfo = newParent.SecretInfo;
                        }

                        // Moving under a real parent brings an object out of the recycle bin as
                        // Alive.
                        if (newObj.StateInfo.State == ObjectState.InRecycleBin)
                        {
                            newObj.StateInfo.SetState(ObjectState.Alive, context.Person);
                        }
                    }
                }

                if (oldSecretInfo != newObj.SecretInfo && newObj.IsTopSecret())
                {
                    // This return ends the whole method, because without either parent there is no
                    // source for top-secret access.
                    if (oldParent == null && newParent == null)
                        return;

                    // The old parent is preferred when one exists; otherwise the new parent is
                    // used.
                    var topSecretAccess = await AccessUtils.CalculateTopSecretAccessAsync(newObj.Id, oldParent ?? newParent, context.ObjectSecurity, context.Person);
                    newObj.Access.AddDistinct(topSecretAccess);
                }
            }
        }
    }
}
