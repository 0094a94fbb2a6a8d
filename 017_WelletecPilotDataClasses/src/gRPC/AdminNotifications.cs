/*
 * Protobuf contracts for the admin notification stream. A subscribe request lists the wanted
 * topics, and each DAdminNotificationItem envelope has one optional property per payload: a
 * heartbeat or one kind of change. Most change messages name a database and carry its changeset.
 * Others describe an indexing, session or license-consumption update. Reservations and licenses
 * use empty messages that carry no detail beyond the fact that something changed.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses.gRPC
{
    #region Admin stream

    [ProtoContract]
    public sealed class DAdminNotificationSubscribeRequest
    {
        /// <summary>
        /// Set to an empty list, so a newly built request has no topics instead of a null list.
        /// </summary>
        [ProtoMember(1)]
        public List<DAdminNotificationTopic> Topics { get; set; } = new List<DAdminNotificationTopic>();
    }

    /// <summary>
    /// Envelope with one reference-typed property per payload. Nothing in the class stops more than
    /// one from being set, so readers test each property for null.
    /// </summary>
    [ProtoContract]
    public sealed class DAdminNotificationItem
    {
        /// <summary>
        /// Tags 1 to 10 fix each payload's field number on the wire. Renumbering or reusing a tag
        /// breaks decoding between peers built with different numbers.
        /// </summary>
        [ProtoMember(1)]
        public DStreamHeartbeat Heartbeat { get; set; }

        [ProtoMember(2)]
        public DatabaseChangeset Databases { get; set; }

        [ProtoMember(3)]
        public DPersonChangedMessage People { get; set; }

        [ProtoMember(4)]
        public DOrganisationUnitChangedMessage OrganisationUnits { get; set; }

        [ProtoMember(5)]
        public DMetadataChangedMessage Metadata { get; set; }

        [ProtoMember(6)]
        public DReservationsChangedMessage Reservations { get; set; }

        [ProtoMember(7)]
        public DIndexingStateChangedMessage IndexingStates { get; set; }

        [ProtoMember(8)]
        public DActiveSessionChangedMessage ActiveSessions { get; set; }

        [ProtoMember(9)]
        public DLicenseConsumptionChangedMessage LicenseConsumptions { get; set; }

        [ProtoMember(10)]
        public DLicenseChangedMessage Licenses { get; set; }
    }

    #endregion
}

namespace Welletec.Pilot.DataClasses.gRPC
{

    #region Admin notification messages

    [ProtoContract]
    public sealed class DIndexingStateChangedMessage
    {
        /// <summary>
        /// Название базы данных. Пустая строка или null — для глобального сообщения (например, LibreOffice).
        /// </summary>
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Процент проиндексированности базы данных. Для глобального сообщения — 0.
        /// </summary>
        [ProtoMember(2)]
        public int Percent { get; set; }
    }

    /// <summary>
    /// Has no members, so it encodes to zero bytes. Its presence in the envelope's Reservations
    /// property is the whole signal.
    /// </summary>
    [ProtoContract]
    public sealed class DReservationsChangedMessage
    {
        // Пустое сообщение — любое изменение резервов
    }

    [ProtoContract]
    public sealed class DActiveSessionChangedMessage
    {
        /// <summary>
        /// Секция (сессия) с изменениями.
        /// </summary>
        [ProtoMember(1)]
        public DActiveClientSession Session { get; set; }

        /// <summary>
        /// Sent beside Session at tag 1, so the receiver gets the session and how it changed in the
        /// same message.
        /// </summary>
        [ProtoMember(2)]
        public DActiveSessionChangeKind ChangeKind { get; set; }
    }

    /// <summary>
    /// Carries the recalculated count for one license type of one license. A receiver can replace
    /// its stored figure with ConsumedCount instead of applying a delta.
    /// </summary>
    [ProtoContract]
    public sealed class DLicenseConsumptionChangedMessage
    {
        /// <summary>
        /// Идентификатор лицензии, потребление которой изменилось.
        /// </summary>
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }

        /// <summary>
        /// Тип лицензии, для которого пересчитано потребление.
        /// </summary>
        [ProtoMember(2)]
        public int LicenseType { get; set; }

        /// <summary>
        /// Актуальное количество занятых лиц.
        /// </summary>
        [ProtoMember(3)]
        public int ConsumedCount { get; set; }
    }

    /// <summary>
    /// Empty like the reservations message; only being present in the envelope means anything.
    /// </summary>
    [ProtoContract]
    public sealed class DLicenseChangedMessage
    {
        // Пустое сообщение — лицензии загружены или удалены
    }

    /// <summary>
    /// This message and the two below each pair a changeset with the database it belongs to, so one
    /// stream can carry changes for several databases.
    /// </summary>
    [ProtoContract]
    public sealed class DPersonChangedMessage
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public PersonChangeset Changeset { get; set; }
    }

    [ProtoContract]
    public sealed class DOrganisationUnitChangedMessage
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public OrganisationUnitChangeset Changeset { get; set; }
    }

    [ProtoContract]
    public sealed class DMetadataChangedMessage
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }

        [ProtoMember(2)]
        public DMetadataChangeset Changeset { get; set; }
    }

    #endregion
}
