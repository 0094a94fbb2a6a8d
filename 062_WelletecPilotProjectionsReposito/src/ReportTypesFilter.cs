using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Matches report types and report folders by name.
    /// </summary>
    public class ReportTypesFilter : TypeFilterBase
    {
        public override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Report_Folder_F2CC6F1D-70E1-4E9B-B32F-BEB3E991318F",
            "Report_6088AF81-061E-456E-9225-CF65B7B25368"
        };

        public ReportTypesFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
        }
    }
}
