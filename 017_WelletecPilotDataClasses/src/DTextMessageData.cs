/*
 * Protobuf body of a text message with its attachments, acting as its own DTO.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DTextMessageData : INTextMessageData, IProvideDto<DTextMessageData>
    {
        /// <summary>
        /// Attachments starts empty, never null, on a new instance.
        /// </summary>
        public DTextMessageData()
        {
            Attachments = new List<DChatRelation>();
        }

        [ProtoMember(1)] public string Text { get; set; }

        [ProtoMember(2)] public List<DChatRelation> Attachments { get; set; }

        [ProtoMember(3)] public string ThirdPartyInfo { get; set; }
        [ProtoMember(4)] public bool IsReadOnly { get; set; }

        /// <summary>
        /// Nullable so an unset value stays distinct from false.
        /// </summary>
        [ProtoMember(5)] public bool? IsMarkdown { get; set; }

        /// <summary>
        /// Explicit implementation returns this instance itself.
        /// </summary>
        DTextMessageData IProvideDto<DTextMessageData>.Dto => this;
    }
}
