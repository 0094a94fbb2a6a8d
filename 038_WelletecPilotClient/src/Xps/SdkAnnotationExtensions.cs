using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.Client
{
    internal static class SdkAnnotationExtensions
    {
        /// <summary>
        /// The annotation as extensions see it: its id, type and mark with its first markup's
        /// kind, version, page, position and data.
        /// </summary>
        public static XpsAnnotation ToSdkAnnotation(this AnnotationContainerWithAttributes annotation)
        {
            var markup = annotation.Annotation;
            var sdkAnnotation = new XpsAnnotation
            {
                AnnotationId = annotation.Id,
                TypeId = annotation.TypeId,
                Mark = annotation.Page
            };
            if (markup == null)
                return sdkAnnotation;

            sdkAnnotation.Kind = markup.Kind;
            sdkAnnotation.Version = markup.Version;
            sdkAnnotation.PageNumber = markup.PageNumber;
            sdkAnnotation.PositionX = markup.PositionX;
            sdkAnnotation.PositionY = markup.PositionY;
            sdkAnnotation.Data = markup.Data;
            return sdkAnnotation;
        }
    }
}
