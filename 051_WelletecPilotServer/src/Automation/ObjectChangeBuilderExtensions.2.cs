/*
 * Sets a state attribute only when the object's type defines that attribute and a transition from
 * the current state to the target exists. In every other case the builder is returned unchanged,
 * so callers can chain calls without checking first.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Linq;

namespace Welletec.Pilot.Server.Automation
{
    internal static class ObjectChangeBuilderExtensions
    {
        public static IObjectChangeBuilder SetObjectState(
            this IObjectChangeBuilder builder, 
            INObject obj, 
            string attrName, 
            System.Guid state,
            INMetadata metadata,
            INPerson person)
        {
            var type = TypesCache.GetTypeCache(metadata).ById(obj.TypeId);
            // An object whose type is not in the metadata type cache is left unchanged.
            if (type == null)
                return builder;

            // The object must already carry a value for attrName; otherwise nothing is set.
            if (obj.Attributes.ContainsKey(attrName))
            {
                var attr = type.Attributes.FirstOrDefault(x => x.Name == attrName);
                if (attr == null)
                    return builder;

                var manager = new TransitionManager(new MetadataStateDataLoader(() => metadata));
                var oldState = obj.Attributes.GetStateValue(attrName);
                var transitions = manager.GetAllTransitions(oldState, attr);

                // For example, if the current state has transitions only to state B, asking for
                // the none state leaves the attribute as it is.
                if (transitions.Any(x => x.StateTo == state))
                {
                    return builder.SetAttribute(attrName, state);
                }
            }

            return builder;
        }
    }
}
