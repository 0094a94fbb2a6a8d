/*
 * Prepares a report's script source before it runs. It prepends each of four required using
 * directives that is missing. It removes the workflow using directive wherever it is followed by a
 * newline. It then loads every assembly named on a line beginning with //LOAD:. Each prepended
 * directive goes to the very top, so the last one added ends up first.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using System.IO;
    using System.Linq;
    using DevExpress.XtraReports.UI;

    public static class PatchUsings
    {
        public static void PatchAndLoadAssemblies(XtraReport report)
        {
            string[] usings = {"using Welletec.Pilot.DataClasses;", "using Welletec.Pilot.ClientCore.Search;", "using Welletec.Pilot.ProjectionsRepository;", "using Welletec.Pilot.Common.Search;"};
            foreach (var value in usings)
            {
                if (!report.ScriptsSource.Contains(value))
                {
                    report.ScriptsSource = value + Environment.NewLine + report.ScriptsSource;
                }
            }

            string[] workFlowUsings = { "using Welletec.Pilot.Core.WorkFlow;" };
            foreach (var value in workFlowUsings)
            {
                if (report.ScriptsSource.Contains(value))
                {
                    report.ScriptsSource = report.ScriptsSource.Replace(value + Environment.NewLine, string.Empty);
                }
            }

            using (var reader = new StringReader(report.ScriptsSource))
            {
                string line;
                while (null != (line = reader.ReadLine()))
                {
                    if (line.StartsWith("//LOAD:"))
                    {
                        var fileName = line.Substring("//LOAD:".Length);
                        // The rest of the line after the prefix is used as the assembly name; a
                        // line with leading spaces before //LOAD: does not match.
                        AppDomain.CurrentDomain.Load(fileName);
                    }
                }
            }
        }
    }
}
