/*
 * Keeps the server's reservations in an in-memory list loaded from an IReservationSettingsDb, and
 * writes the whole list back through it after every change. InitializeAsync must run first, since
 * the list is null until it loads. OnReservationChanged reloads the list later and replaces the
 * current one. Queries filter the live list without copying, and this class takes no locks. The
 * thread-safe classes in this document wrap it with one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsConnector : IReservationSettingsConnector
    {
        private readonly IReservationSettingsDb _db;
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
            // The existing entry is found with DReservation.Equals, so what counts as the same
            // reservation depends on that type.
            var reserve = _reservations.FirstOrDefault(r => r.Equals(reservation));
            // Before any change, the write is rejected if another reservation for the same
            // database, license and product shares an org unit id. For example, existing units
            // {1,2} and incoming {2,3} throw, naming the clashing reservation ids, and nothing is
            // saved.
            var orgUnit = _reservations.Where(x => x.DatabaseId == reservation.DatabaseId &&
                                                  x.LicenseId == reservation.LicenseId &&
                                                  x.ProductId == reservation.ProductId &&
                                                  !x.Equals(reservation) &&
                                                  x.OrganisationUnitIds.Intersect(reservation.OrganisationUnitIds).Any()).ToList();
            if (orgUnit.Any())
                throw new PilotServerException($"Duplicated org unit in reservations {string.Join(", ", orgUnit.Select(x => x.Id))}");

            if (reserve != null)
            {
                reserve.Amount = reservation.Amount;
                reserve.DatabaseId = reservation.DatabaseId;
                reserve.LicenseId = reservation.LicenseId;
                reserve.ProductId = reservation.ProductId;
                reserve.OrganisationUnitIds = reservation.OrganisationUnitIds;
                reserve.OrganisationUnitTitle = reservation.OrganisationUnitTitle;
                reserve.IsLastLeaf = reservation.IsLastLeaf;
            }
            else
            {
                _reservations.Add(reservation);
            }
            Serialize(_reservations);
        }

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
            // First drops reservations whose org unit list is exactly this one unit, then strips
            // the unit from reservations that list it among others: [7] is removed, and [7,8]
            // becomes [8].
            _reservations.RemoveAll(r => r.DatabaseId.Equals(databaseId) && r.OrganisationUnitIds.SequenceEqual(new[] { orgUnitId }));
            var list = _reservations.Where(r => r.DatabaseId.Equals(databaseId) && r.OrganisationUnitIds.Contains(orgUnitId));

            foreach (var reservation in list)
            {
                reservation.OrganisationUnitIds.Remove(orgUnitId) ;
            }
            Serialize(_reservations);
        }

        public void MoveToNewLicense(Guid licenseId, Guid newLicenseId)
        {
            var list = _reservations.Where(x => x.LicenseId == licenseId);
            foreach (var reservation in list)
            {
                reservation.LicenseId = newLicenseId;
            }
            Serialize(_reservations);
        }

        public void DeleteById(Guid id)
        {
            _reservations.RemoveAll(r => r.Id == id);
            Serialize(_reservations);
        }

        public Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products, Guid licenseId)
        {
            var result = new Dictionary<int, int>();
            // Each requested product gets the summed Amount of its reservations under the license,
            // or 0 when there are none; amounts 3 and 2 for product 5 give {5: 5}. A product
            // repeated in the input makes Dictionary.Add throw.
            foreach (var product in products)
            {
                var amountReserved = _reservations.Where(r => r.ProductId == product && r.LicenseId == licenseId).Sum(r => r.Amount);
                result.Add(product, amountReserved);
            }
            return result;
        }

        public IReadOnlyList<DReservation> Get()
        {
            // Returns the live list itself, so later edits show through to the caller.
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
