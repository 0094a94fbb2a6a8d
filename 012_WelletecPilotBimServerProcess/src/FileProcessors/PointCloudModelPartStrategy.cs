/*
 * Model part strategy for point clouds. Parts get the type bim_modelPart_pointCloud and no extra
 * attributes, unlike IFC parts, which record the source file's MD5.
 */
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal class PointCloudModelPartStrategy : IModelPartStrategy
    {
        public INType ModelPartType { get; }

        public PointCloudModelPartStrategy(IDataSource storage)
        {
            ModelPartType = storage.GetType("bim_modelPart_pointCloud");
        }

        public void FillAttributes(IObjectChangeBuilder modelPartBuilder, IFileChangeInfo fileInfo)
        {
        }
    }
}
