/*
 * Defines the protobuf-net message contracts exchanged over gRPC for chats, chat members,
 * messages, presence, message search, external tasks and RPC error details. Most types pair up as
 * a request and its response. List-valued properties start as empty lists, so a freshly built or
 * decoded instance holds an empty collection rather than null when no items were sent. Each
 * property's ProtoMember number is its wire tag, so those numbers, not the property names or
 * declaration order, must stay stable for peers to keep decoding each other's messages.
 */
#nullable enable

using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DChatsRequest
    {
        /// <summary>
        /// The two nullable dates bound a time window, and a null bound is not written at all,
        /// which keeps an omitted bound distinct from any real date such as DateTime.MinValue.
        /// </summary>
        [ProtoMember(1)]
        public DateTime? FromServerDate { get; set; }

        [ProtoMember(2)]
        public DateTime? ToServerDate { get; set; }

        /// <summary>
        /// A plain int that the sender left unset reads back as 0, indistinguishable from an
        /// explicit zero.
        /// </summary>
        [ProtoMember(3)]
        public int MaxCount { get; set; }

        [ProtoMember(4)]
        public bool IncludeObjectRelated { get; set; }
    }

    [ProtoContract]
    public sealed class DChatsResponse
    {
        [ProtoMember(1)]
        public List<NotifiableDChatInfo> Chats { get; set; } = new List<NotifiableDChatInfo>();
    }

    [ProtoContract]
    public sealed class DChatRequest
    {
        [ProtoMember(1)]
        public Guid ChatId { get; set; }
    }

    [ProtoContract]
    public sealed class DRelatedChatsRequest
    {
        [ProtoMember(1)]
        public Guid ObjectId { get; set; }

        [ProtoMember(2)]
        public ChatRelationType RelationType { get; set; }
    }

    [ProtoContract]
    public sealed class DPersonalChatRequest
    {
        [ProtoMember(1)]
        public int PersonId { get; set; }
    }

    [ProtoContract]
    public sealed class DChatResponse
    {
        [ProtoMember(1)]
        public NotifiableDChatInfo Chat { get; set; }
    }

    [ProtoContract]
    public sealed class DChatMembersRequest
    {
        [ProtoMember(1)]
        public Guid ChatId { get; set; }

        /// <summary>
        /// Nullable, so a request can omit the timestamp entirely instead of sending a default
        /// date.
        /// </summary>
        [ProtoMember(2)]
        public DateTime? ChangedAfter { get; set; }
    }

    [ProtoContract]
    public sealed class DChatMembersResponse
    {
        [ProtoMember(1)]
        public List<DChatMember> Members { get; set; } = new List<DChatMember>();
    }

    [ProtoContract]
    public sealed class DMessagesRequest
    {
        [ProtoMember(1)]
        public Guid ChatId { get; set; }

        [ProtoMember(2)]
        public DateTime? FromServerDate { get; set; }

        [ProtoMember(3)]
        public DateTime? ToServerDate { get; set; }

        [ProtoMember(4)]
        public int MaxCount { get; set; }

        /// <summary>
        /// An absent bool decodes as false, so a sender that never sets Ascending produces the same
        /// request as one that sets it to false.
        /// </summary>
        [ProtoMember(5)]
        public bool Ascending { get; set; }
    }

    [ProtoContract]
    public sealed class DMessagesResponse
    {
        [ProtoMember(1)]
        public List<DMessage> Messages { get; set; } = new List<DMessage>();
    }

    [ProtoContract]
    public sealed class DMessagesWithAttachmentsRequest
    {
        [ProtoMember(1)]
        public Guid ChatId { get; set; }

        [ProtoMember(2)]
        public DateTime? FromServerDate { get; set; }

        [ProtoMember(3)]
        public DateTime? ToServerDate { get; set; }

        [ProtoMember(4)]
        public int MaxCount { get; set; }
    }

    [ProtoContract]
    public sealed class DMessageRequest
    {
        [ProtoMember(1)]
        public Guid MessageId { get; set; }
    }

    [ProtoContract]
    public sealed class DChatCreationMessageRequest
    {
        [ProtoMember(1)]
        public Guid ChatId { get; set; }
    }

    [ProtoContract]
    public sealed class DThirdPartyMessageRequest
    {
        [ProtoMember(1)]
        public string? ThirdPartyInfo { get; set; }
    }

    [ProtoContract]
    public sealed class DMessageResponse
    {
        [ProtoMember(1)]
        public DMessage Message { get; set; }
    }

    [ProtoContract]
    public sealed class DMessageEvent
    {
        /// <summary>
        /// One event type carries every DMessageEventKind: messages, typing, people going online or
        /// offline, and synchronisation. Kind tells the reader which of these the event is.
        /// </summary>
        [ProtoMember(1)]
        public DMessageEventKind Kind { get; set; }

        [ProtoMember(2)]
        public List<NotifiableDMessage> Messages { get; set; } = new List<NotifiableDMessage>();

        [ProtoMember(3)]
        public Guid ChatId { get; set; }

        [ProtoMember(4)]
        public int PersonId { get; set; }

        [ProtoMember(5)]
        public DateTime? LastMessageDate { get; set; }

        /// <summary>
        /// Its counterparts on the request side are DMessagesSubscribeRequest.LastMessageDate and
        /// MaxMissedCount, which sit beside LastMessageDate here.
        /// </summary>
        [ProtoMember(6)]
        public bool TooManyMissedMessages { get; set; }
    }

    [ProtoContract]
    public sealed class DMessagesSubscribeRequest
    {
        [ProtoMember(1)]
        public DateTime? LastMessageDate { get; set; }

        [ProtoMember(2)]
        public int MaxMissedCount { get; set; }
    }

    [ProtoContract]
    public sealed class DOnlinePeopleRequest
    {
        [ProtoMember(1)]
        public List<int> PersonIds { get; set; } = new List<int>();
    }

    [ProtoContract]
    public sealed class DOnlinePeopleResponse
    {
        [ProtoMember(1)]
        public List<int> PersonIds { get; set; } = new List<int>();
    }

    [ProtoContract]
    public sealed class DMessagesSearchRequest
    {
        [ProtoMember(1)]
        public string SearchString { get; set; }

        [ProtoMember(2)]
        public List<Guid> ChatIds { get; set; } = new List<Guid>();

        [ProtoMember(3)]
        public int MaxCount { get; set; }

        /// <summary>
        /// Cursor and DMessagesSearchResponse.NextCursor are nullable strings. Paging state
        /// therefore travels as text rather than as a numeric offset, and a first request can leave
        /// Cursor null.
        /// </summary>
        [ProtoMember(4)]
        public string? Cursor { get; set; }
    }

    [ProtoContract]
    public sealed class DMessagesSearchResponse
    {
        [ProtoMember(1)]
        public List<Guid> MessageIds { get; set; } = new List<Guid>();

        /// <summary>
        /// TotalCount is its own long field rather than the length of MessageIds, so it can report
        /// a count larger than the single page returned.
        /// </summary>
        [ProtoMember(2)]
        public long TotalCount { get; set; }

        [ProtoMember(3)]
        public string? NextCursor { get; set; }
    }

    [ProtoContract]
    public sealed class DMessageSendRequest
    {
        [ProtoMember(1)]
        public DMessage Message { get; set; }
    }

    [ProtoContract]
    public sealed class DMessageSendResponse
    {
        [ProtoMember(1)]
        public DateTime ServerDate { get; set; }

        /// <summary>
        /// A single send can come back with several messages, so these travel as a list next to the
        /// server timestamp.
        /// </summary>
        [ProtoMember(2)]
        public List<DMessage> ResponseMessages { get; set; } = new List<DMessage>();
    }

    [ProtoContract]
    public sealed class DTypingSendRequest
    {
        [ProtoMember(1)]
        public Guid ChatId { get; set; }
    }

    [ProtoContract]
    public sealed class DExternalTaskCreateRequest
    {
        [ProtoMember(1)]
        public DExternalTask Task { get; set; }
    }

    [ProtoContract]
    public sealed class DExternalTaskUpdateRequest
    {
        [ProtoMember(1)]
        public DExternalTask Task { get; set; }
    }

    [ProtoContract]
    public sealed class DExternalTaskCancelRequest
    {
        [ProtoMember(1)]
        public Guid TaskId { get; set; }
    }

    [ProtoContract]
    public sealed class DExternalTaskRequest
    {
        [ProtoMember(1)]
        public Guid TaskId { get; set; }
    }

    [ProtoContract]
    public sealed class DExternalTaskResponse
    {
        [ProtoMember(1)]
        public DExternalTask Task { get; set; }
    }

    [ProtoContract]
    public sealed class DExternalTasksRequest
    {
        [ProtoMember(1)]
        public string? Type { get; set; }

        /// <summary>
        /// Nullable, so leaving out the initiator is distinct from sending person id 0.
        /// </summary>
        [ProtoMember(2)]
        public int? InitiatorId { get; set; }

        [ProtoMember(3)]
        public DateTime? DateCreatedFrom { get; set; }

        [ProtoMember(4)]
        public DateTime? DateCreatedTo { get; set; }

        /// <summary>
        /// Limit and Offset give offset paging, unlike the cursor used for message search. For
        /// example, Limit = 50 with Offset = 100 asks for items 101 to 150 of the filtered set.
        /// </summary>
        [ProtoMember(5)]
        public int Limit { get; set; }

        [ProtoMember(6)]
        public int Offset { get; set; }
    }

    [ProtoContract]
    public sealed class DGroupExternalTasksRequest
    {
        [ProtoMember(1)]
        public Guid GroupId { get; set; }

        [ProtoMember(2)]
        public ExternalTaskState States { get; set; }
    }

    [ProtoContract]
    public sealed class DExternalTasksResponse
    {
        [ProtoMember(1)]
        public List<DExternalTask> Tasks { get; set; } = new List<DExternalTask>();
    }

    /// <summary>
    /// The status carries a numeric Code, an optional text Message and a list of Details. Each
    /// detail is a type URL paired with raw bytes, mirroring the shape of gRPC's standard rich
    /// error status.
    /// </summary>
    [ProtoContract]
    public sealed class DRpcStatus
    {
        [ProtoMember(1)]
        public int Code { get; set; }

        [ProtoMember(2)]
        public string? Message { get; set; }

        [ProtoMember(3)]
        public List<DRpcAny> Details { get; set; } = new List<DRpcAny>();
    }

    [ProtoContract]
    public sealed class DRpcAny
    {
        [ProtoMember(1)]
        public string? TypeUrl { get; set; }

        /// <summary>
        /// These bytes are a separately encoded message, and a reader has to inspect TypeUrl to
        /// choose how to decode them.
        /// </summary>
        [ProtoMember(2)]
        public byte[]? Value { get; set; }
    }

    [ProtoContract]
    public sealed class DRpcErrorInfo
    {
        [ProtoMember(1)]
        public string? Reason { get; set; }

        [ProtoMember(2)]
        public string? Domain { get; set; }

        [ProtoMember(3)]
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }

    [ProtoContract]
    public sealed class DStreamHeartbeat
    {
        /// <summary>
        /// The interval is in seconds, and it reads as 0 when the sender left it unset.
        /// </summary>
        [ProtoMember(1)]
        public int IntervalSeconds { get; set; }
    }
}
