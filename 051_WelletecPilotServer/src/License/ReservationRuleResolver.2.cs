/*
 * Finds the license reservation rules that apply to a person's position in a database.
 * Reservations come from the settings connector, and those that list the position itself take
 * precedence. When none do, the search climbs the organisation unit tree and stops at the first
 * ancestor that some reservation lists. GetRule narrows the search to one product and returns a
 * single rule or null. GetRules covers all products and returns every rule found at the winning
 * level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.Config;

namespace Welletec.Pilot.Server.License
{
    internal class ReservationRuleResolver : IReservationRuleResolver
    {
        private readonly IReservationSettingsConnector _reservationSettingsConnector;

        public ReservationRuleResolver(IReservationSettingsConnector reservationSettingsConnector)
        {
            _reservationSettingsConnector = reservationSettingsConnector;
        }

        public ReservationRule GetRule(IDatabase database, int productId, int personPosition)
        {
            // A null database yields no rule instead of an exception.
            if (database == null)
            {
                return null;
            }

            var dbId = database.DatabaseId;
            var allReservations = _reservationSettingsConnector.Get(dbId, productId).ToList();
            if (allReservations.Count > 0)
            {
                var rules = FindPositionRules(personPosition, allReservations, dbId, productId);

                // When several reservations match the position, the first one in connector order
                // wins.
                if (rules.Any())
                    return rules.First();

                return FindOrgUnitRule(personPosition, allReservations, database.OrganisationUnits, dbId, productId)
                    .FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Looks up positionId's unit and collects the reservations listing its parent, filtered by
        /// product when one is given. If none match, it recurses with the parent as the new id.
        /// Example: unit 7 has parent 3, 3 has parent 1, and a reservation lists 1. The first call
        /// finds nothing for 3, and the second call matches on 1. The unit itself is never checked
        /// here, because FindPositionRules already covered it.
        /// </summary>
        private List<ReservationRule> FindOrgUnitRule(int positionId, List<DReservation> reservations,
            IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, 
            Guid dbId, int? productId)
        {
            // The climb ends with an empty list once an id has no entry in the dictionary, for
            // example above the top unit.
            if (!organisationUnits.TryGetValue(positionId, out var position))
                return new List<ReservationRule>();
            
            var ruleReservation = reservations.Where(r =>
                    r.OrganisationUnitIds.Contains(position.ParentId) && (!productId.HasValue || r.ProductId == productId.Value))
                .ToList();

            if (!ruleReservation.Any())
                return FindOrgUnitRule(position.ParentId, reservations, organisationUnits, dbId, productId);
    
            var rules = new List<ReservationRule>();
            foreach (var reservation in ruleReservation)
            {
                rules.Add(new ReservationRule(dbId, reservation.Amount, reservation.ProductId, reservation.LicenseId, reservation.Id));
            }

            return rules;
        }
        
        /// <summary>
        /// Null is passed as the product, so reservations of every product at the winning level are
        /// returned.
        /// </summary>
        public List<ReservationRule> GetRules(IDatabase database, int position)
        {
            var allReservations = _reservationSettingsConnector.Get(database.DatabaseId).ToList();
            if (allReservations.Count > 0)
            {
                var rules = FindPositionRules(position, allReservations, database.DatabaseId);

                if (rules.Any())
                    return rules;

                return FindOrgUnitRule(position, allReservations, database.OrganisationUnits, database.DatabaseId, null);
            }

            return new List<ReservationRule>();
        }
        
        /// <summary>
        /// A null productId skips the product filter and keeps every reservation that lists the
        /// position.
        /// </summary>
        private List<ReservationRule> FindPositionRules(int position, List<DReservation> allReservations, 
            Guid dataBaseId, int? productId = null)
        {
                var rulesList = new List<ReservationRule>();
                
                var rules = allReservations.Where(o => o.OrganisationUnitIds.Contains(position) && 
                                                       (!productId.HasValue || o.ProductId == productId.Value))
                                                        .ToList();
                foreach (var rule in rules)
                {
                    rulesList.Add(new ReservationRule(dataBaseId, rule.Amount, rule.ProductId, rule.LicenseId, rule.Id));
                }

                return rulesList;
        }
    }
}
