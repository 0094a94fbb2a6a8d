using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// A reservation of licence seats as the reservations list shows it: the database, licence and
    /// product, the seats, and the departments or positions they are kept for.
    /// </summary>
    public class ReservationSettingsItem
    {
        public ReservationSettingsItem(DReservation reservation, string databaseName)
        {
            Id = reservation.Id;
            DatabaseId = reservation.DatabaseId;
            DatabaseName = databaseName;
            LicenseId = reservation.LicenseId;
            ProductId = reservation.ProductId;
            Amount = reservation.Amount;
            IsPositions = reservation.IsLastLeaf;
            OrganisationUnitTitle = reservation.OrganisationUnitTitle;
            OrgStructureNodes = new ReservationOrgStructureNodes(reservation.OrganisationUnitIds ?? new List<int> { reservation.OrganisationUnitId });
        }

        public Guid Id { get; }

        public Guid DatabaseId { get; }

        public string DatabaseName { get; }

        public Guid LicenseId { get; }

        public int ProductId { get; }

        public int Amount { get; }

        /// <summary>
        /// The seats are kept for positions; else for departments.
        /// </summary>
        public bool IsPositions { get; }

        public string OrganisationUnitTitle { get; }

        public ReservationOrgStructureNodes OrgStructureNodes { get; }
    }

    /// <summary>
    /// The organisation units a reservation keeps seats for.
    /// </summary>
    public class ReservationOrgStructureNodes
    {
        public ReservationOrgStructureNodes(IReadOnlyList<int> ids)
        {
            Ids = ids;
        }

        public IReadOnlyList<int> Ids { get; }
    }
}
