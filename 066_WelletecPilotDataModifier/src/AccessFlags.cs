/*
 * Combinable bit flags: None is 0, InheritableOnly is 1 and PermanentOnly is 2, so both together
 * make 3.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;

    [Flags]
    public enum AccessFlags
    {
        None = 0,

        InheritableOnly = 1,

        PermanentOnly = 2
    }
}
