/*
 * Computes a data object's access level and checks it against a required level. It also decides
 * whether an attribute may be changed and whether a transition is available for the given
 * attribute values.
 */
using System.Collections.Generic;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Security
{
    public interface ISecurityService
    {
        AccessLevel CalcAccess(IDataObject dataObject);

        bool HasAccess(IDataObject dataObject, AccessLevel level);

        bool CanChangeAttribute(string attributeName, IDataObject dataObject);

        bool IsTransitionAvailable(ITransition transition, IDictionary<string, object> attributes);
    }
}
