using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Нельзя переименовывать, тк сериализованный объект уже лежит в базе.
    /// </summary>
    [ProtoContract]
    public class DAuthenticationErrorAdditional
    {
        /// <summary>
        /// Keeps the login that was tried, since a failed attempt may have no person to point to.
        /// </summary>
        [ProtoMember(1)] public string Login { get; set; }
    }
}
