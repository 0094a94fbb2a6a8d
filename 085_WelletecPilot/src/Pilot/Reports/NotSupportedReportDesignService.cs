/*
 * Design service for clients without a designer: it reports no support, and asking for a designer
 * throws NotSupportedException.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using System;

namespace Welletec.Pilot.Pilot.Reports
{
	class NotSupportedReportDesignService : IReportDesignService
	{
		public bool IsSupported => false;

		public IReportContent GetReportDesigner(IDataObject reportNode)
		{
			throw new NotSupportedException();
		}
	}
}
