/*
 * Computes a model part's origin offset by reading two JSON attributes, a virtual origin and a
 * local-origin compensation vector, and adding them. Either one counts as zero when it is absent
 * or the part is null. The sum can then be scaled by the part's scaling attribute.
 */
using Welletec.Pilot.BimViewer.Viewer.Remarks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimViewer.Viewer
{
    public class LocalOriginManager
    {
        public static Vector3d GetRawOriginByModelPart(IDataObject modelPart)
        {
            var virtualOrigin = VirtualOrigin.Zero;
            if (modelPart is not null && modelPart.Attributes.TryGetValue("virtualOrigin", out var attr1))
            {
                virtualOrigin = JsonConvert.DeserializeObject<VirtualOrigin>(attr1.ToString());
            }
            var localOriginCompensation = new Vector3d();
            if (modelPart is not null && modelPart.Attributes.TryGetValue("localOriginCompensation", out var attr2))
            {
                localOriginCompensation = JsonConvert.DeserializeObject<Vector3d>(attr2.ToString());
            }

            // Example: a virtual origin of (100, 0, 0) plus a compensation of (-1, 2, 0) gives
            // (99, 2, 0).
            return virtualOrigin.ToVector3d() + localOriginCompensation;
        }
        public static Vector3d GetOriginByModelPart(IDataObject modelPart)
        {
            var offset = GetRawOriginByModelPart(modelPart);
            // Without a scaling value the raw sum is returned unchanged. With a scale of 0.001,
            // the (99, 2, 0) above becomes (0.099, 0.002, 0).
            double? scale = modelPart.GetScalingFromAttributes();
            if (scale.HasValue)
            {
                offset *= scale.Value;
            }
            return offset;
        }
    }
}
