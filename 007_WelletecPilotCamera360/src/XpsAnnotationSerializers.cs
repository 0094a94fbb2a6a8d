using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using AnnotationSerializers = Welletec.Pilot.Common.Annotations.AnnotationSerializers;

namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// The "annotation" attribute of a capture point or a panorama remark, in the form the client's
    /// XPS viewer reads: the XML of a list of annotation containers, here the one given.
    /// </summary>
    internal static class XpsAnnotationSerializers
    {
        public static string Serialize(XpsAnnotation annotation)
        {
            var container = new AnnotationContainer
            {
                AnnotationId = annotation.AnnotationId,
                Kind = annotation.Kind,
                Version = annotation.Version,
                PageNumber = annotation.PageNumber,
                PositionX = annotation.PositionX,
                PositionY = annotation.PositionY,
                Data = annotation.Data
            };
            return AnnotationSerializers.SerializeToString(new List<AnnotationContainer> { container });
        }

        /// <summary>
        /// The newest stored annotation not later than the version, as the viewer picks it; null
        /// when there is none.
        /// </summary>
        public static XpsAnnotation Deserialize(string xml, DateTime version)
        {
            List<AnnotationContainer> containers;
            using (var reader = new StringReader(xml))
            {
                containers = AnnotationSerializers.AnnotationSerializer.Deserialize(reader) as List<AnnotationContainer>;
            }

            var container = containers?.OrderByDescending(c => c.Version).FirstOrDefault(c => c.Version <= version);
            if (container == null)
                return null;

            return new XpsAnnotation
            {
                AnnotationId = container.AnnotationId,
                Kind = container.Kind,
                Version = container.Version,
                PageNumber = container.PageNumber,
                PositionX = container.PositionX,
                PositionY = container.PositionY,
                Data = container.Data
            };
        }
    }
}
