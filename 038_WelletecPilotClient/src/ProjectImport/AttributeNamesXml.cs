namespace Welletec.Pilot.Client.ProjectImport
{
    /// <summary>
    /// Attribute names used in the project import XML. Enum names match the attribute names, so
    /// renaming a member changes the format that is read.
    /// </summary>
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
        IsCreateSnapshot,
        MessageText,
        MessageDate,
        TargetId,
        VersionId,
        CadesType,
        PublicKeyOid,
        Created,
        SignatureFileName,
        FileCreated,
        FileAccessed,
        FileModified,
        ShortSignId,
        // Read by the Enterprise import (070) where a package holds them; the GOST export
        // does not write them.
        SelectedMainFileVersionId,
        CopiedObjectId
    }
}
