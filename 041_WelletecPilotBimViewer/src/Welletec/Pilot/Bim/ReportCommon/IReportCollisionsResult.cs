using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK;

namespace Welletec.Pilot.Bim.ReportCommon
{
    /// <summary>
    /// The clashes a report prints.
    /// </summary>
    public interface IReportCollisionsResult
    {
        IList<ICollision> Collisions { get; set; }
    }
}
