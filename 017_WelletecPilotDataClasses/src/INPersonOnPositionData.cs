/*
 * Assignment of an optional person to a position, with vice and group people and a removal flag.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INPersonOnPositionData
    {
        Guid Id { get; }

        int PositionId { get; }

        int? Person { get; }

        DVicePeopleData VicePeople { get; }

        DGroupPeopleData GroupPeople { get; }

        bool IsRemoving { get; }

    }
}
