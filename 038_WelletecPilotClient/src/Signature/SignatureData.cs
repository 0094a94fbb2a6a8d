/*
 * Immutable snapshot of the signing person, the database id and lookup tables of organisation
 * units and persons. It has helpers to find the person who holds a position and to resolve an
 * organisation unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Signature
{
    public class SignatureData : ISignatureData
    {
        public IPerson Person { get; private set; }
        public Guid DatabaseId { get; private set; }
        public IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits { get; private set; }
        public IReadOnlyDictionary<int, INPerson> Persons { get; private set; }

        internal SignatureData(IPerson person, Guid databaseId, IReadOnlyDictionary<int, INOrganisationUnit> organisationUnits, IReadOnlyDictionary<int, INPerson> persons)
        {
            Person = person;
            DatabaseId = databaseId;
            OrganisationUnits = organisationUnits;
            Persons = persons;
        }

        /// <summary>
        /// Scans every person and returns the first whose Positions contain the id, or null if none
        /// does; when several match, the winner depends on the dictionary's enumeration order.
        /// </summary>
        public INPerson GetPersonOnOrganisationUnit(int id)
        {
            return Persons.Values.FirstOrDefault(x => x.Positions.Contains(id));
        }

        /// <summary>
        /// An unknown id falls back to DOrganisationUnit.Null instead of throwing.
        /// </summary>
        public INOrganisationUnit GetOrganisationUnit(int id)
        {
            INOrganisationUnit ou;
            return OrganisationUnits.TryGetValue(id, out ou) ? ou : DOrganisationUnit.Null;
        }
    }
}
