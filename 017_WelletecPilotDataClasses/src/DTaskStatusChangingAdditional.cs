using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Нельзя переименовывать, тк сериализованный объект уже лежит в базе.
    /// </summary>
    [ProtoContract]
    public class DTaskStatusChangingAdditional
    {
        /// <summary>
        /// Status kept as a raw int so stored records need no shared enum to be read back.
        /// </summary>
        [ProtoMember(1)] public int TaskStatus { get; set; }
    }
}
