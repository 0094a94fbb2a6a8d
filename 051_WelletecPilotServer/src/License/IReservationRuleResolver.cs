/*
 * Resolves license reservation rules for a database and person position, either the rule for one
 * product id or the full list.
 */
using System.Collections.Generic;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.Server.License;

public interface IReservationRuleResolver
{
    ReservationRule GetRule(IDatabase database, int productId, int personPosition);
    List<ReservationRule> GetRules(IDatabase database, int personPosition);
}
