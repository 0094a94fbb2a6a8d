using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Нельзя переименовывать, тк сериализованный объект уже лежит в базе.
    /// </summary>
    [ProtoContract]
    public class DConsumedLicenseActionAdditional
    {
        /// <summary>
        /// Stored serialized inside DUserAction.AdditionalInfo, so tags and types must stay stable.
        /// </summary>
        [ProtoMember(1)] public int ConsumedCount { get; set; }

        /// <summary>
        /// Kept as int rather than an enum, so stored rows still read if license kinds change.
        /// </summary>
        [ProtoMember(2)] public int LicenseType { get; set; }

        [ProtoMember(3)] public Guid SessionId { get; set; }
    }
}
