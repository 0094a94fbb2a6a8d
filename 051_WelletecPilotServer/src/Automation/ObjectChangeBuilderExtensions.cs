/*
 * Sets a state attribute only when the object's type defines that attribute and the transition
 * manager lists a transition from the current state to the requested one. Every failed check
 * returns the builder unchanged without error: unknown type, attribute missing on the object or
 * its type, or no such transition. Callers therefore cannot tell from the result whether the state
 * was set.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.Automation
{
    static class ObjectChangeBuilderExtensions
    {
        public static IObjectChangeBuilder SetObjectState(this IObjectChangeBuilder builder, INObject obj,
            string attrName, Guid state, INMetadata metadata, INPerson person)
        {
            var typeService = TypesCache.GetTypeCache(metadata);
            var type = typeService.ById(obj.TypeId);

            if (type == null)
                return builder;

            if (obj.Attributes.ContainsKey(attrName))
            {
                var attribute = type.Attributes.FirstOrDefault(x => x.Name == attrName);
                if (attribute == null)
                    return builder;

                var metadataService = new MetadataStateDataLoader(() => metadata);
                var transitionManager = new TransitionManager(metadataService);

                var currentStateId = obj.Attributes.GetStateValue(attrName);
                var allTransitions = transitionManager.GetAllTransitions(currentStateId, attribute);
                // Example: if the current state A has only a transition A to B, requesting B sets
                // the attribute and requesting C leaves it as A.
                if (allTransitions.Any(x => x.StateTo == state))
                {
                    return builder.SetAttribute(attrName, state);
                }
            }

            return builder;
        }
    }
}
