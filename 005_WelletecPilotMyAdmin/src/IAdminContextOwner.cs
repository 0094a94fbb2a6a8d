/*
 * Contract exposing an AdminContextWrapper and a ConnectionRestored event of the plain
 * EventHandler type.
 */
using System;

namespace Welletec.Pilot.MyAdmin
{
    public interface IAdminContextOwner
    {
        AdminContextWrapper Context { get; }
        event EventHandler ConnectionRestored;
    }
}
