using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// The author's mark an annotation is shown with, and a remark's annotation for a version.
    /// </summary>
    internal static class XpsAnnotationsHelper
    {
        public static string GetMark(string displayName)
        {
            return BaseAnnotationProxy.CalcUserMark(displayName);
        }

        /// <summary>
        /// Null when the remark holds no annotation for that version; the type and the mark are the
        /// remark's and its creator's.
        /// </summary>
        public static XpsAnnotation GetAnnotationData(this IDataObject remark, DateTime version)
        {
            if (!remark.Attributes.TryGetValue("annotation", out var value) || !(value is string xml))
                return null;

            var annotation = XpsAnnotationSerializers.Deserialize(xml, version);
            if (annotation == null)
                return null;

            annotation.TypeId = remark.Type.Id;
            annotation.Mark = GetMark(remark.Creator.DisplayName);
            return annotation;
        }
    }
}
