/*
 * Turns a subclass's TypeNames into types by looking up each name in the repository, and the base
 * class then caches their ids.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public abstract class TypeFilterBase : TypeFilterBaseBase
    {
        protected TypeFilterBase(IContext context, IContextThreadDispatcher dispatcher) :base(context, dispatcher)
        {
        }

        protected TypeFilterBase(IProjectionsRepository repository, IContextThreadDispatcher dispatcher) : base(repository, dispatcher)
        {
        }

        protected override IEnumerable<INType> GetTypes(IProjectionsRepository repository)
        {
            foreach (var typeName in TypeNames)
            {
                // Yields null for an unknown name; TypeFilterBaseBase skips nulls, so such a name
                // never matches.
                yield return repository.GetType(typeName);
            }
        }
    }
}
