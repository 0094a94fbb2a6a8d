/*
 * Returns a change as a pair of a Guid and a DMemberChange.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using Welletec.Pilot.DataClasses;

    public interface IMemberChangeProvider
    {
        Tuple<Guid, DMemberChange> GetChange();
    }
}
