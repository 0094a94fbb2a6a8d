/*
 * Callback contract that is handed the read-only list of people that changed.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IPeopleChangedListener
    {
        void OnPeopleChanged(IReadOnlyList<INPerson> people);
    }
}
