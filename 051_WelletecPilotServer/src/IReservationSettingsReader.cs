/*
 * Contract for storing product reservations per database and organisation unit: insert or update,
 * delete by database or unit, sum amounts per product, and list reservations for one database and
 * product.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.Server
{
    public interface IReservationSettingsReader
    {
        void InsertOrUpdate(DReservation reservation);
        void DeleteByDatabaseId(Guid databaseId);
        void DeleteByOrgUnitId(Guid databaseId, int orgUnitId, int? productId);
        Dictionary<int, int> GetAmountForProducts(IEnumerable<int> products);
        IEnumerable<DReservation> Get(Guid databaseId, int productId);
    }
}
