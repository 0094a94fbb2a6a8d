/*
 * Holds a DRelation and the report context it was built with, storing both arguments exactly as
 * given.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RRelation
    {
        private readonly DRelation _relation;
        private readonly IReportContext _context;
        private RObject _target;

        public RRelation(DRelation relation, IReportContext context)
        {
            _relation = relation;
            _context = context;
        }
    }
}
