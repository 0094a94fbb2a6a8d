/*
 * Wraps an INOrganisationUnit for reports. Scalar values are read from the source each time. The
 * occupying person, vice persons, group persons and child units are resolved through the report
 * context on first access and then kept. Child units come back as ROrganisationUnit wrappers, so
 * the tree can be walked from any unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public class ROrganisationUnit
    {
        private readonly INOrganisationUnit _organisationUnit;
        private readonly IReportContext _context;
        private IList<ROrganisationUnit> _children;
        private IList<RPerson> _vicePersons;
        private IList<RPerson> _groupPersons;
        private RPerson _person;

        public ROrganisationUnit(INOrganisationUnit organisationUnit, IReportContext context)
        {
            if (organisationUnit == null)
            {
                throw new ArgumentNullException(nameof(organisationUnit));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            _organisationUnit = organisationUnit;
            _context = context;
        }

        public int Id => _organisationUnit.Id;

        public string Title => _organisationUnit.Title;

        /// <summary>
        /// A unit counts as a position only when its Kind is Position; any other kind gives false.
        /// </summary>
        public bool IsPosition => _organisationUnit.Kind == OrgUnitKind.Position;

        public bool IsDeleted => _organisationUnit.IsDeleted;

        /// <summary>
        /// The occupant is looked up by this unit's own Id; a null result isn't cached and is asked
        /// for again on the next read.
        /// </summary>
        public RPerson Person => _person ?? (_person = _context.GetPersonOnPosition(Id));

        public IList<RPerson> VicePersons => _vicePersons ?? (_vicePersons = _organisationUnit.VicePersons.Select(x => _context.GetPerson(x)).ToList());

        public IList<RPerson> GroupPersons => _groupPersons ?? (_groupPersons = _organisationUnit.GroupPersons.Select(x => _context.GetPerson(x)).ToList());

        /// <summary>
        /// Each child id is resolved separately and the list keeps the source order.
        /// </summary>
        public IList<ROrganisationUnit> Children => _children ?? (_children = _organisationUnit.Children.Select(x => _context.GetOrganisationUnit(x)).ToList());

        public override string ToString()
        {
            return Title;
        }

        public INOrganisationUnit GetSource()
        {
            return _organisationUnit;
        }
    }
}
