/*
 * Carries a report's collision list in a settable property with no checks; it stays null until
 * assigned.
 */
using Welletec.Pilot.Bim.ReportCommon;
using Welletec.Pilot.Bim.SDK;
using System.Collections.Generic;


namespace Welletec.Pilot.BimViewer.Reports
{
	internal class FastReportCollisionsResult : IReportCollisionsResult
	{
		public IList<ICollision> Collisions { get; set; }
	}
}
