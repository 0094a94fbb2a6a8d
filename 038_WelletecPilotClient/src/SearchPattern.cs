/*
 * Holds search parameters: ray angles and segments, rotation with angular tolerance, and paging by
 * page size and index.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client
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
