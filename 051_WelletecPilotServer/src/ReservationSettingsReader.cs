/*
 * Keeps product reservations in an in-memory list loaded from an XML file when constructed, and
 * rewrites the whole file after every insert, update or delete. Reads are answered from the list,
 * never from the file. The class takes no locks of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using log4net;

namespace Welletec.Pilot.Server
{
    public class ReservationSettingsReader : IReservationSettingsReader
    {
        private readonly List<DReservation> _reservations;
        private readonly string _filename;
        private readonly ILog _log = LogManager.GetLogger(typeof(ReservationSettingsReader));

        public ReservationSettingsReader(string filename)
        {
            _filename = filename;
            _reservations = Deserialize();
        }

        /// <summary>
        /// Exposes the live list, so changes made through it reach the file only when a write
        /// method next runs.
        /// </summary>
        public List<DReservation> Reservations => _reservations;

        public void InsertOrUpdate(DReservation reservation)
        {
            // Matching relies on DReservation.Equals, and on a match only Amount and
            // OrganisationUnitTitle are copied onto the stored entry, which keeps its place in the
            // list.
            var rsv = _reservations.FirstOrDefault(r => r.Equals(reservation));
            if (rsv != null)
            {
                rsv.Amount = reservation.Amount;
                rsv.OrganisationUnitTitle = reservation.OrganisationUnitTitle;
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

        public void DeleteByOrgUnitId(Guid databaseId, int orgUnitId, int? productId)
        {
            // A null productId removes the unit's reservations for every product in that database.
            _reservations.RemoveAll(r =>
                r.DatabaseId.Equals(databaseId) && r.OrganisationUnitId == orgUnitId &&
                (productId == null || r.ProductId == productId));

            Serialize(_reservations);
        }


        public Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products)
        {
            var result = new Dictionary<int, int>();
            foreach (var product in products)
            {
                // Example: reservations for product 5 with amounts 3 and 4 give 5 mapped to 7, and
                // a product with none maps to 0. A product listed twice makes Add throw.
                var sum = _reservations.Where(r => r.ProductId == product).Sum(r => r.Amount);
                result.Add(product, sum);
            }

            return result;
        }

        public IEnumerable<DReservation> Get(Guid databaseId, int productId)
        {
            // Returns a deferred query over the live list, evaluated only when enumerated, so it
            // sees later changes.
            return _reservations.Where(r => r.DatabaseId.Equals(databaseId) && r.ProductId == productId);
        }

        private void Serialize(List<DReservation> obj)
        {
            var xmlizer = new XmlSerializer(typeof(List<DReservation>));
            // File.Create truncates any existing file before the new content is written.
            using (var fs = File.Create(_filename))
            {
                xmlizer.Serialize(fs, obj);
            }
        }

        private List<DReservation> Deserialize()
        {
            // A missing file means there are no reservations yet.
            if (!File.Exists(_filename)) return new List<DReservation>();

            var xmlizer = new XmlSerializer(typeof(List<DReservation>));
            try
            {
                using (var reader = new StreamReader(_filename))
                {
                    return (List<DReservation>)xmlizer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                _log.Error(MethodBase.GetCurrentMethod(), ex);
                // A file that fails to deserialize is logged and deleted, so the reader starts
                // empty and the next write creates a fresh file.
                File.Delete(_filename);
            }

            return new List<DReservation>();
        }
    }
}
