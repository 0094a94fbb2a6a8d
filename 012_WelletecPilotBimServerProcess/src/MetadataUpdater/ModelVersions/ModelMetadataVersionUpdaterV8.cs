/*
 * Gives every point-cloud model part of a coordination model two attributes if it lacks them: a
 * scaling of 1.0 and a virtual origin at (0, 0, 0) stored as JSON. Update finds the point-cloud
 * parts through the coordination model service and loads each part. Each missing attribute is
 * written through its own modifier and its own Apply call. An attribute that already exists is
 * never overwritten, so running the update again changes nothing.
 */
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public class ModelMetadataVersionUpdaterV8 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly ICoordinationModelService _coordinationModelService;

        public ModelMetadataVersionUpdaterV8(IDataSource dataSource, ICoordinationModelService coordinationModelService)
        {
            _dataSource = dataSource;
            _coordinationModelService = coordinationModelService;
        }

        public void Update(INObject coordinationModel)
        {
            AddAttributesToPointCloudModelPart(coordinationModel);
        }

        private void AddAttributesToPointCloudModelPart(INObject coordinationModel)
        {
            var pointCloudModelPartType = _dataSource.GetType("bim_modelPart_pointCloud");
            // If the data source does not know the point-cloud part type, no parts are looked up
            // and nothing is changed.
            if (pointCloudModelPartType == null) return;
            foreach (var pointCloudModelPartId in _coordinationModelService.GetAllModelParts(coordinationModel.Id,
                         new[] { pointCloudModelPartType.Id }.ToList()))
            {
                var pointCloudModelPartObject = _dataSource.GetObject(pointCloudModelPartId);
                // Both checks read the attributes of the object loaded above. The second change
                // does not need a reload, because the two changes set different keys.
                if (!pointCloudModelPartObject.Attributes.ContainsKey("bim_scaling"))
                {
                    // Scaling and origin are applied separately. If the origin write fails, the
                    // scaling set here has already been saved.
                    var scalingModifier = _dataSource.GetModifier();
                    scalingModifier.EditObject(pointCloudModelPartObject)
                        .SetAttribute("bim_scaling", 1.0);
                    scalingModifier.Apply();
                }

                if (!pointCloudModelPartObject.Attributes.ContainsKey("virtualOrigin"))
                {
                    // The origin is stored as a JSON string made by Json.NET from a VirtualOrigin
                    // with X, Y and Z set to zero, not as a structured value.
                    var originModifier = _dataSource.GetModifier();
                    originModifier.EditObject(pointCloudModelPartObject)
                        .SetAttribute("virtualOrigin", JsonConvert.SerializeObject(new VirtualOrigin
                        {
                            X = 0,
                            Y = 0,
                            Z = 0
                        }));
                    originModifier.Apply();
                }
            }
        }
    }
}
