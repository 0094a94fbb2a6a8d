/*
 * Builds the XPS annotation record for a new point from its id, type id, kind and version, and
 * stamps it with a mark taken from the person's display name.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{
    static class AnnotationCreator
    {
        public static XpsAnnotation CreateXpsAnnotationContainer(Guid id, int typeId, string kind, IPerson person, DateTime version)
        {
            return new XpsAnnotation
            {
                TypeId = typeId,
                Kind = kind,
                AnnotationId = id,
                Mark = XpsAnnotationsHelper.GetMark(person.DisplayName),
                Version = version
            };
        }
    }
}
