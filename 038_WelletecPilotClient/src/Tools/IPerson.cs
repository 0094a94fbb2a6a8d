/*
 * A person's user name and the int ids of their positions.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Tools
{
    public interface IPerson
    {
        IReadOnlyList<int> Positions { get; }
        string UserName { get; }
    }
}
