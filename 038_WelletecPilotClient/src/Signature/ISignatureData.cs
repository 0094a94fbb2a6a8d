/*
 * Data for signatures: a person, a database id, organisation units and persons keyed by int id,
 * plus lookups by id of a unit and of the person on a unit.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Signature
{
    interface ISignatureData
    {
        IPerson Person { get; }
        Guid DatabaseId { get; }
        IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits { get; }
        IReadOnlyDictionary<int, INPerson> Persons { get; }
        INPerson GetPersonOnOrganisationUnit(int id);
        INOrganisationUnit GetOrganisationUnit(int id);
    }
}
