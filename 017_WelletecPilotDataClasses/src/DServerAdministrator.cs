using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Запись владельца АИС
    /// </summary>
    [ProtoContract]
    public class DServerAdministrator : IAuthUser
    {
        /// <summary>
        /// Login, DisplayName and Sid start empty instead of null. UidDn, Email, Phone, AllowedIp
        /// and TimeZone stay null until they are set.
        /// </summary>
        public DServerAdministrator()
        {
            Login = string.Empty;
            DisplayName = string.Empty;
            Sid = string.Empty;
            Id = Guid.Empty;
        }

        /// <summary>
        /// Логин
        /// </summary>
        [ProtoMember(1)]
        public string Login { get; set; }

        /// <summary>
        /// Отображаемое имя пользователя
        /// </summary>
        [ProtoMember(2)]
        public string DisplayName { get; set; }

        /// <summary>
        /// SID пользователя из Active Directory
        /// </summary>
        [ProtoMember(3)]
        public string Sid { get; set; }

        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        [ProtoMember(4)]
        public Guid Id { get; set; }

        /// <summary>
        /// Уникальный идентификатор пользователя, который совпадает со значением аттрибута в Active Directory
        /// </summary>
        [ProtoMember(5)]
        public string UidDn { get; set; }

        /// <summary>
        /// Электронная почта
        /// </summary>
        [ProtoMember(6)]
        public string Email { get; set; }

        /// <summary>
        /// Номер телефона
        /// </summary>
        [ProtoMember(7)]
        public string Phone { get; set; }

        /// <summary>
        /// Разрешенный IP-Адрес
        /// </summary>
        [ProtoMember(8)]
        public string AllowedIp { get; set; }

        /// <summary>
        /// Часовой пояс
        /// </summary>
        [ProtoMember(9)]
        public string TimeZone { get; set; }

        /// <summary>
        /// Наличие доступа
        /// </summary>
        [ProtoMember(10)]
        public AdminAccess Access { get; set; }

        /// <summary>
        /// Copies each serialized member, so a member added to the class must also be added here or
        /// clones will lose it. Equals is not overridden, so a clone is not equal to its source.
        /// </summary>
        public DServerAdministrator Clone()
        {
            var clone = new DServerAdministrator
            {
                Login = Login,
                DisplayName = DisplayName,
                Sid = Sid,
                Id = Id,
                UidDn = UidDn,
                Email = Email,
                Phone = Phone,
                AllowedIp = AllowedIp,
                TimeZone = TimeZone,
                Access = Access
            };

            return clone;
        }
    }
}
