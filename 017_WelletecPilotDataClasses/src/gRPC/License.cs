/*
 * Protobuf contracts for managing licenses. They cover listing installed licenses with expiry and
 * corruption flags, uploading, replacing and deleting license files, and reading consumption per
 * license type together with the seats, leases, reservations and client sessions that hold them.
 * Uploads and replacements send raw bytes plus a file name in DLicense, and their responses return
 * a license Guid. License types are plain ints throughout, shared by products, usage summaries,
 * seat queries and the consumption message on the admin stream.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    #region License

    [ProtoContract]
    public sealed class DLicenseInformation
    {
        /// <summary>
        /// LicenseData is a separate reference member that the flags do not constrain, so readers
        /// null-check it whatever IsExpired and IsCorrupted say.
        /// </summary>
        [ProtoMember(1)]
        public bool IsExpired { get; set; }

        [ProtoMember(2)]
        public bool IsCorrupted { get; set; }

        [ProtoMember(3)]
        public DLicenseData LicenseData { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseData
    {
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }

        [ProtoMember(2)]
        public DOrganizationInfo OrganizationInfo { get; set; }

        /// <summary>
        /// Nullable, so a value that was never set stays null instead of reading as false.
        /// </summary>
        [ProtoMember(3)]
        public bool? NonCommercialUsage { get; set; }

        [ProtoMember(4)]
        public string Product { get; set; }

        [ProtoMember(5)]
        public string FileName { get; set; }

        [ProtoMember(6)]
        public DLicenseDetails License { get; set; }
    }

    [ProtoContract]
    public sealed class DOrganizationInfo
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public string Inn { get; set; }

        [ProtoMember(3)]
        public string Address { get; set; }

        [ProtoMember(4)]
        public string ContactInfo { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseDetails
    {
        [ProtoMember(1)]
        public DateTime ValidTo { get; set; }

        [ProtoMember(2)]
        public bool IsTrial { get; set; }

        [ProtoMember(3)]
        public bool IsTemporary { get; set; }

        [ProtoMember(4)]
        public List<DLicenseProduct> Products { get; set; } = new List<DLicenseProduct>();
    }

    [ProtoContract]
    public sealed class DLicenseProduct
    {
        /// <summary>
        /// The int type code here uses the same numbering as LicenseType in the usage, seat and
        /// consumption messages.
        /// </summary>
        [ProtoMember(1)]
        public int LicenseType { get; set; }

        [ProtoMember(2)]
        public string ProductName { get; set; }

        [ProtoMember(3)]
        public int Workplaces { get; set; }
    }

    [ProtoContract]
    public sealed class DLicensesInformationRequest
    {
        // Empty message
    }

    [ProtoContract]
    public sealed class DLicensesInformationResponse
    {
        [ProtoMember(1)]
        public List<DLicenseInformation> Licenses { get; set; } = new List<DLicenseInformation>();
    }

    /// <summary>
    /// Raw license bytes with their file name; upload and replace both embed this one type.
    /// </summary>
    [ProtoContract]
    public sealed class DLicense
    {
        [ProtoMember(1)]
        public byte[] Data { get; set; }

        [ProtoMember(2)]
        public string FileName { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseUploadRequest
    {
        [ProtoMember(1)]
        public DLicense License { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseUploadResponse
    {
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseReplaceRequest
    {
        [ProtoMember(1)]
        public DLicense License { get; set; }

        /// <summary>
        /// Replace names the old license by Guid, and the response reports the replacement's id in
        /// NewLicenseId.
        /// </summary>
        [ProtoMember(2)]
        public Guid LicenseIdToReplace { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseReplaceResponse
    {
        [ProtoMember(1)]
        public Guid NewLicenseId { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseDeleteRequest
    {
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }
    }

    /// <summary>
    /// Сводка потребления для одного типа лицензии.
    /// </summary>
    [ProtoContract]
    public sealed class DLicenseTypeUsage
    {
        /// <summary>
        /// Holds one type code with its consumed count; DLicenseUsageInformation keeps one entry
        /// per type in TypeUsage.
        /// </summary>
        [ProtoMember(1)]
        public int LicenseType { get; set; }

        [ProtoMember(2)]
        public int ConsumedCount { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseUsageInformation
    {
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }

        [ProtoMember(2)]
        public List<DLicenseTypeUsage> TypeUsage { get; set; } = new List<DLicenseTypeUsage>();
    }

    [ProtoContract]
    public sealed class DLicenseUsageRequest
    {
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseUsageResponse
    {
        [ProtoMember(1)]
        public DLicenseUsageInformation UsageInformation { get; set; }
    }

    /// <summary>
    /// Запрос занятых лиц по лицензии (опционально — конкретный тип WP/APL/VIEW).
    /// </summary>
    [ProtoContract]
    public sealed class DLicenseSeatsRequest
    {
        [ProtoMember(1)]
        public Guid LicenseId { get; set; }

        /// <summary>
        /// The summary calls the type optional, but this is a plain int: when it is not sent, it
        /// decodes as 0.
        /// </summary>
        [ProtoMember(2)]
        public int LicenseType { get; set; }
    }

    [ProtoContract]
    public sealed class DLicenseSeatsResponse
    {
        [ProtoMember(1)]
        public List<DLicenseSeat> Seats { get; set; } = new List<DLicenseSeat>();
    }

    /// <summary>
    /// Одна занятая лицензия = аренда + резерв Pilot с этой лицензией.
    /// Пользовательские клиентские сессии сопоставляются с резервом по <see cref="ReservationId"/>.
    /// </summary>
    [ProtoContract]
    public sealed class DLicenseSeat
    {
        /// <summary>
        /// Lease and reservation each have their own Guid, one per half of the pairing the summary
        /// describes.
        /// </summary>
        [ProtoMember(1)]
        public Guid LeaseId { get; set; }

        [ProtoMember(2)]
        public Guid ReservationId { get; set; }

        [ProtoMember(3)]
        public string Login { get; set; }

        [ProtoMember(4)]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Empty by default, so a seat with no matching sessions still carries a non-null list on a
        /// fresh object.
        /// </summary>
        [ProtoMember(5)]
        public List<DActiveClientSession> Sessions { get; set; } = new List<DActiveClientSession>();
    }

    #endregion
}
