/*
 * Adapts an INPerson to IPerson by taking its display name and positions; a null input gives an
 * empty position list and a null user name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tools
{
    public class Person : IPerson 
    {
        public Person(INPerson person)
        {
            Positions = person != null ? person.Positions : new ReadOnlyCollection<int>(new int[0]);
            if (person != null)
            {
                UserName = person.DisplayName;
            }
        }

        public string UserName { get; }
        public IReadOnlyList<int> Positions { get; }
    }
}
