/*
 * Declares remark changes: create one under a parent folder from an annotation, edit or delete by
 * id, and Apply.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360.Panorama
{
    public interface ICameraRemarksModifier
    {
        Task<IObjectBuilder> CreateRemark(IDataObject parent, string remarksFolderName, IType remarkType, XpsAnnotation annotation);
        IObjectBuilder EditRemark(Guid remarkId);
        void DeleteRemark(Guid remarkId);
        void Apply();
    }
}
