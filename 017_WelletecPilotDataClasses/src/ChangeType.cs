using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Тип изменений в правиле задания оповещений
    /// </summary>
    [ProtoContract]
    public enum ChangeType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 matches no named change type.
        /// </summary>
        Create = 1,
        Update = 2,
        Delete = 3
    }
}
