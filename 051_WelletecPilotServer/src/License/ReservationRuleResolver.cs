/*
 * Finds reservation rules for a position in a database's organisation tree. It loads the
 * database's reservations and first takes those that list the position itself. If none do, it
 * walks up the parent chain in database.OrganisationUnits until it reaches a unit that some
 * reservation lists. GetRule returns one rule for one product, and GetRules returns every rule at
 * the first matching level across all products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.Config;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;

namespace Welletec.Pilot.Server.License
{
    class ReservationRuleResolver : IReservationRuleResolver
    {
        private readonly IReservationSettingsConnector _reservationSettingsConnector;

        public ReservationRuleResolver(IReservationSettingsConnector reservationSettingsConnector)
        {
            _reservationSettingsConnector = reservationSettingsConnector;
        }
        /// <summary>
        /// Находит правило резервирования для указанной позиции сотрудника. В зависимости от того, заполнен ли параметр
        /// productId, могут вернуться разные правила для системы (если не указан) или только для определенного продукта (если указан).
        /// </summary>
        public ReservationRule GetRule(IDatabase database, int productId, int personPosition)
        {
            // A null database yields no rule instead of an exception.
            if (database == null) return null;

            var databaseId = database.DatabaseId;
            var allReservations = _reservationSettingsConnector.Get(databaseId, productId).ToList();

            // With no reservations at all, the tree is not walked.
            if (allReservations.Count > 0)
            {
                var orgUnitRules = FindPositionRules(personPosition, allReservations, databaseId, productId);
                // When several reservations list the position directly, only the first one is
                // used.
                if (orgUnitRules.Any())
                    return orgUnitRules.First();

                // If the walk up the tree finds nothing, FirstOrDefault turns the empty list into
                // null.
                return FindOrgUnitRule(personPosition, allReservations, database.OrganisationUnits, databaseId, productId).FirstOrDefault();
            }
            return null;
        }

        // Ищет текущее правило резервирования в подразделении, в котором работает текущая позиция 
        private List<ReservationRule> FindOrgUnitRule(int positionId, List<DReservation> reservations, IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, Guid dbId, int? productId = null)
        {
            // The recursion stops when an id is not a key in organisationUnits, for example the
            // parent of the root, and then returns an empty list.
            if (!organisationUnits.TryGetValue(positionId, out var position))
                return new List<ReservationRule>();

            // Each call checks the parent of the current unit, because the unit itself was already
            // checked. Example: position 42 has parent 10, unit 10 has parent 3, and a reservation
            // lists only 3. The first call checks 10 and finds nothing. It recurses with 10,
            // checks 3, and returns that reservation as a rule.
            var orgUnitReservations = reservations
                .Where(r => r.OrganisationUnitIds.Contains(position.ParentId) && (!productId.HasValue || r.ProductId == productId.Value))
                .ToList();
            if (!orgUnitReservations.Any())
                return FindOrgUnitRule(position.ParentId, reservations, organisationUnits, dbId, productId);

            var result = new List<ReservationRule>();
            foreach (var rule in orgUnitReservations)
            {
                // Every reservation at the matching level becomes a rule, so one unit can yield
                // several rules, for example one per product.
                result.Add(new ReservationRule(dbId, rule.Amount, rule.ProductId, rule.LicenseId, rule.Id));
            }
            return result;
        }

        /// <summary>
        /// Возвращает правило списка правил для указанной базы и должности пользователя. 
        /// Поиск осуществляется по продуктам.
        /// </summary>
        /// <param name="database">База данных</param>
        /// <param name="position">Должность</param>
        public List<ReservationRule> GetRules(IDatabase database, int position)
        {
            // No product is passed here, so reservations for all products are loaded. Unlike
            // GetRule, this method needs a non-null database.
            var allReservations = _reservationSettingsConnector.Get(database.DatabaseId).ToList();
            if (allReservations.Count > 0)
            {
                var rules = FindPositionRules(position, allReservations, database.DatabaseId);
                if (rules.Any())
                    return rules;
                return FindOrgUnitRule(position, allReservations, database.OrganisationUnits, database.DatabaseId);

            }
            return new List<ReservationRule>();
        }

        /// <summary>
        /// A null productId keeps reservations for every product, and a value keeps only that
        /// product.
        /// </summary>
        private List<ReservationRule> FindPositionRules(int position, List<DReservation> allReservations, Guid dataBaseId, int? productId = null)
        {
            var reservations = new List<ReservationRule>();
            var rules = allReservations.Where(o => o.OrganisationUnitIds.Contains(position) && (!productId.HasValue || o.ProductId == productId.Value)).ToList();
            foreach (var rule in rules)
            {
                reservations.Add(new ReservationRule(dataBaseId, rule.Amount, rule.ProductId, rule.LicenseId, rule.Id));
            }

            return reservations;
        }
    }
}
