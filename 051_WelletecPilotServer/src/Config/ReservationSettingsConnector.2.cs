/*
 * Keeps an in-memory list of reservations loaded from the reservation settings store, and writes
 * the whole list back after each successful change. InitializeAsync has to run before any other
 * member, because the list stays null until then. Each mutator edits the list or its objects in
 * place and then saves the full list. OnReservationChanged throws the in-memory copy away and
 * re-reads the store. The class takes no locks, and its Get methods hand out either the live list
 * or lazy queries over it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC;
using log4net;
using Welletec.Pilot.Transport;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsConnector : IReservationSettingsConnector, IReservationSettingsChangedListener, IStartupInitializable, IDisposable
    {
        private readonly IReservationSettingsDb _db;

        /// <summary>
        /// Null until InitializeAsync runs, and replaced wholesale by OnReservationChanged.
        /// </summary>
        private List<DReservation> _reservations;

        public ReservationSettingsConnector(IReservationSettingsDb reservationSettingsDb)
        {
            _db = reservationSettingsDb;
        }

        public Task InitializeAsync()
        {
            _reservations = Deserialize();
            return Task.CompletedTask;
        }

        public void InsertOrUpdate(DReservation reservation)
        {
            // Looks for an existing entry by DReservation.Equals. A match is then overwritten
            // field by field rather than replaced, so it keeps its own Id.
            var currentReservation = _reservations.FirstOrDefault(r => r.Equals(reservation));
            // Collects the other reservations for the same database, license and product that
            // share at least one org unit with the incoming one. For example, existing units {3,5}
            // and incoming units {5,7} clash on 5.
            var sameAndMore = _reservations.Where(x => x.DatabaseId == reservation.DatabaseId
                && x.LicenseId == reservation.LicenseId
                && x.ProductId == reservation.ProductId
                && !x.Equals(reservation)
                && x.OrganisationUnitIds.Intersect(reservation.OrganisationUnitIds).Any()).ToList();

            // A clash aborts the call before the list is touched or saved.
            if (sameAndMore.Any())
            {
                throw new PilotServerException("Duplicated org unit in reservations " + string.Join(", ", sameAndMore.Select(x => x.Id)));
            }

            if (currentReservation != null)
            {
                currentReservation.Amount = reservation.Amount;
                currentReservation.DatabaseId = reservation.DatabaseId;
                currentReservation.LicenseId = reservation.LicenseId;
                currentReservation.ProductId = reservation.ProductId;
                // The incoming unit collection is assigned by reference, so later edits to either
                // object affect both.
                currentReservation.OrganisationUnitIds = reservation.OrganisationUnitIds;
                currentReservation.OrganisationUnitTitle = reservation.OrganisationUnitTitle;
                currentReservation.IsLastLeaf = reservation.IsLastLeaf;
            }
            else
            {
                _reservations.Add(reservation);
            }
    
            Serialize(_reservations);
        }

        /// <summary>
        /// RemoveAll drops every match; the list is saved even when nothing matched.
        /// </summary>
        public void DeleteByDatabaseId(Guid databaseId)
        {
            _reservations.RemoveAll(r => r.DatabaseId.Equals(databaseId));
            Serialize(_reservations);
        }

        public void DeleteByLicense(Guid licenseId)
        {
            _reservations.RemoveAll(r => r.LicenseId.Equals(licenseId));
            Serialize(_reservations);
        }

        public void DeleteByOrgUnit(Guid databaseId, int orgUnitId)
        {
            // This query is lazy. It is enumerated only in the loop below, after RemoveAll has
            // run, so it never visits the entries just removed.
            var databaseReservations = _reservations.Where(r => r.DatabaseId.Equals(databaseId));
            // Reservations whose only unit is orgUnitId are removed entirely. The loop below
            // strips that unit from any others: {4} is removed, while {4,9} becomes {9}.
            _reservations.RemoveAll(r => r.DatabaseId.Equals(databaseId) && r.OrganisationUnitIds.SequenceEqual(new[] { orgUnitId }));
            
            var sameUnits = databaseReservations.Where(r => r.DatabaseId.Equals(databaseId) && r.OrganisationUnitIds.Contains(orgUnitId));
            foreach (var dReservation in sameUnits)
            {
                dReservation.OrganisationUnitIds.Remove(orgUnitId);
            }

            Serialize(_reservations);
        }

        public void MoveToNewLicense(Guid licenseId, Guid newLicenseId)
        {
            var reservations = _reservations.Where(x => x.LicenseId == licenseId);
            // Only fields of the reservation objects change here, not the list itself, so
            // enumerating the lazy query while editing is fine.
            foreach (var dReservation in reservations)
            {
                dReservation.LicenseId = newLicenseId;
            }

            Serialize(_reservations);
        }

        public void DeleteById(Guid id)
        {
            _reservations.RemoveAll(r => r.Id == id);
            Serialize(_reservations);
        }

        /// <summary>
        /// Sums Amount per requested product for one license. A product with no reservations maps
        /// to 0, and a repeated product id makes Dictionary.Add throw. Example: amounts 2 and 3 for
        /// product 1 give {1: 5}.
        /// </summary>
        public Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products, Guid licenseId)
        {
            var res = new Dictionary<int, int>();

            foreach (var product in products)
            {
                var sum = _reservations.Where(r => r.ProductId == product && r.LicenseId == licenseId).Sum(r => r.Amount);
                res.Add(product, sum);
            }

            return res;
        }

        public IReadOnlyList<DReservation> Get()
        {
            // Returns the live list, not a copy.
            return _reservations;
        }

        public IEnumerable<DReservation> Get(Guid databaseId)
        {
            return _reservations.Where(r => r.DatabaseId.Equals(databaseId));
        }

        private void Serialize(List<DReservation> obj)
        {
            _db.Save(obj);
        }

        private List<DReservation> Deserialize()
        {
            return _db.Read();
        }

        public void OnReservationChanged()
        {
            // Replaces the list with a fresh read, so objects handed out earlier are no longer
            // part of it.
            _reservations = Deserialize();
        }

        public IEnumerable<DReservation> Get(Guid databaseId, int productId)
        {
            return _reservations.Where(x => x.DatabaseId == databaseId && x.ProductId == productId);
        }

        public void Dispose()
        {

        }
    }
}
