using System;

namespace Welletec.Pilot.BimConverters.Core
{
    /// <summary>
    /// The object that holds the BIM server settings in the Pilot database, and the prefix of its
    /// attributes that name the processing command for a file extension (FILE_EXT_ifc and so on).
    /// </summary>
    public static class BimGlobalSettings
    {
        public static readonly Guid SettingsObjectId = Guid.Parse("45E06BFC-C1C2-44AD-A89C-00B82E9EFC92");

        public const string FileSettingsAttributePrefix = "FILE_EXT_";
    }
}
