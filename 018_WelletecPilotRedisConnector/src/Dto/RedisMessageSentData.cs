using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    /// <summary>
    /// Класс, при помощи которого отправляются сообщения с сервера.
    /// </summary>
    [ProtoContract]
    public class RedisMessageSentData
    {
        /// <summary>
        /// Protobuf field numbers are the wire contract between nodes, so they must not be
        /// renumbered.
        /// </summary>
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public DMessage Message { get; set; }

        /// <summary>
        /// Ключ - id пользователя
        /// Bool - false - пользователь еще в списке получателей, но не ответил подтверждением о получении. В этом случае с клиента еще можно отменить отправку
        ///        true - пользователь принял сообщение и ответил подтверждением
        /// </summary>
        [ProtoMember(3)]
        public Dictionary<int, bool> Members { get; set; }

        /// <summary>
        /// The parameterless constructor is there for deserialization. Members must be filled in by
        /// the sender.
        /// </summary>
        public RedisMessageSentData() { }
    }
}
