/*
 * Declares a service contract returning the collision results for one journal's Guid.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK.BimReportJournals
{
    public interface IBimReportJournalsService
    {
        IList<ICollision> GetCollisionResults(Guid journalId);
    }
}
