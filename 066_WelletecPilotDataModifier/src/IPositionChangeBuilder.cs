/*
 * Fluent builder that sets permanent and regular vice people as lists of person ids, with each
 * call returning the builder.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DataModifier
{
    public interface IPositionChangeBuilder
    {
        IPositionChangeBuilder SetPermanentVicePeople(IEnumerable<int> personIds);

        IPositionChangeBuilder SetVicePeople(IEnumerable<int> personIds);
    }
}
