using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Changeset data source
    /// </summary>
    [ProtoContract]
    public enum ChangesetDataSource
    {
        /// <summary>
        /// Native data
        /// </summary>
        Native = 0,
        /// <summary>
        /// Imported data
        /// </summary>
        Imported = 1,
        /// <summary>
        /// Names the client core uses for native data (made in this client) and imported data
        /// </summary>
        Local = Native,
        User = Native,
        LocalStorage = Native,
        Import = Imported
    }
}
