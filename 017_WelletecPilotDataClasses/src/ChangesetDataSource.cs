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
        Imported = 1
    }
}
