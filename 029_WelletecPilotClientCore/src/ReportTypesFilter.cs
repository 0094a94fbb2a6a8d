/*
 * Type filter whose TypeNames hold the report folder and report type names; TypeFilterBase does
 * the matching using the given context.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public class ReportTypesFilter : TypeFilterBase
    {
        protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
           "Report_Folder_F2CC6F1D-70E1-4E9B-B32F-BEB3E991318F",
           "Report_6088AF81-061E-456E-9225-CF65B7B25368"
        };

        public ReportTypesFilter(IContext context) : base(context)
        {
        }
    }
}
