using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Нельзя переименовывать, тк сериализованный объект уже лежит в базе.
    /// </summary>
    [ProtoContract]
    public class DAccessChangingActionAdditional
    {
         /// <summary>
         /// Which org unit got which access level, and whether it is inherited.
         /// </summary>
         [ProtoMember(1)] public int OrgUnitId { get; set; }
         [ProtoMember(2)] public AccessLevel AccessLevel { get; set; }
         [ProtoMember(3)] public bool IsInheritable { get; set; }
    }
}
