/*
 * Holds settable search options: ray angles and segments, rotation with an angular tolerance, and
 * a page size and index for paging.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class SearchPattern
    {
        public IList<double> RayAngles { get; set; }
        public string RaySegments { get; set; }
        public bool AllowRotate { get; set; }
        public double AngularTolerance { get; set; }
        public int PageSize { get; set; }
        public int PageIdx { get; set; }
    }
}
