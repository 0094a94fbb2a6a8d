/*
 * XML attribute names as enum members. Calling ToString on a member yields its identifier, such as
 * Id or ParentId.
 */
namespace Welletec.Pilot.Client.XmlParsingTools
{
    public enum AttributeNamesXml
    {
        Id,
        Name,
        ExternalName,
        TypeName,
        FileName,
        Type,
        Value,
        ShortCutId,
        IsHelperObject,
        ParentId,
        Organization,
        SnapshotReason,
        IsCreateSnapshot
    }
}
