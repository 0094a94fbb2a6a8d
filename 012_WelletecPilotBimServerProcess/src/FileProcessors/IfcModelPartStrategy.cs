/*
 * Tells the model part builder to create parts of type bim_modelPart. Each part is stamped, under
 * last_processed_ifc_md5, with the MD5 of the IFC file it was built from, written in the older
 * string form.
 */
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal class IfcModelPartStrategy : IModelPartStrategy
    {
        public INType ModelPartType { get; }

        public IfcModelPartStrategy(IDataSource storage)
        {
            ModelPartType = storage.GetType("bim_modelPart");
        }

        public void FillAttributes(IObjectChangeBuilder modelPartBuilder, IFileChangeInfo fileInfo)
        {
            modelPartBuilder
                .SetAttribute("last_processed_ifc_md5", fileInfo.IfcFile.Md5.ToOldMd5String());
        }
    }
}
