/*
 * Resolves an INType and its INAttribute either from an XmlNode or from a type name or external
 * name string.
 */
using System.Xml;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.ProjectImport
{
    public interface IImportTypesHelper
    {
        INType GetNType(XmlNode node);
        INType GetNType(string typeName);
        INAttribute GetAttrNType(XmlNode node, INType type);
        INAttribute GetAttrNType(string externalName, INType type);
    }
}
