/*
 * For each file in the object's current snapshot that has at least one signature request with no
 * signs, every request on that file, signed or not, adds a view access record for its position to
 * the object.
 */
namespace Welletec.Pilot.Core.UpdateScripts
{
    #region

    using System.Linq;
    using Welletec.Pilot.DataClasses;

    #endregion

    public static class S20170420
    {
        public static void UpdateObject(DObject selectedObject)
        {
            var signatureArrays =
                selectedObject.ActualFileSnapshot.Files.Select(x => x.SignatureRequests)
                    .Where(x => x.Any(req => !req.Signs.Any()));

            foreach (var arrayOfReqs in signatureArrays)
            {
                foreach (var signReq in arrayOfReqs)
                {
                    // Access is View only, uses DateTime.MaxValue as its expiry value and has no
                    // inheritance; the request's position id fills both of the first two
                    // arguments.
                    var accessRecord = new AccessRecord(
                        signReq.PositionId,
                        signReq.PositionId,
                        selectedObject.Id,
                        new Access(AccessLevel.View, System.DateTime.MaxValue, AccessInheritance.None));
                    selectedObject.Access.AddDistinct(accessRecord);
                }
            }
        }
    }
}
