/*
 * Rewrites a report's script source before use. Required usings are prepended when absent, a
 * listed using is stripped, and every assembly named on a //LOAD: line is loaded into the current
 * AppDomain.
 */
using DevExpress.XtraReports.UI;
using System;
using System.IO;
using System.Linq;

namespace Welletec.Pilot.Pilot.Reports
{
	public static class PatchUsings
	{
		public static void PatchAndLoadAssemblies(XtraReport report)
		{
			var assemblyUsings = new[] { "using Welletec.Pilot.DataClasses;", "using Welletec.Pilot.ClientCore.Search;", "using Welletec.Pilot.ProjectionsRepository;", "using Welletec.Pilot.Common.Search;"};
			foreach (var assemblyUsage in assemblyUsings)
			{
				// A plain substring test, so the text counts as present wherever it appears, even
				// inside a comment.
				if (report.ScriptsSource.Contains(assemblyUsage))
				{
					continue;
				}

				// Each missing using goes on top, so if all four are missing, the last one in the
				// array ends up first.
				report.ScriptsSource = assemblyUsage + Environment.NewLine + report.ScriptsSource;
			}

			var usingsToRemove = new[] { "using Welletec.Pilot.Core.WorkFlow;" };
			foreach (var toRemove in usingsToRemove)
			{
				if (!report.ScriptsSource.Contains(toRemove))
				{
					continue;
				}

				// Only occurrences followed by Environment.NewLine are removed.
				report.ScriptsSource = report.ScriptsSource.Replace(toRemove + Environment.NewLine, string.Empty);
			}

			using (var reader = new StringReader(report.ScriptsSource))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (!line.StartsWith("//LOAD:"))
					{
						continue;
					}

					var toLoad = line.Substring("//LOAD:".Length);
					// The rest of the line is passed unchanged as the assembly name, and a load
					// failure propagates to the caller.
					AppDomain.CurrentDomain.Load(toLoad);
				}
			}
		}
	}
}
