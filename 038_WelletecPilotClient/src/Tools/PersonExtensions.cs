/*
 * Reports whether any of a person's positions, mapped through Id2Guid with the database id, equals
 * the required id. A person with no positions gets false.
 */
using System;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Tools
{
    public static class PersonExtensions
    {
        public static bool IsPersonOnRequiredPosition(this IPerson person, Guid databaseId, Guid? requiredId)
        {
            return person.Positions
                         .Any(unit => SignatureUtils.Id2Guid(databaseId, unit).Equals(requiredId));
        }
    }
}
