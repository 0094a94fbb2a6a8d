/*
 * Wraps an INPerson for reports, passing its account and contact values straight through. The main
 * position, all positions and all groups are resolved into ROrganisationUnit wrappers through the
 * report context. Those three are fetched on first read and kept; a null main position is not kept
 * and is looked up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RPerson
    {
        private readonly INPerson _person;
        private readonly IReportContext _context;
        private ROrganisationUnit _mainPosition;
        private IList<ROrganisationUnit> _positions;
        private IList<ROrganisationUnit> _groups;

        public RPerson(INPerson person, IReportContext context)
        {
            if (person == null)
            {
                throw new ArgumentNullException(nameof(person));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            _person = person;
            _context = context;
        }

        public int Id => _person.Id;

        public string Login => _person.Login;

        public string DisplayName => _person.DisplayName;

        public string FullName => _person.FullName;

        public string Comment => _person.Comment;

        public string ServiceInfo => _person.ServiceInfo;

        public string Sid => _person.Sid;

        public bool IsDeleted => _person.IsDeleted;

        public bool IsAdmin => _person.IsAdmin;

        /// <summary>
        /// The main position id comes from the person's MainPosition() and is then resolved like
        /// any other unit id.
        /// </summary>
        public ROrganisationUnit MainPosition => _mainPosition ?? (_mainPosition = _context.GetOrganisationUnit(_person.MainPosition()));

        public string Email => _person.Email;

        public string Phone => _person.Phone;

        /// <summary>
        /// Positions and Groups each map ids one by one through GetOrganisationUnit and keep the
        /// source order.
        /// </summary>
        public IList<ROrganisationUnit> Positions => _positions ?? (_positions = _person.Positions.Select(x => _context.GetOrganisationUnit(x)).ToList());

        public IList<ROrganisationUnit> Groups => _groups ?? (_groups = _person.Groups.Select(x => _context.GetOrganisationUnit(x)).ToList());

        public override string ToString()
        {
            // The person shows up by DisplayName wherever it is formatted as a string.
            return DisplayName;
        }
    }
}
